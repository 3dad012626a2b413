/*
 * Downloads an asset bundle from a URL made by putting the bundle name into a pattern, optionally
 * through Unity's cache. It reports progress each frame, then the bundle or the error, to the
 * completer.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Bundlr.DefaultProviders
{
	public class NetworkBundleProvider : BundleProvider
	{
		public const string kBundleNamePatternArg = "{BUNDLE_NAME}";

		public NetworkBundleProvider (string patternUrl, bool cacheBundle)
		{
			PatternUrl = patternUrl;
			CacheBundle = cacheBundle;
		}

		public string PatternUrl { get; private set; }
		public bool CacheBundle { get; private set; }

		#region BundleProvider implementation

		public IEnumerator GetBundle (string name, BundleRequestCompleter completer)
		{
			// Every occurrence of the placeholder is replaced, so pattern
			// "bundles/{BUNDLE_NAME}.bin" with name "ui" gives "bundles/ui.bin".
			var url = PatternUrl.Replace(kBundleNamePatternArg, name);
			WWW request = null;
			// The cache version passed is 0 for every bundle.
			if(CacheBundle) request = WWW.LoadFromCacheOrDownload(url, 0);
			else request = new WWW(url);

			while(!request.isDone){
				completer.Update(request.progress);
				yield return null;
			}

			if(string.IsNullOrEmpty(request.error)) completer.Complete(request.assetBundle);
			else completer.Reject(request.error);
		}

		#endregion
	}
}
