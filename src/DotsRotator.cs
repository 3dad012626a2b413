/*
 * Spins the object clockwise about Z at one turn per SecondsForFullRotation while Active is true.
 * It can snap back to its Awake rotation when deactivated.
 */
using UnityEngine;

public class DotsRotator : MonoBehaviour
{
    public float SecondsForFullRotation;
    private Transform _cachedTransform;
    public bool ReturnToStartPositionOnDeactivation;
    private Quaternion _startRotation;
    void Awake()
    {
        _cachedTransform = gameObject.transform;
        _startRotation = _cachedTransform.rotation;
    }

    private bool _active = true;
    public bool Active
    {
        get
        {
            return _active;
        }
        set
        {
            _active = value;
            if (ReturnToStartPositionOnDeactivation && !_active)
            {
                // Restores only the rotation captured in Awake; setting Active to true again
                // resumes from there.
                _cachedTransform.rotation = _startRotation;
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (Active)
        {
            // A negative angle turns clockwise. For example, with 2 seconds per turn, a
            // 1/60-second frame rotates by -3 degrees.
            float distanceInDegrees = -360 * (Time.deltaTime / SecondsForFullRotation);
            _cachedTransform.Rotate(new Vector3(0, 0, distanceInDegrees));
        }
    }
}
