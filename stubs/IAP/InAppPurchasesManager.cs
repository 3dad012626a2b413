// Stands in for the in-app purchase plugin (a billing service): the products are the items the game hands in, priced
// in US dollars from Resources/InAppProducts.json (product id: price); every purchase answers unpaid (the user
// cancels) and a restore restores nothing. Only a test's own call to TestSetNextPurchasePaid makes the next purchase
// paid.
using System;
using System.Collections.Generic;
using System.Globalization;
using SellariaMiniJSON;
using UnityEngine;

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
		TextAsset products = Resources.Load<TextAsset>("InAppProducts");
		Dictionary<string, object> prices = (products != null ? Json.Deserialize(products.text) as Dictionary<string, object> : null) ?? new Dictionary<string, object>();
		foreach (Item item in items)
		{
			object price;
			float value = prices.TryGetValue(item.ItemId, out price) ? Convert.ToSingle(price, CultureInfo.InvariantCulture) : 0f;
			string formatted = price != null ? "$" + value.ToString("0.00", CultureInfo.InvariantCulture) : string.Empty;
			_items[item.ItemId] = new StoreItem { ItemId = item.ItemId, Title = item.ItemId, Price = value, FormattedPrice = formatted, FormattedRegularPrice = string.Empty, CurrencyCode = "USD" };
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
