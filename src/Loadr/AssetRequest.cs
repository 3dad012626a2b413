/*
 * A resource request whose finished result is a loaded Unity object.
 */
namespace Loadr
{
	public interface AssetRequest : ResourceRequest
	{
		UnityEngine.Object Asset { get; }
	}
}
