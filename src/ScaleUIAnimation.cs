/*
 * Sets the target's local scale to its original scale times the curve value and Multiplier.
 */
using UnityEngine;

public class ScaleUIAnimation : BaseUIAnimation 
{
	public AnimationCurve Curve;
	
	public float Multiplier = 1f;
	
	public override void UpdateAnimation(UIAnimator uiAnimator, float animationTime)
	{
		// Example: a curve value of 0.5 with Multiplier 2 gives back the original scale, and a
		// curve value of 0 collapses the target to nothing.
		Vector3 newValue = uiAnimator.OriginalLocalScale * Curve.Evaluate(animationTime) * Multiplier;
		if ( uiAnimator.CachedTransform.localScale != newValue )
		{
			uiAnimator.CachedTransform.localScale = newValue;
		}
	}
}
