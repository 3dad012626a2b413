// Stands in for the 2D Toolkit asset's tk2dUITime: the UI's frame time, which runs on while the game is paused.
using UnityEngine;

public static class tk2dUITime
{
	public static float deltaTime
	{
		get { return Time.unscaledDeltaTime; }
	}
}
