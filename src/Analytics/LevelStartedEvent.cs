using UnityEngine;

namespace Analytics
{
	/// <summary>
	/// Occurs when a level is started by the player.
	/// </summary>
	public class LevelStartedEvent : LevelEvent
	{
		/// <summary>
		/// In CC1 a level was played only once. In CC2 virtual levels can be played multiple times by each player. This flag indicates
		/// that the level was just unlocked in the progress map.
		/// </summary>
		public bool FirstPlay;

		/// <summary>
		/// FirstPlay is left false unless the caller sets it after construction.
		/// </summary>
		public LevelStartedEvent(BaseLevel level) : base(level)
		{
		}
	}
}
