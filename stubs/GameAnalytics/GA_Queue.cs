// Stand-in for the GameAnalytics SDK's event queue (GA_Queue): keeps the queued events; a forced submit moves them to
// Submitted (there is no server to send them to).
using System.Collections;
using System.Collections.Generic;

public static class GA_Queue
{
	public static readonly List<Hashtable> Queued = new List<Hashtable>();
	public static readonly List<Hashtable> Submitted = new List<Hashtable>();

	public static void AddItem(Hashtable item)
	{
		Queued.Add(item);
	}

	public static void ForceSubmit()
	{
		Submitted.AddRange(Queued);
		Queued.Clear();
	}
}
