// Driver of the engine stand-in for the start (stubs/Player) and the tests: a fresh world, the scene table, frames,
// folders, input, quit, and the log.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Engine
	{
		static string sDataPath;
		static string sResourcesRoot;
		static Dictionary<string, Type> sTypes = new Dictionary<string, Type>();
		static bool sInCallback;

		public static readonly List<string> OpenedUrls = new List<string>();
		public static readonly List<string> Errors = new List<string>();
		public static event Action<LogType, string> Logged;
		public static bool Echo = true;
		public static bool QuitRequested;
		public static NetworkReachability Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;

		public static string PersistentDataPath
		{
			get { return sDataPath ?? (sDataPath = Path.GetFullPath("data")); }
			set
			{
				sDataPath = Path.GetFullPath(value);
				PlayerPrefs.Reload();
			}
		}

		public static string ResourcesRoot
		{
			get { return sResourcesRoot ?? (sResourcesRoot = FindResources()); }
			set
			{
				sResourcesRoot = value;
				Resources.Clear();
			}
		}

		static string FindResources()
		{
			foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
				for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
					if (File.Exists(Path.Combine(d.FullName, "Game.csproj")))
						return Path.Combine(d.FullName, "Resources");
			return Path.GetFullPath("Resources");
		}

		public static void Reset()
		{
			Lifecycle.Reset();
			Time.Reset();
			Input.Reset();
			Resources.Clear();
			PlayerPrefs.Reload();
			Application.sLogCallback = null;
			OpenedUrls.Clear();
			Errors.Clear();
			QuitRequested = false;
			Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		}

		public static void RegisterScene(string name, Action build) { Lifecycle.sScenes[name] = build; }

		public static void LoadScene(string name) { Lifecycle.LoadNow(name, false); }

		public static void Frame() { Lifecycle.Frame(); }

		public static void Frames(int count)
		{
			for (int i = 0; i < count && !QuitRequested; i++)
				Lifecycle.Frame();
		}

		public static List<GameObject> Roots() { return Lifecycle.Roots(); }

		public static void SetMouse(float x, float y, bool pressed)
		{
			Input.sMouse = new Vector3(x, y, 0f);
			Input.sPressedNext = pressed;
		}

		public static void Pause(bool paused) { Lifecycle.SendAll("OnApplicationPause", paused); }

		public static void Focus(bool focused) { Lifecycle.SendAll("OnApplicationFocus", focused); }

		public static void Quit()
		{
			Lifecycle.SendAll("OnApplicationQuit", null);
			PlayerPrefs.Save();
			QuitRequested = true;
		}

		public static Type FindType(string name)
		{
			if (sTypes.TryGetValue(name, out Type found))
				return found;
			found = AppDomain.CurrentDomain.GetAssemblies()
				.Select(a => a.GetType(name, false))
				.FirstOrDefault(t => t != null) ?? AllTypes().FirstOrDefault(t => t.Name == name);
			sTypes[name] = found;
			return found;
		}

		// Every type of every loaded assembly (of an assembly that loads only in part, the types that load).
		internal static IEnumerable<Type> AllTypes()
		{
			return AppDomain.CurrentDomain.GetAssemblies()
				.SelectMany(a => { try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); } });
		}

		internal static void Write(LogType type, object message, string stackTrace)
		{
			string text = message == null ? "Null" : message.ToString();
			if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
				Errors.Add(text);
			if (Echo)
				Console.Error.WriteLine("[" + type + "] " + text + (type == LogType.Exception && stackTrace != null ? "\n" + stackTrace : ""));
			Logged?.Invoke(type, text);
			Application.LogCallback cb = Application.sLogCallback;
			if (cb == null || sInCallback)
				return;
			sInCallback = true;
			try
			{
				cb(text, stackTrace ?? "", type);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("log callback failed: " + e.Message);
			}
			finally
			{
				sInCallback = false;
			}
		}
	}
}
