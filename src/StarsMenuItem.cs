/*
 * One row for an unlockable. UpdateVisual works out whether it is locked, how far the player's
 * stars have progressed and whether it can be claimed, then sets the clip fill, sprites, texts and
 * colours. ClaimItem unlocks it, refreshes the row and raises OnItemClaimed. SetLinkedItem must be
 * called before StarsToUnlock or UpdateVisual.
 */
using UnityEngine;

public class StarsMenuItem : MonoBehaviour
{
	public System.Action<StarsMenuItem> OnItemClaimed;
	public Color LockedColor = Color.white;
	public Color UnlockedColor = Color.white;
    
	public tk2dClippedSprite StarIcon;
	public tk2dClippedSprite StartEmptyIcon;
	public tk2dTextMesh StarsNeeded;
	public tk2dTextMesh ItemCount;
	public tk2dTextMesh Description;
	public tk2dSprite ItemIcon;
	public GameObject ButtonPill;
	public GameObject CheckMark;
	public BoxCollider Collider;

	private RewardablesData.UnlockableItem _linkedItem;

	public int StarsToUnlock { get { return _linkedItem.CollectedStars; } }
	public void SetLinkedItem(RewardablesData.UnlockableItem Item) { _linkedItem = Item; }

	public void UpdateVisual()
	{
		bool locked = !RewardSystemLib.ItemIsUnlocked(_linkedItem);
		// Progress while locked is collected stars over cost, e.g. 12 of 20 gives 0.6; unlocked
		// items count as 1.
		float valueToMax = locked ? (float)HomePlayerProfile.Progression.CollectedStars / (float)_linkedItem.CollectedStars : 1f;

		bool claimMethodShown = UnlockLib.CanItemBeClaimed(_linkedItem);

		ButtonPill.SetActive(claimMethodShown);
		CheckMark.SetActive(claimMethodShown);
		Collider.enabled = claimMethodShown;

		ItemIcon.SetSprite(_linkedItem.SpriteName);
		
		// The full star is clipped to the progress height and the empty star starts there, so
		// together they show one star filled to that fraction.
		StarIcon.clipTopRight = new Vector2(1f, valueToMax);
		StartEmptyIcon.clipBottomLeft = new Vector2(0f, valueToMax);
        // The fill sprite is used only while the item is locked and not yet claimable.
        StarIcon.SetSprite(!claimMethodShown && locked != false ? "StarSmall_Fill" : "StarSmall_Full");
		StarsNeeded.text = SellariaLocalization.Instance.GetFormattedInt(_linkedItem.CollectedStars);

		// A "+" amount is shown only for positive amounts; otherwise the text is blank.
		ItemCount.text = _linkedItem.Amount > 0 ? "+" + SellariaLocalization.Instance.GetFormattedInt(_linkedItem.Amount) : string.Empty;
		
		Description.text = UnlockLib.GetItemName(_linkedItem);
		Description.color = locked ? LockedColor : UnlockedColor;
	}

	void ClaimItem()
	{
		RewardSystemLib.Unlock(_linkedItem, false);
		// Refreshing after the unlock hides the claim button and collider before listeners are
		// told.
		UpdateVisual();

		if(OnItemClaimed != null)
			OnItemClaimed(this);
	}
}
