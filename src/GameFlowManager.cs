using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Game-wide flow and session state. Lives in the Main scene and is kept across scene loads: it moves the player
/// between the menus and map ("Main"), a level ("Level") and the Wheel of Smek ("WheelOfSmek") behind the loading
/// transition, and carries what the rebuilt screens need to know (selected level, last results, popups due).
/// </summary>
public class GameFlowManager : MonoBehaviour
{
	public enum GameFlowStates
	{
		InMenus,
		LoadingLevel,
		InLevel,
		LoadingWheelOfSmek,
		InWheelOfSmek,
		LoadingMenus,
	}

	public enum MapType
	{
		NormalMap,
		MiniMap,
	}

	private const string kMainSceneName = "Main";
	private const string kLevelSceneName = "Level";
	private const string kWheelOfSmekSceneName = "WheelOfSmek";

	private const float kLoadingInDuration = 1.0f;
	private const float kLoadingOutDuration = 0.5f;
	private const int kLoadingOutDelayInFrames = 15;

	//---------------Singleton-------------------------------
	private static GameFlowManager sInstance;

	public static GameFlowManager Instance
	{
		get
		{
			// Managers of the Main scene reach for it while they wake, maybe before its own Awake.
			if (sInstance == null)
			{
				sInstance = FindObjectOfType<GameFlowManager>();
			}
			return sInstance;
		}
	}

	//---------------Settings--------------------------------
	public int ShowRateAppAfterGameCount = 10;
	public int ShowRateAppAgainEachGameCount = 20;
	public string FirstTimeLoginToFacebookRewardId = "CoinsX1";

	//---------------Session---------------------------------
	public event Action OnGameSessionStarted;
	public event Action OnGameSessionEnded;

	public bool IsGameSessionStarted { get; private set; }
	public bool NeedGameBoot { get; set; }
	public GameFlowStates CurrentState { get; private set; }
	public bool YouTubeVideoPlaying { get; set; }
	public bool DebugForceCharacterAbilityTutorial { get; set; }

	//---------------Levels and map--------------------------
	public BaseLevel SelectedLevel { get; set; }
	public string SelectedCharacter { get; set; }
	public BaseLevel LastLevelPlayed { get; private set; }
	public int LastLevelCompleted { get; set; }
	public int LastMiniLevelCompleted { get; set; }
	/// <summary>
	/// 0 when the last completed level is on the normal map, 1 on the mini map.
	/// </summary>
	public int LastLevelCompletedType { get; set; }
	public string LastCompletedProgressionGateIdThisSession { get; set; }
	public bool ReachedEndGame { get; set; }

	public MapType _currentMapType;
	public bool IsUserOnMiniMap { get; set; }
	public bool IsMiniMapComlpeted { get; set; }

	/// <summary>
	/// Event number of the mini map running now, 0 when none is.
	/// </summary>
	public int MiniWorldNumber
	{
		get { return Database.Instance.ABTestingData.IsFeatureEnabled(ABTestingData.ABTestedFeatures.MiniMap) ? Database.Instance.MiniMapData.EventNo : 0; }
	}

	public bool isMiniLevelActive
	{
		get { return MiniWorldNumber > 0; }
	}

	//---------------Popups due on the map-------------------
	public bool ShowGiveLifePopup { get; set; }
	public bool ShowIncentiveFBConnect { get; set; }
	public bool ShowIncentiveFBInvite { get; set; }
	public bool ShowAppRatingPopup { get; set; }
	public bool ShowRisingStarsTutorial { get; set; }
	public bool AskForHighScorePushNotificationPermission { get; set; }
	public bool AskForProgressionGateNotificationPermission { get; set; }
	public bool PlayerProfileConflictWarningShownOnce { get; set; }
	public DateTime LastAutomaticSpecialOfferPopupShown { get; set; }
	public List<string> LastAutomaticSpecialOffersShown { get; set; }
	public DateTime LastAutomaticVideoAdPopupShown { get; set; }

	//---------------Login analytics-------------------------
	/// <summary>
	/// Filled in along the login flow; sent once after each ActivateLoginFlowAnalyticEvent.
	/// </summary>
	public Analytics.LoginFlowEvent LoginFlowAnalyticEvent { get; private set; }
	private bool _loginFlowAnalyticEventActive;

	private HashSet<BaseLevel> _levelsLoadedThisSession = new HashSet<BaseLevel>();

	//---------------LifeCycle-------------------------------
	private void Awake()
	{
		// The Main scene is built again on each return to the menus: the copy kept from the boot stays in charge and
		// the new one goes, with everything on its object, before anything on it wakes.
		if (sInstance != null && sInstance != this)
		{
			DestroyImmediate(gameObject);
			return;
		}

		sInstance = this;
		DontDestroyOnLoad(gameObject);

		NeedGameBoot = true;
		CurrentState = GameFlowStates.InMenus;
		LastCompletedProgressionGateIdThisSession = string.Empty;
		LastAutomaticSpecialOffersShown = new List<string>();
		LastAutomaticSpecialOfferPopupShown = DateTime.MinValue;
		LastAutomaticVideoAdPopupShown = DateTime.MinValue;
		LoginFlowAnalyticEvent = new Analytics.LoginFlowEvent();
	}

	/// <summary>
	/// Runs once, at boot: the saved music and sound settings, then the age gate on the first launch, else the title
	/// screen.
	/// </summary>
	private void Start()
	{
		UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.AppLaunch());
		AudioController.EnableMusic(AppPersistentData.Settings.MusicOn);
		AudioController.MuteSound(!AppPersistentData.Settings.SoundOn);

		ViewManager.Instance.ShowView(AppPersistentData.General.IAPDisclaimerHasBeenSeen ? "MainMenu" : "IAPDisclaimer");
	}

	//---------------Session---------------------------------
	public void StartGameSession()
	{
		if (IsGameSessionStarted)
		{
			return;
		}

		IsGameSessionStarted = true;
		LastCompletedProgressionGateIdThisSession = string.Empty;
		_levelsLoadedThisSession.Clear();

		UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.SessionStarted());

		if (OnGameSessionStarted != null)
		{
			OnGameSessionStarted();
		}
	}

	private void EndGameSession()
	{
		if (!IsGameSessionStarted)
		{
			return;
		}

		IsGameSessionStarted = false;

		if (OnGameSessionEnded != null)
		{
			OnGameSessionEnded();
		}
	}

	//---------------Navigation------------------------------
	public void EnterSelectedLevel()
	{
		LastLevelPlayed = SelectedLevel;
		StartCoroutine(LoadScene(kLevelSceneName, GameFlowStates.LoadingLevel, GameFlowStates.InLevel, null, true));
	}

	/// <summary>
	/// Back to the map. levelEnded is false when the player quits the level before its end.
	/// </summary>
	public void ExitCurrentLevel(bool levelEnded, bool withTransition)
	{
		if (!levelEnded && SelectedLevel != null)
		{
			UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.LevelQuitEvent(SelectedLevel));
		}

		LoadMapScreen(withTransition);
	}

	/// <summary>
	/// Also used from inside the wheel to spin again: the wheel is built anew.
	/// </summary>
	public void EnterWheelOfSmek()
	{
		if (CurrentState != GameFlowStates.InWheelOfSmek)
		{
			UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.WheelOfSmekFlowEvent(Analytics.WheelOfSmekFlowEvent.FlowPoints.WheelEnter, HomePlayerProfile.WheelOfSmek.FirstTimeEntered));
			HomePlayerProfile.WheelOfSmek.FirstTimeEntered = false;
		}

		StartCoroutine(LoadScene(kWheelOfSmekSceneName, GameFlowStates.LoadingWheelOfSmek, GameFlowStates.InWheelOfSmek, null, true));
	}

	public void ExitWheelOfSmek()
	{
		LoadMapScreen(true);
	}

	/// <summary>
	/// Builds the map again, e.g. once more levels have been downloaded.
	/// </summary>
	public void ReloadMapScreen()
	{
		LoadMapScreen(true);
	}

	/// <summary>
	/// Builds the map again on another player profile: the online data the player chose over the local one
	/// (useOnlineProfile), or else the profile that was just loaded.
	/// </summary>
	public void ResetToMapScreen(bool useOnlineProfile)
	{
		if (useOnlineProfile)
		{
			HomePlayerProfile.Instance.ResolveConflicts(HomePlayerProfile.ConflictResolution.Online);
		}
		else
		{
			HomePlayerProfile.Instance.ActivatePendingLoadedProfile();
		}

		LoadMapScreen(true);
	}

	/// <summary>
	/// Ends the session and goes back to the title screen, which then skips the boot checks; a profile loaded for the
	/// switch (the local one after a sign-out) becomes the current one.
	/// </summary>
	public void ResetToMainMenu()
	{
		EndGameSession();
		HomePlayerProfile.Instance.ActivatePendingLoadedProfile();
		StartCoroutine(LoadScene(kMainSceneName, GameFlowStates.LoadingMenus, GameFlowStates.InMenus, "MainMenu", true));
	}

	private void LoadMapScreen(bool withTransition)
	{
		// The rebuilt map opens on the map the player was on.
		_currentMapType = IsUserOnMiniMap ? MapType.MiniMap : MapType.NormalMap;
		StartCoroutine(LoadScene(kMainSceneName, GameFlowStates.LoadingMenus, GameFlowStates.InMenus, "MapScreen", withTransition));
	}

	/// <summary>
	/// Covers the screen, loads the scene, opens its first view (if any) and uncovers the screen.
	/// </summary>
	private IEnumerator LoadScene(string sceneName, GameFlowStates loadingState, GameFlowStates loadedState, string viewName, bool withTransition)
	{
		CurrentState = loadingState;

		if (withTransition)
		{
			// The transition calls back once the screen is covered.
			bool covered = false;
			Loading.Instance.StartLoading(Loading.InTransition.Normal, kLoadingInDuration, delegate { covered = true; });
			while (!covered)
			{
				yield return null;
			}
		}

		float loadStartTime = Time.realtimeSinceStartup;
		Application.LoadLevel(sceneName);

		// The new scene's objects are awake and started one frame later.
		yield return null;

		CurrentState = loadedState;

		if (viewName != null)
		{
			ViewManager.Instance.ShowView(viewName);
		}

		if (withTransition)
		{
			Loading.Instance.FinishLoading(Loading.OutTransition.Normal, kLoadingOutDuration, kLoadingOutDelayInFrames);
		}

		// Load times are reported for the first load of each level in a session.
		if (loadedState == GameFlowStates.InLevel && SelectedLevel != null && _levelsLoadedThisSession.Add(SelectedLevel))
		{
			UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.LevelLoadedEvent(SelectedLevel, Time.realtimeSinceStartup - loadStartTime));
		}
	}

	//---------------Login analytics-------------------------
	/// <summary>
	/// Starts a new login flow report; the flags set along the flow go into it.
	/// </summary>
	public void ActivateLoginFlowAnalyticEvent()
	{
		LoginFlowAnalyticEvent = new Analytics.LoginFlowEvent();
		_loginFlowAnalyticEventActive = true;
	}

	/// <summary>
	/// Sends the login flow report once; later calls do nothing until the next activation.
	/// </summary>
	public void SendLoginFlowAnalyticEvent()
	{
		if (_loginFlowAnalyticEventActive)
		{
			_loginFlowAnalyticEventActive = false;
			UnityService<AnalyticsService>.Instance.LogEvent(LoginFlowAnalyticEvent);
		}
	}

	//---------------Misc------------------------------------
	/// <summary>
	/// The first Facebook login of a profile earns it the givable named in FirstTimeLoginToFacebookRewardId.
	/// </summary>
	public void GiveFirstTimeLoginToFacebookRewardIfNeeded()
	{
		if (HomePlayerProfile.Stats.FirstTimeFBConnectRewardReceived || !ServerCommandManager.Instance.IsLoggedInFacebook())
		{
			return;
		}

		RewardablesData.GivableItem reward = Database.Instance.RewardablesData.GetGivableItemByName(FirstTimeLoginToFacebookRewardId);
		if (reward != null)
		{
			HomePlayerProfile.Stats.FirstTimeFBConnectRewardReceived = true;
			RewardSystemLib.Give(reward);
		}
	}

	/// <summary>
	/// Keeps the country of the device; the partner splash shows in Brazil.
	/// </summary>
	public void ForceCheckCountry()
	{
		if (string.IsNullOrEmpty(AppPersistentData.General.SavedCountryCode))
		{
			AppPersistentData.General.SavedCountryCode = RegionInfo.CurrentRegion.TwoLetterISORegionName;
		}

		AppPersistentData.General.KnowQuadelioSplash = true;
		AppPersistentData.General.IsQuadelioSplash = AppPersistentData.General.SavedCountryCode == "BR";
	}
}
