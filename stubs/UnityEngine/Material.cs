// Stand-in for UnityEngine.Material: keeps its shader and the colours, floats and textures set on it by property name
// and gives them back; mainTexture is "_MainTex". Nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		private Dictionary<string, Color> _colors = new Dictionary<string, Color>();
		private Dictionary<string, float> _floats = new Dictionary<string, float>();
		private Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();
		private Dictionary<string, Vector2> _offsets = new Dictionary<string, Vector2>();
		private Dictionary<string, Vector2> _scales = new Dictionary<string, Vector2>();

		public Shader shader;

		public Material(Shader shader)
		{
			this.shader = shader;
			name = shader != null ? shader.name : "";
		}

		public Material(Material source)
		{
			name = source.name;
			CopyPropertiesFromMaterial(source);
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public Vector2 mainTextureOffset
		{
			get
			{
				Vector2 v;
				return _offsets.TryGetValue("_MainTex", out v) ? v : Vector2.zero;
			}
			set { SetTextureOffset("_MainTex", value); }
		}

		public Vector2 mainTextureScale
		{
			get
			{
				Vector2 v;
				return _scales.TryGetValue("_MainTex", out v) ? v : Vector2.one;
			}
			set { _scales["_MainTex"] = value; }
		}

		public void SetTextureOffset(string propertyName, Vector2 offset) { _offsets[propertyName] = offset; }
		public void SetColor(string propertyName, Color value) { _colors[propertyName] = value; }
		public void SetFloat(string propertyName, float value) { _floats[propertyName] = value; }
		public void SetTexture(string propertyName, Texture value) { _textures[propertyName] = value; }

		// Unset colours read as white, the default of the shaders' colour properties.
		public Color GetColor(string propertyName)
		{
			Color c;
			return _colors.TryGetValue(propertyName, out c) ? c : Color.white;
		}

		public float GetFloat(string propertyName)
		{
			float f;
			return _floats.TryGetValue(propertyName, out f) ? f : 0f;
		}

		public Texture GetTexture(string propertyName)
		{
			Texture t;
			return _textures.TryGetValue(propertyName, out t) ? t : null;
		}

		public void CopyPropertiesFromMaterial(Material mat)
		{
			shader = mat.shader;
			_colors = new Dictionary<string, Color>(mat._colors);
			_floats = new Dictionary<string, float>(mat._floats);
			_textures = new Dictionary<string, Texture>(mat._textures);
			_offsets = new Dictionary<string, Vector2>(mat._offsets);
			_scales = new Dictionary<string, Vector2>(mat._scales);
		}

		// Colours and floats interpolated between two materials; the others are kept.
		public void Lerp(Material start, Material end, float t)
		{
			HashSet<string> keys = new HashSet<string>(start._colors.Keys);
			keys.UnionWith(end._colors.Keys);
			foreach (string key in keys)
			{
				_colors[key] = Color.Lerp(start.GetColor(key), end.GetColor(key), t);
			}
			keys = new HashSet<string>(start._floats.Keys);
			keys.UnionWith(end._floats.Keys);
			foreach (string key in keys)
			{
				_floats[key] = Mathf.Lerp(start.GetFloat(key), end.GetFloat(key), t);
			}
		}
	}
}
