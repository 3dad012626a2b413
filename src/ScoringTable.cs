using System;
using System.Collections.Generic;

/// <summary>
/// Points per piece by its place in the chain, and per power (indexed like
/// LevelManager.PowersInMatch) for triggering or creating that power tile.
/// </summary>
[Serializable]
public class ScoringTable
{
	[Serializable]
	public class PowerScores
	{
		public int TriggeredScore;
		public int CreatedScore;
	}

	public int MaxScore = int.MaxValue;
	public List<int> MatchScoreByIndexInMatch = new List<int>();
	public List<PowerScores> PowerScoresByPowerIndex = new List<PowerScores>();

	/// <summary>
	/// Chains longer than the table keep the last entry's score.
	/// </summary>
	public int GetMatchScoreByIndexInMatch(int index)
	{
		if (MatchScoreByIndexInMatch.Count == 0)
		{
			return 0;
		}
		return MatchScoreByIndexInMatch[Math.Min(Math.Max(index, 0), MatchScoreByIndexInMatch.Count - 1)];
	}

	/// <summary>
	/// Null for a power the table does not list (GetPowerIndex gives -1 for an unknown power).
	/// </summary>
	public PowerScores GetPowerScoresByPowerIndex(int index)
	{
		if (index < 0 || index >= PowerScoresByPowerIndex.Count)
		{
			return null;
		}
		return PowerScoresByPowerIndex[index];
	}
}
