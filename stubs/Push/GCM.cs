// Stand-in for the GCM push plugin (static GCM): Register registers the device on the next frame, as the service
// answers: the registration id made for the device the first time and kept in the data folder (gcm.txt), handed to
// the registered callback (a line of the log); IsRegistered and GetRegistrationId report it. No message comes.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class GCM
{
	public const string RegistrationFile = "gcm.txt";

	private static Action<string> sOnRegistered;

	private static string FilePath
	{
		get { return Path.Combine(Application.persistentDataPath, RegistrationFile); }
	}

	public static void Initialize()
	{
	}

	public static void SetErrorCallback(Action<string> callback)
	{
	}

	public static void SetMessageCallback(Action<Dictionary<string, object>> callback)
	{
	}

	public static void SetRegisteredCallback(Action<string> callback)
	{
		sOnRegistered = callback;
	}

	public static void SetUnregisteredCallback(Action<string> callback)
	{
	}

	public static void SetDeleteMessagesCallback(Action<int> callback)
	{
	}

	public static void Register(params string[] senderIds)
	{
		Lifecycle.sLater.Add(() =>
		{
			if (!IsRegistered())
			{
				File.WriteAllText(FilePath, Guid.NewGuid().ToString("N"));
			}
			Debug.Log("GCM: device registered, id " + GetRegistrationId());
			if (sOnRegistered != null)
			{
				sOnRegistered(GetRegistrationId());
			}
		});
	}

	public static void Unregister()
	{
	}

	public static bool IsRegistered()
	{
		return File.Exists(FilePath);
	}

	public static string GetRegistrationId()
	{
		return IsRegistered() ? File.ReadAllText(FilePath) : string.Empty;
	}

	public static bool IsRegisteredOnServer()
	{
		return false;
	}

	public static long GetRegisterOnServerLifespan()
	{
		return 0;
	}
}
