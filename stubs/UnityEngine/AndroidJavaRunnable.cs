// Stand-in for UnityEngine.AndroidJavaRunnable: code handed to the Android UI thread.
namespace UnityEngine
{
	public delegate void AndroidJavaRunnable();
}
