using UnityEngine;

namespace Analytics
{
	/// <summary>
	/// Player used a booster.
	/// </summary>
	public class BoosterUsedEvent : LevelEvent
	{
		public string BoosterId;

		/// <summary>
		/// Stores the booster id as given, without checking it.
		/// </summary>
		public BoosterUsedEvent(BaseLevel level, string boosterId) : base(level)
		{
			this.BoosterId = boosterId;
		}
	}
}
