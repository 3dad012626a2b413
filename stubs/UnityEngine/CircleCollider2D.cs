// Stand-in for UnityEngine.CircleCollider2D (2D circle collider): radius scaled by the larger of the transform's
// x/y scales, centred at its offset.
using System;

namespace UnityEngine
{
	public class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;

		internal Vector2 Center { get { return transform.TransformPoint(offset); } }

		internal float WorldRadius
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
			}
		}

		internal override bool Overlaps(Vector2 c, float r)
		{
			return (c - Center).magnitude <= WorldRadius + r;
		}

		internal override float Cast(Vector2 o, Vector2 d, float r)
		{
			return RayCircle(o, d, Center, WorldRadius + r);
		}
	}
}
