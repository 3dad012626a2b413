/*
 * Drives a target through Hidden, EasingIn, Shown and EasingOut, or Looping, in unscaled time, and
 * passes a progress value to each attached BaseUIAnimation. Each Update waits out the start delay
 * and advances the state machine. It then moves progress toward 1 while easing in, toward 0 while
 * easing out, or upward while looping, and applies it. The animations offset from the original
 * position, scale and waving scale captured in Start. Callers steer the animator with EaseIn,
 * EaseOut, Hide and the two delegates, and learn of transitions through the callbacks.
 */
using UnityEngine;
using System;

public class UIAnimator : MonoBehaviour
{
	public enum States : int
	{
		Hidden, EasingIn, Shown, EasingOut, Looping
	}
	
	/// <summary>
	/// While this returns true, a hidden animator wakes and eases in, and a shown one does not ease
	/// out after StayTime.
	/// </summary>
	public System.Func<bool> MustStayShownDelegate { get; set; }
	
	public System.Func<bool> MustStayHiddenDelegate { get; set; }
	
	public System.Action OnShown { get; set; }
	
	public System.Action OnEasingOut { get; set; }
	
	public System.Action OnHidden { get; set; }
	
	public States CurrentState
	{
		get
		{
			return _currentState;
		}
	}
	
	
	[Tooltip("If null, will use the game object this script is on.")]
	public GameObject Target;
	
	[Tooltip("Add a component where the name ends with UIAnimation, then drag that component in this list.")]
	public BaseUIAnimation[] Animations;
	
	[Tooltip("If the animation is looping, it will never stay at the hidden state.")]
	public bool Loop;
	
	[Tooltip("Speed of the ease-in animation")]
	public float EaseInSpeed = 1f;

	[Tooltip("Speed of the ease-out animation")]
	public float EaseOutSpeed = 1f;
	
	[Tooltip("Speed of the loop animation")]
	public float LoopSpeed = 1f;
	
	[Tooltip("Time spend shown, without any animation, before easing out")]
	public float StayTime = 2f;
	
	[Tooltip("If non-zero, will take some time to ramp up.")]
	public float Acceleration = 0f;
	
	[Tooltip("If checked, will not take StayTime into account, and will always stay (unless asked to EaseOut programmatically).")]
	public bool AlwaysStay;
	
	[Tooltip("Delay for the animation.")]
	public float AnimationDelay = 0f;
	
	[Tooltip("Starts the animation when enabled.")]
	public bool PlayOnEnable = false;
	
	// The current state
	private States _currentState;
	
	// Total time elapsed since the last state change
	private float _elapsedTimeInState = 0f;
	
	// Progress of the animation, advanced while easing or looping
	private float _elapsedTimeForAnimation = 0f;
	
	// Last value of _elapsedTimeForAnimation passed to the animations
	private float _oldElapsedTimeForAnimation = float.MinValue;
	
	/// <summary>
	/// Multiplier on the speed of progress. Without Acceleration it is 1; otherwise it ramps from 0
	/// to 1 at Acceleration per second after each enable, so Acceleration 2 reaches full speed in
	/// 0.5 s.
	/// </summary>
	private float _currentDeltaRatio = 0f;
	
	private Vector3 _originalLocalPosition;
	private Vector3 _originalLocalScale;
	
	private float _originalTextWavingScale;
	
	private Transform _cachedTransform;
	
	private tk2dBaseSprite[] _cachedSprites;

	private tk2dTextMesh[] _cachedTextMesh;

	private MeshFilter _cachedMeshFilter;
	/// <summary>
	/// A separate flag is needed because a missing MeshFilter is cached as null, and null cannot
	/// mark the lookup as done.
	/// </summary>
	private bool _cachedMeshFilterWorkDone;
	
	// Remaining delay before starting the animation
	private float _delayLeft;
	
	public Transform CachedTransform
	{
		get
		{
			return _cachedTransform;
		}
	}
	
	public Vector3 OriginalLocalPosition
	{
		get
		{
			return _originalLocalPosition;
		}
	}
	
	public Vector3 OriginalLocalScale
	{
		get
		{
			return _originalLocalScale;
		}
	}
	
	public float OriginalTextWavingScale
	{
		get
		{
			return _originalTextWavingScale;
		}
	}
	
	public tk2dBaseSprite[] CachedSprites
	{
		get
		{
			if ( _cachedSprites != null )
			{
				return _cachedSprites;
			}
			
			// The lookup runs on first use and is then cached, so children added later are not
			// picked up. It needs Target, which is set in Awake.
			_cachedSprites = Target.GetComponentsInChildren<tk2dBaseSprite>();
			
			if ( _cachedSprites == null )
			{
				_cachedSprites = new tk2dBaseSprite[0];
			}
			
			return _cachedSprites;
		}
	}
	
	public tk2dTextMesh[] CachedTextMeshes
	{
		get
		{
			if ( _cachedTextMesh != null )
			{
				return _cachedTextMesh;
			}
			
			_cachedTextMesh = Target.GetComponentsInChildren<tk2dTextMesh>();
			
			if ( _cachedTextMesh == null )
			{
				_cachedTextMesh = new tk2dTextMesh[0];
			}
			
			return _cachedTextMesh;
		}
	}
	
	public MeshFilter CachedMeshFilter
	{
		get
		{
			if ( _cachedMeshFilterWorkDone )
			{
				return _cachedMeshFilter;
			}
			
			_cachedMeshFilter = Target.GetComponent<MeshFilter>();
			
			_cachedMeshFilterWorkDone = true;
			
			return _cachedMeshFilter;
		}
	}
	
	private void Awake()
	{
		// Falls back to this object so that every cache and property has a target; this must
		// happen before any cached lookup.
		if ( Target == null )
		{
			Target = gameObject;
		}
		
		_cachedTransform = Target.transform;
	}
	
	private void OnEnable () 
	{
		if ( Animations != null && Animations.Length > 0 )
		{
			for ( int i = 0; i < Animations.Length; ++i )
			{
				Animations[i].Reset();
			}
		}
		
		if ( PlayOnEnable )
		{
			EaseIn();
		}
		
		// Each enable restarts the acceleration ramp from a standstill, unless Acceleration is
		// zero.
		if ( Acceleration == 0 )
		{
			_currentDeltaRatio = 1f;
		}
		else
		{
			_currentDeltaRatio = 0;
		}
		
		// The delay restarts on every enable.
		_delayLeft = AnimationDelay;
		
		_elapsedTimeForAnimation = float.MinValue;
		_elapsedTimeForAnimation = 0f;
	}
	
	void Start()
	{
		UpdateOriginalValues();
		
		_elapsedTimeForAnimation = float.MinValue;
		_elapsedTimeForAnimation = 0f;
		
		UpdateAnimations();
	}
	
	
	void Update () 
	{
		// Unscaled time keeps the UI animating while the time scale is zero, and the cap limits
		// jumps after a hitch.
		float realDeltaTime = Mathf.Min(Time.unscaledDeltaTime, Time.maximumDeltaTime);
		
		// While delayed, nothing advances, not even the time spent in the current state.
		if ( _delayLeft > 0 )
		{
			_delayLeft -= realDeltaTime;
			
			return;
		}
		
		_elapsedTimeInState += realDeltaTime;
		
		// A hidden animator stays idle unless the stay-shown delegate asks for it; EaseIn leaves
		// Hidden directly.
		if ( _currentState == States.Hidden && ( MustStayShownDelegate == null || !MustStayShownDelegate() ) )
		{
			return;
		}
		
		// The state is updated first, so a transition made this frame decides which way progress
		// moves.
		UpdateState();
		
		UpdateAnimationTime();
		
		UpdateAnimations();
	}
	
	private void UpdateAnimationTime()
	{
		float realDeltaTime = Mathf.Min(Time.unscaledDeltaTime, Time.maximumDeltaTime);
		
		// Example: EaseInSpeed 2 at full ratio takes 0.5 s to go from 0 to 1. Progress can
		// overshoot 1 by one step for a frame, until Shown snaps it back to 1.
		if ( _currentState == States.EasingIn && _elapsedTimeForAnimation < 1f )
		{
			_elapsedTimeForAnimation += realDeltaTime * EaseInSpeed * _currentDeltaRatio;
		}
		else if ( _currentState == States.EasingOut && _elapsedTimeForAnimation > 0f )
		{
			_elapsedTimeForAnimation -= realDeltaTime * EaseOutSpeed * _currentDeltaRatio;
		}
		else if ( _currentState == States.Looping )
		{
			// Looping progress grows without bound, so each curve's wrap mode decides what times
			// past 1 look like.
			_elapsedTimeForAnimation += realDeltaTime * _currentDeltaRatio * LoopSpeed;
		}
		
		// The ramp is raised after it is used, so with Acceleration set, the first frame after
		// enabling moves nothing.
		_currentDeltaRatio = Mathf.Min(1f, _currentDeltaRatio + Acceleration * realDeltaTime);
	}
	
	private void UpdateState()
	{
		// This check runs first each update, so a looping animator outside Hidden becomes Looping
		// again on the next frame, even after EaseOut or a stay-hidden request.
		if ( Loop && _currentState != States.Hidden && _currentState != States.Looping )
		{
			SetState(States.Looping);
			return;
		}
		
		// Restarts easing in from any state except Shown and EasingIn, including mid ease-out, and
		// keeps the current progress.
		if ( _currentState != States.Shown && _currentState != States.EasingIn && MustStayShownDelegate != null && MustStayShownDelegate() )
		{
			SetState(States.EasingIn);
			return;
		}
		
		// Forces easing out from Shown, EasingIn or Looping, and progress counts down from
		// wherever it is.
		if ( _currentState != States.Hidden && _currentState != States.EasingOut && MustStayHiddenDelegate != null && MustStayHiddenDelegate() )
		{
			SetState(States.EasingOut);
			return;
		}
		
		if ( _currentState == States.EasingIn && _elapsedTimeForAnimation >= 1f )
		{
			SetState(States.Shown);
			return;
		}
		
		// StayTime counts from entering Shown; AlwaysStay or a true stay-shown delegate keeps the
		// animator there.
		if ( _currentState == States.Shown && _elapsedTimeInState > StayTime && !AlwaysStay )
		{
			if ( MustStayShownDelegate == null || !MustStayShownDelegate() )
			{
				SetState(States.EasingOut);
				return;
			}
		}
		
		if ( _currentState == States.EasingOut && _elapsedTimeForAnimation <= 0f )
		{
			SetState(States.Hidden);
		}
	}
	
	private void UpdateAnimations()
	{
		// Skips the pass when progress has not moved, as while Shown, so static states cost
		// nothing per frame.
		if ( _oldElapsedTimeForAnimation == _elapsedTimeForAnimation )
		{
			return;
		}
		
		float elapsedTimeForAnimation = _elapsedTimeForAnimation;
		
		// Negative progress from an ease-out overshoot is clamped only for the animations; the
		// stored value stays as it is.
		if ( elapsedTimeForAnimation < 0f )
		{
			elapsedTimeForAnimation = 0f;
		}
		
		if ( Animations != null && Animations.Length > 0 )
		{
			for ( int i = 0; i < Animations.Length; ++i )
			{
				Animations[i].UpdateAnimation(this, elapsedTimeForAnimation);
			}
		}
		
		// The unclamped value is remembered, so successive negative values still count as changes.
		_oldElapsedTimeForAnimation = _elapsedTimeForAnimation;
	}
	

	/// <summary>
	/// Snapshots the current transform and the first text mesh's waving scale as the rest pose the
	/// animations offset from. Call it again after moving the target from outside, or the offsets
	/// will apply to the old pose.
	/// </summary>
	public void UpdateOriginalValues()
	{
		_originalLocalPosition = CachedTransform.localPosition;
		_originalLocalScale = CachedTransform.localScale;
		
		if ( CachedTextMeshes != null && CachedTextMeshes.Length > 0 )
		{
			_originalTextWavingScale = CachedTextMeshes[0].WavingScale;
		}
	}
	
	/// <summary>
	/// Changes only the base scale the scale animations read, not the current scale.
	/// </summary>
	public void SetOriginalLocalScale(Vector3 scale)
	{
		_originalLocalScale = scale;
	}
	
	private void SetState ( States newState )
	{
		// Resetting the time here is what makes StayTime count from the moment Shown is entered.
		_elapsedTimeInState = 0f;
		_currentState = newState;
		
		OnStateChange(newState);
	}
	
	/// <summary>
	/// Snapping progress to 0 or 1 removes any overshoot left by the last easing step before the
	/// callbacks run.
	/// </summary>
	private void OnStateChange( States newState )
	{
		if ( newState == States.Hidden )
		{
			_elapsedTimeForAnimation = 0f;
			
			if ( OnHidden != null )
			{
				OnHidden();
			}
		}
		else if ( newState == States.Shown )
		{
			_elapsedTimeForAnimation = 1f;
			
			if ( OnShown != null )
			{
				OnShown();
			}
		}
		else if ( newState == States.EasingOut )
		{
			if ( OnEasingOut != null )
			{
				OnEasingOut();
			}
		}
	}
	
	#region Public API


	/// <summary>
	/// Snaps to Hidden and applies progress 0 at once, without waiting for the next Update.
	/// </summary>
	public void Hide()
	{
		SetState( States.Hidden );

		UpdateAnimations();
	}
	
	/// <summary>
	/// EaseIn and EaseOut only change the state; progress starts moving on the next Update after
	/// any delay.
	/// </summary>
	public void EaseIn()
	{
		SetState( States.EasingIn );
	}
	
	public void EaseOut()
	{
		SetState( States.EasingOut );
	}
	
	#endregion
}
