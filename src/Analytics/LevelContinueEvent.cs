using UnityEngine;

namespace Analytics
{
	/// <summary>
	/// Occurs when the use decides to continue playing after running out of moves or time via currency.
	/// </summary>
	public class LevelContinueEvent : LevelEvent
	{
		/// <summary>
		/// Carries only the level being continued.
		/// </summary>
		public LevelContinueEvent(BaseLevel level) : base(level)
		{
		}
	}
}
