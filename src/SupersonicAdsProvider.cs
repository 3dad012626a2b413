/*
 * Adapts the Supersonic rewarded-video SDK to VideoAdProvider. Init subscribes to
 * SupersonicEvents, starts the agent and initializes rewarded video. The availability, reward and
 * close callbacks then update local state and raise the base-class Actions. The reward callback
 * stores the coin amount, and the later close callback reports it as a watched video only if it is
 * nonzero, then signals that the window closed.
 */
using UnityEngine;

public class SupersonicAdsProvider : VideoAdProvider
{
    public const string _kSupersonicApplicationKey = "YOUR_SUPERSONIC_APP_KEY";

    /// <summary>
    /// Set once Init starts the agent, and the manager checks it before forwarding pause and resume
    /// to the SDK.
    /// </summary>
    public static bool sStarted;

    private bool _areAdsAvailable = false;
    public override bool AreAdsAvailable { get { return _areAdsAvailable; } }

    private int _rewardedCoins = 0;

    public override void Init()
    {
        SupersonicEvents.onRewardedVideoInitSuccessEvent += OnSupersonicVideosBecameAvailable;
        SupersonicEvents.onRewardedVideoInitFailEvent += InitFailed;
        SupersonicEvents.onRewardedVideoAdRewardedEvent += OnSupersonicVideoHasEnded;
		SupersonicEvents.onRewardedVideoAdClosedEvent += OnSupersonicVideoHasBeenClosed;
        SupersonicEvents.onVideoAvailabilityChangedEvent += OnCanShowAdds;

        SupersonicEvents.onVideoStartEvent += OnVideoStarted;
        SupersonicEvents.onVideoEndEvent += OnVideoEnded;

        Supersonic.Agent.start();
        sStarted = true;
        Supersonic.Agent.initRewardedVideo(_kSupersonicApplicationKey, SystemInfo.deviceUniqueIdentifier);
    }

    private void OnDestroy()
    {
        SupersonicEvents.onRewardedVideoInitSuccessEvent -= OnSupersonicVideosBecameAvailable;
        SupersonicEvents.onRewardedVideoInitFailEvent -= InitFailed;
        SupersonicEvents.onRewardedVideoAdRewardedEvent -= OnSupersonicVideoHasEnded;
		SupersonicEvents.onRewardedVideoAdClosedEvent -= OnSupersonicVideoHasBeenClosed;
        SupersonicEvents.onVideoAvailabilityChangedEvent -= OnCanShowAdds;
    }

    public void ShowVideo()
    {
        if (_areAdsAvailable)
        {
            // The reward is cleared for each showing, so a close with no reward callback credits
            // nothing.
            _rewardedCoins = 0;
            Supersonic.Agent.showRewardedVideo();
        }
    }

    private void OnSupersonicVideosBecameAvailable()
    {
        _areAdsAvailable = true;
        if (OnVideosBecameAvailable != null)
        {
            OnVideosBecameAvailable();
        }
    }

    private void OnSupersonicVideoHasEnded(SupersonicPlacement placement)
    {
        _rewardedCoins = SupersonicAdsManager.Instance.RewardQuantityPerVideo;
    }

    private void OnSupersonicVideoHasBeenClosed()
	{
        if(OnPlayerWatchedTheVideo != null && _rewardedCoins != 0)
        {
            OnPlayerWatchedTheVideo(_rewardedCoins);
        }

        if (OnWindowHasBeenClosed != null)
        {
            OnWindowHasBeenClosed();
        }
	}

    private void InitFailed(SupersonicError error)
    {
		OnCanShowAdds(false);
    }

    private void OnVideoStarted()
    {
    }

    private void OnVideoEnded()
    {
    }

    private void OnCanShowAdds(bool haveAdd)
    {
        // Only a change from unavailable to available raises OnVideosBecameAvailable. Any other
        // report just stores the flag, so InitFailed's false marks ads unavailable.
        if(haveAdd && !_areAdsAvailable)
        {
            OnSupersonicVideosBecameAvailable();
        }
        else
        {
            _areAdsAvailable = haveAdd;
        }
    }
}
