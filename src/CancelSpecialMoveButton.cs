using UnityEngine;

/// <summary>
/// HUD button shown while a character's special move is armed; a tap (the tk2d OnClick message)
/// cancels the move. The character eases it in and out through Animator.
/// </summary>
public class CancelSpecialMoveButton : MonoBehaviour
{
	private static CancelSpecialMoveButton _sInstance;

	public EaseInEaseOutAnimator Animator;

	public static CancelSpecialMoveButton Instance
	{
		get { return _sInstance; }
	}

	void Awake()
	{
		_sInstance = this;
	}

	void OnDestroy()
	{
		if (_sInstance == this)
		{
			_sInstance = null;
		}
	}

	private void OnClick()
	{
		Character character = LevelManager.Instance.CurrentCharacter;
		if (character != null && character.IsSpecialActivated)
		{
			character.CancelSpecialMove();
		}
	}
}
