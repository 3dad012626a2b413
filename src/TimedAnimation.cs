using UnityEngine;
using System;

/// <summary>
/// SIMPLE ANIMATION THAT WILL TAKE THE CHILD OF THIS OBJECT
/// AND PASS IT TO THE UPDATEANIM CALLBACK TO DO ANIMATIONS
/// 
/// USAGE : Attach any child to it that you want to animate, expose it to this, and 
/// create a derived class requesting the variable you need, feeding the variable in the update anim
/// 
/// </summary>
public abstract class TimedAnimation : MonoBehaviour 
{
	
	public bool PlayOnAwake = false;
	
	public bool InAnim { get; protected set; }
	
	public bool ReturnOnAnimEnd = false;
	
	public enum AnimaionOverBehaviorEnum
	{
		None,
		Deactivate
	}
	
	public AnimaionOverBehaviorEnum AnimaionOverBehavior = AnimaionOverBehaviorEnum.None;
	
	public float AnimationDuration = 1f;
	
	public System.Action<TimedAnimation> OnStop;
	
	
	protected float _startTime = 0f;
	
	
	private bool _inReturnAnim;
	
	protected virtual void Awake()
	{
		InAnim = PlayOnAwake;
		
		if ( PlayOnAwake )
		{
			StartAnim();	
		}
		
		// Applies the start pose at once so the object shows frame zero before any Update runs,
		// whether or not it plays on awake.
		UpdateAnim(0f);
	}
	
	
	protected void Update () 
	{
		if ( InAnim )
		{
			// Fraction of AnimationDuration elapsed since _startTime; with a duration of 2 and 0.5
			// seconds gone this is 0.25. A duration of zero gives infinity or NaN here.
			float curDelta = (Time.time - _startTime) / AnimationDuration;
			
			if ( _inReturnAnim )
			{
				// In the return pass the same elapsed fraction runs the animation backwards from 1
				// toward 0.
				curDelta = 1f - curDelta;
			}
			
			curDelta = Mathf.Clamp ( curDelta, 0f, 1f );
			
			UpdateAnim(curDelta);
			
			// The end test follows the direction: a forward pass ends at 1, a return pass ends at
			// 0.
			if ( _inReturnAnim ? curDelta <= 0f  : curDelta >= 1f )
			{
				if ( ReturnOnAnimEnd )
				{
					// Restarting the clock and flipping direction makes ReturnOnAnimEnd ping-pong
					// forever; AnimationOver is never reached on that path.
					_startTime = Time.time;
					_inReturnAnim = !_inReturnAnim;
				}
				else
				{
					AnimationOver();
				}
			}
		}
	}
	
	public void StartAnim()
	{
		InAnim = true;
		
		_startTime = Time.time;
		
		if ( !gameObject.activeSelf )
		{
			gameObject.SetActive(true);
		}
	}
	
	public void StopAnim(  )
	{
		InAnim = false;
		
		if ( OnStop != null )
		{
			OnStop(this);
		}
	}
	
	protected void AnimationOver()
	{
		// Stopping first raises OnStop, so listeners run before a Deactivate hides the object.
		StopAnim(  );
		
		switch ( AnimaionOverBehavior )
		{
		case AnimaionOverBehaviorEnum.Deactivate:
			gameObject.SetActive(false);			
			break;
		}
	}
	
	protected abstract void UpdateAnim(float animationPercentage);
}
