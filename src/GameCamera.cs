/*
 * Positions a tk2d camera each frame. During a shake it jitters randomly around the position saved
 * in Awake, losing the decay amount of intensity per frame. Otherwise it holds y so the camera's
 * top edge sits 0.48 units below world y 0, keeping x and z. A looping shake restarts each time
 * its intensity runs out, until EndContinuousShake is called. The edge getters read the current
 * position, so they include any shake offset.
 */
using UnityEngine;

public class GameCamera : MonoBehaviour {
    /// <summary>
    /// Set in Awake, so the last camera to awake is the one referenced.
    /// </summary>
    public static GameCamera Instance;
	
	tk2dCamera _tk2dCamera;
	Transform _cachedTransform;

	
	Vector3 _shakingOriginalPosition;
	float _shakingIntensity;
	float _shakingDecay;

    float _continuousShakingIntensity;
    float _continuousShakingDecay;
    bool _continuousShake;

	public Transform CachedTransform {
		get {
			return _cachedTransform;
		}
	}

	public Vector3 Position {
		get {
			return _cachedTransform.position;
		}
	}
	
	void Awake() {
        Instance = this;
		_tk2dCamera = GetComponent<tk2dCamera>();
		_cachedTransform = transform;
		_shakingOriginalPosition = _cachedTransform.position;
	}

	void Update() {
		// Decay is per frame, not per second. Intensity 1 with decay 0.25 drops to 0.75, 0.5 and
		// 0.25, and the fourth update reaches 0 and restores the saved position.
		if(_shakingIntensity > 0) {
			_cachedTransform.position = _shakingOriginalPosition + Random.insideUnitSphere * _shakingIntensity;
			
			_shakingIntensity -= _shakingDecay;
			if(_shakingIntensity <= 0f) {
				_cachedTransform.position = _shakingOriginalPosition;
			}
        } else if(_continuousShake) {
            // Reached only after a shake has run out, so the loop restarts with the saved values.
            // That frame passes without jitter.
            Shake(_continuousShakingIntensity, _continuousShakingDecay);
		} else {
			// y depends on ScreenExtents height, so it follows changes to the screen size.
			_cachedTransform.position = new Vector3(_cachedTransform.position.x, - (_tk2dCamera.ScreenExtents.height / 2f) - 0.48f ,_cachedTransform.position.z);
		}
	}
	
	public void Shake(float intensity, float decay, bool loop = false) {
		_shakingIntensity = intensity;
		_shakingDecay = decay;

        // Without loop, a call only replaces the current shake and leaves any running loop on.
        if(loop) {
            _continuousShakingDecay = decay;
            _continuousShakingIntensity = intensity;
            _continuousShake = true;
        }
	}

    public void EndContinuousShake() {
        _continuousShake = false;
    }

	public float GetCameraLeft() {
		return _cachedTransform.position.x - (_tk2dCamera.ScreenExtents.width / 2f);
	}
	
	public float GetCameraRight() {
		return _cachedTransform.position.x + (_tk2dCamera.ScreenExtents.width / 2f);
	}
	
	public float GetCameraTop() {
		return _cachedTransform.position.y + (_tk2dCamera.ScreenExtents.height / 2f);
	}
	
	public float GetCameraBottom() {
		return _cachedTransform.position.y - (_tk2dCamera.ScreenExtents.height / 2f);
	}
}
