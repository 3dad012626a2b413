/*
 * Moves the animator's target away from its original local position by Offset, with each axis
 * scaled by its own curve at the given animation time.
 */
using UnityEngine;

public class PositionUIAnimation : BaseUIAnimation 
{
	public AnimationCurve XCurve;
	
	public AnimationCurve YCurve;
	
	public AnimationCurve ZCurve;
	
	public Vector3 Offset;
	
	public override void UpdateAnimation(UIAnimator uiAnimator, float animationTime)
	{
		Vector3 newValue = uiAnimator.OriginalLocalPosition;
		// Example: if the X curve gives 0.5 at this time and Offset.x is 40, x ends up 20 units
		// from the original position.
		newValue += new Vector3(XCurve.Evaluate(animationTime) * Offset.x, YCurve.Evaluate(animationTime) * Offset.y, ZCurve.Evaluate(animationTime) * Offset.z);
		if ( uiAnimator.CachedTransform.localPosition != newValue )
		{
			uiAnimator.CachedTransform.localPosition = newValue;
		}
	}
}
