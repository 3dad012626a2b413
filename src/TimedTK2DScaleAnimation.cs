/*
 * Interpolates a tk2d text mesh's scale between StartScale and EndScale by progress, then has an
 * optional resizer refit the text.
 */
using UnityEngine;

public class TimedTK2DScaleAnimation : TimedAnimation 
{
	
	public tk2dTextMesh Text;
	
	public Vector3 StartScale;
	
	public Vector3 EndScale;
    public AutoTextResizer AutoTextResizer;
	
	protected override void UpdateAnim(float animationPercentage)
	{
		Text.scale = Vector3.Lerp(StartScale, EndScale, animationPercentage);
        // The resizer runs after every scale change, so each frame's resize uses the new scale.
        if (AutoTextResizer != null)
        {
            AutoTextResizer.AutoResizeText();
        }
	}
}
