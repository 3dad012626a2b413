/*
 * Shrinks the camera's viewport height once, at Start, when the screen is narrower than
 * BaseAspectRatio.
 */
using UnityEngine;

public class CharacterCameraViewportSetter : MonoBehaviour {
    public float BaseAspectRatio = 0.75f;
    private Camera _unityCamera;

    void Awake() {
        this._unityCamera = this.GetComponent<Camera>();
    }

    void Start() {
        this.UpdateViewport();
    }

    private void UpdateViewport() {
        float currentAspectRatio = (float)Screen.width / (float)Screen.height;
        // On a 600x1000 screen the ratio is 0.6, and 0.6 / 0.75 gives a height of 0.8. At a ratio
        // of 0.75 or more the height stays 1, and the width is always 1.
        this._unityCamera.rect = new Rect(this._unityCamera.rect.xMin, this._unityCamera.rect.yMin, 1.0f, Mathf.Min(1.0f, currentAspectRatio / this.BaseAspectRatio));
    }
}
