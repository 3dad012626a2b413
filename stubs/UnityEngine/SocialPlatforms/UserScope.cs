// Stand-in for UnityEngine.SocialPlatforms.UserScope: whose scores a leaderboard query asks for.
namespace UnityEngine.SocialPlatforms
{
	public enum UserScope
	{
		Global = 0,
		FriendsOnly = 1
	}
}
