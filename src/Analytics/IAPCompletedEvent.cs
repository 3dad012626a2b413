using UnityEngine;

namespace Analytics
{
	/// <summary>
	/// Occurs when the IAP purchase is successfully processed by the platform store.
	/// </summary>
	public class IAPCompletedEvent : IAPEvent
	{
		public StoreItem StoreItem;
		public InAppPurchase InAppPurchase;

		/// <summary>
		/// Instantiates a new event.
		/// </summary>
		/// <param name="storeItem">Store item.</param>
		/// <param name="purchasable">Purchasable item.</param>
		/// <param name="inAppPurchase">In app purchase.</param>
		public IAPCompletedEvent(StoreItem storeItem, PurchasablesData.IAPPurchasable purchasable, InAppPurchase inAppPurchase) : base(purchasable)
		{
			// The store item and purchase record are stored next to the purchasable in the base.
			this.StoreItem = storeItem;
			this.InAppPurchase = inAppPurchase;
		}
	}
}
