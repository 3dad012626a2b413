using UnityEngine;

namespace Analytics
{
	/// <summary>
	/// Occurs when the player wants to retry the level they have just played.
	/// </summary>
	public class LevelRetriedEvent : LevelEvent
	{
		/// <summary>
		/// Carries only the level being retried.
		/// </summary>
		public LevelRetriedEvent(BaseLevel level) : base(level)
		{
		}
	}
}
