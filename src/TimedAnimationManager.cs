using UnityEngine;
using System.Collections.Generic;

public class TimedAnimationManager : MonoBehaviour 
{
	public bool IsActive { get; private set; }
	
	public List < TimedAnimationList > TimedAnimationQueue;
	
	// One to one list of animations that will be playing
	// right after the whole queue is played
	public TimedAnimationList OnGoingAnimations;
	
	// Should we stop following animations after this QUEUE ends.
	// If not, they will continue playing forever until another manager has control of them
	public bool StopOnGoingAnimationsOnTimedAnimationQueueEnd = true;
	
	public TimedAnimation.AnimaionOverBehaviorEnum AnimaionOverBehavior = TimedAnimation.AnimaionOverBehaviorEnum.None;
	
	public void StartAnimation ()
	{
		IsActive = true;
		
		if ( !gameObject.activeSelf )
		{
			gameObject.SetActive(true);
		}
		
		// Each queued list reports its end here; only the first is started now and each end starts
		// the next one.
		for ( int i = 0; i < TimedAnimationQueue.Count; ++i )
		{
			TimedAnimationQueue[i].OnAnimationsStopped += OnTimedAnimationListItemStopped;
		}
		
		if ( TimedAnimationQueue.Count > 0 )
		{
			// Reactivated explicitly because an earlier pass deactivates each finished list.
			TimedAnimationQueue[0].gameObject.SetActive(true);
			TimedAnimationQueue[0].StartAnimations();
		}
		
		if ( OnGoingAnimations != null )
		{
			OnGoingAnimations.StartAnimations();
		}
	}	
	
	
	protected void AnimationOver()
	{
		switch ( AnimaionOverBehavior )
		{
		case TimedAnimation.AnimaionOverBehaviorEnum.Deactivate:
			gameObject.SetActive(false);			
			break;
		}
	}


	private void OnTimedAnimationListItemStopped(TimedAnimationList item)
	{
		item.OnAnimationsStopped -= OnTimedAnimationListItemStopped;
		// A finished queue entry is always hidden, whatever its own over-behavior is set to.
		item.gameObject.SetActive(false);
		
		// Find the index
		int i = 0;
		for ( ; i < TimedAnimationQueue.Count; ++ i )
		{
			if ( TimedAnimationQueue[i] == item )
			{
				break;
			}
		}
		
		// If the item is not in the queue, i equals Count and the queue is treated as finished.
		if ( i < TimedAnimationQueue.Count - 1 )
		{
			TimedAnimationQueue[i+1].gameObject.SetActive(true);
			TimedAnimationQueue[i+1].StartAnimations();
		}
		else
		{
			IsActive = false;
			
			// OnGoingAnimations runs alongside the whole queue and, by default, is stopped when
			// the last entry ends.
			if ( OnGoingAnimations != null && StopOnGoingAnimationsOnTimedAnimationQueueEnd )
			{
				OnGoingAnimations.StopAnimations();
			}
			
			AnimationOver();
		}
	}
}
