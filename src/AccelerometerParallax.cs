/*
 * Offsets a transform from its starting local position by a smoothed accelerometer reading, giving
 * a tilt parallax. All instances share one smoothed value held in static fields, computed at most
 * once per frame, and each object scales it by its own MovementRatio. Clearing the static
 * UseAccelerometerParallax flag leaves every instance at its last position.
 */
using UnityEngine;

public class AccelerometerParallax : MonoBehaviour 
{
    public static bool UseAccelerometerParallax = true;
    public float MovementRatio = 1.0f;
    
    private static int _lastFrameCalculated = -1;
    private static Vector2 _lastCalculatedValue = Vector2.zero;
    private static Vector2 _destinationParallax = Vector2.zero;
    
    private Vector3 _originalLocalPosition;
    
    private Transform _cachedTransform;
    
    /// <summary>
    /// The shared target moves only when an axis differs from it by more than 0.01, and the value
    /// then eases toward it. At 60 fps the factor is about 0.0167 × 5 ≈ 0.083, so roughly 8% of the
    /// remaining gap closes each frame. A long frame is capped by Time.maximumDeltaTime.
    /// </summary>
    private static Vector3 GetSmoothedAccelerometerIntensity()
    {
        if (_lastFrameCalculated == Time.frameCount)
        {
            return _lastCalculatedValue;
        }
        
        float xRaw = Input.acceleration.x;
        float yRaw = Input.acceleration.y;
        
            if ( Mathf.Abs(xRaw - _destinationParallax.x) > .01f || Mathf.Abs(yRaw - _destinationParallax.y) > .01f )
                _destinationParallax = new Vector2(xRaw, yRaw);
        
        _lastCalculatedValue = Vector2.Lerp(_lastCalculatedValue, _destinationParallax, Mathf.Min(Time.unscaledDeltaTime, Time.maximumDeltaTime) * 5.0f);

    _lastFrameCalculated = Time.frameCount;
        
        return _lastCalculatedValue;
    }
    
    private static Vector3 GetDestinationParallax()
    {
        return _destinationParallax;
    }
    
    void Start()
    {
        _cachedTransform = transform;
        _originalLocalPosition = _cachedTransform.localPosition;
        // The starting offset is the unscaled shared target, with z set to 0 by the
        // Vector2-to-Vector3 conversion.
        _cachedTransform.localPosition = _originalLocalPosition + GetDestinationParallax();
    }
    
    void Update() 
    {
        if (!UseAccelerometerParallax)
            return;
        
        Vector3 parallax = GetSmoothedAccelerometerIntensity() * this.MovementRatio;
        
        {
            _cachedTransform.localPosition = _originalLocalPosition + parallax;
        }
    }
}
