// Stand-in for UnityEngine.RaycastHit (result of a 3D physics query): the collider hit, where, and how far along the ray.
namespace UnityEngine
{
	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		public Vector3 point { get; internal set; }
		public float distance { get; internal set; }
	}
}
