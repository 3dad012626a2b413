/*
 * Spins the target about its Z axis each frame, at the curve value times RotationSpeed in degrees
 * per second of unscaled time.
 */
using UnityEngine;

public class RotationUIAnimation : BaseUIAnimation 
{
	public AnimationCurve Curve;
	
	public float RotationSpeed = 1f;
	
	public override void UpdateAnimation(UIAnimator uiAnimator, float animationTime)
	{
		// Unscaled time keeps it turning while the time scale is zero, and the maximumDeltaTime
		// cap limits the jump after a long frame.
		float realDeltaTime = Mathf.Min(Time.unscaledDeltaTime, Time.maximumDeltaTime);
		uiAnimator.CachedTransform.Rotate(Vector3.forward, Curve.Evaluate(animationTime) * RotationSpeed * realDeltaTime);
	}
}
