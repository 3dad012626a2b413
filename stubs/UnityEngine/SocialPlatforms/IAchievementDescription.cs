// Stand-in for UnityEngine.SocialPlatforms.IAchievementDescription: the description of one achievement.
namespace UnityEngine.SocialPlatforms
{
	public interface IAchievementDescription
	{
		string id { get; }
		string title { get; }
		string achievedDescription { get; }
		string unachievedDescription { get; }
		bool hidden { get; }
		int points { get; }
	}
}
