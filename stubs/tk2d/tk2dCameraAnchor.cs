// Stands in for the 2D Toolkit asset's tk2dCameraAnchor: keeps its object at a point of the screen (a corner, an
// edge's middle or the centre, plus a pixel offset) as seen by its camera.
using UnityEngine;

public class tk2dCameraAnchor : MonoBehaviour
{
	Camera _anchorCamera;

	public TextAnchor AnchorPoint = TextAnchor.UpperLeft;
	public Vector2 AnchorOffsetPixels = Vector2.zero;

	public Camera AnchorCamera
	{
		get { return _anchorCamera; }
		set { _anchorCamera = value; }
	}

	void Update()
	{
		ForceUpdateTransform();
	}

	public void ForceUpdateTransform()
	{
		if (_anchorCamera == null)
		{
			return;
		}
		int column = (int)AnchorPoint % 3;
		int row = (int)AnchorPoint / 3;
		Vector3 screenPoint = new Vector3(Screen.width * column * 0.5f + AnchorOffsetPixels.x, Screen.height * (1f - row * 0.5f) + AnchorOffsetPixels.y, 0f);
		Vector3 world = _anchorCamera.ScreenToWorldPoint(screenPoint);
		Vector3 position = transform.position;
		transform.position = new Vector3(world.x, world.y, position.z);
	}
}
