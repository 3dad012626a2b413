// Stand-in for the GCM push plugin (static GCM): there is no push service, so registration fails at once through
// the error callback and no registration id is ever given, and no message comes.
using System;
using System.Collections.Generic;

public static class GCM
{
	private static Action<string> sOnError;

	public static void Initialize()
	{
	}

	public static void SetErrorCallback(Action<string> callback)
	{
		sOnError = callback;
	}

	public static void SetMessageCallback(Action<Dictionary<string, object>> callback)
	{
	}

	public static void SetRegisteredCallback(Action<string> callback)
	{
	}

	public static void SetUnregisteredCallback(Action<string> callback)
	{
	}

	public static void SetDeleteMessagesCallback(Action<int> callback)
	{
	}

	public static void Register(params string[] senderIds)
	{
		if (sOnError != null)
		{
			sOnError("SERVICE_NOT_AVAILABLE");
		}
	}

	public static void Unregister()
	{
	}

	public static bool IsRegistered()
	{
		return false;
	}

	public static string GetRegistrationId()
	{
		return string.Empty;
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
