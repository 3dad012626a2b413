using UnityEngine;

namespace Analytics
{
	/// <summary>
	/// Occurs when a mini level is started by the player.
	/// </summary>
	public class MiniLevelStartEvent : LevelEvent
	{
		/// <summary>
		/// This is not set by the constructor, so callers have to assign it themselves.
		/// </summary>
		public int MiniLevelNo;

		public MiniLevelStartEvent(BaseLevel level) : base(level)
		{
		}
	}
}
