// Stand-in for UnityEngine.MeshFilter: holds the mesh a renderer shows. mesh gives this filter its own copy of the
// shared mesh on first access (a new empty mesh when there is none), as Unity does.
namespace UnityEngine
{
	public class MeshFilter : Component
	{
		private bool _ownsMesh;

		public Mesh sharedMesh;

		public Mesh mesh
		{
			get
			{
				if (!_ownsMesh || sharedMesh == null)
				{
					sharedMesh = sharedMesh != null ? sharedMesh.Copy() : new Mesh();
					_ownsMesh = true;
				}
				return sharedMesh;
			}
		}
	}
}
