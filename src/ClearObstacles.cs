using System;

/// <summary>
/// Clear MatchNumber obstacles of one kind, or every one the level's packs hold when ClearAll is
/// set. Obstacle names are the class names the level registers its obstacle matches under.
/// </summary>
[Serializable]
public class ClearObstacles : GoalBase
{
	public enum ObstacleType
	{
		Bomb,
		Switch,
		BoovBaby,
		BoovCluster,
		ObjectDelivery,
		Gorg,
		Frozen,
		Infected,
		LineDestroyerObject,
		Bubble
	}

	public enum ObjectDeliveryIcons
	{
		Default,
		PurpleSlush,
		OrangeSlush,
		GreenSlush
	}

	public ObstacleType Obstacle;
	public bool ClearAll;
	public int MatchNumber;
	public ObjectDeliveryIcons ObjectDeliveryIcon;

	public override int GetCompletedValue()
	{
		return LevelManager.Instance.GetNumberOfObstacleMatches(Obstacle.ToString()) - _startingValue;
	}

	public override int GetCompletionValueForLevel(BaseLevel level)
	{
		if (ClearAll)
		{
			// An obstacle kind that is no LevelObject gives a null type, and so the level's total.
			return level.GetObstacleCount(Type.GetType(Obstacle.ToString()));
		}
		return MatchNumber;
	}

	public override string GetLocalizationKey()
	{
		return "Goal_ClearObstacles_" + Obstacle;
	}

	public override string GetSpecificObjectiveKey()
	{
		return (ClearAll ? "Goal_ClearAllObstacles_" : "Goal_ClearObstacles_") + Obstacle;
	}

	public override string GetIconName()
	{
		return GetIconName(-1);
	}

	/// <summary>
	/// Slush deliveries use their colour's icon; every other kind has one icon whatever the level
	/// (-1 when no level applies).
	/// </summary>
	public string GetIconName(int levelNumber)
	{
		if (Obstacle == ObstacleType.ObjectDelivery)
		{
			switch (ObjectDeliveryIcon)
			{
			case ObjectDeliveryIcons.PurpleSlush: return "icon_SlushPurple";
			case ObjectDeliveryIcons.OrangeSlush: return "icon_SlushOrange";
			case ObjectDeliveryIcons.GreenSlush: return "icon_SlushGreen";
			}
		}
		return "icon_" + Obstacle;
	}
}
