namespace Async
{
	/// <summary>
	/// The state of a piece of asynchronous work, read by whoever waits on it.
	/// </summary>
	public interface AsyncFeedback
	{
		bool IsComplete { get; }
		bool Success { get; }
		float Progress { get; }
		string Error { get; }
	}
}
