using System.IO;
using UnityEngine;
using Xunit;

// Every test drives the one engine stand-in, whose state is static: no test runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	public class StartTests
	{
		[Fact]
		public void BootSceneLoadsMain()
		{
			Engine.Reset();
			Engine.PersistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Path.GetRandomFileName());
			Player.Scenes.Register();
			Engine.LoadScene("Boot");
			Engine.Frames(3);
			Assert.Null(Object.FindObjectOfType<GameSceneLoader>());
			Assert.NotNull(GameObject.Find("Main"));
		}
	}
}
