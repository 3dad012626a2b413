// Stand-in for UnityEngine.MeshRenderer: a Renderer showing its MeshFilter's mesh. Nothing is drawn.
namespace UnityEngine
{
	public class MeshRenderer : Renderer
	{
	}
}
