/*
 * Static rules that decide whether a special offer may be shown and how long it has left. An offer
 * ends either through TimeLimit, in seconds from the time the player profile recorded it as added,
 * or through a fixed EndDate. When both are set, TimeLimit wins. Availability combines level,
 * purchase-count and timing checks with a check that every item in the offer's purchasable can
 * still be given. TimeSpan.MaxValue means there is no end.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SpecialOffersHelper {
	public static bool HasOfferEndTime (SpecialOffersData.SpecialOffer specialOffer) {
		if (specialOffer != null) {
			// A TimeLimit of -1 and an EndDate of DateTime.MinValue both mean unset. A null offer
			// has no end time.
			return specialOffer.TimeLimit > -1 || specialOffer.EndDate != DateTime.MinValue;
		}

		return false;
	}

	public static TimeSpan GetOfferRemainingTime (SpecialOffersData.SpecialOffer specialOffer) {
		TimeSpan remainingTime = TimeSpan.MaxValue;

		if (!HasOfferEndTime(specialOffer))
			return remainingTime;

		DateTime addedTime = HomePlayerProfile.SpecialOffers.GetSpecialOfferAddedTime(specialOffer.Id);
		// An offer not yet recorded as added reports MaxValue, the same as an offer with no end.
		if (addedTime == DateTime.MinValue) {
			return TimeSpan.MaxValue;
		}

		if (specialOffer.TimeLimit > -1) {
			// TimeLimit is counted against UTC. For example, a limit of 3600 with the offer added
			// 20 minutes ago leaves 40 minutes.
			remainingTime = TimeSpan.FromSeconds(specialOffer.TimeLimit) - (DateTime.UtcNow - addedTime);
		} else if (specialOffer.EndDate != DateTime.MinValue) {
			// EndDate is compared with local time, not UTC.
			remainingTime = specialOffer.EndDate - DateTime.Now;
		}

		// Negative values are clamped, so an expired offer reports exactly zero.
		return remainingTime >= TimeSpan.Zero ? remainingTime : TimeSpan.Zero;
	}

	public static bool IsSpecialOfferAvailable (SpecialOffersData.SpecialOffer specialOffer) {
		// A MinimumLevel of 0 or less skips the level check. A PurchaseLimit of -1 means
		// unlimited. For example, a limit of 2 with 2 purchases rejects the offer.
		if (specialOffer.MinimumLevel > 0 &&
		    !HomePlayerProfile.Progression.GetLevelIsCompleted(specialOffer.MinimumLevel, true))
			return false;

		if (specialOffer.PurchaseLimit > -1 &&
		    HomePlayerProfile.SpecialOffers.GetSpecialOfferPurchaseCount(specialOffer.Id) >= specialOffer.PurchaseLimit)
			return false;

		DateTime addedTime = HomePlayerProfile.SpecialOffers.GetSpecialOfferAddedTime(specialOffer.Id);
		// Before the offer is recorded as added, only the StartDate/EndDate window applies, so an
		// offer with only a TimeLimit passes here. Once it is added, the TimeLimit governs if it
		// is set, and otherwise EndDate does.
		if (addedTime == DateTime.MinValue) {
			if (specialOffer.StartDate != DateTime.MinValue && specialOffer.StartDate > DateTime.Now)
				return false;
			if (specialOffer.EndDate != DateTime.MinValue && specialOffer.EndDate <= DateTime.Now)
				return false;
		} else if (specialOffer.TimeLimit > -1) {
			if (addedTime.AddSeconds(specialOffer.TimeLimit) <= DateTime.UtcNow)
				return false;
		} else if (specialOffer.EndDate != DateTime.MinValue && specialOffer.EndDate <= DateTime.Now) {
			return false;
		}

		if (!CanDeliverSpecialOffer(specialOffer))
			return false;

		return true;
	}

	/// <summary>
	/// Returns false as soon as any offer points at an IAP purchasable for which the store has no
	/// item info yet. Offers without a purchasable id, or with non-IAP purchasables, never block.
	/// An empty list returns true.
	/// </summary>
	public static bool AreIAPSpecialOffersLoaded (List<SpecialOffersData.SpecialOffer> specialOffers) {
		for (int i = 0; i < specialOffers.Count; i++)
		{
			SpecialOffersData.SpecialOffer specialOffer = specialOffers[i];
			if (!string.IsNullOrEmpty(specialOffer.PurchasableId))
			{
				PurchasablesData.BasePurchasable purchasable = Database.Instance.PurchasablesData.GetPurchasableById(specialOffer.PurchasableId);
				if (purchasable != null && purchasable is PurchasablesData.IAPPurchasable &&
				    InAppPurchasesManager.Instance.GetItemInfo(specialOffer.PurchasableId) == null)
				    return false;
			}
		}

		return true;
	}

	private static bool CanDeliverSpecialOffer (SpecialOffersData.SpecialOffer specialOffer) {
		// An offer with no purchasable id, or an id not found in the database, can never be
		// delivered. A purchasable with no items passes.
		if (string.IsNullOrEmpty(specialOffer.PurchasableId))
			return false;

		PurchasablesData.BasePurchasable offerPurchasable = Database.Instance.PurchasablesData.GetPurchasableById(specialOffer.PurchasableId);
		if (offerPurchasable == null)
			return false;

		for (int i = 0; i < offerPurchasable.Items.Count; i++) {
			if (!CanDeliverSpecialOfferItem(offerPurchasable.Items[i]))
				return false;
		}

		return true;
	}
	
	private static bool CanDeliverSpecialOfferItem (PurchasablesData.PurchasableItem item) {

		// Coins and lives are always deliverable. One-time grants such as the life extension and
		// the characters are deliverable only while the player does not yet own them. Power-ups
		// need to be unlocked, and unlimited lives depend on the AB test. The listed in-level
		// items and any unlisted type are refused.
		switch (item.Type) {
		case PurchasablesData.PurchasableItemType.Coin:
		case PurchasablesData.PurchasableItemType.Life:
			return true;
		case PurchasablesData.PurchasableItemType.LifeExtension:
			return !HomePlayerProfile.Player.MaxLivesExtended;

		case PurchasablesData.PurchasableItemType.UnlimitedLifeHour:
			return Database.Instance.ABTestingData.IsFeatureEnabled(ABTestingData.ABTestedFeatures.UnlimitedLives);

		case PurchasablesData.PurchasableItemType.RainbowfyPowerUp:
			return HomePlayerProfile.Powerup.IsPowerUpUnlocked(Rainbowfy.Id);

		case PurchasablesData.PurchasableItemType.CrossClearPowerUp:
			return HomePlayerProfile.Powerup.IsPowerUpUnlocked(CrossClear.Id);

		case PurchasablesData.PurchasableItemType.MagneticPowerUp:
			return HomePlayerProfile.Powerup.IsPowerUpUnlocked(MagneticPowerup.Id);
					
		case PurchasablesData.PurchasableItemType.UnlockProgressionGate:
			return HomePlayerProfile.Progression.ProgressionGate;
		
		case PurchasablesData.PurchasableItemType.Tip:
			return !HomePlayerProfile.Characters.IsCharacterUnlocked(Character.kTip);
			
		case PurchasablesData.PurchasableItemType.Smek:
			return !HomePlayerProfile.Characters.IsCharacterUnlocked(Character.kSmek);
		
		case PurchasablesData.PurchasableItemType.Lucy:
			return !HomePlayerProfile.Characters.IsCharacterUnlocked(Character.kLucy);

		case PurchasablesData.PurchasableItemType.Move:
		case PurchasablesData.PurchasableItemType.Time:
		case PurchasablesData.PurchasableItemType.SpawnRainbowsBooster:
		case PurchasablesData.PurchasableItemType.BoovPowerBooster:
		case PurchasablesData.PurchasableItemType.CharacterMoveRefill:
			return false;
		default:
			return false;
		}

	}
}
