/*
 * Rebuilds the A/B testing overrides in Database.Instance.ABTestingData from Swrve resources and
 * applies a few of them to the running game. Init registers one handler per resource class name,
 * records the default mirrors timeout and runs a first ProcessData pass. OnDataInvalidated runs
 * the same pass again. In each pass, OnPreDataProcess resets the data and bumps its version, the
 * Manage handlers write overrides into it, and OnPostDataProcess marks it dirty and pushes the
 * mirrors timeout and the analytics switches out. The reset has to come before the handlers, or it
 * would erase the overrides they just wrote.
 */
using System;
using System.Collections.Generic;
using Swrve.ResourceManager;

public class MainABTestingDataHandler : BaseABTestingDataHandler
{
	/// <summary>
	/// Fallback timeout restored when no override is set. The value 30 stays only if the mirrors
	/// config was not valid at Init.
	/// </summary>
	private float _defaultMirrorsTimeout = 30;

	public override void Init(SwrveSDK swrveSDK)
	{
		base.Init(swrveSDK);

		// The handlers must be mapped before ProcessData runs below, or the first pass would have
		// no handler for any resource class.
		MapResourceClass("configuration", ManageConfigurationResource);
		MapResourceClass("ui", ManageUIResource);
		MapResourceClass("features", ManageFeaturesResource);
		MapResourceClass("level_manager", ManageLevelManagerResource);
		MapResourceClass("level", ManageNormalLevelResource);
		MapResourceClass("minilevel", ManageMiniLevelResource);
		MapResourceClass("power_up", ManagePowerUpResource);
		MapResourceClass("character", ManageCharacterResource);
		MapResourceClass("life_system", ManageLifeSystemResource);
		MapResourceClass("promotion", ManageExternalPromotionsResource);

        // The config value is read before ProcessData. OnPostDataProcess overwrites
        // RequestTimeOut, so reading it afterwards could capture an earlier override instead of
        // the real default.
        if (ConfigPattern<MirrorsConfig, UnityMirrorsConfig>.Instance.IsValid())
        {
            _defaultMirrorsTimeout = ConfigPattern<MirrorsConfig, UnityMirrorsConfig>.Instance.Config.RequestTimeOut;
        }

        ProcessData();
	}

	public override void OnDataInvalidated()
	{
		// ProcessData runs before the feature check so the check reads freshly rebuilt data and
		// not the values from the previous pass.
		base.OnDataInvalidated();

		ProcessData();

		// Once this feature is enabled, the permission event fires and the prompt is marked as
		// asked every time the data is invalidated.
		if (Database.Instance.ABTestingData.IsFeatureEnabled(ABTestingData.ABTestedFeatures.OSControlledNotifications))
		{
			SwrveService.Instance.SDK.NamedEvent("Swrve.push_notification_permission", null);
			AppPersistentData.Permissions.PushNotificationsPermissionAsked = true;
		}
	}

	public override void OnPreDataProcess()
	{
		// Example: with version 4, the reset runs and then the data gets version 5.
		int version = Database.Instance.ABTestingData.Version;
		// Resetting would wipe the version, so it is saved first and then bumped. Each processing
		// pass gets a new version number.
		Database.Instance.ResetToDefaultData(ref Database.Instance.ABTestingData);
		Database.Instance.ABTestingData.Version = ++version;
	}

	public override void OnPostDataProcess()
	{
		// The data is marked dirty before anything below reads it, so the rebuilt values are
		// flagged once they have all been written.
		Database.Instance.ABTestingData.SetDirty();

		if(ConfigPattern<MirrorsConfig, UnityMirrorsConfig>.Instance.IsValid())
		{
			// A negative override, which is the attribute default -1, falls back to the timeout
			// read from the mirrors config at Init.
			ConfigPattern<MirrorsConfig, UnityMirrorsConfig>.Instance.Config.RequestTimeOut = Database.Instance.ABTestingData.MirrorsRequestTimeoutOverride < 0 ? _defaultMirrorsTimeout : Database.Instance.ABTestingData.MirrorsRequestTimeoutOverride;
		}

		// Either adapter can be null when it is not registered with the analytics service; a null
		// adapter is simply not toggled.
		HomeGAAnalyticsAdapter gaAdapter		= UnityService<AnalyticsService>.Instance.GetAdapter<HomeGAAnalyticsAdapter>();
		HomeSwrveAnalyticsAdapter swrveAdapter	= UnityService<AnalyticsService>.Instance.GetAdapter<HomeSwrveAnalyticsAdapter>();

		if (gaAdapter != null)
		{
			// A service is disabled by putting its name in the comma-separated "disable_analytics"
			// list; the match is exact, so case matters.
			gaAdapter.Enabled = !Database.Instance.ABTestingData.DisabledAnalyticServices.Contains("ga");
		}

		if (swrveAdapter != null)
		{
			// For example, a disable_analytics value of "ga,swrve" disables both adapters, while
			// "swrve" alone leaves GA enabled.
			swrveAdapter.Enabled = !Database.Instance.ABTestingData.DisabledAnalyticServices.Contains("swrve");
		}
	}
	
	private void ManageConfigurationResource(SwrveResource res)
	{
		int		intValue;
		string	stringValue;
		
		// Each attribute below is copied only when TryGetAttribute reports success. Otherwise the
		// field keeps whatever ResetToDefaultData left in it during OnPreDataProcess.
		if (res.TryGetAttribute("disable_analytics", null as string, out stringValue))
		{
			Database.Instance.ABTestingData.DisabledAnalyticServices = ExtractParts(',', stringValue);
		}
		// The integer is stored as is and applied in OnPostDataProcess. For example, 10 gives a
		// 10-second mirrors request timeout.
		if (res.TryGetAttribute("mirrors_request_timeout", -1, out intValue))
        {
            Database.Instance.ABTestingData.MirrorsRequestTimeoutOverride = intValue;
        }
		// Any nonzero value turns receipt validation on.
		if (res.TryGetAttribute("apply_iap_validation", 1, out intValue))
        {
            Database.Instance.ABTestingData.ApplyReceiptValidation = intValue != 0;
        }
		// The string overrides here and below are stored verbatim, with no parsing or validation
		// in this handler.
		if (res.TryGetAttribute("progression_gate_key_facebook_id", null as string, out stringValue))
        {
            Database.Instance.ABTestingData.ProgressionGateKeyFacebookIdOverride = stringValue;
        }
		if (res.TryGetAttribute("life_facebook_id", null as string, out stringValue))
        {
            Database.Instance.ABTestingData.LifeFacebookIdOverride = stringValue;
        }
		if (res.TryGetAttribute("download_link", null as string, out stringValue))
        {
            Database.Instance.ABTestingData.DownloadLinkOverride = stringValue;
        }
		// The integers passed here, 12, 6 and 6, are the fallback arguments given to
		// TryGetAttribute. Whether a stored override ends up with that value depends on
		// TryGetAttribute.
		if (res.TryGetAttribute("slushious_waiting_time_in_hours", 12, out intValue))
        {
            Database.Instance.ABTestingData.SlushiousWaitingTimeInHoursOverride = intValue;
        }
		if (res.TryGetAttribute("slushious_autounlock_time_in_days", 6, out intValue))
        {
            Database.Instance.ABTestingData.SlushiousAutoUnlockTimeInDaysOverride = intValue;
        }
		if (res.TryGetAttribute("end_game_reward_id", null as string, out stringValue))
        {
            Database.Instance.ABTestingData.EndGameRewardOverride = stringValue;
        }
		if (res.TryGetAttribute("show_incentive_fb_invite_at_levels", null as string, out stringValue))
        {
            Database.Instance.ABTestingData.ShowIncentiveFBInviteAtLevels = stringValue;
        }
		if (res.TryGetAttribute("show_incentive_fb_invite_time_in_hours", 6, out intValue))
        {
            Database.Instance.ABTestingData.ShowIncentiveFBInviteTimeInHoursOverride = intValue;
        }
		if (res.TryGetAttribute("ftue_to_disable_ids", null as string, out stringValue))
        {
            Database.Instance.ABTestingData.FTUEToDisableIdsOverride = stringValue;
        }
	}

	private void ManageUIResource(SwrveResource res)
	{
		// The loop walks every attribute in the resource, so attribute names are not checked
		// against any known list.
		string stringValue = null;
		// Every attribute of the "ui" resource becomes a view override keyed by the attribute
		// name.
		foreach (var item in res.Attributes)
		{
			// An attribute is skipped when TryGetAttribute does not succeed in reading it as a
			// string.
			if (res.TryGetAttribute(item.Key, null as string, out stringValue))
			{
				Database.Instance.ABTestingData.AddViewOverride(item.Key, stringValue);
			}
		}
	}

	private void ManageFeaturesResource(SwrveResource res)
	{
		int intValue;

		// initialize ab tested features
		foreach (ABTestingData.ABTestedFeatures feature in Enum.GetValues(typeof(ABTestingData.ABTestedFeatures)))
		{
			string key = feature.ToString();
			if (res.TryGetAttribute(key, 0, out intValue))
			{
				// Only the exact value 1 enables a tested feature. A value of 2, or a missing
				// attribute, leaves it off.
				if (intValue == 1)
				{
					Database.Instance.ABTestingData.AddEnabledABTestedFeature(feature);
				}
			}
		}

		// Initialize disabled features
		foreach (ABTestingData.Features feature in Enum.GetValues(typeof(ABTestingData.Features)))
		{
			string key = feature.ToString();
			if (res.TryGetAttribute(key, 0, out intValue))
			{
				// The rule is inverted here: only the exact value 0 disables a feature, and any
				// other value leaves it enabled.
				if (intValue == 0)
				{
					Database.Instance.ABTestingData.AddDisabledFeature(feature);
				}
			}
		}
	}

	private void ManageLevelManagerResource(SwrveResource res)
	{
		// The override is stored only when at least one attribute is present. Fields left unset
		// keep the values the constructor gives them.
		ABTestingData.LevelManagerDataOverride levelManagerOverride = new ABTestingData.LevelManagerDataOverride();
		bool addOverrideToDatabase = false;
		
		int coinOddValue;
		// Either attribute on its own is enough to store the override.
		if(res.TryGetAttribute("coin_odd", 0, out coinOddValue))
		{
			addOverrideToDatabase = true;
			levelManagerOverride.CoinOdd = coinOddValue;
		}

		int spawnCoins;
		if (res.TryGetAttribute("spawn_coins_at_boov_number", 0, out spawnCoins))
		{
			addOverrideToDatabase = true;
			levelManagerOverride.SpawnCoinsAtBoovNumber = spawnCoins;
		}
		
		if(addOverrideToDatabase)
		{
			Database.Instance.ABTestingData.LevelManagerOverride = levelManagerOverride;
		}
	}

	private void ManageNormalLevelResource(SwrveResource res)
	{
		// Level resources without a uid are ignored. The uid is read again inside
		// ManageLevelResource to name the override.
		string uId				= res.GetUid();
		if (uId == null) return;

		ABTestingData.LevelDataOverride levelDataOverride;
		bool addOverrideToDatabase;
		ManageLevelResource(res, out levelDataOverride, out addOverrideToDatabase);

		if (addOverrideToDatabase)
		{
			Database.Instance.ABTestingData.AddLevelDataOverride(levelDataOverride);
		}
	}

	private void ManageMiniLevelResource(SwrveResource res)
	{
		// Mini levels go through the same parser as normal levels but are stored in a separate
		// collection through AddMiniLevelDataOverride.
		string uId				= res.GetUid();
		if (uId == null) return;

		ABTestingData.LevelDataOverride levelDataOverride;
		bool addOverrideToDatabase;
		ManageLevelResource(res, out levelDataOverride, out addOverrideToDatabase);

		if (addOverrideToDatabase)
		{
			Database.Instance.ABTestingData.AddMiniLevelDataOverride(levelDataOverride);
		}
	}
	
	/// <summary>
	/// Shared parser for normal levels and mini levels. A malformed attribute is skipped without
	/// touching the others, and addOverrideToDatabase is set once anything parses.
	/// </summary>
	private void ManageLevelResource(SwrveResource res, out ABTestingData.LevelDataOverride levelDataOverride, out bool addOverrideToDatabase)
	{
		string uId						= res.GetUid();
		// A fresh override is built on every call, so both out parameters are always assigned
		// before any attribute is read.
		levelDataOverride				= new ABTestingData.LevelDataOverride(uId);
		addOverrideToDatabase			= false;

		string strValue;
		List<string> parts;
		if (res.TryGetAttribute("stars", null as string, out strValue))
		{
			// Example: "100,abc,300" has three parts, but "abc" does not parse, so
			// StarRequirements becomes null and stars alone do not set the add flag.
			parts = ExtractParts(',', strValue);
			
			// Stars must be exactly three integers. One bad entry drops the whole list, and
			// sorting makes "300,100,200" become ascending thresholds.
			if (parts.Count == 3)
			{
				int intValue = -1;
				levelDataOverride.StarRequirements = new List<int>();
				for (int i = 0; i < parts.Count; i++)
				{
					if (int.TryParse(parts[i], out intValue))
					{
						levelDataOverride.StarRequirements.Add(intValue);
					}
					else
					{
						levelDataOverride.StarRequirements = null;
						break;
					}
				}
				
				if (levelDataOverride.StarRequirements != null)
				{
					addOverrideToDatabase = true;
					// Make sure the configuration is valid
					levelDataOverride.StarRequirements.Sort();
				}
			}
		}

		if (res.TryGetAttribute("restriction", null as string, out strValue))
		{
			parts = ExtractParts(',', strValue);
			
			// The format is "moves,N" or "time,N" in any case; an unknown type is ignored.
			if (parts.Count == 2)
			{
				// Example: "Moves,25" gives LimitedMoves with MaximumMoves 25, while "time,abc"
				// gives TimeLimit but fails the int parse and is ignored.
				BaseLevel.RestrictionType? restrictionType = GetRestrictionType(parts[0]);
				if (restrictionType.HasValue)
				{
					int intValue = -1;
					if (int.TryParse(parts[1], out intValue))
					{
						if (restrictionType == BaseLevel.RestrictionType.TimeLimit && restrictionType.HasValue)
						{
							TimeLimit timeLimit = new TimeLimit();
							timeLimit.Limit = intValue;
							levelDataOverride.Restriction = timeLimit;
							addOverrideToDatabase = true;
						}
						else if (restrictionType == BaseLevel.RestrictionType.LimitedMoves && restrictionType.HasValue)
						{
							LimitedMoves limitedMoves = new LimitedMoves(); ;
							limitedMoves.MaximumMoves = intValue;
							levelDataOverride.Restriction = limitedMoves;
							addOverrideToDatabase = true;
						}
					}
				}
			}
		}

		string goalCount;
		List<string> goalCounts;
		if (res.TryGetAttribute("goal_counts", null as string, out goalCount))
		{
			// Example: "5,all" produces GoalCounts [5, int.MaxValue].
			goalCounts	= ExtractParts(',', goalCount);
			// GoalCounts is replaced here even when the attribute later turns out to be malformed,
			// in which case it ends as null.
			levelDataOverride.GoalCounts = new List<int>();

			for (int i = 0; i < goalCounts.Count; i++)
			{
				string strValueTmp = goalCounts[i];
				int intValue;

				// "all" is stored as int.MaxValue, which stands for an unbounded goal count.
				if (strValueTmp == "all")
				{
					levelDataOverride.GoalCounts.Add(int.MaxValue);
				}
				else if (int.TryParse(strValueTmp, out intValue))
				{
					levelDataOverride.GoalCounts.Add(intValue);
				}
				else
				{
					// One bad entry drops every goal count. Counts parsed before the bad entry
					// have already set the add flag, though.
					levelDataOverride.GoalCounts = null;
					break;
				}

				if (levelDataOverride.GoalCounts != null)
				{
					addOverrideToDatabase = true;
				}
			}
		}

		int rainbowSpawnRate;
		// This and the following integer attributes each set the add flag on their own, whatever
		// value they hold.
		if (res.TryGetAttribute("rainbow_spawn_rate", 0, out rainbowSpawnRate))
		{
			addOverrideToDatabase = true;
			levelDataOverride.RainbowSpawnRate = rainbowSpawnRate;
		}

		int bombDetonationCounter;
		if (res.TryGetAttribute("bomb_detonation_counter", 0, out bombDetonationCounter))
		{
			addOverrideToDatabase = true;
			levelDataOverride.BombDetonationCounter = bombDetonationCounter;
		}

		int boovCount;
		if (res.TryGetAttribute("boov_count", 0, out boovCount))
		{
			addOverrideToDatabase = true;
			levelDataOverride.BoovCount = boovCount;
		}

		int goalObjectAtStart;
		if (res.TryGetAttribute("goal_object_spawn_at_start", 0, out goalObjectAtStart))
		{
			addOverrideToDatabase = true;
			// Only a positive value turns spawning at start on; 0 or a negative value turns it
			// off.
			levelDataOverride.GoalObjectSpawnAtStart = goalObjectAtStart > 0;
		}

		int goalObjectEvery;
		if (res.TryGetAttribute("goal_object_spawn_every", 0, out goalObjectEvery))
		{
			addOverrideToDatabase = true;
			levelDataOverride.GoalObjectSpawnEvery = goalObjectEvery;
		}

		int maxGoalObjectOnScreen;
		if (res.TryGetAttribute("max_goal_object_on_screen", 0, out maxGoalObjectOnScreen))
		{
			addOverrideToDatabase = true;
			levelDataOverride.MaxGoalObjectOnScreen = maxGoalObjectOnScreen;
		}
		
		string allOtherObjectOverridesString;
		List<string> allOtherObjectOverrides;
		if (res.TryGetAttribute("other_objects_overrides", null as string, out allOtherObjectOverridesString))
		{
			// Entries are separated by ';' and each one reads "prefab,maxOnScreen,spawnEvery". A
			// malformed entry is skipped, and a repeated prefab keeps its last entry.
			allOtherObjectOverrides = ExtractParts(';', allOtherObjectOverridesString);
			for (int i = 0; i < allOtherObjectOverrides.Count; i++)
			{
				List<string> otherObjectOverride = ExtractParts(',', allOtherObjectOverrides[i]);
				
				int maxOnScreen, spawnEvery;
				if (otherObjectOverride.Count == 3
				    && int.TryParse(otherObjectOverride[1], out maxOnScreen)
				    && int.TryParse(otherObjectOverride[2], out spawnEvery))
				{
					ABTestingData.OtherObjectToSpawnOverride otherObjectToSpawnOverride = new ABTestingData.OtherObjectToSpawnOverride(otherObjectOverride[0]);
					otherObjectToSpawnOverride.SpawnEvery = spawnEvery;
					otherObjectToSpawnOverride.MaxOnScreen = maxOnScreen;
					// The entry is keyed by the override's PrefabName, which is the first part of
					// the entry as passed to the constructor.
					levelDataOverride.OtherObjectToSpawnOverrides[otherObjectToSpawnOverride.PrefabName] = otherObjectToSpawnOverride;
					addOverrideToDatabase = true;
				}
			}

		}
	}

	private void ManagePowerUpResource(SwrveResource res)
	{
		// Power-up overrides are matched by uid, and a resource without one is ignored.
		string uId									= res.GetUid();
		if (uId == null) return;

		ABTestingData.PowerUpOverride powerUpOverride	= new ABTestingData.PowerUpOverride(uId);
		bool addOverrideToDatabase						= false;
		
		int cooldown;
		if(res.TryGetAttribute("cooldown", 0, out cooldown))
		{
			addOverrideToDatabase = true;
			powerUpOverride.Cooldown = cooldown;
		}

		if(addOverrideToDatabase)
		{
			// An override is added only when cooldown was read, so a power-up with no usable
			// attribute leaves no entry.
			Database.Instance.ABTestingData.AddPowerUpOverride(powerUpOverride);
		}
	}

	private void ManageCharacterResource(SwrveResource res)
	{
		string uId										= res.GetUid();
		if (uId == null) return;

		ABTestingData.CharacterOverride characterOverride	= new ABTestingData.CharacterOverride(uId);
		bool addOverrideToDatabase							= false;

		int specialMove;
		// Only special_move_boov_count is read for characters; the override is added when that
		// attribute was read.
		if (res.TryGetAttribute("special_move_boov_count", 0, out specialMove))
		{
			addOverrideToDatabase = true;
			characterOverride.SpecialMoveBoovCount = specialMove;
		}

		if(addOverrideToDatabase)
		{
			Database.Instance.ABTestingData.AddCharacterOverride(characterOverride);
		}
	}

	private void ManageLifeSystemResource(SwrveResource res)
	{
		int maxLives;
		// A value of -1 marks the override as unset, and it is also the default when the attribute
		// cannot be read.
		if(res.TryGetAttribute("max_lives", -1, out maxLives))
		{
			Database.Instance.ABTestingData.MaxLivesOverride = maxLives;
		}
		// The maxLives variable is reused here; the extended cap is stored in a separate field
		// from the normal one.
		if(res.TryGetAttribute("max_lives_extended", -1, out maxLives))
		{
			Database.Instance.ABTestingData.ExtendedMaxLivesOverride = maxLives;
		}
	}

	private void ManageExternalPromotionsResource(SwrveResource res)
	{
		string uId = res.GetUid();
		// Only uids starting with "promo_" count. The last matching resource processed replaces
		// any earlier promotion.
		if (uId == null || !uId.StartsWith("promo_")) return;

		// Example: the uid "promo_summer" becomes the promotion name "summer".
		string promoName = uId.Remove(0, "promo_".Length);
		// A uid of exactly "promo_" leaves an empty name, so no promotion is created and any
		// earlier one stays.
		if (promoName != string.Empty)
		{
			Database.Instance.ABTestingData.Promotion = new ABTestingData.ExternalPromotion(promoName);
		}
	}
	
	private BaseLevel.RestrictionType? GetRestrictionType(string restrictionTypeCode)
	{
		// Lowercasing makes the match case-insensitive, so "MOVES" and "Time" are both accepted.
		string restrictionTypeCodeLowerCase = restrictionTypeCode.ToLower();
		switch (restrictionTypeCodeLowerCase)
		{
		case "moves":
			return BaseLevel.RestrictionType.LimitedMoves;
		
		case "time":
			return BaseLevel.RestrictionType.TimeLimit;
		}
		
		// A null result tells ManageLevelResource to ignore the restriction attribute altogether.
		return null;
	}
}
