/*
 * Configures video ad rewards: one map-screen reward, move and time amounts for the level-fail
 * screen, daily view caps per screen and a map-screen auto-appearance interval.
 */
using System;
using UnityEngine;

public class VideoAdData : DataPage
{
	public enum RewardType
	{
		Coin,
		Life,
		RainbowfyPowerUp,
		CrossClearPowerUp,
		MagneticPowerUp,
		AllPowerUps
	}

	[Serializable]
	public class MapScreenReward
	{
		public RewardType RewardItem;
		public int RewardQuantity = 1;
	}
	
	[Serializable]
	public class FailScreenReward
	{
		public int MoveQuantity = 5;
		public int TimeQuantity = 30;
	}

	public MapScreenReward CurrentMapScreenReward;
	public FailScreenReward CurrentFailScreenReward;
	
	public int MaxViewsPerDayInMapScreen = 3;
	public int MaxViewsPerDayAfterLevelFail = 3;
	/// <summary>
	/// Default is 20 * 60 = 1200.
	/// </summary>
	public int MapScreenAutoAppearanceFrequency = 20 * 60;
	public int NonPayingUserThresholdForAutoAppearance;
}
