// Stand-in for UnityEngine.SocialPlatforms.ILeaderboard: a leaderboard query and the scores it loaded.
using System;

namespace UnityEngine.SocialPlatforms
{
	public interface ILeaderboard
	{
		string id { get; set; }
		UserScope userScope { get; set; }
		IScore[] scores { get; }
		void LoadScores(Action<bool> callback);
	}
}
