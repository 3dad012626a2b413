// Stand-in for the GameAnalytics SDK's event queue (GA_Queue): keeps the queued events; a forced submit moves them to
// Submitted (there is no server to send them to). Each call is also a line of analytics.log in the data folder.
using System.Collections;
using System.Collections.Generic;

public static class GA_Queue
{
	public static readonly List<Hashtable> Queued = new List<Hashtable>();
	public static readonly List<Hashtable> Submitted = new List<Hashtable>();

	public static void AddItem(Hashtable item)
	{
		Queued.Add(item);
		Log("event " + SellariaMiniJSON.Json.Serialize(item));
	}

	public static void ForceSubmit()
	{
		Log("submit " + Queued.Count);
		Submitted.AddRange(Queued);
		Queued.Clear();
	}

	private static void Log(string call)
	{
		AnalyticsLog.Append("gameanalytics", call);
	}
}
