// Stand-in for UnityEngine.AndroidJavaClass (a Java class through the Android bridge): unavailable on the desktop
// player, so making one throws (see AndroidJavaObject).
namespace UnityEngine
{
	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}
}
