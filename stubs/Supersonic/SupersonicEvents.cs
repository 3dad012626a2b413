// Stand-in for the Supersonic ads SDK's events (SupersonicEvents), so the game can subscribe; only the "no video
// available" and "interstitial failed" events are ever raised.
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

	internal static void RaiseInterstitialShowFailed(SupersonicError error)
	{
		if (onInterstitialShowFailedEvent != null)
		{
			onInterstitialShowFailedEvent(error);
		}
	}
}
