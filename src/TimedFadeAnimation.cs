/*
 * Fades a tk2d text mesh's alpha from StartAlpha to EndAlpha as the timed animation's progress
 * goes from 0 to 1.
 */
using UnityEngine;

public class TimedFadeAnimation : TimedAnimation 
{
	public tk2dTextMesh Sprite;
	
	public float EndAlpha;
	
	public float StartAlpha = 1f;
	
	protected override void UpdateAnim( float animationPercentage )
	{
		SetSpriteAlpha(Mathf.Lerp(StartAlpha, EndAlpha, animationPercentage));
	}
	
	private void SetSpriteAlpha(float alpha)
	{
		// Color is a struct, so it is copied, given the new alpha and assigned back, which keeps
		// the RGB channels.
		Color newColor = Sprite.color;
		newColor.a = alpha;
		Sprite.color = newColor;
	}
}
