/// <summary>
/// Fades a UI element by sampling Curve at the animation time and writing the result as the alpha
/// of everything the UIAnimator has cached, leaving each color's RGB as it was. Cached sprites and
/// text meshes are faded directly, and a text mesh that uses a gradient gets its second color faded
/// as well. Only when the animator has a mesh filter but no sprites and no text meshes does the
/// alpha go into the mesh's per-vertex colors.
/// </summary>
public class AlphaUIAnimation : BaseUIAnimation
{
	public UnityEngine.AnimationCurve Curve;
	public override void UpdateAnimation(UIAnimator uiAnimator, float animationTime)
	{
		SetAlpha(uiAnimator, this.Curve.Evaluate(animationTime));
	}
	
	private void SetAlpha(UIAnimator uiAnimator, float alpha)
	{
		tk2dBaseSprite[] cachedSprites = uiAnimator.CachedSprites;
		if (cachedSprites != null)
		{
			int i = 0;
			
			while (i < cachedSprites.Length)
			{
				tk2dBaseSprite sprite = cachedSprites[i];
				sprite.color = new UnityEngine.Color(sprite.color.r, sprite.color.g, sprite.color.b, alpha);
				i++;
			}
		}
		tk2dTextMesh[] cachedTextMeshes = uiAnimator.CachedTextMeshes;
		if (cachedTextMeshes != null)
		{
			int textMeshIndex = 0;
			
			while (textMeshIndex < cachedTextMeshes.Length)
			{
				tk2dTextMesh textMesh = cachedTextMeshes[textMeshIndex];
				textMesh.color = new UnityEngine.Color(textMesh.color.r, textMesh.color.g, textMesh.color.b, alpha);
				if (textMesh.useGradient)
				{
					textMesh.color2 = new UnityEngine.Color(textMesh.color2.r, textMesh.color2.g, textMesh.color2.b, alpha);
				}
				textMeshIndex++;
			}
		}
		// The vertex-color path is a fallback for plain meshes, so it is skipped whenever any
		// sprite or text mesh was already faded above.
		if (uiAnimator.CachedMeshFilter != null && cachedSprites.Length == 0 && cachedTextMeshes.Length == 0)
		{
			UnityEngine.Color32[] colors = uiAnimator.CachedMeshFilter.mesh.colors32;
			if (colors.Length > 0)
			{
				int colorIndex = 0;
				while (colorIndex < colors.Length)
				{
					// The cast truncates, so an alpha of 0.5 becomes 127 rather than 128.
					colors[colorIndex].a = (byte)(alpha * 255f);
					colorIndex++;
				}
				uiAnimator.CachedMeshFilter.mesh.colors32 = colors;
				return;
			}
			
			// A mesh with no vertex colors gets white ones, so only the alpha changes how it
			// looks.
			colors = new UnityEngine.Color32[uiAnimator.CachedMeshFilter.mesh.vertexCount];
			int vertexIndex = 0;
			while (vertexIndex < colors.Length)
			{
				colors[vertexIndex].r = byte.MaxValue;
				colors[vertexIndex].g = byte.MaxValue;
				colors[vertexIndex].b = byte.MaxValue;
				colors[vertexIndex].a = (byte)(alpha * 255f);
				vertexIndex++;
			}
			uiAnimator.CachedMeshFilter.mesh.colors32 = colors;
		}
	}
}
