/*
 * Teaches Oh's special ability in two phases driven by events from the current character, which is
 * cast to Oh on each subscribe and unsubscribe. Start refills the special move, puts a halo on the
 * character, dims the Boovs, hides the power-ups and points a hand at the character. Update
 * repeats the cheer every 3 s until OnCharacterReady sets _boovMoveSelected; it then swaps the
 * banner text once, removes the hand and restores Boov alpha. When the gravity gizmo ends, an
 * InputDetector is loaded so the next detected click ends the tutorial, while the banner, the
 * special-move meter and a pointing hand show how to refill the ability. EndTutorial releases the
 * HUD and activation locks, removes the detector, logs analytics and ends the FTUE sequence.
 */
using UnityEngine;

/// <summary>
/// Will show to the player how to use Oh's Special Ability.
/// </summary>
public class UsingOhSpecialAbility : UsingSpecialAbilityBase
{
    private float _cheeringTimer;
    private bool _boovMoveSelected;
    private bool _tapOnTheScreenBannerShown;

    /// <summary>
    /// Setup the Sequence.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        (LevelManager.Instance.CurrentCharacter as Oh).OnCharacterReady += CharacterReady;
        (LevelManager.Instance.CurrentCharacter as Oh).OnGravityGizmoEnd += ShowHowToRefillCharacterAbility;
    }

    /// <summary>
    /// Unbind the events.
    /// </summary>
    private void OnDestroy()
    {
        (LevelManager.Instance.CurrentCharacter as Oh).OnCharacterReady -= CharacterReady;
        (LevelManager.Instance.CurrentCharacter as Oh).OnGravityGizmoEnd -= ShowHowToRefillCharacterAbility;
    }

    /// <summary>
    /// Initialize the first parts.
    /// </summary>
    private void Start()
    {
        CreateHaloCharacter();
        SetBoovAlpha(0.5f);

        LevelManager.Instance.CurrentCharacter.RefillSpecialMove();
        ShowGenericBanner("FTUE_TapOnYourCharacter".Localize(), "FTUE_ToActivateItsUniqueBoovMove".Localize());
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

        if (!_boovMoveSelected)
        {
            _cheeringTimer += Time.deltaTime;
            if (_cheeringTimer > 3f)
            {
                LevelManager.Instance.CurrentCharacter.PlayCheering();
                _cheeringTimer = 0;
            }
        }
        else
        {
            // The flag makes this branch run only once, on the first frame after the character is
            // ready, rather than on every frame.
            if (!_tapOnTheScreenBannerShown)
            {
                ShowGenericBanner(
                    "FTUE_TapOnTheScreen".Localize(),
                    "FTUE_ToClearAllColorsUnderSight".Localize()
                );
                _tapOnTheScreenBannerShown = true;
                DestroyHand();
                SetBoovAlpha(1f);
            }
        }
    }

    /// <summary>
    /// Shows how to refill character ability.
    /// </summary>
    private void ShowHowToRefillCharacterAbility()
    {
        // The detector exists only after the gravity gizmo ends, so the click that ends the
        // tutorial cannot come from the earlier steps. EndTutorial depends on this instance being
        // present.
        _inputDetector = Instantiate(Resources.Load("InputDetector", typeof(InputDetector))) as InputDetector;
        _inputDetector.OnClickDetected += EndTutorial;

        _genericBanner = ShowGenericBanner(
            "FTUE_TapOnYourCharacter".Localize(),
            "FTUE_RefillCharacterAbility".Localize()
        );

        // Turning the banner component off and back on in the same frame makes Unity run its
        // OnDisable and then its OnEnable.
        _genericBanner.enabled = false;
        _genericBanner.enabled = true;

        // ForceHidden is cleared before Show is called so that the meter the hand points at can
        // appear.
        LevelManager.Instance.CurrentCharacter.SpecialMoveMeter.ForceHidden = false;
        LevelManager.Instance.CurrentCharacter.SpecialMoveMeter.Show();
        ShowPointHand(LevelManager.Instance.CurrentCharacter.SpecialMoveMeter.transform.position, 135f);
    }

    /// <summary>
    /// Ends the tutorial.
    /// </summary>
    protected override void EndTutorial()
    {
        base.EndTutorial();

        // Both locks are released here so the player can use HUD power-ups and activate the
        // special move again after the tutorial.
        LevelManager.Instance.PreventPowerupAndSpecialMoveHUD = false;
        LevelManager.Instance.CurrentCharacter.SpecialMoveActivationDisabled = false;

        // The handler is removed before the detector's object is destroyed, so no later click can
        // call EndTutorial a second time.
        _inputDetector.OnClickDetected -= EndTutorial;
        Destroy(_inputDetector.CachedGameObject);
        DestroyHand();

        UnityService<AnalyticsService>.Instance.LogEvent(
            new Analytics.TutorialEvent("25_use_his_ability")
        );

        BannerManager.Instance.HideAllBanners();

        LevelManager.Instance.CurrentCharacter.RefillSpecialMove();
        LevelManager.Instance.EndFTUESequence();
        ShowAllPowerups();
    }

    /// <summary>
    /// Characters the ready.
    /// </summary>
    private void CharacterReady()
    {
        _boovMoveSelected = true;

        DestroyHaloCharacter();

        UnityService<AnalyticsService>.Instance.LogEvent(
            new Analytics.TutorialEvent("24_select_the_character")
        );
    }
}
