using UnityEngine;

namespace Analytics
{
	/// <summary>
	/// Mini level reward popup active.
	/// </summary>
	public class MiniLevelRewardPopUpActive : IAnalyticsEvent
	{
		/// <summary>
		/// The event no that mini level icon is related to.
		/// </summary>
		public int EventNo;

		/// <summary>
		/// The power up id.
		/// </summary>
		public string PowerUpId;

		/// <summary>
		/// Both the event number and the power up id are stored exactly as given.
		/// </summary>
		public MiniLevelRewardPopUpActive(int eventNo, string powerupId)
		{
			this.EventNo = eventNo;
			this.PowerUpId = powerupId;
		}
	}
}
