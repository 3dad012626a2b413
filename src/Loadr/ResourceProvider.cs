using System.Collections;

namespace Loadr
{
	/// <summary>
	/// Where a Loader gets its assets and levels from; each routine reports through the completer.
	/// </summary>
	public interface ResourceProvider
	{
		IEnumerator LoadAsset(string name, AssetRequestCompleter completer);
		IEnumerator LoadLevel(string name, LevelRequestCompleter completer);
	}
}
