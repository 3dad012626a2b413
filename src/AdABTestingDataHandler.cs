/*
 * Copies three integer ad thresholds from the remote "ads_config" resource into the database's ad
 * data. Init registers that handler and processes data at once, and each invalidation processes
 * again. The pre-process hook resets the ad data to defaults, and the post-process hook marks it
 * dirty.
 */
using Swrve.ResourceManager;

public class AdABTestingDataHandler : BaseABTestingDataHandler
{
	public override void Init(SwrveSDK swrveSDK)
	{
		base.Init(swrveSDK);

		MapResourceClass("ads_config", ManageAdConfigurationResource);

		ProcessData();
	}

	public override void OnDataInvalidated()
	{
		base.OnDataInvalidated();		
		ProcessData();
	}
	
	public override void OnPreDataProcess()
	{
		Database.Instance.ResetToDefaultData(ref Database.Instance.AdData);
	}
	
	public override void OnPostDataProcess()
	{
		Database.Instance.AdData.SetDirty();
	}

	private void ManageAdConfigurationResource(SwrveResource res)
	{
		int value;

		// Each field is assigned only when its attribute is found; otherwise it keeps its current
		// value.
		if(res.TryGetAttribute("max_money_spent", 0, out value))
		{
			Database.Instance.AdData.MaximumMoneySpentToShowAds = value;
		}

		if(res.TryGetAttribute("min_games_played_this_session", 0, out value))
		{
			Database.Instance.AdData.MinimumGamesPlayedInSessionBeforeAdsShown = value;
		}

		if(res.TryGetAttribute("min_level_completed", 0, out value))
		{
			Database.Instance.AdData.MinimumLevelCompletedBeforeAdsShown = value;
		}
	}
}
