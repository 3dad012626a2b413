using System.Collections.Generic;

/// <summary>
/// The scores last loaded for a game platform leaderboard, for everyone and for friends only.
/// </summary>
public class GamePlatformLeaderboard
{
	public string LeaderboardId;
	public List<GamePlatformScore> Scores = new List<GamePlatformScore>();
	public List<GamePlatformScore> FriendsScore = new List<GamePlatformScore>();
}
