// Stand-in for UnityEngine.SystemInfo: plain fixed desktop values.
namespace UnityEngine
{
	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier { get { return "0123456789abcdef0123456789abcdef"; } }
		public static string deviceModel { get { return "Desktop PC"; } }
		public static string operatingSystem { get { return "Linux"; } }
		public static int systemMemorySize { get { return 8192; } }
	}
}
