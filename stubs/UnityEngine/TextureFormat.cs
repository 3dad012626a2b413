// Stand-in for UnityEngine.TextureFormat (pixel format of a Texture2D; kept).
namespace UnityEngine
{
	public enum TextureFormat
	{
		Alpha8 = 1,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5
	}
}
