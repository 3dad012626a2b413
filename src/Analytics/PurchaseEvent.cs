using UnityEngine;

namespace Analytics
{
	/// <summary>
	/// Base class for all events related to a virtual currency purchase.
	/// </summary>
	public abstract class PurchaseEvent : IAnalyticsEvent
	{
		/// <summary>
		/// The purchasable this event is related to.
		/// </summary>
		public PurchasablesData.VirtualCurrencyPurchasable Purchasable;

		/// <summary>
		/// Shared by the started and completed purchase events, which hold the same purchasable.
		/// </summary>
		public PurchaseEvent(PurchasablesData.VirtualCurrencyPurchasable purchasable)
		{
			this.Purchasable = purchasable;
		}
	}
}
