/*
 * A popup that suggests a single coin pack: the store listing named after this view supplies its
 * first purchasable, whose store price and optional discount are shown once in-app purchase data
 * is loaded. Init shows the items panel when the data is ready. Otherwise it shows the loading
 * panel, subscribes to OnIAPDataLoaded and starts a load if none is running, and the handler
 * unsubscribes and shows the items or failure panel. Buying first opens the IAPResultPopup, starts
 * the purchase once that popup is shown, hands it the result and closes this view when the popup
 * closes.
 */
using UnityEngine;
using System.Text.RegularExpressions;

public class CoinPackSuggestionPopup : View
{
	public tk2dTextMesh PriceText;
	public tk2dTextMesh PercentOffText;
	public tk2dTextMesh OffText;
	public tk2dTextMesh QuantityText;
	public GameObject DiscountedItemFullTextGo;
	public GameObject DiscountIcon;
	public EaseInEaseOutAnimator PoleAnimator;

	public GameObject LoadingPanel;
	public GameObject ItemsPanel;
	public GameObject FailedLoadingPanel;

	protected IAPResultPopup _currentResultPopup;

	PurchasablesData.IAPPurchasable _specialOfferPurchasable;

	protected class CoinPackSuggestionItemInfo
	{
		public CoinPackSuggestionItemInfo(string id, PurchasablesData.IAPPurchasable purchasable, StoreItem iapStoreItem, int percentOff)
		{
			Id = id;
			Purchasable = purchasable;
			IAPStoreItem = iapStoreItem;
			PercentOff = percentOff;
		}

		public string Id { get; protected set; }

		public PurchasablesData.IAPPurchasable Purchasable { get; protected set; }
		public StoreItem IAPStoreItem { get; protected set; }
		public int PercentOff { get; protected set; }
	}

	/// <summary>
	/// Splits a store item id of the form regular id, "_discount_", percent, optional suffix; for
	/// example "coins_pack_discount_30_a" gives regularid "coins_pack" and percentoff "30".
	/// </summary>
	static Regex _discountItemIdRegex = new Regex(@"^(?<regularid>.*)_discount_(?<percentoff>[0-9]+)(_\w+)?$");

	public override void Init(ViewManager menuManager)
	{
		base.Init(menuManager);

		PurchasablesData.StoreListing listing = Database.Instance.PurchasablesData.GetStoreListingByStoreId(Name);

		// Only the listing's first purchasable is used, here and in GetCoinPackSuggestionItemInfo,
		// and this one is what BuyNow purchases.
		_specialOfferPurchasable = Database.Instance.PurchasablesData.GetPurchasableById(listing.Purchasables[0]) as PurchasablesData.IAPPurchasable;
		if (_specialOfferPurchasable != null)
		{
			// If the data is loaded but the items cannot be built, the loading path is taken and a
			// new load is requested unless one is already running.
			if (PurchasesManager.Instance.IAPDataLoaded && LoadItems())
			{
				ActivatePanel(ItemsPanel);
			}
			else
			{
				ActivatePanel(LoadingPanel);
				PurchasesManager.Instance.OnIAPDataLoaded += OnIAPDataLoaded;
				if (!PurchasesManager.Instance.IAPDataLoading)
				{
					PurchasesManager.Instance.LoadIAPData();
				}
			}
		}
	}

	void OnIAPDataLoaded(bool success)
	{
		PurchasesManager.Instance.OnIAPDataLoaded -= OnIAPDataLoaded;

		if (success && LoadItems())
		{
			ActivatePanel(ItemsPanel);
		}
		else
		{
			ActivatePanel(FailedLoadingPanel);
		}
	}
	bool LoadItems()
	{
		CoinPackSuggestionItemInfo itemInfo = GetCoinPackSuggestionItemInfo();
		// Any missing piece returns false before any text is written, leaving the caller to choose
		// the loading or failure panel.
		if (itemInfo == null)
			return false;
		if (itemInfo.IAPStoreItem == null)
			return false;
		if (itemInfo.Purchasable == null || itemInfo.Purchasable.Item == null)
			return false;
		
		//show
		QuantityText.text = "+" + SellariaLocalization.Instance.GetFormattedInt(itemInfo.Purchasable.Item.Quantity);
		if (itemInfo.PercentOff > 0)
		{
			DiscountIcon.SetActive(true);
			PriceText.text = itemInfo.IAPStoreItem.FormattedPrice;
			PercentOffText.text = itemInfo.PercentOff.ToString() + "%";
			UpdateDiscountOffLocalization();
		}
		else
		{
			DiscountIcon.SetActive(false);
			PriceText.text = itemInfo.IAPStoreItem.FormattedPrice;
		}

		return true;
	}

	protected CoinPackSuggestionItemInfo GetCoinPackSuggestionItemInfo()
	{
		CoinPackSuggestionItemInfo res = null;

		PurchasablesData.StoreListing listing = Database.Instance.PurchasablesData.GetStoreListingByStoreId(Name);
		if (listing != null)
		{
			string purchasableId = listing.Purchasables[0];
			int percentOff = 0;

			StoreItem iapStoreItem = InAppPurchasesManager.Instance.GetItemInfo(purchasableId);
			if (iapStoreItem != null)
			{
				// note: dangerous, parsing a custom value from dynamic data from the server specifying a discount
				// there's no other simple way currently.
				Match discountMatch = _discountItemIdRegex.Match(iapStoreItem.ItemId);
				if (discountMatch.Success)
				{
					StoreItem regItem = InAppPurchasesManager.Instance.GetItemInfo(discountMatch.Groups["regularid"].Value);
					if (regItem != null)
					{
						// The regular price is copied onto the discounted item only when the
						// regular item exists; otherwise percentOff stays 0 and no discount is
						// shown.
						iapStoreItem.SetDataFromServerItemRegularPrice(regItem);
						percentOff = StringExtensions.ToInt(discountMatch.Groups["percentoff"].Value);
					}
				}
			}

			PurchasablesData.IAPPurchasable purchasable = Database.Instance.PurchasablesData.GetPurchasableById(purchasableId) as PurchasablesData.IAPPurchasable;

			res = new CoinPackSuggestionItemInfo(purchasableId, purchasable, iapStoreItem, percentOff);
		}
		return res;
	}

	protected void ActivatePanel(GameObject panel)
	{
		// At most one panel stays active; an object that is none of the three hides all of them.
		LoadingPanel.SetActive(LoadingPanel == panel);
		FailedLoadingPanel.SetActive(FailedLoadingPanel == panel);
		ItemsPanel.SetActive(ItemsPanel == panel);
	}

	public void UpdateDiscountOffLocalization()
	{
		// hack
		if (OffText.text == "n/a")
		{
			PercentOffText.text = "-" + PercentOffText.text;
			DiscountedItemFullTextGo.transform.localPosition = new Vector3(DiscountedItemFullTextGo.transform.localPosition.x, 0.0f, DiscountedItemFullTextGo.transform.localPosition.z);
			OffText.gameObject.SetActive(false);
		}
	}

	public void BuyNow()
	{
		//show result pop up first
		_currentResultPopup = ViewManager.Instance.ShowView("IAPResultPopup") as IAPResultPopup;
		// The purchase starts only after the result popup reports it is shown; the handler
		// unsubscribes itself so it runs once.
		_currentResultPopup.OnShown += OnResultPopupShown;
	}

	protected virtual void OnResultPopupShown(View view)
	{
		_currentResultPopup.OnShown -= OnResultPopupShown;
		PurchasesManager.Instance.PurchaseIAP(_specialOfferPurchasable, OnPurchaseResult);
	}

	protected virtual void OnPurchaseResult(PurchasesManager.IAPPurchaseResult result, string errorMessage)
	{
		if (result == PurchasesManager.IAPPurchaseResult.SuccessfulDelivery)
		{
			// Quantities below ExpensiveCoinPackAboveQuantity play the cheap sound, and equal or
			// larger quantities play the expensive one.
			AudioController.Play((_specialOfferPurchasable.Item.Quantity < Database.Instance.PurchasablesData.ExpensiveCoinPackAboveQuantity) ? "sfx_ui_buy_cheap" : "sfx_ui_buy_expensive");
		}

		_currentResultPopup.SetResult(result);
		_currentResultPopup.OnClosed += ResultPopupClosed;
		// The reference is dropped after subscribing, and closing the popup later closes this view
		// through ResultPopupClosed.
		_currentResultPopup = null;
	}

	void ResultPopupClosed(View view)
	{
		Close();
	}

	public void MorePacks()
	{
		ViewManager.Instance.ShowView("GetCoinsMenu");
	}
}
