// Stand-in for UnityEngine.TextureWrapMode (texture addressing; kept).
namespace UnityEngine
{
	public enum TextureWrapMode
	{
		Repeat = 0,
		Clamp = 1
	}
}
