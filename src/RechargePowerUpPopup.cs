/*
 * Runs a popup that sells a power-up recharge for virtual currency. Callers fill it through the
 * write-only properties PowerUpPurchasable, PowerUpId and PowerUpSpriteId. RechargeClicked tries
 * the purchase. When that fails, it opens the coin store, set to close once the price is
 * affordable, and retries the purchase when that store closes. The buy collider is disabled while
 * a purchase is pending and enabled again on show or after a failed retry.
 */
using System;
using UnityEngine;

public class RechargePowerUpPopup : View
{
    public tk2dTextMesh QuantityText;
    public tk2dTextMesh PriceText;
    public tk2dTextMesh BuyText;
    public tk2dTextMesh NameText;
    public tk2dTextMesh DescriptionText;

    public tk2dSprite SmallPowerUpIcon;
    public tk2dSprite BigPowerUpIcon;

    public Collider BuyButtonCollider;

    private PurchasablesData.VirtualCurrencyPurchasable _purchasable;

    /// <summary>
    /// Makes sure the purchase-started analytics event is logged once per opening of the popup;
    /// Close resets it.
    /// </summary>
    private bool _purchaseStarted;

    protected override void OnShow()
    {
        BuyButtonCollider.enabled = true;
        UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.StoreEnteredEvent(GetType().ToString()));
    }

    public PurchasablesData.VirtualCurrencyPurchasable PowerUpPurchasable
    {
        set
        {
            _purchasable = value;
            QuantityText.text = "+" + SellariaLocalization.Instance.GetFormattedInt(_purchasable.Item.Quantity);
            PriceText.text = SellariaLocalization.Instance.GetFormattedInt(_purchasable.Price);
            BuyText.text = String.Format(SellariaLocalization.Instance.GetValue("RechargePowerUp_Body"), SellariaLocalization.Instance.GetFormattedInt(_purchasable.Item.Quantity));
        }
    }

    public string PowerUpId
    {
        set
        {
            // Line breaks in the localized texts are flattened to spaces so each text fits on one
            // line.
            NameText.text = SellariaLocalization.Instance.GetValue("UnlockSystem_PowerUpName" + value).Replace("\n", " ");
            DescriptionText.text = SellariaLocalization.Instance.GetValue("UnlockSystem_PowerUpDescription" + value).Replace("\n", " ");
        }
    }

    public int PowerUpSpriteId
    {
        set
        {
            SmallPowerUpIcon.SetSprite(value);
            BigPowerUpIcon.SetSprite(value);
        }
    }

    protected void RechargeClicked()
    {
        // Disabling the collider first stops repeated taps while the purchase or the coin store is
        // pending.
        BuyButtonCollider.enabled = false;

        if (!_purchaseStarted)
        {
            _purchaseStarted = true;
            UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.PurchaseStartedEvent(_purchasable));
        }

        if (PurchasesManager.Instance.Purchase(_purchasable))
        {
            HomePlayerProfile.Stats.IncrementPowerUpPurchaseCount();
            Close();
        }
        else
        {
            CoinStore coinStore = ViewManager.Instance.ShowView("GetCoinsMenu") as CoinStore;
            coinStore.CloseWhenHasEnoughCoins(_purchasable.Price);
            coinStore.OnClosed += OnCoinsStoreClosed;
        }
    }

    protected void OnCoinsStoreClosed(View view)
    {
        // Unsubscribes first so this handler runs once for each time the coin store is opened.
        view.OnClosed -= OnCoinsStoreClosed;

        if (PurchasesManager.Instance.Purchase(_purchasable))
        {
            HomePlayerProfile.Stats.IncrementPowerUpPurchaseCount();
            // After a successful purchase through the coin store, the recover-focus and close
            // animations are switched off before closing.
            _recoverFocusTransition.EnableAnimation(false);
            _closeTransition.EnableAnimation(false);
            Close();
        }
        else
        {
            // If the balance is still too low, the button becomes clickable again so the player
            // can retry.
            BuyButtonCollider.enabled = true;
        }
    }

    public override void Close()
    {
        _purchaseStarted = false;
        base.Close();
    }
}
