/*
 * Forwards a click message to the OnClickDetected delegate, if one is assigned, and exposes
 * references to its own GameObject and Transform that are looked up lazily and then cached.
 */
using UnityEngine;
using System;

public class InputDetector : MonoBehaviour
{
    public Action OnClickDetected;

    private Transform _cachedTransform;
    private GameObject _cachedGameObject;

    #region Accessors

    public GameObject CachedGameObject
    {
        get
        {
            // The reference is fetched on first access, and later reads return the stored value.
            if (_cachedGameObject == null)
            {
                _cachedGameObject = gameObject;
            }

            return _cachedGameObject;
        }
    }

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

    #endregion

    #region Tk2dMethods

    void OnClick()
    {
        if(OnClickDetected != null)
        {
            OnClickDetected();
        }
    }
    #endregion
}
