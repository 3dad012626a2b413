using System;
using System.IO;
using UnityEngine;

namespace Game.Tests
{
	// Every Rules test starts as a new program would (GameRun, without the boot scene) on an empty data folder, with a
	// copy of the data that ships with the game (Resources/) as its Resources folder, where a test may give a data page
	// of its own. The folder goes afterwards.
	public abstract class RulesTest : IDisposable
	{
		protected readonly GameRun Run = new GameRun(null, false);

		protected RulesTest()
		{
			string resources = Path.Combine(Run.Data, "Resources");
			foreach (string file in Directory.GetFiles(Path.Combine(GameRun.Repo, "Resources"), "*", SearchOption.AllDirectories))
			{
				string copy = Path.Combine(resources, Path.GetRelativePath(Path.Combine(GameRun.Repo, "Resources"), file));
				Directory.CreateDirectory(Path.GetDirectoryName(copy));
				File.Copy(file, copy);
			}
			Engine.ResourcesRoot = resources;
		}

		public void Dispose()
		{
			Run.Dispose();
			Directory.Delete(Run.Data, true);
		}

		// The start's boot scene, which loads the Main scene (its managers, views and data pages), as the start runs it
		// on this test's folders; the managers have woken and started once it returns. The flow manager shows its
		// first view; a test starts a session itself where its rule needs one.
		protected static void Boot()
		{
			Engine.LoadScene("Boot");
			Engine.Frames(2);
		}

		// The program quits and starts again on the same folders, up to the boot scene's Main woken (Boot()).
		protected void Relaunch()
		{
			string resources = Engine.ResourcesRoot;
			Engine.Quit();
			new GameRun(Run.Data, false);
			Engine.ResourcesRoot = resources;
			Boot();
		}

		// A data page of this test's own in place of the shipped one, as the program reads it (fields by name).
		protected void Asset(string name, string json)
		{
			File.WriteAllText(Path.Combine(Engine.ResourcesRoot, name + ".json"), json);
		}

		// A page of the local player's save as the profile finds it in PlayerPrefs (before Boot()).
		protected static void Saved(string page, string json)
		{
			PlayerPrefs.SetString("PlayerProfile.LocalUser." + page, json);
		}
	}
}
