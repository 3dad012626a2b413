using UnityEngine;

namespace Analytics
{
	/// <summary>
	/// Occurs when the friend count of an user is updated.
	/// </summary>
	public class FacebookFriendCountUpdatedEvent : IAnalyticsEvent
	{
		/// <summary>
		/// The new friend count.
		/// </summary>
		public int FriendCount;

		/// <summary>
		/// Stores the friend count as it was passed in, without checking it.
		/// </summary>
		public FacebookFriendCountUpdatedEvent(int friendCount)
		{
			this.FriendCount = friendCount;
		}
	}
}
