// Stand-in for UnityEngine.SocialPlatforms.IScore: one leaderboard entry.
using System;

namespace UnityEngine.SocialPlatforms
{
	public interface IScore
	{
		DateTime date { get; }
		string formattedValue { get; }
		string userID { get; }
		int rank { get; }
		long value { get; }
	}
}
