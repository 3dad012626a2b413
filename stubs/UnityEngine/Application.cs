// Stand-in for UnityEngine.Application: level loading through the start's scene table, a desktop platform, the
// data folder the start sets, logged OpenURL, Quit that ends the run, and the log callback.
namespace UnityEngine
{
	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		internal static LogCallback sLogCallback;

		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static bool isPlaying { get { return true; } }
		public static string persistentDataPath { get { return Engine.PersistentDataPath; } }
		public static NetworkReachability internetReachability { get { return Engine.Reachability; } }

		public static void LoadLevel(string name) { Lifecycle.QueueLoad(name, false); }
		public static AsyncOperation LoadLevelAsync(string name) { return Lifecycle.QueueLoad(name, false); }
		public static AsyncOperation LoadLevelAdditiveAsync(string name) { return Lifecycle.QueueLoad(name, true); }

		public static void OpenURL(string url)
		{
			Engine.OpenedUrls.Add(url);
			Debug.Log("OpenURL: " + url);
		}

		public static void Quit() { Engine.QuitRequested = true; }

		public static void RegisterLogCallback(LogCallback handler) { sLogCallback = handler; }
	}
}
