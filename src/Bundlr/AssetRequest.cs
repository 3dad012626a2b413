/*
 * A resource request whose loaded asset is read through Object.
 */
namespace Bundlr
{
	public interface AssetRequest : ResourceRequest
	{
		UnityEngine.Object Object { get; }
	}
}
