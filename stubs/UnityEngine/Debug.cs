// Stand-in for UnityEngine.Debug: log lines go to Engine's log (and Application's log callback); drawing is a no-op.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) { Engine.Write(LogType.Log, message, null); }
		public static void LogWarning(object message) { Engine.Write(LogType.Warning, message, null); }
		public static void LogError(object message) { Engine.Write(LogType.Error, message, null); }

		public static void LogException(Exception exception)
		{
			Engine.Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace);
		}

		public static void DrawRay(Vector3 start, Vector3 dir) { }
	}
}
