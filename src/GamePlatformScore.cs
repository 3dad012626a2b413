using System;

/// <summary>
/// One entry of a game platform leaderboard.
/// </summary>
public class GamePlatformScore
{
	public string PlayerId;
	public string Alias;
	public bool IsFriend;
	public int Rank;
	public long Value;
	public string FormattedValue;
	public DateTime Date;
}
