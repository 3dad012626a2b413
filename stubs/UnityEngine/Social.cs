// Stand-in for UnityEngine.Social on a desktop player: no one is signed in, so reports fail and loads return nothing.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public static class Social
	{
		private static readonly ILocalUser sLocalUser = new LocalUser();

		public static ILocalUser localUser { get { return sLocalUser; } }

		public static ILeaderboard CreateLeaderboard()
		{
			return new Leaderboard();
		}

		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			if (callback != null)
			{
				callback(false);
			}
		}

		public static void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback)
		{
			if (callback != null)
			{
				callback(new IUserProfile[0]);
			}
		}

		public static void LoadAchievements(Action<IAchievement[]> callback)
		{
			if (callback != null)
			{
				callback(new IAchievement[0]);
			}
		}

		public static void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback)
		{
			if (callback != null)
			{
				callback(new IAchievementDescription[0]);
			}
		}

		public static void ShowAchievementsUI()
		{
			Debug.Log("Social: ShowAchievementsUI (not signed in)");
		}
	}
}
