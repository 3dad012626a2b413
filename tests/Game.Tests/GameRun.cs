using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// Every test drives the one engine stand-in, whose state is static: no test runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	// Drives the game as a player does: a new data folder, the start's scene table and boot scene, and the start's
	// own commands (frames, send, tap, drag, screen). Each run begins as a new program would: the engine is reset and
	// the singletons that a process would start without are dropped.
	public class GameRun : IDisposable
	{
		public static readonly string Repo = FindRepo();
		public readonly string Data;

		public GameRun(string data = null, bool boot = true)
		{
			Data = data ?? Path.Combine(Path.GetTempPath(), "game-run-" + Path.GetRandomFileName());
			Directory.CreateDirectory(Data);
			NewProcess();
			Engine.Echo = false;
			Engine.PersistentDataPath = Data;
			Engine.ResourcesRoot = Path.Combine(Repo, "Resources");
			Engine.Reset();
			Player.Scenes.Register();
			if (boot)
				Engine.LoadScene("Boot");
		}

		public void Dispose()
		{
			Engine.Reset();
		}

		// Runs the start's commands and gives back what they printed.
		public string Do(params string[] commands)
		{
			StringWriter output = new StringWriter();
			foreach (string command in commands)
				Player.Commands.Run(command, output);
			return output.ToString();
		}

		// Runs a command file of tests/commands up to the line that starts with `until` (else up to its quit), so
		// the test can look at the result.
		public string DoFile(string name, string until = "quit")
		{
			return Do(File.ReadAllLines(Path.Combine(Repo, "tests", "commands", name)).TakeWhile(l => !l.Trim().StartsWith(until)).ToArray());
		}

		// The first launch on this data folder: the age gate answered, the title screen shown.
		public string PastAgeGate()
		{
			return DoFile("main-boot.txt", "send PlayAsGuestButton");
		}

		public static T Find<T>() where T : UnityEngine.Object
		{
			return UnityEngine.Object.FindObjectOfType<T>();
		}

		public static View Shown()
		{
			return ViewManager.Instance.CurrentView;
		}

		// What a process would start without: the lazily made singletons of the game and the stand-ins (a static field
		// holding its own class, and UnityService's services), the destroyed objects' static event handlers, the
		// Facebook session, the Facebook stand-in's users and requests, the Swrve stand-in's data file, and the audio's
		// music and sound switches.
		static void NewProcess()
		{
			foreach (Assembly assembly in new[] { typeof(GameFlowManager).Assembly, typeof(InAppPurchasesManager).Assembly })
			{
				foreach (Type type in assembly.GetTypes().Where(t => !t.ContainsGenericParameters && t.Namespace != "UnityEngine"))
				{
					foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
					{
						if (field.IsInitOnly || field.IsLiteral)
							continue;
						if (field.FieldType == type)
							field.SetValue(null, null);
						else if (typeof(Delegate).IsAssignableFrom(field.FieldType) && field.GetValue(null) is Delegate handlers)
							field.SetValue(null, Delegate.Combine(handlers.GetInvocationList().Where(h => !(h.Target is UnityEngine.Object)).ToArray()));
					}
				}
			}
			foreach (Type service in new[] { typeof(UnityService<AnalyticsService>), typeof(UnityService<MirrorsManager>) })
				service.GetField("sInstance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			Facebook.Unity.FB.LogOut();
			Facebook.Unity.FB.StandInUser = null;
			Facebook.Unity.FBStandIn.Names.Clear();
			Facebook.Unity.FBStandIn.Friends.Clear();
			Facebook.Unity.FBStandIn.Requests.Clear();
			Facebook.Unity.FBStandIn.Posts.Clear();
			SwrveSDK.ResourcesFile = null;
			AudioController.EnableMusic(true);
			AudioController.MuteSound(false);
		}

		static string FindRepo()
		{
			return typeof(GameRun).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "Repo").Value;
		}
	}
}
