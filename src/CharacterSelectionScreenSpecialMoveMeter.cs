/*
 * Shows one character's special-move charge on a carousel item, polled every frame from BoovMoves.
 * The meter is visible only while the item's lock icon is inactive and the move is unlocked. The
 * fill is a clipped sprite whose top edge follows the ratio, and it switches to the on sprite when
 * full.
 */
using UnityEngine;

public class CharacterSelectionScreenSpecialMoveMeter : MonoBehaviour
{
	/// <summary>
	/// Member names are passed through ToString to look up the ability id, so renaming a member
	/// changes the lookup.
	/// </summary>
	public enum Character
	{
		None,
		Oh,
		Tip,
		Smek,
		Lucy,
		Pig
	}

	public GameObject Meter;

	public tk2dClippedSprite Sprite;

	public Character CharacterName;

	private GameObject _cachedCarouselItemLockIconGameObject;

	/// <summary>
	/// Starts at -1 so the first UpdateRatio call redraws, unless the ratio is itself -1.
	/// </summary>
	private float _previousSpecialMoveRatio = -1f;

	private void Awake()
	{
		// Needs a CharacterCarouselItem parent with a LockIcon; without one, Awake throws.
		_cachedCarouselItemLockIconGameObject = GetComponentInParent<CharacterCarouselItem>().LockIcon.gameObject;
		UpdateVisibility();
		UpdateRatio();
	}

	private void Update()
	{
		UpdateVisibility();
		UpdateRatio();
	}

	private void UpdateVisibility()
	{
		bool showMeter = !_cachedCarouselItemLockIconGameObject.activeSelf && HomePlayerProfile.BoovMoves.IsBoovMoveUnlocked(GetSpecialMoveName());
		// SetActive is called only when the state changes.
		if (showMeter && !Meter.activeSelf)
		{
			Meter.SetActive(value: true);
		}
		else if (!showMeter && Meter.activeSelf)
		{
			Meter.SetActive(value: false);
		}
	}

	private string GetSpecialMoveName()
	{
		return global::Character.GetSpecialAbilityIdForCharacter(CharacterName.ToString());
	}

	private void UpdateRatio()
	{
		float boovMoveRatio = HomePlayerProfile.BoovMoves.GetBoovMoveRatio(GetSpecialMoveName());
		if (_previousSpecialMoveRatio != boovMoveRatio)
		{
			_previousSpecialMoveRatio = boovMoveRatio;
			// Full means the ratio times 100 rounds up to 100: 0.995 gives 99.5, which becomes 100
			// and shows AbilityOn, while 0.985 gives 99 and stays off.
			Sprite.SetSprite((!(Mathf.CeilToInt(boovMoveRatio * 100f) == 100)) ? "AbilityOff" : "AbilityOn");
			// The top edge is clipped at the ratio, so 0.5 shows the lower half.
			Sprite.clipTopRight = new Vector2(1f, boovMoveRatio);
		}
	}
}
