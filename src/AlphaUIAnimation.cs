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
				tk2dBaseSprite tk2dBaseSprite = cachedSprites[i];
				tk2dBaseSprite.color = new UnityEngine.Color(tk2dBaseSprite.color.r, tk2dBaseSprite.color.g, tk2dBaseSprite.color.b, alpha);
				i++;
			}
		}
		tk2dTextMesh[] cachedTextMeshes = uiAnimator.CachedTextMeshes;
		if (cachedTextMeshes != null)
		{
			int num = 0;
			
			while (num < cachedTextMeshes.Length)
			{
				tk2dTextMesh tk2dTextMesh = cachedTextMeshes[num];
				tk2dTextMesh.color = new UnityEngine.Color(tk2dTextMesh.color.r, tk2dTextMesh.color.g, tk2dTextMesh.color.b, alpha);
				if (tk2dTextMesh.useGradient)
				{
					tk2dTextMesh.color2 = new UnityEngine.Color(tk2dTextMesh.color2.r, tk2dTextMesh.color2.g, tk2dTextMesh.color2.b, alpha);
				}
				num++;
			}
		}
		// Mesh vertex colours are changed only when there are no sprites or text meshes.
		if (uiAnimator.CachedMeshFilter != null && cachedSprites.Length == 0 && cachedTextMeshes.Length == 0)
		{
			UnityEngine.Color32[] colors = uiAnimator.CachedMeshFilter.mesh.colors32;
			if (colors.Length > 0)
			{
				int num2 = 0;
				while (num2 < colors.Length)
				{
					// The cast truncates, so alpha 0.5 gives 127.
					colors[num2].a = (byte)(alpha * 255f);
					num2++;
				}
				// Mesh.colors32 returns a copy, so the edited array has to be assigned back.
				uiAnimator.CachedMeshFilter.mesh.colors32 = colors;
				return;
			}
			
			// A mesh without vertex colours gets white ones, so only alpha alters its look.
			colors = new UnityEngine.Color32[uiAnimator.CachedMeshFilter.mesh.vertexCount];
			int num3 = 0;
			while (num3 < colors.Length)
			{
				colors[num3].r = byte.MaxValue;
				colors[num3].g = byte.MaxValue;
				colors[num3].b = byte.MaxValue;
				colors[num3].a = (byte)(alpha * 255f);
				num3++;
			}
			uiAnimator.CachedMeshFilter.mesh.colors32 = colors;
		}
	}
}
