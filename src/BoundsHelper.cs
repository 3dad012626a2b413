using System.Collections.Generic;
using UnityEngine;

public class BoundsHelper
{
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
		// The box starts at the root's position with zero size, so the root position is always
		// inside the result. With no sprites, a zero-size box at the root is returned.
		Bounds result = new Bounds(root.transform.position, Vector3.zero);
		tk2dBaseSprite[] componentsInChildren = root.GetComponentsInChildren<tk2dBaseSprite>();

		foreach (tk2dBaseSprite tk2dBaseSprite in componentsInChildren)
		{
			Bounds bounds = tk2dBaseSprite.GetBounds();
			// Only the centre is moved into world space. The size stays as GetBounds returned it.
			bounds.center = tk2dBaseSprite.transform.localToWorldMatrix.MultiplyPoint(bounds.center);
			result.Encapsulate(bounds);
		}

		return result;
	}

	private static void GetRendererBoundsInChildren(Matrix4x4 rootWorldToLocal, Vector3[] minMax, HashSet<Transform> ignoreItems, Transform t, bool includeAllChildren)
	{
		// An ignored transform skips its whole subtree, not only its own mesh.
		if (ignoreItems.Contains(t))
		{
			return;
		}

		MeshFilter component = t.GetComponent<MeshFilter>();
		if (component != null && component.sharedMesh != null)
		{
			Bounds bounds = component.sharedMesh.bounds;
			Matrix4x4 m = rootWorldToLocal * t.localToWorldMatrix;

			for (int i = 0; i < 8; i++)
			{
				// Builds the eight box corners. Centre (0,0,0) with extents (1,2,3) gives
				// (±1,±2,±3).
				Vector3 point = bounds.center + Vector3.Scale(bounds.extents, boxExtents[i]);
				// Corners are taken into the root's local space, so the result is axis-aligned
				// there.
				Vector3 rhs = m.MultiplyPoint(point);
				minMax[0] = Vector3.Min(minMax[0], rhs);
				minMax[1] = Vector3.Max(minMax[1], rhs);
			}
		}

		for (int j = 0; j < t.childCount; j++)
		{
			Transform child = t.GetChild(j);

			// When includeAllChildren is false, a child with a Collider is skipped together with
			// all its descendants.
			if (!includeAllChildren && child.GetComponent<Collider>() != null)
			{
				continue;
			}

			GetRendererBoundsInChildren(rootWorldToLocal, minMax, ignoreItems, child, includeAllChildren);
		}
	}

	private static Bounds GetRendererBoundsInChildren(Transform root, HashSet<Transform> ignoreItems, Transform transform, bool includeAllChildren)
	{
		Vector3 vector = new Vector3(float.MinValue, float.MinValue, float.MinValue);
		Vector3 vector2 = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
		// Min starts at float.MaxValue and max at float.MinValue, so the first corner replaces
		// both.
		Vector3[] array = new Vector3[2] { vector2, vector };
		GetRendererBoundsInChildren(root.worldToLocalMatrix, array, ignoreItems, transform, includeAllChildren);
		Bounds result = default(Bounds);

		// Unchanged sentinels mean no mesh was found, and a default Bounds is returned.
		if (array[0] != vector2 && array[1] != vector)
		{
			result.SetMinMax(array[0], array[1]);
		}

		return result;
	}

	public static Bounds GetRendererBoundsInChildren(Transform root, Transform transform)
	{
		return GetRendererBoundsInChildren(root, new HashSet<Transform>(), transform, true);
	}
}
