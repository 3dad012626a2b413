using UnityEngine;

namespace Analytics
{
	/// <summary>
	/// Occurs when currency is added to the player's account (granted by administrator).
	/// </summary>
	public class CurrencyGivenEvent : IAnalyticsEvent
	{
		/// <summary>
		/// Data for the currency the player was given.
		/// </summary>
		public PurchasablesData.VirtualCurrency Currency;

		/// <summary>
		/// The amount of currency the player was given.
		/// </summary>
		public int Amount;

		/// <summary>
		/// Stores the currency and amount as given; the amount is not checked for sign.
		/// </summary>
		public CurrencyGivenEvent(PurchasablesData.VirtualCurrency currency, int amount)
		{
			this.Currency = currency;
			this.Amount = amount;
		}
	}
}
