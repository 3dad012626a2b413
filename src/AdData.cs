/*
 * Stores three integer ad thresholds, two defaulting to 15 and 2, on a DataPage asset.
 */
using UnityEngine;

public class AdData : DataPage 
{
	public int MaximumMoneySpentToShowAds;
	public int MinimumLevelCompletedBeforeAdsShown = 15;
	public int MinimumGamesPlayedInSessionBeforeAdsShown = 2;
}
