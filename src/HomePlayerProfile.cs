using UnityEngine;
using System.Collections.Generic;
using SellariaMiniJSON;

/// <summary>
/// Singleton that owns the active player profile and a second "pending" profile being loaded. A
/// pending profile only becomes current through ActivatePendingLoadedProfile, so callers can
/// inspect conflicts before the switch.
/// </summary>
public class HomePlayerProfile : MonoBehaviour
{
    #region Constants

    /// <summary>
    /// Id of the profile used before sign-in. It is never saved online and never gets online
    /// counterparts.
    /// </summary>
    public const string kLocalUserId = "LocalUser";
    /// <summary>
    /// Schema version given to every profile built by GetPlayerProfile.
    /// </summary>
    public const int kSchemaVersion = 2;

    #endregion

    #region Entities

    public delegate void OnProfileLoadedCallback();

    /// <summary>
    /// Profile and conflict resolution state of a profile
    /// </summary>
    public enum ConflictResolution
    {
        None,
        Local,
        Online
    };

    #endregion

    #region Serialized data (exposed in Inspector)

    public int DailyRewardBase = 50;
    public int MaxConsecutiveDays = 5;
    public int StartingCoins = 25;
    public int DefaultMaxLives = 5;
    public int ExtendedMaxLives = 8;

    #endregion

    #region Events (C#)

    /// <summary>
    /// Register on this event instead of the Unity event whenever the profile to load is the one currently active,
    /// so you never miss a "load" if all loading are already done.
    /// However you need to wait for the Unity event if the profile to load is the latest (which is set as the active
    /// profile when coming back to the Game Screen, but won't be active when coming back to the Splash Screen).
    /// </summary>
    public event OnProfileLoadedCallback OnProfileLoaded;

    #endregion

    #region Attributes

    /// <summary>
    /// Set in Awake. The static page accessors below dereference it, so they throw if read before
    /// Awake has run.
    /// </summary>
    public static HomePlayerProfile Instance;
    private PlayerProfile _currentProfile;
    private PlayerProfile _loadedProfile;
    private PlayerProfile _localUserProfile;
    /// <summary>
    /// Online pages for the pending profile, keyed by page name. LoadProfile replaces this
    /// dictionary on every call.
    /// </summary>
    private Dictionary<string, PlayerProfilePage> _loadedProfileOnlineCounterparts;
    private Dictionary<string, PlayerProfilePage> _currentProfileOnlineCounterparts;
    /// <summary>
    /// Set when SaveAllOnline is called while an online save is in flight. OnSaveCompleted replays
    /// the save once if no conflict occurred.
    /// </summary>
    private bool _pendingOnlineSave;
    /// <summary>
    /// Counts the automatic re-saves made after version syncing in
    /// OnOnlineCounterpartsLoadedForCurrentProfile. It is capped by
    /// MaxSaveTentativeAfterOnlineVersionSync so repeated conflicts cannot loop forever.
    /// </summary>
    private int _saveTentativesAfterOnlineVersionSync;
    /// <summary>
    /// Count how many times since online counterpart are out sync
    /// </summary>
    public int MaxSaveTentativeAfterOnlineVersionSync = 2;

    #endregion

    #region Pages

    /// <summary>
    /// Every page accessor reads from _currentProfile, not from the pending profile. Data read
    /// during a load therefore comes from the previous profile until activation.
    /// </summary>
    public static PlayerProfilePages.PageSaveInfo SaveInfo { get { return Instance._currentProfile.GetPage<PlayerProfilePages.PageSaveInfo>("SaveInfo"); } }
    public static PlayerProfilePages.PagePlayerSettings Settings { get { return Instance._currentProfile.GetPage<PlayerProfilePages.PagePlayerSettings>("PlayerSettings"); } }
    public static PlayerProfilePages.PageGame Game { get { return Instance._currentProfile.GetPage<PlayerProfilePages.PageGame>("Game"); } }
    public static PlayerProfilePages.PagePlayer Player { get { return Instance._currentProfile.GetPage<PlayerProfilePages.PagePlayer>("Player"); } }
    public static PlayerProfilePages.PageSocialMap SocialMap { get { return Instance._currentProfile.GetPage<PlayerProfilePages.PageSocialMap>("SocialMap"); } }
    public static PlayerProfilePages.PageProgression Progression { get { return Instance._currentProfile.GetPage<PlayerProfilePages.PageProgression>("Progression"); } }
    public static PlayerProfilePages.PagePowerup Powerup { get { return Instance._currentProfile.GetPage<PlayerProfilePages.PagePowerup>("Powerup"); } }
    public static PlayerProfilePages.PageBoovMoves BoovMoves { get { return Instance._currentProfile.GetPage<PlayerProfilePages.PageBoovMoves>("BoovMoves"); } }
    public static PlayerProfilePages.PageBoosters Boosters { get { return Instance._currentProfile.GetPage<PlayerProfilePages.PageBoosters>("Boosters"); } }
    public static PlayerProfilePages.PageCharacters Characters { get { return Instance._currentProfile.GetPage<PlayerProfilePages.PageCharacters>("Characters"); } }
    public static PlayerProfilePages.PageStats Stats { get { return Instance._currentProfile.GetPage<PlayerProfilePages.PageStats>("Stats"); } }
    public static PlayerProfilePages.PageAchievements Achievements { get { return Instance._currentProfile.GetPage<PlayerProfilePages.PageAchievements>("Achievements"); } }
    public static PlayerProfilePages.PageRateThisApp RateThisApp { get { return Instance._currentProfile.GetPage<PlayerProfilePages.PageRateThisApp>("RateThisApp"); } }
    /// <summary>
    /// The page key differs from the property name. It must match the name registered in
    /// GetPlayerProfile.
    /// </summary>
    public static PlayerProfilePages.PageRewards Rewards { get { return Instance._currentProfile.GetPage<PlayerProfilePages.PageRewards>("Coins"); } }
    /// <summary>
    /// The page key is "Wheel" and must match the name registered in GetPlayerProfile.
    /// </summary>
    public static PlayerProfilePages.PageWheelOfSmek WheelOfSmek { get { return Instance._currentProfile.GetPage<PlayerProfilePages.PageWheelOfSmek>("Wheel"); } }
    public static PlayerProfilePages.PageLifeGifting LifeGifting { get { return Instance._currentProfile.GetPage<PlayerProfilePages.PageLifeGifting>("LifeGifting"); } }
    public static PageMessages Messages { get { return Instance._currentProfile.GetPage<PageMessages>("Messages"); } }
    public static PlayerProfilePages.PageMysteryBox MysteryBox { get { return Instance._currentProfile.GetPage<PlayerProfilePages.PageMysteryBox>("MysteryBox"); } }
    public static PlayerProfilePages.PageVideoAd VideoAd { get { return Instance._currentProfile.GetPage<PlayerProfilePages.PageVideoAd>("VideoAd"); } }
    public static PlayerProfilePages.PageSpecialOffers SpecialOffers { get { return Instance._currentProfile.GetPage<PlayerProfilePages.PageSpecialOffers>("SpecialOffers"); } }
    /// <summary>
    /// The key is singular ("ExternalPromotion") and must match the name registered in
    /// GetPlayerProfile.
    /// </summary>
    public static PageExternalPromotions ExternalPromotions { get { return Instance._currentProfile.GetPage<PageExternalPromotions>("ExternalPromotion"); } }
    public static PageMiniMap MiniMap { get { return Instance._currentProfile.GetPage<PageMiniMap>("MiniMap"); } }

    #endregion

    #region Publics

    /// <summary>
    /// Indicates if a profile is being loaded
    /// </summary>
    public bool IsProfileLoading{get;private set;}
    /// <summary>
    /// Indicates if the game profile data is loaded and ready to be used
    /// </summary>
    public bool IsProfileReady { get; private set; }
    /// <summary>
    /// Indicates if the game is saving its profile online
    /// </summary>
    public bool IsProfileOnlineSaving { get; private set; }
    /// <summary>
    /// Indicates if online versions are being synced with local version
    /// </summary>
    public bool IsProfileOnlineSyncing { get; private set; }
    /// <summary>
    /// Currently loaded profile. Or some data may reference this profile while it's loading, so DO NOT USE FOR LOADING !!
    /// </summary>
    public PlayerProfile CurrentProfile { get { return _currentProfile; } }
    /// <summary>
    /// Loaded profile (ready for use after any user conflicts to resolve have been handled)
    /// </summary>
    public PlayerProfile PendingLoadedProfile { get { return _loadedProfile; } }


    /// <summary>
    /// True when local-user data was copied into the pending profile. On activation this clears the
    /// local user profile and pushes a forced online save.
    /// </summary>
    public bool LocalUserProfileTransferedToPendingLoadedProfile { get; protected set; }
    public bool CurrentProfileHasConflicts { get; protected set; }
    public bool PendingLoadedProfileHasConflicts { get; protected set; }
    /// <summary>
    /// This is an unrecoverable issue and the profile can't be used anymore
    /// </summary>
    public bool CurrentProfileHasSchemaConflicts { get; protected set; }
    /// <summary>
    /// This is an unrecoverable issue and the profile can't be used anymore
    /// </summary>
    public bool PendingLoadedProfileHasSchemaConflicts { get; protected set; }

    #endregion

    #region Initialization

    /// <summary>
    /// Builds a current profile right away so page accessors work before any LoadProfile. No online
    /// data is fetched here.
    /// </summary>
    void Awake()
    {
        Instance = this;
        IsProfileReady = false;
        IsProfileLoading = false;
        IsProfileOnlineSaving = false;
        IsProfileOnlineSyncing = false;
        CurrentProfileHasConflicts = false;
        PendingLoadedProfileHasConflicts = false;
        CurrentProfileHasSchemaConflicts = false;
        PendingLoadedProfileHasSchemaConflicts = false;

        // Initial profile being loaded is the game default one
        _currentProfile = GetPlayerProfile(!string.IsNullOrEmpty(AppPersistentData.General.LatestProfile) ? AppPersistentData.General.LatestProfile : kLocalUserId);
    }

    #endregion

    #region Loading

    public void LoadLocalUserProfile()
    {
        LoadProfile(HomePlayerProfile.kLocalUserId);
    }

    public void LoadLatestProfile()
    {
        LoadProfile(!string.IsNullOrEmpty(AppPersistentData.General.LatestProfile) ? AppPersistentData.General.LatestProfile : kLocalUserId);
    }

    /// <summary>
    /// Only one load may run at a time. Loading ends in OnPlayerProfileLoaded, which may be reached
    /// synchronously or later through an online callback.
    /// </summary>
    public void LoadProfile(string profileId)
    {
        if (IsProfileLoading)
        {
            throw new System.Exception("Can't load a profile while there is already one loading.");
        }

        IsProfileLoading = true;
        LocalUserProfileTransferedToPendingLoadedProfile = false;
        PendingLoadedProfileHasConflicts = false;
        PendingLoadedProfileHasSchemaConflicts = false;
        _loadedProfileOnlineCounterparts = new Dictionary<string, PlayerProfilePage>();

        // Keeps the local user profile so its data can be transferred if the loaded profile turns
        // out to be new.
        if (_currentProfile.Id == kLocalUserId)
        {
            // Store it if that's the current profile
            _localUserProfile = _currentProfile;
        }

        // Load pending profile
        _loadedProfile = GetPlayerProfile(profileId);

        // Only non-local profiles fetch online pages. Without a valid cookie, the fetch is treated
        // as a Failure, so the local copy is used as is.
        if (_loadedProfile.Id != kLocalUserId)
        {
            // Don't care about online counterparts for LocalUser

            if (MirrorsCache.Instance.IsCookieValid)
            {
                // We can load online counterparts
                _loadedProfile.GetAllPagesOnlineCounterparts(OnOnlineCounterpartsLoadedForLoadingProfile);
            }
            else
            {
                // No connection : we consider online counterparts are "not existing", silently
                OnOnlineCounterpartsLoadedForLoadingProfile(PlayerProfileDataProvider.LoadDataResult.Failure, null);
            }
        }
        else
        {
            OnPlayerProfileLoaded();
        }
    }

    /// <summary>
    /// Makes the pending loaded profile the current one
    /// </summary>
    public bool ActivatePendingLoadedProfile()
    {
        UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.HelpshiftLog("Activating profile..."));

        if (_loadedProfile == null)
        {
            UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.HelpshiftLog("Couldn't activate profile : no pending profile loaded."));
            return false;
        }

        if (IsProfileLoading)
        {
            UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.HelpshiftLog("Couldn't activate profile : pending profile is still loading."));
            return false;
        }

        if (PendingLoadedProfileHasSchemaConflicts)
        {
            UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.HelpshiftLog("Couldn't activate profile : pending profile has an unsupported schema version."));
            return false;
        }

        // Save remaining data in local user profile to pending profile and reset it when switching from local user to real user
        if (_localUserProfile != null && LocalUserProfileTransferedToPendingLoadedProfile)
        {
            // The local user profile is cleared so its data, now copied into the real profile, is
            // not transferred again on a later sign-in. Both profiles are force-saved locally so
            // the device keeps this state.
            _localUserProfile.Clear();
            SaveProfile(_loadedProfile, PlayerProfile.ProviderTypes.Local, true);
            SaveProfile(_localUserProfile, PlayerProfile.ProviderTypes.Local, true);
        }

        _localUserProfile = null;

        // Online counterparts move together with the profile, so a later ResolveConflicts sees the
        // pages that were fetched during the load.
        _currentProfile = _loadedProfile;
        _loadedProfile = null;

        _currentProfileOnlineCounterparts = _loadedProfileOnlineCounterparts;
        _loadedProfileOnlineCounterparts = new Dictionary<string, PlayerProfilePage>();

        CurrentProfileHasConflicts = PendingLoadedProfileHasConflicts;
        PendingLoadedProfileHasConflicts = false;

        _saveTentativesAfterOnlineVersionSync = 0;

        // This profile is now the latest loaded one
        AppPersistentData.General.LatestProfile = _currentProfile.Id;

        // The old app-wide colour-blind setting moves into the first profile activated after it.
        if (AppPersistentData.Settings.DeprecatedColorBlindOn)
        {
            Settings.ColorBlindOn = true;
            AppPersistentData.Settings.SetDeprecatedColorBlindOnMigrated();
        }

        IsProfileReady = true;
        IsProfileOnlineSaving = false;
        IsProfileOnlineSyncing = false;

        // This must run after the swap, because SaveAllOnline works on CurrentProfile and returns
        // early for the local user id.
        if (LocalUserProfileTransferedToPendingLoadedProfile)
        {
            LocalUserProfileTransferedToPendingLoadedProfile = false;

            // Save transferred local user data online (when doing first synchronisation)
            SaveAllOnline(true);
        }

        UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.HelpshiftLog("Profile activated."));

        return true;
    }

    public PlayerProfilePage GetLoadedProfileOnlineCounterpart(string pageName)
    {
        return GetProfileOnlineCounterpart(pageName, ref _loadedProfileOnlineCounterparts);
    }

    public PlayerProfilePage GetCurrentProfileOnlineCounterpart(string pageName)
    {
        return GetProfileOnlineCounterpart(pageName, ref _currentProfileOnlineCounterparts);
    }

    #endregion

    #region Saving

    public void SaveAllLocally(bool forced = false)
    {
        SaveProfile(_currentProfile, PlayerProfile.ProviderTypes.Local, forced);
    }

    public void ForcePlayerPrefsSave()
    {
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Pushes outdated pages of the current profile online. It is skipped for the local user, while
    /// any conflict is open, or without a valid cookie. A call made during an in-flight save is
    /// queued as a single pending save.
    /// </summary>
    public void SaveAllOnline(bool forced = false)
    {
        // Exceptions :

        // No online saving for local user
        if (CurrentProfile.Id == kLocalUserId)
        {
            return;
        }

        // Saming current conflicts would make online copies inconsistent
        if(CurrentProfileHasConflicts || CurrentProfileHasSchemaConflicts)
        {
            return;
        }

        // Cookie is not valid, no connection (in theory this situation won't happen since we call this method whenever we don't need to connect anymore)
        if(!MirrorsCache.Instance.IsCookieValid)
        {
            return;
        }

        if(IsProfileOnlineSaving)
        {
            _pendingOnlineSave = true;
            return;
        }

        // The return value counts outdated pages plus SaveInfo. When it is 0, nothing was sent and
        // OnSaveCompleted will not be awaited.
        List<PlayerProfilePage> outdatedPages = SaveProfile(_currentProfile, PlayerProfile.ProviderTypes.Online, forced, OnSaveCompleted);

        // Flag as "online saving" only if anything was saved at all
        if (outdatedPages.Count > 0)
        {
            IsProfileOnlineSaving = true;
        }
    }

    #endregion

    public void ClearAll()
    {
        _currentProfile.Clear();
    }

    #region Private methods

    /// <summary>
    /// Decides what the pending profile becomes after the online fetch. The outcomes are: adopt
    /// online data wholesale, inherit local-user data, merge newer online pages, flag a conflict,
    /// or flag an unsupported schema. Every path ends in OnPlayerProfileLoaded.
    /// </summary>
    private void OnOnlineCounterpartsLoadedForLoadingProfile(PlayerProfileDataProvider.LoadDataResult result, List<PlayerProfilePage> onlineCounterparts)
    {
        bool newProfile = false;

        if(result != PlayerProfileDataProvider.LoadDataResult.Failure)
        {
            // Map online counterparts for quick access
            MapCounterparts(onlineCounterparts, ref _loadedProfileOnlineCounterparts);

            // Online pages are indexed by every local page name in this method, so the online
            // batch must contain one page per registered page or a KeyNotFoundException follows.
            UpdateSchemaVersionFromOnlineCounterparts(_loadedProfile, _loadedProfileOnlineCounterparts);
        }

        // "Empty" means the local Progression page still has FirstTimeEver set.
        newProfile = IsPlayerProfileEmpty(_loadedProfile);

        GameFlowManager.Instance.LoginFlowAnalyticEvent.CloudDataRetrieved = result != PlayerProfileDataProvider.LoadDataResult.Failure;
        GameFlowManager.Instance.LoginFlowAnalyticEvent.FBProfileExisted = !newProfile;

        if (result == PlayerProfileDataProvider.LoadDataResult.UnsupportedSchema)
        {
            PendingLoadedProfileHasSchemaConflicts = true;
        }
        else
        {
            if (newProfile)
            {
                // Profile is not doesn't exist online

                //  Before create a new pending profile we make sure we don't recover a legit one     
                PlayerProfilePage onlineProgressionCounterpart;
                _loadedProfileOnlineCounterparts.TryGetValue("Progression", out onlineProgressionCounterpart);

                // The local copy is empty but online Progression shows past play. The whole online
                // profile is therefore taken, and a new local profile does not overwrite it.
                if (result == PlayerProfileDataProvider.LoadDataResult.Success &&
                    onlineProgressionCounterpart != null &&
                    onlineProgressionCounterpart is PlayerProfilePages.PageProgression &&
                    !(onlineProgressionCounterpart as PlayerProfilePages.PageProgression).FirstTimeEver)
                {
                    // Online progression data can overwrite any data local user profile (transfer it all)
                    for (int i = 0; i < _loadedProfile.Pages.Count; i++)
                    {
                        _loadedProfile.OverwriteLocalWithOnline(_loadedProfileOnlineCounterparts[_loadedProfile.Pages[i].Name]);
                    }
                    SaveProfile(_loadedProfile, PlayerProfile.ProviderTypes.Local, true);
                }
                else
                {
                    // Connected but first time playing : profile is empty, no online counterparts

                    // Build from local user data (in case it was used before connection)

                    bool localUserIsEmpty = false;
                    // Only a successful fetch proves the cloud copy is empty. On Failure, the
                    // cloud state is unknown.
                    if (result == PlayerProfileDataProvider.LoadDataResult.Success)
                    {
                        GameFlowManager.Instance.LoginFlowAnalyticEvent.IsCloudDataEmpty = true;
                    }
                    if(_localUserProfile == null)
                    {
                        _localUserProfile = GetPlayerProfile(kLocalUserId);
                    }
                    localUserIsEmpty = IsPlayerProfileEmpty(_localUserProfile);
                    GameFlowManager.Instance.LoginFlowAnalyticEvent.LocalUserProfileExisted = !localUserIsEmpty;

                    if (!localUserIsEmpty)
                    {
                        _localUserProfile.CopyTo(_loadedProfile);
                        LocalUserProfileTransferedToPendingLoadedProfile = true;
                    }
                }
            }
            else
            {
                // Profile exists

                if (result == PlayerProfileDataProvider.LoadDataResult.Success)
                {
                    // Per page there are three counters: the local version, the online version
                    // this device last saw, and the version now online. Example: local 5, last
                    // seen 5, online 7 means online is newer and local is unchanged, so online is
                    // copied. Local 6, last seen 5, online 7 means both sides changed, which is a
                    // conflict.
                    int localVersion;
                    int localOnlineVersion;
                    int onlineVersion;
                    List<PlayerProfilePage> onlineCounterpartToCopy = new List<PlayerProfilePage>();
                    PlayerProfilePage localPage;
                    PlayerProfilePage onlineCounterpart;

                    // When this device made the last online save, a higher online version only
                    // reflects this device's own earlier writes. Versions are realigned and no
                    // data is copied.
                    if(AreOnlineCounterpartsFromCurrentDevice(_loadedProfileOnlineCounterparts) == true)
                    {
                        // Online is from this device, then sync online/local version with update from online one
                        SyncProfileVersionsWithOnline(ref _loadedProfile, ref _loadedProfileOnlineCounterparts);
                    }
                    else
                    {
                        // Check local version and online counterpart's versions to see if some data can be restored
                        for (int i = 0; i < _loadedProfile.Pages.Count; i++)
                        {
                            localPage = _loadedProfile.Pages[i];
                            onlineCounterpart = _loadedProfileOnlineCounterparts[localPage.Name];

                            localVersion = localPage.GetVersion(PlayerProfile.ProviderTypes.Local);
                            localOnlineVersion = localPage.GetVersion(PlayerProfile.ProviderTypes.Online);
                            onlineVersion = onlineCounterpart.GetVersion(PlayerProfile.ProviderTypes.Online);

                            if (localVersion == localOnlineVersion && onlineVersion > localOnlineVersion)
                            {
                                // Local version matches online version and we could use online counterpart because its version is newer
                                onlineCounterpartToCopy.Add(onlineCounterpart);
                            }
                            else if (localVersion != localOnlineVersion && onlineVersion > localOnlineVersion)
                            {
                                // Local page has been modified without saving it online and online counterpart is newer :
                                // conflict user must choose to keep online version, or drop it for local version

                                PendingLoadedProfileHasConflicts = true;
                                GameFlowManager.Instance.LoginFlowAnalyticEvent.ConflictDetected = true;
                                // A conflict stops the merge early. No page is copied, and the
                                // user must choose a side after activation.
                                OnPlayerProfileLoaded();
                                return;
                            }
                            // else : Keep local version (no copy to local from online counterpart)
                        }

                        // Any online counterpart versions matching above conditions
                        if (onlineCounterpartToCopy.Count > 0)
                        {
                            // Need to copy some online counterparts to pending local profile

                            for (int i = 0; i < onlineCounterpartToCopy.Count; i++)
                            {
                                onlineCounterpart = onlineCounterpartToCopy[i];
                                GameFlowManager.Instance.LoginFlowAnalyticEvent.FBProfileUpdatedWithCloudData = true;
                                _loadedProfile.OverwriteLocalWithOnline(onlineCounterpart);
                            }

                            SaveProfile(_loadedProfile, PlayerProfile.ProviderTypes.Local, true);
                        }
                    }
                }
            }
        }

        OnPlayerProfileLoaded();
    }

    private void OnPlayerProfileLoaded()
    {
        IsProfileLoading = false;

        if (OnProfileLoaded != null)
        {
            OnProfileLoaded();
        }
    }

    /// <summary>
    /// Applies the player's choice to the current profile. It does nothing without an open conflict
    /// or with a schema conflict. ConflictResolution.None also changes nothing.
    /// </summary>
    public void ResolveConflicts(ConflictResolution resolution)
    {
        if(CurrentProfileHasConflicts == false)
        {
            // No conflicts to solve
            return;
        }

        if(CurrentProfileHasSchemaConflicts)
        {
            // No conflicts to solve
            return;
        }

        if(resolution == ConflictResolution.Local)
        {
            // Local data wins over online data
            OverwriteOnlineWithLocal();
        }
        else if(resolution == ConflictResolution.Online)
        {
            // Online data wins over local data
            OverwriteLocalWithOnline();
        }
    }

    /// <summary>
    /// Use online version of all conflicted data to overwrite local version
    /// </summary>
    private void OverwriteLocalWithOnline()
    {
        List<PlayerProfilePage> onlineCounterpartsToTransfert = new List<PlayerProfilePage>();

        for (int i = 0; i < _currentProfile.Pages.Count; i++)
        {
            onlineCounterpartsToTransfert.Add(_currentProfileOnlineCounterparts[_currentProfile.Pages[i].Name]);
        }

        // This clears the counterpart dictionary that was just read. The list must be built before
        // this call, which is why the loop runs first.
        OnConflictResolved();

        _currentProfile.OverwriteLocalWithOnline(onlineCounterpartsToTransfert);

        SaveAllLocally(true);
    }

    /// <summary>
    /// Use local version of all conflicted data to override online version
    /// </summary>
    private void OverwriteOnlineWithLocal()
    {
        List<PlayerProfilePage> onlineCounterpartsToTransfert = new List<PlayerProfilePage>();

        for (int i = 0; i < _currentProfile.Pages.Count; i++)
        {
            onlineCounterpartsToTransfert.Add(_currentProfileOnlineCounterparts[_currentProfile.Pages[i].Name]);
        }

        OnConflictResolved();

        // When OverwriteOnlineWithLocal reports false, no online save is started. The save
        // completion is then faked so any queued save still runs.
        if (_currentProfile.OverwriteOnlineWithLocal(onlineCounterpartsToTransfert))
        {
            SaveAllOnline(true);
        }
        else
        {
            // Force save completion
            OnSaveCompleted(PlayerProfileDataProvider.SaveDataResult.Failure, null);
        }
    }

    /// <summary>
    /// Completion of an online save. A Conflict result reopens conflicts and refetches online
    /// pages. Any other result resets the retry count and replays a queued save.
    /// </summary>
    private void OnSaveCompleted(PlayerProfileDataProvider.SaveDataResult result, List<PlayerProfilePage> pages)
    {
        IsProfileOnlineSaving = false;

        if (result == PlayerProfileDataProvider.SaveDataResult.Conflict)
        {
            CurrentProfileHasConflicts = true;
            IsProfileOnlineSyncing = true;

            // The queued save is dropped because SaveAllOnline refuses to run while conflicts are
            // flagged.
            _pendingOnlineSave = false;

            _currentProfile.GetAllPagesOnlineCounterparts(OnOnlineCounterpartsLoadedForCurrentProfile);
        }
        else
        {
            _saveTentativesAfterOnlineVersionSync = 0;

            // Any pending save should be performed now
            if(_pendingOnlineSave)
            {
                _pendingOnlineSave = false;
                SaveAllOnline();
            }
        }
    }

    /// <summary>
    /// After a save conflict, a device-own online copy is resolved by shifting versions and
    /// retrying the save, up to MaxSaveTentativeAfterOnlineVersionSync times. With the default of
    /// 2, a third consecutive sync stops retrying.
    /// </summary>
    private void OnOnlineCounterpartsLoadedForCurrentProfile(PlayerProfileDataProvider.LoadDataResult result, List<PlayerProfilePage> onlineCounterparts)
    {
        IsProfileOnlineSyncing = false;

        if (result != PlayerProfileDataProvider.LoadDataResult.Failure)
        {
            // Map online counterparts for quick access
            MapCounterparts(onlineCounterparts, ref _currentProfileOnlineCounterparts);

            UpdateSchemaVersionFromOnlineCounterparts(_currentProfile, _currentProfileOnlineCounterparts);

            if (result == PlayerProfileDataProvider.LoadDataResult.UnsupportedSchema)
            {
                CurrentProfileHasSchemaConflicts = true;
            }
            // Online is from this device, then sync online/local version with update from online one
            else if (AreOnlineCounterpartsFromCurrentDevice(_currentProfileOnlineCounterparts) == true)
            {
                _saveTentativesAfterOnlineVersionSync++;

                // Sync versions to solve conflicts (current online data is from current device)
                SyncProfileVersionsWithOnline(ref _currentProfile, ref _currentProfileOnlineCounterparts);

                CurrentProfileHasConflicts = false;

                if (_saveTentativesAfterOnlineVersionSync <= MaxSaveTentativeAfterOnlineVersionSync)
                {
                    // Need to tell online service to save current profile now
                    SaveAllOnline();
                }
            }
            else
            {
                // A conflict with another device stays flagged for the user to resolve.
                _saveTentativesAfterOnlineVersionSync = 0;
            }
            // else : There are real conflicts and nothing we can do about it
        }
        else
        {
            // Automated conflict resolution didn't work, need user interaction

            _saveTentativesAfterOnlineVersionSync = 0;

            // Give up on conflict resolution
            CurrentProfileHasConflicts = false;
        }
    }

    private void OnConflictResolved()
    {
        _currentProfileOnlineCounterparts.Clear();
        CurrentProfileHasConflicts = false;
    }

    #endregion

    #region Monobehaviour

    /// <summary>
    /// Local save runs every frame once a profile is active. It is cheap only because SaveProfile
    /// writes just the pages reporting IsOutdated.
    /// </summary>
    void Update()
    {
        // Save at each frame
        if (IsProfileReady)
        {
            SaveAllLocally();
        }
    }

    private void UpdateSchemaVersionFromOnlineCounterparts(PlayerProfile playerProfile, Dictionary<string, PlayerProfilePage> onlineCounterparts)
    {
        for (int i = 0; i < playerProfile.Pages.Count; i++)
        {
            playerProfile.Pages[i].SetSchemaVersion(PlayerProfile.ProviderTypes.Online, onlineCounterparts[playerProfile.Pages[i].Name].GetSchemaVersion(PlayerProfile.ProviderTypes.Online));
        }
    }

    /// <summary>
    /// Shifts a page's Local, Memory and Online versions by how far online is ahead. Example:
    /// online 9, last seen 7 gives delta 2, so local 4 becomes 6. Gaps between the counters stay
    /// the same, so a local edit stays detectable afterwards. The data itself is not copied.
    /// </summary>
    private void SyncProfileVersionsWithOnline(ref PlayerProfile profile, ref Dictionary<string, PlayerProfilePage> profileOnlineCounterparts)
    {
        PlayerProfilePage localPage;
        PlayerProfilePage onlineCounterpart;
        int localVersion;
        int localMemoryVersion;
        int localOnlineVersion;
        int onlineVersion;
        int deltaVersion;

        for (int i = 0; i < profile.Pages.Count; i++)
        {
            localPage = profile.Pages[i];
            onlineCounterpart = profileOnlineCounterparts[localPage.Name];

            localOnlineVersion = localPage.GetVersion(PlayerProfile.ProviderTypes.Online);
            onlineVersion = onlineCounterpart.GetVersion(PlayerProfile.ProviderTypes.Online);
            deltaVersion = onlineVersion - localOnlineVersion;

            if (deltaVersion > 0)
            {
                localVersion = localPage.GetVersion(PlayerProfile.ProviderTypes.Local);
                localMemoryVersion = localPage.GetVersion(PlayerProfile.ProviderTypes.Memory);

                // Just update local and local-online versions (no need to resave data)
                localPage.SetVersion(PlayerProfile.ProviderTypes.Local, localVersion + deltaVersion);
                localPage.SetVersion(PlayerProfile.ProviderTypes.Memory, localMemoryVersion + deltaVersion);
                localPage.SetVersion(PlayerProfile.ProviderTypes.Online, localOnlineVersion + deltaVersion);
            }
        }
    }

    /// <summary>
    /// True only when the online SaveInfo exists and its LastDeviceSaveId equals this device's
    /// non-empty id. A missing or empty id on either side counts as another device.
    /// </summary>
    private bool AreOnlineCounterpartsFromCurrentDevice(Dictionary<string, PlayerProfilePage> profileOnlineCounterparts)
    {
        string deviceId = GetDeviceSaveId();

        PlayerProfilePage pageSaveInfo = null;
        PlayerProfilePages.PageSaveInfo saveInfoPage = null;

        if(profileOnlineCounterparts.TryGetValue("SaveInfo", out pageSaveInfo))
        {
            saveInfoPage = pageSaveInfo as PlayerProfilePages.PageSaveInfo;
        }

        return saveInfoPage != null && !string.IsNullOrEmpty(saveInfoPage.LastDeviceSaveId) && !string.IsNullOrEmpty(deviceId) && deviceId == saveInfoPage.LastDeviceSaveId;
    }


    /// <summary>
    /// Builds a fresh profile with all pages registered. Migration must come before AddPage so that
    /// renamed pages are found under their new names. Page names here are the keys used by every
    /// accessor and counterpart lookup.
    /// </summary>
    private PlayerProfile GetPlayerProfile(string playerProfileId)
    {
        PlayerProfile playerProfile = new PlayerProfile(playerProfileId, kSchemaVersion);

        // Apply migration patch here !! Must be called before any page is registered in order to perform page renaming and such

        PersistentDataMigrator.MigrateLocalProfileIfNeeded(playerProfileId);

        // Register data providers
        playerProfile.RegisterProvider(new PlayerProfileDataProviderMirrors(), PlayerProfile.ProviderTypes.Online);

        // Init pages
        playerProfile.AddPage<PlayerProfilePages.PageSaveInfo>("SaveInfo");
        playerProfile.AddPage<PlayerProfilePages.PageGame>("Game");
        playerProfile.AddPage<PlayerProfilePages.PagePlayer>("Player");
        playerProfile.AddPage<PlayerProfilePages.PageProgression>("Progression");
        playerProfile.AddPage<PlayerProfilePages.PageSocialMap>("SocialMap");
        playerProfile.AddPage<PlayerProfilePages.PagePowerup>("Powerup");
        playerProfile.AddPage<PlayerProfilePages.PageBoovMoves>("BoovMoves");
        playerProfile.AddPage<PlayerProfilePages.PageBoosters>("Boosters");
        playerProfile.AddPage<PlayerProfilePages.PageCharacters>("Characters");
        playerProfile.AddPage<PlayerProfilePages.PageStats>("Stats");
        playerProfile.AddPage<PlayerProfilePages.PageAchievements>("Achievements");
        playerProfile.AddPage<PlayerProfilePages.PageRateThisApp>("RateThisApp");
        playerProfile.AddPage<PlayerProfilePages.PageRewards>("Coins");
        playerProfile.AddPage<PlayerProfilePages.PageWheelOfSmek>("Wheel");
        playerProfile.AddPage<PlayerProfilePages.PageLifeGifting>("LifeGifting");
        playerProfile.AddPage<PageMessages>("Messages");
        playerProfile.AddPage<PlayerProfilePages.PageMysteryBox>("MysteryBox");
        playerProfile.AddPage<PlayerProfilePages.PageVideoAd>("VideoAd");
        playerProfile.AddPage<PlayerProfilePages.PageSpecialOffers>("SpecialOffers");
        playerProfile.AddPage<PageExternalPromotions>("ExternalPromotion");
        playerProfile.AddPage<PlayerProfilePages.PagePlayerSettings>("PlayerSettings");
        playerProfile.AddPage<PageMiniMap>("MiniMap");


        return playerProfile;
    }

    private bool IsPlayerProfileEmpty(PlayerProfile playerProfile)
    {
        return playerProfile.GetPage<PlayerProfilePages.PageProgression>("Progression").FirstTimeEver;
    }

    /// <summary>
    /// Collects the pages to write, which is all of them when forced is set. For online saves
    /// SaveInfo is never chosen by itself. It is stamped with the UTC time and the device id and
    /// then appended, but only when at least one other page is saved.
    /// </summary>
    private List<PlayerProfilePage> SaveProfile(PlayerProfile profile, PlayerProfile.ProviderTypes providerType, bool forced = false, PlayerProfileDataProvider.OnSavedMultipleHandler onSaved = null)
    {
        List<PlayerProfilePage> outdatedPages = new List<PlayerProfilePage>();
        PlayerProfilePage page;
        PlayerProfilePages.PageSaveInfo saveInfoPage = null;

        for (int i = 0; i < profile.Pages.Count; i++ )
        {
            page = profile.Pages[i];

            // SaveInfo page should not be saved as a regular page : it is written beside the rest of the batch

            if (providerType == PlayerProfile.ProviderTypes.Online && page.Name == "SaveInfo")
            {
                // Will be updated and added manually
                saveInfoPage = page as PlayerProfilePages.PageSaveInfo;
            }
            else if (forced || page.IsOutdated(providerType))
            {
                outdatedPages.Add(profile.Pages[i]);
            }
        }

        // Add the save info data as a custom (outdated) page
        if (outdatedPages.Count > 0)
        {
            if (providerType == PlayerProfile.ProviderTypes.Online && saveInfoPage != null)
            {
                saveInfoPage.LastSave = System.DateTime.UtcNow;
                saveInfoPage.LastDeviceSaveId = GetDeviceSaveId();
                outdatedPages.Add(saveInfoPage);
            }

            profile.SavePages(outdatedPages, providerType, onSaved);
        }

        return outdatedPages;
    }

    /// <summary>
    /// Retrieves the unique device save id unique to this device
    /// </summary>
    /// <returns>A unique identifier for current device</returns>
    private string GetDeviceSaveId()
    {
        return SystemInfo.deviceUniqueIdentifier;
    }


    /// <summary>
    /// Adds pages into the existing map, and a later page with the same name replaces an earlier
    /// one. Entries from earlier fetches are not removed.
    /// </summary>
    private void MapCounterparts(List<PlayerProfilePage> onlineCounterparts, ref Dictionary<string, PlayerProfilePage> onlineCounterpartsMap)
    {
        PlayerProfilePage counterpart;

        for (int i = 0; i < onlineCounterparts.Count; i++)
        {
            counterpart = onlineCounterparts[i];
            onlineCounterpartsMap[counterpart.Name] = counterpart;
        }
    }

    private PlayerProfilePage GetProfileOnlineCounterpart(string pageName, ref Dictionary<string, PlayerProfilePage> onlineCounterparts)
    {
        PlayerProfilePage counterpart;
        if ((onlineCounterparts != null) && onlineCounterparts.TryGetValue(pageName, out counterpart))
        {
            return counterpart;
        }

        // Not found
        return null;
    }

    private string GetPagesNamesString(List<PlayerProfilePage> pages)
    {
        List<string> names = new List<string>();

        for (int i = 0; i < pages.Count; i++ )
        {
            names.Add(pages[i].Name);
        }

        return string.Join(", ", names.ToArray());
    }

    [System.Diagnostics.Conditional("SELLARIA_DEBUG_ON")]
    protected void Log(string message)
    {
    }

    [System.Diagnostics.Conditional("SELLARIA_DEBUG_ON")]
    protected void LogWarning(string message)
    {
    }

    [System.Diagnostics.Conditional("SELLARIA_DEBUG_ON")]
    protected void LogError(string message)
    {
    }

    #endregion
}
