/*
 * Scales only the target's height: the original scale with Y multiplied by the curve value times
 * Multiplier.
 */
using UnityEngine;

public class YScaleUIAnimation : BaseUIAnimation 
{
	public AnimationCurve Curve;
	
	public float Multiplier = 1f;
	
	public override void UpdateAnimation(UIAnimator uiAnimator, float animationTime)
	{
		// Example: an original scale of (2,2,1), a curve value of 0.5 and Multiplier 1 give
		// (2,1,1).
		Vector3 newValue = Vector3.Scale(uiAnimator.OriginalLocalScale, new Vector3(1f, Curve.Evaluate(animationTime) * Multiplier, 1f));
		if ( uiAnimator.CachedTransform.localScale != newValue )
		{
			uiAnimator.CachedTransform.localScale = newValue;
		}
	}
}
