/*
 * Shows the tally screen after a Slushious challenge level. The mission bar and icons first take
 * the state of the challenge already reached. The container then slides in from the top, and
 * AnimateElements, passed as the slide's callback, fills the bar over one second and unlocks the
 * next icon. Init hides the Next button and FillBar shows it when the fill ends, while Update
 * pulses its scale along a curve in a repeating loop. Next slides the container back to the top
 * and hands the close and level exit to that effect as its callback.
 */
using System.Collections;
using UnityEngine;

public class LevelPassSlushiousMenu : View
{
    /// <summary>
    /// Groups the parts of one challenge icon that ActivateSlush switches: the sprite is tinted
    /// white, the lock is hidden, the check mark is shown, the burst effect is enabled only when
    /// unlocking, and the small round is pulsed.
    /// </summary>
    [System.Serializable]
    public class SlushIcon
    {
        public tk2dSprite Slush;
        public GameObject CheckMark;
        public GameObject Locker;
        public Transform SmallRound;
        public GameObject VFX;
    }

    public SlushIcon SlushOne;
    public SlushIcon SlushTwo;
    public SlushIcon SlushThree;

    public tk2dTextMesh SlushiousTitle;

    public GameObject NextButton;
    public AnimationCurve NextButtonPulseCurve;


    public GameObject TallyScreenContainer;
    public tk2dClippedSprite MissionBarEmpty;
    public tk2dClippedSprite MissionBarFill;

    /// <summary>
    /// Cached in Init so Update can scale the button every frame without fetching its transform.
    /// </summary>
    private Transform _nextButtonTransform;

	// ANIM
	private float _animTime;
	/// <summary>
	/// Time of the curve's last key, read in Start; Update restarts the pulse whenever _animTime
	/// reaches it.
	/// </summary>
	private float _timeLimit;
	// END - ANIM

    public override void Init(ViewManager menuManager)
    {
        base.Init(menuManager);
        NextButton.SetActive(false);
        _nextButtonTransform = NextButton.transform;
    }

	// ANIM
	void Start()
	{
		// keys is indexed at length - 1, so the curve must have at least one key.
		_timeLimit = NextButtonPulseCurve.keys[NextButtonPulseCurve.length - 1].time;
	}
	// END - ANIM

    protected override void OnShow()
    {
        GameHUD.Instance.ShowTopElements(GameHUD.TopMenuState.LifeAndCurrency, false);

        // The bar and first icon are set before the slide-in starts, so FillBar begins from the
        // state already drawn.
        SetInitialVisual();
        TallyScreenContainer.GetComponent<TransitionSlideFromTop>().StartEffect(AnimateElements);

        SellariaAudioManager.PlayEvent("AudioObjectEvent_TallyScreen");

        // The analytics trigger goes out half a second later; WaitForSeconds counts scaled time,
        // unlike the fill and pulse animations.
        StartCoroutine(LogTriggerEvent());
    }

    void SetInitialVisual()
    {
        // ChallengeNumber 2 means the first challenge is already done, so SlushOne starts active
        // and the bar starts half full; for 1 the bar starts empty.
        int reachedSlushious = (LevelManager.Instance.Level as SlushiousChallengeLevel).ChallengeNumber;
        float mbRatio = 0;
        if (reachedSlushious >= 2)
        {
            ActivateSlush(SlushOne);
            mbRatio = 0.5f;
        }
        SetMissionBarClip(mbRatio);
    }

    void AnimateElements()
    {
        StartCoroutine(FillBar());
    }

    IEnumerator FillBar()
    {
        // start filling bar
        int reachedSlushious = (LevelManager.Instance.Level as SlushiousChallengeLevel).ChallengeNumber;
        float startRatio = 0;
        float destinationRatio = 0;
        SlushIcon toActivateAtEnd = null;
        // Only ChallengeNumber 1 and 2 choose a segment: 1 fills from 0 to 0.5 and unlocks
        // SlushOne, and 2 fills from 0.5 to 1 and unlocks SlushTwo.
        if (reachedSlushious == 1)
        {
            startRatio = 0;
            destinationRatio = 0.5f;
            toActivateAtEnd = SlushOne;
        } else if (reachedSlushious == 2)
        {
            startRatio = 0.5f;
            destinationRatio = 1f;
            toActivateAtEnd = SlushTwo;
        }

        float elapsedTime = 0;
        float fillDuration = 1f;
        float currentRatio = startRatio;
        while (elapsedTime < fillDuration)
        {
            yield return null;
            // Unscaled time keeps the fill moving while Time.timeScale is zero, and capping each
            // step at Time.maximumDeltaTime stops one long frame from skipping most of the
            // animation. Example for ChallengeNumber 2: after 0.25 s the ratio is Lerp(0.5, 1,
            // 0.25) = 0.625.
            elapsedTime += Mathf.Min(Time.unscaledDeltaTime, Time.maximumDeltaTime);
            // Clamping makes the last step land exactly on destinationRatio and ends the loop.
            elapsedTime = Mathf.Min(elapsedTime, fillDuration);
            currentRatio = Mathf.Lerp(startRatio, destinationRatio, elapsedTime / fillDuration);
            SetMissionBarClip(currentRatio);
        }

        ActivateSlush(toActivateAtEnd, true);
        NextButton.SetActive(true);
    }

    void SetMissionBarClip(float ratio)
    {
        // Both sprites take the same ratio from opposite sides. At 0.5 the empty sprite keeps its
        // right half and the fill sprite keeps its left half, so together they draw one full bar.
        MissionBarEmpty.clipBottomLeft = new Vector2(ratio, 0);
        MissionBarFill.clipTopRight = new Vector2(ratio, 1f);
    }

    void ActivateSlush(SlushIcon slush, bool unlocking = false)
    {
        slush.Slush.color = Color.white;
        slush.Locker.SetActive(false);
        slush.CheckMark.SetActive(true);
        if (unlocking)
        {
            slush.VFX.SetActive(true);
        }
        // The small round pulses whether or not the icon is unlocking, so the initial SlushOne
        // activation animates too.
        StartCoroutine(PulseSmallRound(slush));
    }

    IEnumerator PulseSmallRound(SlushIcon slush)
    {
        float elapsedTime = 0;
        float duration = 0.3f;
        Vector3 startScale = new Vector3(0.3f, 0.3f, 0.3f);
        Vector3 endScale = new Vector3(0.5f, 0.5f, 0.5f);
        while (elapsedTime < duration)
        {
            yield return null;
            elapsedTime += Mathf.Min(Time.unscaledDeltaTime, Time.maximumDeltaTime);
            elapsedTime = Mathf.Min(elapsedTime, duration);
            // Grows the small round from 0.3 to 0.5 uniform scale over 0.3 s; at 0.15 s it is 0.4.
            slush.SmallRound.localScale = Vector3.Lerp(startScale, endScale, elapsedTime / duration);
        }
        yield break;
    }

    IEnumerator LogTriggerEvent()
    {
        yield return new WaitForSeconds(0.5f);
        UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.InAppMessageTrigger(Analytics.InAppMessageTrigger.Triggers.LevelSuccess));
        yield break;
    }

	// ANIM
	void Update()
	{
		// When _animTime passes the last key it resets to 0, so the button pulse loops; on the
		// reset frame the scale is left unchanged.
		if(_animTime < _timeLimit)
		{
			_animTime += Time.unscaledDeltaTime;
		    float scale = NextButtonPulseCurve.Evaluate(_animTime);
		    _nextButtonTransform.localScale = new Vector3(scale, scale, 1f);
		}
		else
		{
			_animTime = 0f;	
		}
	}
	// END - ANIM

    void OnNextClicked()
    {
        LevelManager.Instance.PromptedBoosters = false; // puts off asking plays for booster for next time started
        ClosePopup(ExitLevel);
    }

    void ClosePopup(System.Action callback)
    {
        // The callback is handed to the slide-out effect rather than called here, so closing and
        // exiting are tied to that transition.
        TallyScreenContainer.GetComponent<TransitionSlideToTop>().StartEffect(callback);
    }

    void ExitLevel()
    {
        Close();
        LevelManager.Instance.ExitLevel();
    }

    /// <summary>
    /// An empty override means back input does nothing on this screen.
    /// </summary>
    public override void OnBack()
    {

    }
}
