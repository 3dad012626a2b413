/*
 * Places its object at the bottom-right corner of a camera's view, 350 units in front of it and
 * shifted by Offset, then turns it toward the camera. The position is set once in Start.
 * UpdatePosition can be called again and only moves and rotates the object when the target point
 * has changed.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CharacterAnchor : MonoBehaviour {
    public Camera UnityCamera;
    public Vector2 Offset;
    private Transform _cachedTransform;
    private Transform _cachedCameraTransform;

    void Awake() {
        this._cachedTransform = this.transform;
        if (this.UnityCamera != null) {
            this._cachedCameraTransform = this.UnityCamera.transform;
        }
    }

    void Start() {
        this.UpdatePosition();
    }

    void Update() {
    }

    public void UpdatePosition() {
        if (this.UnityCamera == null) {
            return;
        }

        // Viewport (1, 0) is the bottom-right corner, and z is the distance from the camera in
        // world units.
        Vector3 anchorPosition = this.UnityCamera.ViewportToWorldPoint(new Vector3(1.0f, 0.0f, 350.0f));
        anchorPosition.x += this.Offset.x;
        anchorPosition.y += this.Offset.y;
        if (this._cachedTransform.position != anchorPosition) {
            this._cachedTransform.position = anchorPosition;
            this._cachedTransform.LookAt(this._cachedCameraTransform.position);
            // LookAt aims the forward axis at the camera. Adding 180 on y turns the object around
            // to face it, and adding 5 on x tilts it slightly.
            this._cachedTransform.eulerAngles = new Vector3(this._cachedTransform.eulerAngles.x + 5.0f, this._cachedTransform.eulerAngles.y + 180.0f, this._cachedTransform.eulerAngles.z);
        }
    }
}
