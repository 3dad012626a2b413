/*
 * Drives a damageable level object that sits at one of a cycle of positions, takes hits, and
 * reacts by moving, requesting a board reshuffle or taking powers from Boovs. Awake wires the
 * Damageable's damage and destruction events to OnDamaged and OnDeath, registers with GorgManager
 * and, when power stealing is enabled, builds the absorption effects. Start caches the target
 * positions and picks either a fly-in or a direct placement. Update runs the alpha flicker and a
 * state machine whose transitions all pass through SetState and OnStateChange, which switch
 * physics and reset the shared _rate progress. Hit counters only grow in the Normal state, and
 * UpdateVisual picks a damage state from the remaining HP.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(Damageable))]
public class Gorg : LevelObject
{
	public Transform FlyInFromPosition;
	public List<Transform> PositionSequence;
	public GameObject Body;
	public List<GameObject> Holes;
	public tk2dSprite LowerBodySprite;
	public GameObject HPBarUI;
	/// <summary>
	/// UpdateVisual indexes this list from Awake on, so it needs at least one entry; index 0 is
	/// used at full HP and the last one at zero HP.
	/// </summary>
	public List<GorgDamageState> GorgDamageStates = new List<GorgDamageState>();

	/// <summary>
	/// Zero or less turns moving off; moving also needs more than one entry in the position
	/// sequence.
	/// </summary>
	public int HitsBeforeMove = 1;
	/// <summary>
	/// Zero or less turns power stealing off, and Awake then creates no absorption effects.
	/// </summary>
	public int HitsBeforePowerSteal;
	/// <summary>
	/// Upper bound on how many powered Boovs are fed in one steal.
	/// </summary>
	public int PowerStealCount;
	/// <summary>
	/// HP restored each time a fed Boov reports back through OnPowerStealFromBoov, provided the HP
	/// is still above zero.
	/// </summary>
	public int PowerStealHealValue;

	public float DefaultMovingSpeed = 1.0f;
	public float FlyInDelay;
	public float FlyInSpeed = 0.5f;

	public Vector3 MaxScaling = new Vector3(1.5f, 1.5f, 1.5f);
	public Vector3 MaxScalingOnFlyOff = new Vector3(1.15f, 1.15f, 1.15f);

	public float SmashIntensity = 0.3f;
	public float SmashDecay = 0.01f;

	public float HitShakingIntensity = 0.3f;
	public float HitShakingDecay = 0.01f;

	// Power failure flicker starts when the Gorg is below 50% health
	public float PowerFailureHpStart = 0.5f;
	/// <summary>
	/// Units per second at which _powerFailureRatio moves toward its goal.
	/// </summary>
	public float PowerFailureSpeed = 1.5f;
	/// <summary>
	/// Chance per frame of picking a new flicker goal once HP is below PowerFailureHpStart.
	/// </summary>
	public float PowerFailureFrequency = 0.1f;
	/// <summary>
	/// At zero HP the flicker goal is drawn from [1 - PowerFailureIntensity, 1].
	/// </summary>
	public float PowerFailureIntensity = 0.75f;

	public float GlowSpeed = 4.0f;
	/// <summary>
	/// Largest alpha drop from the pulse: with 0.5 and no flicker, alpha swings between 0.5 and 1.
	/// </summary>
	public float GlowIntensity = 0.5f;

	public ParticleSystem GorgMoveGlowVFX;

	/// <summary>
	/// Zero or less turns reshuffle requests off.
	/// </summary>
	public int HitsBeforeReshuffle;

	[System.Serializable]
	public class GorgDamageState
	{
		public string HPBarSpriteName; // Sprite name for HP bar
		public string HitEffectName; // Fx name for hit effect
		public int HolesCount; // How many holes to activate
		public GameObject LineEffect; // Which line/spark is active
		public Color LowerBodyColor = Color.white; // Body color
	}

	public enum States
	{
		FlyIn,
		Normal,
		Shaking,
		MovingStart,
		Moving,
		MovingEnd,
		FlyOutStart,
		FlyOutMoving
	}

	protected tk2dClippedSprite _hpBarSprite;

	private Vector3 _cachedFlyInFromPosition;
	private Animator _cachedAnimator;
	private Renderer _cachedHPBarRenderer;

	/// <summary>
	/// World positions captured in Start; it always holds at least one entry, because the object's
	/// own position is used when PositionSequence is empty.
	/// </summary>
	private List<Vector3> _cachedPositionSequences;
	private int _positionIndex;
	private Vector3 _movingToPosition;
	private float _movingSpeed = 1.0f;
	/// <summary>
	/// Progress of the current transition, advanced by _movingSpeed per second and reset to 0 by
	/// every OnStateChange.
	/// </summary>
	private float _rate;

	/// <summary>
	/// Any Gorg can set this on every Gorg; it is consumed by GoToNextPosition from the Normal
	/// state.
	/// </summary>
	private bool _needToMoveToNextPosition;

	/// <summary>
	/// These three counters grow only for damage taken in the Normal state.
	/// </summary>
	private int _hitsSinceLastMove;
	private int _hitsSinceLastReshuffle;
	private int _hitsSinceLastPowerSteal;

	/// <summary>
	/// Multipliers where 1 means no flicker; the current value eases toward the goal.
	/// </summary>
	private float _powerFailureRatio = 1.0f;
	private float _powerFailureRatioGoal = 1.0f;

	private States _currentState;

	/// <summary>
	/// Set on entering MovingEnd and cleared once _rate reaches 0.15; while it is set, collisions
	/// destroy Boovs and Bubbles.
	/// </summary>
	private bool _smashActivated;
	private bool _needToFlyIn;
	private float _currentFlyInDelayTimer;
	private bool _needToFlyOut;

	private Vector3 _hitShakingOriginalPosition;
	/// <summary>
	/// Decreases by HitShakingDecay each frame, not each second, so with the defaults the shake
	/// lasts about 30 frames.
	/// </summary>
	private float _hitShakingIntensity;

	private bool _hasPlayedMoveSound;

	/// <summary>
	/// UpdateVisual overwrites this from the current damage state.
	/// </summary>
	private string _hitEffectName = "FX_GorgHit_Green";

	private GameObject _lineSystem; // Which line VFX system to play
	public List<GameObject> LineEffects = new List<GameObject>();

	/// <summary>
	/// Number of Boovs fed in the last steal; each heal callback decreases it, and the glow stops
	/// once it reaches zero.
	/// </summary>
	private int _powerStolenCount;

	private FXHelper.Effect _absorption01VFX;
	private FXHelper.Effect _absorption02VFX;
	private FXHelper.Effect _absorption03VFX;
	private FXHelper.Effect _absorption04VFX;
	private FXHelper.Effect _absorptionFinalStateVFX;
	private FXHelper.Effect _absorptionHUDVFX;

	public bool NeedToFlyIn
	{
		get { return _needToFlyIn; }
	}

	public bool NeedToFlyOut
	{
		get { return _needToFlyOut; }
	}

	public bool NeedToMoveToNextPosition
	{
		set { _needToMoveToNextPosition = value; }
	}

	protected override void Awake()
	{
		base.Awake();

		// Marks this object as not recyclable.
		IsRecyclable = false;
		_cachedAnimator = Body.GetComponent<Animator>();
		_hpBarSprite = HPBarUI.GetComponent<tk2dClippedSprite>();
		_cachedPositionSequences = new List<Vector3>();
		_cachedHPBarRenderer = HPBarUI.GetComponent<Renderer>();

		// These handlers are the only route by which damage and destruction reach this object.
		_cachedDamageable.OnDamaged += OnDamaged;
		_cachedDamageable.OnDestruction += OnDeath;

		// Setup VFX effects
		if (HitsBeforePowerSteal > 0) {
			// Final state
			_absorptionFinalStateVFX = FXHelper.Instance.GetOrCreateEffect("FX_GorgAbsorptionFinalState", false);
			// Each absorption effect is parented to Body so it follows the body's moves, and all
			// of them share one local offset.
			_absorptionFinalStateVFX.CachedTransform.parent = Body.transform;
			_absorptionFinalStateVFX.CachedTransform.localPosition = new Vector3(0, -33, -55);

			// Wind-up VFX
			_absorption01VFX = FXHelper.Instance.GetOrCreateEffect("FX_GorgAbsorption01", false);
			_absorption01VFX.CachedTransform.parent = Body.transform;
			_absorption01VFX.CachedTransform.localPosition = new Vector3(0, -33, -55);

			_absorption02VFX = FXHelper.Instance.GetOrCreateEffect("FX_GorgAbsorption02", false);
			_absorption02VFX.CachedTransform.parent = Body.transform;
			_absorption02VFX.CachedTransform.localPosition = new Vector3(0, -33, -55);

			_absorption03VFX = FXHelper.Instance.GetOrCreateEffect("FX_GorgAbsorption03", false);
			_absorption03VFX.CachedTransform.parent = Body.transform;
			_absorption03VFX.CachedTransform.localPosition = new Vector3(0, -33, -55);

			_absorption04VFX = FXHelper.Instance.GetOrCreateEffect("FX_GorgAbsorption04", false);
			_absorption04VFX.CachedTransform.parent = Body.transform;
			_absorption04VFX.CachedTransform.localPosition = new Vector3(0, -33, -55);
		}

		GorgManager.Instance.AddGorgToAliveList(this);

		if (FlyInFromPosition != null)
		{
			// Start reactivates Body in every case, so it stays hidden only until Start runs.
			Body.SetActive(false);
		}

		_currentState = States.Normal;

		// This must run after _hpBarSprite is cached, since it sets the HP bar sprite.
		UpdateVisual();
	}

	/// <summary>
	/// This gets invoked from LevelManager when it validates all objects are stable.
	/// It is an override method to include tracking the animation state of the Gorg ship.
	/// The ship needs to execute it's full animation cycle before continuing.
	/// </summary>
	public override bool IsStable
	{
		get {
			// The object counts as stable when no damage is still being processed and it is either
			// alive or its layer-0 animation has played through once (normalizedTime >= 1), which
			// lets the death animation finish.
			return _damageProcessCount == 0 && 
				 (_cachedDamageable.HP > 0 ||
				 _cachedAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f);
		}
	}

	protected void Start()
	{
		Body.SetActive(true);

		if (FlyInFromPosition != null)
		{
			_cachedFlyInFromPosition = FlyInFromPosition.position;
			_needToFlyIn = true;
		}

		if (PositionSequence.Count > 0)
		{
			for (var i = 0; i < PositionSequence.Count; i++)
			{
				_cachedPositionSequences.Add(PositionSequence[i].position);
			}
		}
		else
		{
			// With no sequence, the current position becomes the only entry, so index 0 below is
			// always valid.
			_cachedPositionSequences.Add(_cachedTransform.position);
		}

		if (_needToFlyIn)
		{
			_cachedTransform.position = _cachedFlyInFromPosition;
			_movingToPosition = _cachedPositionSequences[0];
			_movingSpeed = FlyInSpeed;
			// The state is assigned directly rather than through SetState, so OnStateChange does
			// not run for FlyIn and _rate stays 0.
			_currentState = States.FlyIn;
		}
		else
		{
			_cachedTransform.position = _cachedPositionSequences[0];
			_movingSpeed = DefaultMovingSpeed;
		}
	}

	protected void Update()
	{
		// The sine term maps into 0..1, scaled by the flicker ratio; for example, a sine of 1 with
		// GlowIntensity 0.5 and ratio 1 gives alpha 0.5.
		float glowRatio = _powerFailureRatio * 
			(Mathf.Sin(Time.time * GlowSpeed) + 1.0f) / 2.0f;

		float alpha = 1.0f - (glowRatio * GlowIntensity);
		if (_cachedDamageable.RemainingHPRatio < PowerFailureHpStart &&
			 Random.value < PowerFailureFrequency)
		{
			// Lower bound worked through: HP ratio 0.25, start 0.5 and intensity 0.75 give 1 - 0.5
			// * 0.75 = 0.625, so the goal falls in [0.625, 1].
			_powerFailureRatioGoal = Random.Range(
				1.0f - (1.0f - _cachedDamageable.RemainingHPRatio / PowerFailureHpStart) * PowerFailureIntensity,
				1.0f);
		}

		if (_powerFailureRatio > _powerFailureRatioGoal)
		{
			// Both branches step toward the goal and clamp so the ratio never overshoots it.
			_powerFailureRatio = Mathf.Max(_powerFailureRatioGoal, _powerFailureRatio - Time.deltaTime * PowerFailureSpeed);
		}
		else if (_powerFailureRatio < _powerFailureRatioGoal)
		{
			_powerFailureRatio = Mathf.Min(_powerFailureRatioGoal, _powerFailureRatio + Time.deltaTime * PowerFailureSpeed);
		}

		if (_powerFailureRatio < 1.0f)
		{
			// The flicker's weight grows as HP falls: at an HP ratio of 0.25 this is 0.25 * pulse
			// alpha + 0.75 * flicker ratio.
			alpha = _cachedDamageable.RemainingHPRatio * alpha +
					  (1.0f - _cachedDamageable.RemainingHPRatio) * _powerFailureRatio;
		}

		// Only alpha changes here; the RGB values come from the damage state set in UpdateVisual.
		LowerBodySprite.color = new Color(LowerBodySprite.color.r, LowerBodySprite.color.g, LowerBodySprite.color.b, alpha);
		_hpBarSprite.color = new Color(_hpBarSprite.color.r, _hpBarSprite.color.g, _hpBarSprite.color.b, alpha);

		switch (_currentState)
		{
			case States.FlyIn:
				// Scale is held at MaxScaling while FlyInDelay runs out, then Moving carries the
				// object to the first position at FlyInSpeed.
				_cachedTransform.localScale = MaxScaling;
				if (_currentFlyInDelayTimer < FlyInDelay) {
					_currentFlyInDelayTimer += Time.deltaTime;
				} else {
					SetState(States.Moving);
				}
				break;

			case States.Normal:
				// Moving needs moves enabled, somewhere to go and HP above zero.
				if (HitsBeforeMove > 0 && _cachedPositionSequences.Count > 1 && _cachedDamageable.HP > 0)
				{
					if (_needToMoveToNextPosition)
					{
						GoToNextPosition();
						// Returning here skips the reshuffle check for this frame.
						return;
					}
					else if (_hitsSinceLastMove >= HitsBeforeMove)
					{
						// Put all Gorgs under the same "jurisdiction"
						for (var i = 0; i < LevelManager.Instance.Objects.Count; i++)
						{
							// Every Gorg in the level is flagged, including this one, and each
							// moves the next time its own Update runs in the Normal state.
							if (LevelManager.Instance.Objects[i] is Gorg)
							{
								(LevelManager.Instance.Objects[i] as Gorg)._needToMoveToNextPosition = true;
							}
						}
					}
				}

				// A reshuffle is not requested while a move is pending.
				if (!_needToMoveToNextPosition && HitsBeforeReshuffle > 0 && _cachedDamageable.HP > 0 && _hitsSinceLastReshuffle >= HitsBeforeReshuffle) {
					// Put all Gorgs under the same "jurisdiction"
					for (var i = 0; i < LevelManager.Instance.Objects.Count; i++) {
						// Resetting every Gorg's counter stops Gorgs that have not yet run this
						// check from requesting a second reshuffle.
						if (LevelManager.Instance.Objects[i] is Gorg) {
							(LevelManager.Instance.Objects[i] as Gorg)._hitsSinceLastReshuffle = 0;
						}
					}

					// Both handlers remove themselves when they fire; OnDestroy also removes them.
					LevelManager.Instance.OnReshuffle += OnReshuffle;
					LevelManager.Instance.OnReshuffleFinished += ActivateGorgGlow;
					LevelManager.Instance.RequestReshuffle(true);
					
					// Turn on glow effect
					GorgMoveGlowVFX.gameObject.SetActive(true);
					// ActivateGorgGlow turns this glow object off again once the reshuffle
					// finishes.
					GorgMoveGlowVFX.Play();					
				}

				break;

			case States.Shaking:
				if (_hitShakingIntensity > 0)
				{
					// The jitter is centred on the position saved when Shaking began; Hit resets
					// the intensity, so a new hit during shaking restarts the decay.
					_cachedTransform.position = _hitShakingOriginalPosition + (Random.insideUnitSphere * _hitShakingIntensity);
					_hitShakingIntensity -= HitShakingDecay;
				}
				else
				{
					_cachedTransform.position = _hitShakingOriginalPosition;
					SetState(States.Normal);
				}
				break;

			case States.MovingStart:
				_rate += Time.deltaTime * _movingSpeed;
				// Lerping from the current scale with a growing t eases toward MaxScaling, and the
				// rate check ends the phase after at most 1 / _movingSpeed seconds.
				_cachedTransform.localScale = Vector3.Lerp(_cachedTransform.localScale, MaxScaling, _rate);
				if (_cachedTransform.localScale == MaxScaling || _rate >= 1.0f)
				{
					SetState(States.Moving);
				}
				break;

			case States.Moving:
				// With zero deltaTime, as when paused, the move neither advances nor plays its
				// sound.
				if (Time.deltaTime > 0)
				{
					if (!_hasPlayedMoveSound)
					{
						AudioController.Play("sfx_gorg_move");
						_hasPlayedMoveSound = true;
					}

					_rate += Time.deltaTime * _movingSpeed;
					_cachedTransform.position = Vector3.Lerp(_cachedTransform.position, _movingToPosition, _rate);
					if (_cachedTransform.position == _movingToPosition || _rate >= 1.0f)
					{
						SetState(States.MovingEnd);
					}
				}
				break;

			case States.MovingEnd:
				_rate += Time.deltaTime * _movingSpeed;
				// t = e^(4 * _rate) - 1 reaches 1 at _rate ≈ 0.173 (ln 2 / 4), so the scale snaps
				// back to one just after the 0.15 smash window closes.
				_cachedTransform.localScale = Vector3.Lerp(_cachedTransform.localScale, Vector3.one, Mathf.Exp(4.0f * _rate) - 1);

				// Ensure that death by smashing works
				if (_smashActivated && _rate >= 0.15f)
				{
					_smashActivated = false;
				}
				if (_cachedTransform.localScale == Vector3.one || _rate >= 1.0f)
				{
					SetState(States.Normal);
				}
				break;
		}
	}

	private void ActivateGorgGlow() {
		// One-shot handler: it unsubscribes first, then hides the glow.
		LevelManager.Instance.OnReshuffleFinished -= ActivateGorgGlow;
		GorgMoveGlowVFX.gameObject.SetActive(false);
	}

	protected void OnReshuffle()
	{
		LevelManager.Instance.OnReshuffle -= OnReshuffle;
		// One-shot handler that starts the HP bar pulse.
		StartCoroutine(CoroutineReshuffle());
	}

	protected IEnumerator CoroutineReshuffle()
	{
		// Get the shared material
		Material material = _cachedHPBarRenderer.sharedMaterial;

		// Starting one frame negative makes the first step set an intensity close to 0.
		float elapsedTime = -Time.deltaTime;

		// Fade in to full
		while (elapsedTime < 1.0f)
		{
			elapsedTime += Time.deltaTime;
			material.SetFloat("_Intensity", elapsedTime);
			yield return null;
		}
		// The loop can end slightly above 1, so the intensity is pinned to 1 here.
		material.SetFloat("_Intensity", 1.0f);

		// Pause
		yield return null;
		elapsedTime = -Time.deltaTime;

		// Fade back out
		while (elapsedTime < 1.0f)
		{
			elapsedTime += Time.deltaTime;
			// Lerp clamps t, so the last step of this loop sets the intensity to exactly 0.
			material.SetFloat("_Intensity", Mathf.Lerp(1.0f, 0.0f, elapsedTime));
			yield return null;
		}
	}

	protected virtual void OnStateChange(States oldState, States newState)
	{
		// Get rid of boovs and trigger explosion effect on state change to movingEnd
		switch(oldState) {
			// Leaving MovingEnd, which only ever leads to Normal, ends every move with a camera
			// shake, fly-ins included.
			case States.MovingEnd:
				if (_cachedDamageable.HP > 0) {
					AudioController.Play("sfx_gorg_shake");
					GameCamera.Instance.Shake(SmashIntensity, SmashDecay, false);
				}
				break;
		}

		switch(newState) {
			case States.Normal:
				// Restores the gravity that MovingStart set to zero.
				_cachedRigidBody.gravityScale = 1.0f;
				break;

			case States.Shaking:
				_hitShakingOriginalPosition = _cachedTransform.position;
				_hitShakingIntensity = HitShakingIntensity;
				break;

			case States.MovingStart:
				// During a move the collider is off and the body is non-kinematic with no gravity;
				// MovingEnd turns the collider back on only while HP is above zero.
				_cachedCollider2D.enabled = _cachedRigidBody.isKinematic = false;
				_cachedRigidBody.gravityScale = 0;
				break;

			case States.Moving:
				_hasPlayedMoveSound = false;
				// Turned back on in MovingEnd.
				_cachedDamageable.enabled = false;
				break;

			case States.MovingEnd:
				_cachedRigidBody.isKinematic = _smashActivated = true;
				_cachedDamageable.enabled = true;

				if (_cachedDamageable.HP > 0) { // Prevent dying and smashing causing a double effect
					_cachedCollider2D.enabled = true;

					// Effect for smashing
					FXHelper.Effect explodeEffect = FXHelper.Instance.GetOrCreateEffect("Bomb", false);
					FXHelper.Instance.PlayInstantEffect(explodeEffect, _cachedTransform.position + new Vector3(0, 0, 20), explodeEffect.CachedTransform.rotation, null);

					for (var i = 0; i < LevelManager.Instance.Objects.Count; i++) {
						var boov = LevelManager.Instance.Objects[i] as Boov;
						if (boov != null) {
							Vector2 diff = (boov.CachedTransform.position - _cachedTransform.position);
							// The push adds a speed of SmashIntensity * 30 (9 with the default)
							// directed away from this object, whatever the distance, since factor
							// * diff has magnitude 30 * SmashIntensity.
							var factor = 1.0f / diff.magnitude * SmashIntensity * 30;

							// Obstacles, clustered Boovs, UnfoompableBoovs and kinematic bodies
							// are not pushed.
							if (!(boov.IsObstacle() || boov.IsInCluster || (boov is UnfoompableBoov) || (boov.CachedRigidBody.isKinematic))) {
								boov.CachedRigidBody.velocity += factor * diff;
							}
						}
					}
				}
				break;
		}

		// Every transition restarts the progress from zero and refreshes the visuals.
		_rate = 0;
		UpdateVisual();
	}

	private void OnCollisionEnter2D(Collision2D collision)
	{
		// Collisions matter only inside the smash window at the start of MovingEnd.
		if (_currentState != States.MovingEnd || !_smashActivated)
		{
			return;
		}

		var levelObject = collision.gameObject.GetComponent<LevelObject>();
		if (levelObject is Boov)
		{
			if (LevelManager.Instance.SelectedBoovs.Contains(levelObject as Boov))
			{
				// The selection is cleared before the Boov is removed from the board.
				LevelManager.Instance.ClearSelectedObjects();
			}

			if (levelObject is Bomb) {
				(levelObject as Bomb).BombFoomped();
			}

			(levelObject as Boov).EffectStop(string.Empty, true);
			LevelManager.Instance.RecycleObject(levelObject);
			// Each removed Boov or Bubble is replaced by one new spawn.
			LevelManager.Instance.SpawnBoov(false);
		}
		else if (levelObject is Bubble)
		{
			LevelManager.Instance.RecycleObject(levelObject);
			LevelManager.Instance.SpawnBoov(false);
		}
	}

	protected void OnDamaged(Damageable.DamageContext context, int oldHP, int newHP)
	{
		// Runs before the counters change; the SetState call below refreshes again with the new
		// counts.
		UpdateVisual();

		// Side-match damage skips the sound, hit effect and shake reset.
		if (context.DamageType != Damageable.DamageTypes.SideMatch)
		{
			Hit();
		}

		if (_currentState == States.Normal)
		{
			// Damage taken while Shaking or moving does not count toward moving, reshuffling or
			// stealing.
			_hitsSinceLastMove++;
			_hitsSinceLastReshuffle++;
			_hitsSinceLastPowerSteal++;
			SetState(States.Shaking);

			// With HitsBeforePowerSteal at 0 or less, power stealing is turned off.
			if (HitsBeforePowerSteal > 0 && _hitsSinceLastPowerSteal >= HitsBeforePowerSteal) {
				StealPowerFromBoovs();
			}
		}
	}

	public void OnAttackByBoov()
	{
		// Plays hit feedback without changing HP or counters.
		Hit();
	}

	protected void Hit()
	{
		AudioController.Play("sfx_impact_metal");

		// Hit fx
		if (CachedDamageable.HP > 0) {
			var hitEffect = FXHelper.Instance.GetOrCreateEffect(_hitEffectName, false);
			FXHelper.Instance.PlayInstantEffect(hitEffect, 
				_cachedTransform.position - new Vector3(0, 0, 10), 
				hitEffect.CachedTransform.rotation,
				null);
		}

		// Only takes effect while in the Shaking state.
		_hitShakingIntensity = HitShakingIntensity;
	}

	public void OnPowerStealFromBoov() {
		HealFromBoovPower();
	}

	protected void HealFromBoovPower() {
		_powerStolenCount--;
  	   	if (CachedDamageable.HP > 0) {
  	    	// Healing is skipped once HP is zero, but the counter still decreases.
  	    	_cachedDamageable.Heal(PowerStealHealValue);
  	   	}
		// Turn off gorg glow when most of power is absorbed
		if (_powerStolenCount <= 0) { // usually powerStolenCount would = 0 after absorption by last boov
			// Turn off glow effect
			GorgMoveGlowVFX.Stop();
			GorgMoveGlowVFX.gameObject.SetActive(false);
		}
	}

	private void StealPowerFromBoovs() {
		if (LevelManager.Instance == null || LevelManager.Instance.Objects == null) {
			return;
		}

		// Resetting here restarts the wind-up effects shown by UpdateVisual.
		_hitsSinceLastPowerSteal = 0;

		var stealingGorgs = new List<Gorg>();
		stealingGorgs.Add(this);
		_powerStolenCount = 0;

		// Boovs are taken in Objects order: with PowerStealCount 3 and five powered Boovs, only
		// the first three are fed.
		for (var i = 0; i < LevelManager.Instance.Objects.Count && _powerStolenCount < PowerStealCount; i++) {
			var boov = LevelManager.Instance.Objects[i] as Boov;
			if (boov != null && boov.Power != Boov.Powers.None) {
				for (var j = 0; j < stealingGorgs.Count; j++) {
					// The list holds only this Gorg, so each powered Boov feeds it once.
					boov.FeedGorg(stealingGorgs[j]);
				}
				_powerStolenCount++;
			}
		}

		if (_powerStolenCount > 0) {
		    // Turn on gorg glow to indicate that it is absorbing power from boovs
		    GorgMoveGlowVFX.gameObject.SetActive(true);
			GorgMoveGlowVFX.Play();

			// Find any goal with the corresponding color
			var goalUIs = GameHUD.Instance.GoalContainer.GoalUIs;
			var parent = GameHUD.Instance.GoalContainer.Background.transform;
			var color = Color.green;

			for (var i = 0; i < goalUIs.Count; i++) {
				// If there are several GorgGoalUIs the last one wins; with none, the goal
				// background and green are used.
				if (goalUIs[i] as GorgGoalUI != null) {
					parent = goalUIs[i].CachedTransform;
					color = (goalUIs[i] as GorgGoalUI).IconBackground.color;
				}
			}

			// Spawn gorg absorbing vfx
			_absorptionHUDVFX = FXHelper.Instance.GetOrCreateEffect("FX_GorgHP_GreenOrbs", false);
			_absorptionHUDVFX.CachedTransform.parent = parent;
			_absorptionHUDVFX.CachedTransform.localPosition = new Vector3(-97f, 0.2f, -50f);
			_absorptionHUDVFX.Fx.startColor = color;

			_absorptionHUDVFX.Fx.Play();
			// Only reachable with HitsBeforePowerSteal above zero, so Awake has created this
			// effect.
			_absorptionFinalStateVFX.Fx.Play();
		}
	}

	private void GoToNextPosition()
	{
		_hitsSinceLastMove = 0;
		_needToMoveToNextPosition = false;
		// Pre-increment then wrap: with 3 positions, index 2 becomes 3 % 3 = 0.
		_positionIndex = ++_positionIndex % _cachedPositionSequences.Count;
		_movingToPosition = _cachedPositionSequences[_positionIndex];
		// Replaces FlyInSpeed after the first move.
		_movingSpeed = DefaultMovingSpeed;

		SetState(States.MovingStart);
	}

	protected IEnumerator CoroutinePlayDeathMoveSound()
	{
		AudioController.Play("sfx_gorg_destroy");
		// Uses scaled time, so a paused game delays the second sound.
		yield return new WaitForSeconds(1.5f);
		AudioController.Play("sfx_gorg_move");
	}

	protected void OnDeath(Damageable.DamageContext context)
	{
		// IsStable waits for this animation to finish.
		_cachedAnimator.SetBool("Defeated", true);
		HPBarUI.SetActive(false);
		_cachedCollider2D.enabled = false;
		// Registered under the runtime type name, so a subclass reports its own name.
		LevelManager.Instance.RegisterObstacleMatch(GetType().ToString());
		GorgManager.Instance.RemoveGorgFromAliveList(this);

		StartCoroutine(CoroutinePlayDeathMoveSound());
		var deathEffect = FXHelper.Instance.GetOrCreateEffect("GorgDefeated", false);
		FXHelper.Instance.PlayInstantEffect(deathEffect, 
			_cachedTransform.position - new Vector3(0, 0, 10), 
			deathEffect.CachedTransform.rotation,
			null);

		// Parenting to Body keeps the death effect with the falling body.
		deathEffect.CachedTransform.parent = Body.transform;

		GamePlatformServicesManager.Instance.ReportAchievementCounter("Defeat the Gorg ship for the first time", 1);
		UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.TutorialEvent("22_beat_the_gorg_ship"));
	}

	protected void UpdateVisual()
	{
		// With 4 damage states and an HP ratio of 0.5, floor(0.5 * 3) = 1 selects the second
		// state.
		int stateIndex = Mathf.FloorToInt((1f - _cachedDamageable.RemainingHPRatio) * (GorgDamageStates.Count - 1));
		GorgDamageState state = GorgDamageStates[stateIndex];

		_hitEffectName = state.HitEffectName;
		_hpBarSprite.SetSprite(state.HPBarSpriteName);
		// Sets the full color including alpha; Update overwrites alpha on every frame.
		LowerBodySprite.color = state.LowerBodyColor;

		// Turn off previous line color
		_lineSystem = state.LineEffect;

		// Every line effect is turned off, then only the current state's effect is turned on.
		foreach(var line in LineEffects) {
			line.SetActive(false);
		}
		_lineSystem.SetActive(true);

		for (var i = 0; i < Holes.Count; i++)
		{
			// The first HolesCount holes are shown and the rest are hidden.
			Holes[i].SetActive(i < state.HolesCount);
		}

		if (HitsBeforePowerSteal > 0) {
			// Visual cue for gorg winding up to steal boovs' powers
			_absorption01VFX.Fx.Stop();
			_absorption02VFX.Fx.Stop();
			_absorption03VFX.Fx.Stop();
			_absorption04VFX.Fx.Stop();
			// Wind-up by count: 1 plays 01; 2 plays 02 if the threshold is above 3, otherwise 03;
			// 3 plays 03 if the threshold is above 4, otherwise 04; 4 plays 04; any other count
			// plays none.
			switch(_hitsSinceLastPowerSteal) {
			    case 1:
				_absorption01VFX.Fx.Play();
				break;
			    case 2:
				if (HitsBeforePowerSteal > 3) {
				    _absorption02VFX.Fx.Play();
				} else {
				    _absorption03VFX.Fx.Play();
				}
				break;
			    case 3:
				if (HitsBeforePowerSteal > 4) {
				    _absorption03VFX.Fx.Play();
				} else {
				    _absorption04VFX.Fx.Play();
				}
				break;
			    case 4:
				_absorption04VFX.Fx.Play();
				break;
			}
		}
	}

	protected void SetState(States newState)
	{
		var oldState = _currentState;
		// The new state is stored before OnStateChange runs, so the handlers already see it.
		_currentState = newState;
		OnStateChange(oldState, newState);
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		if (LevelManager.Instance != null)
		{
			// Removes the one-shot handlers in case they never fired; removing a handler that is
			// not subscribed does nothing.
			LevelManager.Instance.OnReshuffle -= OnReshuffle;
			LevelManager.Instance.OnReshuffleFinished -= ActivateGorgGlow;
		}
	}
}
