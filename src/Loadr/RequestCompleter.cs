/*
 * Shared completer calls: report loading progress, or reject with an error message.
 */
namespace Loadr
{
	public interface RequestCompleter
	{
		void Update(float progress);
		void Reject(string error);
	}
}
