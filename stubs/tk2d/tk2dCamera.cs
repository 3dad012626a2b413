// Stands in for the 2D Toolkit asset's tk2dCamera: keeps its native resolution and resolution override, and reports
// the visible area (ScreenExtents) from the Unity camera beside it, else from the native resolution.
using UnityEngine;

public class tk2dCamera : MonoBehaviour
{
	public int nativeResolutionWidth = 768;
	public int nativeResolutionHeight = 1024;
	public tk2dCameraResolutionOverride resolutionOverride = new tk2dCameraResolutionOverride();

	public Vector2 NativeResolution
	{
		get { return new Vector2(nativeResolutionWidth, nativeResolutionHeight); }
	}

	public tk2dCameraResolutionOverride CurrentResolutionOverride
	{
		get { return resolutionOverride; }
	}

	public Rect ScreenExtents
	{
		get
		{
			Camera unityCamera = GetComponent<Camera>();
			float aspect = Screen.width / (float)Screen.height;
			float height = unityCamera != null ? unityCamera.orthographicSize * 2f : nativeResolutionHeight;
			if (unityCamera == null && resolutionOverride.autoScaleMode == tk2dCameraResolutionOverride.AutoScaleMode.FitWidth)
			{
				height = nativeResolutionWidth / aspect;
			}
			return new Rect(-height * aspect * 0.5f, -height * 0.5f, height * aspect, height);
		}
	}
}
