// Stands in for the 2D Toolkit asset's tk2dBaseSprite: keeps its sprite (collection and id), colour and scale,
// reports its local bounds from them and writes those bounds into its MeshFilter's mesh.
using System;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public abstract class tk2dBaseSprite : MonoBehaviour
{
	public event Action<tk2dBaseSprite> SpriteChanged;

	tk2dSpriteCollectionData _collection;
	int _spriteId;
	Vector3 _scale = Vector3.one;
	Mesh _mesh;

	public Color color = Color.white;

	public tk2dSpriteCollectionData Collection
	{
		get { return _collection ?? tk2dSpriteCollectionData.Default; }
	}

	public int spriteId
	{
		get { return _spriteId; }
		set { SetSprite(Collection, value); }
	}

	public tk2dSpriteDefinition CurrentSprite
	{
		get { return Collection.GetDefinition(_spriteId); }
	}

	public Vector3 scale
	{
		get { return _scale; }
		set { _scale = value; UpdateMesh(); }
	}

	void Awake()
	{
		_mesh = null;
		UpdateMesh();
	}

	public bool SetSprite(int newSpriteId)
	{
		return SetSprite(Collection, newSpriteId);
	}

	public bool SetSprite(string spriteName)
	{
		return SetSprite(Collection, Collection.GetSpriteIdByName(spriteName));
	}

	public bool SetSprite(tk2dSpriteCollectionData newCollection, int newSpriteId)
	{
		_collection = newCollection;
		_spriteId = newSpriteId;
		UpdateMesh();
		if (SpriteChanged != null)
		{
			SpriteChanged(this);
		}
		return true;
	}

	public int GetSpriteIdByName(string spriteName)
	{
		return Collection.GetSpriteIdByName(spriteName);
	}

	// The drawn rectangle in local units before scale; a plain sprite is its definition's size, centred.
	protected virtual Rect LocalRect
	{
		get
		{
			Vector2 size = CurrentSprite.size;
			return new Rect(-size.x * 0.5f, -size.y * 0.5f, size.x, size.y);
		}
	}

	public Bounds GetBounds()
	{
		Rect r = LocalRect;
		Vector3 size = Vector3.Scale(new Vector3(r.width, r.height, 0f), _scale);
		return new Bounds(Vector3.Scale(new Vector3(r.center.x, r.center.y, 0f), _scale), new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), 0f));
	}

	public Bounds GetUntrimmedBounds()
	{
		return GetBounds();
	}

	protected void UpdateMesh()
	{
		_mesh = WriteMesh(this, _mesh, GetBounds());
	}

	// Gives the component's object its own mesh (and renderer) the first time, then sets the mesh bounds.
	internal static Mesh WriteMesh(Component owner, Mesh mesh, Bounds bounds)
	{
		MeshFilter filter = owner.GetComponent<MeshFilter>();
		if (filter == null)
		{
			filter = owner.gameObject.AddComponent<MeshFilter>();
		}
		if (mesh == null || filter.sharedMesh != mesh)
		{
			if (owner.GetComponent<MeshRenderer>() == null)
			{
				owner.gameObject.AddComponent<MeshRenderer>();
			}
			mesh = new Mesh();
			filter.sharedMesh = mesh;
		}
		mesh.bounds = bounds;
		return mesh;
	}
}
