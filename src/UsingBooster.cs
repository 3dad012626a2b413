/*
 * Runs a tutorial step that opens the goal banner, locks it so it cannot be closed and makes its
 * second booster free, while turning off the first and third booster colliders so only that second
 * booster can be bought. Until it is bought, Update pulses the booster icon's scale along two
 * curves and keeps the banner unclosable. Buying it fires BoosterBought, which reports an
 * achievement and analytics, unlocks and closes the banner, and ends the FTUE sequence once the
 * banner's OnClosed fires.
 */
using UnityEngine;

/// <summary>
/// Will show to the player how to use a Booster.
/// </summary>
public class UsingBooster : FTUEGameplaySequenceBase
{
    private GoalBanner _goalBanner;
    private Transform _boosterCachedTransform;

    /// <summary>
    /// Both curves share the same keys. The scale starts at 1, dips to 0.95 at 0.25 s, overshoots
    /// to 1.05 at 0.5 s and is back at 1 by 0.8 s, which matches the 0.8 s loop length in Update.
    /// </summary>
    private AnimationCurve _btnXCurve;
    private AnimationCurve _btnYCurve;

    private float _timer;

    private bool _boosterBought;

    /// <summary>
    /// Setup the sequence.
    /// </summary>
    private void Start()
    {
        _btnXCurve = new AnimationCurve();
        _btnYCurve = new AnimationCurve();

        _btnXCurve.AddKey(0f, 1f);
        _btnXCurve.AddKey(0.25f, 0.95f);
        _btnXCurve.AddKey(0.50f, 1.05f);
        _btnXCurve.AddKey(0.8f, 1.00f);

        _btnYCurve.AddKey(0f, 1f);
        _btnYCurve.AddKey(0.25f, 0.95f);
        _btnYCurve.AddKey(0.50f, 1.05f);
        _btnYCurve.AddKey(0.8f, 1.00f);

        _goalBanner = ViewManager.Instance.ShowView("GoalBanner") as GoalBanner;
        _goalBanner.HideBackgroundForFTUE();
        _goalBanner.OnBoosterBought += BoosterBought;

        _goalBanner.Booster1Collider.enabled = false;
        _goalBanner.Booster3Collider.enabled = false;

        _goalBanner.IsClosable = false;

        // A multiply-by-zero price modifier on the second booster lets the player buy it here
        // without paying.
        _goalBanner.Boosters[1].PriceModifier = PriceModifier.Multiply(0);

        _boosterCachedTransform = _goalBanner.BoosterTwoIcon.transform;

        _genericBanner = ShowGenericBanner(
            SellariaLocalization.Instance.GetValue("FTUE_RechargeYourBoovMove"),
            SellariaLocalization.Instance.GetValue("FTUE_TapOnTheBoosterForAFullRecharge")
        );

        LevelManager.Instance.CurrentCharacter.PlayBeggingLoop();
    }

    /// <summary>
    /// Unbind the event.
    /// </summary>
    private void OnDestroy()
    {
        _goalBanner.OnBoosterBought -= BoosterBought;
    }

    /// <summary>
    /// Animate the booster.
    /// </summary>
    private void Update()
    {
        if (!_boosterBought)
        {
            _boosterCachedTransform.localScale = new Vector3(
                _btnXCurve.Evaluate(_timer),
                _btnYCurve.Evaluate(_timer),
                1f
            );

            _timer += Time.deltaTime;
            // Once the timer passes 0.8 s it wraps to exactly 0, so each pulse lasts about 0.8 s
            // and any overshoot past 0.8 is dropped.
            if (_timer > 0.8f)
            {
                _timer = 0;
            }

            // Closability is forced off on every frame until the booster is bought, so anything
            // that sets IsClosable back to true in between is overridden.
            _goalBanner.IsClosable = false;
        }
    }

    /// <summary>
    /// Callback on the booster bought.
    /// </summary>
    private void BoosterBought()
    {
        _boosterBought = true;
        // This must happen before the Close call below, because Start and Update kept the banner
        // locked.
        _goalBanner.IsClosable = true;

        BannerManager.Instance.HideAllBanners();
        GamePlatformServicesManager.Instance.ReportAchievementCounter("Use your first Boovster", 1);
        GamePlatformServicesManager.Instance.SendAchievements();

        UnityService<AnalyticsService>.Instance.LogEvent(
            new Analytics.TutorialEvent("26_select_spawn_rainbow_tiles")
        );

        // The handler is attached before Close() is called below, so the FTUE sequence ends only
        // after the banner has closed.
        _goalBanner.OnClosed += delegate (View v)
        {
            LevelManager.Instance.EndFTUESequence();
        };

        LevelManager.Instance.PromptedBoosters = true;
        LevelManager.Instance.CurrentCharacter.StopBeggingLoop();

        _goalBanner.Close();
    }
}
