/*
 * Holds lazily cached component references: its own transform and MapParallax, and the Renderer
 * and MeshFilter of the Picture object. Each is looked up on first access and then reused. Picture
 * must be assigned before CachedRenderer or CachedMeshFilter is read.
 */
using UnityEngine;

public class FriendIcon : MonoBehaviour
{
	public GameObject Picture;

	private MeshFilter _cachedMeshFilter;
	private Renderer _cachedRenderer;
	public Transform CachedTransform
	{
		get
		{
			if (_cachedTransform == null)
			{
				_cachedTransform = transform;
			}
			return _cachedTransform;
		}
	}
	private MapParallax _cachedMapParallax;
	public MapParallax CachedMapParallax
	{
		get
		{
			if (_cachedMapParallax == null)
			{
				_cachedMapParallax = GetComponent<MapParallax>();
			}
			return _cachedMapParallax;
		}
	}
	public Renderer CachedRenderer
	{
		get
		{
			if (_cachedRenderer == null)
			{
				_cachedRenderer = Picture.GetComponent<Renderer>();
			}
			return _cachedRenderer;
		}
	}

	public MeshFilter CachedMeshFilter
	{
		get
		{
			if (_cachedMeshFilter == null)
			{
				_cachedMeshFilter = Picture.GetComponent<MeshFilter>();
			}
			return _cachedMeshFilter;
		}
	}

	private Transform _cachedTransform;

}
