// Stands in for the 2D Toolkit asset's tk2dCameraResolutionOverride: how the camera scales the native resolution
// to the screen.
using System;

[Serializable]
public class tk2dCameraResolutionOverride
{
	public enum AutoScaleMode
	{
		None,
		FitWidth,
		FitHeight,
	}

	public AutoScaleMode autoScaleMode = AutoScaleMode.FitHeight;
}
