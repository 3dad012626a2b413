// Stands in for the in-app purchase plugin (a billing service): the products are the items the game hands in;
// every purchase answers unpaid (the user cancels) and a restore restores nothing. Only a test's own call to
// TestSetNextPurchasePaid makes the next purchase paid.
using System;
using System.Collections.Generic;

public class InAppPurchasesManager
{
	private static InAppPurchasesManager sInstance;

	private static bool sNextPurchasePaid;

	private Dictionary<string, StoreItem> _items = new Dictionary<string, StoreItem>();

	private int _purchaseCount;

	public event Action<Dictionary<string, StoreItem>> OnGetItemsSucceeded;

	public event Action OnGetItemsFailed;

	public event Action<InAppPurchase> OnPurchaseDeferred;

	public event Action<string> OnPurchaseCancelled;

	public event Action<string> OnPurchaseFailed;

	public event Action<InAppPurchase> OnPurchaseAwaitingConfirmation;

	public event Action<InAppPurchase> OnPurchaseSucceeded;

	public event Action OnRetrieveCompletedTransactionsFinished;

	public event Action<string> OnRetrieveCompletedTransactionsFailed;

	public static InAppPurchasesManager Instance
	{
		get
		{
			return sInstance ?? (sInstance = new InAppPurchasesManager());
		}
	}

	public static void TestSetNextPurchasePaid(bool paid)
	{
		sNextPurchasePaid = paid;
	}

	public void SetInAppPurchasesData(List<Item> items)
	{
		_items = new Dictionary<string, StoreItem>();
		foreach (Item item in items)
		{
			_items[item.ItemId] = new StoreItem { ItemId = item.ItemId, Title = item.ItemId, FormattedPrice = string.Empty, FormattedRegularPrice = string.Empty, CurrencyCode = string.Empty };
		}
		OnGetItemsSucceeded?.Invoke(new Dictionary<string, StoreItem>(_items));
	}

	public StoreItem GetItemInfo(string itemId)
	{
		StoreItem item;
		return itemId != null && _items.TryGetValue(itemId, out item) ? item : null;
	}

	public void PurchaseItem(string itemId)
	{
		if (GetItemInfo(itemId) == null)
		{
			OnPurchaseFailed?.Invoke("Unknown item " + itemId);
		}
		else if (!sNextPurchasePaid)
		{
			OnPurchaseCancelled?.Invoke("User canceled");
		}
		else
		{
			sNextPurchasePaid = false;
			OnPurchaseAwaitingConfirmation?.Invoke(new InAppPurchase { ItemId = itemId, PurchaseId = "test." + ++_purchaseCount, ResponseData = string.Empty, ResponseSignature = string.Empty });
		}
	}

	public void FinishTransaction(InAppPurchase purchase)
	{
		OnPurchaseSucceeded?.Invoke(purchase);
	}

	public void RetrieveCompletedTransactions()
	{
		OnRetrieveCompletedTransactionsFinished?.Invoke();
	}
}
