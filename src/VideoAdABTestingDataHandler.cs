/*
 * Reads video ad settings from remote resources into Database.Instance.VideoAdData. Init binds
 * three resource classes to handler methods, seeds default view limits and reward amounts, then
 * calls ProcessData, and OnDataInvalidated calls ProcessData again. OnPreDataProcess resets
 * VideoAdData to its defaults and OnPostDataProcess marks it dirty. Each handler writes a field
 * only when TryGetAttribute returns true, meaning the trimmed attribute is non-empty and not
 * kDefaultValue, so an absent or default-valued attribute leaves that field as it was.
 */
using Swrve.ResourceManager;
using System;
using VideoAdRewardEnum = VideoAdData.RewardType;

/// <summary>
/// Handles the parsing of AB testing data from SwrveSDK resources and mapping them to our database.
/// </summary>
public class VideoAdABTestingDataHandler : BaseABTestingDataHandler
{
	public override void Init(SwrveSDK swrveSDK)
	{
		base.Init(swrveSDK);

		// Binds each resource class name to the handler that parses resources of that class.
		MapResourceClass("video_ad_mapscreen_config", ManageMapscreenConfigurationResource);
        MapResourceClass("video_ad_failscreen_config", ManageFailscreenConfigurationResource);
        MapResourceClass("video_ad_common_config", ManageCommonConfigurationResource);

        // defaults
        Database.Instance.VideoAdData.MaxViewsPerDayInMapScreen = 3;
        Database.Instance.VideoAdData.MaxViewsPerDayAfterLevelFail = 3;
        Database.Instance.VideoAdData.CurrentMapScreenReward.RewardQuantity = 3;
        Database.Instance.VideoAdData.CurrentFailScreenReward.MoveQuantity = 5;
        Database.Instance.VideoAdData.CurrentFailScreenReward.TimeQuantity = 30;


        // Runs only after the handlers are bound and the defaults are seeded, so this first pass
        // can parse every mapped class.
        ProcessData();
	}

	public override void OnDataInvalidated()
	{
		base.OnDataInvalidated();
		// Parses again on invalidation so VideoAdData follows the current resources.
		ProcessData();
	}

    public override void OnPreDataProcess()
    {
        // Passed by ref, so the Database field itself can be replaced with a default instance.
        Database.Instance.ResetToDefaultData(ref Database.Instance.VideoAdData);
    }

    public override void OnPostDataProcess()
    {
        Database.Instance.VideoAdData.SetDirty();
    }

    private void ManageMapscreenConfigurationResource(SwrveResource res)
    {
        // Parse reward type and convert it to our enum
        string rewardTypeCode;
        // The "coin" fallback is never stored, because a false return skips the branch. A code
        // such as "life" becomes Life; an unknown code yields null and leaves RewardItem
        // unchanged.
        if (res.TryGetAttribute("reward_type", "coin", out rewardTypeCode))
        {
            VideoAdRewardEnum? type = GetVideoAdRewardType(rewardTypeCode);
            if (type.HasValue)
            {
                Database.Instance.VideoAdData.CurrentMapScreenReward.RewardItem = type.Value;
            }
        }

        // Parse reward quantity
        int rewardQuantity;
        if (res.TryGetAttribute("reward_quantity", 3, out rewardQuantity))
        {
            Database.Instance.VideoAdData.CurrentMapScreenReward.RewardQuantity = rewardQuantity;
        }

        // Parse auto appearance frequency
        int autoAppearanceFrequency;
        // A missing frequency keeps the previous value instead of writing the 0 fallback.
        if (res.TryGetAttribute("mapscreen_auto_appear_frequency", 0, out autoAppearanceFrequency))
        {
            Database.Instance.VideoAdData.MapScreenAutoAppearanceFrequency = autoAppearanceFrequency;
        }
    }

    private void ManageFailscreenConfigurationResource(SwrveResource res)
    {
        // Parse move quantity
        int moveQuantity;
        if (res.TryGetAttribute("move_quantity", 5, out moveQuantity))
        {
            Database.Instance.VideoAdData.CurrentFailScreenReward.MoveQuantity = moveQuantity;
        }

        // Parse time quantity
        int timeQuantity;
        if (res.TryGetAttribute("time_quantity", 30, out timeQuantity))
        {
            Database.Instance.VideoAdData.CurrentFailScreenReward.TimeQuantity = timeQuantity;
        }
    }

    private void ManageCommonConfigurationResource(SwrveResource res)
    {
        // Parse max view counts
        int maxViewCount;
        // maxViewCount is reused for both limits; each TryGetAttribute call overwrites it before
        // its own check, so one limit can update while the other keeps its value.
        if (res.TryGetAttribute("max_views_per_day_in_map_screen", 3, out maxViewCount))
        {
            Database.Instance.VideoAdData.MaxViewsPerDayInMapScreen = maxViewCount;
        }
        if (res.TryGetAttribute("max_views_per_day_after_level_fail", 3, out maxViewCount))
        {
            Database.Instance.VideoAdData.MaxViewsPerDayAfterLevelFail = maxViewCount;
        }

        // Parse non paying user threshold for auto appearance
        int nonPayingUserThreshold;
        // The threshold is written only for a real value; the 0 fallback never reaches the
        // database.
        if (res.TryGetAttribute("non_paying_user_threshold", 0, out nonPayingUserThreshold))
        {
            Database.Instance.VideoAdData.NonPayingUserThresholdForAutoAppearance = nonPayingUserThreshold;
        }
    }

    /// <summary>
    /// Gets the type of the video ad reward.
    /// </summary>
    /// <returns>The type of the video ad reward.</returns>
    /// <param name="typeCode">Type code.</param>
    private VideoAdRewardEnum? GetVideoAdRewardType(string typeCode)
    {
        // Matching is exact and case-sensitive, so "Coin" or "all_powerups" fall through to
        // default and return null.
        switch (typeCode)
        {
            case ("coin"):
                return VideoAdRewardEnum.Coin;
            case ("life"):
                return VideoAdRewardEnum.Life;
            case ("rainbowfy"):
                return VideoAdRewardEnum.RainbowfyPowerUp;
            case ("crossClear"):
                return VideoAdRewardEnum.CrossClearPowerUp;
            case ("magnetic"):
                return VideoAdRewardEnum.MagneticPowerUp;
            case ("allPowerups"):
                return VideoAdRewardEnum.AllPowerUps;
            default:
                return null;
        }
    }
}
