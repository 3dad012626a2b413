/*
 * Guides the player through Lucy's special ability in three steps tracked by _currentStep. Start
 * refills the special move, puts a halo on the character, dims the Boovs and points a hand at the
 * character. Update replays the cheer every 3 s until the character's OnCharacterReady moves the
 * step to TapOnScreen. When OnSpecialAbilityUsed fires, the power-ups are scanned for one with a
 * positive ephemeral count: if one is found, a hand points at it and any tap after a 0.1 s delay
 * ends the tutorial, otherwise the tutorial ends straight away. Ending waits 2 s, then restores
 * Boov alpha, power-up colliders and visibility and ends the FTUE sequence.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Will show to the player how to use Lucy's Special ability.
/// </summary>
public class UsingLucySpecialAbility : UsingSpecialAbilityBase
{
    /// <summary>
    /// These are the steps for the FTUE of the Lucy Special Ability.
    /// </summary>
    private enum FTUESteps
    {
        BoovMoveSelection,
        TapOnScreen,
        ShowingPowerUp
    }

    private FTUESteps _currentStep;
    private Lucy _lucy;
    private float _cheeringTimer;
    private bool _powerUpShownForTimeLapse;
    private bool _waitForSecondsDone;
    /// <summary>
    /// Awake fills this with every HUD power-up, in the order of GameHUD.Instance.Powerups.
    /// </summary>
    private List<PowerUp> _powerUps = new List<PowerUp>();
    /// <summary>
    /// Stays null until SpecialAbilityUsed builds it, which is why CoroutineEndTutorial checks it
    /// before use.
    /// </summary>
    private List<PowerUp> _otherPowerUps;

    /// <summary>
    /// Setup the Sequence.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        _currentStep = FTUESteps.BoovMoveSelection;

        for (int i = 0; i < GameHUD.Instance.Powerups.Length; i++)
        {
            _powerUps.Add(GameHUD.Instance.Powerups[i]);
        }

        // Every power-up is passed with true here. Later the power-up to be tapped is passed false
        // and the rest true, and the end of the tutorial passes the rest with false.
        GameHUD.Instance.ShowHidePowerup(_powerUps, true);

        _lucy = LevelManager.Instance.CurrentCharacter as Lucy;
        _lucy.OnCharacterReady += CharacterReady;
        _lucy.OnSpecialAbilityUsed += SpecialAbilityUsed;
    }

    /// <summary>
    /// Unbind the events.
    /// </summary>
    private void OnDestroy()
    {
        _lucy.OnCharacterReady -= CharacterReady;
        _lucy.OnSpecialAbilityUsed -= SpecialAbilityUsed;
    }

    /// <summary>
    /// Initialize the first parts.
    /// </summary>
    private void Start()
    {
        CreateHaloCharacter();
        SetBoovAlpha(0.5f);

        LevelManager.Instance.CurrentCharacter.RefillSpecialMove();
        ShowGenericBanner(
            "FTUE_LucysAbility".Localize(),
            "FTUE_TapLucy".Localize()
        );

        LevelManager.Instance.CurrentCharacter.PlayCheering();
        ShowPointAndClickHand(GetBellyPositionInUI(), 150f);
        HideAllPowerups();
    }

    /// <summary>
    /// Launch the cheering loop, progress the tutorial and destroy the point and click hand.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        switch (_currentStep)
        {
            case FTUESteps.BoovMoveSelection:
                // While waiting for the character tap, the cheer repeats roughly every 3 s. The
                // timer resets to 0 rather than subtracting 3.
                _cheeringTimer += Time.deltaTime;
                if (_cheeringTimer > 3f)
                {
                    LevelManager.Instance.CurrentCharacter.PlayCheering();
                    _cheeringTimer = 0;
                }

                break;

            // This case runs on every frame while the step is TapOnScreen, so the banner is shown
            // and DestroyHand is called repeatedly. Only SpecialAbilityUsed moves the step on from
            // here.
            case FTUESteps.TapOnScreen:
                ShowGenericBanner(
                    "FTUE_LucysAbility".Localize(),
                    "FTUE_TapToReshuffle".Localize()
                );
                DestroyHand();

                break;

            case FTUESteps.ShowingPowerUp:
                // Taps are ignored until the 0.1 s coroutine started in SpecialAbilityUsed sets
                // _waitForSecondsDone. After that, any left-button release ends the tutorial,
                // wherever it lands.
                if (_waitForSecondsDone)
                {
                    if (Input.GetMouseButtonUp(0))
                    {
                        EndTutorial();
                        DestroyHand();
                    }
                }

                break;
        }
    }

    /// <summary>
    /// Progress to next tutorial step.
    /// </summary>
    private void SpecialAbilityUsed()
    {
        // Unsubscribing at once keeps a second ability use from rebuilding the lists or restarting
        // the step. The later removal in OnDestroy does nothing for a handler that is no longer
        // attached.
        _lucy.OnSpecialAbilityUsed -= SpecialAbilityUsed;

        PowerUp oneUsedPowerUp = null;
        _otherPowerUps = new List<PowerUp>();

        // If several power-ups have a positive ephemeral count, the last one wins and the earlier
        // ones end up in neither list. For example, counts [0, 2, 1] pick index 2, and
        // _otherPowerUps holds only index 0.
        for (int i = 0; i < _powerUps.Count; i++)
        {
            if (LevelManager.Instance.GetEphemeralPowerUpCount(_powerUps[i].Id) > 0)
            {
                oneUsedPowerUp = _powerUps[i];
            }
            else
            {
                _otherPowerUps.Add(_powerUps[i]);
            }
        }

        if (oneUsedPowerUp != null)
        {
            ShowGenericBanner(
                "FTUE_LucysAbility".Localize(),
                "FTUE_TapToStartLevel".Localize()
            );
            ShowPointAndClickHand(GameHUD.Instance.GetPowerupNormalPosition(oneUsedPowerUp), 45f);
            // A chained assignment turns off all three power-up colliders, so the highlighted
            // power-up cannot be triggered. The tap that ends this step is read from Input in
            // Update instead.
            LevelManager.Instance.PowerUpOneUI.GetComponent<Collider>().enabled =
                LevelManager.Instance.PowerUpThreeUI.GetComponent<Collider>().enabled =
                LevelManager.Instance.PowerUpTwoUI.GetComponent<Collider>().enabled =
                false;

            GameHUD.Instance.ShowHidePowerup(
                new List<PowerUp>(new PowerUp[] { oneUsedPowerUp }),
                false
            );

            GameHUD.Instance.ShowHidePowerup(_otherPowerUps, true);

            // Reset before the coroutine starts so that taps in the first 0.1 s of the
            // ShowingPowerUp step are ignored.
            _waitForSecondsDone = false;
            StartCoroutine(WaitForSeconds());
            _currentStep = FTUESteps.ShowingPowerUp;
        }
        else
        {
            EndTutorial();
        }
    }

    /// <summary>
    /// Waits for seconds.
    /// </summary>
    /// <returns>The for seconds.</returns>
    private IEnumerator WaitForSeconds()
    {
        yield return new WaitForSeconds(0.1f);
        _waitForSecondsDone = true;
    }

    /// <summary>
    /// Ends the tutorial.
    /// </summary>
    protected override void EndTutorial()
    {
        StartCoroutine(CoroutineEndTutorial());
    }

    private IEnumerator CoroutineEndTutorial()
    {
        // The 2 s delay comes before all cleanup, including base.EndTutorial.
        yield return new WaitForSeconds(2f);

        base.EndTutorial();

        SetBoovAlpha(1f);

        // Turns back on the three colliders that SpecialAbilityUsed turned off.
        LevelManager.Instance.PowerUpOneUI.GetComponent<Collider>().enabled =
        LevelManager.Instance.PowerUpThreeUI.GetComponent<Collider>().enabled =
        LevelManager.Instance.PowerUpTwoUI.GetComponent<Collider>().enabled =
        true;

        BannerManager.Instance.HideAllBanners();

        LevelManager.Instance.CurrentCharacter.RefillSpecialMove();
        LevelManager.Instance.EndFTUESequence();
        ShowAllPowerups();

        // Only passes the non-highlighted power-ups back to the HUD if SpecialAbilityUsed has
        // built the list.
        if (_otherPowerUps != null)
        {
            GameHUD.Instance.ShowHidePowerup(_otherPowerUps, false);
        }
    }

    /// <summary>
    /// Characters the ready.
    /// </summary>
    private void CharacterReady()
    {
        // Leaving BoovMoveSelection stops the cheer loop in Update.
        _currentStep = FTUESteps.TapOnScreen;
        DestroyHaloCharacter();
    }
}
