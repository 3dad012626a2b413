// Stand-in for the audio toolkit's AudioController (static API): nothing is heard; it keeps the sounds started and
// not stopped (Playing), whether music is enabled and whether sound is muted.
using System.Collections.Generic;
using UnityEngine;

public class AudioController : SingletonMonoBehaviour<AudioController>
{
	public static readonly List<AudioObject> Playing = new List<AudioObject>();

	public static bool MusicEnabled { get; private set; } = true;
	public static bool SoundMuted { get; private set; }

	public static AudioObject Play(string audioID)
	{
		return Begin(audioID, 1f, null);
	}

	public static AudioObject Play(string audioID, float volume)
	{
		return Begin(audioID, volume, null);
	}

	public static AudioObject Play(string audioID, Transform parentObj)
	{
		return Begin(audioID, 1f, parentObj);
	}

	public static void Stop(string audioID)
	{
		Playing.RemoveAll(a => a.audioID == audioID);
	}

	public static void Stop(string audioID, float fadeOutLength)
	{
		Stop(audioID);
	}

	public static void EnableMusic(bool enabled)
	{
		MusicEnabled = enabled;
	}

	public static void MuteSound(bool mute)
	{
		SoundMuted = mute;
	}

	private static AudioObject Begin(string audioID, float volume, Transform parent)
	{
		AudioObject audioObject = new AudioObject(audioID, volume, parent);
		Playing.Add(audioObject);
		return audioObject;
	}
}
