// Stand-in for the Swrve SDK's IapRewards: the currencies an in-app purchase gives, sent with SwrveSDK.Iap.
using System.Collections.Generic;

public class IapRewards
{
	public readonly Dictionary<string, long> Currencies = new Dictionary<string, long>();

	public void AddCurrency(string currencyName, long amount)
	{
		long current;
		Currencies.TryGetValue(currencyName, out current);
		Currencies[currencyName] = current + amount;
	}
}
