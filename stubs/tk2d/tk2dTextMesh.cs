// Stands in for the 2D Toolkit asset's tk2dTextMesh (with the game's waving additions): keeps its text, colours,
// scale, anchor, font and settings; Commit writes the estimated text bounds into its MeshFilter's mesh.
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class tk2dTextMesh : MonoBehaviour
{
	string _text = "";
	tk2dFontData _font;
	Mesh _mesh;

	public Color color = Color.white;
	public Color color2 = Color.white;
	public bool useGradient;
	public Vector3 scale = Vector3.one;
	public TextAnchor anchor = TextAnchor.LowerLeft;
	public int maxChars = 16;
	public bool AddWaving;
	public float WavingScale = 1f;

	public string text
	{
		get { return _text; }
		set { _text = value ?? ""; }
	}

	public tk2dFontData font
	{
		get { return _font; }
		set { _font = value; }
	}

	void Awake()
	{
		_mesh = null;
		Commit();
	}

	public void Commit()
	{
		_mesh = tk2dBaseSprite.WriteMesh(this, _mesh, GetEstimatedMeshBoundsForString(_text));
	}

	public Bounds GetEstimatedMeshBoundsForString(string str)
	{
		if (string.IsNullOrEmpty(str))
		{
			return new Bounds(Vector3.zero, Vector3.zero);
		}
		string[] lines = str.Split('\n');
		int longest = 0;
		foreach (string line in lines)
		{
			longest = Mathf.Max(longest, line.Length);
		}
		float lineHeight = _font != null ? _font.lineHeight : 1f;
		float charWidth = _font != null ? _font.charWidth : 0.5f;
		Vector3 size = new Vector3(Mathf.Abs(longest * charWidth * scale.x), Mathf.Abs(lines.Length * lineHeight * scale.y), 0f);
		int column = (int)anchor % 3;
		int row = (int)anchor / 3;
		return new Bounds(new Vector3(size.x * (0.5f - column * 0.5f), size.y * (row * 0.5f - 0.5f), 0f), size);
	}
}
