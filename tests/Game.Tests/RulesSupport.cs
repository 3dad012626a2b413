using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Every Rules test starts from a fresh world and an empty data folder, with no Resources data: each test builds
	// the data its rule needs; the log stays off the console (analytics services that are not set up log their
	// failures). The Resources root, the Swrve data file and the echo are put back afterwards.
	public abstract class RulesTest : IDisposable
	{
		readonly string mResourcesRoot = Engine.ResourcesRoot;
		readonly bool mEcho = Engine.Echo;
		protected readonly string Folder = Path.Combine(Path.GetTempPath(), "rules-" + Path.GetRandomFileName());

		protected RulesTest()
		{
			Directory.CreateDirectory(Folder);
			Engine.ResourcesRoot = Folder;
			Engine.PersistentDataPath = Folder;
			Engine.Echo = false;
			Engine.Reset();
		}

		public void Dispose()
		{
			Engine.Reset();
			Engine.ResourcesRoot = mResourcesRoot;
			Engine.Echo = mEcho;
			SwrveSDK.ResourcesFile = null;
			// The billing stand-in outlives the world; a fresh one drops the destroyed PurchasesManagers' handlers.
			typeof(InAppPurchasesManager).GetField("sInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			Directory.Delete(Folder, true);
		}

		// A data asset in this test's Resources folder, as the program reads it (fields by name).
		protected void Asset(string name, string json)
		{
			File.WriteAllText(Path.Combine(Folder, name + ".json"), json);
		}

		// A page of the local player's save as the profile finds it in PlayerPrefs (before Managers()).
		protected static void Saved(string page, string json)
		{
			PlayerPrefs.SetString("PlayerProfile.LocalUser." + page, json);
		}

		// The Main scene's managers that the rules rest on, in their waking order: app settings, data pages, the
		// player profile (read from PlayerPrefs), and the flow manager, kept from its boot (the first view) so
		// that a test starts the session itself.
		protected static GameObject Managers()
		{
			GameObject main = new GameObject("Main");
			main.AddComponent<AppPersistentData>();
			main.AddComponent<Database>();
			main.AddComponent<HomePlayerProfile>();
			main.AddComponent<GameFlowManager>().enabled = false;
			return main;
		}
	}
}
