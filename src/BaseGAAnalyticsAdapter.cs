/// <summary>
/// Wraps a GAAnalytics instance; when Enabled, forces GA_Queue to submit its queued analytics
/// immediately.
/// </summary>
public class BaseGAAnalyticsAdapter : BaseAnalyticsAdapter
{
	protected GAAnalytics _gaAnalytics;

	public BaseGAAnalyticsAdapter(GAAnalytics gaAnalytics)
	{
		_gaAnalytics = gaAnalytics;
	}

	public override void ForceSendQueuedAnalytics()
	{
		if (Enabled)
		{
			GA_Queue.ForceSubmit();
		}
	}
}
