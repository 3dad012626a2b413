using System;

/// <summary>
/// An achievement as the game platform describes it, with the player's progress on it.
/// </summary>
public class GamePlatformAchievement
{
	public string Identifier;
	public string Title;
	public string UnachievedDescription;
	public string AchievedDescription;
	public bool IsHidden;
	public int PointValue;
	public bool IsUnlocked;
	public DateTime LastReportedDate;
	/// <summary>
	/// Progress from 0 to 1.
	/// </summary>
	public double CompletionRatio;
	public int CompletionSteps;
	public int CompletionStepsTotal;
}
