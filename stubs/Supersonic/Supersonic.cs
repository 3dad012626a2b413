// Stand-in for the Supersonic ads SDK agent (Supersonic.Agent): starts and initialises, but no rewarded video and no
// interstitial is ever available.
public class Supersonic
{
	private static readonly Supersonic sAgent = new Supersonic();

	public static Supersonic Agent
	{
		get { return sAgent; }
	}

	public void start()
	{
	}

	public void initRewardedVideo(string appKey, string userId)
	{
		SupersonicEvents.RaiseVideoAvailabilityChanged(false);
	}

	public void showRewardedVideo()
	{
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
}
