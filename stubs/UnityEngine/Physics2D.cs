// Stand-in for UnityEngine.Physics2D (2D queries and the body step): queries answered geometrically from the enabled
// 2D colliders of active GameObjects at their transforms, honouring layer masks, hits nearest first; queries that start
// inside a collider hit it at distance 0, and a zero direction finds the colliders at the origin, as in Unity.
// Step (called by the engine once per fixed step) moves every Rigidbody2D by its velocity; no gravity, no collision response.
// Then the pairs of colliders that have come to overlap since the last step (a circle among them, a body on one of them:
// the shapes the queries test) get their Enter messages, as Unity sends them: OnTriggerEnter2D (the other collider) to
// both objects when either collider is a trigger, else OnCollisionEnter2D.
using System;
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
			Contacts();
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

		// The pairs overlapping at the last step, by the colliders' instance ids.
		private static HashSet<(int, int)> sTouching = new HashSet<(int, int)>();

		private static void Contacts()
		{
			List<Collider2D> all = Colliders(~0).ToList();
			bool[] body = all.Select(c => Body(c) != null).ToArray();
			// Each circle's centre and radius (a negative radius for the other shapes).
			Vector2[] centre = all.Select(c => c is CircleCollider2D circle ? circle.Center : Vector2.zero).ToArray();
			float[] radius = all.Select(c => c is CircleCollider2D circle ? circle.WorldRadius : -1f).ToArray();
			HashSet<(int, int)> touching = new HashSet<(int, int)>();
			List<Collider2D[]> entered = new List<Collider2D[]>();
			for (int i = 0; i < all.Count; i++)
			{
				for (int j = i + 1; j < all.Count; j++)
				{
					Collider2D a = all[i], b = all[j];
					if (!body[i] && !body[j] || a.gameObject == b.gameObject)
					{
						continue;
					}
					bool touch = radius[i] >= 0f && radius[j] >= 0f ? (centre[i] - centre[j]).magnitude <= radius[i] + radius[j]
						: radius[i] >= 0f ? b.Overlaps(centre[i], radius[i]) : radius[j] >= 0f && a.Overlaps(centre[j], radius[j]);
					if (!touch)
					{
						continue;
					}
					(int, int) pair = (Math.Min(a.GetInstanceID(), b.GetInstanceID()), Math.Max(a.GetInstanceID(), b.GetInstanceID()));
					touching.Add(pair);
					if (!sTouching.Contains(pair))
					{
						entered.Add(new[] { a, b });
					}
				}
			}
			sTouching = touching;
			foreach (Collider2D[] pair in entered)
			{
				// A message before may have ended either of them.
				if (!Object.Alive(pair[0]) || !Object.Alive(pair[1]) || !pair[0].enabled || !pair[1].enabled)
				{
					continue;
				}
				if (pair[0].isTrigger || pair[1].isTrigger)
				{
					Messages.Send(pair[0].gameObject, "OnTriggerEnter2D", pair[1]);
					Messages.Send(pair[1].gameObject, "OnTriggerEnter2D", pair[0]);
				}
				else
				{
					Vector2 velocity = Velocity(pair[1]) - Velocity(pair[0]);
					Messages.Send(pair[0].gameObject, "OnCollisionEnter2D", new Collision2D(pair[1].gameObject, velocity));
					Messages.Send(pair[1].gameObject, "OnCollisionEnter2D", new Collision2D(pair[0].gameObject, -velocity));
				}
			}
		}

		private static Rigidbody2D Body(Collider2D c)
		{
			return c.GetComponentInParent<Rigidbody2D>();
		}

		private static Vector2 Velocity(Collider2D c)
		{
			Rigidbody2D body = Body(c);
			return body != null ? body.velocity : Vector2.zero;
		}
	}
}
