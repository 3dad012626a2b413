// The start's scene table: the boot scene (GameSceneLoader) and the scenes the game loads by name. Each scene's
// builder sits in its own file (MainScene.cs, LevelScene.cs, WheelOfSmekScene.cs).
using UnityEngine;

namespace Player
{
	public static partial class Scenes
	{
		public static void Register()
		{
			Engine.RegisterScene("Boot", BuildBoot);
			Engine.RegisterScene("Main", BuildMain);
			Engine.RegisterScene("Level", BuildLevel);
			Engine.RegisterScene("WheelOfSmek", BuildWheelOfSmek);
		}

		static void BuildBoot()
		{
			new GameObject("GameSceneLoader").AddComponent<GameSceneLoader>();
		}
	}
}
