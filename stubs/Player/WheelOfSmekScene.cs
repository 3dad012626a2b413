// The "WheelOfSmek" scene: its root objects with the game's own components.
using UnityEngine;

namespace Player
{
	public static partial class Scenes
	{
		static void BuildWheelOfSmek()
		{
			new GameObject("WheelOfSmek");
		}
	}
}
