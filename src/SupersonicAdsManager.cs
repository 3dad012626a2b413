/*
 * Acts as the hub for rewarded video ads. Start wires each VideoAdProvider's events and calls Init
 * on it, and the manager re-raises availability, reward and close notices through its own public
 * Actions. The two availability properties gate videos on an A/B feature flag, a daily view limit,
 * the player not being a minor, and at least one provider having ads. Update resets the daily
 * count once a day has passed since the first view. ShowVideo mutes audio, and OnPlayerClosedVideo
 * restores it according to the settings.
 */
using UnityEngine;

public class SupersonicAdsManager : MonoBehaviour
{
    private static SupersonicAdsManager _instance;

    public static SupersonicAdsManager Instance { get { return _instance; } }

    public VideoAdProvider[] VideoProviders;

    public System.Action OnNewVideosAvailable;
    public System.Action OnNoMoreVideosAvailable;
    public System.Action<int> OnSmekCoinsCredited;
    public System.Action OnVideoAdClosed;

    /// <summary>
    /// These reward values are read from the database on every access rather than cached.
    /// </summary>
    public int RewardQuantityPerVideo { get { return Database.Instance.VideoAdData.CurrentMapScreenReward.RewardQuantity; } }
    public int MoveQuantityPerVideo { get { return Database.Instance.VideoAdData.CurrentFailScreenReward.MoveQuantity; } }
    public int TimeQuantityPerVideo { get { return Database.Instance.VideoAdData.CurrentFailScreenReward.TimeQuantity; } }

    public int VideoLimitPerDayInMapScreen { get { return Database.Instance.VideoAdData.MaxViewsPerDayInMapScreen; } }
    public int VideoLimitPerDayAfterLevelFail { get { return Database.Instance.VideoAdData.MaxViewsPerDayAfterLevelFail; } }

    public bool MapScreenVideosAreAvailable
    {
        get
        {
            if (Database.Instance.ABTestingData.IsFeatureEnabled(ABTestingData.ABTestedFeatures.MapScreenTheater))
            {
                // A limit of -1 means unlimited. Otherwise the shared VideoAdsViewCount must be
                // below the limit: 4 views with a limit of 5 passes, and 5 views fails.
                if (HomePlayerProfile.VideoAd.VideoAdsViewCount < VideoLimitPerDayInMapScreen
                    || VideoLimitPerDayInMapScreen == -1)
                {
                    if (!AppPersistentData.General.IsAgeMinor)
                    {
                        return ProviderVideosAreAvailable();
                    }
                }
            }
            return false;
        }
    }

    public bool FailScreenVideosAreAvailable
    {
        get
        {
            if (Database.Instance.ABTestingData.IsFeatureEnabled(ABTestingData.ABTestedFeatures.FailScreenTheater))
            {
                if (HomePlayerProfile.VideoAd.VideoAdsViewCount < VideoLimitPerDayAfterLevelFail
                    || VideoLimitPerDayAfterLevelFail == -1)
                {
                    if (!AppPersistentData.General.IsAgeMinor)
                    {
                        return ProviderVideosAreAvailable();
                    }
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Returns true as soon as any provider reports ads, and false for an empty array.
    /// </summary>
    private bool ProviderVideosAreAvailable()
    {
        foreach (VideoAdProvider provider in VideoProviders)
        {
            if (provider.AreAdsAvailable)
            {
                return true;
            }
        }
        return false;
    }

    private void Awake()
    {
        _instance = this;
        gameObject.AddComponent<SupersonicIntersticials>();
    }

    private void Start()
    {
        foreach (VideoAdProvider provider in VideoProviders)
        {
            provider.OnVideosBecameAvailable += OnVideosBecameAvailable;
            provider.OnPlayerWatchedTheVideo += OnPlayerWatchedVideo;
            provider.OnWindowHasBeenClosed += OnPlayerClosedVideo;

            // Handlers are attached before Init, so any callback raised from inside Init already
            // reaches this manager.
            provider.Init();
        }
    }

    private void Update()
    {
        // The reset runs only once the session has started, either when no video was ever
        // viewed or when more than a day has passed since the first view. This holds on every
        // frame until the view time changes.
        if (GameFlowManager.Instance.IsGameSessionStarted && (HomePlayerProfile.VideoAd.FirstVideoViewTime == System.DateTime.MinValue
           || HomePlayerProfile.VideoAd.FirstVideoViewTime.AddDays(1) < System.DateTime.UtcNow))
        {
            HomePlayerProfile.VideoAd.ResetVideoCount();
            if (ProviderVideosAreAvailable())
            {
                OnVideosBecameAvailable();
            }
        }
    }

    private void OnDestroy()
    {
        foreach (VideoAdProvider provider in VideoProviders)
        {
            provider.OnVideosBecameAvailable -= OnVideosBecameAvailable;
            provider.OnPlayerWatchedTheVideo -= OnPlayerWatchedVideo;
            provider.OnWindowHasBeenClosed -= OnPlayerClosedVideo;
        }
    }

    private void OnVideosBecameAvailable()
    {
        if (OnNewVideosAvailable != null)
        {
            OnNewVideosAvailable();
        }
    }

    private void OnPlayerWatchedVideo(int creditedAmount)
    {
        // Each credited view raises the counter that the daily limits compare against.
        HomePlayerProfile.VideoAd.IncrementVideoCount();
        if (OnSmekCoinsCredited != null)
        {
            OnSmekCoinsCredited(creditedAmount);
        }
    }

    private void OnPlayerClosedVideo()
    {
        // Only the channels that the player's settings have switched on are restored, undoing the
        // muting done in ShowVideo.
        if (AppPersistentData.Settings.SoundOn)
        {
            AudioController.MuteSound(false);
        }

        if (AppPersistentData.Settings.MusicOn)
        {
            AudioController.EnableMusic(true);
        }

        if (OnVideoAdClosed != null)
        {
            OnVideoAdClosed();
        }
    }

    private void OnNoMoreVideosRemaining()
    {
        if (OnNoMoreVideosAvailable != null && ProviderVideosAreAvailable() == false)
        {
            OnNoMoreVideosAvailable();
        }
    }

    public void ValidateIntegration()
    {
        Supersonic.Agent.validateIntegration();
    }

    public bool ShowVideo()
    {
        if (ProviderVideosAreAvailable())
        {
            AudioController.MuteSound(true);
            AudioController.EnableMusic(false);

            // Playback goes through the first SupersonicAdsProvider in the array. True is returned
            // whenever some provider reported ads.
            foreach (VideoAdProvider provider in VideoProviders)
            {
                SupersonicAdsProvider supersonicProvider = provider as SupersonicAdsProvider;
                if (supersonicProvider != null)
                {
                    supersonicProvider.ShowVideo();
                    return true;
                }
            }

            return true;
        }

        return false;
    }

    private void OnApplicationPause(bool isPaused)
    {
        // Pause and resume are forwarded to the SDK only after a provider has started it.
        if (SupersonicAdsProvider.sStarted)
        {
            if (isPaused)
            {
                Supersonic.Agent.onPause();
            }
            else
            {
                Supersonic.Agent.onResume();
            }
        }
    }
}
