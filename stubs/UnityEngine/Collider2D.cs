// Stand-in for UnityEngine.Collider2D (base of the 2D colliders): the shape tests that Physics2D queries use, in world
// space at the collider's transform, which also find the pairs that come to overlap (their Enter messages, Physics2D);
// nothing is pushed apart.
using System;

namespace UnityEngine
{
	public abstract class Collider2D : Behaviour
	{
		public Vector2 offset = Vector2.zero;
		public bool isTrigger;

		// True when a circle (radius r, may be 0) at c touches the shape.
		internal abstract bool Overlaps(Vector2 c, float r);

		// Distance along the unit direction d at which a circle of radius r starting at o first touches the shape
		// (0 when it already does), or a negative value when it never does.
		internal abstract float Cast(Vector2 o, Vector2 d, float r);

		internal static float Cross(Vector2 a, Vector2 b)
		{
			return a.x * b.y - a.y * b.x;
		}

		internal static float SegmentDistance(Vector2 p, Vector2 a, Vector2 b)
		{
			Vector2 e = b - a;
			float l = e.sqrMagnitude;
			float t = l > 0f ? Mathf.Clamp01(Vector2.Dot(p - a, e) / l) : 0f;
			return (p - (a + e * t)).magnitude;
		}

		internal static float RayCircle(Vector2 o, Vector2 d, Vector2 c, float radius)
		{
			Vector2 m = o - c;
			float b = Vector2.Dot(m, d);
			float k = m.sqrMagnitude - radius * radius;
			if (k <= 0f)
			{
				return 0f;
			}
			float disc = b * b - k;
			if (b > 0f || disc < 0f)
			{
				return -1f;
			}
			return -b - (float)Math.Sqrt(disc);
		}

		internal static float RaySegment(Vector2 o, Vector2 d, Vector2 a, Vector2 b)
		{
			Vector2 e = b - a;
			float den = Cross(d, e);
			if (Math.Abs(den) < 1e-9f)
			{
				return -1f;
			}
			float t = Cross(a - o, e) / den;
			float s = Cross(a - o, d) / den;
			return t >= 0f && s >= 0f && s <= 1f ? t : -1f;
		}

		// A circle of radius r swept along the ray against segment ab: the ray against the capsule around ab.
		internal static float RayCapsule(Vector2 o, Vector2 d, Vector2 a, Vector2 b, float r)
		{
			if (SegmentDistance(o, a, b) <= r)
			{
				return 0f;
			}
			float best = -1f;
			Vector2 n = (b - a).normalized;
			n = new Vector2(-n.y, n.x) * r;
			Consider(ref best, RaySegment(o, d, a + n, b + n));
			Consider(ref best, RaySegment(o, d, a - n, b - n));
			if (r > 0f)
			{
				Consider(ref best, RayCircle(o, d, a, r));
				Consider(ref best, RayCircle(o, d, b, r));
			}
			return best;
		}

		internal static void Consider(ref float best, float t)
		{
			if (t >= 0f && (best < 0f || t < best))
			{
				best = t;
			}
		}
	}
}
