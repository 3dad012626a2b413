namespace Async
{
	/// <summary>
	/// Given to a running Job so that it can report progress and the outcome of its task.
	/// </summary>
	public interface TaskCompleter
	{
		void Update(float progress);
		void Resolve();
		void Reject(string error);
	}
}
