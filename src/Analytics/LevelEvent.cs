using UnityEngine;

namespace Analytics
{
	/// <summary>
	/// Base class for all events related to a level.
	/// </summary>
	public abstract class LevelEvent : IAnalyticsEvent
	{
		/// <summary>
		/// The level this event is related to.
		/// </summary>
		public BaseLevel Level;

		/// <summary>
		/// Every level event carries the level it concerns; the constructor accepts null without a
		/// check.
		/// </summary>
		public LevelEvent(BaseLevel level)
		{
			this.Level = level;
		}
	}
}
