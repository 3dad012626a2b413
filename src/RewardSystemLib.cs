/*
 * Decides whether a reward item is available to the player and applies rewards to the player
 * profile. ItemIsUnlocked has one overload for unlockable items, which checks profile flags per
 * type, and one for givable items, which checks the unlock that the good depends on. Unlock sets
 * permanent flags for features such as characters, boosters and power-ups. For consumable types,
 * Unlock converts the item and passes it to Give, then records the reward Id. Give adds coins,
 * lives, power-up counts or ability refills, turning any excess into inbox messages. Both Unlock
 * and Give finish by saving the profile locally and online.
 */
using UnityEngine;
using System;

/// <summary>
/// RewardSystemLib - contains all the functionality to unlock and check if a particular item its unlocked
/// </summary>
public class RewardSystemLib : MonoBehaviour
{
    /// <summary>
    /// All members are static, and the private constructor keeps plain code from constructing one
    /// with new.
    /// </summary>
    private RewardSystemLib()
    {
    }

    /// <summary>
    /// Returns if the item passed is unlocked or not
    /// </summary>
    /// <returns></returns>
    public static bool ItemIsUnlocked(RewardablesData.UnlockableItem item)
    {
        switch (item.ItemType)
        {
            case RewardablesData.UnlockableItem.Type.PowerUP:
                return HomePlayerProfile.Powerup.IsPowerUpUnlocked(item.Id);
            case RewardablesData.UnlockableItem.Type.CharacterBoovMove:
                return HomePlayerProfile.BoovMoves.IsBoovMoveUnlocked(item.Id);
            case RewardablesData.UnlockableItem.Type.Booster:
                return HomePlayerProfile.Boosters.IsBoosterUnlocked(item.Id);
            case RewardablesData.UnlockableItem.Type.Character:
                return HomePlayerProfile.Characters.IsCharacterUnlocked(item.Id);
            case RewardablesData.UnlockableItem.Type.WheelOfSmek:
                // The wheel counts as unlocked only if its A/B test feature is enabled and the
                // profile flag is set.
                return Database.Instance.ABTestingData.IsFeatureEnabled(ABTestingData.ABTestedFeatures.WheelOfSmek) &&
                    HomePlayerProfile.WheelOfSmek.IsWheelUnlocked;
            case RewardablesData.UnlockableItem.Type.MysteryBox:
                return HomePlayerProfile.MysteryBox.IsMysteryBoxUnlocked;
            // Virtual Currency
            case RewardablesData.UnlockableItem.Type.Coins:
            // Power Ups
            case RewardablesData.UnlockableItem.Type.Life:
            case RewardablesData.UnlockableItem.Type.RainbowfyPowerUp:
            case RewardablesData.UnlockableItem.Type.CrossClearPowerUp:
            case RewardablesData.UnlockableItem.Type.MagneticPowerUp:
            case RewardablesData.UnlockableItem.Type.AllPowerUps:
            // Special Move Packs
            case RewardablesData.UnlockableItem.Type.OhBoovMove:
            case RewardablesData.UnlockableItem.Type.TipBoovMove:
            case RewardablesData.UnlockableItem.Type.SmekBoovMove:
            case RewardablesData.UnlockableItem.Type.LucyBoovMove:
            case RewardablesData.UnlockableItem.Type.PigBoovMove:
                // These types are checked by the reward's own Id in the Rewards record, which
                // Unlock sets after granting the goods.
                return HomePlayerProfile.Rewards.IsRewardUnlocked(item.Id);
            default:
                // Any type not listed above is reported as unlocked.
                return true;
        }
    }

    /// <summary>
    /// Returns if the item passed is unlocked or not
    /// </summary>
    /// <returns></returns>
    public static bool ItemIsUnlocked(RewardablesData.GivableItem item)
    {
        switch (item.ItemType)
        {
            case RewardablesData.GivableItem.Type.Coin:
                // Coins and lives never depend on an unlock.
                return true;
            case RewardablesData.GivableItem.Type.Life:
                return true;
            case RewardablesData.GivableItem.Type.UnlimitedLifeHour:
                return Database.Instance.ABTestingData.IsFeatureEnabled(ABTestingData.ABTestedFeatures.UnlimitedLives); // Store UNLIMITED enabled
            case RewardablesData.GivableItem.Type.RainbowfyPowerUp:
                return HomePlayerProfile.Powerup.IsPowerUpUnlocked(Rainbowfy.Id);
            case RewardablesData.GivableItem.Type.CrossClearPowerUp:
                return HomePlayerProfile.Powerup.IsPowerUpUnlocked(CrossClear.Id);
            case RewardablesData.GivableItem.Type.MagneticPowerUp:
                return HomePlayerProfile.Powerup.IsPowerUpUnlocked(MagneticPowerup.Id);
            case RewardablesData.GivableItem.Type.AllPowerUps:
                // True only if all three power-ups are unlocked.
                return HomePlayerProfile.Powerup.IsPowerUpUnlocked(MagneticPowerup.Id) && HomePlayerProfile.Powerup.IsPowerUpUnlocked(CrossClear.Id) && HomePlayerProfile.Powerup.IsPowerUpUnlocked(Rainbowfy.Id);
            case RewardablesData.GivableItem.Type.OhBoovMove:
                return HomePlayerProfile.BoovMoves.IsBoovMoveUnlocked(Character.kOhSpecialAbility);
            case RewardablesData.GivableItem.Type.TipBoovMove:
                return HomePlayerProfile.BoovMoves.IsBoovMoveUnlocked(Character.kTipSpecialAbility);
            case RewardablesData.GivableItem.Type.SmekBoovMove:
                return HomePlayerProfile.BoovMoves.IsBoovMoveUnlocked(Character.kSmekSpecialAbility);
            case RewardablesData.GivableItem.Type.LucyBoovMove:
                return HomePlayerProfile.BoovMoves.IsBoovMoveUnlocked(Character.kLucySpecialAbility);
            case RewardablesData.GivableItem.Type.PigBoovMove:
                return HomePlayerProfile.BoovMoves.IsBoovMoveUnlocked(Character.kPigSpecialAbility);
            case RewardablesData.GivableItem.Type.WheelOfSmekSpin:
                return Database.Instance.ABTestingData.IsFeatureEnabled(ABTestingData.ABTestedFeatures.WheelOfSmek) &&
                    HomePlayerProfile.WheelOfSmek.IsWheelUnlocked;
        }

        return false;
    }

    /// <summary>
    /// Unlocks an item
    /// </summary>
    /// <param name="item"></param>
    /// <param name="isMiniLevel"></param>
    public static void Unlock(RewardablesData.UnlockableItem item, bool isMiniLevel = false)
    {
        switch (item.ItemType)
        {
            case RewardablesData.UnlockableItem.Type.PowerUP:
                // Mini-level unlocks go through a separate setter that takes no boolean.
                if (isMiniLevel) 
                    HomePlayerProfile.Powerup.SetMinilevelPowerUpUnlocked(item.Id);
                else
                    HomePlayerProfile.Powerup.SetPowerUpUnlocked(item.Id, true);
                break;
            case RewardablesData.UnlockableItem.Type.CharacterBoovMove:
                HomePlayerProfile.BoovMoves.SetBoovMoveUnlocked(item.Id);
                
                // The Oh ability logs a tutorial event. Any other ability sets CharacterToForce to
                // the character that owns it.
                if (item.Id == Character.kOhSpecialAbility)
                {
                    UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.TutorialEvent("23_character_ability_unlocked"));
                }
                else
                {
                    HomePlayerProfile.Progression.CharacterToForce = Character.GetCharacterIdForSpecialAbility(item.Id);
                }
                break;
            case RewardablesData.UnlockableItem.Type.Booster:
                HomePlayerProfile.Boosters.SetBoosterUnlocked(item.Id);
                // Unlocking any booster also unlocks the booster menu.
                HomePlayerProfile.Boosters.SetBoosterMenuUnlocked(true);
                break;
            case RewardablesData.UnlockableItem.Type.Character:
                // Unlocking a character also unlocks that character's ability, sets its ratio to
                // full (1.0), forces the character and logs analytics.
                HomePlayerProfile.Characters.SetCharacterUnlocked(item.Id);
                AchievementManager.Instance.UpdateUnlockCharacterAchievements(item.Id);
                string boovMoveId = Character.GetSpecialAbilityIdForCharacter(item.Id);
                HomePlayerProfile.BoovMoves.SetBoovMoveUnlocked(boovMoveId);
                HomePlayerProfile.BoovMoves.SetBoovMoveRatio(boovMoveId, 1.0f);
                HomePlayerProfile.Progression.CharacterToForce = item.Id;

                UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.UnlockedCharactersUpdated());
                break;
            case RewardablesData.UnlockableItem.Type.WheelOfSmek:
                HomePlayerProfile.WheelOfSmek.SetAsUnlocked();
                break;
            case RewardablesData.UnlockableItem.Type.MysteryBox:
                HomePlayerProfile.MysteryBox.SetAsUnlocked();
                break;
            // Virtual Currency
            case RewardablesData.UnlockableItem.Type.Coins:
            // Power Ups
            case RewardablesData.UnlockableItem.Type.Life:
            case RewardablesData.UnlockableItem.Type.RainbowfyPowerUp:
            case RewardablesData.UnlockableItem.Type.CrossClearPowerUp:
            case RewardablesData.UnlockableItem.Type.MagneticPowerUp:
            case RewardablesData.UnlockableItem.Type.AllPowerUps:
            // Special Move Packs
            case RewardablesData.UnlockableItem.Type.OhBoovMove:
            case RewardablesData.UnlockableItem.Type.TipBoovMove:
            case RewardablesData.UnlockableItem.Type.SmekBoovMove:
            case RewardablesData.UnlockableItem.Type.LucyBoovMove:
            case RewardablesData.UnlockableItem.Type.PigBoovMove:
                // Consumable types are granted through Give on the converted item and then marked
                // unlocked by Id. Give saves the profile itself, so this path saves twice.
                Give(item.ToGivableItem());
                HomePlayerProfile.Rewards.SetRewardUnlocked(item.Id);
                break;
        }

        HomePlayerProfile.Instance.ForcePlayerPrefsSave();

        HomePlayerProfile.Instance.SaveAllOnline(false);
    }
    
    /// <summary>
    /// If the ability's ratio is already full (1 or more), the refill becomes an inbox message of
    /// the given type. Otherwise the ratio is filled to 1. Give passes special-ability Ids here,
    /// despite the parameter's name.
    /// </summary>
    private static void GiveBoovMove(string characterId, MessageData.MessageType messageType)
    {
        if (HomePlayerProfile.BoovMoves.GetBoovMoveRatio(characterId) >= 1f)
        {
            HomePlayerProfile.Messages.AddNewMessage(messageType);
        }
        else
        {
            HomePlayerProfile.BoovMoves.SetBoovMoveRatio(characterId, 1f);
        }
    }
    
    /// <summary>
    /// Give another Item
    /// </summary>
    /// <param name="item"></param>
    public static void Give(RewardablesData.GivableItem item)
    {
        switch (item.ItemType)
        {
            // Virtual Currency
            case RewardablesData.GivableItem.Type.Coin:
                // Adds the currency and logs a currency-given analytics event with the same
                // amount.
                HomePlayerProfile.Player.AddVirtualCurrency(item.Amount);

                UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.CurrencyGivenEvent(PurchasablesData.VirtualCurrency.Coin, item.Amount));
                break;
            // Power Ups
            case RewardablesData.GivableItem.Type.Life:
                // livesExcess is the room left below the maximum. With MaxLives 5 and Lives 3 it
                // is 2. An Amount of 4 then adds 2 lives and queues 2 extra-life messages.
                int livesExcess = HomePlayerProfile.Player.MaxLives - HomePlayerProfile.Player.Lives;
                if (livesExcess > 0 && item.Amount <= livesExcess)
                {
                    HomePlayerProfile.Player.AddLives(item.Amount);
                }
                else if (livesExcess > 0 && item.Amount > livesExcess)
                {
                    HomePlayerProfile.Player.AddLives(livesExcess);
                    for (int i = 0; i < item.Amount - livesExcess; ++i)
                    {
                        HomePlayerProfile.Messages.AddNewMessage(MessageData.MessageType.ExtraLifeReceived);
                    }
                }
                else
                {
                    // When lives are already at or above the maximum, every life becomes a
                    // message. An Amount of 0 adds nothing.
                    for (int i = 0; i < item.Amount; ++i)
                    {
                        HomePlayerProfile.Messages.AddNewMessage(MessageData.MessageType.ExtraLifeReceived);
                    }
                }
                break;
            case RewardablesData.GivableItem.Type.UnlimitedLifeHour:
                // Amount is multiplied by 3600 (seconds per hour), so 2 becomes 7200. Lives are
                // then refilled.
                HomePlayerProfile.Player.AddUnlimitedLivesTime(item.Amount * 3600);
                HomePlayerProfile.Player.RefillLives();
                break;
            case RewardablesData.GivableItem.Type.RainbowfyPowerUp:
                HomePlayerProfile.Powerup.IncrementPowerUpCount(Rainbowfy.Id, item.Amount);
                break;
            case RewardablesData.GivableItem.Type.CrossClearPowerUp:
                HomePlayerProfile.Powerup.IncrementPowerUpCount(CrossClear.Id, item.Amount);
                break;
            case RewardablesData.GivableItem.Type.MagneticPowerUp:
                HomePlayerProfile.Powerup.IncrementPowerUpCount(MagneticPowerup.Id, item.Amount);
                break;
            // Each of the three power-ups gets the full Amount: an Amount of 2 adds 2 to each, 6
            // in total.
            case RewardablesData.GivableItem.Type.AllPowerUps:
                HomePlayerProfile.Powerup.IncrementPowerUpCount(Rainbowfy.Id, item.Amount);
                HomePlayerProfile.Powerup.IncrementPowerUpCount(CrossClear.Id, item.Amount);
                HomePlayerProfile.Powerup.IncrementPowerUpCount(MagneticPowerup.Id, item.Amount);
                break;
            // BoovMoves
            case RewardablesData.GivableItem.Type.OhBoovMove:
                GiveBoovMove(Character.kOhSpecialAbility, MessageData.MessageType.ExtraOhRefillReceived);
                break;
            case RewardablesData.GivableItem.Type.TipBoovMove:
                GiveBoovMove(Character.kTipSpecialAbility, MessageData.MessageType.ExtraTipRefillReceived);
                break;
            case RewardablesData.GivableItem.Type.SmekBoovMove:
                GiveBoovMove(Character.kSmekSpecialAbility, MessageData.MessageType.ExtraSmekRefillReceived);
                break;
            case RewardablesData.GivableItem.Type.LucyBoovMove:
                GiveBoovMove(Character.kLucySpecialAbility, MessageData.MessageType.ExtraLucyRefillReceived);
                break;
            case RewardablesData.GivableItem.Type.PigBoovMove:
                GiveBoovMove(Character.kPigSpecialAbility, MessageData.MessageType.ExtraPigRefillReceived);
                break;
            // Wheel of smek spin
            case RewardablesData.GivableItem.Type.WheelOfSmekSpin:
                // If a spin is already available, the extra spin becomes an inbox message.
                // Otherwise SetAsAvailable(false) is called.
                if (HomePlayerProfile.WheelOfSmek.IsAvailable())
                    HomePlayerProfile.Messages.AddNewMessage(MessageData.MessageType.ExtraWheelSpinReceived);
                else
                    HomePlayerProfile.WheelOfSmek.SetAsAvailable(false);
                break;
        }

        // Saves after every type, including types matched by no case.
        HomePlayerProfile.Instance.ForcePlayerPrefsSave();

        HomePlayerProfile.Instance.SaveAllOnline(false);
    }
}
