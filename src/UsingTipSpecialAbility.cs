/*
 * Teaches the Tip character's special ability. Awake blocks the move and hooks the character's
 * ready and ability-used events. Once the base has finished its initial spawning, Update enables
 * the move and points a hand at the belly. While waiting, the character cheers every three
 * seconds. The ready event switches the banner and restores boov alpha, and using the ability ends
 * the tutorial after 1.5 seconds.
 */
using System.Collections;
using UnityEngine;

public class UsingTipSpecialAbility : UsingSpecialAbilityBase {
	
	Tip _tip;
	float _cheeringTimer;
	bool _boovMoveSelected;
	bool _tapOnTheScreenBannerShown;
	bool _initialBannerAndHandSet;
	
	protected override void Awake() {
		base.Awake();
		// The current character must be a Tip; as yields null otherwise.
		_tip = LevelManager.Instance.CurrentCharacter as Tip;
		_tip.OnCharacterReady += CharacterReady;
		_tip.OnSpecialAbilityUsed += EndTutorial;
		_tip.SpecialMoveActivationDisabled = true;
	}
	
	void OnDestroy() {
		// Unhooks both handlers so the character no longer calls into this destroyed tutorial.
		_tip.OnCharacterReady -= CharacterReady;
		_tip.OnSpecialAbilityUsed -= EndTutorial;
	}

	void Start() {
		CreateHaloCharacter();
		LevelManager.Instance.CurrentCharacter.RefillSpecialMove();
		LevelManager.Instance.CurrentCharacter.PlayCheering();
		HideAllPowerups();
	}

	protected override void Update() {
		base.Update();
		if(_initialSpawningDone && !_initialBannerAndHandSet) {
			_tip.SpecialMoveActivationDisabled = false;
			ShowGenericBanner("FTUE_TipsAbility".Localize(), "FTUE_TapTip".Localize());
			ShowPointAndClickHand(GetBellyPositionInUI(), 150);
			_initialBannerAndHandSet = true;
		}
		
		if(!_boovMoveSelected) {
			_cheeringTimer += Time.deltaTime;
			// The timer accumulates frame time and resets after each cheer, so cheers come just
			// over three seconds apart.
			if(_cheeringTimer > 3f) {
				LevelManager.Instance.CurrentCharacter.PlayCheering();
				_cheeringTimer = 0f;
			}
		} else if(!_tapOnTheScreenBannerShown) {
			ShowGenericBanner("FTUE_TipsAbility".Localize(), "FTUE_TimeTapToChangeColors".Localize());
			_tapOnTheScreenBannerShown = true;
			DestroyHand();
			SetBoovAlpha(1f);
		}
	}

	protected override void EndTutorial() {
		StartCoroutine(CoroutineEndTutorial());
	}

	IEnumerator CoroutineEndTutorial() {
		// The 1.5 second wait also delays re-enabling matching and ending the sequence.
		yield return new WaitForSeconds(1.5f);
		base.EndTutorial();
		BannerManager.Instance.HideAllBanners();
		LevelManager.Instance.CurrentCharacter.RefillSpecialMove();
		LevelManager.Instance.EndFTUESequence();
		ShowAllPowerups();
	}

	void CharacterReady() {
		_boovMoveSelected = true;
		DestroyHaloCharacter();
	}
}
