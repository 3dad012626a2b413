/*
 * Offsets an object from its original local position in proportion to the map's scroll offset.
 * During loading it adds a vertical slide driven by the loading animation ratio. Update recomputes
 * only when the offset changed or loading is animating, and because of ExecuteInEditMode it also
 * runs in the editor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MapParallax : MonoBehaviour
{
    public float MovementRatio = 1;
    public MapScreen Map;
    public float OriginalLocalPositionX;
    public float OriginalLocalPositionY;
	public bool LoadingMovingEffect = true;
    Transform _cachedTransform;
    float _lastMapOffsetX;
    float _lastMapOffsetY;
	
    void Awake()
    {
        _cachedTransform = transform;
        // MinValue makes the first Update see a change and position the object immediately.
        _lastMapOffsetX = float.MinValue;
        _lastMapOffsetY = float.MinValue;
    }
	
	void Update()
	{
        if (Map != null)
        {
            if (_lastMapOffsetX != Map.Offset.localPosition.x || _lastMapOffsetY != Map.Offset.localPosition.y || 
				(LoadingMovingEffect && Loading.IsValid && Loading.Instance.LoadingAnimationRatio != 0.0f))
            {
                UpdateParallax();
            }
        }
	}
	
    public void UpdateParallax()
    {
        // With original X 2, map offset -10 and ratio 0.5, the target X is 2 + (-5) = -3.
        float targetPositionX = OriginalLocalPositionX + (Map.Offset.localPosition.x * MovementRatio);
        float targetPositionY = OriginalLocalPositionY + (Map.Offset.localPosition.y * MovementRatio);
        float loadingMovementSize = targetPositionY + _cachedTransform.parent.position.y - Map.CachedTransform.position.y;
        float loadingProgress = Loading.IsValid
									? (Map.ParallaxLoadingCurve != null ? (1.0f - Map.ParallaxLoadingCurve.Evaluate(1.0f - Loading.Instance.LoadingAnimationRatio)) : Loading.Instance.LoadingAnimationRatio)
			: (0.0f);
		// When loadingProgress is 0, the added slide is 0 and the object sits at its parallax
		// target.
		float loadingMovementOffset = Loading.IsValid && LoadingMovingEffect && !HomePlayerProfile.Progression.FirstTimeEver
			? (Mathf.Pow(loadingProgress, 1.2f) * loadingMovementSize * 4.0f)
			: (0.0f);
		_cachedTransform.localPosition = new Vector3(targetPositionX, targetPositionY + loadingMovementOffset, _cachedTransform.localPosition.z);
        
        _lastMapOffsetX = Map.Offset.localPosition.x;
        _lastMapOffsetY = Map.Offset.localPosition.y;
    }

    /// <summary>
    /// Copies the map, ratio and origin, but not LoadingMovingEffect.
    /// </summary>
    public void Clone(MapParallax destination)
    {
        destination.Map = Map;
        destination.MovementRatio = MovementRatio;
        destination.OriginalLocalPositionX = OriginalLocalPositionX;
        destination.OriginalLocalPositionY = OriginalLocalPositionY;
    }
}
