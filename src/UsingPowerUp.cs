/*
 * Teaches the first power-up by having the player activate the power-up in the first HUD slot and
 * then tap a blue Boov. Awake turns off special-move activation and the second and third power-up
 * colliders, dims every Boov, records a blue Boov and makes sure the profile's Rainbowfy FTUE
 * count is not left at zero. Update watches the power-up's state: activation moves the hand and
 * banner to the blue Boov, and a deactivation without use sends the hand back to the power-up.
 * After OnUsed has fired and the Rainbowfy FTUE count reads zero or less, a 1.5 s timer restores
 * the Boovs and colliders and ends the FTUE sequence.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Will show how to use a power-up.
/// </summary>
public class UsingPowerUp : UsingPowerUpBase
{
    private GameObject _halo;
    private PowerUp _powerUp;
    private bool _powerUpUsed;
    private bool _boovsReactivated;

    private Boov _blueBoov;
    /// <summary>
    /// Holds the second and third HUD power-ups, which are passed to ShowHidePowerup each time the
    /// hand returns to the first power-up.
    /// </summary>
    private List<PowerUp> _otherPowerups = new List<PowerUp>();

    private float _endOfFTUEElapsedTime;

    /// <summary>
    /// Properties of the blue Boov.
    /// </summary>
    public Boov BlueBoov
    {
        get
        {
            return _blueBoov;
        }
    }

    /// <summary>
    /// Setup the tutorial.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        LevelManager.Instance.CurrentCharacter.SpecialMoveActivationDisabled = true;

        _powerUp = LevelManager.Instance.PowerUpOneUI.GetComponent<PowerUp>();
        _powerUp.OnUsed += SetPowerUpUsed;

        // A count of 0 is raised to 1. Update ends the tutorial only after the power-up is used
        // and this count reads 0 or less.
        if (HomePlayerProfile.Powerup.GetPowerUpFTUECount(Rainbowfy.Id) < 1)
        {
            HomePlayerProfile.Powerup.IncrementPowerUpFTUECount(Rainbowfy.Id, 1);
        }

        LevelManager.Instance.PowerUpTwoUI.GetComponent<Collider>().enabled = LevelManager.Instance.PowerUpThreeUI.GetComponent<Collider>().enabled = false;

        foreach (LevelObject levelObject in LevelManager.Instance.Objects)
        {
            Boov boov = levelObject as Boov;
            if (boov != null)
            {
                boov.SetAlpha(0.5f);
                if (boov.Color == Boov.Colors.Blue)
                {
                    // If several Boovs are blue, the last one in LevelManager.Instance.Objects is
                    // the one kept.
                    _blueBoov = boov;
                }
            }
        }

        _otherPowerups.Add(GameHUD.Instance.Powerups[1]);
        _otherPowerups.Add(GameHUD.Instance.Powerups[2]);

        PlaceHandOnPowerup();
    }

    /// <summary>
    /// Resets both step flags so Update waits for activation again. This runs at setup and again
    /// each time the power-up is deactivated without being used.
    /// </summary>
    private void PlaceHandOnPowerup()
    {
        LevelManager.Instance.PowerUpTwoUI.GetComponent<Collider>().enabled = LevelManager.Instance.PowerUpThreeUI.GetComponent<Collider>().enabled = false;
        GameHUD.Instance.ShowHidePowerup(_otherPowerups, true);

        _powerUpUsed = false;
        _boovsReactivated = false;

        _blueBoov.SetAlpha(0.5f);

        // A halo is created only when none exists, because PlaceHandOnBoov destroys it and this
        // method can run again after that. Unity's bool check treats a destroyed object as false.
        if (!_halo)
        {
            _halo = Instantiate(Resources.Load("Halo", typeof(GameObject))) as GameObject;
        }

        ShowPointAndClickHand(_powerUp);
        // The halo is parented to the power-up at local z 10, so it stays placed relative to the
        // button.
        _halo.transform.parent = _powerUp.transform;
        _halo.transform.localPosition = new Vector3(0f, 0f, 10f);

        _genericBanner = ShowGenericBanner(
            SellariaLocalization.Instance.GetValue("FTUE_PowerUpReady"),
            SellariaLocalization.Instance.GetValue("FTUE_TapOnTheButtonBelowToActivateIt")
        );
    }

    private void PlaceHandOnBoov()
    {
        Destroy(_halo);

        ShowPointAndClickHand(GetPositionInUICoordinates(_blueBoov), 230f);

        // Setting this flag stops Update's first branch from running again on every frame while
        // the power-up stays activated.
        _boovsReactivated = true;
        _genericBanner.Title = SellariaLocalization.Instance.GetValue("FTUE_TapTheTileToRainbowfy");
        _genericBanner.Description = SellariaLocalization.Instance.GetValue("FTUE_ItWillBecomeARainbow");
    }

    /// <summary>
    /// Remove the event handlers.
    /// </summary>
    private void OnDestroy()
    {
        _powerUp.OnUsed -= SetPowerUpUsed;
    }

    /// <summary>
    /// Progress to next step when conditions are met.
    /// </summary>
    private void Update()
    {
        // The first branch moves the hand to the Boov once per activation. The second branch sends
        // it back only when the power-up is no longer Activated and not in Cooldown, has finished
        // deactivating, was not used, and the hand had already moved.
        if (_powerUp.CurrentState == PowerUp.PowerUpStates.Activated && !_boovsReactivated)
        {
            _blueBoov.SetAlpha(1f);
            PlaceHandOnBoov();

            UnityService<AnalyticsService>.Instance.LogEvent(
                new Analytics.TutorialEvent("19_select_rainbowfy_power-up")
            );
        }
        else if (_powerUp.CurrentState != PowerUp.PowerUpStates.Activated
                && !_powerUpUsed && _boovsReactivated
                && _powerUp.HasFinishDeactivation
                && _powerUp.CurrentState != PowerUp.PowerUpStates.Cooldown)
        {
            PlaceHandOnPowerup();
        }

        // The end timer grows only while both conditions hold. Once the total reaches 1.5 s, the
        // cleanup below runs.
        if (HomePlayerProfile.Powerup.GetPowerUpFTUECount(Rainbowfy.Id) <= 0 && _powerUpUsed)
        {
            _endOfFTUEElapsedTime += Time.deltaTime;

            if (_endOfFTUEElapsedTime >= 1.5f)
            {
                foreach (LevelObject levelObject in LevelManager.Instance.Objects)
                {
                    if (levelObject is Boov)
                    {
                        (levelObject as Boov).SetAlpha(1f);
                    }
                }

                // Turns back on the colliders that Awake and PlaceHandOnPowerup turned off.
                LevelManager.Instance.PowerUpTwoUI.GetComponent<Collider>().enabled = LevelManager.Instance.PowerUpThreeUI.GetComponent<Collider>().enabled = true;
                BannerManager.Instance.HideAllBanners();
                LevelManager.Instance.CurrentCharacter.PlayHappy();
                LevelManager.Instance.EndFTUESequence();
            }
        }
    }

    /// <summary>
    /// Replace the cooldowns.
    /// </summary>
    private void SetPowerUpUsed()
    {
        // Setting this flag blocks Update's return-to-power-up branch and starts the end timer
        // counting.
        _powerUpUsed = true;
        LevelManager.Instance.CurrentCharacter.SpecialMoveActivationDisabled = false;

        DestroyHand();

        GamePlatformServicesManager.Instance.ReportAchievementCounter("Use your first Power-up", 1);
        GamePlatformServicesManager.Instance.SendAchievements();

        UnityService<AnalyticsService>.Instance.LogEvent(
            new Analytics.TutorialEvent("20_use_rainbowfy_power_up")
        );
    }
}
