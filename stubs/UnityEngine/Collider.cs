// Stand-in for UnityEngine.Collider (base of the 3D colliders): enabled flag and the ray test that
// Physics queries use. Nothing collides; the shape only answers queries.
namespace UnityEngine
{
	public abstract class Collider : Component
	{
		public bool enabled = true;

		// Distance along the ray to the surface, or a negative value when the ray misses (or starts inside).
		internal abstract float RayDistance(Ray ray);

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			float d = RayDistance(ray);
			hitInfo = new RaycastHit();
			if (d < 0f || d > maxDistance)
			{
				return false;
			}
			hitInfo.collider = this;
			hitInfo.distance = d;
			hitInfo.point = ray.GetPoint(d);
			return true;
		}
	}
}
