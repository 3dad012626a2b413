// The start's scene table: the boot scene (GameSceneLoader) and the scenes the game loads by name.
using UnityEngine;

namespace Player
{
	public static class Scenes
	{
		public static void Register()
		{
			Engine.RegisterScene("Boot", BuildBoot);
			Engine.RegisterScene("Main", BuildMain);
		}

		static void BuildBoot()
		{
			new GameObject("GameSceneLoader").AddComponent<GameSceneLoader>();
		}

		// The Main scene's managers are added here by a later step.
		static void BuildMain()
		{
			new GameObject("Main");
		}
	}
}
