/*
 * Carousel entry for a character whose lock state and description come from the player profile,
 * the rewardables database and localization. A character named as CharacterToForce always shows as
 * locked. The description chooses, in order: no text, a fixed coming-soon text, the character's
 * unlock requirement, its special move's unlock requirement, or the special move's description.
 */
using System;
using UnityEngine;

public class CharacterCarouselItem : CarouselItem {
    public string CharacterId;
    public string SpecialMoveId;

    public override bool IsUnlocked() {
        if (HomePlayerProfile.Progression.CharacterToForce == this.CharacterId) {
            return false;
        }

        return HomePlayerProfile.Characters.IsCharacterUnlocked(this.CharacterId);
    }

    private bool IsSpecialMoveUnlocked() {
        return HomePlayerProfile.BoovMoves.IsBoovMoveUnlocked(this.SpecialMoveId);
    }

    private string GetUnlockableDescription(string id) {
        string lockedTextKey = "CharacterSelect_" + id + "_LockedText";
        RewardablesData.UnlockableItem unlockableItem = Database.Instance.RewardablesData.GetUnlockableItemByName(id);
        if (unlockableItem != null) {
            if (!String.IsNullOrEmpty(unlockableItem.LevelNumber)) {
                return string.Format(SellariaLocalization.Instance.GetValue(lockedTextKey), unlockableItem.LevelNumber);
            }

            if (unlockableItem.CollectedStars > 0) {
                // The remaining star count never goes negative. A requirement of 30 with 25
                // collected gives 5, and with 40 collected it gives 0.
                int count = Math.Max(0, unlockableItem.CollectedStars - HomePlayerProfile.Progression.CollectedStars);
                // A count of 0 or more than 1 uses the "_Multiple" key, and exactly 1 uses the
                // base key.
                return string.Format(SellariaLocalization.Instance.GetValue(lockedTextKey + (count > 1 || count == 0 ? "_Multiple" : string.Empty)), count);
            }
        }

        // Used when no item is found, or when the item sets neither a level nor a star
        // requirement; the text is then returned unformatted.
        return SellariaLocalization.Instance.GetValue(lockedTextKey);
    }

    public override string GetDescriptionText() {
        // Returns null here rather than an empty string, so callers must handle null.
        if (this.CharacterId == "Oh" && !this.IsSpecialMoveUnlocked()) {
            return null;
        }

        if (this.CharacterId == "ComingSoon") {
            return SellariaLocalization.Instance.GetValue("CharacterSelect_ComingSoon");
        }

        if (this.IsUnlocked() == false) {
            return this.GetUnlockableDescription(this.CharacterId);
        }

        if (!String.IsNullOrEmpty(this.SpecialMoveId) && !this.IsSpecialMoveUnlocked()) {
            return this.GetUnlockableDescription(this.SpecialMoveId);
        }

        return SellariaLocalization.Instance.GetValue("UnlockSystem_BoovMoveDescription" + this.SpecialMoveId);
    }
}
