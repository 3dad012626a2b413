/*
 * Handles purchases paid with in-game coins and purchases made through the store, and hands out
 * the items they grant. Coin purchases run in one call: charge, deliver, save, log. Store
 * purchases go from PurchaseIAP to the store, then to OnPurchaseAwaitingConfirmation, which holds
 * the purchase until a game session exists and then sends a validation request. Validation
 * delivers the items or marks the purchase invalid, and it finishes the transaction.
 * OnPurchaseFinished then updates stats and calls the caller's callback. One callback and
 * purchasable id are tracked at a time, and purchase ids kept in two lists carry results from
 * validation to that finish step.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// In game inventory (cash/items)
/// </summary>
public class PurchasesManager : MonoBehaviour
{
	public enum IAPPurchaseResult
	{
		Cancellation,
		Failure,
		Deferral,
		UnsuccessfulDelivery,
		SuccessfulDelivery
	}
	public enum ItemsDeliveryResult
	{
		Unknown,
		Failure,
		Partial,
		Success
	}

	// Singleton instance
	private static PurchasesManager sInstance;

	/// <summary>
	/// Raised with true or false when a catalogue load ends. It starts as an empty lambda so
	/// raising it needs no subscriber.
	/// </summary>
	public System.Action<bool> OnIAPDataLoaded = (_) => { } ;

	/// <summary>
	/// Set when LoadIAPData is called while a load is running. The completion handler then starts
	/// one more load instead of raising OnIAPDataLoaded, so several calls during one load collapse
	/// into a single reload.
	/// </summary>
	private bool _pendingIapDataLoad = false;

	private bool _iapDataLoading = false;
	private bool _iapDataLoaded = false;

	/// <summary>
	/// Only one store purchase is tracked at a time, and while this callback is set PurchaseIAP
	/// returns without starting another. A purchase begun without a callback leaves both fields
	/// null and does not block later ones.
	/// </summary>
	private Action<IAPPurchaseResult, string> _currentIAPPurchaseCallback = null;
	private string _currentIAPPurchasableId = null;

	/// <summary>
	/// Purchase ids whose delivery fell short of full Success. OnPurchaseFinished reads and removes
	/// them to report UnsuccessfulDelivery.
	/// </summary>
	private List<string> _unsuccessfulItemsDeliveries = new List<string>();
	/// <summary>
	/// Purchase ids rejected by receipt validation. OnPurchaseFinished consumes an entry instead of
	/// counting the purchase, and a later accepted validation of the same id removes it.
	/// </summary>
	private List<string> _invalidPurchases = new List<string>();

	/// <summary>
	/// Purchases that reached confirmation before a game session started. OnGameSessionStarted
	/// drains them in arrival order.
	/// </summary>
	private List<InAppPurchase> _pendingPurchases = new List<InAppPurchase>();

	/// <summary>
	/// Time.time when the latest validation request was sent. The completion handler subtracts it
	/// to get the duration it logs.
	/// </summary>
	private float _timeBeforePurchaseValidation = 0.0f;

	public static PurchasesManager Instance
	{
		get 
		{
			return PurchasesManager.sInstance;
		}
	}

	public bool IAPDataLoading
	{
		get {return _iapDataLoading;}
	}

	public bool IAPDataLoaded
	{
		get {return _iapDataLoaded;}
	}

	/// <summary>
	/// Subscribes to the store and game-flow events this class reacts to. Both singletons must
	/// already exist when this runs, and no handler is removed here.
	/// </summary>
	void Awake()
	{
		sInstance = this;
		InAppPurchasesManager.Instance.OnGetItemsSucceeded += OnGetItemsSucceeded;
		InAppPurchasesManager.Instance.OnGetItemsFailed += OnGetItemsFailed;

		InAppPurchasesManager.Instance.OnPurchaseDeferred += OnPurchaseDeferred;
		InAppPurchasesManager.Instance.OnPurchaseCancelled += OnPurchaseCancelled;
		InAppPurchasesManager.Instance.OnPurchaseFailed += OnPurchaseFailed;
		InAppPurchasesManager.Instance.OnPurchaseAwaitingConfirmation += OnPurchaseAwaitingConfirmation;
		InAppPurchasesManager.Instance.OnPurchaseSucceeded += OnPurchaseFinished;

		GameFlowManager.Instance.OnGameSessionStarted += OnGameSessionStarted;
	}

	/// <summary>
	/// Load data of all IAPs of the game
	/// </summary>
	public void LoadIAPData()
	{
		// A load is already running, so the request is remembered and the completion handler
		// repeats it.
		if(_iapDataLoading == true)
		{
			_pendingIapDataLoad = true;
			return;
		}

		// Builds the store catalogue from every IAP purchasable in the database, copying only the
		// id and the consumable flag.
		List<Item> lAvailableItems = new List<Item>();

		for(int i=0; i<Database.Instance.PurchasablesData.IAPPurchasables.Count; i++)
		{
			Item availItem = new Item();
			var CastPurchasable = Database.Instance.PurchasablesData.IAPPurchasables[i];

			availItem.ItemId = CastPurchasable.Id;
			availItem.IsConsumable = CastPurchasable.IsConsumable;

			lAvailableItems.Add(availItem);
		}

		// The flags are set before the list goes to the store, so a completion event raised during
		// that call already sees a load in progress.
		_iapDataLoading = true;
		_iapDataLoaded = false;

		InAppPurchasesManager.Instance.SetInAppPurchasesData(lAvailableItems);
	}

	private void OnGameSessionStarted()
	{
		// For pending puchases that happened before a session is started, validation was postponed
		// Now that the session has, start, let's have evert orphan purchased validated.
		while(_pendingPurchases.Count > 0)
		{
			// Takes the head of the list out before reprocessing it. The session has now started,
			// so OnPurchaseAwaitingConfirmation sends the purchase for validation instead of
			// queuing it again.
			InAppPurchase pendingPurchase = _pendingPurchases[0];
			_pendingPurchases.Remove(pendingPurchase);
			OnPurchaseAwaitingConfirmation(pendingPurchase);
		}
	}

	/// <summary>
	/// Applies each modifier in array order to the unit price, then multiplies by amount. With
	/// Price 50, no modifiers and amount 3, the result is 150.
	/// </summary>
	public int GetTotalPrice(PurchasablesData.VirtualCurrencyPurchasable purchasable, int amount = 1, params PriceModifier[] priceModifiers)
	{
		int price = purchasable.Price;
		for(int i=0; i<priceModifiers.Length; i++)
		{
			price = priceModifiers[i].Apply(price);
		}
		return price * amount;
	}

	/// <summary>
	/// Returns false when the id is unknown or names a purchasable that is not paid with virtual
	/// currency.
	/// </summary>
	public bool Purchase(string id, int amount = 1, params PriceModifier[] priceModifiers)
	{
		var purchasable = Database.Instance.PurchasablesData.GetPurchasableById(id) as PurchasablesData.VirtualCurrencyPurchasable;

		if(purchasable == null)
		{
			return false;
		}

		return Purchase(purchasable, amount, priceModifiers);
	}

	public bool Purchase(PurchasablesData.VirtualCurrencyPurchasable purchasable, int amount = 1, params PriceModifier[] priceModifiers)
	{
		bool success = false;
		int totalPrice = GetTotalPrice(purchasable, amount, priceModifiers);

		// Only Coin-priced purchasables can succeed. Any other currency leaves success false, and
		// nothing is charged or delivered.
		if(purchasable.Currency == PurchasablesData.VirtualCurrency.Coin)
		{
			success = HomePlayerProfile.Player.UseVirtualCurrency(totalPrice);
		}

		if(success)
		{
			// The delivery result is not checked here; the purchase is counted and saved whatever
			// DeliverItems returns.
			DeliverItems(purchasable, amount);
			HomePlayerProfile.Stats.IncrementPurchaseCount();
			HomePlayerProfile.Instance.ForcePlayerPrefsSave();
			// Progress is saved locally and then online before the analytics event. That event
			// receives the unit price by integer division: 150 over amount 3 gives 50, and 100
			// over 3 gives 33.
			HomePlayerProfile.Instance.SaveAllOnline(false);

			// Analytics
			UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.PurchaseCompletedEvent(purchasable, amount, totalPrice/amount));

			return true;
		}
		else
		{
			return false;
		}
	}

	/// <summary>
	/// An unknown id, or one that is not an IAP purchasable, fails at once through the callback
	/// without contacting the store.
	/// </summary>
	public void PurchaseIAP(string id, Action<IAPPurchaseResult, string> callback = null)
	{
		var purchasable = Database.Instance.PurchasablesData.GetPurchasableById(id) as PurchasablesData.IAPPurchasable;

		if(purchasable == null)
		{
			if(callback != null)
			{
				callback(IAPPurchaseResult.Failure, "Couldn't find IAP purchasable.");
			}
			return;
		}

		this.PurchaseIAP(purchasable, callback);
	}

	public void PurchaseIAP(PurchasablesData.IAPPurchasable purchasable, Action<IAPPurchaseResult, string> callback = null)
	{
		// Another tracked purchase is still open, so this request is dropped and the new callback
		// is never called.
		if(_currentIAPPurchaseCallback != null)
		{
			return;
		}

		// Without a callback nothing is tracked, so the result handlers log analytics but report
		// to no caller.
		if(callback != null)
		{
			_currentIAPPurchaseCallback = callback;
			_currentIAPPurchasableId = purchasable.Id;
		}

		// Analytics
		UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.IAPStartedEvent(purchasable));

		// The outcome arrives later through the store events subscribed in Awake.
		InAppPurchasesManager.Instance.PurchaseItem(purchasable.Id);
	}

	public void RestoreIAP()
	{
		InAppPurchasesManager.Instance.RetrieveCompletedTransactions();
	}

	// IAP callbacks
	private void OnGetItemsSucceeded(Dictionary<string, StoreItem> newItems)
	{
		// The flags are cleared before the pending check, so the reload started below runs instead
		// of being turned into another pending request.
		_iapDataLoaded = true;
		_iapDataLoading = false;

		// A reload was asked for during the load: start it and hold back OnIAPDataLoaded until
		// that reload ends.
		if(_pendingIapDataLoad == true)
		{
			_pendingIapDataLoad = false;		
			LoadIAPData();
			return;
		}
	
		if(OnIAPDataLoaded != null)
		{
			OnIAPDataLoaded(true);
		}
	}

	private void OnGetItemsFailed()
	{
		// Same flow as the success handler, except the data is marked as not loaded and listeners
		// receive false.
		_iapDataLoaded = false;
		_iapDataLoading = false;

		if(_pendingIapDataLoad == true)
		{
			_pendingIapDataLoad = false;
			
			LoadIAPData();
			return;
		}

		if(OnIAPDataLoaded != null)
		{
			OnIAPDataLoaded(false);
		}
	}

	private void OnPurchaseCancelled(string error)
	{
		// Cancellation and failure events carry no item, so the purchasable is looked up through
		// the tracked id. For an untracked purchase that id is null.
		var purchasable = Database.Instance.PurchasablesData.GetPurchasableById(_currentIAPPurchasableId) as PurchasablesData.IAPPurchasable;
		if(purchasable != null)
		{
			// Analytics
			UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.IAPCancelledEvent(purchasable, error));
		}

		// This handler receives no purchase to compare item ids against, so it reports to
		// whichever callback is tracked and then frees the slot.
		if(_currentIAPPurchaseCallback != null)
		{
			_currentIAPPurchaseCallback(IAPPurchaseResult.Cancellation, error);
			ClearCurrentIAP();
		}
	}

	// Useless because deferred happens when "Ask to buy" is on the parent's phone. It returns an android intent that needs to be acceeded by the parent phone. When done, puchase completes on the client's device anyway.
	private void OnPurchaseDeferred(InAppPurchase purchase)
	{
		var purchasable = Database.Instance.PurchasablesData.GetPurchasableById(purchase.ItemId) as PurchasablesData.IAPPurchasable;
		if(purchasable != null)
		{
			// Analytics
			UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.IAPDeferredEvent(purchasable));
		}

		// Reports a deferral only when the event is for the tracked item, then frees the slot for
		// a new purchase.
		if(_currentIAPPurchaseCallback != null && purchase.ItemId == _currentIAPPurchasableId)
		{
			_currentIAPPurchaseCallback(IAPPurchaseResult.Deferral, null);
			ClearCurrentIAP();
		}
	}

	private void OnPurchaseFailed(string error)
	{
		var purchasable = Database.Instance.PurchasablesData.GetPurchasableById(_currentIAPPurchasableId) as PurchasablesData.IAPPurchasable;
		if(purchasable != null)
		{
			// Analytics
			UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.IAPFailedEvent(purchasable, error));
		}

		if(_currentIAPPurchaseCallback != null)
		{
			// Passes the store's error text through to the caller.
			_currentIAPPurchaseCallback(IAPPurchaseResult.Failure, error);
			ClearCurrentIAP();
		}
	}

	private void OnPurchaseAwaitingConfirmation(InAppPurchase purchase)
	{
		// Queued purchases are replayed by OnGameSessionStarted through this same method once the
		// session exists.
		if(!GameFlowManager.Instance.IsGameSessionStarted)
		{
			// Can't do validation request if isn't in a valid session (especially isn't signed in as player)
			_pendingPurchases.Add(purchase);
			return;
		}

		var purchasable = Database.Instance.PurchasablesData.GetPurchasableById(purchase.ItemId) as PurchasablesData.IAPPurchasable;
		if(purchasable != null)
		{
			// Analytics
			UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.IAPAwaitingValidationEvent(purchasable));
		}

		// Every validation start overwrites this, so overlapping requests measure their time from
		// the latest start.
		_timeBeforePurchaseValidation = Time.time;

		// Validate with google
		var request = new GooglePurchaseValidationRequest();
		// The purchase is stored in CustomData under the InAppPurchase key so the completion
		// handler can recover it. The handler is bound with the concrete request type as T.
		request.SetupRequest(purchase.ResponseSignature, purchase.ResponseData);
		request.CustomData.Add("InAppPurchase", purchase);
		request.OnCompleted += this.OnPurchaseValidationCompleted<GooglePurchaseValidationRequest>;
		// Commit hands the request off, and its OnCompleted event, which carries a RequestResult,
		// leads to OnPurchaseValidationCompleted.
		UnityService<MirrorsManager>.Instance.Commit(request);
	}

	/// <summary>
	/// Logs timing analytics, then decides the outcome. A request that did not succeed delivers the
	/// items anyway. A successful one delivers unless receipt validation is applied and the receipt
	/// is invalid. Every path ends in OnPurchaseValidated or OnPurchaseInvalidated, and both of
	/// them finish the transaction.
	/// </summary>
	private void OnPurchaseValidationCompleted<T>(RequestResult result, BasePurchaseValidationRequest<T> request) where T:BasePurchaseValidationRequest<T>
	{
		// Analytics: we are only interested in validation requests that took too much time to complete or timed out or failed.
		int completeTimeInSeconds = (int)(Time.time - _timeBeforePurchaseValidation);
		// Elapsed time is truncated to whole seconds, so 4.7 s logs as 4. Error events are logged
		// only for unsuccessful requests whose body has an ErrorCode of ServerTimeOut or
		// ServerError; any other code logs nothing.
		if(result != RequestResult.Succeeded && request.ResponseBody.ContainsKey("ErrorCode"))
		{
			if(request.ResponseBody["ErrorCode"].ToString() == "ServerTimeOut")
			{
				UnityService<AnalyticsService>.Instance.LogEvent(new MirrorsAnalytics.MirrorsNamedEvent("Mirrors:PurchaseValidation:ServerTimeout:" + completeTimeInSeconds.ToString() + "seconds"));
			}
			else if(request.ResponseBody["ErrorCode"].ToString() == "ServerError")
			{
				UnityService<AnalyticsService>.Instance.LogEvent(new MirrorsAnalytics.MirrorsNamedEvent("Mirrors:PurchaseValidation:ServerError:" + completeTimeInSeconds.ToString() + "seconds"));
			}
		}
		else if(completeTimeInSeconds >= ConfigPattern<MirrorsConfig, UnityMirrorsConfig>.Instance.Config.SlowSucceedTreshold)
		{
			// Reached by successful requests, and by unsuccessful ones without an ErrorCode, that
			// took at least the configured threshold.
			UnityService<AnalyticsService>.Instance.LogEvent(new MirrorsAnalytics.MirrorsNamedEvent("Mirrors:PurchaseValidation:SucceededSlowly:" + completeTimeInSeconds.ToString() + "seconds"));
		}

		// Delivery items and either finish transaction
		var purchase = request.CustomData["InAppPurchase"] as InAppPurchase;

		// Analytics event about the purchase and its validation
		var validationAnalyticEvent = new Analytics.IAPValidationEvent(purchase.ItemId);

		// Don't forget to unsubscribe to the validation request's on complete event
		request.OnCompleted -= this.OnPurchaseValidationCompleted<T>;

		// True only when the request was cancelled while the kill switch is set.
		validationAnalyticEvent.MirrorsKillSwitchOn = result == RequestResult.Cancelled && UnityService<MirrorsManager>.Instance.KillSwitch;
		validationAnalyticEvent.ValidationRequestResult = result;
		validationAnalyticEvent.ValidationRequestErrorCode = request.ErrorCode;

		// The test-group flag and the receipt verdict are recorded whichever branch runs below.
		validationAnalyticEvent.ValidationApplied = Database.Instance.ABTestingData.ApplyReceiptValidation;
		validationAnalyticEvent.ReceiptIsValid = request.IsPurchaseValid;

		if(result == RequestResult.Succeeded) // If the request succeeded, we need to deliver the purchased goods/services ourselves and finish transaction.
		{
			if(!Database.Instance.ABTestingData.ApplyReceiptValidation) // If the user's test group isn't supposed to have receipt validation
			{
				OnPurchaseValidated(purchase, validationAnalyticEvent);
			}
			else if(request.IsPurchaseValid) // If the user's test group is supposed to have receipt validation AND the receipt is valid: deliver purchased goods.
			{
				OnPurchaseValidated(purchase, validationAnalyticEvent);
			}
			else // If the user's test group is supposed to have validation and the receipt is invalid then the receip is invalid and the user shouldn't get the goods he just purchased.
			{
				OnPurchaseInvalidated(purchase, validationAnalyticEvent);
			}
		}
		else // If the request failed, deliver the purchased goods/services anyway and finish transaction.
		{
			// Reads the purchase from CustomData again; it is the same object as purchase above.
			OnPurchaseValidated(request.CustomData["InAppPurchase"] as InAppPurchase, validationAnalyticEvent);
		}
	}

	/// <summary>
	/// Logs a Failure delivery result and fails the tracked callback if it is for this item. It
	/// then records the purchase id, so OnPurchaseFinished skips stats and the callback for it, and
	/// still finishes the transaction.
	/// </summary>
	private void OnPurchaseInvalidated(InAppPurchase purchase, Analytics.IAPValidationEvent validationAnalyticEvent)
	{
		// Analytics event about the invalidation
		if(validationAnalyticEvent != null)
		{
			validationAnalyticEvent.PurchasedItemsDeliveryResult = PurchasesManager.ItemsDeliveryResult.Failure;

			UnityService<AnalyticsService>.Instance.LogEvent(validationAnalyticEvent);
		}

		if(_currentIAPPurchaseCallback != null && purchase.ItemId == _currentIAPPurchasableId)
		{
			_currentIAPPurchaseCallback(IAPPurchaseResult.Failure, "Purchase validation failed.");
			ClearCurrentIAP();
		}

		// Remember invalid purchases for when the request is done a second time
		if(!_invalidPurchases.Contains(purchase.PurchaseId))
		{
			_invalidPurchases.Add(purchase.PurchaseId);
		}

		// Finish transaction
		InAppPurchasesManager.Instance.FinishTransaction(purchase);
	}
	
	/// <summary>
	/// Delivers the items and records a result other than Success by purchase id for
	/// OnPurchaseFinished. It then logs the event, clears any earlier invalid mark and finishes the
	/// transaction. An unknown item id counts as a Failure delivery.
	/// </summary>
	private void OnPurchaseValidated(InAppPurchase purchase, Analytics.IAPValidationEvent validationAnalyticEvent)
	{
		var purchasable = Database.Instance.PurchasablesData.GetPurchasableById(purchase.ItemId) as PurchasablesData.IAPPurchasable;
		
		// Deliver item/service
		ItemsDeliveryResult deliveryResult = ItemsDeliveryResult.Failure;
		if(purchasable != null)
		{
			deliveryResult = this.DeliverItems(purchasable);
		}

		// Partial and Failure both count as unsuccessful, and the id is added only once even if
		// validation runs twice.
		if(deliveryResult != ItemsDeliveryResult.Success && !_unsuccessfulItemsDeliveries.Contains(purchase.PurchaseId))
		{
			_unsuccessfulItemsDeliveries.Add(purchase.PurchaseId);
		}

		// Analytics event about the validation
		if(validationAnalyticEvent != null)
		{
			validationAnalyticEvent.PurchasedItemsDeliveryResult = deliveryResult;

			UnityService<AnalyticsService>.Instance.LogEvent(validationAnalyticEvent);
		}

		// Invalid purchased remembered for the sake of the first validation request want tooken into account.
		_invalidPurchases.Remove(purchase.PurchaseId);

		// Finish transaction
		InAppPurchasesManager.Instance.FinishTransaction(purchase);
	}

	/// <summary>
	/// Runs on the store's success event. An id marked invalid is consumed with no stats, analytics
	/// or callback. Otherwise stats are updated, analytics are logged when the store has price
	/// info, and the tracked callback learns whether delivery fully succeeded.
	/// </summary>
	private void OnPurchaseFinished(InAppPurchase purchase)
	{
		// Don't finish transaction when receipt validation says it shouldn't be finished.
		if(_invalidPurchases.Contains(purchase.PurchaseId))
		{
			_invalidPurchases.Remove(purchase.PurchaseId);
		}
		else
		{
			var purchasable = Database.Instance.PurchasablesData.GetPurchasableById(purchase.ItemId) as PurchasablesData.IAPPurchasable;

			// Null when the store has no info for the item. In that case the money spent and the
			// completed event are skipped.
			StoreItem purchasedItemInfo = InAppPurchasesManager.Instance.GetItemInfo(purchase.ItemId);

			bool unsuccessfulItemDelivery = false;
			if(_unsuccessfulItemsDeliveries.Contains(purchase.PurchaseId))
			{
				unsuccessfulItemDelivery = true;
				_unsuccessfulItemsDeliveries.Remove(purchase.PurchaseId);
			}

			// Update player stats
			HomePlayerProfile.Stats.IncrementPurchaseCount();

			if (purchasedItemInfo != null) 
			{
				HomePlayerProfile.Stats.IncrementMoneySpent((int)(purchasedItemInfo.Price * 100.0f)); // From dollars to cents

				// Analytics
				UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.IAPCompletedEvent(purchasedItemInfo, purchasable, purchase));
			}

			// Call callback
			if(_currentIAPPurchaseCallback != null && purchase.ItemId == _currentIAPPurchasableId)
			{
				// UnsuccessfulDelivery when OnPurchaseValidated recorded a Partial or Failure
				// result for this purchase id.
				_currentIAPPurchaseCallback(unsuccessfulItemDelivery ? IAPPurchaseResult.UnsuccessfulDelivery : IAPPurchaseResult.SuccessfulDelivery, null);
				ClearCurrentIAP();
			}
		}

		// Saved locally and then online on both branches, including for an invalid purchase.
		HomePlayerProfile.Instance.ForcePlayerPrefsSave();
		HomePlayerProfile.Instance.SaveAllOnline(false);
	}

	private void ClearCurrentIAP()
	{
		_currentIAPPurchaseCallback = null;
		_currentIAPPurchasableId = null;
	}

	/// <summary>
	/// Counts the non-null items and how many of them deliver. All delivered gives Success, none
	/// gives Failure, and anything between gives Partial. Success is checked first, so a
	/// purchasable whose items are all null (0 of 0) yields Success. For example, 3 items with 2
	/// delivered gives Partial.
	/// </summary>
	private ItemsDeliveryResult DeliverItems(PurchasablesData.BasePurchasable purchasable, int amount = 1)
	{
		int totalItemsCount = 0;
		int deliveredItemsCount = 0;

		foreach(var item in purchasable.Items)
		{
			if(item != null)
			{
				totalItemsCount++;
				// Each item is delivered on its own, so one failure does not stop the rest.
				if(this.DeliverItem(item, amount))
				{
					deliveredItemsCount++;
				}
			}
		}

		if(deliveredItemsCount == totalItemsCount)
		{
			return ItemsDeliveryResult.Success;
		}
		else if(deliveredItemsCount == 0)
		{
			return ItemsDeliveryResult.Failure;
		}

		return ItemsDeliveryResult.Partial;
	}

	/// <summary>
	/// Returns false when the item type has no case or a delivery step throws. Exceptions are
	/// swallowed, so one item cannot abort DeliverItems.
	/// </summary>
	private bool DeliverItem(PurchasablesData.PurchasableItem item, int amount = 1)
	{
		bool uselessCall = false;

		// The item quantity is scaled by the purchase amount: Quantity 5 bought twice gives 10.
		// Some cases below ignore it.
		int quantityToDeliver = item.Quantity * amount;

		try 
		{
			switch(item.Type)
			{
				case PurchasablesData.PurchasableItemType.Coin:
				{
					HomePlayerProfile.Player.AddVirtualCurrency(quantityToDeliver, true);

					break;
				}
				case PurchasablesData.PurchasableItemType.Life:
				{
					HomePlayerProfile.Player.AddLives(quantityToDeliver, true);

					break;
				}
				case PurchasablesData.PurchasableItemType.LifeExtension:
				{
					// Extends and refills lives regardless of quantity.
					HomePlayerProfile.Player.ExtendMaxLives();
					HomePlayerProfile.Player.RefillLives();

					break;
				}
				case PurchasablesData.PurchasableItemType.UnlimitedLifeHour:
				{
					// Quantity is in hours and is scaled by 3600 to seconds, so 2 becomes 7200.
					HomePlayerProfile.Player.AddUnlimitedLivesTime(quantityToDeliver * 3600);
					HomePlayerProfile.Player.RefillLives();
					break;
				}
		        case PurchasablesData.PurchasableItemType.Move:
		        {
		            // In-level items need a running level. The exceptions thrown here are caught
		            // below and turn into a false result, so the item counts as undelivered.
		            if(LevelManager.Instance == null)
		            {
		                throw new Exception("LevelManager isn't instanciated.");
		            }
		            else if(LevelManager.Instance.Level == null || !(LevelManager.Instance.Level.Restriction is LimitedMoves))
		            {
		                throw new Exception("Level restriction isn't moves.");
		            }
		            
		            // Moves and time both go through ExtendRestriction; the type checks above make
		            // sure the amount matches the kind of restriction the level has.
		            LevelManager.Instance.ExtendRestriction(quantityToDeliver);

		            break;
		        }
		        case PurchasablesData.PurchasableItemType.Time:
		        {
		            if(LevelManager.Instance == null)
		            {
		                throw new Exception("LevelManager isn't instanciated.");
		            }
		            else if(LevelManager.Instance.Level == null || !(LevelManager.Instance.Level.Restriction is TimeLimit))
		            {
		                throw new Exception("Level restriction isn't time.");
		            }
		            
		            LevelManager.Instance.ExtendRestriction(quantityToDeliver);

		            break;
		        }
		        case PurchasablesData.PurchasableItemType.SpawnRainbowsBooster:
		        {
		            if(LevelManager.Instance == null)
		            {
		                throw new Exception("LevelManager isn't instanciated.");
		            }

		            // Boosters only set a flag on the current level, so quantity and amount have
		            // no effect.
		            LevelManager.Instance.RainbowBoostEnabled = true;

		            break;
		        }        
		        case PurchasablesData.PurchasableItemType.BoovPowerBooster:
		        {
		            if(LevelManager.Instance == null)
		            {
		                throw new Exception("LevelManager isn't instanciated.");
		            }
		            
		            LevelManager.Instance.PowerMoveBoostEnabled = true;

		            break;
		        }
		        case PurchasablesData.PurchasableItemType.RainbowfyPowerUp:
		        {
		            // Power-ups are added to the saved profile count and need no running level.
		            HomePlayerProfile.Powerup.IncrementPowerUpCount(Rainbowfy.Id, quantityToDeliver);
		            break;
		        }
		        case PurchasablesData.PurchasableItemType.CrossClearPowerUp:
		        {
		            HomePlayerProfile.Powerup.IncrementPowerUpCount(CrossClear.Id, quantityToDeliver);
		            break;
		        }
		        case PurchasablesData.PurchasableItemType.MagneticPowerUp:
		        {
		            HomePlayerProfile.Powerup.IncrementPowerUpCount(MagneticPowerup.Id, quantityToDeliver);
		            break;
		        }
		        // Manual progression gate unlock: to end progression gate impediment with a little fee.
		        case PurchasablesData.PurchasableItemType.UnlockProgressionGate:
		        {
		        	// Passes false to UnlockCurrentProgressionGate. The logged gate id is the last
		        	// gate completed this session.
		        	ProgressionGateManager.Instance.UnlockCurrentProgressionGate(false);

		        	UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.GateUnlocked(GameFlowManager.Instance.LastCompletedProgressionGateIdThisSession, Analytics.GateUnlocked.Vias.PayingFee));
		            break;
		        }
		        case PurchasablesData.PurchasableItemType.CharacterMoveRefill:
		        {
		            if(LevelManager.Instance == null)
		            {
		                throw new Exception("LevelManager isn't instanciated.");
		            }
		            
		            // Any exception here, including one from a missing character, is caught and
		            // reported as undelivered.
		            LevelManager.Instance.CurrentCharacter.RefillSpecialMove();

		            break;
		        }
	            case PurchasablesData.PurchasableItemType.Tip:
	            {
	            	// Delivering a character that is already unlocked changes nothing but still
	            	// counts as delivered.
	            	this.DeliverCharacter("Tip");
	            	break;
	            }
	            case PurchasablesData.PurchasableItemType.Smek:
	            {
	            	this.DeliverCharacter("Smek");
	            	break;
	            }
	            case PurchasablesData.PurchasableItemType.Lucy:
	            {
	            	this.DeliverCharacter("Lucy");
	            	break;
	            }
	            case PurchasablesData.PurchasableItemType.Pig:
	            {
	            	this.DeliverCharacter("Pig");
	            	break;
	            }
	            case PurchasablesData.PurchasableItemType.WheelOfSmekSpin:
	            {
	            	HomePlayerProfile.WheelOfSmek.SetAsAvailable(true);
	            	break;
	            }
		        default:
		        {
		        	// Types without a case deliver nothing and make the method return false.
		        	uselessCall = true;
		            break;
		        }
		    }
		}
		catch(Exception)
		{
			return false;
		}

		return !uselessCall;
	}

	/// <summary>
	/// Only on first unlock, it unlocks the character and its special ability at ratio 1.0, updates
	/// achievements and logs analytics. Repeat calls do nothing.
	/// </summary>
	private void DeliverCharacter(string characterId)
	{
		// Setup character as unlocked if necessary
		string specialAbilityId = Character.GetSpecialAbilityIdForCharacter(characterId);
		if(!HomePlayerProfile.Characters.IsCharacterUnlocked(characterId))
		{
			HomePlayerProfile.Characters.SetCharacterUnlocked(characterId);
			HomePlayerProfile.BoovMoves.SetBoovMoveUnlocked(specialAbilityId);
			HomePlayerProfile.BoovMoves.SetBoovMoveRatio(specialAbilityId, 1.0f);

			AchievementManager.Instance.UpdateUnlockCharacterAchievements(characterId);

			// Analytics
			UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.UnlockedCharactersUpdated());
		}
	}
}
