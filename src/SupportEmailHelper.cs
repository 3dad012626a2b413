using System;
using UnityEngine;

/// <summary>
/// Opens a mail to the support address of the configuration data, with what support needs to find the player.
/// </summary>
public static class SupportEmailHelper
{
	public static void OpenSupportEmail()
	{
		string body = "\n\n----\nPlayer: " + HomePlayerProfile.Instance.CurrentProfile.Id
			+ "\nDevice: " + SystemInfo.deviceModel
			+ "\nOS: " + SystemInfo.operatingSystem;

		Application.OpenURL("mailto:" + Database.Instance.ConfigurationData.SupportEmailTo
			+ "?subject=" + Uri.EscapeDataString(Database.Instance.ConfigurationData.SupportEmailTitle)
			+ "&body=" + Uri.EscapeDataString(body));
	}
}
