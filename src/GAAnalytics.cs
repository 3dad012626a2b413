using System.Collections;

/// <summary>
/// The game's wrapper over GameAnalytics: each event is one hashtable of server fields, queued until the queue is
/// sent.
/// </summary>
public class GAAnalytics
{
	public void LogEventData(Hashtable eventData)
	{
		GA_Queue.AddItem(eventData);
	}
}
