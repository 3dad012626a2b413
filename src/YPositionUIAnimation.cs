/*
 * Moves the target vertically from its original local position by Offset times the curve value,
 * leaving X and Z unchanged.
 */
using UnityEngine;

public class YPositionUIAnimation : BaseUIAnimation 
{	
	public AnimationCurve Curve;
	
	public float Offset;
	
	public override void UpdateAnimation(UIAnimator uiAnimator, float animationTime)
	{
		Vector3 newValue = uiAnimator.OriginalLocalPosition;
		newValue += new Vector3(0, Curve.Evaluate(animationTime) * Offset, 0);
		// Skips the write when the target is already at that position, as when the curve is flat.
		if ( uiAnimator.CachedTransform.localPosition != newValue )
		{
			uiAnimator.CachedTransform.localPosition = newValue;
		}
	}
}
