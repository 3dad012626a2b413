using UnityEngine;

namespace Analytics
{
	/// <summary>
	/// Base class for all events related to an in-app purchase.
	/// </summary>
	public abstract class IAPEvent : IAnalyticsEvent
	{
		/// <summary>
		/// The purchasable this event is related to.
		/// </summary>
		public PurchasablesData.IAPPurchasable Purchasable;

		/// <summary>
		/// Shared base for every in-app purchase stage event.
		/// </summary>
		public IAPEvent(PurchasablesData.IAPPurchasable purchasable)
		{
			this.Purchasable = purchasable;
		}
	}
}
