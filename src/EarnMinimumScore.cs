using System;

/// <summary>
/// Reach MinimumScore points. Progress is the score earned since the goal started tracking.
/// </summary>
[Serializable]
public class EarnMinimumScore : GoalBase
{
	public int MinimumScore;

	public override int GetCompletedValue()
	{
		return LevelManager.Instance.CurrentScore - _startingValue;
	}

	public override int GetCompletionValueForLevel(BaseLevel level)
	{
		return MinimumScore;
	}

	public override string GetLocalizationKey()
	{
		return "Goal_EarnMinimumScore";
	}

	public override string GetSpecificObjectiveKey()
	{
		return GetLocalizationKey();
	}

	public override string GetIconName()
	{
		return "icon_Score";
	}
}
