// Stand-in for Unity's leaderboard object on a desktop player: keeps its query; loading fails (no one is signed in).
using System;

namespace UnityEngine.SocialPlatforms
{
	public class Leaderboard : ILeaderboard
	{
		public string id { get; set; }
		public UserScope userScope { get; set; }
		public IScore[] scores { get; private set; } = new IScore[0];

		public void LoadScores(Action<bool> callback)
		{
			if (callback != null)
			{
				callback(false);
			}
		}
	}
}
