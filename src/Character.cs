/*
 * Drives a playable character's Animator and its special-move meter during a level. Awake applies
 * an optional A/B-test boov count, finds the child Animator, hashes animator state names,
 * subscribes to LevelManager events and loads the saved meter ratio. Start hooks the Boov foomp
 * event and registers the character with LevelManager. Each foomped boov adds
 * 1/SpecialMoveBoovCount to SpecialMoveRatio. Update refreshes the meter and button from that
 * ratio, re-checks the unlock and triggers idle, cheering and nervous animations in the normal
 * state. LateUpdate shifts the transform by NarrationOffset around narration; subclasses supply Id
 * and override the virtual hooks.
 */
using UnityEngine;
public abstract class Character : MonoBehaviour
{
	/// <summary>
	/// Five selectable character ids; kKyle is not among them. The order matches
	/// kAvailableSpecialMoves, so the same index pairs a character with its ability.
	/// </summary>
	public static readonly string[] kAvailableCharacters = new string[]
	{
		kOh,
		kTip,
		kSmek,
		kLucy,
		kPig
	};
	public static readonly string[] kAvailableSpecialMoves = new string[]
	{
		kOhSpecialAbility,
		kTipSpecialAbility,
		kSmekSpecialAbility,
		kLucySpecialAbility,
		kPigSpecialAbility
	};
	/// <summary>
	/// Values held in _currentState; OnStateChanged only reacts to StateNarration, and Update's
	/// idle logic only runs in StateNormal.
	/// </summary>
	public const int StateNormal = 0;
	public const int StateNarration = 1;
	public const int StateCustom = 2;
	public const string kOh = "Oh";
	public const string kTip = "Tip";
	public const string kSmek = "Smek";
	public const string kLucy = "Lucy";
	public const string kPig = "Pig";
	public const string kKyle = "Kyle";
	public const string kOhSpecialAbility = "GravityGizmo";
	public const string kTipSpecialAbility = "MusicalMixUp";
	public const string kSmekSpecialAbility = "ShushStick";
	public const string kLucySpecialAbility = "TheGiftOfReshuffle";
	public const string kPigSpecialAbility = "PigBuffer";
	public abstract string Id
	{
		get;
	}
	public abstract string SpecialMovePurchasableId 
	{
		get;
	}
	/// <summary>
	/// Maps a character id to its ability id. Any other id, kKyle or null included, falls through
	/// to string.Empty.
	/// </summary>
	public static string GetSpecialAbilityIdForCharacter( string characterId )
	{
		switch( characterId )
		{
		case kOh:
			return kOhSpecialAbility;
		case kTip:
			return kTipSpecialAbility;
		case kSmek:
			return kSmekSpecialAbility;
		case kLucy:
			return kLucySpecialAbility;
		case kPig:
			return kPigSpecialAbility;
		}

		return string.Empty;
	}
	/// <summary>
	/// Inverse of GetSpecialAbilityIdForCharacter; unknown ability ids give string.Empty.
	/// </summary>
	public static string GetCharacterIdForSpecialAbility( string boovMoveId )
	{
		switch( boovMoveId )
		{
		case kOhSpecialAbility:
			return kOh;
		case kTipSpecialAbility:
			return kTip;
		case kSmekSpecialAbility:
			return kSmek;
		case kLucySpecialAbility:
			return kLucy;
		case kPigSpecialAbility:
			return kPig;
		}

		return string.Empty;
	}

#region	Variables
	public SpecialMoveMeter SpecialMoveMeter;
	/// <summary>
	/// Foomped boovs needed to fill the meter, e.g. 20 means each foomp adds 0.05. Awake may
	/// replace it with an A/B-test value.
	/// </summary>
	public int SpecialMoveBoovCount;
	public GameObject ButtonSpecialMove;
	public GameObject ButtonIdleHead;
	public GameObject ButtonIdleBody;
	public BlobShadowComponent BlobShadow;
	/// <summary>
	/// Number of Trigger_Idle0N triggers to choose from; 3 picks Trigger_Idle01 to Trigger_Idle03,
	/// and 0 disables random idles.
	/// </summary>
	public int IdleAnimationCount;
	public int FacebookIdleAnimationCount;
	public Vector3 NarrationOffset;
	protected int _currentState;
	protected bool _specialMoveActivated;
	/// <summary>
	/// Recomputed every Update by UnlockBoovMove from the player profile.
	/// </summary>
	protected bool _specialMoveUnlocked = true;
	private float _specialMoveRatio;
	private bool _paused;
	private GameObject _gameObject;
	private Transform _transform;
	private Animator _animator;
	/// <summary>
	/// Time.time of the last random idle; Reset sets it back to 0.
	/// </summary>
	private float _timeLastIdleAnimation;
	private float _timeLastFacebookIdleAnimation;
	protected bool _onGameEndAnimation;
	protected bool _nervousAlreadyTriggered;
	/// <summary>
	/// True while the transform carries the NarrationOffset shift, so LateUpdate applies and
	/// removes it once each.
	/// </summary>
	protected bool _narrationOffsetActive;
	protected bool _narrationInStarted;
	/// <summary>
	/// Full-path state name hashes set by SetNameHashes and compared with the layer-0 nameHash.
	/// </summary>
	protected int _specialAbilityInState;
	protected int _specialAbilityLoopState;
	protected int _specialAbilityCancelState;
	protected int _failInState;
	protected int _failLoopState;
	protected int _failOutState;
	protected int _restartState;
	protected int _sideWayInState;
	protected int _sideWayLoopState;
	protected int _sideWayOutState;
	protected int _standState;
#endregion
#region Properties
	public bool IsSpecialActivated {get; private set;}
	public bool SpecialMoveActivationDisabled {get; set;}
	public float SpecialMoveRatio
	{
		get
		{
			return _specialMoveRatio;
		}
		protected set
		{
			// Once the ratio is exactly 1, further values of 1 or more are ignored; anything else
			// is clamped to 0..1. E.g. 0.95 + 0.1 = 1.05 stores 1, and assigning 0 still empties a
			// full meter.
			if( !( _specialMoveRatio == 1 && value >= 1 ) )
			{
				_specialMoveRatio = Mathf.Clamp01( value );
			}
		}
	}

	public bool SpecialMoveActivated
	{
		get { return _specialMoveActivated; }
	}
	
	/// <summary>
	/// Caches gameObject on first access.
	/// </summary>
	public GameObject GameObject
	{
		get
		{
			if( _gameObject == null )
			{
				return _gameObject = gameObject;
			}
			return _gameObject;
		}
	}
	
	/// <summary>
	/// Caches the transform on first access via the cached GameObject.
	/// </summary>
	public Transform Transform
	{
		get
		{
			if( _transform == null )
			{
				return _transform = GameObject.transform;
			}
			
			return _transform;
		}
	}
	
	public Animator Animator 
	{
		get
		{
			return _animator;
		}
		
		set
		{
			_animator = value;
		}
	}
#endregion
#region Virtual Methods
	/// <summary>
	/// A/B override applies only when one exists with a count of 0 or more; a negative count keeps
	/// the inspector value. SetAnimationEvents needs LevelManager.Instance to exist already in
	/// Awake.
	/// </summary>
	protected virtual void Awake()
	{
		SpecialMoveActivationDisabled = false;

		ABTestingData.CharacterOverride characterOverride = Database.Instance.ABTestingData.GetCharacterOverride( Id );
		if( characterOverride != null && characterOverride.SpecialMoveBoovCount >= 0 )
		{
			SpecialMoveBoovCount = characterOverride.SpecialMoveBoovCount;
		}

		Animator = gameObject.GetComponentInChildren<Animator> ();
		SetNameHashes();
		SetAnimationEvents ();
		SpecialMoveRatio = HomePlayerProfile.BoovMoves.GetBoovMoveRatio( GetSpecialAbilityIdForCharacter( Id ) );
	}
	
	protected virtual void Start ()
	{
		// Unsubscribed in OnDestroy.
		Boov.OnBoovFoomped += OnBoovFoomped;
		LevelManager.Instance.CurrentCharacter = this;
		// The parent must carry a CharacterAnchor or this throws.
		transform.parent.GetComponent<CharacterAnchor>().UpdatePosition();
	}
	
	/// <summary>
	/// Sets _currentState directly instead of via SetState, so no narration trigger fires; the
	/// meter reloads from the profile.
	/// </summary>
	public virtual void Reset()
	{
		ButtonSpecialMove.SetActive( false );
		_timeLastIdleAnimation = 0;
		_timeLastFacebookIdleAnimation = 0;
		_onGameEndAnimation = false;
		SpecialMoveRatio = HomePlayerProfile.BoovMoves.GetBoovMoveRatio( GetSpecialAbilityIdForCharacter( Id ) );
		_currentState = StateNormal;
	}
	
	/// <summary>
	/// Clicks are ignored outside StateNormal, while moved out sideways, or while HUD power-ups
	/// animate.
	/// </summary>
	public virtual void OnClick()
	{
		if( _currentState != StateNormal )
		{
			return;
		}

		if( IsMovedOut() )
		{
			return;
		}

		if( GameHUD.Instance.ArePowerUpsCurrentlyAnimating )
		{
			return;
		}

		if( CanActivateSpecialMove() )
		{
			ActivateSpecialMove();
			// During the special-ability tutorial the empty branch skips showing the cancel
			// button.
			if( LevelManager.Instance != null && 
				LevelManager.Instance.FTUEComponent != null && 
				LevelManager.Instance.FTUEComponent is UsingSpecialAbilityBase && 
				LevelManager.Instance.InTutorial ) {}
			else
			{
				CancelSpecialMoveButton.Instance.Animator.EaseIn();
			}
			Animator.SetBool ("Bool_Nervous", false);
		}
	}
	
	/// <summary>
	/// OnStateChanged sees both states; setting StateNarration again fires both the start and end
	/// narration triggers.
	/// </summary>
	protected virtual void SetState( int state )
	{
		int oldState = _currentState;
		_currentState = state;
		OnStateChanged( oldState, _currentState);
	}
	
	protected virtual void OnStateChanged(int oldState, int newState)
	{
		switch( newState )
		{
		case StateNarration:
			Animator.SetTrigger( "Trigger_Narration_Start" );
			break;
		}
		
		switch( oldState )
		{
		case StateNarration:
			Animator.SetTrigger( "Trigger_Narration_End" );
			break;
		}
	}
	
	public void Paused()
	{
		_paused = true;
		ButtonSpecialMove.SetActive( false );
	}
	
	public void Resume()
	{
		_paused = false;
		// Same visibility rule as UpdateSpecialMoveUI: activation enabled, meter exactly full and
		// unlocked.
		ButtonSpecialMove.SetActive ( !SpecialMoveActivationDisabled && _specialMoveRatio == 1 && _specialMoveUnlocked );
	}
	
	public void ActivateNarration()
	{
		SetState( StateNarration );
	}
	
	public void DeactivateNarration()
	{
		SetState( StateNormal );
	}
	
	/// <summary>
	/// Becomes true only after LateUpdate has applied the narration offset.
	/// </summary>
	public virtual bool ReadyToNarrate
	{
		get
		{
			return _currentState == StateNarration && _narrationOffsetActive;
		}
	}
	
	protected virtual bool IsInSpecialMoveAnims (int currentAnimState)
	{
		return (currentAnimState == _specialAbilityInState
		        	|| currentAnimState == _specialAbilityLoopState
		        	|| currentAnimState == _specialAbilityCancelState);
	}

	protected virtual void SetNameHashes()
	{
		_specialAbilityInState = Animator.StringToHash ("SpecialAbility.SpecialAbility_In");
		_specialAbilityLoopState = Animator.StringToHash ("SpecialAbility.SpecialAbility_Loop");
		_specialAbilityCancelState = Animator.StringToHash ("SpecialAbility.SpecialAbility_Cancel");
		_failInState = Animator.StringToHash ("FAIL.Fail_In");
		_failLoopState = Animator.StringToHash ("FAIL.Fail_Loop");
		_failOutState = Animator.StringToHash ("FAIL.Fail_Out");
		_restartState = Animator.StringToHash ("FAIL.Restart");
		_sideWayInState = Animator.StringToHash ("RANDOM.Sideway_In");
		_sideWayLoopState = Animator.StringToHash ("RANDOM.Sideway_Loop");
		_sideWayOutState = Animator.StringToHash ("RANDOM.Sideway_Out");
		_standState = Animator.StringToHash ("Base Layer.Stand");
	}
	
	/// <summary>
	/// Empties the meter through DeactivateSpecialMove, counts the achievement, re-enables matching
	/// and hides the cancel button.
	/// </summary>
	protected virtual void SpecialAbilityUsed()
	{
		DeactivateSpecialMove();
		HomePlayerProfile.Achievements.IncrementUseACharacterAbilityCounter ();
		LevelManager.Instance.PreventMatching = false;
		CancelSpecialMoveButton.Instance.Animator.EaseOut();
	}
	
	// Count how many pieces you've gotten!
	private void OnBoovFoomped( Boov boov )
	{
		// No progress once the level is Ending or Ended, or while the move is locked. With
		// SpecialMoveBoovCount 25, each foomp adds 0.04 and 25 foomps fill it.
		if (LevelManager.Instance.CurrentState != LevelManager.GameLogicStates.Ending 
			&& LevelManager .Instance.CurrentState != LevelManager.GameLogicStates.Ended
			&& _specialMoveUnlocked )
		{
			SpecialMoveRatio += 1f / SpecialMoveBoovCount;
		}
	}

	/// <summary>
	/// If the ratio is already 1 the setter ignores the assignment but the sound still plays.
	/// </summary>
	public void RefillSpecialMove()
	{
		if( _specialMoveUnlocked )
		{
			SpecialMoveRatio = 1;
			AudioController.Play( "sfx_ui_powerup_character_refill" );
		}
	}
	
	/// <summary>
	/// When unlocked, writes the current ratio back to the profile; since Update calls this every
	/// frame, meter progress is saved continuously.
	/// </summary>
	protected void UnlockBoovMove()
	{
		string boovMoveId = GetSpecialAbilityIdForCharacter( Id );
		if( HomePlayerProfile.BoovMoves.IsBoovMoveUnlocked( boovMoveId ) )
		{
			_specialMoveUnlocked = true;
			HomePlayerProfile.BoovMoves.SetBoovMoveRatio( boovMoveId, SpecialMoveRatio );
		}
		else
		{
			_specialMoveUnlocked = false;
		}
	}
	
	/// <summary>
	/// UI refresh is skipped while paused, but the unlock check and animations still run.
	/// </summary>
	protected virtual void Update ()
	{
		if( !_paused )
		{
			UpdateSpecialMoveUI();
		}

		UnlockBoovMove();
		
		if( _currentState == StateNormal )
		{
			if( LevelManager.Instance.CurrentState != LevelManager.GameLogicStates.Ended )
			{
				// Resetting TimeSinceTouch makes cheering repeat at most once per 20 units of
				// inactivity.
				if( LevelManager.Instance.TimeSinceTouch > 20 )
				{
					PlayCheering ();
					LevelManager.Instance.TimeSinceTouch = 0;
				}
				
				UpdateNervous();
				
				// Needs the Stand state, 10 to 14 seconds since the last idle (integer
				// Random.Range excludes 15, drawn anew each frame), at least one idle, then a 0.5%
				// chance per frame.
				if( IsStandingStill() &&
				   Time.time - _timeLastIdleAnimation > Random.Range( 10, 15 ) && 
				   IdleAnimationCount > 0 &&
				   Random.Range( 0f, 1f ) < 0.005f )
				{
					// Random.Range(1, count + 1) yields 1..count, e.g. count 2 gives
					// Trigger_Idle01 or Trigger_Idle02.
					Animator.SetTrigger( string.Format( "Trigger_Idle0{0}", Random.Range( 1, IdleAnimationCount + 1  ) ) );
					_timeLastIdleAnimation = Time.time;
				}
			}
			else
			{
				// After the level has ended, highscore idles play while the highscores are
				// visible, spaced 10 to 14 seconds apart.
				if( IsStandingStill() && LevelManager.Instance.HighscoresAreVisible && Time.time - _timeLastFacebookIdleAnimation > Random.Range( 10, 15 ) )
				{
					PlayFacebookIdle();
					_timeLastFacebookIdleAnimation = Time.time;
				}
			}
		}
	}
	
	/// <summary>
	/// Narration needs two steps: first see Narration_In playing, then shift by NarrationOffset
	/// once it stops. Back in StateNormal, the shift is undone as soon as Narration_Out plays.
	/// </summary>
	protected void LateUpdate()
    {    
		if( _currentState == StateNarration )
		{
			if( Animator.GetCurrentAnimatorStateInfo ( 0 ).IsName( "NARRATION.Narration_In" ) )
			{
				_narrationInStarted = true;
			}

			if( _narrationInStarted && !_narrationOffsetActive)
			{
				if ( !Animator.GetCurrentAnimatorStateInfo ( 0 ).IsName( "NARRATION.Narration_In" ) )
				{
					Transform.Translate( NarrationOffset );
					_narrationOffsetActive = true;
					_narrationInStarted = false;
				}
			}
		}
		else if( _currentState == StateNormal && _narrationOffsetActive )
		{
			if( Animator.GetCurrentAnimatorStateInfo( 0 ).IsName ( "NARRATION.Narration_Out" ) )
			{
				Transform.Translate( -NarrationOffset );
				_narrationOffsetActive = false;
			}
		}
	}

	/// <summary>
	/// Without a meter nothing is updated, including the special-move button.
	/// </summary>
	protected void UpdateSpecialMoveUI()
	{
		if( SpecialMoveMeter == null )
		{
			return;
		}
		ButtonSpecialMove.SetActive ( !SpecialMoveActivationDisabled && _specialMoveRatio == 1 && _specialMoveUnlocked);
		
		SpecialMoveMeter.SetRatio( _specialMoveRatio );
		SpecialMoveMeter.SetUnlocked( _specialMoveUnlocked );

		if( ButtonIdleHead != null && ButtonIdleBody != null )
		{
			// The idle poke buttons hide while the meter is full, leaving the special-move button.
			ButtonIdleHead.gameObject.SetActive( !( _specialMoveRatio == 1 ) );
			ButtonIdleBody.gameObject.SetActive( !( _specialMoveRatio == 1 ) );
		}
		
		// Any collider hit by the character camera's ray on a press shows the meter, not only this
		// character's.
		if( !SpecialMoveActivated && _specialMoveUnlocked && Input.GetMouseButtonDown( 0 ) )
		{
			Ray ray = LevelManager.Instance.CharacterCamera.ScreenPointToRay( Input.mousePosition );
			RaycastHit hit;
			if( Physics.Raycast( ray, out hit ) && hit.collider != null )
			{
				SpecialMoveMeter.Show();
			}
		}
	}
	
	/// <summary>
	/// Blocked while a power-up is active; otherwise allowed in the Playing state or when the FTUE
	/// component is a special-ability tutorial.
	/// </summary>
	protected virtual bool CanActivateSpecialMove()
	{
		return !LevelManager.Instance.PowerUpActivated && ( LevelManager.Instance.FTUEComponent is UsingSpecialAbilityBase || LevelManager.Instance.CurrentState == LevelManager.GameLogicStates.Playing );
	}
	
	protected virtual void ResetAnimationFlags()
	{
		Animator.ResetTrigger("Trigger_CancelSpecialMove");
		Animator.SetBool("Bool_Nervous", false);
	}

	/// <summary>
	/// The ratio is left unchanged, so the meter stays full after a cancel. The cancel animation is
	/// skipped while the level restarts.
	/// </summary>
	public virtual void CancelSpecialMove()
	{
		SellariaAudioManager.PlayEvent( "AudioObjectEvent_PowerUp_Select_Off" );
		LevelManager.Instance.PreventMatching = false;
		GameHUD.Instance.SlidePowerupsToTheRight();
		CancelSpecialMoveButton.Instance.Animator.EaseOut();
		IsSpecialActivated = false;
		ResetAnimationFlags();
		if( !LevelManager.Instance.IsRestarting )
		{
			Animator.SetTrigger( "Trigger_CancelSpecialMove" );
		}
		SpecialMoveMeter.ForceHidden = false;
	}
	
	/// <summary>
	/// Does not spend the meter; DeactivateSpecialMove empties it. Matching is blocked and the
	/// selection cleared until cancel or use.
	/// </summary>
	protected virtual void ActivateSpecialMove()
	{
		IsSpecialActivated = true;
		GameHUD.Instance.SlidePowerupsToTheLeft();

		SpecialMoveMeter.Hide();
		LevelManager.Instance.UpdateTime = true;
		LevelManager.Instance.PreventMatching = true;
		LevelManager.Instance.ClearSelectedObjects();
		SellariaAudioManager.PlayEvent( "AudioObjectEvent_PowerUp_Select_On" );
		AudioController.Play( "sfx_ui_powerup_character_select" );
	}
	
	/// <summary>
	/// True when activation is disabled, while moved out, in any fail or restart state, or in the
	/// special-ability in or loop state; the cancel state does not hide it.
	/// </summary>
	public virtual bool MustHideSpecialMove()
	{
		int currentAnimState = Animator.GetCurrentAnimatorStateInfo(0).nameHash;
		if( SpecialMoveActivationDisabled || IsMovedOut() || currentAnimState == _failInState || currentAnimState == _failLoopState || currentAnimState == _failOutState || currentAnimState == _restartState || currentAnimState == _specialAbilityInState || currentAnimState == _specialAbilityLoopState)
		{
			return true;
		}

		return false;
	}
	
	/// <summary>
	/// Assigning 0 always passes the SpecialMoveRatio guard, so the meter empties.
	/// </summary>
	protected virtual void DeactivateSpecialMove()
	{
		SpecialMoveRatio = 0;
		IsSpecialActivated = false;
		SellariaAudioManager.PlayEvent( "AudioObjectEvent_PowerUp_Select_Off" );
	}
	
	public virtual void OnDestroy()
	{
		Boov.OnBoovFoomped -= OnBoovFoomped;
	}
	
	public virtual void UseSpecialMove()
	{
		ResetAnimationFlags();
	}
	
	/// <summary>
	/// Bool_Nervous follows the restriction's critical state every frame. The already-triggered
	/// flag is set once Nervous_In or Nervous_Loop plays and cleared when no longer critical.
	/// </summary>
	protected virtual void UpdateNervous()
	{
		bool isCritical = LevelManager.Instance.Level.Restriction.IsCritical();
		
		Animator.SetBool("Bool_Nervous", isCritical);
		if( !isCritical )
		{
			Animator.SetBool( "Bool_Nervous_Already_Triggered", false );
		}
		else
		{
			if( Animator.GetCurrentAnimatorStateInfo ( 0 ).IsName( "Nervous_In" ) || Animator.GetCurrentAnimatorStateInfo ( 0 ).IsName( "Nervous_Loop" ) )
			{
				Animator.SetBool( "Bool_Nervous_Already_Triggered", true );
			}
		}
	}
	
	public virtual void PlayBeggingLoop()
	{
		Animator.SetTrigger( "Trigger_Begging" );
	}
	
	public virtual void StopBeggingLoop()
	{
		Animator.SetTrigger( "Trigger_Exit" );
	}
	
	/// <summary>
	/// In Sideway_Loop only moving-out is cleared; in Sideway_Out the character re-enters the
	/// sideways loop; otherwise moving out starts and moving in is cleared.
	/// </summary>
	public virtual void PlayMoveAway()
	{
		int currentAnimState = Animator.GetCurrentAnimatorStateInfo(0).nameHash;
		if( currentAnimState == _sideWayLoopState )
		{
			Animator.SetBool( "Bool_MovingOut", false );
		}
		else if( currentAnimState == _sideWayOutState )
		{
			Animator.SetBool( "Bool_MovingOut", false );
			Animator.SetTrigger( "Trigger_ReenterSideway" );
		}
		else
		{
			Animator.SetBool( "Bool_MovingOut", true );
		    Animator.SetBool( "Bool_MovingIn", false );
		}
		
	}
	
	public virtual void PlayMoveBack()
	{
		Animator.SetBool( "Bool_MovingIn", true );
		Animator.SetBool( "Bool_MovingOut", false );
	}
	
	/// <summary>
	/// True in any of the three sideways states.
	/// </summary>
	public virtual bool IsMovedOut()
	{
		int currentAnimState = Animator.GetCurrentAnimatorStateInfo(0).nameHash;
		return currentAnimState == _sideWayInState
			|| currentAnimState == _sideWayLoopState
				|| currentAnimState == _sideWayOutState;
	}
	
	/// <summary>
	/// Poking is refused during power-ups, special-move animations, the game-end animation or
	/// sideways states, when there is no body button, or while the special-move button is active.
	/// </summary>
	protected virtual bool CanPoke()
	{
		return !LevelManager.Instance.PowerUpActivated
			&& !IsInSpecialMoveAnims(Animator.GetCurrentAnimatorStateInfo(0).nameHash)
			&& ButtonIdleBody != null
			&& !ButtonSpecialMove.activeInHierarchy
			&& !_onGameEndAnimation
			&& !IsMovedOut();
	}

	protected virtual bool CanPlayPokeAnim()
	{
		return true;
	}
	
	/// <summary>
	/// The achievement and animation depend on CanPlayPokeAnim, but the move prompt toggles either
	/// way.
	/// </summary>
	protected virtual void PokeBelly()
	{
		if( !CanPoke() )
		{
			return;
		}
	
		if( CanPlayPokeAnim() )
		{
			HomePlayerProfile.Achievements.IncrementTapOnCharacterBelly();
			Animator.SetTrigger( "Trigger_PokeBelly" );
		}
		
		ToggleCharacterMovePrompt();
	}

	/// <summary>
	/// The prompt only toggles when activation is enabled and the move is unlocked.
	/// </summary>
	private void ToggleCharacterMovePrompt()
	{
		if( !SpecialMoveActivationDisabled && _specialMoveUnlocked )
		{
			GameHUD.Instance.ToggleCharacterMovePrompt();
		}
	}
	
	protected virtual void PokeHead()
	{	
		if( !CanPoke() )
		{
			return;
		}
	
		if( CanPlayPokeAnim() )
		{
			Animator.SetTrigger( "Trigger_PokeHead" );
		}
		ToggleCharacterMovePrompt();
	}
	
	public virtual void PlayCheering()
	{
		Animator.SetTrigger( "Trigger_IdleTooLong" );
	}
	
	public virtual void PlayExcited()
	{
		Animator.SetTrigger("Trigger_Excited");
	}
	
	/// <summary>
	/// Called with new scores; only above 2000 it triggers, e.g. 2500 does, 2000 does not.
	/// </summary>
	protected virtual void PlayExcited(int score)
	{
		if( score > 2000 )
		{
			PlayExcited();
		}
	}
	
	/// <summary>
	/// Connects LevelManager gameplay events to the animation methods.
	/// </summary>
	protected virtual void SetAnimationEvents()
	{
		LevelManager.Instance.OnGameWin += new System.Action<bool, LevelManager.WinAnimationLength>(PlayGameEnd);
		LevelManager.Instance.OnGoodCombo += PlayLookUp;
		LevelManager.Instance.OnNewScore += PlayExcited;
		LevelManager.Instance.OnRestart += PlayRestart;
		LevelManager.Instance.OnNearCharacter += PlayMoveAway;
		LevelManager.Instance.OnLeavingCharacter += PlayMoveBack;
	}
	
	public virtual void PlayHappy()
	{
		Animator.SetTrigger( "Trigger_Happy" );
	}
	
	/// <summary>
	/// The length argument is unused here but passed on to overrides.
	/// </summary>
	protected virtual string GetGameEndTriggerName(bool pass, LevelManager.WinAnimationLength length)
	{
		return pass ? "Trigger_Pass" : "Trigger_Begging";
	}
	
	/// <summary>
	/// Sets _onGameEndAnimation, which blocks pokes until Reset.
	/// </summary>
	protected virtual void PlayGameEnd(bool pass, LevelManager.WinAnimationLength length)
	{
		ResetAnimationFlags();
		_onGameEndAnimation = true;
		Animator.SetTrigger( GetGameEndTriggerName(pass, length) );
	}
	
	public virtual void PlayLookUp()
	{
		Animator.SetTrigger( "Trigger_LookUp" );
	}
	
	/// <summary>
	/// Picks Trigger_IdleHighscore01..N at random; does nothing when the count is 0.
	/// </summary>
	public virtual void PlayFacebookIdle()
	{
		if( FacebookIdleAnimationCount > 0 )
		{
			Animator.SetTrigger( string.Format( "Trigger_IdleHighscore0{0}", Random.Range( 1, FacebookIdleAnimationCount + 1 ) ) );
		}
	}
	
	/// <summary>
	/// True only in Base Layer.Stand on layer 0.
	/// </summary>
	public virtual bool IsStandingStill()
	{
		return Animator.GetCurrentAnimatorStateInfo(0).nameHash == _standState;
	}
	
	protected virtual void PlayRestart()
	{
		Animator.SetTrigger ( "Trigger_Restart" );
	}
	
	public virtual void PlayPowerUserAnimation()
	{
		PlayExcited();
	}

	/// <summary>
	/// Always uses the second idle trigger, whatever IdleAnimationCount is.
	/// </summary>
	public virtual void PlayBoosterBuyIncentive()
	{
		Animator.SetTrigger( "Trigger_Idle02" );
	}
#endregion
}
