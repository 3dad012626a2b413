using System;
using UnityEngine;

/// <summary>
/// Receives the Amazon push (ADM) plugin's messages, sent to the "ADMReceiver" object by name, and passes them to the
/// handlers that ADM stored.
/// </summary>
public class ADMReceiver : MonoBehaviour
{
	public static Action<string> _onError;
	public static Action<string> _onMessage;
	public static Action<string> _onRegistered;
	public static Action<string> _onUnregistered;

	private void Awake()
	{
		// The plugin may call at any time, whatever scene is loaded.
		DontDestroyOnLoad(gameObject);
	}

	private void OnError(string error)
	{
		if (_onError != null)
		{
			_onError(error);
		}
	}

	private void OnMessage(string message)
	{
		if (_onMessage != null)
		{
			_onMessage(message);
		}
	}

	private void OnRegistered(string registrationId)
	{
		if (_onRegistered != null)
		{
			_onRegistered(registrationId);
		}
	}

	private void OnUnregistered(string registrationId)
	{
		if (_onUnregistered != null)
		{
			_onUnregistered(registrationId);
		}
	}
}
