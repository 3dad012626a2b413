using UnityEngine;

namespace Analytics
{
	/// <summary>
	/// Occurs when a level is loaded. It usually follows a LevelStarted event, but is triggered only if the
	/// player hasn't loaded the level yet in the current game session.
	/// </summary>
	public class LevelLoadedEvent : LevelEvent
	{
		/// <summary>
		/// The loading time in seconds.
		/// </summary>
		public float LoadingTime;

		/// <summary>
		/// The loading time is measured in seconds, as the field comment states.
		/// </summary>
		public LevelLoadedEvent(BaseLevel level, float loadingTime) : base(level)
		{
			this.LoadingTime = loadingTime;
		}
	}
}
