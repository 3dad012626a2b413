// Stand-in for UnityEngine.SkinnedMeshRenderer: a Renderer with its own mesh. Nothing is drawn.
namespace UnityEngine
{
	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh;

		internal override Mesh BoundsMesh { get { return sharedMesh; } }
	}
}
