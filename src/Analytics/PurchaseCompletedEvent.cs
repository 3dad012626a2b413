using UnityEngine;

namespace Analytics
{
	/// <summary>
	/// Occurs when the purchase of a bundle is completed. Player has more coins now.
	/// </summary>
	public class PurchaseCompletedEvent : PurchaseEvent
	{
		/// <summary>
		/// Price of the purchasable in its currency.
		/// </summary>
		public int PurchasablePrice;

		/// <summary>
		/// Currency amount the player received, doesn't count the bundle bonus.
		/// </summary>
		public int Amount;

		/// <summary>
		/// The amount leaves out the bundle bonus, as the field comment states.
		/// </summary>
		public PurchaseCompletedEvent(PurchasablesData.VirtualCurrencyPurchasable purchasable, int amount, int purchasablePrice) : base(purchasable)
		{
			this.Amount = amount;
			this.PurchasablePrice = purchasablePrice;
		}
	}
}
