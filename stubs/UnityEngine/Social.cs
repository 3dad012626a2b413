// Stand-in for UnityEngine.Social: hands each call to the active social platform (Active), which a platform's plugin
// sets (the Google Play stand-in, once its player signs in); on a desktop player the default one (Local) has no one
// signed in, so reports fail and loads return nothing.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public static class Social
	{
		private static ISocialPlatform sActive;

		public static ISocialPlatform Active
		{
			get { return sActive ?? (sActive = new Local()); }
			set { sActive = value; }
		}

		public static ILocalUser localUser { get { return Active.localUser; } }

		public static ILeaderboard CreateLeaderboard()
		{
			return Active.CreateLeaderboard();
		}

		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			Active.ReportScore(score, board, callback);
		}

		public static void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback)
		{
			Active.LoadUsers(userIDs, callback);
		}

		public static void LoadAchievements(Action<IAchievement[]> callback)
		{
			Active.LoadAchievements(callback);
		}

		public static void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback)
		{
			Active.LoadAchievementDescriptions(callback);
		}

		public static void ShowAchievementsUI()
		{
			Active.ShowAchievementsUI();
		}
	}
}
