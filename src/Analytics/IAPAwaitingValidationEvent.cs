using UnityEngine;

namespace Analytics
{
	/// <summary>
	/// Occurs after an IAPCompletedEvent is thrown and server validation has started.
	/// </summary>
	public class IAPAwaitingValidationEvent : IAPEvent
	{
		/// <summary>
		/// Carries only the purchasable.
		/// </summary>
		public IAPAwaitingValidationEvent(PurchasablesData.IAPPurchasable purchasable) : base(purchasable)
		{
		}
	}
}
