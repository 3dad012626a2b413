using System;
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

		// A later launch on the data folder that main-boot.txt leaves (age gate answered, level 1 entered from the map's
		// first visit and left, which cost a life), up to the title screen.
		public static GameRun LaterLaunch()
		{
			GameRun first = new GameRun();
			first.DoFile("main-boot.txt");
			first.Do("quit");
			return new GameRun(first.Data);
		}

		// The data folder that a later launch (LaterLaunch) leaves once it has run a command file of tests/commands to its
		// end and quit.
		public static string DataAfter(string file)
		{
			using (GameRun first = LaterLaunch())
			{
				first.DoFile(file);
				first.Do("quit");
				return first.Data;
			}
		}

		// A save given something on the first launch's map (before the level 1 reveal), launched again and played as a
		// guest: the map.
		public static GameRun OnTheMapAfter(Action save)
		{
			string data;
			using (GameRun first = new GameRun())
			{
				first.PastAgeGate();
				first.Do("send PlayAsGuestButton SimulateClick", "frames 90");
				save();
				first.Do("frames 1", "quit");
				data = first.Data;
			}
			GameRun run = new GameRun(data);
			run.Do("frames 30", "send PlayAsGuestButton SimulateClick", "frames 90");
			return run;
		}

		// The Swrve stand-in's user resources and messages for this run: its file in the data folder, written before
		// the Main scene wakes.
		public void SwrveData(string json)
		{
			File.WriteAllText(Path.Combine(Data, SwrveSDK.DataFile), json);
		}

		// The outside accounts that this run names (Facebook, Google Play): the accounts file in the data folder, as
		// tests/commands/accounts.json, written before the game first reaches them.
		public void Accounts(string json)
		{
			File.WriteAllText(Path.Combine(Data, Facebook.Unity.FBStandIn.AccountsFile), json);
		}

		// A sample file of tests/commands copied to the data folder (under the name `to`, if given), as a command file's
		// header asks.
		public void Copy(string name, string to = null)
		{
			File.Copy(Path.Combine(Repo, "tests", "commands", name), Path.Combine(Data, to ?? name));
		}

		// A file of the backend's store, which the backend stand-in keeps in the data folder.
		public void Backend(string file, string content)
		{
			Directory.CreateDirectory(Path.Combine(Data, "Mirrors"));
			File.WriteAllText(Path.Combine(Data, "Mirrors", file), content);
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
		// holding its own class, and UnityService's services; among them the Facebook session and the Facebook
		// stand-in's store), the destroyed objects' static event handlers, the backend's store as read and its login
		// status, the active social platform, and the audio's music and sound switches.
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
			typeof(MirrorsServer).GetField("sFolder", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			FacebookLogin.LoginStatus = FacebookLogin.LoginStatusEnum.None;
			Social.Active = null;
			AudioController.EnableMusic(true);
			AudioController.MuteSound(false);
		}

		static string FindRepo()
		{
			return typeof(GameRun).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "Repo").Value;
		}
	}
}
