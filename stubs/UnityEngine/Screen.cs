// Stand-in for UnityEngine.Screen: the size the start sets (default 640x1136).
namespace UnityEngine
{
	public static class Screen
	{
		internal static int sWidth = 640, sHeight = 1136;

		public static int width { get { return sWidth; } }
		public static int height { get { return sHeight; } }
	}
}
