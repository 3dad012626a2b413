/*
 * A store view that, when shown, attaches its handlers to the InAppPurchasesManager singleton's
 * events and passes it the configured item list. Close detaches the same handlers before calling
 * the base Close, so each OnShow needs a matching Close. When the item list arrives, a prefab row
 * is created per item under the scene object named "ItemList". Purchases are started by position
 * in Items, and failures and restore results are shown as popups.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class IAPMenu : View
{
	[Serializable]
	public class ItemInfo
	{	
		public string ItemId;
		public bool IsConsumable;
	}

	public GameObject ItemPrefab;
	GameObject _itemList;
	/// <summary>
	/// BuyConsumable1 reads index 0 and BuyNonConsumable1 reads index 1, so this order matters and
	/// the list needs at least two entries or those calls throw ArgumentOutOfRangeException.
	/// </summary>
	public List<ItemInfo> Items = new List<ItemInfo>();

	protected override void OnShow ()
	{
		// Subscribe to InAppPurchasesManager events
		InAppPurchasesManager.Instance.OnPurchaseSucceeded += OnPurchaseSucceededCallback;
		InAppPurchasesManager.Instance.OnPurchaseAwaitingConfirmation += OnPurchaseAwaitingConfirmationCallback;
		InAppPurchasesManager.Instance.OnPurchaseFailed += OnPurchaseFailedCallback;
		InAppPurchasesManager.Instance.OnGetItemsSucceeded += OnGetItemsSucceededCallback;
		InAppPurchasesManager.Instance.OnGetItemsFailed += OnGetItemsFailedCallback;
		InAppPurchasesManager.Instance.OnRetrieveCompletedTransactionsFinished += OnRetrieveCompletedTransactionsFinishedCallback;
		InAppPurchasesManager.Instance.OnRetrieveCompletedTransactionsFailed += OnRetrieveCompletedTransactionsFailedCallback;

		// send the item info to the purchase manager
		var itemProductsList = new List<Item>();		
		// Each ItemInfo is copied field by field into a new Item; an empty Items sends an empty
		// list.
		foreach (var i in Items)
		{
			var iap_item = new Item();
			iap_item.ItemId = i.ItemId;
			iap_item.IsConsumable = i.IsConsumable;
			itemProductsList.Add(iap_item);
		}
		
		InAppPurchasesManager.Instance.SetInAppPurchasesData(itemProductsList);
	}

	/// <summary>
	/// Detaches exactly the handlers OnShow attached; otherwise the singleton would keep calling
	/// into this closed view.
	/// </summary>
	public override void Close() 
	{
		// Unsubscribe from InAppPurchasesManager events
		InAppPurchasesManager.Instance.OnPurchaseSucceeded -= OnPurchaseSucceededCallback;
		InAppPurchasesManager.Instance.OnPurchaseAwaitingConfirmation -= OnPurchaseAwaitingConfirmationCallback;
		InAppPurchasesManager.Instance.OnPurchaseFailed -= OnPurchaseFailedCallback;
		InAppPurchasesManager.Instance.OnGetItemsSucceeded -= OnGetItemsSucceededCallback;
		InAppPurchasesManager.Instance.OnGetItemsFailed -= OnGetItemsFailedCallback;
		InAppPurchasesManager.Instance.OnRetrieveCompletedTransactionsFinished -= OnRetrieveCompletedTransactionsFinishedCallback;
		InAppPurchasesManager.Instance.OnRetrieveCompletedTransactionsFailed -= OnRetrieveCompletedTransactionsFailedCallback;

		base.Close();
	}

	public void BuyConsumable1()
	{
		InAppPurchasesManager.Instance.PurchaseItem(Items[0].ItemId);
	}

	public void BuyNonConsumable1()
	{
		InAppPurchasesManager.Instance.PurchaseItem(Items[1].ItemId);
	}

	public void RestorePurchases()
	{
		InAppPurchasesManager.Instance.RetrieveCompletedTransactions();
	}

	/// <summary>
	/// Linear search returning the first entry whose id matches, or null if none does.
	/// </summary>
	ItemInfo GetItem(string id)
	{
		foreach (var i in Items)
			if (i.ItemId == id)
				return i;
		return null;
	}
	
	void OnGetItemsSucceededCallback(Dictionary<string, StoreItem> newItems)
	{
		// Found by name on every callback; if no object is named "ItemList", _itemList is null and
		// the loop throws on its transform.
		_itemList = GameObject.Find("ItemList");

		int count = 0;
		foreach (var newItem in newItems.Values)
		{
			GameObject theItem = UnityEngine.Object.Instantiate<GameObject>(ItemPrefab);
			theItem.transform.parent = _itemList.transform;
			// Each row sits 80 units below the one before: the third item (count 2) is at the
			// list's y minus 160. Row order follows the dictionary's value order.
			theItem.transform.position = new Vector3(_itemList.transform.position.x, _itemList.transform.position.y - (count * 80), _itemList.transform.position.z);

			theItem.GetComponent<IAPBuyButtonHandler>().TitleTextMesh.text = newItem.Title;
			// The formatted price gets a "$" suffix, so a formatted "0.99" shows as "0.99$".
			theItem.GetComponent<IAPBuyButtonHandler>().PriceTextMesh.text = SellariaLocalization.Instance.GetFormattedFloat(newItem.Price) + "$";
			theItem.GetComponent<IAPBuyButtonHandler>().ItemId = newItem.ItemId;

			count++;
		}
	}

	void OnGetItemsFailedCallback()
	{
		ViewManager.Instance.ShowGenericPopup("Error", "Getting items failed", null, null);
	}

	void OnPurchaseAwaitingConfirmationCallback(InAppPurchase purchase)
	{
		// Every purchase awaiting confirmation is finished at once, without inspecting it.
		InAppPurchasesManager.Instance.FinishTransaction(purchase);
	}

    void OnPurchaseSucceededCallback(InAppPurchase purchase)
	{
		// Purchase was successful
	}

	void OnPurchaseFailedCallback(string error)
	{
		// Errors are matched by substring and the first match wins; any other text is shown as is.
		if (error.Contains("Item Already Owned"))
		{
			// Item already owned. 
			ViewManager.Instance.ShowGenericPopup("Already Owned", "You already own this item. Use the restore button if you want it back.", null, null);
		}
		else if (error.Contains("User canceled"))
		{
			// Player cancelled the purchase flow.
			ViewManager.Instance.ShowGenericPopup("Canceled", "Purchase canceled by user.", null, null);
		}
		else
		{
			// Purchase failed
			ViewManager.Instance.ShowGenericPopup("Purchase failed", error, null, null);
		}
	}

	void OnRetrieveCompletedTransactionsFinishedCallback()
	{
		ViewManager.Instance.ShowGenericPopup("Success", "Your purchased items were restored", null, null);
	}

	void OnRetrieveCompletedTransactionsFailedCallback(string error) 
	{
		ViewManager.Instance.ShowGenericPopup("Restore failed", error, null, null);
	}
}
