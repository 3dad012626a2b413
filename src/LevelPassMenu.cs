/*
 * Runs the end-of-level tally screen. OnShow slides the container in, and its completion callback
 * (AnimateElements) shrinks the thumbs-up icon and then shakes the screen. If the level has three
 * star thresholds, Update counts the score up, starting star effects as each threshold is passed,
 * and then reveals Next/Retry, the new-score badge and the share button. Otherwise Next/Retry
 * appear right away. Init must run before OnShow because it caches the transforms and positions
 * that the animations use. Every exit goes through ClosePopup, which slides the screen out and
 * then restarts or exits the level.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using Analytics;

public class LevelPassMenu : View
{
	#region Content

	const string _kFacebookIconName = "Facebook2";
	const string _kTrophyIconName = "Trophy";

	/// <summary>
	/// Localization keys for the three states of the share button label: idle, posting, and posted.
	/// </summary>
	const string _kShareHighscoreKey = "LevelPass_Share_Highscore";
	const string _kSharingHighscoreKey = "LevelPass_Sharing_Highscore";
	const string _kSharedHighscoreKey = "LevelPass_Shared_Highscore";
	
	const string _kHighscoreEffectName = "FX_Level_NewHighScore";
	
	const int _firstConnectToFacebookRewardAmount = 3;

	public StarRatingUI StarRatingObject;
	public tk2dTextMesh ScoreTextMesh;
	public tk2dTextMesh LevelNumber;
	public tk2dTextMesh SlushiousTitle;
	public tk2dSprite ThumbsUpIcon;
	public GameObject NextButton;
	public GameObject RetryButton;
	public Transform Star1Transform;
	public Transform Star2Transform;
	public Transform Star3Transform;
	public GameObject NewScoreBadge;
	public AnimationCurve NextButtonPulseCurve;
	public GameObject TallyScreenContainer;
	
	public GameObject HighscoreBanner;
	public GameObject HighscoreButton;
	public tk2dSprite HighscoresIcon;
	public GameObject HighscoresButtonDots;
	public Transform FacebookShareButtonTransform;
	public tk2dTextMesh ShareHighscoreText;
	public GameObject FacebookIncentiveBanner;

	/// <summary>
	/// Seconds the score count-up should take. Start divides the final score by this value, so a
	/// score of 6000 with 3 seconds gives 2000 points per second.
	/// </summary>
	public float ScoreUpdateTimeout = 3.0f;

	Transform _thumbsUpCachedTransform;
	Transform _cachedTransform;

	/// <summary>
	/// Count-up state. Update advances _scoreCounter toward LevelManager.CurrentScore while
	/// _startScoreCounter is set. Only ScaleThumbsUp sets that flag.
	/// </summary>
	bool _startScoreCounter;
	float _scoreCounter;
	float _scoreBySecond;

	/// <summary>
	/// Each flag is set on the call to UpdateStars that plays a star's particle effect. The star
	/// sprite is enabled on a later call that finds the flag already set.
	/// </summary>
	bool _smallStarEffectPlayed;
	bool _mediumStarEffectPlayed;
	bool _largeStarEffectPlayed;

	FXHelper.Effect _starFx1;
	FXHelper.Effect _starFx2;
	FXHelper.Effect _starFx3;

	public bool NewScore { get; set; }

	/// <summary>
	/// Playback time of the Next button pulse curve. _timeLimit is the curve's last key time, and
	/// _animTime wraps to 0 after passing it, so the pulse loops.
	/// </summary>
	float _animTime = 0.0f;
	float _timeLimit;
    
	Transform _nextButtonTransform;

	/// <summary>
	/// ClosePopup reads these to choose the exit transition: slide the banner up if it is open, or
	/// slide the highscore button aside if only the button was shown.
	/// </summary>
	bool _highscoresVisible = false;
	bool _buttonVisible = false;
	Vector3 _highscoresInitialPosition;

	/// <summary>
	/// With intensity 25 and decay 1.2, ShakeTallyScreen runs 21 frames, because 25 - 1.2*21 is
	/// below zero.
	/// </summary>
	Vector3 _shakingOriginalPosition;
	float _shakingIntensity;
	float _shakingDecay;
	/// <summary>
	/// Guard that lets the end-of-count highscore reveal in Update happen only once.
	/// </summary>
	bool _animationsAreOver = false;

	bool _shareButtonIsVisible = false;

	/// <summary>
	/// True only when Start showed the Facebook incentive banner, so OnLoginStatusChange knows
	/// whether there is a banner to hide.
	/// </summary>
	bool _neverLoggedIntoFacebook = false;

	bool isminilevel = false;

	//===

	public override void Init (ViewManager menuManager)
	{
		base.Init(menuManager);

		_startScoreCounter = false;
		_scoreCounter = 0.0f;

		_thumbsUpCachedTransform = ThumbsUpIcon.transform;
		// Starts at triple size so ScaleThumbsUp can shrink it from 3 to 1.
		_thumbsUpCachedTransform.localScale = new Vector3(3, 3, 1);

		NextButton.SetActive(false);
		RetryButton.SetActive(false);
		NewScoreBadge.SetActive(false);

		_nextButtonTransform = NextButton.transform;
		_cachedTransform = transform;

		// Shake offsets are added to the position captured here.
		_shakingOriginalPosition = _cachedTransform.position;
		_shakingIntensity = 25f;
		_shakingDecay = 1.2f;

		// Keeps the banner's current x and z but uses the slide transition's start y, so OnShow
		// can put the banner back off screen each time the view opens.
		_highscoresInitialPosition = new Vector3(HighscoreBanner.transform.localPosition.x, 
		                                         HighscoreBanner.GetComponent<TransitionSlideFromTop>().StartPositionY, 
		                                         HighscoreBanner.transform.localPosition.z);
	}

	//=== MonoBehaviour

	BaseLevel baseLevel;  // can be minimap or regular level
	Level level;

	void Start()
	{
		baseLevel = LevelManager.Instance.Level;
		// The as-cast leaves level null when the level is not a Level.
		level = (baseLevel as Level);

		// Only a level with exactly three star thresholds gets the animated score. For any other
		// level the star widget is hidden, and ScaleThumbsUp shows Next directly.
		if (baseLevel.StarRatingRequirements.Count == 3)
		{
			ScoreTextMesh.text = "0";
			_scoreBySecond = LevelManager.Instance.CurrentScore / ScoreUpdateTimeout;
			// The counter loop sound starts here and is stopped in Update when the count reaches
			// the final score.
			AudioController.Play("sfx_ui_counter");
		}
		else
		{
			StarRatingObject.gameObject.SetActive(false);
		}

		if (!AppPersistentData.General.LoggedToFacebookOnce && !(baseLevel is SlushiousChallengeLevel))
		{
			FacebookIncentiveBanner.SetActive(true);
			_neverLoggedIntoFacebook = true;
		}
		else
		{
			FacebookIncentiveBanner.SetActive(false);
		}

		// Hidden until ScaleThumbsUp finishes and the count-up begins.
		ScoreTextMesh.gameObject.SetActive(false);

		if (baseLevel.isMiniMapLevel)
		{
			LevelNumber.gameObject.SetActive(false);
			isminilevel = true;
			HighscoreBanner.SetActive(false);
			HighscoreButton.SetActive(false);
			SlushiousTitle.gameObject.SetActive(false);
		}
		else
		{
			LevelNumber.gameObject.SetActive(!(baseLevel is SlushiousChallengeLevel));
			SlushiousTitle.gameObject.SetActive(baseLevel is SlushiousChallengeLevel);
		}

		if (baseLevel is SlushiousChallengeLevel)
		{
			SlushiousChallengeLevel slushLevel = baseLevel as SlushiousChallengeLevel;
			SlushiousTitle.text = slushLevel.Title;

		}
		else
		{
			// Formats the localized "SelectChar_Level" text with the level number as its argument.
			// Each part carries its own markup prefix.
			LevelNumber.text = 
				string.Format("^Gad2be2fff716f1ff" + SellariaLocalization.Instance.GetValue("SelectChar_Level"), 
				              "^Gcf4400fffb7853ff" + level.LevelNumber);
		}
		ThumbsUpIcon.gameObject.SetActive(false);

		// save the time of the animation curve (so it is calculated only when the scene is loaded)
		_timeLimit = NextButtonPulseCurve.keys[NextButtonPulseCurve.length - 1].time;
	}

	protected override void OnShow()
	{
		// Resets the highscore button, the share button and the banner every time the view opens,
		// so a reopened screen starts clean.
		HighscoreButton.SetActive(false);
		_buttonVisible = false;
		FacebookShareButtonTransform.gameObject.SetActive(false);
		HighscoreBanner.transform.localPosition = _highscoresInitialPosition;

		GameHUD.Instance.ShowTopElements(GameHUD.TopMenuState.LifeAndCurrency, false);

		if (!(LevelManager.Instance.Level is SlushiousChallengeLevel))
		{
			HighscoresIcon.SetSprite(ServerCommandManager.Instance.IsLoggedInFacebook() ? _kTrophyIconName : _kFacebookIconName);
		}

		// AnimateElements runs only once the slide-in has completed.
		TallyScreenContainer.GetComponent<TransitionSlideFromTop>().StartEffect(AnimateElements);

		SellariaAudioManager.PlayEvent("AudioObjectEvent_TallyScreen", null);

		// The in-app message trigger is logged half a second after the screen opens.
		StartCoroutine(LogTriggerEvent());
	}

	void AnimateElements()
	{
		ThumbsUpIcon.gameObject.SetActive(true);
		StartCoroutine(ScaleThumbsUp());
	}

	IEnumerator ScaleThumbsUp()
	{
		Vector3 startScale = new Vector3(3, 3, 1);
		Vector3 endScale = Vector3.one;
		float ratio = 0;
		while (ratio < 1.0f)
		{
			yield return null;
			// Uses unscaled time, so the shrink lasts 0.25 seconds even if the game is paused.
			// Vector3.Lerp clamps ratio, so an overshoot past 1 still ends at exactly scale 1.
			ratio += Time.unscaledDeltaTime / 0.25f;
			_thumbsUpCachedTransform.localScale = Vector3.Lerp(startScale, endScale, ratio);
		}

		// Three thresholds hand over to the count-up in Update. Otherwise Next shows now, and
		// Retry shows only for a regular Level that is not a mini map level.
		if (LevelManager.Instance.Level.StarRatingRequirements.Count == 3)
		{
			_startScoreCounter = true;
			ScoreTextMesh.gameObject.SetActive(true);
		}
		else
		{
			NextButton.SetActive(true);
			if (!LevelManager.Instance.Level.isMiniMapLevel)
			{
				RetryButton.SetActive(LevelManager.Instance.Level is Level);
			}
		}

		StartCoroutine(ShakeTallyScreen());
	}

	IEnumerator ShakeTallyScreen()
	{
		while (_shakingIntensity > 0.0f)
		{
			yield return null;
			// Each frame the screen jumps to a random point within the current intensity radius
			// around the original position, and the radius shrinks linearly.
			_cachedTransform.position = _shakingOriginalPosition + UnityEngine.Random.insideUnitSphere * _shakingIntensity;
			_shakingIntensity -= _shakingDecay;
			// Keep the screen at a fixed depth while shaking.
			_cachedTransform.localPosition = new Vector3(_cachedTransform.localPosition.x,
			                                            _cachedTransform.localPosition.y,
			                                            -94);
		}

		// Restores x and y but keeps the z reached during shaking.
		_cachedTransform.position = new Vector3(_shakingOriginalPosition.x, _shakingOriginalPosition.y, _cachedTransform.position.z);
	}

	IEnumerator LogTriggerEvent() {
		yield return new WaitForSeconds(0.5f);
		AnalyticsService.Instance.LogEvent (new InAppMessageTrigger (InAppMessageTrigger.Triggers.LevelSuccess));
		
	}

	void Update ()
	{
		if (_startScoreCounter)
		{
			if (_scoreCounter < LevelManager.Instance.CurrentScore)
			{
				// Advances with scaled deltaTime. At 2000 points per second and a 0.016-second
				// frame, the counter rises by 32 per frame.
				_scoreCounter += _scoreBySecond * Time.deltaTime;

				// if touch -> jump to stop score counter and change text.
				if (Input.GetMouseButton(0))
				{
					// Holding the mouse button jumps straight to the final score. Calling
					// UpdateStars twice in the same frame lets the first call start the pending
					// star effects and the second enable those stars at once.
					_scoreCounter = LevelManager.Instance.CurrentScore;
					UpdateStars();
				}
                
				UpdateStars();

				// Clamps overshoot from the last increment so the displayed total never exceeds
				// the real score.
				if (_scoreCounter > LevelManager.Instance.CurrentScore)
				{
					_scoreCounter = LevelManager.Instance.CurrentScore;
				}

				// Truncates the fractional counter before formatting.
				int displayedScore = (int)_scoreCounter;
                
				ScoreTextMesh.text = SellariaLocalization.Instance.GetFormattedInt(displayedScore);
			}
			else
			{
				// The final UpdateStars call enables any star whose effect started on the last
				// counting frame. Clearing _startScoreCounter makes this branch run only once.
				UpdateStars();

				_startScoreCounter = false;
				NextButton.SetActive(true);
				if (!LevelManager.Instance.Level.isMiniMapLevel)
				{
					RetryButton.SetActive(LevelManager.Instance.Level is Level);
				}
                
				AudioController.Stop("sfx_ui_counter");
				AudioController.Play("sfx_ui_counter_end");

				// The badge and its effect appear only for a regular Level with NewScore set. The
				// share button is also withheld when the player is flagged as a minor.
				if ((LevelManager.Instance.Level is Level) && NewScore)
				{
					NewScoreBadge.SetActive(true);
					FXHelper.Effect badgeEffect = FXHelper.Instance.GetOrCreateEffect(_kHighscoreEffectName);
					// The effect is placed 4.5 units along -z from the badge, using the effect's
					// own cached rotation.
					FXHelper.Instance.PlayInstantEffect(badgeEffect, NewScoreBadge.transform.position -new Vector3(0,0,4.5f), badgeEffect.CachedTransform.rotation);
					
					PulseAnimator pulseAnimator = NewScoreBadge.GetComponent<PulseAnimator>();
					
					if (pulseAnimator != null) 
					{
						pulseAnimator.Pulse();
					}

					if (!AppPersistentData.General.IsAgeMinor)
					{
						StartCoroutine(ShowShareButton(true));
					}
				}
			}
		}

		// If we have reached the 'next' button yet, cycle the bouncy effect.
		if (_animTime < _timeLimit)
		{
			// Runs every frame from Start onward in unscaled time, scaling the Next button along
			// the curve even before the button is shown.
			_animTime += Time.unscaledDeltaTime;
			float currentFrameScale = NextButtonPulseCurve.Evaluate(_animTime);
			_nextButtonTransform.localScale = new Vector3(currentFrameScale, currentFrameScale, 1);
		}
		else
		{
			_animTime = 0f;
		}

		// check to see if the animations are over to show the highscore button
		if (_scoreCounter == LevelManager.Instance.CurrentScore && 
		    !_animationsAreOver && 
		    LevelManager.Instance.CurrentCharacter.IsStandingStill() &&
		    LevelManager.Instance.Level is Level &&
		    !AppPersistentData.General.IsAgeMinor)
		{
			// Reached once, after the counter equals the score and the character stands still. A
			// player logged into Facebook gets the banner. Anyone else gets the highscore button
			// sliding in, except on mini map levels, and _buttonVisible is recorded for
			// ClosePopup.
			if (ServerCommandManager.Instance.IsLoggedInFacebook())
			{
				ToggleHighScores();
			}
			else
			{
				if (!baseLevel.isMiniMapLevel)
				{
					HighscoreButton.GetComponent<TransitionSlideFromSide>().StartEffect(null);
				}

				_buttonVisible = true;
			}

			_animationsAreOver = true;
		}
	}

	/// <summary>
	/// Indexes thresholds 0 to 2. Update calls this only after ScaleThumbsUp has confirmed exactly
	/// three thresholds. For each threshold passed, the first call plays the particle effect one
	/// unit along -z from the star, and later calls switch the star on.
	/// </summary>
	void UpdateStars()
	{
		if (_scoreCounter >= LevelManager.Instance.Level.StarRatingRequirements[0])
		{
			if (_smallStarEffectPlayed)
			{
				StarRatingObject.Stars[0].StarEnabled = true;
			}
			if (!_smallStarEffectPlayed)
			{
				_starFx1 = FXHelper.Instance.GetOrCreateEffect("LevelStars_Sml");
				FXHelper.Instance.PlayInstantEffect(_starFx1,
					new Vector3(Star1Transform.position.x, Star1Transform.position.y, Star1Transform.position.z - 1), Quaternion.AngleAxis(90, new Vector3(1f, 0, 0)));

                // star will be enabled when the particles hit it
				_smallStarEffectPlayed = true;
			}
		}

		if (_scoreCounter >= LevelManager.Instance.Level.StarRatingRequirements[1])
		{
			if (_mediumStarEffectPlayed)
			{
				StarRatingObject.Stars[1].StarEnabled = true;
			}
			if (!_mediumStarEffectPlayed)
			{
				_starFx2 = FXHelper.Instance.GetOrCreateEffect("LevelStars_Med");
				FXHelper.Instance.PlayInstantEffect(_starFx2,
					new Vector3(Star2Transform.position.x, Star2Transform.position.y, Star2Transform.position.z - 1), Quaternion.AngleAxis(90, new Vector3(1f, 0, 0)));

                // star will be enabled when the particles hit it
				_mediumStarEffectPlayed = true;
			}
		}

		if (_scoreCounter >= LevelManager.Instance.Level.StarRatingRequirements[2])
		{
			if (_largeStarEffectPlayed)
			{
				StarRatingObject.Stars[2].StarEnabled = true;
			}
			if (!_largeStarEffectPlayed)
			{
				_starFx3 = FXHelper.Instance.GetOrCreateEffect("LevelStars_Lrg");
				FXHelper.Instance.PlayInstantEffect(_starFx3,
					new Vector3(Star3Transform.position.x, Star3Transform.position.y, Star3Transform.position.z - 1), Quaternion.AngleAxis(90, new Vector3(1f, 0, 0)));

                // star will be enabled when the particles hit it
				_largeStarEffectPlayed = true;
			}
		}
	}

	/// <summary>
	/// Animates the share button in when state is true and out when it is false. It scales between
	/// half and full size and fades every child sprite and text between alpha 0 and its current
	/// alpha. The collider is disabled for the whole animation and re-enabled at the end.
	/// </summary>
	IEnumerator ShowShareButton(bool state)
	{
		_shareButtonIsVisible = state;

		#region Animation variables of the button:

		float t = 0;
		
		float shareBtnOffsetX = FacebookShareButtonTransform.localScale.x / 2;
		float shareBtnOffsetY = FacebookShareButtonTransform.localScale.y / 2;
		
		Vector3 startState = new Vector3(shareBtnOffsetX, shareBtnOffsetY, 1);
		// The button's current scale is taken as its full size.
		Vector3 endState = FacebookShareButtonTransform.localScale;

		#endregion
		
		if (state)
		{
			FacebookShareButtonTransform.gameObject.SetActive(true);
		}
		FacebookShareButtonTransform.gameObject.GetComponent<Collider>().enabled = false;

		#region Childs variables
		
		tk2dBaseSprite[] sprites = FacebookShareButtonTransform.GetComponentsInChildren<tk2dBaseSprite>();
		tk2dTextMesh[] texts = FacebookShareButtonTransform.GetComponentsInChildren<tk2dTextMesh>();

		Color[] spriteInitC = new Color[sprites.Length];
		Color[] textInitC = new Color[texts.Length];
		
		for (int i = 0; i < sprites.Length; i++) { spriteInitC[i] = sprites[i].color; }
		for (int i = 0; i < texts.Length; i++) { textInitC[i] = texts[i].color; }
		
		#endregion

		while (t < 1)
		{
			// Both branches use 0.5, so the animation lasts half a second of scaled time.
			t += Time.deltaTime / (state ? 0.5f : 0.5f); // slower or faster effect
			
			FacebookShareButtonTransform.localScale = !state ? 
				Vector3.Lerp(endState, startState, t) : Vector3.Lerp(startState, endState, t);

			for (int i = 0; i < sprites.Length; i++)
			{
				float a = !state ? Mathf.Lerp(spriteInitC[i].a, 0f, t) : Mathf.Lerp(0f, spriteInitC[i].a, t);
				sprites[i].color = new Color(spriteInitC[i].r, spriteInitC[i].g, spriteInitC[i].b, a);
			}

			for (int i = 0; i < texts.Length; i++)
			{
				float a = !state ? Mathf.Lerp(textInitC[i].a, 0f, t) : Mathf.Lerp(0f, textInitC[i].a, t);
				texts[i].color = new Color(textInitC[i].r, textInitC[i].g, textInitC[i].b, a);
			}

			yield return null;
		}
		
		// Snaps to the exact end scale, since t can overshoot 1 on the last frame.
		FacebookShareButtonTransform.localScale = state ? endState : startState;

		if (!state)
		{
			FacebookShareButtonTransform.gameObject.SetActive(false);
		}
		FacebookShareButtonTransform.gameObject.GetComponent<Collider>().enabled = true;
	}

	void OnRetryClicked()
	{
		// A retry costs one life. Without one, the buy-lives menu opens, and the retry happens
		// only if its close leaves enough lives.
		if (HomePlayerProfile.Player.HasEnoughLives(1))
		{
			ActivateRetry();
		}
		else
		{
			View activeMenu = ViewManager.Instance.ShowView("BuyLivesMenu", null);
			activeMenu.OnClosed += OnBuyLivesMenuClose;
		}
	}
	void OnBuyLivesMenuClose(View view)
	{
		// Unsubscribes first so this handler runs once per time the buy-lives menu is opened.
		view.OnClosed -= OnBuyLivesMenuClose;
		if (HomePlayerProfile.Player.HasEnoughLives(1))
		{
			ActivateRetry();
		}
	}
	void ActivateRetry()
	{
		// The level restarts only after the slide-out transition finishes.
		ClosePopup(RestartLevel);
	}
	void RestartLevel()
	{
		Close();
		LevelManager.Instance.RestartLevel();
	}

	void OnNextClicked()
	{
		// Clears PromptedBoosters and logs the tutorial step before sliding out and exiting the
		// level.
		LevelManager.Instance.PromptedBoosters = false;
		AnalyticsService.Instance.LogEvent (new TutorialEvent ("12_tap_next_button"));
		ClosePopup(ExitLevel);
	}

	void ClosePopup(System.Action callback)
	{
		// Cleared immediately, before any of the exit transitions run.
		LevelManager.Instance.HighscoresAreVisible = false;

		if (_shareButtonIsVisible)
		{
			StartCoroutine(ShowShareButton(false));
		}

		if (LevelManager.Instance.Level is Level)
		{
			if (_highscoresVisible)
			{
				HighscoreButton.SetActive(false);
				HighscoreBanner.GetComponent<TransitionSlideToTop>().StartEffect(null);
			}
			else if (_buttonVisible)
			{
				HighscoreButton.GetComponent<TransitionSlideToSide>().StartEffect(null);
			}
		}

		// The callback (RestartLevel or ExitLevel) runs when the container finishes sliding up.
		TallyScreenContainer.GetComponent<TransitionSlideToTop>().StartEffect(callback);
	}

	void ExitLevel()
	{
		Close();
		LevelManager.Instance.ExitLevel();
	}

	/// <summary>
	/// Back input is ignored while the tally screen is shown.
	/// </summary>
	public override void OnBack()
	{
		// Do nothing.
	}

	//=== Highscores
	
	void OnHighscoresClicked()
	{
		// Ignores clicks while the banner is already open, so the toggle cannot close it from
		// here.
		if (_highscoresVisible) { return; }

		if (ServerCommandManager.Instance.IsLoggedInFacebook())
		{
			ToggleHighScores();
			HighscoreButton.GetComponent<TransitionSlideToSide>().StartEffect(null);
		}
		else
		{
			// A player who is not logged in is sent to the login popup, and the result comes back
			// through the close callback.
			ViewManager.Instance.ShowView("PlayerProfileSwitchPopup", OnPlayerProfileSwitchPopupClosedAfterHighScoreClicked);
		}
	}

	void OnPlayerProfileSwitchPopupClosedAfterHighScoreClicked(View view)
	{
		// Removes itself from OnClosed, then treats the current Facebook login state as the login
		// result.
		view.OnClosed -= OnPlayerProfileSwitchPopupClosedAfterHighScoreClicked;
		OnLoginStatusChange(ServerCommandManager.Instance.IsLoggedInFacebook());
	}

	void ToggleHighScores()
	{
		_highscoresVisible = !_highscoresVisible;

		if (_highscoresVisible)
		{
			HighscoreBanner.SetActive(true);
			// HighscoresAreVisible becomes true only when the slide-in completes. On hiding, it is
			// cleared at once and the banner is deactivated only after sliding out.
			HighscoreBanner.GetComponent<TransitionSlideFromTop>().StartEffect(delegate() { LevelManager.Instance.HighscoresAreVisible = true; });

			LevelManager.Instance.CurrentCharacter.PlayFacebookIdle();
		}
		else
		{
			LevelManager.Instance.HighscoresAreVisible = false;

			HighscoreButton.GetComponent<TransitionSlideFromSide>().StartEffect(null);
			HighscoreBanner.GetComponent<TransitionSlideToTop>().StartEffect(delegate() { HighscoreBanner.SetActive(false); });
		}

		// On mini map levels the banner is forced inactive whichever way it was toggled.
		if (isminilevel)
		{
			HighscoreBanner.gameObject.SetActive(false);
		}
	}
	
	void OnLoginStatusChange(bool success)
	{
		// Unsubscribes from OnLoginFacebook so repeated login events do not re-enter. On failure
		// nothing changes.
		ServerCommandManager.Instance.OnLoginFacebook -= OnLoginStatusChange;
        
		if (success)
		{
			if (_neverLoggedIntoFacebook)
			{
				FacebookIncentiveBanner.SetActive(false);
			}
			HighscoresIcon.SetSprite(_kTrophyIconName);
			// Now that the player is logged in, this call takes the branch that opens the banner.
			OnHighscoresClicked();
		}
	}

	void OnShareFacebookClick()
	{
		// Disabling the collider and showing the posting text blocks repeated taps until a result
		// callback restores them.
		FacebookShareButtonTransform.gameObject.GetComponent<Collider>().enabled = false;
		ShareHighscoreText.text = SellariaLocalization.Instance.GetValue(_kSharingHighscoreKey);

		// The first share is logged under its own event name and clears the flag, so later shares
		// use the regular event.
		if (HomePlayerProfile.Stats.FirstTimeFBShareHighScore)
		{
			AnalyticsService.Instance.LogEvent (new FacebookEvent("first_time_share_high_score", -1));
			HomePlayerProfile.Stats.FirstTimeFBShareHighScore = false;
		}
		else
		{
			AnalyticsService.Instance.LogEvent (new FacebookEvent("share_high_score", -1));
		}

		if (!ServerCommandManager.Instance.IsLoggedInFacebook())
		{
			ViewManager.Instance.ShowView("PlayerProfileSwitchPopup", OnPlayerProfileSwitchPopupClosedAfterShare);
		}
		else if (LevelManager.Instance.Level is Level)
		{
			int score = LevelManager.Instance.CurrentScore;

			string levelName;
			
			// Mini map levels are posted as "MiniLevel n" and other levels as "Level n".
			if (LevelManager.Instance.Level.isMiniMapLevel){
				levelName = "MiniLevel " + (LevelManager.Instance.Level as Level).LevelNumber;
			}
			else {
				levelName = "Level " + (LevelManager.Instance.Level as Level).LevelNumber;
			}

			ServerCommandManager.Instance.PostOpenGraphHighscoreToWall(score, levelName, OnShareFacebookClickSuccess);
		}
	}

	void OnPlayerProfileSwitchPopupClosedAfterShare(View view)
	{
		view.OnClosed -= OnPlayerProfileSwitchPopupClosedAfterShare;
		// Counts as a success only if both the server session and the Facebook SDK report a login.
		OnHighscoresLoginCompleted(ServerCommandManager.Instance.IsLoggedInFacebook() && 
		                           FB.IsLoggedIn);
	}

	/// <summary>
	/// On success it switches the icon to the trophy, opens the highscores, and posts the score
	/// with a "Level n" name. On failure it re-enables the button with the idle label.
	/// </summary>
	void OnHighscoresLoginCompleted(bool success)
	{
		if (success)
		{
			if (LevelManager.Instance.Level is Level)
			{
				int score = LevelManager.Instance.CurrentScore;
				string levelName = "Level " + (LevelManager.Instance.Level as Level).LevelNumber;

				HighscoresIcon.SetSprite(_kTrophyIconName);

				OnHighscoresClicked();
				ServerCommandManager.Instance.PostOpenGraphHighscoreToWall(score, levelName, OnShareFacebookClickSuccess);
			}
		}
		else
		{
			FacebookShareButtonTransform.gameObject.GetComponent<Collider>().enabled = true;
			ShareHighscoreText.text = SellariaLocalization.Instance.GetValue(_kShareHighscoreKey);
		}
	}

	void OnShareFacebookClickSuccess(bool success, bool cancelled)
	{
		// Only a post that succeeds without being cancelled hides the button and shows the posted
		// label. A cancel or a failure makes the button tappable again with the idle label.
		if (success)
		{
			if (!cancelled)
			{
				StartCoroutine(ShowShareButton(false));

				FacebookShareButtonTransform.gameObject.GetComponent<Collider>().enabled = false;
				ShareHighscoreText.text = SellariaLocalization.Instance.GetValue(_kSharedHighscoreKey);
			}
			else
			{
				FacebookShareButtonTransform.gameObject.GetComponent<Collider>().enabled = true;
				ShareHighscoreText.text = SellariaLocalization.Instance.GetValue(_kShareHighscoreKey);
			}
		}
		else
		{
			FacebookShareButtonTransform.gameObject.GetComponent<Collider>().enabled = true;
			ShareHighscoreText.text = SellariaLocalization.Instance.GetValue(_kShareHighscoreKey);
		}
	}
	#endregion
}
