// Stand-in for UnityEngine.SocialPlatforms.Local, Social's platform on a desktop player: no one is signed in, so
// reports fail and loads return nothing.
using System;

namespace UnityEngine.SocialPlatforms
{
	public class Local : ISocialPlatform
	{
		private readonly ILocalUser _localUser = new LocalUser();

		public ILocalUser localUser { get { return _localUser; } }

		public ILeaderboard CreateLeaderboard()
		{
			return new Leaderboard();
		}

		/// <summary>
		/// This always reports failure, whereas Unity's Local platform stores the score and
		/// succeeds once its local user is signed in.
		/// </summary>
		public void ReportScore(long score, string board, Action<bool> callback)
		{
			if (callback != null)
			{
				callback(false);
			}
		}

		public void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback)
		{
			if (callback != null)
			{
				callback(new IUserProfile[0]);
			}
		}

		public void LoadAchievements(Action<IAchievement[]> callback)
		{
			if (callback != null)
			{
				callback(new IAchievement[0]);
			}
		}

		public void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback)
		{
			if (callback != null)
			{
				callback(new IAchievementDescription[0]);
			}
		}

		public void ShowAchievementsUI()
		{
			Debug.Log("Social: ShowAchievementsUI (not signed in)");
		}
	}
}
