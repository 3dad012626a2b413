/*
 * Static helpers that decide when reward items unlock and produce their display text.
 * UnlockItemsAtLaunch and UnlockItemsAfterLevel both go through UnlockItems. UnlockItems either
 * grants the mini-map gift for a matching mini level, or scans the database unlockables, unlocking
 * those that ShouldItemUnlockAutomatically accepts and queuing feedback on RewardFeedBackManager.
 * Items with a star threshold are split: WheelOfSmek and Character unlock automatically, while
 * CanItemBeClaimed reports the remaining types for manual claiming. The name, title and
 * description methods map each item type to localization keys.
 */
using UnityEngine;
using System;

public class UnlockLib: MonoBehaviour
{
    /// <summary>
    /// All members are static and the constructor is private, so code outside the class cannot call
    /// new UnlockLib().
    /// </summary>
    private UnlockLib() { }

    /// <summary>
    /// Passes no level, so levelNumber stays -1 and only the star threshold in
    /// ShouldItemUnlockAutomatically can unlock items.
    /// </summary>
    public static void UnlockItemsAtLaunch()
    {
        UnlockItems();
    }

    /// <summary>
    /// For a regular level, items tied to this level number unlock regardless of type; for a
    /// mini-map level only the mini-level gift is considered.
    /// </summary>
    public static void UnlockItemsAfterLevel(bool isMiniMapLevel, int levelNumber)
    {
        UnlockItems(isMiniMapLevel, levelNumber);
    }

    /// <summary>
    /// Returns the first unlockable whose LevelNumber string equals the level's decimal text, or
    /// null; level 12 matches "12" but not "012".
    /// </summary>
    public static RewardablesData.UnlockableItem GetLevelUnlockableItem(int levelNumber)
    {
        for (int i = 0; i < Database.Instance.RewardablesData.Unlockables.Count; i++)
        {
            RewardablesData.UnlockableItem item = Database.Instance.RewardablesData.Unlockables[i];
            if (item.LevelNumber == levelNumber.ToString())
            {
                return item;
            }
        }

        return null;
    }

    public static RewardablesData.UnlockableItem GetMiniLevelUnlockableItem(int levelNumber)
    {
        // Only the single configured gift is checked; the result is null when its level differs.
        RewardablesData.UnlockableItem item = Database.Instance.RewardablesData.MiniLevelGift;
        if (item.LevelNumber == levelNumber.ToString())
        {
            return item;
        }

        return null;
    }

    /// <summary>
    /// The item must not be unlocked yet. A WheelOfSmek item is refused while its A/B feature is
    /// off, even on its own level. A level match, checked only when levelNumber is above 0, accepts
    /// any type. Otherwise a non-negative CollectedStars threshold at or below the player's stars
    /// accepts only WheelOfSmek and Character; a negative threshold never passes. Example: with
    /// threshold 30 and 35 stars, a Character unlocks but a Booster does not, and CanItemBeClaimed
    /// reports the Booster instead.
    /// </summary>
    public static bool ShouldItemUnlockAutomatically(RewardablesData.UnlockableItem item, int levelNumber = -1)
    {
        if (!RewardSystemLib.ItemIsUnlocked(item))
        {
            if (item.ItemType == RewardablesData.UnlockableItem.Type.WheelOfSmek && !Database.Instance.ABTestingData.IsFeatureEnabled(ABTestingData.ABTestedFeatures.WheelOfSmek))
            {
                return false;
            }

            if (levelNumber > 0 && item.LevelNumber == levelNumber.ToString())
            {
                return true;
            }
            else if (item.CollectedStars >= 0 && item.CollectedStars <= HomePlayerProfile.Progression.CollectedStars)
            {
                if (item.ItemType == RewardablesData.UnlockableItem.Type.WheelOfSmek ||
                    item.ItemType == RewardablesData.UnlockableItem.Type.Character)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Same star rule as ShouldItemUnlockAutomatically, applied to the other types: true for a
    /// locked item whose threshold is non-negative and reached, unless it is WheelOfSmek or
    /// Character, which unlock on their own. Level numbers play no part here.
    /// </summary>
    public static bool CanItemBeClaimed(RewardablesData.UnlockableItem item)
    {
        if (!RewardSystemLib.ItemIsUnlocked(item) &&
            item.CollectedStars >= 0 &&
            item.CollectedStars <= HomePlayerProfile.Progression.CollectedStars &&
            item.ItemType != RewardablesData.UnlockableItem.Type.WheelOfSmek &&
            item.ItemType != RewardablesData.UnlockableItem.Type.Character)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Type-specific items append item.Id to the key; quantity types format item.Amount into the
    /// text, and Life, Rainbowfy, CrossClear and Magnetic pick a singular key when Amount is 1.
    /// Unknown types yield an empty string.
    /// </summary>
    public static string GetItemName(RewardablesData.UnlockableItem item)
    {
        switch (item.ItemType)
        {
            case RewardablesData.UnlockableItem.Type.PowerUP:
                return SellariaLocalization.Instance.GetValue("UnlockSystem_PowerUpName" + item.Id);
            case RewardablesData.UnlockableItem.Type.CharacterBoovMove:
                return SellariaLocalization.Instance.GetValue("UnlockSystem_BoovMoveName" + item.Id);
            case RewardablesData.UnlockableItem.Type.Booster:
                return SellariaLocalization.Instance.GetValue("UnlockSystem_BoosterName" + item.Id);
            case RewardablesData.UnlockableItem.Type.Character:
                return SellariaLocalization.Instance.GetValue("UnlockSystem_CharacterName" + item.Id);
            case RewardablesData.UnlockableItem.Type.Coins:
                return string.Format(SellariaLocalization.Instance.GetValue("GetCoins_XSmekCoins"), item.Amount);
            case RewardablesData.UnlockableItem.Type.WheelOfSmek:
                return SellariaLocalization.Instance.GetValue("UnlockSystem_WheelName");
            case RewardablesData.UnlockableItem.Type.Life:
                return (item.Amount == 1 ? SellariaLocalization.Instance.GetValue("GiftSystem_LifeName") : string.Format(SellariaLocalization.Instance.GetValue("GiftSystem_LivesName"), item.Amount));
            case RewardablesData.UnlockableItem.Type.OhBoovMove:
                return SellariaLocalization.Instance.GetValue("GiftSystem_OhBoovMoveName");
            case RewardablesData.UnlockableItem.Type.TipBoovMove:
                return SellariaLocalization.Instance.GetValue("GiftSystem_TipBoovMoveName");
            case RewardablesData.UnlockableItem.Type.SmekBoovMove:
                return SellariaLocalization.Instance.GetValue("GiftSystem_SmekBoovMoveName");
            case RewardablesData.UnlockableItem.Type.LucyBoovMove:
                return SellariaLocalization.Instance.GetValue("GiftSystem_LucyBoovMoveName");
            case RewardablesData.UnlockableItem.Type.PigBoovMove:
                return SellariaLocalization.Instance.GetValue("GiftSystem_PigBoovMoveName");
            case RewardablesData.UnlockableItem.Type.RainbowfyPowerUp:
                return (item.Amount == 1 ? SellariaLocalization.Instance.GetValue("GiftSystem_PowerUpNameRainbowfy") : string.Format(SellariaLocalization.Instance.GetValue("GiftSystem_PowerUpNameRainbowfyMultiple"), item.Amount));
            case RewardablesData.UnlockableItem.Type.CrossClearPowerUp:
                return (item.Amount == 1 ? SellariaLocalization.Instance.GetValue("GiftSystem_PowerUpNameCrossClearPowerUp") : string.Format(SellariaLocalization.Instance.GetValue("GiftSystem_PowerUpNameCrossClearPowerUpMultiple"), item.Amount));
            case RewardablesData.UnlockableItem.Type.MagneticPowerUp:
                return (item.Amount == 1 ? SellariaLocalization.Instance.GetValue("GiftSystem_PowerUpNameMagneticPowerUp") : string.Format(SellariaLocalization.Instance.GetValue("GiftSystem_PowerUpNameMagneticPowerUpMultiple"), item.Amount));
            case RewardablesData.UnlockableItem.Type.AllPowerUps:
                return string.Format(SellariaLocalization.Instance.GetValue("GiftSystem_PowerUpNameAllPowerUps"), item.Amount);
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Permanent unlock types get their own title, every consumable or gift type shares the generic
    /// title, and other types yield an empty string.
    /// </summary>
    public static string GetItemTitle(RewardablesData.UnlockableItem item)
    {
        switch (item.ItemType)
        {
            case RewardablesData.UnlockableItem.Type.PowerUP:
                return SellariaLocalization.Instance.GetValue("UnlockSystem_TitlePowerUp");
            case RewardablesData.UnlockableItem.Type.CharacterBoovMove:
                return SellariaLocalization.Instance.GetValue("UnlockSystem_TitleCharacterBoovMove");
            case RewardablesData.UnlockableItem.Type.Booster:
                return SellariaLocalization.Instance.GetValue("UnlockSystem_TitleBooster");
            case RewardablesData.UnlockableItem.Type.Character:
                return SellariaLocalization.Instance.GetValue("UnlockSystem_TitleCharacter");
            case RewardablesData.UnlockableItem.Type.WheelOfSmek:
                return SellariaLocalization.Instance.GetValue("UnlockSystem_TitleWheel");
            case RewardablesData.UnlockableItem.Type.Coins:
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
                return SellariaLocalization.Instance.GetValue("UnlockSystem_TitleGeneric");
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Only PowerUP, CharacterBoovMove, Booster and Character have descriptions, each keyed by
    /// item.Id; every other type returns an empty string.
    /// </summary>
    public static string GetItemDescription(RewardablesData.UnlockableItem item)
    {
        switch (item.ItemType)
        {
            case RewardablesData.UnlockableItem.Type.PowerUP:
                return SellariaLocalization.Instance.GetValue("UnlockSystem_PowerUpDescription" + item.Id);
            case RewardablesData.UnlockableItem.Type.CharacterBoovMove:
                return SellariaLocalization.Instance.GetValue("UnlockSystem_BoovMoveDescription" + item.Id);
            case RewardablesData.UnlockableItem.Type.Booster:
                return SellariaLocalization.Instance.GetValue("UnlockSystem_BoosterDescription" + item.Id);
            case RewardablesData.UnlockableItem.Type.Character:
                return SellariaLocalization.Instance.GetValue("UnlockSystem_CharacterDescription" + item.Id);
            case RewardablesData.UnlockableItem.Type.WheelOfSmek:
            case RewardablesData.UnlockableItem.Type.Coins:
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
                return string.Empty;
            default:
                return string.Empty;
        }
    }

    static void UnlockItems(bool isMiniMapLevel = false, int levelNumber = -1)
    {
        if (isMiniMapLevel)
        {
            // The gift is granted only when this mini level is the one the gift is attached to;
            // other mini levels do nothing.
            if (Database.Instance.RewardablesData.MiniLevelGift.LevelNumber == levelNumber.ToString())
            {
                // The two arrays are parallel: the same index picks a gift id and its sprite name.
                string[] minilevelgiftIDs = { Rainbowfy.Id, CrossClear.Id, MagneticPowerup.Id };
                string[] minilevelgiftSprites = { "RainbowfyBig", "CrossClearBig", "MagneticBig" };
                // Clamping keeps any stored GiftID in range: 5 becomes 2 (the Magnetic gift) and
                // -1 becomes 0 (Rainbowfy).
                int id = Mathf.Clamp(Database.Instance.MiniMapData.GiftID, 0, (minilevelgiftIDs.Length - 1));

                // The shared MiniLevelGift entry in the database is overwritten, so whatever reads
                // it afterwards sees the chosen gift's id and sprite.
                Database.Instance.RewardablesData.MiniLevelGift.Id = minilevelgiftIDs[id];
                Database.Instance.RewardablesData.MiniLevelGift.SpriteName = minilevelgiftSprites[id];

                // The gift is unlocked before the mini map is marked complete and before its
                // feedback is queued.
                RewardSystemLib.Unlock(Database.Instance.RewardablesData.MiniLevelGift, true);

                GameFlowManager.Instance.IsMiniMapComlpeted = true;

                HomePlayerProfile.MiniMap.MiniMapCompleted();

                RewardFeedBackManager.Instance.EnqueuePendingFeedback(Database.Instance.RewardablesData.MiniLevelGift);
            }
        }
        else
        {
            // Every unlockable is checked on each call; items already unlocked are filtered out by
            // ShouldItemUnlockAutomatically.
            foreach (RewardablesData.UnlockableItem item in Database.Instance.RewardablesData.Unlockables)
            {
                if (ShouldItemUnlockAutomatically(item, levelNumber))
                {
                    RewardSystemLib.Unlock(item);

                    if (item.ItemType == RewardablesData.UnlockableItem.Type.Coins)
                    {
                        // Coins add their amount to the pending currency counter and are also
                        // queued as item feedback below.
                        RewardFeedBackManager.Instance.VirtualCurrencyPendingFeedback += item.Amount;
                    }

                    // A MysteryBox is unlocked but gets no queued feedback.
                    if (item.ItemType != RewardablesData.UnlockableItem.Type.MysteryBox)
                    {
                        RewardFeedBackManager.Instance.EnqueuePendingFeedback(item);
                    }
                }
            }
        }
    }
}
