// Stand-in for UnityEngine.SystemInfo: plain fixed desktop values; the device is its data folder (persistentDataPath),
// so its unique identifier is drawn from that folder's path.
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier { get { return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(Application.persistentDataPath))).ToLowerInvariant(); } }
		public static string deviceModel { get { return "Desktop PC"; } }
		public static string operatingSystem { get { return "Linux"; } }
		public static int systemMemorySize { get { return 8192; } }
	}
}
