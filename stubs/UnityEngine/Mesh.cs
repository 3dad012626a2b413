// Stand-in for UnityEngine.Mesh: keeps vertices, uv and colours (arrays are copied in and out, as Unity does);
// bounds follow the vertices. Nothing is drawn.
namespace UnityEngine
{
	public class Mesh : Object
	{
		private Vector3[] _vertices = new Vector3[0];
		private Vector2[] _uv = new Vector2[0];
		private Color32[] _colors32 = new Color32[0];

		public Bounds bounds;

		public Vector3[] vertices
		{
			get { return (Vector3[])_vertices.Clone(); }
			set
			{
				_vertices = (Vector3[])value.Clone();
				RecalculateBounds();
			}
		}

		public Vector2[] uv
		{
			get { return (Vector2[])_uv.Clone(); }
			set { _uv = (Vector2[])value.Clone(); }
		}

		public Color32[] colors32
		{
			get { return (Color32[])_colors32.Clone(); }
			set { _colors32 = (Color32[])value.Clone(); }
		}

		public int vertexCount { get { return _vertices.Length; } }

		public void RecalculateBounds()
		{
			if (_vertices.Length == 0)
			{
				bounds = new Bounds();
				return;
			}
			Bounds b = new Bounds(_vertices[0], Vector3.zero);
			foreach (Vector3 v in _vertices)
			{
				b.Encapsulate(v);
			}
			bounds = b;
		}

		// The copy that MeshFilter.mesh makes on first access.
		internal Mesh Copy()
		{
			Mesh m = (Mesh)Instantiate(this);
			m.name = name + " Instance";
			return m;
		}
	}
}
