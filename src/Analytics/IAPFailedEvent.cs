using UnityEngine;

namespace Analytics
{
	/// <summary>
	/// Occurs when an IAP has failed for any reason (error, connectivity, cancel, etc).
	/// </summary>
	public class IAPFailedEvent : IAPEvent
	{
		/// <summary>
		/// Error message from the platform store.
		/// </summary>
		public string ErrorMessage;

		/// <summary>
		/// The error message from the platform store is stored as given.
		/// </summary>
		public IAPFailedEvent(PurchasablesData.IAPPurchasable purchasable, string errorMessage) : base(purchasable)
		{
			this.ErrorMessage = errorMessage;
		}
	}
}
