// Stand-in for UnityEngine.AndroidJavaObject (the Android Java bridge). The player is a desktop one, where the game
// never reaches its Android branches. The bridge answers only what the game calls without a platform check: the Unity
// player's current activity, which is its own application context here, handed to the local-notification plugin
// (LocalNotificationsController). Any other Java class or member is not available, so making or calling it throws.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		private const string kUnityPlayer = "com.unity3d.player.UnityPlayer";
		private const string kActivity = "android.app.Activity";

		private readonly string _className;

		public AndroidJavaObject(string className, params object[] args)
		{
			if (className != kUnityPlayer && className != kActivity && className != LocalNotificationsController.JavaClass)
				throw Unavailable();
			_className = className;
		}

		internal static Exception Unavailable()
		{
			return new NotSupportedException("The Android Java bridge is only available on Android.");
		}

		public void Call(string methodName, params object[] args) { throw Unavailable(); }

		public T Call<T>(string methodName, params object[] args)
		{
			if (_className == kActivity && methodName == "getApplicationContext")
				return (T)(object)this;
			throw Unavailable();
		}

		public void CallStatic(string methodName, params object[] args)
		{
			if (_className != LocalNotificationsController.JavaClass)
				throw Unavailable();
			LocalNotificationsController.Device.CallStatic(methodName, args);
		}

		public T CallStatic<T>(string methodName, params object[] args) { throw Unavailable(); }

		public T GetStatic<T>(string fieldName)
		{
			if (_className == kUnityPlayer && fieldName == "currentActivity")
				return (T)(object)new AndroidJavaObject(kActivity);
			throw Unavailable();
		}

		public void Dispose()
		{
		}
	}
}
