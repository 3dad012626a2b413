/*
 * Queues rewarded items and shows them one at a time in a reward popup, while tracking how many
 * coins are still waiting to be shown. Callers enqueue items and call ShowNextRewardFeedback. That
 * call dequeues one item, remembers it as the current feedback and hands it to the static
 * ShowRewardFeedback. ShowRewardFeedback builds the title, item name, description and icon for the
 * popup from the item's concrete type and subscribes a closing handler. When the popup closes, the
 * handler subtracts a coin reward's amount from VirtualCurrencyPendingFeedback and forgets the
 * current item. The end of each game session clears both the queue and the pending coin count.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// RewardFeedBackManager - manages the anything that has to give a feedback / notification / popUp of an item rewareded 
/// </summary>
public class RewardFeedBackManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake. The static ShowRewardFeedback dereferences it to attach the closing
    /// handler, so this component must have awoken before any reward popup is shown.
    /// </summary>
    public static RewardFeedBackManager Instance;

    /// <summary>
    /// First-in, first-out queue: rewards are shown in the order they were enqueued.
    /// </summary>
    private Queue<RewardablesData.RewardableItem> _RewardsPendingFeedback = new Queue<RewardablesData.RewardableItem>();
    /// <summary>
    /// Holds the item whose popup ShowNextRewardFeedback opened. The closing handler reads it to
    /// decide whether to deduct coins, then sets it back to null.
    /// </summary>
    private RewardablesData.RewardableItem _currentRewardableFeedback;
    
    /// <summary>
    /// Coins granted but not yet shown to the player. Each coin reward popup lowers it by that
    /// reward's Amount when it closes, and ClearPendingFeedback sets it to zero. For example, 150
    /// pending with a 100-coin popup closing leaves 50.
    /// </summary>
    public int VirtualCurrencyPendingFeedback
    {
        get;
        set;
    }

    /// <summary>
    /// Counts only queued items; the item currently being shown has already been dequeued and is
    /// not included.
    /// </summary>
    public bool HasPendingFeedback
    {
        get { return _RewardsPendingFeedback.Count > 0; }
    }

    public void EnqueuePendingFeedback(RewardablesData.RewardableItem item)
    {
        // Null items are dropped, so the queue never holds a null, which ShowRewardFeedback would
        // dereference when reading SpriteName.
        if (item != null)
        {
            _RewardsPendingFeedback.Enqueue(item);
        }
    }

    public void ShowNextRewardFeedback()
    {
        // An empty queue makes this a no-op, and the current item is left unchanged.
        if (_RewardsPendingFeedback.Count > 0)
        {
            // Stored before the popup opens so that the closing handler knows which reward was on
            // screen.
            _currentRewardableFeedback = _RewardsPendingFeedback.Dequeue();
            ShowRewardFeedback(_currentRewardableFeedback);
        }
    }

    #region MonoBehaviour Functions
    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        // Relies on GameFlowManager.Instance being set by the time Start runs. Every session end
        // then empties the queue and zeroes the pending coin count.
        GameFlowManager.Instance.OnGameSessionEnded += OnGameSessionEnded;
    }
    #endregion

    /// <summary>
    /// Fills and shows the reward popup for one item. Because it is static, it can be called
    /// without going through the queue. The closing handler, however, reads
    /// _currentRewardableFeedback, which only ShowNextRewardFeedback assigns.
    /// </summary>
    public static void ShowRewardFeedback(RewardablesData.RewardableItem item)
    {
        string title = string.Empty;
        string description = string.Empty;
        string itemTitle = string.Empty;
        // Every type uses the item's own sprite name as the icon, except unlockable coins, which
        // override it below.
        string iconName = item.SpriteName;
        
        // The view is opened before the type check. An item that is neither unlockable nor givable
        // still opens the popup, but it gets no content and no closing handler.
        RewardItemPopup rewardPopup = ViewManager.Instance.ShowView("RewardItemPopup") as RewardItemPopup;

        // pass the data to the reward Popup (descriptions, images, etc)
        if (item is RewardablesData.UnlockableItem)
        {
            RewardablesData.UnlockableItem unlockableItem = item as RewardablesData.UnlockableItem;

            // Unlockable types not listed here, such as MysteryBox, leave the title, item title
            // and description as empty strings.
            switch (unlockableItem.ItemType)
            {
                // Virtual Currency
                case RewardablesData.UnlockableItem.Type.Coins:

                    title = UnlockLib.GetItemTitle(unlockableItem);
                    // For coins, the item title is the raw amount: an Amount of 250 shows "250".
                    itemTitle = item.Amount.ToString();
                    description = UnlockLib.GetItemDescription(unlockableItem);
                    iconName = "CoinsGift";
                    break;
                // Power Ups
                case RewardablesData.UnlockableItem.Type.PowerUP:
                // Boov Moves
                case RewardablesData.UnlockableItem.Type.CharacterBoovMove:
                case RewardablesData.UnlockableItem.Type.Booster:
                case RewardablesData.UnlockableItem.Type.Character:
                case RewardablesData.UnlockableItem.Type.WheelOfSmek:
                // Others
                case RewardablesData.UnlockableItem.Type.Life:
                case RewardablesData.UnlockableItem.Type.RainbowfyPowerUp:
                case RewardablesData.UnlockableItem.Type.CrossClearPowerUp:
                case RewardablesData.UnlockableItem.Type.MagneticPowerUp:
                case RewardablesData.UnlockableItem.Type.AllPowerUps:
                case RewardablesData.UnlockableItem.Type.OhBoovMove:
                case RewardablesData.UnlockableItem.Type.TipBoovMove:
                case RewardablesData.UnlockableItem.Type.SmekBoovMove:
                case RewardablesData.UnlockableItem.Type.LucyBoovMove:
                case RewardablesData.UnlockableItem.Type.PigBoovMove:
                    {
                        title = UnlockLib.GetItemTitle(unlockableItem);
                        itemTitle = UnlockLib.GetItemName(unlockableItem);
                        description = UnlockLib.GetItemDescription(unlockableItem);

                        // The analytics event fires only when the last completed level was an
                        // objective mini level, and it carries the mini world number and the item
                        // Id.
                        if (GameFlowManager.Instance.LastLevelCompletedType == LevelData.DataType.ObjectiveMiniLevel)
                            UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.MiniLevelRewardPopUpActive(GameFlowManager.Instance.MiniWorldNumber, unlockableItem.Id));
                    }
                    break;
            }

            // The mystery-gift flag is always false for unlockable items.
            rewardPopup.SetContent(title, iconName, itemTitle, description, item.IsGift, unlockableItem.Id, false, false);
        }
        else if (item is RewardablesData.GivableItem)
        {
            RewardablesData.GivableItem givableItem = item as RewardablesData.GivableItem;

            // The title depends only on whether the item is a gift. IsMysteryGift is also passed
            // on to SetContent separately.
            if (givableItem.IsGift)
            {
                if (givableItem.IsMysteryGift)
                {
                    title = SellariaLocalization.Instance.GetValue("GiftSystem_TitleMysteryGift");
                }
                else
                {
                    title = SellariaLocalization.Instance.GetValue("GiftSystem_TitleMysteryGift");
                }
            }
            else
            {
                title = SellariaLocalization.Instance.GetValue("GiftSystem_TitleReward");
            }

            // Types not listed here, such as UnlimitedLifeHour and LucyBoovMove, leave itemTitle
            // empty. The description stays empty for every givable item.
            switch (givableItem.ItemType)
            {
                // Virtual Currency
                case RewardablesData.GivableItem.Type.Coin:
                    itemTitle = item.Amount.ToString();
                    break;
                // Power Ups
                case RewardablesData.GivableItem.Type.Life:
                    // An Amount of exactly 1 uses the singular string. Any other Amount, such as 3
                    // or 0, formats the plural string with that number. The power-up cases below
                    // follow the same rule.
                    itemTitle = item.Amount != 1 ?
                        string.Format(SellariaLocalization.Instance.GetValue("GiftSystem_LivesName"), item.Amount) :
                        SellariaLocalization.Instance.GetValue("GiftSystem_LifeName");
                    break;
                case RewardablesData.GivableItem.Type.OhBoovMove:
                    itemTitle = SellariaLocalization.Instance.GetValue("GiftSystem_OhBoovMoveName");
                    break;
                case RewardablesData.GivableItem.Type.RainbowfyPowerUp:
                    itemTitle = item.Amount != 1 ?
                        string.Format(SellariaLocalization.Instance.GetValue("GiftSystem_PowerUpNameRainbowfyMultiple"), item.Amount) :
                        SellariaLocalization.Instance.GetValue("GiftSystem_PowerUpNameRainbowfy");
                    break;
                case RewardablesData.GivableItem.Type.CrossClearPowerUp:
                    itemTitle = item.Amount != 1 ?
                        string.Format(SellariaLocalization.Instance.GetValue("GiftSystem_PowerUpNameCrossClearPowerUpMultiple"), item.Amount) :
                        SellariaLocalization.Instance.GetValue("GiftSystem_PowerUpNameCrossClearPowerUp");
                    break;
                case RewardablesData.GivableItem.Type.MagneticPowerUp:
                    itemTitle = item.Amount != 1 ?
                        string.Format(SellariaLocalization.Instance.GetValue("GiftSystem_PowerUpNameMagneticPowerUpMultiple"), item.Amount) :
                        SellariaLocalization.Instance.GetValue("GiftSystem_PowerUpNameMagneticPowerUp");
                    break;
                case RewardablesData.GivableItem.Type.AllPowerUps:
                    // Always uses the formatted string, even when Amount is 1.
                    itemTitle = string.Format(SellariaLocalization.Instance.GetValue("GiftSystem_PowerUpNameAllPowerUps"), item.Amount);
                    break;
                // BoovMoves
                case RewardablesData.GivableItem.Type.SmekBoovMove:
                    itemTitle = SellariaLocalization.Instance.GetValue("GiftSystem_SmekBoovMoveName");
                    break;
                case RewardablesData.GivableItem.Type.TipBoovMove:
                    itemTitle = SellariaLocalization.Instance.GetValue("GiftSystem_TipBoovMoveName");
                    break;
                case RewardablesData.GivableItem.Type.PigBoovMove:
                    itemTitle = SellariaLocalization.Instance.GetValue("GiftSystem_PigBoovMoveName");
                    break;
                // Other
                case RewardablesData.GivableItem.Type.WheelOfSmekSpin:
                    itemTitle = SellariaLocalization.Instance.GetValue("GiftSystem_WheelOfSmekSpinName");
                    break;
            }

            rewardPopup.SetContent(title, iconName, itemTitle, description, item.IsGift, givableItem.Id, givableItem.IsMysteryGift, false);
        }
        else
        {
            // Neither an unlockable nor a givable item: no content is set and no closing handler
            // is attached.
            return;
        }

        // Routed through Instance because this method is static. The handler removes itself when
        // it runs.
        rewardPopup.OnClosing += Instance.OnRewardItemPopupClosing;
    }

    #region Private Functions
    /// <summary>
    /// Removes the closed reward's coins from the pending virtual currency feedback
    /// </summary>
    /// <param name="view"></param>
    private void OnRewardItemPopupClosing(View view)
    {
        // Unsubscribing first means the handler runs once per popup, and the view no longer
        // references this manager.
        view.OnClosing -= OnRewardItemPopupClosing;
        
        // Both givable Coin and unlockable Coins count as currency. Every other type leaves the
        // pending coin count untouched.
        if ((_currentRewardableFeedback as RewardablesData.GivableItem != null && 
            (_currentRewardableFeedback as RewardablesData.GivableItem).ItemType == RewardablesData.GivableItem.Type.Coin) ||
            (_currentRewardableFeedback as RewardablesData.UnlockableItem != null &&
            (_currentRewardableFeedback as RewardablesData.UnlockableItem).ItemType == RewardablesData.UnlockableItem.Type.Coins))
        {
            VirtualCurrencyPendingFeedback -= _currentRewardableFeedback.Amount;
        }
        
        // Reset so that a later close cannot deduct the same reward twice.
        _currentRewardableFeedback = null;
    }

    public void ClearPendingFeedback()
    {
        // Clears only the queue. A popup that is already open still deducts its coins when it
        // closes.
        _RewardsPendingFeedback.Clear();

        VirtualCurrencyPendingFeedback = 0;
    }

    //Clear pending feedback between game sessions
    private void OnGameSessionEnded()
    {
        ClearPendingFeedback();
    }
    #endregion
}
