using System;
using System.Collections.Generic;

/// <summary>
/// Turns the game's analytics events into the calls of one analytics service. A subclass maps, in its
/// constructor, each event type it reports to a handler; events of other types are ignored.
/// </summary>
public abstract class BaseAnalyticsAdapter
{
	private Dictionary<Type, Action<IAnalyticsEvent>> _eventHandlers = new Dictionary<Type, Action<IAnalyticsEvent>>();

	/// <summary>
	/// A disabled adapter gets no events (remote config can switch a service off).
	/// </summary>
	public bool Enabled { get; set; }

	protected BaseAnalyticsAdapter()
	{
		Enabled = true;
	}

	public abstract void ForceSendQueuedAnalytics();

	/// <summary>
	/// Runs the handler mapped to the event's own type, if any.
	/// </summary>
	public void HandleEvent(IAnalyticsEvent analyticsEvent)
	{
		Action<IAnalyticsEvent> handler;
		if (_eventHandlers.TryGetValue(analyticsEvent.GetType(), out handler))
		{
			handler(analyticsEvent);
		}
	}

	protected void MapEventType<T>(Action<T> handler) where T : IAnalyticsEvent
	{
		_eventHandlers[typeof(T)] = delegate(IAnalyticsEvent analyticsEvent) { handler((T)analyticsEvent); };
	}
}
