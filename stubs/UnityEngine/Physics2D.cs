// Stand-in for UnityEngine.Physics2D (2D queries and the body step): queries answered geometrically from the enabled
// 2D colliders of active GameObjects at their transforms, honouring layer masks, hits nearest first; queries that start
// inside a collider hit it at distance 0, and a zero direction finds the colliders at the origin, as in Unity.
// Step (called by the engine once per fixed step) moves every Rigidbody2D by its velocity; no gravity, no collision response.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class Physics2D
	{
		public const int DefaultRaycastLayers = ~(1 << 2);

		public static int velocityIterations = 8;
		public static int positionIterations = 3;

		internal static void Step(float dt)
		{
			if (dt <= 0f)
			{
				return;
			}
			foreach (Object o in Object.FindObjectsOfType(typeof(Rigidbody2D)))
			{
				((Rigidbody2D)o).Step(dt);
			}
		}

		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Cast(origin, direction, 0f, distance, layerMask).FirstOrDefault();
		}

		public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Cast(origin, direction, 0f, distance, layerMask);
		}

		public static RaycastHit2D[] LinecastAll(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers)
		{
			return Cast(start, end - start, 0f, (end - start).magnitude, layerMask);
		}

		public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Cast(origin, direction, radius, distance, layerMask);
		}

		public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
		{
			return Colliders(layerMask).Where(c => c.Overlaps(point, radius)).ToArray();
		}

		private static IEnumerable<Collider2D> Colliders(int layerMask)
		{
			foreach (Object o in Object.FindObjectsOfType(typeof(Collider2D)))
			{
				Collider2D c = (Collider2D)o;
				if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0)
				{
					yield return c;
				}
			}
		}

		private static RaycastHit2D[] Cast(Vector2 origin, Vector2 direction, float radius, float distance, int layerMask)
		{
			Vector2 d = direction.normalized;
			List<RaycastHit2D> hits = new List<RaycastHit2D>();
			foreach (Collider2D c in Colliders(layerMask))
			{
				float t = d == Vector2.zero ? (c.Overlaps(origin, radius) ? 0f : -1f) : c.Cast(origin, d, radius);
				if (t >= 0f && t <= distance)
				{
					RaycastHit2D hit = new RaycastHit2D();
					hit.collider = c;
					hit.distance = t;
					hit.point = origin + d * t;
					hits.Add(hit);
				}
			}
			return hits.OrderBy(h => h.distance).ToArray();
		}
	}
}
