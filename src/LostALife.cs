/*
 * Shows a full-screen banner about lives refilling, pulls the banner and the HUD life container
 * forward by fixed offsets, and points a hand at the life container. The tutorial ends on the
 * first click caught by a spawned InputDetector. EndTutorial subtracts the same offsets Start
 * added, fires OnFTUEEnded, and destroys the detector, the hand and this component.
 */
using System;
using UnityEngine;

public class LostALife : FTUEGameplaySequenceBase
{
    private static readonly Vector3 _kBannerOffset = new Vector3(0f, -100f, -85f);
    private static readonly Vector3 _kLiveContainerOffset = new Vector3(0f, 0f, -195f);

    /// <summary>
    /// Starts with an empty delegate, so invoking it without subscribers does not throw.
    /// </summary>
    public event Action OnFTUEEnded = delegate{};

    private float _cumulatedDeltaTimeBeforeClose;
    
    private TimerUI _timerUI;
    private Transform _timerUICachedTransform;
    
    private bool _tutorialEnded;

    private void Start()
    {
        _genericBanner = ShowGenericBanner("FTUE_LostALife".Localize(), "FTUE_LivesRefillOverTime".Localize());
        _genericBanner.ShowFullScreenBackground();
        _genericBanner.transform.localPosition += _kBannerOffset;
        GameHUD.Instance.ShowTopElements(GameHUD.TopMenuState.LifeAndCurrency);
        GameHUD.Instance.LifeContainer.transform.localPosition += _kLiveContainerOffset;

        Vector3 pointAndClickHandOffset = GameHUD.Instance.LifeContainer.transform.position;
        pointAndClickHandOffset += new Vector3(23f, -32f, 139.95f);
        ShowPointHand(pointAndClickHandOffset, -70f);

        _inputDetector = Instantiate(Resources.Load("InputDetector", typeof(InputDetector))) as InputDetector;
        _inputDetector.CachedTransform.localPosition = new Vector3(_inputDetector.CachedTransform.localPosition.x, _inputDetector.CachedTransform.localPosition.y, -95f);
        _inputDetector.OnClickDetected += EndTutorial;
    }

    private void EndTutorial()
    {
        // Guard so a second click event cannot subtract the offsets twice.
        if (_tutorialEnded)
        {
            return;
        }

        _genericBanner.transform.localPosition -= _kBannerOffset;
        GameHUD.Instance.LifeContainer.transform.localPosition -= _kLiveContainerOffset;

        _inputDetector.OnClickDetected -= EndTutorial;
        _tutorialEnded = true;

        _genericBanner.HideFullScreenBackground();

        BannerManager.Instance.HideAllBanners();
        OnFTUEEnded();
        Destroy(_inputDetector.CachedGameObject);

        DestroyHand();

        Destroy(this);
    }
}
