// Stand-in for the AppsFlyer attribution SDK (static AppsFlyer): records the currency code and the tracked events.
using System.Collections.Generic;

public static class AppsFlyer
{
	public static readonly List<KeyValuePair<string, string>> TrackedEvents = new List<KeyValuePair<string, string>>();

	public static string CurrencyCode { get; private set; }

	public static void setCurrencyCode(string currencyCode)
	{
		CurrencyCode = currencyCode;
	}

	public static void trackEvent(string eventName, string eventValue)
	{
		TrackedEvents.Add(new KeyValuePair<string, string>(eventName, eventValue));
	}
}
