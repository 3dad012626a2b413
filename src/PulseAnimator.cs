/*
 * Plays a one-shot pulse. Pulse starts PulseIn, and Update moves a progress value up at PulseSpeed
 * per second of unscaled time, switches to PulseOut at 1 and to Hidden at 0. LateUpdate applies
 * the enlarged scale and optional whitening only when progress changed. A coroutine restores the
 * original at the end of that frame, so the change is seen only in rendering. The original scale
 * and colour are read again just before each application.
 */
using UnityEngine;
using System.Collections;
using Object = UnityEngine.Object;

public class PulseAnimator : MonoBehaviour
{
    public float  PulseFactor = 0.15f;
    public float  PulseSpeed = 50f;
    public bool   PulseColor = false;

    private States _currentState       = States.Hidden;
    private float  _elapsedTimeInState = 0f;

    private float _elapsedTimeForAnimation = 0f;
    /// <summary>
    /// -MaxValue differs from any real progress, so the first LateUpdate always applies once.
    /// </summary>
    private float _oldElapsedTimeForAnimation = -float.MaxValue;

	private Color _originalColor;
    private Vector3 _originalLocalScale;

    private Transform _cachedTransform;
	private tk2dBaseSprite _sprite;
	private tk2dTextMesh _textMeshes;

	private void Awake()
	{
		_cachedTransform = transform;
		_sprite = GetComponent<tk2dBaseSprite>();
		_textMeshes = GetComponent<tk2dTextMesh>();
	}

	public void UpdateOriginalColorAndScale()
	{
		_originalLocalScale = _cachedTransform.localScale;

		if(PulseColor)
		{
			// With PulseColor on, the object needs a sprite or a text mesh.
			_originalColor = (_sprite != null) ? _sprite.color : _textMeshes.color;
		}
	}

	private void Update()
	{
		_elapsedTimeInState += Time.unscaledDeltaTime;

		if(_currentState == States.Hidden)
		    return;

		// With speed 50 at 60 fps each frame moves about 0.83: PulseIn goes 0.83, 1.67, then
		// PulseOut resets to 1 and goes 0.17, -0.67, then Hidden resets to 0.
		if(_currentState == States.PulseIn && _elapsedTimeForAnimation >= 1)
        {
            SetState(States.PulseOut);
        }
        else if(_currentState == States.PulseOut && _elapsedTimeForAnimation <= 0)
        {
            SetState(States.Hidden);
        }

        if(_currentState == States.PulseIn && _elapsedTimeForAnimation < 1)
        {
            _elapsedTimeForAnimation += Time.unscaledDeltaTime * PulseSpeed;
        }
        else if(_currentState == States.PulseOut && _elapsedTimeForAnimation > 0)
        {
            _elapsedTimeForAnimation -= Time.unscaledDeltaTime * PulseSpeed;
        }
    }

	void SetScaleAndColor(float elapsedTimeForAnimation)
	{
		// The clamp keeps scale between the original and original + PulseFactor even when progress
		// overshoots, e.g. 1.67 still adds only 0.15.
		_cachedTransform.localScale = _originalLocalScale + (Mathf.Clamp01(elapsedTimeForAnimation) * new Vector3(PulseFactor, PulseFactor, PulseFactor));
		if(PulseColor) 
		{
			if(_sprite != null)
			{
				// The factor is half the progress and Color.Lerp clamps it, so the colour moves at
				// most halfway to white.
				_sprite.color = Color.Lerp(_originalColor, Color.white, elapsedTimeForAnimation * 0.5f);
			}
			else if(_textMeshes != null)
			{
				_textMeshes.color = Color.Lerp(_originalColor, Color.white, elapsedTimeForAnimation * 0.5f);
			}
		}
	}

    private void LateUpdate()
    {
        if(_oldElapsedTimeForAnimation != _elapsedTimeForAnimation)
        {
            // Reading the original again is correct because the reset coroutine restored it at the
            // end of the previous frame.
            UpdateOriginalColorAndScale();
            SetScaleAndColor(_elapsedTimeForAnimation);
            _oldElapsedTimeForAnimation = _elapsedTimeForAnimation;
            StartCoroutine(ResetScaleAndColor());
        }
    }

	IEnumerator ResetScaleAndColor()
    {
        // End of frame comes after rendering, so the pulsed state is drawn for this frame only.
        yield return new WaitForEndOfFrame();
        SetScaleAndColor(0);
    }

    private void SetState(States newState)
    {
        if(newState == States.Hidden)
        {
			// Hidden forces 0 so a negative overshoot does not stay, and PulseOut starts from
			// exactly 1.
			_elapsedTimeForAnimation = 0f;
        }
        else if(newState == States.PulseOut)
        {
			_elapsedTimeForAnimation = 1f;
        }

        _elapsedTimeInState = 0f;
        _currentState = newState;
    }

	public void Pulse()
	{
		SetState(States.PulseIn);
	}

    private enum States
    {
        Hidden,
        PulseIn,
        PulseOut,
    }
}
