// Stand-in for UnityEngine.AndroidJavaClass (a Java class through the Android bridge): only the classes that the
// bridge answers can be made on the desktop player; any other throws (see AndroidJavaObject).
namespace UnityEngine
{
	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}
}
