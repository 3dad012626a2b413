// Stand-in for the Supersonic ads SDK's events (SupersonicEvents), so the game can subscribe; the agent stand-in
// raises a rewarded video's availability and playing, and the "interstitial failed" event.
using System;

public static class SupersonicEvents
{
	public static event Action onRewardedVideoInitSuccessEvent;
	public static event Action<SupersonicError> onRewardedVideoInitFailEvent;
	public static event Action<SupersonicPlacement> onRewardedVideoAdRewardedEvent;
	public static event Action onRewardedVideoAdClosedEvent;
	public static event Action<bool> onVideoAvailabilityChangedEvent;
	public static event Action onVideoStartEvent;
	public static event Action onVideoEndEvent;
	public static event Action<SupersonicError> onInterstitialShowFailedEvent;
	public static event Action onInterstitialShowSuccessEvent;
	public static event Action onInterstitialCloseEvent;

	internal static void RaiseVideoAvailabilityChanged(bool available)
	{
		if (onVideoAvailabilityChangedEvent != null)
		{
			onVideoAvailabilityChangedEvent(available);
		}
	}

	internal static void RaiseVideoStart()
	{
		if (onVideoStartEvent != null)
		{
			onVideoStartEvent();
		}
	}

	internal static void RaiseVideoEnd()
	{
		if (onVideoEndEvent != null)
		{
			onVideoEndEvent();
		}
	}

	internal static void RaiseRewarded(SupersonicPlacement placement)
	{
		if (onRewardedVideoAdRewardedEvent != null)
		{
			onRewardedVideoAdRewardedEvent(placement);
		}
	}

	internal static void RaiseClosed()
	{
		if (onRewardedVideoAdClosedEvent != null)
		{
			onRewardedVideoAdClosedEvent();
		}
	}

	internal static void RaiseInterstitialShowFailed(SupersonicError error)
	{
		if (onInterstitialShowFailedEvent != null)
		{
			onInterstitialShowFailedEvent(error);
		}
	}
}
