// Stand-in for UnityEngine.AndroidJavaObject (the Android Java bridge). The player is a desktop one, where the game
// never reaches its Android branches; the bridge is not available, so making one throws.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className, params object[] args)
		{
			throw Unavailable();
		}

		internal static Exception Unavailable()
		{
			return new NotSupportedException("The Android Java bridge is only available on Android.");
		}

		public void Call(string methodName, params object[] args) { throw Unavailable(); }
		public T Call<T>(string methodName, params object[] args) { throw Unavailable(); }
		public void CallStatic(string methodName, params object[] args) { throw Unavailable(); }
		public T CallStatic<T>(string methodName, params object[] args) { throw Unavailable(); }
		public T GetStatic<T>(string fieldName) { throw Unavailable(); }

		public void Dispose()
		{
		}
	}
}
