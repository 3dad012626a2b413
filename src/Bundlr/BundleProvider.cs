using System.Collections;

namespace Bundlr
{
	/// <summary>
	/// Fetches a bundle by name and reports through the completer.
	/// </summary>
	public interface BundleProvider
	{
		IEnumerator GetBundle(string name, BundleRequestCompleter completer);
	}
}
