using UnityEngine;

namespace Analytics
{
	/// <summary>
	/// Occurs when the player spends an amount of currency on a purchasable.
	/// </summary>
	public class PurchaseStartedEvent : PurchaseEvent
	{
		/// <summary>
		/// Carries only the purchasable.
		/// </summary>
		public PurchaseStartedEvent(PurchasablesData.VirtualCurrencyPurchasable purchasable) : base(purchasable)
		{
		}
	}
}
