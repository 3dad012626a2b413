using System;
using UnityEngine;

/// <summary>
/// Hidden object, kept across scene loads, that passes the app's pause and quit messages on to the services.
/// </summary>
public class UnityServiceHost : MonoBehaviour
{
	private static UnityServiceHost sInstance;

	private Action _onPauseOrQuit;

	public static void Register(Action onPauseOrQuit)
	{
		if (sInstance == null)
		{
			GameObject go = new GameObject("UnityServices");
			DontDestroyOnLoad(go);
			sInstance = go.AddComponent<UnityServiceHost>();
		}
		sInstance._onPauseOrQuit += onPauseOrQuit;
	}

	private void OnApplicationPause(bool paused)
	{
		// Only going to the background counts; coming back needs nothing.
		if (paused && _onPauseOrQuit != null)
		{
			_onPauseOrQuit();
		}
	}

	private void OnApplicationQuit()
	{
		if (_onPauseOrQuit != null)
		{
			_onPauseOrQuit();
		}
	}
}
