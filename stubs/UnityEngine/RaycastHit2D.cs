// Stand-in for UnityEngine.RaycastHit2D (result of a 2D physics query): the collider hit, where, and how far.
namespace UnityEngine
{
	public struct RaycastHit2D
	{
		public Collider2D collider { get; internal set; }
		public Vector2 point { get; internal set; }
		public float distance { get; internal set; }
	}
}
