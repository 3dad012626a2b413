// Stand-in for UnityEngine.Input: mouse position and buttons and acceleration, set through Engine by the start's
// commands; button down/up are seen for one frame.
namespace UnityEngine
{
	public static class Input
	{
		internal static Vector3 sMouse;
		internal static bool sPressedNext;
		static bool sPressed, sWasPressed;
		internal static Vector3 sAcceleration = new Vector3(0f, 0f, -1f);

		public static Vector3 mousePosition { get { return sMouse; } }
		public static Vector3 acceleration { get { return sAcceleration; } }

		public static bool GetMouseButton(int button) { return button == 0 && sPressed; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && sPressed && !sWasPressed; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && !sPressed && sWasPressed; }

		internal static void NewFrame()
		{
			sWasPressed = sPressed;
			sPressed = sPressedNext;
		}

		internal static void Reset()
		{
			sMouse = Vector3.zero;
			sPressedNext = sPressed = sWasPressed = false;
			sAcceleration = new Vector3(0f, 0f, -1f);
		}
	}
}
