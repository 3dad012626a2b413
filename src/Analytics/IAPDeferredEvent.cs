using UnityEngine;

namespace Analytics
{
	/// <summary>
	/// Occurs when an IAP has been deferred for any reason (awaiting approval, etc).
	/// During a deferred state, the app should not provide content to the user, and should not
	/// end the sale (call FinishTransaction()). All of these will happen in the Validation event.
	/// </summary>
	public class IAPDeferredEvent : IAPEvent
	{
		/// <summary>
		/// Carries only the purchasable; no content is given out at this stage.
		/// </summary>
		public IAPDeferredEvent(PurchasablesData.IAPPurchasable purchasable) : base(purchasable)
		{
		}
	}
}
