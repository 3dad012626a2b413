// Stand-in for UnityEngine.Time: one frame (and one fixed step) of 1/30 s per Engine.Frame, scaled by timeScale.
namespace UnityEngine
{
	public static class Time
	{
		internal const float Step = 1f / 30f;
		static float sTimeScale = 1f;
		static float sDelta;
		static double sTime;
		static double sUnscaledTime;
		static int sFrameCount;
		internal static double sLevelLoadTime;

		public static float timeScale
		{
			get { return sTimeScale; }
			set { sTimeScale = value < 0f ? 0f : value; }
		}

		/// <summary>
		/// Each frame this is a fixed 1/30 s times timeScale, not the measured frame time that
		/// Unity gives.
		/// </summary>
		public static float deltaTime { get { return sDelta; } }
		public static float unscaledDeltaTime { get { return sFrameCount > 0 ? Step : 0f; } }
		public static float time { get { return (float)sTime; } }
		public static float unscaledTime { get { return (float)sUnscaledTime; } }
		/// <summary>
		/// This is the frame count times 1/30 s, not Unity's wall-clock time, so it stands still
		/// between frames.
		/// </summary>
		public static float realtimeSinceStartup { get { return (float)sUnscaledTime; } }
		public static float timeSinceLevelLoad { get { return (float)(sTime - sLevelLoadTime); } }
		public static int frameCount { get { return sFrameCount; } }
		public static float fixedDeltaTime { get; set; } = Step;
		public static float maximumDeltaTime { get; set; } = 1f / 3f;

		// Scaled time in double precision, for due times (WaitForSeconds, Invoke) free of float drift.
		internal static double Exact { get { return sTime; } }
		internal static double ExactUnscaled { get { return sUnscaledTime; } }

		internal static void Advance()
		{
			sFrameCount++;
			sDelta = Step * sTimeScale;
			sTime += sDelta;
			sUnscaledTime += Step;
		}

		internal static void Reset()
		{
			sTimeScale = 1f;
			sDelta = 0f;
			sTime = 0f;
			sUnscaledTime = 0f;
			sFrameCount = 0;
			sLevelLoadTime = 0f;
			fixedDeltaTime = Step;
			maximumDeltaTime = 1f / 3f;
		}
	}
}
