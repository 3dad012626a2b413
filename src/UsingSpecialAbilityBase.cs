/*
 * Base for special-ability tutorial steps. Matching is blocked from Awake until EndTutorial runs.
 * Each frame, Update spawns at most one boov while the level wants more, tinting it with the last
 * alpha set, so new boovs match the current dimming. Subclasses wait on _initialSpawningDone for
 * the board to fill.
 */
using UnityEngine;

public class UsingSpecialAbilityBase : FTUEGameplaySequenceBase {
	GameObject _haloCharacter;
	Transform _haloCharacterTransform;
	protected bool _initialSpawningDone = false;
	float _boovAlpha = 1f;
	
	protected virtual void Awake() {		
		LevelManager.Instance.PreventMatching = true;
	}

	protected virtual void EndTutorial() {
		LevelManager.Instance.PreventMatching = false;
	}

	protected void CreateHaloCharacter() {
		_haloCharacter = Instantiate(Resources.Load("HaloCharacter", typeof(GameObject))) as GameObject;
		_haloCharacterTransform = _haloCharacter.transform;
		// The halo character sits 10 units further along z than the character parent.
		_haloCharacterTransform.position = LevelManager.Instance.CharacterTransformParent.position + new Vector3(0, 0, 10);
	}

	protected void DestroyHaloCharacter() {
		if(_haloCharacter) {
			Destroy(_haloCharacter);
			_haloCharacter = null;
			_haloCharacterTransform = null;
		}
	}
	
	protected Vector3 GetBellyPositionInUI() {
		// Converts the body's world position to a screen point through the character camera, then
		// to a world point under the UI camera, so UI hands can point at the belly.
		Vector3 screenPosition = LevelManager.Instance.CharacterCamera.WorldToScreenPoint(LevelManager.Instance.CurrentCharacter.ButtonIdleBody.transform.position);
		return LevelManager.Instance.UICamera.ScreenToWorldPoint(screenPosition);
	}

	protected void SetBoovAlpha(float alpha) {
		_boovAlpha = alpha;
		foreach(var levelObject in LevelManager.Instance.Objects) {
			var boov = levelObject as Boov;
			
			if(boov != null) {
				boov.SetAlpha(alpha);
			}
		}
	}

	protected virtual void Update() {
		if(LevelManager.Instance.MustSpawnMoreBoovs()) {
			var boov = LevelManager.Instance.SpawnBoov(false);
			if(boov != null) {
				boov.SetAlpha(_boovAlpha);
			}
		} else if(!_initialSpawningDone) {
			_initialSpawningDone = true;
		}
	}
}
