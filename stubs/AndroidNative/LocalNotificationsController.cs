// Stand-in for the Android Native plugin's local notifications (the Java class
// com.androidnative.localnotification.LocalNotificationsController, reached through the Android bridge): the
// notifications pending on the device, by id, with their title, text and the time they fire. A new one replaces the
// one of its id, a cancel removes it; each is a line of the log. Nothing is shown.
using System;
using System.Collections.Generic;
using UnityEngine;

public class LocalNotificationsController
{
	public const string JavaClass = "com.androidnative.localnotification.LocalNotificationsController";

	public class Notification
	{
		public string Title;
		public string Message;
		public DateTime FireTimeUtc;
	}

	private static LocalNotificationsController sDevice;

	public readonly Dictionary<int, Notification> Pending = new Dictionary<int, Notification>();

	public static LocalNotificationsController Device
	{
		get { return sDevice ?? (sDevice = new LocalNotificationsController()); }
	}

	// The plugin's static methods: scheduleNotification(context, id, title, message, seconds) and
	// cancelNotification(context, id, title, message).
	internal void CallStatic(string methodName, object[] args)
	{
		int id = (int)args[1];
		if (methodName == "scheduleNotification")
		{
			Pending[id] = new Notification { Title = (string)args[2], Message = (string)args[3], FireTimeUtc = DateTime.UtcNow.AddSeconds((int)args[4]) };
			Debug.Log("Local notification " + id + " scheduled in " + args[4] + " s");
		}
		else if (methodName == "cancelNotification")
		{
			if (Pending.Remove(id))
			{
				Debug.Log("Local notification " + id + " cancelled");
			}
		}
		else
		{
			throw AndroidJavaObject.Unavailable();
		}
	}
}
