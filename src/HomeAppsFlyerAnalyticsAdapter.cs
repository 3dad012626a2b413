/*
 * Sends each completed in-app purchase to AppsFlyer as a purchase event, setting the item's
 * currency code first.
 */
using Analytics;

public class HomeAppsFlyerAnalyticsAdapter : BaseAnalyticsAdapter
{
	public HomeAppsFlyerAnalyticsAdapter() : base()
	{
		MapEventType<IAPCompletedEvent>(LogIAPCompleted);
	}
	
	private void LogIAPCompleted(IAPCompletedEvent e)
	{
		AppsFlyer.setCurrencyCode(e.StoreItem.CurrencyCode);
		// The price has two decimals, so 4.5 becomes "4.50"; the decimal separator follows the
		// current culture.
		AppsFlyer.trackEvent("af_purchase", e.StoreItem.Price.ToString("0.00"));
	}

	public override void ForceSendQueuedAnalytics ()
	{
	}
}
