/*
 * Scrolls two transforms upward in a loop and wraps each one from 183.665 back to -183.665 in
 * local y. The speed alternates between the fast and slow multipliers on a 1.2 s cycle.
 */
using UnityEngine;

public class TVTransmission : MonoBehaviour
{
    public Transform TVTransmission1;
    public Transform TVTransmission2;

    public float SlowSpeedMultiplier;
    public float FastSpeedMultiplier;

    private float _currentTime;
    private float _originalPositionX;

    private void Awake()
    {
        _originalPositionX = TVTransmission1.localPosition.x;
    }

    private void Update()
    {
        if (TVTransmission1.localPosition.y >= 183.665f)
        {
            // The overshoot past the top carries into the wrapped position, so y 185 becomes
            // -182.335 and the spacing stays steady.
            float difference = TVTransmission1.localPosition.y - 183.665f;
            TVTransmission1.localPosition = new Vector3(_originalPositionX, -183.665f + difference, TVTransmission1.localPosition.z);
        }

        if (TVTransmission2.localPosition.y >= 183.665f)
        {
            float difference = TVTransmission2.localPosition.y - 183.665f;
            TVTransmission2.localPosition = new Vector3(_originalPositionX, -183.665f + difference, TVTransmission2.localPosition.z);
        }

        _currentTime += Time.deltaTime;

        if (_currentTime > 1.2f)
        {
            _currentTime = 0;
        }

        // The fast multiplier applies for the first second of each 1.2 s cycle, and the slow one
        // for the last 0.2 s.
        float finalDeltaTime = (_currentTime > 1.0f) ? (SlowSpeedMultiplier * Time.deltaTime) : (FastSpeedMultiplier * Time.deltaTime);

        // Both transforms are pinned to the first one's starting x, so only y moves.
        TVTransmission1.localPosition = new Vector3(_originalPositionX, TVTransmission1.localPosition.y, TVTransmission1.localPosition.z);
        TVTransmission2.localPosition = new Vector3(_originalPositionX, TVTransmission2.localPosition.y, TVTransmission2.localPosition.z);

        TVTransmission1.Translate(0, finalDeltaTime, 0);
        TVTransmission2.Translate(0, finalDeltaTime, 0);
    }
}
