using UnityEngine;

/// <summary>
/// Interstitial ads through the Supersonic agent, shown only to players that pass the AdData
/// rules: not a minor, little money spent, enough levels completed and enough games played this
/// session.
/// </summary>
public class SupersonicIntersticials : MonoBehaviour
{
	private static SupersonicIntersticials sInstance;

	/// <summary>
	/// -1 until a session starts; games played this session are counted from this value. Static,
	/// as the Main scene and this component are built again on each return to the menus.
	/// </summary>
	private static int sGamesStartedAtSessionStart = -1;

	public static bool IsReady
	{
		get { return sInstance != null && PlayerMayWatchAds() && Supersonic.Agent.isInterstitialReady(); }
	}

	private void Awake()
	{
		sInstance = this;
	}

	private void Start()
	{
		GameFlowManager.Instance.OnGameSessionStarted += OnGameSessionStarted;
		Supersonic.Agent.initInterstitial(SupersonicAdsProvider._kSupersonicApplicationKey, SystemInfo.deviceUniqueIdentifier);
	}

	private void OnDestroy()
	{
		if (GameFlowManager.Instance != null)
		{
			GameFlowManager.Instance.OnGameSessionStarted -= OnGameSessionStarted;
		}
		sInstance = null;
	}

	private static void OnGameSessionStarted()
	{
		sGamesStartedAtSessionStart = HomePlayerProfile.Stats.GamesStarted;
	}

	private static bool PlayerMayWatchAds()
	{
		AdData adData = Database.Instance.AdData;
		return !AppPersistentData.General.IsAgeMinor &&
			sGamesStartedAtSessionStart >= 0 &&
			HomePlayerProfile.Stats.TotalMoneySpent <= adData.MaximumMoneySpentToShowAds &&
			HomePlayerProfile.Progression.LevelReached > adData.MinimumLevelCompletedBeforeAdsShown &&
			HomePlayerProfile.Stats.GamesStarted - sGamesStartedAtSessionStart >= adData.MinimumGamesPlayedInSessionBeforeAdsShown;
	}

	/// <summary>
	/// True when an ad is being shown; force skips the player rules (the debug menu uses it).
	/// </summary>
	public static bool ShowInterstitial(bool force)
	{
		if (sInstance == null || !(force || PlayerMayWatchAds()) || !Supersonic.Agent.isInterstitialReady())
		{
			return false;
		}

		Supersonic.Agent.showInterstitial();
		return true;
	}
}
