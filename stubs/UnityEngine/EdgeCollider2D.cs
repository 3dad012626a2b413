// Stand-in for UnityEngine.EdgeCollider2D (2D polyline collider): its points in local space, tested as segments.
namespace UnityEngine
{
	public class EdgeCollider2D : Collider2D
	{
		public Vector2[] points = new Vector2[] { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };

		private Vector2 World(int i)
		{
			return transform.TransformPoint(points[i] + offset);
		}

		internal override bool Overlaps(Vector2 c, float r)
		{
			for (int i = 1; i < points.Length; i++)
			{
				if (SegmentDistance(c, World(i - 1), World(i)) <= r)
				{
					return true;
				}
			}
			return false;
		}

		internal override float Cast(Vector2 o, Vector2 d, float r)
		{
			float best = -1f;
			for (int i = 1; i < points.Length; i++)
			{
				Consider(ref best, RayCapsule(o, d, World(i - 1), World(i), r));
			}
			return best;
		}
	}
}
