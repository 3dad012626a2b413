// Stand-in for UnityEngine.RenderTextureFormat (pixel format of a RenderTexture; kept).
namespace UnityEngine
{
	public enum RenderTextureFormat
	{
		ARGB32 = 0,
		RGB565 = 4
	}
}
