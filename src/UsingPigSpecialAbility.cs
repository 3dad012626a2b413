using UnityEngine;
using System.Collections;

/// <summary>
/// Will show to the player how to use Pig's Special Ability.
/// </summary>
public class UsingPigSpecialAbility : UsingSpecialAbilityBase
{
    private Pig _pig;
    private float _cheeringTimer;
    private bool _boovMoveSelected;
    private bool _tapOnTheScreenBannerShown;

    /// <summary>
    /// Setup the Sequence.
    /// </summary>
    protected override void Awake()
    {
        // The Pig cast is assumed to succeed. Any other character would leave _pig null here and
        // in OnDestroy.
        base.Awake();

        _pig = LevelManager.Instance.CurrentCharacter as Pig;
        _pig.OnCharacterReady += CharacterReady;
        // Using the ability once is enough to finish this tutorial.
        _pig.OnSpecialAbilityUsed += EndTutorial;
    }

    /// <summary>
    /// Unbind the events.
    /// </summary>
    private void OnDestroy()
    {
        _pig.OnCharacterReady -= CharacterReady;
        _pig.OnSpecialAbilityUsed -= EndTutorial;
    }

    /// <summary>
    /// Initialize the first parts.
    /// </summary>
    private void Start()
    {
        CreateHaloCharacter();
        SetBoovAlpha(0.5f);

        LevelManager.Instance.CurrentCharacter.RefillSpecialMove();
        ShowGenericBanner("FTUE_PigAbility".Localize(), "FTUE_TapPig".Localize());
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
            if (!_tapOnTheScreenBannerShown)
            {
                // The last argument moves this banner by -50 compared with the default placement.
                ShowGenericBanner(
                    "FTUE_PigAbility".Localize(),
                    "FTUE_TapToReduceObjectives".Localize(),
                    -50f
                );
                _tapOnTheScreenBannerShown = true;
                DestroyHand();
                SetBoovAlpha(1f);
            }
        }
    }

    /// <summary>
    /// Used to confirm the selection of a Boov.
    /// </summary>
    private void CharacterReady()
    {
        _boovMoveSelected = true;

        DestroyHaloCharacter();

        // The top HUD elements are shown again after the character has been chosen.
        GameHUD.Instance.ShowTopElements(GameHUD.TopMenuState.Normal, false);
    }

    /// <summary>
    /// Ends the tutorial.
    /// </summary>
    protected override void EndTutorial()
    {
        StartCoroutine(CoroutineEndTutorial());
    }

    /// <summary>
    /// Ends the tutorial.
    /// </summary>
    /// <returns>Ienumerator used during delay.</returns>
    private IEnumerator CoroutineEndTutorial()
    {
        // Banners are hidden before the 1.5s wait, so the ability's effect can be seen without
        // anything covering it.
        BannerManager.Instance.HideAllBanners();
        yield return new WaitForSeconds(1.5f);

        base.EndTutorial();

        // The special move is refilled, so the demonstration does not use up the player's real
        // charge.
        LevelManager.Instance.CurrentCharacter.RefillSpecialMove();
        LevelManager.Instance.EndFTUESequence();
        ShowAllPowerups();
    }
}
