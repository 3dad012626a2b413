// Stand-in for the audio toolkit's AudioObject: one sound started by AudioController (its id, volume and parent).
using UnityEngine;

public class AudioObject
{
	public readonly string audioID;
	public readonly float volume;
	public readonly Transform parent;

	public AudioObject(string audioID, float volume, Transform parent)
	{
		this.audioID = audioID;
		this.volume = volume;
		this.parent = parent;
	}

	public void DestroyAudioObject()
	{
		AudioController.Playing.Remove(this);
	}
}
