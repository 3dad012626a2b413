/*
 * Sets the waving scale of every text mesh under the target to the curve value times the waving
 * scale captured from the first mesh.
 */
using UnityEngine;

public class TextWavingUIAnimation : BaseUIAnimation 
{	
	public AnimationCurve Curve;
	
	public override void UpdateAnimation(UIAnimator uiAnimator, float animationTime)
	{
		float newWavingScale = Curve.Evaluate(animationTime) * uiAnimator.OriginalTextWavingScale;
		
		foreach ( var textMesh in uiAnimator.CachedTextMeshes )
		{
			textMesh.WavingScale = newWavingScale;
		}
	}
}
