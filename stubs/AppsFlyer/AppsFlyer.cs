// Stand-in for the AppsFlyer attribution SDK (static AppsFlyer): records the currency code and the tracked events,
// each call also a line of analytics.log in the data folder.
using System.Collections.Generic;

public static class AppsFlyer
{
	public static readonly List<KeyValuePair<string, string>> TrackedEvents = new List<KeyValuePair<string, string>>();

	public static string CurrencyCode { get; private set; }

	public static void setCurrencyCode(string currencyCode)
	{
		CurrencyCode = currencyCode;
		Log("setCurrencyCode " + currencyCode);
	}

	public static void trackEvent(string eventName, string eventValue)
	{
		TrackedEvents.Add(new KeyValuePair<string, string>(eventName, eventValue));
		Log("trackEvent " + eventName + " " + eventValue);
	}

	private static void Log(string call)
	{
		AnalyticsLog.Append("appsflyer", call);
	}
}
