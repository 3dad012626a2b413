/*
 * Computes bounding boxes of an object hierarchy, either from tk2d sprite bounds placed in world
 * space or from mesh bounds expressed in a root transform's local space. The mesh path walks the
 * transform tree recursively, maps each mesh's eight box corners into root space and accumulates a
 * running minimum and maximum in a shared two-element array.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoundsHelper
{
	/// <summary>
	/// Sign multipliers for the eight corners of a box; scaling the extents by each one gives that
	/// corner's offset from the center.
	/// </summary>
	private static readonly Vector3[] boxExtents = new Vector3[]
	{
		new Vector3(-1f, -1f, -1f),
		new Vector3(1f, -1f, -1f),
		new Vector3(-1f, 1f, -1f),
		new Vector3(1f, 1f, -1f),
		new Vector3(-1f, -1f, 1f),
		new Vector3(1f, -1f, 1f),
		new Vector3(-1f, 1f, 1f),
		new Vector3(1f, 1f, 1f)
	};

	public static Bounds GetSpriteBoundsInChildren(GameObject root)
	{
		// Starting as a zero-size box at the root's position means the root point is always inside
		// the result, even when there are no sprites.
		Bounds result = new Bounds(root.transform.position, Vector3.zero);
		tk2dBaseSprite[] sprites = root.GetComponentsInChildren<tk2dBaseSprite>();

		foreach (tk2dBaseSprite sprite in sprites)
		{
			Bounds bounds = sprite.GetBounds();
			// Only the center is transformed, so the extents stay in each sprite's local units,
			// without its rotation or scale.
			bounds.center = sprite.transform.localToWorldMatrix.MultiplyPoint(bounds.center);
			result.Encapsulate(bounds);
		}

		return result;
	}

	private static void GetRendererBoundsInChildren(Matrix4x4 rootWorldToLocal, Vector3[] minMax, HashSet<Transform> ignoreItems, Transform t, bool includeAllChildren)
	{
		// Returning before the child loop skips the whole subtree below an ignored transform.
		if (ignoreItems.Contains(t))
		{
			return;
		}

		MeshFilter meshFilter = t.GetComponent<MeshFilter>();
		if (meshFilter != null && meshFilter.sharedMesh != null)
		{
			Bounds bounds = meshFilter.sharedMesh.bounds;
			// Combines mesh-local to world with world to root-local.
			Matrix4x4 m = rootWorldToLocal * t.localToWorldMatrix;

			for (int i = 0; i < 8; i++)
			{
				Vector3 point = bounds.center + Vector3.Scale(bounds.extents, boxExtents[i]);
				Vector3 rootPoint = m.MultiplyPoint(point);
				minMax[0] = Vector3.Min(minMax[0], rootPoint);
				minMax[1] = Vector3.Max(minMax[1], rootPoint);
			}
		}

		for (int j = 0; j < t.childCount; j++)
		{
			Transform child = t.GetChild(j);

			// When includeAllChildren is false, a child that has a Collider is skipped along with
			// its entire subtree.
			if (!includeAllChildren && child.GetComponent<Collider>() != null)
			{
				continue;
			}

			GetRendererBoundsInChildren(rootWorldToLocal, minMax, ignoreItems, child, includeAllChildren);
		}
	}

	private static Bounds GetRendererBoundsInChildren(Transform root, HashSet<Transform> ignoreItems, Transform transform, bool includeAllChildren)
	{
		Vector3 startMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);
		Vector3 startMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
		Vector3[] minMax = new Vector3[2] { startMin, startMax };
		GetRendererBoundsInChildren(root.worldToLocalMatrix, minMax, ignoreItems, transform, includeAllChildren);
		Bounds result = default(Bounds);

		// If no mesh was found, the sentinel values remain and the result stays default Bounds,
		// with zero center and zero size.
		if (minMax[0] != startMin && minMax[1] != startMax)
		{
			result.SetMinMax(minMax[0], minMax[1]);
		}

		return result;
	}

	public static Bounds GetRendererBoundsInChildren(Transform root, Transform transform)
	{
		// The root only sets the coordinate space; the walk starts at transform, ignores nothing
		// and includes all children.
		return GetRendererBoundsInChildren(root, new HashSet<Transform>(), transform, true);
	}
}
