/*
 * Carries out in-app message actions by name. PerformAction can open a URL, a YouTube video or a
 * store view, unlock the progression gate, give an item, cache an event to trigger later, or start
 * a purchase. A purchase runs as a chain: the result popup is shown, and once it reports shown the
 * purchase starts. If the store handler forces a new purchasable, IAP data is reloaded before
 * buying. Finally the result goes to the popup and the tracked state is cleared. The instance is
 * created lazily on a GameObject that persists across scenes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SwrveActionManager : MonoBehaviour
{
    /// <summary>
    /// These fields hold the in-flight purchase between the chained callbacks. Only one purchase is
    /// tracked, so a second purchase_item before the result arrives overwrites them.
    /// </summary>
    private string _currentPurchaseId = string.Empty;
    private IAPResultPopup _currentIAPResultPopup;

    private const string OPEN_URL_ACTION_NAME = "open_url";
    private const string TRIGGER_EVENT_ACTION_NAME = "trigger_event";
    private const string OPEN_YOUTUBE_ACTION_NAME = "open_youtube_video";
    private const string OPEN_COIN_STORE_ACTION_NAME = "open_coin_store";
    private const string OPEN_LIFE_STORE_ACTION_NAME = "open_life_store";
    private const string OPEN_UNLOCK_GATE_ACTION_NAME = "open_unlock_gate";
    private const string PURCHASE_ITEM_ACTION_NAME = "purchase_item";
    private const string GIVE_ITEM_ACTION_NAME = "give_item";

    private static SwrveActionManager _instance;
    public static SwrveActionManager Instance
    {
        get
        {
            // On first access this builds a GameObject that survives scene loads and attaches the
            // manager to it.
            if (_instance == null)
            {
                GameObject gameObject = new GameObject();
                gameObject.name = "SwrveActionManager";
                _instance = gameObject.AddComponent<SwrveActionManager>();
                DontDestroyOnLoad(gameObject);
            }
            return _instance;
        }
    }

    private string _cachedEventTriggerName = null;
    /// <summary>
    /// Set when trigger_event caches a name and cleared when the delayed trigger runs; callers read
    /// it to know TriggerCachedEvent is due.
    /// </summary>
    public bool TriggerCachedEventNeeded { get; private set; }

    public void TriggerCachedEvent(System.Action FailCallback = null)
    {
        if (string.IsNullOrEmpty(_cachedEventTriggerName))
            return;

        // The coroutine is started by its name string, so it receives a single argument, the fail
        // callback.
        StartCoroutine("TriggerCachedEventCoroutine", FailCallback);
    }

    /// <summary>
    /// Swrve's OnCampaignsDownloaded seems to be called too early for the messages to be loaded and available, so I added a little coroutine for a little delay.
    /// </summary>
    private IEnumerator TriggerCachedEventCoroutine(System.Action FailCallback)
    {
        float start = Time.realtimeSinceStartup;
        // Waits 0.4 s of real time, which is unaffected by time scale, checking once per frame.
        while (Time.realtimeSinceStartup - start < 0.4f)
            yield return null;

        TriggerCachedEventNeeded = false;
        // The cached name is not cleared here, so calling TriggerCachedEvent again logs the same
        // event again.
        UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.CustomInAppMessageTrigger(_cachedEventTriggerName));
        // Check if a message will be shown
        if (SwrveService.Instance.SDK.GetMessageForEvent(Analytics.CustomInAppMessageTrigger.GetSwrveEventName(_cachedEventTriggerName), null) == null)
        {
            // no message trigger, call fail callback
            if (FailCallback != null)
                FailCallback();
        }
    }

    public void PerformAction(string actionType, List<string> actionParams)
    {
        switch (actionType)
        {
            case OPEN_URL_ACTION_NAME:
                // Actions that need a parameter do nothing on an empty list instead of indexing
                // into it.
                if (actionParams.Count > 0)
                    Application.OpenURL(actionParams[0]);
                break;

            case TRIGGER_EVENT_ACTION_NAME:
                if (actionParams.Count > 0)
                {
                    _cachedEventTriggerName = actionParams[0];
                    TriggerCachedEventNeeded = true;
                }
                break;

            case OPEN_YOUTUBE_ACTION_NAME:
                if (actionParams.Count > 0)
                    YoutubeManager.Instance.ShowVideo(actionParams[0], 0, true, false, false);
                break;

            case OPEN_COIN_STORE_ACTION_NAME:
                // The store is not shown again when it is already the current view.
                if (ViewManager.Instance.CurrentView.Name != "GetCoinsMenu")
                    ViewManager.Instance.ShowView("GetCoinsMenu", null);
                break;

            case OPEN_LIFE_STORE_ACTION_NAME:
                if (ViewManager.Instance.CurrentView.Name != "BuyLivesMenu")
                    ViewManager.Instance.ShowView("BuyLivesMenu", null);
                break;

            case OPEN_UNLOCK_GATE_ACTION_NAME:
                if (HomePlayerProfile.Progression.ProgressionGate)
                {
                    ProgressionGatePopup popup;
                    // Minors get the gate popup variant named without the Facebook request.
                    if(!AppPersistentData.General.IsAgeMinor)
                    {
                        popup = ViewManager.Instance.ShowView("ProgressionGatePopup", null) as ProgressionGatePopup;
                    }
                    else
                    {
                        popup = ViewManager.Instance.ShowView("ProgressionGatePopupNoFBRequest", null) as ProgressionGatePopup;
                    }

                    // The as cast yields null when the shown view is not a ProgressionGatePopup,
                    // and UnlockNow is skipped in that case.
                    if (popup)
                        popup.UnlockNow();
                }
                break;

            case PURCHASE_ITEM_ACTION_NAME:
                if (actionParams.Count > 0)
                {
                    _currentIAPResultPopup = ViewManager.Instance.ShowView("IAPResultPopup", null) as IAPResultPopup;
                    // The purchase waits until the popup reports shown. OnResultPopupShown
                    // unsubscribes itself, so it runs only once.
                    _currentIAPResultPopup.OnShown += this.OnResultPopupShown;
                    _currentPurchaseId = actionParams[0];
                }
                break;

            case GIVE_ITEM_ACTION_NAME:
                if (actionParams.Count > 0 && !string.IsNullOrEmpty(actionParams[0]))
                {
                    var SwrveRewardablesDataHandler = ABTestingService.Instance.GetDataHandler<RewardablesABTestingDataHandler>();
                    if(SwrveRewardablesDataHandler != null)
                    {
                        // The handler processes the item under a "givable_" prefix, and the item
                        // is then looked up by its bare name and given. A parameter "x" is
                        // processed as "givable_x".
                        SwrveRewardablesDataHandler.ForceProcessNewGivableResource("givable_" + actionParams[0]);

                        RewardablesData.GivableItem givableItem = Database.Instance.RewardablesData.GetGivableItemByName(actionParams[0]);
                        if (givableItem != null) { RewardSystemLib.Give(givableItem); }
                    }
                }

                break;
        }
    }

    private void OnResultPopupShown(View view)
    {
        _currentIAPResultPopup.OnShown -= this.OnResultPopupShown;

        var SwrveStoreDataHandler = ABTestingService.Instance.GetDataHandler<StoreABTestingDataHandler>();
        // If forcing the purchasable succeeds, IAP data is reloaded before buying so the new item
        // is known. Otherwise the purchase starts at once.
        if (SwrveStoreDataHandler != null && SwrveStoreDataHandler.ForceProcessNewIapPurchasableResource(_currentPurchaseId))
        {
            PurchasesManager.Instance.OnIAPDataLoaded += this.OnIAPDataLoaded;
            PurchasesManager.Instance.LoadIAPData();
        }
        else
        {
            PurchasesManager.Instance.PurchaseIAP(_currentPurchaseId, this.OnPurchaseResult);
        }
    }

    private void OnIAPDataLoaded(bool success)
    {
        // Unsubscribes first so that later loads do not repeat the purchase. The purchase is
        // attempted whether or not the load succeeded.
        PurchasesManager.Instance.OnIAPDataLoaded -= this.OnIAPDataLoaded;

        PurchasesManager.Instance.PurchaseIAP(_currentPurchaseId, this.OnPurchaseResult);
    }

    private void OnPurchaseResult(PurchasesManager.IAPPurchaseResult result, string errorMessage)
    {
        PurchasablesData.IAPPurchasable IAPPurchasable = Database.Instance.PurchasablesData.GetPurchasableById(_currentPurchaseId) as PurchasablesData.IAPPurchasable;
        // On a successful delivery, a quantity below the expensive threshold plays the cheap
        // sound. With a threshold of 1000, 500 coins sounds cheap and 1000 sounds expensive.
        if (IAPPurchasable != null && result == PurchasesManager.IAPPurchaseResult.SuccessfulDelivery)
            AudioController.Play(IAPPurchasable.Item.Quantity < Database.Instance.PurchasablesData.ExpensiveCoinPackAboveQuantity ? "sfx_ui_buy_cheap" : "sfx_ui_buy_expensive");

        // The popup receives every result, and then the tracked purchase is cleared for the next
        // one.
        _currentIAPResultPopup.SetResult(result);
        _currentIAPResultPopup = null;
        _currentPurchaseId = string.Empty;
    }
}
