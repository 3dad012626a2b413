/*
 * Drives the in-game heads-up display. Awake collects the five top-bar animators, sets the
 * background colours and subscribes to Boov destruction events, and Start ties the score meter to
 * the level's score. Activating or deactivating a power-up runs a coroutine that staggers the
 * other power-ups along PowerupHideCurve, moves the chosen one and fades its message; activation
 * then turns on a background colour pulse in Update that lasts until deactivation. The slide
 * coroutines move the power-up container sideways and share _powerUpsHidden with ShowPowerUps and
 * HidePowerUps. _backgroundLerpRatio is shared by Update, the background lerp coroutines and the
 * tap check that fires a character's special move.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Exposes itself through the static Instance, so a later HUD's Awake replaces the reference held
/// by any earlier one.
/// </summary>
public class GameHUD : MonoBehaviour {
    /// <summary>
    /// Slots in _topElementsAnimators. HideGameHUD walks every index below
    /// kLifeContainerAnimatorIndex, so the score meter, goal container and pause button must keep
    /// indices 0 to 2, with the life and currency boxes after them.
    /// </summary>
    private const int kScoreMeterAnimatorIndex = 0;
    private const int kGoalContainerAnimatorIndex = 1;
    private const int kPauseButtonAnimatorIndex = 2;
    private const int kLifeContainerAnimatorIndex = 3;
    private const int kVirtualCurrencyContainerIndex = 4;


    /// <summary>
    /// Selects which top-bar animators ShowTopElements eases in or out; the mapping for each value
    /// is in that method.
    /// </summary>
    public enum TopMenuState {
        None,
        Normal,
        LifeAndCurrency,
        Life,
        Currency,
    }


    public GameTimer GameTimer;
    public MoveCounter MoveCounter;
    public ScoreMeter ScoreMeter;
    public GoalContainer GoalContainer;
    public tk2dUIItem PauseButton;
    public NewLivesBox LifeContainer;
    public VirtualCurrencyBox VirtualCurrencyContainer;
    public GameObject CarDashBottom;
    public GameObject CarDashTop;
    public SpecialMoveMeter SpecialMoveMeter;
    public tk2dCameraAnchor AnchorTopLeft;
    public tk2dCameraAnchor AnchorTopRight;
    public GameObject GoalContainerAnchorPointLeft;
    public GameObject GoalContainerAnchorPointRight;
    public CharacterMoveBuyPrompt CharacterMoveBuyPrompt;
    /// <summary>
    /// Power-up buttons in bar order; AnimatePowerups moves an activated power-up to the
    /// InitialPosition of index 0.
    /// </summary>
    public PowerUp[] Powerups;
    /// <summary>
    /// Vertical offset over time for the staggered power-up motion; its last key's time sets the
    /// motion's length and its last value the final offset.
    /// </summary>
    public AnimationCurve PowerupHideCurve;
    public tk2dTextMesh PowerupText;
    public tk2dTextMesh PowerMoveText;
    public GameObject Background;
    public EaseInEaseOutAnimator PowerupsAnimator;
    public GameObject PowerupsContainer;
    public Transform MysteryGiftPosition;
    public List<Collider> ObjectsToBlockSpecialAbilityUsage;
    public TimedAnimationManager GoalsMultiplierAnimations;
    public TimedAnimationManager MultiplierTextAnimations;
    /// <summary>
    /// Length of a PowerBoovs damage chain, counted with a floor of 1, at which
    /// ShowVisualFeedbackMultiplier starts both multiplier animations.
    /// </summary>
    public int FirstVisualFeedbackMultiplier = 4;

    /// <summary>
    /// Seconds for one leg of the background colour lerp, used by Update and by both background
    /// lerp coroutines.
    /// </summary>
    private float _backgroundLerpDuration = 0.6f;
    /// <summary>
    /// Direction of the next pulse leg in Update: true lerps from _minBackgroundColor to
    /// _maxBackgroundColor, false goes back. The background coroutines set it when they finish, so
    /// a later pulse continues away from the colour they left.
    /// </summary>
    private bool _backgroundLerpingIn = true;
    /// <summary>
    /// Set when an activation animation finishes and cleared when deactivation starts; while it is
    /// true, Update pulses the background.
    /// </summary>
    private bool _powerupActivated;
    /// <summary>
    /// Progress from 0 to 1 of the current background leg. It is written by Update,
    /// LerpBackgroundIn, LerpBackgroundOut and StopBackgroudLerping, and the special-move tap in
    /// Update waits until it reaches 1.
    /// </summary>
    private float _backgroundLerpRatio;
    /// <summary>
    /// Starts true, so the first ShowPowerUps or SlidePowerupsToTheRight call acts. It stops
    /// repeated show, hide and slide calls from restarting their animations.
    /// </summary>
    private bool _powerUpsHidden = true;
    private Color _minBackgroundColor;
    private Color _maxBackgroundColor;

    private Transform _powerupsContainerTransform;
    /// <summary>
    /// True while either slide coroutine runs, so the opposite slide knows to stop it and resume
    /// from the container's current x.
    /// </summary>
    private bool _powerupsSlidingIsAnimating;
    /// <summary>
    /// Right-hand end of both slides, filled in Start.
    /// </summary>
    private Vector3 _powerupsContainerInitialPosition;
    /// <summary>
    /// Guard for AnimatePowerups: a call made while one is running returns without animating and
    /// without invoking its callback.
    /// </summary>
    private bool _powerUpsCurrentlyAnimating;
    private EaseInEaseOutAnimator[] _topElementsAnimators;

    public static GameHUD Instance;

    /// <summary>
    /// Holds the last state passed to ShowTopElements.
    /// </summary>
    public TopMenuState TopElementState { get; protected set; }
    public bool PlayRestrictionSounds { get; set; }
    public bool ArePowerUpsCurrentlyAnimating {
        get { return _powerUpsCurrentlyAnimating; }
    }


    /// <summary>
    /// Only gathers components and sets defaults here; the work that needs LevelManager.Instance
    /// waits for Start.
    /// </summary>
    void Awake() {
        Instance = this;

        // Attach to the global Destruction callback
        Boov.OnDestructionCallBack += ShowVisualFeedbackMultiplier;

        // The top bar starts in the Normal state, and the car dash objects stay off until
        // SetCarDash enables them.
        TopElementState = TopMenuState.Normal;
        PlayRestrictionSounds = true;
        CarDashBottom.SetActive(false);
        CarDashTop.SetActive(false);

        // Filled in the order given by the k constants, which ShowTopElements and HideGameHUD
        // index into; each of the five top elements needs an EaseInEaseOutAnimator component.
        _topElementsAnimators = new EaseInEaseOutAnimator[5];
        _topElementsAnimators[kScoreMeterAnimatorIndex] = ScoreMeter.GetComponent<EaseInEaseOutAnimator>();
        _topElementsAnimators[kGoalContainerAnimatorIndex] = GoalContainer.GetComponent<EaseInEaseOutAnimator>();
        _topElementsAnimators[kPauseButtonAnimatorIndex] = PauseButton.GetComponent<EaseInEaseOutAnimator>();
        _topElementsAnimators[kLifeContainerAnimatorIndex] = LifeContainer.GetComponent<EaseInEaseOutAnimator>();
        _topElementsAnimators[kVirtualCurrencyContainerIndex] = VirtualCurrencyContainer.GetComponent<EaseInEaseOutAnimator>();

        // End colours of the background pulse. Update later moves _minBackgroundColor to the
        // midpoint between white and the maximum, so only the first leg of a pulse starts at
        // white.
        _minBackgroundColor = Color.white;
        _maxBackgroundColor = new Color(0.0353f, 0.1059f, 0.1843f, 1.0f);

        _powerupsContainerTransform = PowerupsContainer.transform;

        FixTopMenuWidth();

        // Tell the GoalContainer to update its original position and scale
        // so that they are properly set on the update after this one
        _topElementsAnimators[kGoalContainerAnimatorIndex].UpdateOriginalPositionAndScale();

        // Make the special move meter forcefully hidden
        SpecialMoveMeter.ForceHidden = true;
    }


    /// <summary>
    /// Makes two independent checks each frame: the background pulse while a power-up is active,
    /// and a click that triggers the current character's special move.
    /// </summary>
    void Update() {
        if (_powerupActivated) {
            // Each leg takes _backgroundLerpDuration seconds; with 0.6 and a 1/60 s frame, the
            // ratio grows by about 0.028 per frame, or about 36 frames per leg.
            if (_backgroundLerpRatio < 1f) {
                _backgroundLerpRatio += Time.deltaTime/_backgroundLerpDuration;

                Color lerpedColor;
                if (_backgroundLerpingIn) {
                    lerpedColor = Color.Lerp(_minBackgroundColor, _maxBackgroundColor, _backgroundLerpRatio);
                }
                else {
                    lerpedColor = Color.Lerp(_maxBackgroundColor, _minBackgroundColor, _backgroundLerpRatio);
                }

                Background.GetComponent<Renderer>().material.SetColor("_Color", lerpedColor);
                for (int i = 0; i < LevelManager.Instance.ItemsToFadeOutWithBackground.Count; i++) {
                    LevelManager.Instance.ItemsToFadeOutWithBackground[i].material.SetColor("_Color", lerpedColor);
                }
            }

            // After the first leg from white, the low end becomes halfway between white and the
            // maximum. The pulse then swings between that midpoint and the full colour, reversing
            // direction each leg.
            if (_backgroundLerpRatio >= 1f) {
                _minBackgroundColor = Color.Lerp(Color.white, _maxBackgroundColor, 0.5f);
                _backgroundLerpingIn = !_backgroundLerpingIn;
                _backgroundLerpRatio = 0f;
            }
        }

        // The pulse above resets the ratio to 0 whenever it reaches 1, so this check never passes
        // while a power-up is active. It passes once LerpBackgroundIn, LerpBackgroundOut or
        // StopBackgroudLerping has left the ratio at 1 or more. IsSpecialActivated must also be
        // true, SpecialMoveActivated false, and the click must not land on a blocking collider.
        if (Input.GetMouseButtonDown(0)
            && !LevelManager.Instance.Paused
            && LevelManager.Instance.CurrentCharacter != null
            && LevelManager.Instance.CurrentCharacter.IsSpecialActivated
            && !LevelManager.Instance.CurrentCharacter.SpecialMoveActivated
            && !BlockSpecialMoveInputItemWasHit()
            && _backgroundLerpRatio >= 1f) {

            LevelManager.Instance.CurrentCharacter.UseSpecialMove();
        }
    }


    /// <summary>
    /// Needs LevelManager.Instance and its Level to be set by the time it runs.
    /// </summary>
    private void Start() {
        ScoreMeter.Init(LevelManager.Instance.Level);
        // Keeps ScoreMeter.Score in step with every later score change.
        LevelManager.Instance.OnScoreChanged += OnScoreChanged;

        GoalContainer.Level = LevelManager.Instance.Level;

        // Initialize Power-ups container. Add offset to its y position since powerups
        // are supposed to be outside of the screen
        float panelYPosition = _powerupsContainerTransform.localPosition.y + PowerupsContainer.GetComponent<EaseInEaseOutAnimator>().OffsetY;
        // Only y carries the animator's OffsetY; x and z are the container's current local values,
        // and the slide coroutines change only x relative to this point.
        _powerupsContainerInitialPosition = new Vector3(_powerupsContainerTransform.localPosition.x, panelYPosition, _powerupsContainerTransform.localPosition.z);
    }


    public void Reset() {
        GameTimer.Reset();
        MoveCounter.Reset();
    }


    /// <summary>
    /// Removing the handler stops the static event from calling into this destroyed HUD.
    /// </summary>
    private void OnDestroy() {
        // Detach from the global Destruction callback
        Boov.OnDestructionCallBack -= ShowVisualFeedbackMultiplier;
    }


    /// <summary>
    /// Forces both camera anchors to recompute first, so the anchor points are read after their
    /// anchors have been positioned. The goal container's maximum width becomes their horizontal
    /// distance; points at x -3 and 5 give 8.
    /// </summary>
    private void FixTopMenuWidth() {
        AnchorTopLeft.ForceUpdateTransform();
        AnchorTopRight.ForceUpdateTransform();

        var ptLeft = GoalContainerAnchorPointLeft.transform.position.x;
        var ptRight = GoalContainerAnchorPointRight.transform.position.x;
        GoalContainer.ContainerMaxWidth = Mathf.Abs(ptRight - ptLeft);
    }


    private void OnPauseClicked() {
        PauseGame();
    }


    private void OnTryAgainClicked() { }
    private void OnContinueClicked() { }
    private void OnQuitClicked() { }


    private void OnScoreChanged(int newScore) {
        ScoreMeter.Score = newScore;
    }


    // ==========================
    // POWERUPS
    // ==========================

    public void ActivatePowerup(PowerUp activatedPowerup, System.Action callback = null) {
        // If another power-up animation is running, the coroutine does nothing and the callback is
        // never invoked; ArePowerUpsCurrentlyAnimating exposes that state.
        StartCoroutine(AnimatePowerups(activatedPowerup, callback, true));
    }
    
    public Vector3 GetPowerupNormalPosition(PowerUp powerup) {
        // PowerupsAnimator applies its own offsets to the power-up's InitialPosition.
        return PowerupsAnimator.GetPositionWithOffsets(powerup.InitialPosition);
    }

    public void ShowPowerupsAndSpecialMovesMeter() {
        // The type test also fails for a null level, in which case nothing changes.
        if (LevelManager.Instance.Level is Level) {
            ShowPowerUps();
            // Setting ForceHidden to true and then clearing it unless MustHideSpecialMove returns
            // true leaves it equal to MustHideSpecialMove() before Show runs.
            SpecialMoveMeter.ForceHidden = true;
            if (!LevelManager.Instance.CurrentCharacter.MustHideSpecialMove()) {
                SpecialMoveMeter.ForceHidden = false;
            }
            SpecialMoveMeter.Show();
            CharacterMoveBuyPrompt.Hide();
            // During a tutorial, the top bar keeps whatever state it had.
            if (!LevelManager.Instance.InTutorial) {
                ShowTopElements(TopMenuState.Normal);
            }
        }
    }


    /// <summary>
    /// Raycasts from the UI camera through the cursor and checks only the first collider hit; with
    /// no hit or an empty list, it returns false.
    /// </summary>
    private bool BlockSpecialMoveInputItemWasHit() {
        Ray ray = LevelManager.Instance.UICamera.ScreenPointToRay(Input.mousePosition);

        RaycastHit hit;
        bool hitItem = false;
        if (Physics.Raycast(ray, out hit)) {
            for (int i = 0; i < ObjectsToBlockSpecialAbilityUsage.Count; i++) {
                hitItem |= hit.collider == ObjectsToBlockSpecialAbilityUsage[i];
            }
        }

        return hitItem;
    }


    /// <summary>
    /// Acts only when the shared _powerUpsHidden flag changes, so repeated calls do not restart the
    /// animator.
    /// </summary>
    public void HidePowerUps() {   
        if (!_powerUpsHidden) {
            _powerUpsHidden = true;
            PowerupsAnimator.EaseOut();
        }
    }


    public void ShowPowerUps() {
        if (_powerUpsHidden) {
            _powerUpsHidden = false;
            PowerupsAnimator.EaseIn();
        }
    }
    
    
    /// <summary>
    /// Hides the power-ups, shows the buy prompt and switches the top bar to the Currency layout;
    /// ShowPowerupsAndSpecialMovesMeter reverses all three.
    /// </summary>
    public void ShowCharacterMovePrompt() {
        HidePowerUps();
        CharacterMoveBuyPrompt.Show();
        ShowTopElements(TopMenuState.Currency);
        AudioController.Play("sfx_ui_powerup_character_select");
    }


    /// <summary>
    /// Called for each Boov destruction through the static callback. It starts both multiplier
    /// animations only when both exist, neither is running, and the chain's PowerBoovs count,
    /// floored at 1, equals FirstVisualFeedbackMultiplier. With the default 4, a count of 4 fires
    /// them while 3 or 5 do not; a count of 0 reads as 1.
    /// </summary>
    private void ShowVisualFeedbackMultiplier(Damageable.DamageContext context) {
        if (GoalsMultiplierAnimations != null && MultiplierTextAnimations != null &&
            !GoalsMultiplierAnimations.IsActive && !MultiplierTextAnimations.IsActive &&
            System.Math.Max(1, context.GetDamageTypeCountInChain(Damageable.DamageTypes.PowerBoovs)) == FirstVisualFeedbackMultiplier) {

            GoalsMultiplierAnimations.StartAnimation();
            MultiplierTextAnimations.StartAnimation();
        }
    }


    public void HidePowerUpsAndCharacterMovePrompt() {
        // The prompt is hidden, and the top bar returned to Normal, only when its animator is
        // neither Hidden nor EasingOut; the special move meter and power-ups are hidden in every
        // case.
        if (CharacterMoveBuyPrompt.AnimatorState != EaseInEaseOutAnimator.States.Hidden && CharacterMoveBuyPrompt.AnimatorState != EaseInEaseOutAnimator.States.EasingOut) {
            CharacterMoveBuyPrompt.Hide();
            ShowTopElements(TopMenuState.Normal);
        }

        SpecialMoveMeter.Hide();
        HidePowerUps();
    }


    public void ToggleCharacterMovePrompt() {
        // In any state other than Hidden or Shown, such as EasingOut, the toggle does nothing.
        if (CharacterMoveBuyPrompt.AnimatorState == EaseInEaseOutAnimator.States.Hidden) {
            ShowCharacterMovePrompt();
        }
        else if (CharacterMoveBuyPrompt.AnimatorState == EaseInEaseOutAnimator.States.Shown) {
            ShowPowerupsAndSpecialMovesMeter();
        }
    }


    /// <summary>
    /// Skips a null array and null entries; each power-up decides for itself whether it needs
    /// deactivating.
    /// </summary>
    public void DeactivateAllPowerup() {
        if (Powerups != null) {
            for (int i = 0; i < Powerups.Length; i++) {
                if (Powerups[i] != null) {
                    Powerups[i].DeactivateIfActive();
                }
            }
        }
    }


    public void DeactivatePowerup(PowerUp activatedPowerup, System.Action callback = null) {
        StartCoroutine(AnimatePowerups(activatedPowerup, callback, false));
    }
    
    
    public void ActivateCharacterPowerMove(Character characterUsed, System.Action callback = null)
    {
        StartCoroutine(AnimateCharPowerMove(characterUsed, callback));
    }


    /// <summary>
    /// Animates the power-up bar as activatedPowerup is switched on or off. activatedPowerup must
    /// appear exactly once in Powerups, because the other entries fill arrays of Length - 1. All
    /// colliders stay disabled during the motion; afterwards, activation enables only the chosen
    /// one's collider and deactivation enables them all.
    /// </summary>
    private IEnumerator AnimatePowerups(PowerUp activatedPowerup, System.Action callback, bool activateState) {
        if (!_powerUpsCurrentlyAnimating) {
            _powerUpsCurrentlyAnimating = true;
            DisablePowerupsColliders();
            
            // Get initial positions of powerups
            PowerUp[] powerups = new PowerUp[Powerups.Length - 1];
            Vector3[] initialPowerupPositions = new Vector3[Powerups.Length - 1];
            float[] powerupRatios = new float[Powerups.Length - 1];
            int powerupCount = 0;
            for (int i = 0; i < Powerups.Length; i++) {
                // Activation collects the others in array order and deactivation in reverse, so
                // the staggered motion runs in opposite directions.
                int powerupIndex = activateState ? i : (Powerups.Length - 1) - i;
                if (Powerups[powerupIndex] != activatedPowerup) {
                    powerups[powerupCount] = Powerups[powerupIndex];
                    initialPowerupPositions[powerupCount] = Powerups[powerupIndex].CachedTransform.localPosition;
                    powerupRatios[powerupCount] = 0;
                    powerupCount++;
                }
            }
            
            // Get initial and final position of the activated powerup
            Vector3 initialActivatedPowerupPosition = activateState ? Powerups[0].InitialPosition : activatedPowerup.InitialPosition;
            Vector3 finalActivatedPowerupPosition = activatedPowerup.CachedTransform.localPosition;
            const float TOTAL_MOVE_DISTANCE = 800f;
            float powerupAnimationRatio = 0f;
            // Gives a constant speed of about 800 units per second: a 200-unit gap yields a ratio
            // speed of 4 and a 0.25 s move. A zero gap makes the speed infinite, so the move
            // finishes in one frame.
            float powerupAnimationSpeed = TOTAL_MOVE_DISTANCE/Mathf.Abs(initialActivatedPowerupPosition.x - finalActivatedPowerupPosition.x);

            // Text Alpha lerp properties
            Color initialAlpha = PowerupText.color;
            float textLerpRatio = 0f;
            
            // Length of the hide curve in seconds, taken from its last key; each non-chosen
            // power-up starts 0.1 s after the previous one.
            float curveTotalTime = PowerupHideCurve.keys[PowerupHideCurve.length - 1].time;
            float curveDelayFactor = 0.1f;
            float timeSinceAnimationStarted = 0f;
            // Example: with five power-ups (four others) and a curve ending at 0.5 s, the loop
            // runs at least 0.5 + 0.4 = 0.9 s, and the chosen power-up starts moving at 0.4 s.
            float animationTotalTime = (curveTotalTime + curveDelayFactor*powerups.Length);
            
            // The message is set and shown fully transparent, then faded in after the move.
            if (activateState) {
                PowerupText.color = new Color(PowerupText.color.r, PowerupText.color.g, PowerupText.color.b, 0);
                PowerupText.text = activatedPowerup.ActivationMessage;
                PowerupText.gameObject.SetActive(true);
            }
            else {
                _backgroundLerpRatio /= 2.5f;
                // Resetting the low end to white makes the next activation's first pulse leg start
                // from white; the fade-out coroutine takes over the background while the pulse is
                // off.
                _minBackgroundColor = Color.white;
                StartCoroutine(LerpBackgroundOut());
                _powerupActivated = false;
            }
            
            // Animate powerup moving up/down
            while (timeSinceAnimationStarted < animationTotalTime || powerupAnimationRatio < 1f || textLerpRatio < 1f) {
                timeSinceAnimationStarted += Time.deltaTime;
                for (int i = 0; i < powerups.Length; i++) {
                    PowerUp powerup = powerups[i];
                    float startDelay = curveDelayFactor * i;
                        
                    // Each power-up advances once its delay has passed. On the first frame past
                    // the curve's end, it is snapped to its final height and then left alone.
                    if (timeSinceAnimationStarted >= startDelay && powerupRatios[i] < curveTotalTime) {
                        powerupRatios[i] += Time.deltaTime;

                        if (powerupRatios[i] <= curveTotalTime) {                            
                            float offset = PowerupHideCurve.Evaluate(powerupRatios[i]);
                            // Activation adds the curve offset and deactivation subtracts it, both
                            // relative to the height the power-up had when the coroutine began.
                            float yPosition = initialPowerupPositions[i].y + (activateState ? offset : -offset);
                            powerup.CachedTransform.localPosition = new Vector3(initialPowerupPositions[i].x, yPosition, initialPowerupPositions[i].z);
                        }
                        else {
                            // Final heights come from InitialPosition, not the starting position:
                            // InitialPosition.y plus the curve's last value when activating, and
                            // InitialPosition.y itself when deactivating.
                            float offset = powerup.InitialPosition.y + PowerupHideCurve.keys[PowerupHideCurve.length - 1].value;
                            float finalPosition = activateState ? offset : powerup.InitialPosition.y;
                            powerup.CachedTransform.localPosition = new Vector3(initialPowerupPositions[i].x, finalPosition, initialPowerupPositions[i].z);
                        }
                    }
                }

                // The chosen power-up waits until the last stagger delay has passed before moving;
                // the text fade runs only after the move ends and lasts 0.25 s.
                if (timeSinceAnimationStarted >= curveDelayFactor*powerups.Length) {
                    if (powerupAnimationRatio < 1) {                            
                        powerupAnimationRatio += Time.deltaTime*powerupAnimationSpeed;
                        activatedPowerup.CachedTransform.localPosition = Vector3.Lerp(finalActivatedPowerupPosition, initialActivatedPowerupPosition, powerupAnimationRatio);
                    }
                    else if (powerupAnimationRatio >= 1 && textLerpRatio < 1){
                        textLerpRatio += Time.deltaTime/0.25f;

                        var lerpedAlpha = activateState ? Mathf.Lerp(0f, 1f, textLerpRatio) : Mathf.Lerp(1f, 0f, textLerpRatio);
                        PowerupText.color = new Color(initialAlpha.r, initialAlpha.g, initialAlpha.b, lerpedAlpha);
                        PowerupText.Commit();
                    }
                }

                yield return null;
            }
            
            // Activation leaves the message visible and starts the background pulse in Update. The
            // callback runs before the colliders are restored, and the guard flag is cleared last.
            PowerupText.gameObject.SetActive(activateState);
            if (activateState) {
                _powerupActivated = true;
            }
            if (callback != null) {
                callback();
            }
            
            if (activateState) {
                activatedPowerup.GetComponent<Collider>().enabled = true;
            }
            else {
                EnablePowerupsColliders();
            }
            
            _powerUpsCurrentlyAnimating = false;
        }
    }
    
    public void ShowHidePowerup(List<PowerUp> powerups, bool hide = true) {
        StartCoroutine(CoroutineShowHidePowerup(powerups, hide));
    }

    /// <summary>
    /// Moves the given power-ups along PowerupHideCurve with the same 0.1 s stagger as
    /// AnimatePowerups; hiding adds the curve offset and showing subtracts it. Colliders are
    /// switched before any movement. There is no running guard here, so overlapping calls on the
    /// same power-ups both write their positions.
    /// </summary>
    private IEnumerator CoroutineShowHidePowerup(List<PowerUp> powerups, bool hide = true) {
        for(int i = 0; i < powerups.Count; i++) {             
            powerups[i].GetComponent<Collider>().enabled = !hide;
        }
            
        // Get initial positions of powerups
        Vector3[] initialPowerupPositions = new Vector3[powerups.Count];
        float[] powerupRatios = new float[powerups.Count];
        for (int i = 0; i < powerups.Count; i++) {
            initialPowerupPositions[i] = powerups[i].CachedTransform.localPosition;
            powerupRatios[i] = 0;
        }
            
        float curveTotalTime = PowerupHideCurve.keys[PowerupHideCurve.length - 1].time;
        float curveDelayFactor = 0.1f;
        float timeSinceAnimationStarted = 0f;
        float animationTotalTime = (curveTotalTime + curveDelayFactor*powerups.Count);
            
        // Animate powerup moving up/down
		while (timeSinceAnimationStarted < animationTotalTime) {
			timeSinceAnimationStarted += Time.deltaTime;
			for (int i = 0; i < powerups.Count; i++) {
				PowerUp powerup = powerups[i];
				float startDelay = curveDelayFactor * i;
									
				if (timeSinceAnimationStarted >= startDelay && powerupRatios[i] < curveTotalTime) {
					powerupRatios[i] += Time.deltaTime;

                    if (powerupRatios[i] <= curveTotalTime) {                            
                        float offset = PowerupHideCurve.Evaluate(powerupRatios[i]);
                        float yPosition = initialPowerupPositions[i].y + (!hide ? -offset : offset);
                        powerup.CachedTransform.localPosition = new Vector3(initialPowerupPositions[i].x, yPosition, initialPowerupPositions[i].z);
                    }
                    else {
                        // Hidden power-ups end at InitialPosition.y plus the curve's last value,
                        // and shown ones end at InitialPosition.y, whatever height they started
                        // from.
                        float offset = powerup.InitialPosition.y + PowerupHideCurve.keys[PowerupHideCurve.length - 1].value;
                        float finalPosition = !hide ? powerup.InitialPosition.y : offset;
                        powerup.CachedTransform.localPosition = new Vector3(initialPowerupPositions[i].x, finalPosition, initialPowerupPositions[i].z);
                    }
                }
            }

            yield return null;
		}
    }
    
    public void PlayHornSound() {
        AudioController.Play("sfx_car_klaxon");
    }
    
   
    private IEnumerator AnimateCharPowerMove(Character characterUsed, System.Action callback) {
        yield return null;
    }

    /// <summary>
    /// Fades the background and LevelManager's fade items from white to the maximum colour over
    /// _backgroundLerpDuration, then sets the pulse direction so a later pulse leg lerps away from
    /// the maximum. It leaves _backgroundLerpRatio at 1 or more, which lets the special-move tap
    /// through.
    /// </summary>
    private IEnumerator LerpBackgroundIn() {
        _backgroundLerpRatio = 0f;
        while (_backgroundLerpRatio < 1f) {
            _backgroundLerpRatio += Time.deltaTime/_backgroundLerpDuration;
            Color lerpedColor = Color.Lerp(Color.white, _maxBackgroundColor, _backgroundLerpRatio);
            Background.GetComponent<Renderer>().material.SetColor("_Color", lerpedColor);
            for (int i = 0; i < LevelManager.Instance.ItemsToFadeOutWithBackground.Count; i++) {
                LevelManager.Instance.ItemsToFadeOutWithBackground[i].material.SetColor("_Color", lerpedColor);
            }
            yield return null;
        }
        _backgroundLerpingIn = false;
    }
    
    /// <summary>
    /// Reverse of LerpBackgroundIn: fades from the maximum colour to white, then marks the next
    /// pulse leg as lerping in.
    /// </summary>
    private IEnumerator LerpBackgroundOut() {
        _backgroundLerpRatio = 0f;

        while (_backgroundLerpRatio < 1f) {
            _backgroundLerpRatio += Time.deltaTime/_backgroundLerpDuration;
            Color lerpedColor = Color.Lerp(_maxBackgroundColor, Color.white, _backgroundLerpRatio);
            Background.GetComponent<Renderer>().material.SetColor("_Color", lerpedColor);
            for (int i = 0; i < LevelManager.Instance.ItemsToFadeOutWithBackground.Count; i++) {
                LevelManager.Instance.ItemsToFadeOutWithBackground[i].material.SetColor("_Color", lerpedColor);
            }
            yield return null;
        }
        _backgroundLerpingIn = true;
    }
    
    /// <summary>
    /// Setting the ratio to 1 ends a running background coroutine at its next loop check; when no
    /// power-up pulse runs, it also lets the special-move tap in Update pass.
    /// </summary>
    public void StopBackgroudLerping() {
        _backgroundLerpRatio = 1;
    }


    /// <summary>
    /// Every entry of Powerups must be non-null and have a Collider; unlike DeactivateAllPowerup,
    /// this loop skips nothing.
    /// </summary>
    private void DisablePowerupsColliders() {
        foreach (PowerUp powerup in Powerups) {
            powerup.GetComponent<Collider>().enabled = false;
        }
    }


    private void EnablePowerupsColliders() {
        foreach (PowerUp powerup in Powerups) {
            powerup.GetComponent<Collider>().enabled = true;
        }
    }


    /// <summary>
    /// Does nothing when LevelManager reports that the user cannot pause.
    /// </summary>
    public void PauseGame() {
        if (LevelManager.Instance.CanUserPauseGame()) {
            LevelManager.Instance.Pause();
            ViewManager.Instance.ShowView("PauseMenu", null);
        }
    }


    /// <summary>
    /// Cancels MoveCounter's pending currency display on every call. None, Life and Currency first
    /// run HideGameHUD on the score meter, goal container and pause button. After that, None eases
    /// life and currency out, Life eases life in and currency out, and Currency does the reverse.
    /// Normal eases all five out and LifeAndCurrency all five in. With immediate, Show and Hide
    /// replace EaseIn and EaseOut.
    /// </summary>
    public void ShowTopElements(TopMenuState state, bool immediate = false) {
        MoveCounter.ShowCurrencyWhenUpdateIsDone = false;
        TopElementState = state;
        
        switch (state) {
            case TopMenuState.None:
                HideGameHUD(immediate);
                if (immediate) {
                    _topElementsAnimators[kLifeContainerAnimatorIndex].Hide();
                    _topElementsAnimators[kVirtualCurrencyContainerIndex].Hide();
                }
                else {
                    _topElementsAnimators[kLifeContainerAnimatorIndex].EaseOut();
                    _topElementsAnimators[kVirtualCurrencyContainerIndex].EaseOut();
                }
                break;

            case TopMenuState.Normal:
                for (int i = 0; i < _topElementsAnimators.Length; i++) {
                    if (immediate) {
                        _topElementsAnimators[i].Hide();
                    }
                    else {
                        _topElementsAnimators[i].EaseOut();
                    }
                }
                break;

            case TopMenuState.LifeAndCurrency:
                for (int i = 0; i < _topElementsAnimators.Length; i++) {
                    if (immediate) {
                        _topElementsAnimators[i].Show();
                    }
                    else {
                        _topElementsAnimators[i].EaseIn();
                    }
                }
                break;

            case TopMenuState.Life:
                HideGameHUD(immediate);
                if (immediate) {
                    _topElementsAnimators[kLifeContainerAnimatorIndex].Show();
                    _topElementsAnimators[kVirtualCurrencyContainerIndex].Hide();
                }
                else {
                    _topElementsAnimators[kLifeContainerAnimatorIndex].EaseIn();
                    _topElementsAnimators[kVirtualCurrencyContainerIndex].EaseOut();
                }
                break;

            case TopMenuState.Currency:
                HideGameHUD(immediate);
                if (immediate) {
                    _topElementsAnimators[kLifeContainerAnimatorIndex].Hide();
                    _topElementsAnimators[kVirtualCurrencyContainerIndex].Show();
                }
                else {
                    _topElementsAnimators[kLifeContainerAnimatorIndex].EaseOut();
                    _topElementsAnimators[kVirtualCurrencyContainerIndex].EaseIn();
                }
                break;
        }
    }


    /// <summary>
    /// Calls Show, or EaseIn when not immediate, on the indices below kLifeContainerAnimatorIndex:
    /// the score meter, goal container and pause button.
    /// </summary>
    private void HideGameHUD(bool immediate = false) {
        for (int i = 0; i < kLifeContainerAnimatorIndex; i++) {
            if (immediate) {
                _topElementsAnimators[i].Show();
            }
            else {
                _topElementsAnimators[i].EaseIn();
            }
        }
    }
    
    /// <summary>
    /// Scales the dash sprites by the screen aspect ratio relative to 0.75 and shifts them
    /// vertically to match. At 1536 x 2048 the ratio is 0.75, so screenScale is 1 and the base
    /// values stand. At 1080 x 1920 it is 0.5625 and screenScale is 0.75: the bottom dash scales to
    /// 656.25 and drops to y -17.5, while the top dash scales to 637.5 and rises to y 45.16.
    /// </summary>
    public void SetCarDash() {
        CarDashBottom.SetActive(true);
        CarDashTop.SetActive(true);
 
        float screenRelation = ((float)Screen.width/(float)Screen.height);
        float screenScale = screenRelation/0.75f;

        Transform bottomDashTransform = CarDashBottom.transform;
        Transform topDashTransform = CarDashTop.transform;
        
        // Base scales and positions are written first, so repeated calls start from the same
        // values instead of compounding the aspect scaling.
        bottomDashTransform.localScale = new Vector3(875, 875, 875);
        topDashTransform.localScale = new Vector3(850, 850, 850);

        bottomDashTransform.localPosition = new Vector3(0f, 0f, 10f);
        topDashTransform.localPosition = new Vector3(0f, 20.16f, 12);

        bottomDashTransform.localScale = new Vector3(bottomDashTransform.localScale.x*screenScale, bottomDashTransform.localScale.y*screenScale, bottomDashTransform.localScale.z*screenScale);
        topDashTransform.localScale = new Vector3(topDashTransform.localScale.x*screenScale, topDashTransform.localScale.y*screenScale, topDashTransform.localScale.z*screenScale);
        
        bottomDashTransform.localPosition = new Vector3(bottomDashTransform.localPosition.x, bottomDashTransform.localPosition.y - (1.0f - screenScale)*70.0f, bottomDashTransform.localPosition.z);
        topDashTransform.localPosition = new Vector3(topDashTransform.localPosition.x, topDashTransform.localPosition.y + (1.0f - screenScale)*100.0f, topDashTransform.localPosition.z);
    }


    public void SlidePowerupsToTheLeft() {
        // _powerUpsHidden is shared with ShowPowerUps and HidePowerUps, so a slide is skipped if
        // the power-ups are already marked hidden by either path; the background still fades in,
        // as the special move waits for it.
        if(!_powerUpsHidden) {
            _powerUpsHidden = true;
            StartCoroutine("SlidePowerupsToTheLeftCoroutine");   
        }
        else {
            StartCoroutine(LerpBackgroundIn());
        }
    }


    /// <summary>
    /// Started by name so SlidePowerupsToTheRightCoroutine can stop it with StopCoroutine(string).
    /// It fades the background in, shows PowerMoveText, and slides the container 415 units left
    /// over 0.5 s while the text fades from transparent to opaque. Colliders stay off until it
    /// ends.
    /// </summary>
    private IEnumerator SlidePowerupsToTheLeftCoroutine() {
        StartCoroutine(LerpBackgroundIn());
        PowerMoveText.gameObject.SetActive(true);
        DisablePowerupsColliders();

        bool powerupsWereAnimatingIn = _powerupsSlidingIsAnimating;
        _powerupsSlidingIsAnimating = true;

        Vector3 initialPosition = _powerupsContainerInitialPosition;
        Vector3 finalPosition = new Vector3(_powerupsContainerInitialPosition.x - 415f, _powerupsContainerInitialPosition.y, _powerupsContainerInitialPosition.z); 

        Color initialTextColor = new Color(PowerMoveText.color.r, PowerMoveText.color.g, PowerMoveText.color.b, 0);
        Color finalTextColor = new Color(initialTextColor.r, initialTextColor.g, initialTextColor.b, 1);
        
        float ratio = 0f;
        if (powerupsWereAnimatingIn) {
            StopCoroutine("SlidePowerupsToTheRightCoroutine");
            // Resumes an interrupted right slide: the ratio is the share of the left move already
            // covered, so a container 207.5 units left of its start gives 0.5, leaving 0.25 s. The
            // stopped coroutine never reaches its own ending, so this one re-enables the
            // colliders.
            ratio = Mathf.Abs((_powerupsContainerTransform.localPosition.x - initialPosition.x) / (finalPosition.x - initialPosition.x));
        }

        while (ratio < 1) {
            ratio += Time.deltaTime / 0.5f;
            _powerupsContainerTransform.localPosition = Vector3.Lerp(initialPosition, finalPosition, ratio);
            PowerMoveText.color = Color.Lerp(initialTextColor, finalTextColor, ratio);
            
            yield return null;
        }

        _powerupsSlidingIsAnimating = false;
        EnablePowerupsColliders();
    }


    public void SlidePowerupsToTheRight() {
        if(_powerUpsHidden) {
            _powerUpsHidden = false;
            StartCoroutine("SlidePowerupsToTheRightCoroutine");
        }
    }


    /// <summary>
    /// Mirror of the left slide: resets the pulse's low end to white, fades the background back,
    /// and moves the container to _powerupsContainerInitialPosition while PowerMoveText fades out.
    /// The text object is deactivated only if the slide completes.
    /// </summary>
    private IEnumerator SlidePowerupsToTheRightCoroutine() {
        _minBackgroundColor = Color.white;
        StartCoroutine(LerpBackgroundOut());
        
        DisablePowerupsColliders();

        bool powerupsWereAnimatingOut = _powerupsSlidingIsAnimating;
        _powerupsSlidingIsAnimating = true;

        Vector3 finalPosition = _powerupsContainerInitialPosition;
        Vector3 initialPosition = new Vector3(_powerupsContainerInitialPosition.x - 415f, _powerupsContainerInitialPosition.y, _powerupsContainerInitialPosition.z);

        Color initialTextColor = new Color(PowerMoveText.color.r, PowerMoveText.color.g, PowerMoveText.color.b, 1);
        Color finalTextColor = new Color(initialTextColor.r, initialTextColor.g, initialTextColor.b, 0);

        float ratio = 0f;
        if (powerupsWereAnimatingOut) {
            StopCoroutine("SlidePowerupsToTheLeftCoroutine");
            // Same resume rule as the left slide, measured from the left end: a container 103.75
            // units right of that end gives 0.25.
            ratio = Mathf.Abs((_powerupsContainerTransform.localPosition.x - initialPosition.x) / (finalPosition.x - initialPosition.x));
        }

        while (ratio < 1) {
            ratio += Time.deltaTime / 0.5f;
            _powerupsContainerTransform.localPosition = Vector3.Lerp(initialPosition, finalPosition, ratio);
            PowerMoveText.color = Color.Lerp(initialTextColor, finalTextColor, ratio);
            yield return null;
        }

        _powerupsSlidingIsAnimating = false;
        EnablePowerupsColliders();
        PowerMoveText.gameObject.SetActive(false);
    }


    /// <summary>
    /// Only replaces the string; the slide coroutines handle its visibility and alpha.
    /// </summary>
    public void SetPowerMoveText(string text) {
        PowerMoveText.text = text;
    }
}
