// Stand-in for UnityEngine.Renderer (base of the renderers): enabled flag, materials (material / materials give this
// renderer its own copies on first access, as Unity does) and world bounds from its mesh. A renderer starts with one
// blank material, as the renderers of the missing prefabs had. Nothing is drawn.
namespace UnityEngine
{
	public abstract class Renderer : Component
	{
		private bool _ownsMaterials;

		public bool enabled = true;
		public Material[] sharedMaterials = new Material[] { new Material((Shader)null) };

		public Material sharedMaterial
		{
			get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
			set
			{
				if (sharedMaterials.Length == 0)
				{
					sharedMaterials = new Material[1];
				}
				sharedMaterials[0] = value;
				_ownsMaterials = false;
			}
		}

		public Material[] materials
		{
			get
			{
				if (!_ownsMaterials)
				{
					for (int i = 0; i < sharedMaterials.Length; i++)
					{
						if (sharedMaterials[i] != null)
						{
							sharedMaterials[i] = new Material(sharedMaterials[i]);
							sharedMaterials[i].name += " (Instance)";
						}
					}
					_ownsMaterials = true;
				}
				return (Material[])sharedMaterials.Clone();
			}
			set
			{
				sharedMaterials = (Material[])value.Clone();
				_ownsMaterials = true;
			}
		}

		public Material material
		{
			get
			{
				Material[] m = materials;
				return m.Length > 0 ? m[0] : null;
			}
			set { materials = new Material[] { value }; }
		}

		internal virtual Mesh BoundsMesh
		{
			get
			{
				MeshFilter f = GetComponent<MeshFilter>();
				return f != null ? f.sharedMesh : null;
			}
		}

		public Bounds bounds
		{
			get
			{
				Mesh mesh = BoundsMesh;
				if (mesh == null)
				{
					return new Bounds(transform.position, Vector3.zero);
				}
				Matrix4x4 m = transform.localToWorldMatrix;
				Vector3 c = mesh.bounds.center;
				Vector3 e = mesh.bounds.extents;
				Bounds b = new Bounds(m.MultiplyPoint3x4(c - e), Vector3.zero);
				for (int i = 1; i < 8; i++)
				{
					b.Encapsulate(m.MultiplyPoint3x4(c + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z)));
				}
				return b;
			}
		}
	}
}
