// Stand-in for UnityEngine.GL (low-level drawing): nothing is drawn, so clearing has nothing to clear.
namespace UnityEngine
{
	public static class GL
	{
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
		{
		}
	}
}
