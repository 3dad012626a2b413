/*
 * A BundleProvider reports progress, the fetched bundle or an error through this.
 */
using UnityEngine;

namespace Bundlr
{
	public interface BundleRequestCompleter
	{
		void Update(float progress);
		void Complete(AssetBundle bundle);
		void Reject(string error);
	}
}
