/*
 * Moves its object to a screen-relative anchor point of the given camera while keeping its
 * distance from the camera. The current position is projected to screen space, its x and y are
 * replaced by anchor fractions times the pixel size, and the point is projected back. Start runs
 * this once, also in edit mode, and other code can call UpdatePosition again after the screen
 * changes.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class PerspectiveAnchor : MonoBehaviour
{

	public Camera UnityCamera;
	public Anchors Anchor;
	public Vector2 CustomAnchor;

	private Transform _cachedTransform;

	private void Awake()
	{
		_cachedTransform = transform;
	}

	private void Start()
	{
		UpdatePosition();
	}


	private void Update()
	{
	}

	public void UpdatePosition()
	{
		if(UnityCamera == null) return;

		Vector3 initialScreenPosition = UnityCamera.WorldToScreenPoint(_cachedTransform.position);

		// Priority is Custom, then Left, then Right, else centre: TopRight on a 1920-pixel-wide
		// camera gives x = 1920, and Left|Right resolves to the left edge.
		initialScreenPosition.x = (ContainsAnchor(Anchors.Custom) ? 
			CustomAnchor.x : 
			(ContainsAnchor(Anchors.Left) ? 
				0 : 
				(ContainsAnchor(Anchors.Right) ? 
					1 : 
					0.5f))) * UnityCamera.pixelWidth;

		initialScreenPosition.y = (ContainsAnchor(Anchors.Custom) ? 
			CustomAnchor.y : 
			(ContainsAnchor(Anchors.Bottom) ? 
				0 : 
				(ContainsAnchor(Anchors.Top) ? 
					1 : 
					0.5f))) * UnityCamera.pixelHeight;

		Vector3 worldTarget = UnityCamera.ScreenToWorldPoint(initialScreenPosition);
		// The screen z kept the camera distance for the conversion; restoring the world z means
		// only x and y move.
		worldTarget.z = _cachedTransform.position.z;
		_cachedTransform.position = worldTarget;
	}

	private bool ContainsAnchor(Anchors anchor)
	{
		// Any shared bit counts, so TopLeft contains both Top and Left.
		return (Anchor & anchor) != 0;
	}
   
	[Flags]
	public enum Anchors
	{
		Top 	    = (1 << 0),
		Bottom	    = (1 << 1),
		Left	    = (1 << 2),
		Right	    = (1 << 3),
		Center	    = (1 << 4),
		Custom      = (1 << 5),

		TopLeft     = Top | Left,
		TopRight    = Top | Right,
		BottomLeft  = Bottom | Left,
		BottomRight = Bottom | Right,
	}
}
