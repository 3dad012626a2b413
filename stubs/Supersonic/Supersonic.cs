// Stand-in for the Supersonic ads SDK agent (Supersonic.Agent): starts and initialises with no rewarded video and no
// interstitial. Only a test's own call to TestSetNextVideoWatched makes one rewarded video available (reported on the
// next frame); shown, it plays for VideoSeconds and is watched to the end: started, ended, rewarded, closed, and none
// is left. The SDK's events reach the game on later frames, as its messages from the device do.
using System;
using UnityEngine;

public class Supersonic
{
	private const float VideoSeconds = 2f;

	private static readonly Supersonic sAgent = new Supersonic();

	private bool _videoReady;

	public static Supersonic Agent
	{
		get { return sAgent; }
	}

	public void start()
	{
	}

	public static void TestSetNextVideoWatched()
	{
		sAgent._videoReady = true;
		Later(0f, () => SupersonicEvents.RaiseVideoAvailabilityChanged(true));
	}

	public void initRewardedVideo(string appKey, string userId)
	{
		_videoReady = false;
		SupersonicEvents.RaiseVideoAvailabilityChanged(false);
	}

	public void showRewardedVideo()
	{
		if (!_videoReady)
		{
			return;
		}
		_videoReady = false;
		Later(0f, () =>
		{
			SupersonicEvents.RaiseVideoStart();
			SupersonicEvents.RaiseVideoAvailabilityChanged(false);
		});
		Later(VideoSeconds, () =>
		{
			SupersonicEvents.RaiseVideoEnd();
			SupersonicEvents.RaiseRewarded(new SupersonicPlacement());
			SupersonicEvents.RaiseClosed();
		});
	}

	public void initInterstitial(string appKey, string userId)
	{
	}

	public bool isInterstitialReady()
	{
		return false;
	}

	public void showInterstitial()
	{
		SupersonicEvents.RaiseInterstitialShowFailed(new SupersonicError(509, "No ads to show"));
	}

	public void validateIntegration()
	{
	}

	public void onPause()
	{
	}

	public void onResume()
	{
	}

	// Raises on the first frame at least seconds of the device's clock from now.
	private static void Later(float seconds, Action raise)
	{
		float due = Time.realtimeSinceStartup + seconds;
		Action check = null;
		check = () =>
		{
			if (Time.realtimeSinceStartup >= due)
			{
				raise();
			}
			else
			{
				Lifecycle.sLater.Add(check);
			}
		};
		Lifecycle.sLater.Add(check);
	}
}
