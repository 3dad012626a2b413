using UnityEngine;

namespace Analytics
{
	/// <summary>
	/// Player used a power up.
	/// </summary>
	public class PowerUpUsedEvent : LevelEvent
	{
		public string PowerUpId;

		/// <summary>
		/// Stores the power up id as given, without checking it.
		/// </summary>
		public PowerUpUsedEvent(BaseLevel level, string powerUpId) : base(level)
		{
			this.PowerUpId = powerUpId;
		}
	}
}
