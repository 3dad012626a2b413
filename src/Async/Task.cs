using System;
using System.Collections;

namespace Async
{
	/// <summary>
	/// A job queued on a Worker. The first outcome reported wins; disposing a task that has not
	/// started yet takes it off the queue.
	/// </summary>
	public sealed class Task : IDisposable, AsyncFeedback, TaskCompleter
	{
		private readonly Worker _worker;
		private readonly Job _job;

		internal Task(Worker worker, Job job, bool priority)
		{
			_worker = worker;
			_job = job;
			Priority = priority;
			Error = string.Empty;
		}

		internal bool Priority { get; private set; }

		public bool IsComplete { get; private set; }
		public bool Success { get; private set; }
		public float Progress { get; private set; }
		public string Error { get; private set; }

		/// <summary>
		/// The job runs as its own coroutine, so a job that throws or ends without an outcome
		/// rejects its task instead of stopping the worker.
		/// </summary>
		internal IEnumerator Run()
		{
			yield return RoutineExecutor.StartRoutine(_job.Execute(this));
			((TaskCompleter)this).Reject("The job ended without resolving its task");
		}

		void TaskCompleter.Update(float progress)
		{
			if (!IsComplete)
			{
				Progress = progress;
			}
		}

		void TaskCompleter.Resolve()
		{
			Complete(true, string.Empty);
		}

		void TaskCompleter.Reject(string error)
		{
			Complete(false, error);
		}

		private void Complete(bool success, string error)
		{
			if (!IsComplete)
			{
				Progress = 1.0f;
				Success = success;
				Error = error;
				IsComplete = true;
			}
		}

		public void Dispose()
		{
			_worker.Cancel(this);
		}
	}
}
