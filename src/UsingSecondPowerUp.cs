/*
 * Teaches the power-up in the second HUD slot, with its FTUE count keyed by CrossClear.Id. Start
 * turns off the first and third power-up colliders, stops spawning and special-move activation,
 * puts a halo on the power-up and points a hand at it, passes the other two power-ups to
 * ShowHidePowerup, and picks the last Boov in the level objects as the tile to tap. Update moves
 * the hand and banner to that Boov when the power-up becomes Activated, and back to the power-up
 * if it is deactivated without use. OnUsed calls PowerUpUsed, which hides the banners and starts a
 * 1.5 s coroutine that restores the colliders and spawning and ends the FTUE sequence.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Will show to the player how to use a power-up.
/// </summary>
public class UsingSecondPowerUp : UsingPowerUpBase
{
    private GameObject _halo;
    private PowerUp _powerUp;
    private bool _powerUpActivated;
    private bool _powerUpUsed;
    private Boov _boovToClear;

    private List<PowerUp> _otherPowerups = new List<PowerUp>();

    /// <summary>
    /// Setup the tutorial.
    /// </summary>
    private void Start()
    {
        _powerUp = LevelManager.Instance.PowerUpTwoUI.GetComponent<PowerUp>();
        _powerUp.OnUsed += PowerUpUsed;

        // A count of 0 is raised to 1, the same way UsingPowerUp handles the Rainbowfy count.
        if (HomePlayerProfile.Powerup.GetPowerUpFTUECount(CrossClear.Id) < 1)
        {
            HomePlayerProfile.Powerup.IncrementPowerUpFTUECount(CrossClear.Id, 1);
        }

        LevelManager.Instance.PowerUpOneUI.GetComponent<Collider>().enabled = LevelManager.Instance.PowerUpThreeUI.GetComponent<Collider>().enabled = false;

        // Spawning and special-move activation are blocked while the tutorial runs. PowerUpUsed
        // re-enables activation, and WaitAndEndFTUE re-enables spawning.
        LevelManager.Instance.PreventSpawning = true;
        LevelManager.Instance.CurrentCharacter.SpecialMoveActivationDisabled = true;

        ShowPointAndClickHand(_powerUp);
        _halo = Instantiate(Resources.Load("Halo", typeof(GameObject))) as GameObject;
        _halo.transform.parent = _powerUp.CachedTransform;
        _halo.transform.localPosition = new Vector3(0f, 0f, 10f);

        _genericBanner = ShowGenericBanner(
            SellariaLocalization.Instance.GetValue("FTUE_PowerUpReady"),
            SellariaLocalization.Instance.GetValue("FTUE_ActivateTheCrossBlastAbility")
        );

        _otherPowerups.Add(GameHUD.Instance.Powerups[0]);
        _otherPowerups.Add(GameHUD.Instance.Powerups[2]);

        GameHUD.Instance.ShowHidePowerup(_otherPowerups, true);

        // There is no colour filter here: the last Boov in LevelManager.Instance.Objects becomes
        // the target, and if there is none the field stays null.
        foreach (LevelObject levelObject in LevelManager.Instance.Objects)
        {
            Boov boov = levelObject as Boov;
            if (boov != null)
            {
                _boovToClear = boov;
            }
        }
    }

    /// <summary>
    /// Remove the event handlers.
    /// </summary>
    private void OnDestroy()
    {
        _powerUp.OnUsed -= PowerUpUsed;
    }

    /// <summary>
    /// Progress to next step when conditions are met.
    /// </summary>
    private void Update()
    {
        if (_powerUp.CurrentState == PowerUp.PowerUpStates.Activated && !_powerUpActivated)
        {
            // The halo is destroyed only here. The return branch below does not create it again.
            Destroy(_halo);

            _genericBanner.Title = SellariaLocalization.Instance.GetValue("FTUE_TapTheTile");

            _genericBanner.Description = SellariaLocalization.Instance.GetValue("FTUE_ToCreateACrossBlast");

            _powerUpActivated = true;

            ShowPointAndClickHand(GetPositionInUICoordinates(_boovToClear), 230f);

            UnityService<AnalyticsService>.Instance.LogEvent(
                new Analytics.TutorialEvent("27_select_cross_clear_power_up")
            );
        }
        else if (_powerUp.CurrentState != PowerUp.PowerUpStates.Activated
                && !_powerUpUsed && _powerUpActivated
                && _powerUp.HasFinishDeactivation
                && _powerUp.CurrentState != PowerUp.PowerUpStates.Cooldown)
        {
            // Clearing _powerUpActivated lets the first branch fire again on the next activation.
            ShowPointAndClickHand(_powerUp);
            _powerUpActivated = false;
            _genericBanner.Title = SellariaLocalization.Instance.GetValue("FTUE_PowerUpReady");
            _genericBanner.Description = SellariaLocalization.Instance.GetValue("FTUE_ActivateTheCrossBlastAbility");
            GameHUD.Instance.ShowHidePowerup(_otherPowerups, true);
        }
    }

    /// <summary>
    /// Waits and end tutorial.
    /// </summary>
    /// <returns>The and end FTUE.</returns>
    private IEnumerator WaitAndEndFTUE()
    {
        // Cleanup waits 1.5 s after the use. Banners are hidden in PowerUpUsed and again here.
        yield return new WaitForSeconds(1.5f);

        BannerManager.Instance.HideAllBanners();

        LevelManager.Instance.PowerUpOneUI.GetComponent<Collider>().enabled = LevelManager.Instance.PowerUpThreeUI.GetComponent<Collider>().enabled = true;
        LevelManager.Instance.PreventSpawning = false;
        LevelManager.Instance.EndFTUESequence();
    }

    /// <summary>
    /// Replace the cooldown.
    /// </summary>
    private void PowerUpUsed()
    {
        DestroyHand();
        // Once this is set, Update will not send the hand back to the power-up after it
        // deactivates.
        _powerUpUsed = true;

        BannerManager.Instance.HideAllBanners();

        LevelManager.Instance.CurrentCharacter.SpecialMoveActivationDisabled = false;
        LevelManager.Instance.CurrentCharacter.PlayHappy();

        UnityService<AnalyticsService>.Instance.LogEvent(
            new Analytics.TutorialEvent("28_use_cross_clear_power_up")
        );

        StartCoroutine(WaitAndEndFTUE());
    }
}
