/*
 * Stores optional overrides for level, power-up, character and view settings, plus two
 * feature-flag lists, on a data page. The constructor creates nothing, so every collection stays
 * null until OnEnable runs. OnEnable then resets each collection to empty and each override to
 * null or -1. The Add methods file records by their key, and the Get methods return null when no
 * record exists, so callers can fall back to their own values.
 */
using System;
using System.Collections.Generic;

public class ABTestingData : DataPage
{
    public enum ABTestedFeatures
    {
        WheelOfSmek,
        MapScreenTheater,
        FailScreenTheater,
        OSControlledNotifications,
        SpecialOffers,
        UnlimitedLives,
        MiniMap,
    }

    public enum Features
    {
        Helpshift,
        MessageCenter,
        LifeGifting,
        Narration,
    }

    /// <summary>
    /// Both fields start at -1, the same value OnEnable gives unset integer overrides on the page.
    /// </summary>
    public class LevelManagerDataOverride
    {
        public int CoinOdd = -1;
        public int SpawnCoinsAtBoovNumber = -1;
    }

    /// <summary>
    /// Integer fields start at -1 and reference fields at null. Only the name and the empty
    /// spawn-override dictionary are set by the constructor.
    /// </summary>
    public class LevelDataOverride
    {
        public string LevelName;
        public int RainbowSpawnRate = -1;
        public RestrictionBase Restriction;
        public int BombDetonationCounter = -1;
        public int BoovCount = -1;
        public List<int> StarRequirements;
        public List<int> GoalCounts;
        public int GoalObjectSpawnEvery = -1;
        public int MaxGoalObjectOnScreen = -1;
        /// <summary>
        /// Nullable, so an unset value (null) can be told apart from an explicit false.
        /// </summary>
        public bool? GoalObjectSpawnAtStart;
        /// <summary>
        /// Keyed by string. It starts empty rather than null, so entries can be added right away.
        /// </summary>
        public Dictionary<string, OtherObjectToSpawnOverride> OtherObjectToSpawnOverrides;

        public LevelDataOverride(string levelName)
        {
            LevelName = levelName;
            OtherObjectToSpawnOverrides = new Dictionary<string, OtherObjectToSpawnOverride>();
        }
    }

    public class OtherObjectToSpawnOverride
    {
        public string PrefabName;
        public int SpawnEvery = -1;
        public int MaxOnScreen = -1;

        public OtherObjectToSpawnOverride(string prefabName)
        {
            PrefabName = prefabName;
        }
    }

    public class PowerUpOverride
    {
        public string PowerUpId;
        public int Cooldown = -1;

        public PowerUpOverride(string powerUpId)
        {
            PowerUpId = powerUpId;
        }
    }

    public class CharacterOverride
    {
        public string CharacterId;
        public int SpecialMoveBoovCount = -1;

        public CharacterOverride(string characterId)
        {
            CharacterId = characterId;
        }
    }

    public class ExternalPromotion
    {
        /// <summary>
        /// The setter is private, so after construction the Id cannot be changed from outside the
        /// class.
        /// </summary>
        public string Id { get; private set; }

        public ExternalPromotion(string id)
        {
            Id = id;
        }

        private ExternalPromotion() {}
    }

    /// <summary>
    /// Does nothing. The dictionaries and lists are only created in OnEnable, so any Add, Get or
    /// IsFeatureEnabled call before it would hit a null collection.
    /// </summary>
    public ABTestingData()
    {}

    public int Version { get; set; }
    public LevelManagerDataOverride LevelManagerOverride { get; set; }
    public Dictionary<string, LevelDataOverride> LevelDataOverrides { get; protected set; }
    public Dictionary<string, LevelDataOverride> MiniLevelDataOverrides { get; protected set; }
    public Dictionary<string, PowerUpOverride> PowerUpOverrides { get; protected set; }
    public Dictionary<string, CharacterOverride> CharacterOverrides { get; protected set; }
    public Dictionary<string, string> ViewOverrides { get; protected set; }
    public int MirrorsRequestTimeoutOverride { get; set; }
    public string ProgressionGateKeyFacebookIdOverride { get; set; }
    public string LifeFacebookIdOverride { get; set; }
    public string DownloadLinkOverride { get; set; }
    public int SlushiousWaitingTimeInHoursOverride { get; set; }
    public int SlushiousAutoUnlockTimeInDaysOverride { get; set; }
    public string EndGameRewardOverride { get; set; }
    public string ShowIncentiveFBInviteAtLevels { get; set; }
    public int ShowIncentiveFBInviteTimeInHoursOverride { get; set; }
    public string FTUEToDisableIdsOverride { get; set; }
    public int MaxLivesOverride { get; set; }
    public int ExtendedMaxLivesOverride { get; set; }
    public bool ApplyReceiptValidation { get; set; }
    public List<string> DisabledAnalyticServices { get; set; }
    public List<ABTestedFeatures> EnabledABTestedFeatures { get; protected set; }
    public List<Features> DisabledFeatures { get; protected set; }
    public ExternalPromotion Promotion { get; set; }

    /// <summary>
    /// Calls the base first, then rebuilds every collection as new and empty, which drops any
    /// overrides added earlier. Integer overrides go to -1 and string overrides to null, for
    /// example MaxLivesOverride = -1.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();
        Version = 0;
        LevelDataOverrides = new Dictionary<string, LevelDataOverride>();
        MiniLevelDataOverrides = new Dictionary<string, LevelDataOverride>();
        PowerUpOverrides = new Dictionary<string, PowerUpOverride>();
        CharacterOverrides = new Dictionary<string, CharacterOverride>();
        ViewOverrides = new Dictionary<string, string>();
        EnabledABTestedFeatures = new List<ABTestedFeatures>();
        DisabledFeatures = new List<Features>();
        LevelManagerOverride = null;
        ApplyReceiptValidation = false;
        ProgressionGateKeyFacebookIdOverride = null;
        LifeFacebookIdOverride = null;
        DownloadLinkOverride = null;
        MirrorsRequestTimeoutOverride = -1;
        MaxLivesOverride = -1;
        ExtendedMaxLivesOverride = -1;
        DisabledAnalyticServices = new List<string>();
        SlushiousWaitingTimeInHoursOverride = -1;
        SlushiousAutoUnlockTimeInDaysOverride = -1;
        EndGameRewardOverride = null;
        ShowIncentiveFBInviteAtLevels = null;
        ShowIncentiveFBInviteTimeInHoursOverride = -1;
        FTUEToDisableIdsOverride = null;
    }

    /// <summary>
    /// Keyed by LevelName, so a second override for the same mini level replaces the first instead
    /// of throwing. A null LevelName makes the dictionary throw ArgumentNullException.
    /// </summary>
    public void AddMiniLevelDataOverride(LevelDataOverride dataOverride)
    {
        MiniLevelDataOverrides[dataOverride.LevelName] = dataOverride;
    }

    /// <summary>
    /// Same replace-by-key rule as the mini-level version, but into the separate LevelDataOverrides
    /// map, so a level and a mini level may share a name.
    /// </summary>
    public void AddLevelDataOverride(LevelDataOverride dataOverride)
    {
        LevelDataOverrides[dataOverride.LevelName] = dataOverride;
    }

    public void AddPowerUpOverride(PowerUpOverride dataOverride)
    {
        PowerUpOverrides[dataOverride.PowerUpId] = dataOverride;
    }

    public void AddCharacterOverride(CharacterOverride dataOverride)
    {
        CharacterOverrides[dataOverride.CharacterId] = dataOverride;
    }

    /// <summary>
    /// Maps one view name to another. Calling again with the same base name overwrites the earlier
    /// replacement.
    /// </summary>
    public void AddViewOverride(string baseViewName, string replacementViewName)
    {
        ViewOverrides[baseViewName] = replacementViewName;
    }

    public void AddEnabledABTestedFeature(ABTestedFeatures feature)
    {
        // The Contains check keeps the list free of duplicates, so adding SpecialOffers twice
        // leaves one entry.
        if (!EnabledABTestedFeatures.Contains(feature)) { EnabledABTestedFeatures.Add(feature); }
    }

    public void AddDisabledFeature(Features feature)
    {
        if (!DisabledFeatures.Contains(feature)) { DisabledFeatures.Add(feature); }
    }

    /// <summary>
    /// Returns null rather than throwing when the level has no override. A null levelName still
    /// throws from TryGetValue.
    /// </summary>
    public LevelDataOverride GetLevelDataOverride(string levelName)
    {
        LevelDataOverride dataOverride;

        if (!LevelDataOverrides.TryGetValue(levelName, out dataOverride))
        {
            return null;
        }

        return dataOverride;
    }

    public LevelDataOverride GetMiniLevelDataOverride(string levelName)
    {
        LevelDataOverride dataOverride;

        if (!MiniLevelDataOverrides.TryGetValue(levelName, out dataOverride))
        {
            return null;
        }

        return dataOverride;
    }

    public PowerUpOverride GetPowerUpOverride(string powerUpId)
    {
        PowerUpOverride dataOverride;

        if (!PowerUpOverrides.TryGetValue(powerUpId, out dataOverride))
        {
            return null;
        }

        return dataOverride;
    }

    public CharacterOverride GetCharacterOverride(string characterId)
    {
        CharacterOverride dataOverride;

        if (!CharacterOverrides.TryGetValue(characterId, out dataOverride))
        {
            return null;
        }

        return dataOverride;
    }

    /// <summary>
    /// Returns the replacement view name, or null when the view is not remapped.
    /// </summary>
    public string GetViewOverride(string viewName)
    {
        string dataOverride;

        if (!ViewOverrides.TryGetValue(viewName, out dataOverride))
        {
            return null;
        }

        return dataOverride;
    }

    /// <summary>
    /// Opt-in: an A/B-tested feature counts as on only after AddEnabledABTestedFeature has listed
    /// it. With an empty list every such feature is off.
    /// </summary>
    public bool IsFeatureEnabled(ABTestedFeatures feature)
    {
        return EnabledABTestedFeatures.Contains(feature);
    }

    /// <summary>
    /// Opt-out: a regular feature counts as on unless AddDisabledFeature has listed it. With an
    /// empty list, for example, Narration is on.
    /// </summary>
    public bool IsFeatureEnabled(Features feature)
    {
        return !DisabledFeatures.Contains(feature);
    }
}
