/*
 * Jitters the target around its original local position, using a fresh random 2D offset on each
 * update whose radius is ShakeIntensity times the curve value.
 */
using System;
using UnityEngine;

public class ShakeUIAnimation : BaseUIAnimation 
{	
	public AnimationCurve Curve;
	
	public float ShakeIntensity = 5f;
	
	public override void UpdateAnimation(UIAnimator uiAnimator, float animationTime)
	{
		// The offset length is random up to that radius, so a curve value of 0 leaves the target
		// at rest at its original position.
		Vector3 newValue = uiAnimator.OriginalLocalPosition + (UnityEngine.Random.insideUnitCircle * ShakeIntensity * Curve.Evaluate(animationTime)).ToVector3();
		
		if ( uiAnimator.CachedTransform.localPosition != newValue )
		{
			uiAnimator.CachedTransform.localPosition = newValue;
		}
	}
}
