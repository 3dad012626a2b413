using UnityEngine;
using System.Collections.Generic;

public class TimedAnimationList : MonoBehaviour {
		
	public bool InAnim { get; private set; }
	
	// The list of animation items
	public List< TimedAnimation > TimedAnimations;
	
	// Should we start the list at the awake of this game object ?
	public bool PlayOnAwake = false;
	
	public System.Action<TimedAnimationList> OnAnimationsStopped;
	
	public TimedAnimation.AnimaionOverBehaviorEnum AnimaionOverBehavior = TimedAnimation.AnimaionOverBehaviorEnum.None;
	
	void Awake()
	{
		// Awake overrides each item's own PlayOnAwake with the list's setting; it only takes
		// effect if this Awake runs before theirs.
		for ( int i = 0; i < TimedAnimations.Count; ++i)
		{
			TimedAnimations[i].PlayOnAwake = PlayOnAwake;
		}
	}
	
	
	public void StartAnimations()
	{
		InAnim = true;
		
		if ( !gameObject.activeSelf )
		{
			gameObject.SetActive(true);
		}
		
		for ( int i = 0; i < TimedAnimations.Count; ++i)
		{
			// The handler is added on every start and removed in OnAnimationStopped, so each item
			// reports at most once per start.
			TimedAnimations[i].OnStop += OnAnimationStopped;
			TimedAnimations[i].StartAnim();
		}
	}
	
	
	
	// Stop all animations
	public void StopAnimations ()
	{
		InAnim = false;
		for ( int i = 0; i < TimedAnimations.Count; ++i )
		{
			TimedAnimations[i].StopAnim();
		}	
	}
	

	// Callback called when any of timed animation within this list finishes one pass.
	// This way we know that the animation list is over and we can continue with some behavior if need to
	private void OnAnimationStopped ( TimedAnimation item )
	{
		item.OnStop -= OnAnimationStopped;
		
		bool isAnyItemInAnimation = false;
		for ( int i = 0; i < TimedAnimations.Count; ++i)
		{
			// The list counts as playing while any single item is still in animation.
			isAnyItemInAnimation |= TimedAnimations[i].InAnim;
		}
		
		InAnim = isAnyItemInAnimation;
		
		// AnimationOver only runs when someone listens to OnAnimationsStopped; without a listener
		// the list never stops or deactivates itself.
		if ( !InAnim && OnAnimationsStopped != null )
		{
			OnAnimationsStopped(this);
			
			// StopAnimations calls StopAnim on every item again, which raises OnStop once more on
			// items that are still subscribed.
			AnimationOver();
		}
	}
	
	
	protected void AnimationOver()
	{
		StopAnimations(  );
		
		switch ( AnimaionOverBehavior )
		{
		case TimedAnimation.AnimaionOverBehaviorEnum.Deactivate:
			gameObject.SetActive(false);			
			break;
		}
	}
}
