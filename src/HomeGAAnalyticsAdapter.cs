/*
 * Turns three event types into Hashtables keyed by GA server field names and hands each table to
 * the base class's GA logger. Named events carry only an event ID, and valued events add a value
 * field. Login-flow events get an ID built from a fixed prefix.
 */
using System.Collections;
using static MirrorsAnalytics;
using Analytics;

public class HomeGAAnalyticsAdapter : BaseGAAnalyticsAdapter
{
	public HomeGAAnalyticsAdapter(GAAnalytics gaAnalytics) : base(gaAnalytics)
	{
		MapEventType<MirrorsNamedEvent>(MirrorsNamedEvent);
		MapEventType<MirrorsValuedEvent>(MirrorsValuedEvent);
		MapEventType<LoginFlowEvent>(LogLoginFlowEvent);
	}

	private void MirrorsNamedEvent(MirrorsNamedEvent e)
	{
		Hashtable ht = new Hashtable();
		
		ht.Add(GA_ServerFieldTypes.Fields[GA_ServerFieldTypes.FieldType.EventID], e.EventName);
		_gaAnalytics.LogEventData(ht);
	}

	private void MirrorsValuedEvent(MirrorsValuedEvent e)
	{
		Hashtable ht = new Hashtable();
		
		ht.Add(GA_ServerFieldTypes.Fields[GA_ServerFieldTypes.FieldType.EventID], e.EventName);
		ht.Add(GA_ServerFieldTypes.Fields[GA_ServerFieldTypes.FieldType.Value], e.Value);
		_gaAnalytics.LogEventData(ht);
	}

	private void LogLoginFlowEvent(LoginFlowEvent e)
	{
		Hashtable ht = new Hashtable();
		
		// The ID is "LoginFlow:" followed by the event's own string, so all login steps share one
		// prefix.
		ht.Add(GA_ServerFieldTypes.Fields[GA_ServerFieldTypes.FieldType.EventID], "LoginFlow:" + e.GetEventString());
		_gaAnalytics.LogEventData(ht);
	}
}
