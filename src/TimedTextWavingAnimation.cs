/*
 * Interpolates a tk2d text mesh's waving scale from StartWaving to EndWaving, which default to 1
 * and -1, as progress goes from 0 to 1.
 */
using UnityEngine;

public class TimedTextWavingAnimation : TimedAnimation 
{
	public tk2dTextMesh Sprite;
	
	public float StartWaving = 1f;
	
	public float EndWaving = -1f;	
	
	protected override void UpdateAnim( float animationPercentage )
	{
		Sprite.WavingScale = Mathf.Lerp(StartWaving, EndWaving, animationPercentage);
	}
}
