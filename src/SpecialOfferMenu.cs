using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows the given special offers one at a time, in the order given, with their countdown, and
/// buys the shown one with coins or through the store.
/// </summary>
public class SpecialOfferMenu : View
{
	public tk2dTextMesh TitleText;
	public tk2dTextMesh DescriptionText;
	public tk2dTextMesh PriceText;
	public tk2dTextMesh TimerText;
	public GameObject NextButton;

	private List<SpecialOffersData.SpecialOffer> _specialOffers = new List<SpecialOffersData.SpecialOffer>();
	private int _currentIndex;
	private IAPResultPopup _currentResultPopup;

	private SpecialOffersData.SpecialOffer CurrentOffer
	{
		get { return _specialOffers[_currentIndex]; }
	}

	public void SetSpecialOffers(List<SpecialOffersData.SpecialOffer> specialOffers)
	{
		_specialOffers = new List<SpecialOffersData.SpecialOffer>(specialOffers);
		NextButton.SetActive(_specialOffers.Count > 1);
		if (_specialOffers.Count > 0)
		{
			ShowOffer(0);
		}
		else
		{
			Close();
		}
	}

	/// <summary>
	/// A localization key, when the offer has one, wins over the plain text.
	/// </summary>
	private void ShowOffer(int index)
	{
		_currentIndex = index;
		SpecialOffersData.SpecialOffer offer = CurrentOffer;
		TitleText.text = string.IsNullOrEmpty(offer.TitleLocalizationKey) ? offer.Title : SellariaLocalization.Instance.GetValue(offer.TitleLocalizationKey);
		DescriptionText.text = string.IsNullOrEmpty(offer.DescriptionLocalizationKey) ? offer.Description : SellariaLocalization.Instance.GetValue(offer.DescriptionLocalizationKey);

		PurchasablesData.BasePurchasable purchasable = Database.Instance.PurchasablesData.GetPurchasableById(offer.PurchasableId);
		if (purchasable is PurchasablesData.VirtualCurrencyPurchasable)
		{
			PriceText.text = SellariaLocalization.Instance.GetFormattedInt((purchasable as PurchasablesData.VirtualCurrencyPurchasable).Price);
		}
		else
		{
			// Store prices are known only once the store has answered.
			StoreItem storeItem = InAppPurchasesManager.Instance.GetItemInfo(offer.PurchasableId);
			PriceText.text = storeItem != null ? storeItem.FormattedPrice : string.Empty;
		}

		UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.SpecialOfferFlowEvent(offer, Analytics.SpecialOfferFlowEvent.FlowPoints.Shown));
	}

	private void Update()
	{
		if (_specialOffers.Count == 0)
		{
			return;
		}

		// Offers that never expire show no countdown.
		TimeSpan remainingTime = SpecialOffersHelper.GetOfferRemainingTime(CurrentOffer);
		TimerText.text = remainingTime == TimeSpan.MaxValue ? string.Empty :
			string.Format("{0:D2}:{1:D2}:{2:D2}", (int)remainingTime.TotalHours, remainingTime.Minutes, remainingTime.Seconds);
	}

	private void OnNextClicked()
	{
		ShowOffer((_currentIndex + 1) % _specialOffers.Count);
	}

	/// <summary>
	/// Coin offers are bought at once, or the coin store opens and the purchase is tried again when
	/// it closes; store offers go through the result popup, as the coin pack popup does.
	/// </summary>
	private void OnBuyClicked()
	{
		UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.SpecialOfferFlowEvent(CurrentOffer, Analytics.SpecialOfferFlowEvent.FlowPoints.PurchaseStarted));

		PurchasablesData.BasePurchasable purchasable = Database.Instance.PurchasablesData.GetPurchasableById(CurrentOffer.PurchasableId);
		if (purchasable is PurchasablesData.VirtualCurrencyPurchasable)
		{
			if (!BuyWithCoins())
			{
				CoinStore coinStore = ViewManager.Instance.ShowView("GetCoinsMenu") as CoinStore;
				coinStore.CloseWhenHasEnoughCoins((purchasable as PurchasablesData.VirtualCurrencyPurchasable).Price);
				coinStore.OnClosed += OnCoinStoreClosed;
			}
		}
		else if (purchasable is PurchasablesData.IAPPurchasable)
		{
			_currentResultPopup = ViewManager.Instance.ShowView("IAPResultPopup") as IAPResultPopup;
			_currentResultPopup.OnShown += OnResultPopupShown;
		}
	}

	private bool BuyWithCoins()
	{
		if (PurchasesManager.Instance.Purchase(CurrentOffer.PurchasableId))
		{
			OnOfferPurchased();
			Close();
			return true;
		}
		return false;
	}

	private void OnCoinStoreClosed(View view)
	{
		view.OnClosed -= OnCoinStoreClosed;
		BuyWithCoins();
	}

	private void OnResultPopupShown(View view)
	{
		_currentResultPopup.OnShown -= OnResultPopupShown;
		PurchasesManager.Instance.PurchaseIAP(CurrentOffer.PurchasableId, OnPurchaseResult);
	}

	private void OnPurchaseResult(PurchasesManager.IAPPurchaseResult result, string errorMessage)
	{
		_currentResultPopup.SetResult(result);
		if (result == PurchasesManager.IAPPurchaseResult.SuccessfulDelivery)
		{
			OnOfferPurchased();
			// This menu closes when the result popup closes.
			_currentResultPopup.OnClosed += ResultPopupClosed;
		}
		_currentResultPopup = null;
	}

	private void ResultPopupClosed(View view)
	{
		view.OnClosed -= ResultPopupClosed;
		Close();
	}

	/// <summary>
	/// The purchase counts against the offer's limit, and the map's offer list and button are
	/// refreshed.
	/// </summary>
	private void OnOfferPurchased()
	{
		HomePlayerProfile.SpecialOffers.IncrementSpecialOfferPurchaseCount(CurrentOffer.Id);
		UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.SpecialOfferFlowEvent(CurrentOffer, Analytics.SpecialOfferFlowEvent.FlowPoints.PurchaseCompleted));
		HomePlayerProfile.Instance.ForcePlayerPrefsSave();
		if (SpecialOffersManager.Instance != null)
		{
			SpecialOffersManager.Instance.UpdateSpecialOffers();
		}
	}
}
