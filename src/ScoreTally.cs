using UnityEngine;

/// <summary>
/// Tally gameobject. That's its sole purpose, it's merely a tally.
/// </summary>
public class ScoreTally : MonoBehaviour
{
    private Transform _cachedTransform;
    /// <summary>
    /// Cached transform
    /// </summary>
    public Transform CachedTransform
    {
        get
        {
            return _cachedTransform;
        }
    }

    private GameObject _cachedGameObject;
    /// <summary>
    /// Cached gameobject
    /// </summary>
    public GameObject CachedGameObject
    {
        get
        {
            return _cachedGameObject;
        }
    }

    void Awake()
    {
        _cachedTransform = transform;
        _cachedGameObject = gameObject;
    }
}
