/*
 * Completer for level requests, resolved with no value once loaded.
 */
namespace Loadr
{
	public interface LevelRequestCompleter : RequestCompleter
	{
		void Resolve();
	}
}
