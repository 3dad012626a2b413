using System.Collections.Generic;

/// <summary>
/// Receives every analytics event of the game and hands it to the adapters of the analytics services (Swrve,
/// GameAnalytics, AppsFlyer and the Helpshift breadcrumbs); each adapter reports the event types it mapped.
/// </summary>
public class AnalyticsService : UnityService<AnalyticsService>
{
	private List<BaseAnalyticsAdapter> _adapters = new List<BaseAnalyticsAdapter>();

	public AnalyticsService()
	{
		_adapters.Add(new HomeSwrveAnalyticsAdapter(new SwrveAnalytics()));
		_adapters.Add(new HomeGAAnalyticsAdapter(new GAAnalytics()));
		_adapters.Add(new HomeAppsFlyerAnalyticsAdapter());
		_adapters.Add(new HomeHelpshiftAnalyticsAdapter());
	}

	public void LogEvent(IAnalyticsEvent analyticsEvent)
	{
		for (int i = 0; i < _adapters.Count; i++)
		{
			if (!_adapters[i].Enabled)
			{
				continue;
			}

			_adapters[i].HandleEvent(analyticsEvent);
		}
	}

	/// <summary>
	/// Sends at once what the services keep queued, for events that must not be lost.
	/// </summary>
	public void ForceSendQueuedAnalytics()
	{
		for (int i = 0; i < _adapters.Count; i++)
		{
			_adapters[i].ForceSendQueuedAnalytics();
		}
	}

	/// <summary>
	/// The first adapter that is a T, or null.
	/// </summary>
	public T GetAdapter<T>() where T : BaseAnalyticsAdapter
	{
		for (int i = 0; i < _adapters.Count; i++)
		{
			if (_adapters[i] is T)
			{
				return _adapters[i] as T;
			}
		}
		return null;
	}

	public override void OnApplicationPauseOrQuit()
	{
		ForceSendQueuedAnalytics();
	}
}
