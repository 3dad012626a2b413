/*
 * A resource request for a level; it adds nothing to ResourceRequest.
 */
namespace Bundlr
{
	public interface LevelRequest : ResourceRequest
	{
	}
}
