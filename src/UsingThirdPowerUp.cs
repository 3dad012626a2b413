/*
 * Runs the magnetic power-up tutorial on the third power-up slot. Awake gathers the tutorial's
 * child boovs. Start disables the colliders of the first two power-ups, blocks spawning and power
 * boovs, and points a hand and halo at the third. Update keeps matching blocked until the power-up
 * is activated, then guides a match across the purple boovs; if it deactivates unused, the first
 * prompt returns. The step ends once every gathered boov has been recycled, restoring the level's
 * settings.
 */
using System.Collections.Generic;
using UnityEngine;
using Analytics;

public class UsingThirdPowerUp : UsingPowerUpBase {

	GameObject _halo;
    PowerUp _powerUp;
    /// <summary>
    /// Child boovs still on the board; emptying this list ends the tutorial.
    /// </summary>
    List<Boov> _boovsInTutorial = new List<Boov>();
    List<PowerUp> _otherPowerups = new List<PowerUp>();
    /// <summary>
    /// Update reads entries 0 and 2, so the children must include at least three purple boovs.
    /// </summary>
    List<Boov> _purpleBoovsInTutorial = new List<Boov>();

    bool _powerUpActivated;
    bool _powerUpUsed;
    bool _canEndTutorial;
	
	protected override void Awake() {
		base.Awake();
		LevelManager.Instance.CurrentCharacter.SpecialMoveActivationDisabled = true;

        Boov[] boovs = gameObject.GetComponentsInChildren<Boov>();
        foreach (Boov boov in boovs) {
            _boovsInTutorial.Add(boov);
            // Subscribed once per boov; CleanKinematic removes its own handler, so each boov is
            // counted once.
            boov.OnBoovRecycled += CleanKinematic;
            if (boov.Color == Boov.Colors.Purple) {
                _purpleBoovsInTutorial.Add(boov);
            }
        }
	}

    void Start() {
        _powerUp = LevelManager.Instance.PowerUpThreeUI.GetComponent<PowerUp>();
        _powerUp.OnUsed += PowerUpUsed;

        // Raises the magnetic power-up's tutorial count to at least one and leaves higher counts
        // as they are.
        if (HomePlayerProfile.Powerup.GetPowerUpFTUECount(MagneticPowerup.Id) < 1) {
            HomePlayerProfile.Powerup.IncrementPowerUpFTUECount(MagneticPowerup.Id, 1);
        }

		LevelManager.Instance.PowerUpOneUI.GetComponent<Collider>().enabled = false;
		LevelManager.Instance.PowerUpTwoUI.GetComponent<Collider>().enabled = false;

        SetHandAndHalo();
		LevelManager.Instance.MinimumMatchCount = 3;
        LevelManager.Instance.PreventPowerBoov = true;
        LevelManager.Instance.PreventSpawning = true;
		
        _genericBanner = ShowGenericBanner(SellariaLocalization.Instance.GetValue("FTUE_PowerUpReady"), SellariaLocalization.Instance.GetValue("FTUE_ActivateTheMagneticMatchAbility"));
        _otherPowerups.Add(GameHUD.Instance.Powerups[0]);
        _otherPowerups.Add(GameHUD.Instance.Powerups[1]);
        GameHUD.Instance.ShowHidePowerup(_otherPowerups, true);
	}

    void Update() {
        if (_powerUp.CurrentState != PowerUp.PowerUpStates.Activated) {
            // Set every frame, so matching stays off until activation, including after a
            // deactivation.
            LevelManager.Instance.PreventMatching = true;
            if (_powerUpUsed == false) {
				if (_powerUpActivated == true) {
					// Activated earlier but not used: once deactivation has finished outside
					// cooldown, the player turned it off, so the first prompt and locked colliders
					// come back.
					if (_powerUp.HasFinishDeactivation && _powerUp.CurrentState != PowerUp.PowerUpStates.Cooldown) {
                    	_powerUpActivated = false;
						SetHandAndHalo();
                    	_genericBanner.Title = SellariaLocalization.Instance.GetValue("FTUE_PowerUpReady");
                    	_genericBanner.Description = SellariaLocalization.Instance.GetValue("FTUE_ActivateTheMagneticMatchAbility");
                    	LevelManager.Instance.PowerUpOneUI.GetComponent<Collider>().enabled = false;
                    	LevelManager.Instance.PowerUpTwoUI.GetComponent<Collider>().enabled = false;
					}
                }
            }
        } else if (_powerUpActivated == false) {
            if (_halo != null) {
                Destroy(_halo);
            }
            // The hand slides from the first purple boov to the third.
            SlideHand(GetPositionInUICoordinates(_purpleBoovsInTutorial[0]), GetPositionInUICoordinates(_purpleBoovsInTutorial[2]), 315);
			
			_genericBanner.Title = SellariaLocalization.Instance.GetValue("FTUE_DrawAMatch");
			_genericBanner.Description = SellariaLocalization.Instance.GetValue("FTUE_AndClearMore");
            LevelManager.Instance.PreventMatching = false;
            _powerUpActivated = true;
            UnityService<AnalyticsService>.Instance.LogEvent(new TutorialEvent("29_select_magnetic_match_power_up"));
        }

        // Runs every frame once set, re-enabling the other power-ups and restoring spawning, power
        // boovs and matching before ending the sequence.
        if (_canEndTutorial) {
            if (_halo != null) {
                Destroy(_halo);
            }
            DestroyHand();
			LevelManager.Instance.PowerUpOneUI.GetComponent<Collider>().enabled = true;
			LevelManager.Instance.PowerUpTwoUI.GetComponent<Collider>().enabled = true;
            LevelManager.Instance.MinimumMatchCount = 3;
            LevelManager.Instance.PreventMatching = false;
            LevelManager.Instance.PreventPowerBoov = false;
            LevelManager.Instance.PreventSpawning = false;
            BannerManager.Instance.HideAllBanners();
			LevelManager.Instance.EndFTUESequence();
		}
	}

    void SetHandAndHalo() {
        ShowPointAndClickHand(_powerUp);
        // Creates a new halo on each call. The restore path needs _powerUpActivated, which is set
        // only where the previous halo is destroyed.
        _halo = Instantiate(Resources.Load("Halo", typeof(GameObject))) as GameObject;
        // Parented to the power-up so it follows it, 10 units along z.
        _halo.transform.parent = _powerUp.CachedTransform;
        _halo.transform.localPosition = new Vector3(0, 0, 10);
    }

    void PowerUpUsed() {
        _powerUpUsed = true;
        DestroyHand();
		LevelManager.Instance.CurrentCharacter.SpecialMoveActivationDisabled = false;
		BannerManager.Instance.HideAllBanners();
        UnityService<AnalyticsService>.Instance.LogEvent(new TutorialEvent("30_use_magnetic_match_power_up"));
    }

    /// <summary>
    /// Called as each tutorial boov is recycled. It unhooks itself, makes the boov's rigidbody
    /// non-kinematic and, when the last boov goes, flags Update to end the tutorial.
    /// </summary>
    void CleanKinematic(Boov boov) {
        boov.OnBoovRecycled -= CleanKinematic;
        boov.CachedRigidBody.isKinematic = false;
        _boovsInTutorial.Remove(boov);
        if (_boovsInTutorial.Count == 0) {
            _canEndTutorial = true;
        }
    }
}
