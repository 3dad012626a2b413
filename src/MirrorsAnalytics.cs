/// <summary>
/// Two analytics event types: one carries only an event name, and the other carries an event name
/// and a string value.
/// </summary>
public class MirrorsAnalytics : IAnalyticsEvent {
	public class MirrorsNamedEvent : IAnalyticsEvent {
		public string EventName;
		public MirrorsNamedEvent (string eventName) {
			EventName = eventName;
		}
	}
	
	public class MirrorsValuedEvent : IAnalyticsEvent {
		public string EventName;
		public string Value;
		
		public MirrorsValuedEvent (string eventName, string value) {
			EventName = eventName;
			Value = value;
		}
	}
}
