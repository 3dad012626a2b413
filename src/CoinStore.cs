/*
 * Runs an in-app coin store view. On wake it records each item slot's position and icon layout.
 * Once IAP data has loaded, it fills the slots from this store's listing and shows a loading,
 * failure or items panel. Each slot shows the listing entry at its own index, while icons are
 * handed out by quantity rank and slot placement is left to a subclass's UpdateLayout. A purchase
 * goes through a result popup and starts only after that popup is shown, with one purchase handled
 * at a time. The top bar state is saved on show and restored on close.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public abstract class CoinStore : View
{
	public GameObject LoadingPanel;
	public GameObject FailedLoadingPanel;
	public GameObject ItemsPanel;
	public List<StoreItemUI> StoreItemUIs = new List<StoreItemUI>();

	protected class ItemIconLayout
	{
		public int SpriteId;
		public Vector3 Scale;
		public Vector3 Position;
	}

	protected List<Vector3> _originalItemPositions = new List<Vector3>();
	protected List<ItemIconLayout> _originalItemIconLayouts = new List<ItemIconLayout>();

	protected IAPResultPopup _currentResultPopup;

	protected PurchasablesData.IAPPurchasable _purchasable;

	protected InMenusTopBar.TopMenuState _inMenusTopBarState;
	protected GameHUD.TopMenuState _inGameTopBarState;

	/// <summary>
	/// A value of -1 turns auto-close off; any other value closes the store on focus recovery once
	/// the player can afford that amount.
	/// </summary>
	protected int _closeWhenHasEnoughCoinsAmount = -1;

	protected class CoinStoreItemInfos
	{
		public CoinStoreItemInfos(string id, PurchasablesData.IAPPurchasable purchasable, StoreItem iapStoreItem, bool isTopSeller, int percentOff)
		{
			this.Id = id;
			this.Purchasable = purchasable;
			this.IAPStoreItem = iapStoreItem;
			this.IsTopSeller = isTopSeller;
			this.PercentOff = percentOff;
		}

		public string Id { get; protected set; }
		public PurchasablesData.IAPPurchasable Purchasable { get; protected set; }
		public StoreItem IAPStoreItem { get; protected set; }
		public bool IsTopSeller { get; protected set; }
		public int PercentOff { get; protected set; }
	}

	/// <summary>
	/// For an id such as "coins_small_discount_20_topseller", regularid is "coins_small" and
	/// percentoff is "20".
	/// </summary>
	protected static Regex _discountItemIdRegex = new Regex(@"^(?<regularid>.*)_discount_(?<percentoff>[0-9]+)(_\w+)?$");//matches the "REGULARID_discount_PERCENTOFF" and "REGULARID_discount_PERCENTOFF_TOPSELLER" items

	protected virtual void Awake()
	{
		// Records the layouts before LoadItems runs, because LoadItems and UpdateLayout overwrite
		// icons and positions, and every later reload reads these records by index.
		for (int i = 0; i < StoreItemUIs.Count; ++i)
		{
			ItemIconLayout iconLayout = new ItemIconLayout();
			iconLayout.SpriteId = StoreItemUIs[i].Icon.spriteId;
			iconLayout.Scale = StoreItemUIs[i].Icon.scale;
			iconLayout.Position = StoreItemUIs[i].Icon.gameObject.transform.localPosition;

			StoreItemUIs[i].OnBuy += OnBuyItem;
			StoreItemUIs[i].IsTopSeller = false;

			Vector3 originalPosition = StoreItemUIs[i].gameObject.transform.localPosition;
			_originalItemPositions.Add(new Vector3(originalPosition.x, originalPosition.y, originalPosition.z));

			_originalItemIconLayouts.Add(iconLayout);
		}

		// If the data is already loaded but gives no valid items, the store does not show the
		// failure panel; it stays on the loading panel and waits for the next load event.
		if (!PurchasesManager.Instance.IAPDataLoaded || !LoadItems())
		{
			ActivatePanel(LoadingPanel);
			PurchasesManager.Instance.OnIAPDataLoaded += OnIAPDataLoaded;
			if (!PurchasesManager.Instance.IAPDataLoading)
			{
				PurchasesManager.Instance.LoadIAPData();
			}
		}
		else
		{
			ActivatePanel(ItemsPanel);
		}
	}

	protected override void OnShow()
	{
		if (InMenusTopBar.Instance != null)
		{
			_inMenusTopBarState = InMenusTopBar.Instance.TopElementState;
			InMenusTopBar.Instance.ShowTopElements(InMenusTopBar.TopMenuState.Normal);
		}
		else if (GameHUD.Instance != null)
		{
			_inGameTopBarState = GameHUD.Instance.TopElementState;
			GameHUD.Instance.ShowTopElements(GameHUD.TopMenuState.LifeAndCurrency, false);
		}

		// Logs the concrete subclass name, so each store type is tracked as its own event source.
		UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.StoreEnteredEvent(GetType().ToString()));
	}

	private void OnIAPDataLoaded(bool success)
	{
		// Unsubscribes first, so the handler runs once per load request; Reload subscribes again
		// before it loads.
		PurchasesManager.Instance.OnIAPDataLoaded -= OnIAPDataLoaded;

		if (!success || !LoadItems())
		{
			ActivatePanel(FailedLoadingPanel);
		}
		else
		{
			ActivatePanel(ItemsPanel);
		}
	}

	protected override void OnRecoverFocus()
	{
		if (InMenusTopBar.Instance != null)
		{
			InMenusTopBar.Instance.ShowTopElements(InMenusTopBar.TopMenuState.Normal);
		}
		else if (GameHUD.Instance != null)
		{
			GameHUD.Instance.ShowTopElements(GameHUD.TopMenuState.LifeAndCurrency, false);
		}

		// Animations are turned off so the store closes at once, and Close turns them back on
		// after base.Close.
		if (_closeWhenHasEnoughCoinsAmount != -1 && HomePlayerProfile.Player.HasEnoughCurrency(_closeWhenHasEnoughCoinsAmount))
		{
			_recoverFocusTransition.EnableAnimation(false);
			_closeTransition.EnableAnimation(false);

			Close();
		}
	}

	public void CloseWhenHasEnoughCoins(int amount)
	{
		_closeWhenHasEnoughCoinsAmount = amount;
	}

	protected virtual void OnDestroy()
	{
		PurchasesManager.Instance.OnIAPDataLoaded -= OnIAPDataLoaded;
	}

	protected void Reload()
	{
		PurchasesManager.Instance.OnIAPDataLoaded += OnIAPDataLoaded;
		PurchasesManager.Instance.LoadIAPData();
		ActivatePanel(LoadingPanel);
	}

	private bool LoadItems()
	{
		List<CoinStoreItemInfos> storeItemInfos = GetCoinStoreItemInfos();

		//sort from smallest quantity to largest
		List<CoinStoreItemInfos> validSortedItems = new List<CoinStoreItemInfos>();
		for (int i = 0; i < storeItemInfos.Count; ++i)
		{
			if (storeItemInfos[i].Purchasable != null && storeItemInfos[i].Purchasable.Item != null)
			{
				validSortedItems.Add(storeItemInfos[i]);
			}
		}
		// Only entries with a purchasable and an item get a rank, and entries whose IAPStoreItem
		// is null are still ranked.
		validSortedItems.Sort((item1, item2) => item1.Purchasable.Item.Quantity.CompareTo(item2.Purchasable.Item.Quantity));

		int loadedItemCount = 0;
		for (int i = 0; i < StoreItemUIs.Count; i++)
		{
			StoreItemUI ui = StoreItemUIs[i];

			// Slots take entries in listing order, not sorted order, and slots past the end of the
			// listing are marked invalid.
			if (i >= storeItemInfos.Count) //no item
			{
				ui.IsValid = false;
			}
			else
			{
				CoinStoreItemInfos itemInfos = storeItemInfos[i];

				if (itemInfos.IAPStoreItem == null) //invalid IAP
				{
					ui.IsValid = false;
				}
				else if (itemInfos.Purchasable == null || itemInfos.Purchasable.Item == null) //invalid purchasable or item
				{
					ui.IsValid = false;
				}
				else
				{
					ui.Id = itemInfos.Purchasable.Id;
					ui.FormattedQuantity = GetFormattedQuantity(itemInfos.Purchasable.Item.Quantity);
					ui.FormattedPrice = itemInfos.IAPStoreItem.FormattedPrice;
					ui.FormattedRegularPrice = itemInfos.IAPStoreItem.FormattedRegularPrice;
					ui.PercentOff = itemInfos.PercentOff;
					ui.IsTopSeller = itemInfos.IsTopSeller;
					ui.IsValid = true;

					// The icon comes from the record at the item's quantity rank. For listing
					// quantities 500, 100 and 1000, slot 0 shows 500 with the second slot's icon
					// layout.
					int iconRank = validSortedItems.IndexOf(itemInfos);
					if (iconRank < _originalItemIconLayouts.Count)
					{
						ItemIconLayout originalIconLayout = _originalItemIconLayouts[iconRank];
						ui.Icon.spriteId = originalIconLayout.SpriteId;
						ui.Icon.scale = originalIconLayout.Scale;
						ui.Icon.transform.localPosition = originalIconLayout.Position;
					}

					loadedItemCount++;
				}
			}
		}

		if (loadedItemCount == 0)
		{
			//no valid items, fail
			return false;
		}

		// Passes the count of valid slots so the subclass can place only those.
		UpdateLayout(loadedItemCount);

		return true;
	}

	protected List<CoinStoreItemInfos> GetCoinStoreItemInfos()
	{
		List<CoinStoreItemInfos> result = new List<CoinStoreItemInfos>();

		// Get the data for this store.
		PurchasablesData.StoreListing storeData = Database.Instance.PurchasablesData.GetStoreListingByStoreId(this.Name);

		if (storeData != null)
		{
			// For each item we want to display
			for (int i = 0; i < storeData.Purchasables.Count; ++i)
			{
				// Stays 0 unless the regular item named inside a discounted id is also found.
				int discount = 0;

				// Try to get its store infos (may be null)
				StoreItem itemInfos = InAppPurchasesManager.Instance.GetItemInfo(storeData.Purchasables[i]);

				if (itemInfos != null)
				{
					// Check if we found a discount on it.
					Match match = _discountItemIdRegex.Match(itemInfos.ItemId);

					if (match.Success)
					{
						// If we found a discount, try to find back its price.
						StoreItem regularItemInfos = InAppPurchasesManager.Instance.GetItemInfo(match.Groups["regularid"].Value);

						if (regularItemInfos != null)
						{
							// Pass along the regular price of the discounted item.
							itemInfos.SetDataFromServerItemRegularPrice(regularItemInfos);
							discount = match.Groups["percentoff"].Value.ToInt();
						}
					}
				}

				PurchasablesData.IAPPurchasable purchasable = Database.Instance.PurchasablesData.GetPurchasableById(storeData.Purchasables[i]) as PurchasablesData.IAPPurchasable;
				// Every listing entry adds one result, even when its store info or purchasable is
				// null, so listing indexes stay aligned with slot indexes in LoadItems.
				result.Add(new CoinStoreItemInfos(storeData.Purchasables[i], purchasable, itemInfos, storeData.Purchasables[i] == storeData.TopSeller, discount));
			}
		}

		return result;
	}

	protected virtual string GetFormattedQuantity(int quantity)
	{
		return string.Format(SellariaLocalization.Instance.GetValue("GetCoins_XSmekCoins"), SellariaLocalization.Instance.GetFormattedInt(quantity));
	}

	protected void ActivatePanel(GameObject panel)
	{
		// Only the panel passed in is active, and the other two are hidden.
		LoadingPanel.SetActive(LoadingPanel == panel);
		FailedLoadingPanel.SetActive(FailedLoadingPanel == panel);
		ItemsPanel.SetActive(ItemsPanel == panel);
	}

	protected void OnBuyItem(string id)
	{
		// A popup that is still open means a purchase is pending, so further buy taps are ignored
		// until OnPurchaseResult clears it.
		if (_currentResultPopup != null)
		{
			return;
		}

		_purchasable = Database.Instance.PurchasablesData.GetPurchasableById(id) as PurchasablesData.IAPPurchasable;

		if (_purchasable == null)
		{
			// Reports the failure without a popup; OnPurchaseResult skips SetResult because
			// _currentResultPopup is still null here.
			OnPurchaseResult(PurchasesManager.IAPPurchaseResult.Failure, "Couldn't find the product.");
			return;
		}

		_currentResultPopup = ViewManager.Instance.ShowView("IAPResultPopup", null) as IAPResultPopup;
		// The purchase itself starts in OnResultPopupShown, after the popup is on screen.
		_currentResultPopup.OnShown += OnResultPopupShown;
	}

	protected abstract void UpdateLayout(int validItemCount);

	protected virtual void OnResultPopupShown(View view)
	{
		_currentResultPopup.OnShown -= OnResultPopupShown;

		PurchasesManager.Instance.PurchaseIAP(_purchasable, OnPurchaseResult);
	}

	protected virtual void OnPurchaseResult(PurchasesManager.IAPPurchaseResult result, string errorMessage)
	{
		if (result == PurchasesManager.IAPPurchaseResult.SuccessfulDelivery)
		{
			// Quantities below the database threshold play the cheap sound and all others play the
			// expensive one.
			AudioController.Play(_purchasable.Item.Quantity < Database.Instance.PurchasablesData.ExpensiveCoinPackAboveQuantity ? "sfx_ui_buy_cheap" : "sfx_ui_buy_expensive");
		}

		if (_currentResultPopup != null)
		{
			_currentResultPopup.SetResult(result);
		}

		// Clearing both fields lets OnBuyItem accept the next purchase.
		_currentResultPopup = null;
		_purchasable = null;
	}

	public override void Close()
	{
		if (InMenusTopBar.Instance != null)
		{
			InMenusTopBar.Instance.ShowTopElements(_inMenusTopBarState);
		}
		else if (GameHUD.Instance != null)
		{
			GameHUD.Instance.ShowTopElements(_inGameTopBarState, false);
		}

		base.Close();

		// Turns back on the animations that OnRecoverFocus may have turned off for an instant
		// close.
		_recoverFocusTransition.EnableAnimation(true);
		_closeTransition.EnableAnimation(true);
	}
}
