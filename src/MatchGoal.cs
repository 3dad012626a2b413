using System;

/// <summary>
/// Pop MatchNumber pieces of one colour. Progress is the colour's match count since the goal
/// started tracking.
/// </summary>
[Serializable]
public class MatchGoal : GoalBase
{
	public Boov.Colors Color;
	public int MatchNumber;

	public override int GetCompletedValue()
	{
		return LevelManager.Instance.GetNumberOfMatches(Color) - _startingValue;
	}

	public override int GetCompletionValueForLevel(BaseLevel level)
	{
		return MatchNumber;
	}

	public override string GetLocalizationKey()
	{
		return "Goal_MatchGoal";
	}

	public override string GetSpecificObjectiveKey()
	{
		return GetLocalizationKey();
	}

	public override string GetIconName()
	{
		return "icon_BoovTile";
	}
}
