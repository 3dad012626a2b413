using System.Collections;

namespace Async
{
	/// <summary>
	/// Work queued on a Worker: a routine that reports through its completer.
	/// </summary>
	public interface Job
	{
		IEnumerator Execute(TaskCompleter completer);
	}
}
