using System.Collections;
using System.IO;
using System.Text;
using UnityEngine;

namespace Bundlr.DefaultProviders
{
	public class LocalBundleProvider : BundleProvider
	{
		public LocalBundleProvider (string baseDirectory, string extension)
		{
			BaseDirectory = baseDirectory;
			Extension = extension;
		}

		public string BaseDirectory { get; private set; }
		public string Extension { get; private set; }

		#region BundleProvider implementation

		public IEnumerator GetBundle (string name, BundleRequestCompleter completer)
		{
			var path = new StringBuilder().Append("file://").Append(BaseDirectory).Append(Path.DirectorySeparatorChar).Append(name).Append('.').Append(Extension).ToString();

			using(var loader = new WWW(path)){
				while(!loader.isDone){
					completer.Update(loader.progress);
					yield return null;
				}

				// A null or empty error counts as success, and the bundle is read before the using
				// block disposes the loader.
				if(string.IsNullOrEmpty(loader.error)) completer.Complete(loader.assetBundle);
				else completer.Reject(loader.error);
			}
		}

		#endregion
	}
}
