/// <summary>
/// Base of the adapters that report to Swrve through a SwrveAnalytics wrapper.
/// </summary>
public abstract class BaseSwrveAnalyticsAdapter : BaseAnalyticsAdapter
{
	protected SwrveAnalytics _swrveAnalytics;

	protected BaseSwrveAnalyticsAdapter(SwrveAnalytics swrveAnalytics)
	{
		_swrveAnalytics = swrveAnalytics;
	}

	/// <summary>
	/// The Swrve SDK sends its events itself; there is nothing queued on the game's side.
	/// </summary>
	public override void ForceSendQueuedAnalytics()
	{
	}
}
