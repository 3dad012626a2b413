// Stands in for the studio's audio event front: an audio event is handed on to the AudioController stand-in.
using UnityEngine;

public static class SellariaAudioManager
{
	public static void PlayEvent(string eventName, Transform parent = null)
	{
		AudioController.Play(eventName);
	}
}
