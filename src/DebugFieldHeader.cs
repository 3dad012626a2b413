/*
 * A collapsible section header. Each frame it places itself below the previous header, switches
 * its target between open and closed when clicked, and eases the y scale of FieldsParent toward
 * that target. Because each header follows its predecessor, collapsing one section pulls every
 * later header up.
 */
using UnityEngine;

public class DebugFieldHeader : DebugField
{
    public Transform FieldsParent;
    public Camera UnityCamera;
    public Collider HeaderCollider;
    private Vector3 _offsetFromPreviousHeader;
    private DebugFieldHeader _previousHeader;
    /// <summary>
    /// The offset is captured once, at assignment, from the current positions of both headers.
    /// </summary>
    public DebugFieldHeader PreviousHeader { get { return _previousHeader; } set { _previousHeader = value; if (_previousHeader != null) _offsetFromPreviousHeader = transform.position - _previousHeader.transform.position; } }

    private float _wantedScale;

    // Use this for initialization
    void Start()
    {
        _wantedScale = 0;
    }

    private void Update()
    {
        if (_previousHeader != null)
        {
            Vector3 newPosition = _previousHeader.transform.position + _offsetFromPreviousHeader;
            // The previous section's spacing is scaled by its open amount. With offset.y -5,
            // Height 1 and spacing 0.5, scale 1 puts this header at prev.y-5, and scale 0 puts it
            // at prev.y-1.5.
            newPosition.y = _previousHeader.transform.position.y + (_offsetFromPreviousHeader.y + _previousHeader.Height + DebugMenu.sPreHeaderSpacing) * _previousHeader.FieldsParent.transform.localScale.y - (_previousHeader.Height + DebugMenu.sPreHeaderSpacing);
            transform.position = newPosition;
        }

        if (Input.GetMouseButtonDown(0))
        {
            Vector3 screenCursor = Input.mousePosition;

            Vector3 worldCursor = UnityCamera.ScreenToWorldPoint(screenCursor);

            RaycastHit hit;

            // The ray goes along +z from the cursor's world point, and a click counts only when
            // its first hit is this header's collider.
            if (Physics.Raycast(worldCursor, new Vector3(0f, 0f, 1f), out hit) && hit.collider == HeaderCollider)
            {
                // Toggles between 0 (closed) and 1 (open); Start sets 0, so sections begin
                // closing.
                _wantedScale = _wantedScale == 1 ? 0 : 1;
            }
        }

        // Frame-rate independent easing: 0.0001 of the gap remains after one second. At a
        // deltaTime of 0.016 the ratio is about 0.863, so each frame moves about 14% toward the
        // target.
        float lerpRatio = Mathf.Pow(0.0001f, Time.deltaTime);

        float scaleValue = FieldsParent.transform.localScale.y * lerpRatio + _wantedScale * (1 - lerpRatio);

        FieldsParent.transform.localScale = new Vector3(FieldsParent.transform.localScale.x, scaleValue, FieldsParent.transform.localScale.z);
    }
}
