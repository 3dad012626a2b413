using UnityEngine;

namespace Analytics
{
	/// <summary>
	/// Occurs when an IAP has been cancelled for any reason (user action or otherwise).
	/// </summary>
	public class IAPCancelledEvent : IAPEvent
	{
		/// <summary>
		/// Error message from the platform store.
		/// </summary>
		public string ErrorMessage;

		/// <summary>
		/// The error message from the platform store is stored as given.
		/// </summary>
		public IAPCancelledEvent(PurchasablesData.IAPPurchasable purchasable, string errorMessage) : base(purchasable)
		{
			this.ErrorMessage = errorMessage;
		}
	}
}
