using System.Collections.Generic;

/// <summary>
/// The game's wrapper over the Swrve SDK that SwrveService created. Until that SDK exists, calls are dropped.
/// </summary>
public class SwrveAnalytics
{
	private SwrveSDK SDK
	{
		get { return SwrveService.Instance != null ? SwrveService.Instance.SDK : null; }
	}

	public void LogNamedEvent(string eventName, Dictionary<string, string> eventParams)
	{
		if (SDK != null)
		{
			SDK.NamedEvent(eventName, eventParams);
		}
	}

	public void UpdateUserProperty(string name, string value)
	{
		if (SDK != null)
		{
			Dictionary<string, string> attributes = new Dictionary<string, string>();
			attributes[name] = value;
			SDK.UserUpdate(attributes);
		}
	}

	public void LogCurrencyGiven(string currency, int amount)
	{
		if (SDK != null)
		{
			SDK.CurrencyGiven(currency, amount);
		}
	}

	/// <summary>
	/// A purchase paid in the game's virtual currency: amount items of itemId for price each.
	/// </summary>
	public void LogPurchase(string itemId, int amount, int price, string currency)
	{
		if (SDK != null)
		{
			SDK.Purchase(itemId, currency, price, amount);
		}
	}

	/// <summary>
	/// A real-money purchase, with the store's receipt and signature for validation.
	/// </summary>
	public void LogIAP(string itemId, double price, string currency, IapRewards rewards, int quantity, string receipt, string signature)
	{
		if (SDK != null)
		{
			SDK.Iap(quantity, itemId, price, currency, rewards, receipt, signature);
		}
	}
}
