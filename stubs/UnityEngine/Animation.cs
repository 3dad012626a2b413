// Stand-in for UnityEngine.Animation (legacy animation player): keeps the clips queued to play, by name. No clip is run.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animation : Behaviour
	{
		private List<string> _queued = new List<string>();

		public void PlayQueued(string animation)
		{
			_queued.Add(animation);
		}
	}
}
