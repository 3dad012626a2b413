/// <summary>
/// An event sent to UnityService&lt;AnalyticsService&gt;.LogEvent. Each adapter reacts to the event types it mapped.
/// </summary>
public interface IAnalyticsEvent
{
}
