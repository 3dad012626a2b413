// Stand-in for the GameAnalytics SDK's GA_ServerFieldTypes: the names of the event fields sent to the server.
using System.Collections.Generic;

public static class GA_ServerFieldTypes
{
	public enum FieldType
	{
		EventID,
		Value
	}

	public static readonly Dictionary<FieldType, string> Fields = new Dictionary<FieldType, string>
	{
		{ FieldType.EventID, "event_id" },
		{ FieldType.Value, "value" }
	};
}
