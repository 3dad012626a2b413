// The data folder's analytics.log, shared by the stand-ins of the analytics and support SDKs (Swrve, GameAnalytics,
// AppsFlyer, Helpshift): a line per call that they receive, after the SDK's name.
using System;
using System.IO;
using UnityEngine;

public static class AnalyticsLog
{
	public static void Append(string sdk, string line)
	{
		File.AppendAllText(Path.Combine(Application.persistentDataPath, "analytics.log"), sdk + " " + line + Environment.NewLine);
	}
}
