using UnityEngine;

namespace Analytics
{
	/// <summary>
	/// Occurs when the player opts to quit that level from the pause menu.
	/// </summary>
	public class LevelQuitEvent : LevelEvent
	{
		/// <summary>
		/// Carries only the level that was quit.
		/// </summary>
		public LevelQuitEvent(BaseLevel level) : base(level)
		{
		}
	}
}
