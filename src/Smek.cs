/*
 * Drives the Smek special move. Activating it enters an aiming state, in which Update sweeps two
 * mask transforms and widens or narrows a cone. UseSpecialMove then runs ThrowStick, which
 * collects Boov colliders without a power inside that cone and hands a random subset, plus a power
 * list, to a SmekStick. The stick's return callback ends the move and restores the state, masks
 * and HUD. A staff-hit timestamp separately overrides the mood.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Smek : BoovCharacter 
{
	#region Constants
	public const int StateAiming = 2;
	public const int StateThrowing = 3;
	
	/// <summary>
	/// Sweep endpoints in degrees: the lower mask moves between 0 and -40, the upper between -90
	/// and -45.
	/// </summary>
	private const float MINANGLE = 0f;
	private const float MIDDLEANGLE = 40f;
	private const float MIDDLEANGLETOP = 45f;
	private const float MAXANGLE = 90f;	
	
	#endregion Constants
	
	#region Attributes
	public GameObject MaskLower;
	public GameObject MaskUpper;

	public Transform _lowerMaskTrans;
	public Transform _upperMaskTrans;
	
	/// <summary>
	/// Serializable so each tier's power names can be set in the inspector; ThrowStick reads
	/// Powerpacks 0 to 4 by the number of Boov in range.
	/// </summary>
	[System.Serializable]
	public class Powers
	{
		public List< string > PowerNames;
		
		public Powers()
		{

		}
	}
	
	public List< Powers > Powerpacks;
	
	//Level to level
	private SmekStick _stick;
	private float _lowerArrowAngle = 0f;
	private float _upperArrowAngle = 0f;
	private float _timeDelta = 0f;
	private float _ThrowStickAnimationDuration = 0.92f;
	/// <summary>
	/// Cone width between the masks in degrees, from 90 at the sweep start down to 5; ThrowStick
	/// accepts targets within half of it.
	/// </summary>
	private float _fovAngle = 0f;
	private float _lerpSpeed = 1f;
	/// <summary>
	/// Level time of the last staff hit; 0 means no hit and turns the mood override off.
	/// </summary>
	private float _staffHitHeatTS = 0f;

	private List< string> _powers = null;
	#endregion Attributes
	
	#region Delegates
	/// <summary>
	/// Both start as empty lambdas so they can be invoked without a null check.
	/// </summary>
	private System.Action _onCharacterReady = () => {};
	private System.Action _OnSpecialAbilityUsed = () => {};
	#endregion Delegates
	
	#region Events
	public event System.Action OnCharacterReady
	{
		add{
			_onCharacterReady += value;
		}
		
		remove{
			_onCharacterReady -= value;
		}
	}
	
	public event System.Action OnSpecialAbilityUsed
	{
		add{
			_OnSpecialAbilityUsed += value;
		}
		
		remove{
			_OnSpecialAbilityUsed -= value;
		}
	}
	#endregion Events
	
	#region Properties
	public override string Id{
		get{
			return kSmek;
		}
	}
	
	public override string SpecialMovePurchasableId{
		get{
			return "SmekAbilityRefill";
		}
	}
	#endregion Properties
	
	#region Initialization
	
	protected override void Awake()
	{
		base.Awake();
		
		// Cached because Update rotates both masks every frame while aiming.
		_lowerMaskTrans = MaskLower.transform;
		_upperMaskTrans = MaskUpper.transform;
		
		MaskLower.SetActive(false);
		MaskUpper.SetActive(false);
		
		GameHUD.Instance.SetPowerMoveText(SellariaLocalization.Instance.GetValue("SmekPowerMove_Activated_Message"));
	}
	
	public override void Reset()
	{
		base.Reset();

		_powers = null;
		
		_staffHitHeatTS = 0f;
	}
	#endregion Initialization
	
	#region Overrides
	protected override BoovMoodManager.BoovMoodInfo GetWantedMood()
	{
		// Red within 0.75 s of a hit, then Yellow until 8 s: a hit at 10.0 gives Red until 10.75
		// and Yellow until 18.0.
		if(_staffHitHeatTS != 0 && Time.timeSinceLevelLoad - _staffHitHeatTS < 8f)
		{
			BoovMoodManager.BoovMoodInfo info = new BoovMoodManager.BoovMoodInfo();
			info.Mood = (Time.timeSinceLevelLoad - _staffHitHeatTS < 0.75f) ? BoovMoodManager.BoovMoods.Red : BoovMoodManager.BoovMoods.Yellow;
			
			return info;
		}
		
		return base.GetWantedMood();
	}
	
	protected override void Update()
	{
		base.Update();
		
		switch(_currentState)
		{
			case StateAiming: 
				_timeDelta += Time.deltaTime * _lerpSpeed;
				
				// PingPong runs the sweep back and forth over each unit of scaled time: at 0 the
				// masks sit at 0 and -90, at 1 at -40 and -45.
				_lowerArrowAngle = Mathf.LerpAngle(MINANGLE, -MIDDLEANGLE, Mathf.PingPong(_timeDelta, 1.0f));
				_upperArrowAngle = Mathf.LerpAngle(-MAXANGLE, -MIDDLEANGLETOP, Mathf.PingPong(_timeDelta, 1.0f));
				
                _lowerMaskTrans.eulerAngles = new Vector3(_lowerMaskTrans.eulerAngles.x, _lowerMaskTrans.eulerAngles.y, _lowerArrowAngle);
                _upperMaskTrans.eulerAngles = new Vector3(_upperMaskTrans.eulerAngles.x, _upperMaskTrans.eulerAngles.y, _upperArrowAngle);
				
				// A wide cone (over 50) sweeps at double speed and a narrow one (under 20) at
				// 0.65; widths of exactly 20 or 50 keep the previous speed.
				_fovAngle = Mathf.Abs( _upperArrowAngle - _lowerArrowAngle );
				if( _fovAngle < 20f )
				{
					_lerpSpeed = 0.65f;
				}
				else if( _fovAngle > 20f && _fovAngle < 50f )
				{
					_lerpSpeed = 1f;
				}
				else if( _fovAngle > 50f )
				{
					_lerpSpeed = 2f;
				}
				
				break;
		}
	}
	
	public override void UseSpecialMove()
	{		
		base.UseSpecialMove();
		
		// Leaving StateAiming stops the sweep, so _fovAngle stays frozen at the width ThrowStick
		// will use.
		SetState(StateThrowing);
		
		//Used to know when to apply the cooldown, and when we are not in animation state
        _specialMoveActivated = true;
		
		_powers = null;
		
        StartCoroutine(ThrowStick());
		
		CancelSpecialMoveButton.Instance.Animator.EaseOut();
	}
	
	protected override void OnStateChanged( int oldState, int newState )
	{
		base.OnStateChanged( oldState, newState );
		
		switch( newState )
		{
			case StateAiming:
			
				GameHUD.Instance.SlidePowerupsToTheLeft();
				
				MaskLower.SetActive( true );
				MaskUpper.SetActive( true );
			
				Animator.ResetTrigger( "Trigger_IdleTooLong" );
            	Animator.SetTrigger("Trigger_StartAiming");
				
				// Each aim restarts at the widest cone.
				_timeDelta = 0f;
				
				break;
		}
	}
	#endregion Overrides
	
	#region SpecialAbility
	IEnumerator ThrowStick()
	{
		Animator.SetTrigger( "Trigger_ThrowStick" );
		
		yield return new WaitForSeconds( _ThrowStickAnimationDuration );

		//Do the OverlapCircleAll here
		float distance = 100f;
		
        // Maps the lower mask from the UI camera into game-camera world space, then offsets it to
        // centre a 100-unit search circle.
        Vector3 screenPosition = LevelManager.Instance.UICamera.WorldToScreenPoint(_lowerMaskTrans.position);
		
        Vector3 worldPos = LevelManager.Instance.GameCamera.ScreenToWorldPoint(screenPosition);
		worldPos = new Vector3( worldPos.x + 20f, worldPos.y - 2f, 201f );
		
		Collider2D[] objects = Physics2D.OverlapCircleAll( worldPos, distance );
		
		//Get the normalized direction for comparison
		Vector3 aimDirection = new Vector3(-1f, 0f, 0f) + new Vector3(0f, 0.7f, 0f);
		// The aim (-1, 0.7) points up and to the left; a Boov qualifies when its direction from
		// the centre lies within half the cone, e.g. 45 degrees for a 90-degree cone.
		Vector3 unitDirection = aimDirection.normalized;

		List<Boov> boovInRange = new List<Boov>();
		
		for( int i = 0; i < objects.Length; ++i )
		{
			//We filter only boov game objects
			if( objects[ i ].gameObject.name == "Boov" )
			{
				Vector3 target = (objects[ i ].transform.position - worldPos).normalized;
				float angleToTarget = Vector2.Angle( unitDirection, target );
				
				if (angleToTarget <= _fovAngle/2) 
				{
					Boov b = objects[ i ].GetComponent< Boov >();

					if( b.Power == Boov.Powers.None )
					{
						boovInRange.Add( b );
					}
				}
			}
		}
		
		List< Boov > boovChosen = new List< Boov >();
		
		System.Random r = new System.Random (System.DateTime.Now.ToString().GetHashCode());
		
		int numberofPowers = 0;
		int count = boovInRange.Count;
		
		// Tiers: 50 or more candidates give 10 powers from pack 4, 30 or more give 7 from pack 3,
		// 20 or more give 5 from pack 2, 10 or more give 3 from pack 1, and 1 or more give 2 from
		// pack 0, so Powerpacks must hold the chosen index. With no candidates or no packs,
		// nothing is picked and _powers stays null.
		if( Powerpacks.Count > 0 )
		{
			if( count >= 50 )
			{
				numberofPowers = 10;
				_powers = Powerpacks[ 4 ].PowerNames;
			}
			else if( count >= 30 )
			{
				numberofPowers = 7;
				_powers = Powerpacks[ 3 ].PowerNames;
			}
			else if( count >= 20 )
			{
				numberofPowers = 5;
				_powers = Powerpacks[ 2 ].PowerNames;
			}
			else if( count >= 10 )
			{
				numberofPowers = 3;
				_powers = Powerpacks[ 1 ].PowerNames;
			}
			else if( count > 0 )
			{
				numberofPowers = 2;
				_powers = Powerpacks[ 0 ].PowerNames;
			}
		}
		
		// Removes random candidates until count - numberofPowers remain, picking min(count,
		// numberofPowers) without repeats: 12 candidates give 3 picks, and a single candidate
		// gives 1.
		while( boovInRange.Count > 0 && boovInRange.Count > count - numberofPowers )
		{
			int index = r.Next( 0, boovInRange.Count );
			boovChosen.Add( boovInRange[ index ] );
			boovInRange.RemoveAt( index );
		}

		_stick = LevelManager.Instance.GetOrCreateLevelObject( "SmekStick" ) as SmekStick;
		// Paired with the unsubscribe in OnStickReturned, so a reused stick calls back once per
		// throw.
		_stick.OnStickReturned += OnStickReturned;
		_stick.gameObject.SetActive( true );
		
        Vector3 screenPos = LevelManager.Instance.UICamera.WorldToScreenPoint(MaskLower.transform.position);
		
        worldPos = LevelManager.Instance.GameCamera.ScreenToWorldPoint(screenPos);
		
		_stick.CachedTransform.localScale = new Vector3( 0.6f, 0.6f, 0f );
        _stick.CachedTransform.position = new Vector3(worldPos.x, worldPos.y - 2f, -1.5f);
		
		_stick.StartCoroutine( "FlyToBoovs", boovChosen );
		
		_stick.PowersToGive = _powers;
	}
	
	void OnStickReturned()
	{
		// Ends the throw: undoes the aiming setup and raises OnSpecialAbilityUsed before
		// _specialMoveActivated is cleared.
		_stick.OnStickReturned -= OnStickReturned;
		
		Animator.SetTrigger( "Trigger_CatchStick" );

		SetState(StateNormal);

		MaskLower.SetActive( false );
		MaskUpper.SetActive( false );

		GameHUD.Instance.SlidePowerupsToTheRight();

		_OnSpecialAbilityUsed();
		
		SpecialAbilityUsed();
		
		DeactivateSpecialMove();
		
        _specialMoveActivated = false;
		
		PlayHappy();		
	}
	
	public void SetHitOnHeadWithStaff()
	{
		_staffHitHeatTS = Time.timeSinceLevelLoad;
	}
	#endregion SpecialAbility
	
	#region SpecialMove
	/// <summary>
	/// Only the aiming phase can be cancelled.
	/// </summary>
	public override void CancelSpecialMove()
	{
		if (_currentState == StateAiming)
		{
			base.CancelSpecialMove();
			
			MaskLower.SetActive( false );
			MaskUpper.SetActive( false );
			
			SetState(StateNormal);
			
			//Used to know when to apply the cooldown, and when we are not in animation state
			_specialMoveActivated = false;
			
		}
	}
	
	protected override void ActivateSpecialMove()
	{
		if(LevelManager.Instance.CurrentState == LevelManager.GameLogicStates.Ended)
		{
			//Special move is not activatable anymore.
			return;
		}
		
		base.ActivateSpecialMove();
		//Modifications after activation.
		SetState(StateAiming);
		
		if(_onCharacterReady != null)
			_onCharacterReady();
	}
	
    protected override void SpecialAbilityUsed()
    {
        base.SpecialAbilityUsed();
        AudioController.Play("sfx_smek_powerup");
    }
	#endregion SpecialMove
	
	#region Animation
	protected override void SetNameHashes()
	{
		base.SetNameHashes();
		
		_victoryStateShort = Animator.StringToHash("WIN.Victory");
		
		_excitedState = Animator.StringToHash("REACTIONS.Excited");
		
		_throwInState = Animator.StringToHash("SpecialAbility.Throw_In");
        _throwLoopState = Animator.StringToHash("SpecialAbility.Throw_Loop");
		_throwOutState = Animator.StringToHash("SpecialAbility.Throw_Out");
	}
	
	/// <summary>
	/// Adds the three throw-state hashes filled in by SetNameHashes.
	/// </summary>
	protected override bool IsInSpecialMoveAnims(int currentAnimState)
	{
		return base.IsInSpecialMoveAnims(currentAnimState) ||
                currentAnimState == _throwInState ||
			   	currentAnimState == _throwLoopState ||
			   	currentAnimState == _throwOutState;
	}
	
	protected override void ResetAnimationFlags()
	{
		base.ResetAnimationFlags();
		
		_onGameEndAnimation = false;
		Animator.SetBool( "Bool_Nervous", false );
	}
		
	private int _throwInState;
	private int _throwOutState;
	private int _throwLoopState;
	#endregion Animation
}
