using UnityEngine;

namespace Analytics
{
	/// <summary>
	/// Occurs when the count of unlocked achievements is updated.
	/// </summary>
	public class AchievementUnlockedCountUpdatedEvent : IAnalyticsEvent
	{
		/// <summary>
		/// The new achievement count.
		/// </summary>
		public int AchievementCount;

		/// <summary>
		/// Stores the unlocked achievement count as it was passed in, without checking it.
		/// </summary>
		public AchievementUnlockedCountUpdatedEvent(int achievementCount)
		{
			this.AchievementCount = achievementCount;
		}
	}
}
