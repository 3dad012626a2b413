using UnityEngine;

namespace Analytics
{
	/// <summary>
	/// Occurs after an IAPAwaitingValidationEvent is thrown and server validation is completed.
	/// </summary>
	public class IAPValidationEvent : IAnalyticsEvent
	{
		public string ItemId;
		/// <summary>
		/// The Unknown and None defaults stand until validation results are written into the event.
		/// </summary>
		public RequestResult ValidationRequestResult = RequestResult.Unknown;
		public RequestErrorCode ValidationRequestErrorCode = RequestErrorCode.None;
		public bool MirrorsKillSwitchOn;
		public bool ReceiptIsValid;
		public bool ValidationApplied;
		public PurchasesManager.ItemsDeliveryResult PurchasedItemsDeliveryResult;

		/// <summary>
		/// Instantiates a new event.
		/// </summary>
		/// <param name="itemId">store item Id.</param>
		public IAPValidationEvent(string itemId)
		{
			// The item id is the only value set at construction; the results are filled in later.
			this.ItemId = itemId;
		}
	}
}
