using UnityEngine;
using System.Collections;

/// <summary>
/// Will show to the player how to use Smek's Special Ability.
/// </summary>
public class UsingSmekSpecialAbility : UsingSpecialAbilityBase
{
    private Smek _smek;
    private float _cheeringTimer;
    private bool _boovMoveSelected;
    private bool _tapOnTheScreenBannerShown;

    /// <summary>
    /// Setup the Sequence.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        _smek = LevelManager.Instance.CurrentCharacter as Smek;
        // The Smek cast is assumed to succeed. Any other character would leave _smek null here and
        // in OnDestroy.
        _smek.OnCharacterReady += CharacterReady;
        _smek.OnSpecialAbilityUsed += EndTutorial;
    }

    /// <summary>
    /// Unbind the events.
    /// </summary>
    private void OnDestroy()
    {
        _smek.OnCharacterReady -= CharacterReady;
        _smek.OnSpecialAbilityUsed -= EndTutorial;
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
            "FTUE_SmeksAbility".Localize(),
            "FTUE_TapSmek".Localize()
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
                ShowGenericBanner(
                    "FTUE_SmeksAbility".Localize(),
                    "FTUE_TapToCreatePowerBubbles".Localize()
                );
                _tapOnTheScreenBannerShown = true;
                DestroyHand();
                SetBoovAlpha(1f);
            }
        }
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
        // The 1.5s delay lets the power bubbles appear before banners are hidden and the sequence
        // ends.
        yield return new WaitForSeconds(1.5f);

        base.EndTutorial();

        BannerManager.Instance.HideAllBanners();

        // The special move is refilled, so the demonstration does not use up the player's real
        // charge.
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
    }
}
