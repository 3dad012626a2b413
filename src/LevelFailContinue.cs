using UnityEngine;

/// <summary>
/// Popup of a lost level. Continue buys the extension that fits the level's restriction (extra
/// time for a timed level, extra moves otherwise) and goes on with the level; without enough coins
/// the coin store opens. The video button is offered while a rewarded video is to be had for a
/// lost level: the video watched to the end extends the restriction by the remote config's moves
/// or seconds and the level goes on. Quit leaves the level for the map. The no-move-left popup
/// (LevelFailQuit) offers only the quit.
/// </summary>
public class LevelFailContinue : View
{
	public GameObject VideoButton;

	// Listened to for the popup's life, as the map's theater button does: the manager reports a video watched to the end
	// (the view counted) first, then its close.
	void Start()
	{
		SupersonicAdsManager.Instance.OnSmekCoinsCredited += OnVideoWatched;
		SupersonicAdsManager.Instance.OnVideoAdClosed += OnVideoClosed;
	}

	void OnDestroy()
	{
		if (SupersonicAdsManager.Instance != null)
		{
			SupersonicAdsManager.Instance.OnSmekCoinsCredited -= OnVideoWatched;
			SupersonicAdsManager.Instance.OnVideoAdClosed -= OnVideoClosed;
		}
	}

	protected override void OnShow()
	{
		VideoButton.SetActive(SupersonicAdsManager.Instance.FailScreenVideosAreAvailable);
	}

	void OnContinueClicked()
	{
		string extension = LevelManager.Instance.Level.Restriction is TimeLimit ? "ExtraTimeBooster" : "ExtraMovesBooster";
		if (PurchasesManager.Instance.Purchase(extension))
		{
			LevelManager.Instance.ContinueGame();
			Close();
		}
		else
		{
			ViewManager.Instance.ShowView("GetCoinsMenu", null);
		}
	}

	void OnVideoClicked()
	{
		UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.VideoAdFlowEvent(Analytics.VideoAdFlowEvent.Contexts.Level, Analytics.VideoAdFlowEvent.FlowPoints.VideoStarted, HomePlayerProfile.VideoAd.FirstTimeLevelVideoStarted));
		HomePlayerProfile.VideoAd.FirstTimeLevelVideoStarted = false;
		SupersonicAdsManager.Instance.ShowVideo();
	}

	void OnVideoWatched(int rewardedCredits)
	{
		bool timed = LevelManager.Instance.Level.Restriction is TimeLimit;
		LevelManager.Instance.ExtendRestriction(timed ? SupersonicAdsManager.Instance.TimeQuantityPerVideo : SupersonicAdsManager.Instance.MoveQuantityPerVideo);
		LevelManager.Instance.ContinueGame();

		UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.VideoAdFlowEvent(Analytics.VideoAdFlowEvent.Contexts.Level, Analytics.VideoAdFlowEvent.FlowPoints.RewardClaimed, HomePlayerProfile.VideoAd.FirstTimeLevelVideoRewardClaimed));
		HomePlayerProfile.VideoAd.FirstTimeLevelVideoRewardClaimed = false;
		Close();
	}

	void OnVideoClosed()
	{
		UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.VideoAdFlowEvent(Analytics.VideoAdFlowEvent.Contexts.Level, Analytics.VideoAdFlowEvent.FlowPoints.VideoClosed));
	}

	void OnQuitClicked()
	{
		// Subscribed before Close so that the map is loaded once this popup has closed.
		OnClosed += GoBackToMap;
		Close();
	}

	void GoBackToMap(View view)
	{
		OnClosed -= GoBackToMap;
		LevelManager.Instance.ExitLevel();
	}
}
