using UnityEngine;

/// <summary>
/// What the game needs to know about the device it runs on.
/// </summary>
public static class DeviceInfo
{
	private const int kLowEndMemorySizeMB = 1024;

	/// <summary>
	/// A device with 1 GB of memory or less gets the lighter materials.
	/// </summary>
	public static bool IsLowEndDevice()
	{
		return SystemInfo.systemMemorySize <= kLowEndMemorySizeMB;
	}
}
