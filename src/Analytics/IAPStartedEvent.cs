using UnityEngine;

namespace Analytics
{
	/// <summary>
	/// Occurs when the player spends a real life amount of money on a purchasable.
	/// </summary>
	public class IAPStartedEvent : IAPEvent
	{
		/// <summary>
		/// Carries only the purchasable.
		/// </summary>
		public IAPStartedEvent(PurchasablesData.IAPPurchasable purchasable) : base(purchasable)
		{
		}
	}
}
