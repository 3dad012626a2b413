using System.Collections;
using System.Collections.Generic;

namespace Async
{
	/// <summary>
	/// A queue of jobs run one after the other on the RoutineExecutor. Priority jobs go ahead of
	/// the others, in the order they were added.
	/// </summary>
	public class Worker
	{
		private readonly List<Task> _queue = new List<Task>();
		private bool _running;

		public Task Add(Job job, bool priority)
		{
			Task task = new Task(this, job, priority);
			_queue.Insert(priority ? _queue.FindLastIndex(t => t.Priority) + 1 : _queue.Count, task);

			if (!_running)
			{
				_running = true;
				RoutineExecutor.StartRoutine(Run());
			}
			return task;
		}

		internal void Cancel(Task task)
		{
			_queue.Remove(task);
		}

		private IEnumerator Run()
		{
			while (_queue.Count > 0)
			{
				Task task = _queue[0];
				_queue.RemoveAt(0);
				yield return RoutineExecutor.StartRoutine(task.Run());
			}
			_running = false;
		}
	}
}
