/*
 * Completer for asset requests, resolved with the loaded Unity object.
 */
namespace Loadr
{
	public interface AssetRequestCompleter : RequestCompleter
	{
		void Resolve(UnityEngine.Object asset);
	}
}
