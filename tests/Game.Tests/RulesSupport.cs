using System;
using System.IO;
using UnityEngine;

namespace Game.Tests
{
	// Every Rules test starts as a new program would (GameRun, without the boot scene) on an empty data folder that is
	// also its Resources folder: each test builds the data its rule needs. The folder goes afterwards.
	public abstract class RulesTest : IDisposable
	{
		protected readonly GameRun Run = new GameRun(null, false);

		protected RulesTest()
		{
			Engine.ResourcesRoot = Run.Data;
		}

		public void Dispose()
		{
			Run.Dispose();
			Directory.Delete(Run.Data, true);
		}

		// The boot scene on the data that ships with the game (Resources/), as the start runs it on this test's folder.
		protected static void Boot()
		{
			Engine.ResourcesRoot = Path.Combine(GameRun.Repo, "Resources");
			Engine.LoadScene("Boot");
		}

		// A data asset in this test's Resources folder, as the program reads it (fields by name).
		protected void Asset(string name, string json)
		{
			File.WriteAllText(Path.Combine(Run.Data, name + ".json"), json);
		}

		// A page of the local player's save as the profile finds it in PlayerPrefs (before Managers()).
		protected static void Saved(string page, string json)
		{
			PlayerPrefs.SetString("PlayerProfile.LocalUser." + page, json);
		}

		// The Main scene's managers that the rules rest on, in their waking order: the flow manager, kept from its boot
		// (the first view) so that a test starts the session itself, app settings, data pages, the player profile
		// (read from PlayerPrefs), and the services that the analytics adapters ask.
		protected static GameObject Managers()
		{
			GameObject main = new GameObject("Main");
			main.AddComponent<GameFlowManager>().enabled = false;
			main.AddComponent<AppPersistentData>();
			main.AddComponent<Database>();
			main.AddComponent<HomePlayerProfile>();
			main.AddComponent<ServerCommandManager>();
			main.AddComponent<HelpshiftManager>().CallbackGameObject = main.AddComponent<HomeHelpshiftGameObject>();
			return main;
		}
	}
}
