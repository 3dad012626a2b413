using UnityEngine;

namespace Analytics
{
	/// <summary>
	/// Occurs when the player wants to try the level again from the game over screens or accepts to
	/// start a fresh level from the pause menu.
	/// </summary>
	public class LevelRestartedEvent : LevelEvent
	{
		/// <summary>
		/// Carries only the level being restarted.
		/// </summary>
		public LevelRestartedEvent(BaseLevel level) : base(level)
		{
		}
	}
}
