/*
 * Runs a looping tutorial animation on a banner. A hand sprite sweeps left along the lower half of
 * an ellipse, pauses on the first of three sprites, then slides right in a straight line,
 * stretching a link bar and recoloring the second and third sprites as it passes them. Update
 * drives a four-state machine, and SetState resets the wait timer and applies the speed and color
 * change for each state. Each entry into the circular state counts a loop and restores colors and
 * link scale, and on the second entry a close button scales in and its dot starts spinning.
 */
using System.Collections;
using UnityEngine;

public class Connect3BoovsBanner : MonoBehaviour {

	private enum HandState
	{
		CircularMoving,
		Paused,
		Selecting,
		Finished
	};

	public GameObject Hand;
	public tk2dSprite Boov1, Boov2, Boov3;
	public GameObject LinkContainer;
	public GameObject Link;
	public tk2dUIItem CloseButton;
	public UIAnimator CloseButtonAnimator;
	public System.Action<Connect3BoovsBanner> OnHidden = delegate {};
	public Transform ButtonDot;

	Transform _cachedHandTransform;
	float _speed;
	HandState _handState;
	float _timeSpendWaiting;
	Color _originalColor;
	Color _activatedColor;
	float _originalLinkWidth;
	int _handLoopCounter;
	bool _closeButtonScaleStarted;

	/// <summary>
	/// Ellipse geometry in local units; _xLeft and _xRight are the ellipse's horizontal ends (25 -
	/// 101 = -76, 25 + 101 = 126).
	/// </summary>
	float _xCenter = 25f;
	float _yCenter = 18f;
	float _halfHeight = 36f;
	float _halfWidth = 101f;
	float _xLeft = -76f;
	float _xRight = 126f;

	void Awake()
	{
		_cachedHandTransform = Hand.transform;
		// At x = _xRight the ellipse height equals _yCenter, so the hand starts exactly on the
		// curve.
		_cachedHandTransform.localPosition = new Vector3(_xRight, _yCenter, -2f);

		_originalColor = Boov1.color;
		_activatedColor = new Color (0.4f, 0.9137f, 0.9255f);

		_speed = -800;

		// Full rendered width of the link at scale 1, used to turn a target width into an x scale.
		_originalLinkWidth = Link.GetComponent<Renderer> ().bounds.extents.x * 2f;

		SetState (HandState.CircularMoving);
	}

	void Update()
	{
		if (CloseButton.gameObject.activeSelf) {
			// Rotating -360/(1/deltaTime)/2 degrees per frame works out to 180 degrees per second,
			// clockwise.
			float frames = 1f / Time.deltaTime;
			ButtonDot.Rotate (Vector3.forward, -360f/frames/2);
		}



		switch (_handState) {

		case HandState.CircularMoving:

			// Awake's SetState makes the counter 1, so 2 means the second sweep has begun; the
			// flag keeps the coroutine from starting twice.
			if(_handLoopCounter == 2 && !_closeButtonScaleStarted)
			{
				_closeButtonScaleStarted = true;
				StartCoroutine ( ScaleCloseButton ());
			}

			MoveAroundEllipse ();
			break;

		case HandState.Paused:
			_timeSpendWaiting += Time.deltaTime;
			if (_timeSpendWaiting >= 0.25f) {
				SetState (HandState.Selecting);
			}
			break;

		case HandState.Selecting:
			MoveInStraightLine ();
			TraceInstructionsLink ();

			// A sprite lights up once the hand's x reaches the sprite's x.
			if (_cachedHandTransform.localPosition.x >= Boov2.transform.localPosition.x) {
				Boov2.color = _activatedColor;
			}

			if (_cachedHandTransform.localPosition.x >= Boov3.transform.localPosition.x) {
				Boov3.color = _activatedColor;
			}
			break;

		case HandState.Finished:
			_timeSpendWaiting += Time.deltaTime;
			if (_timeSpendWaiting >= 0.5f) {
				SetState (HandState.CircularMoving);
			}
			break;
		}
	}

	void Hide()
	{
		gameObject.SetActive (false);
		if (OnHidden != null) {
			OnHidden (this);
		}
	}

	void SetState(HandState newState)
	{
		_handState = newState;
		_timeSpendWaiting = 0;

		switch (newState) {

		case HandState.Paused:
			// The positive speed makes MoveInStraightLine travel right.
			_speed = 400;
			Boov1.color = _activatedColor;
			StartCoroutine (ScaleFirstBoov ());
			break;

		case HandState.Finished:
			_speed = -800;
			break;
		case HandState.CircularMoving:
			_handLoopCounter++;
			ResetInstructions ();
			break;
		}
	}

	IEnumerator ScaleFirstBoov()
	{
		float ratio = 0;
		Vector3 scaleVector = new Vector3 (1.1f, 1.1f, 1.1f);

		while (ratio < 1) {
			// Each half of the pulse takes 0.05 seconds; Lerp clamps the ratio once it passes 1.
			ratio += Time.deltaTime/(0.1f/2);
			Boov1.transform.localScale = Vector3.Lerp (Vector3.one, scaleVector, ratio);
			yield return null;
		}

		ratio = 0;
		while (ratio < 1) {
			ratio += Time.deltaTime/(0.1f/2);
			Boov1.transform.localScale = Vector3.Lerp (scaleVector, Vector3.one, ratio);
			yield return null;
		}
	}

	/// <summary>
	/// Grows from zero to 1.1 over 0.2 seconds, then settles to 1 over 0.1 seconds before handing
	/// off to the animator.
	/// </summary>
	IEnumerator ScaleCloseButton()
	{
		CloseButton.gameObject.SetActive (true);
		float ratio = 0;
		Vector3 scaleVector = new Vector3 (1.1f, 1.1f, 1.1f);

		while (ratio < 1) {
			ratio += Time.deltaTime/0.2f;
			CloseButton.transform.localScale = Vector3.Lerp (Vector3.zero, scaleVector, ratio);
			yield return null;
		}

		ratio = 0;
		while (ratio < 1) {
			ratio += Time.deltaTime/0.1f;
			CloseButton.transform.localScale = Vector3.Lerp (scaleVector, Vector3.one, ratio);
			yield return null;
		}
		CloseButtonAnimator.UpdateOriginalValues ();
		CloseButtonAnimator.EaseIn ();
	}

	void MoveAroundEllipse()
	{
		float xLocation = _cachedHandTransform.localPosition.x + _speed * Time.deltaTime;

		// Set to left bounds.
		if (xLocation < _xLeft) {
			xLocation = _xLeft;
			// Clamping x to the left end before computing y keeps the square root's argument from
			// going negative.
			SetState (HandState.Paused);
		}

		// Lower half of the ellipse: y = _yCenter - 36 * sqrt(1 - (x - 25)^2 / 101^2); at x = 25
		// that gives -18, at either end 18.
		float yLocation = -Mathf.Sqrt (_halfHeight * _halfHeight * (-((xLocation - _xCenter) * (xLocation - _xCenter)) / (_halfWidth * _halfWidth) + 1)) + _yCenter;
		_cachedHandTransform.localPosition = new Vector3 (xLocation, yLocation, -2);
	}

	void MoveInStraightLine()
	{
		float xLocation = _cachedHandTransform.localPosition.x + _speed * Time.deltaTime;

		if (xLocation > _xRight) {
			xLocation = _xRight;
			SetState (HandState.Finished);
		}

		_cachedHandTransform.localPosition = new Vector3 (xLocation, _yCenter, -2);
	}

	void TraceInstructionsLink()
	{
		// Width spans from the container to the hand, minus a 22-unit margin; dividing by the
		// original width gives the x scale.
		float newWidth =  Mathf.Abs (_cachedHandTransform.localPosition.x - LinkContainer.transform.localPosition.x) - 22;
		LinkContainer.transform.localScale = new Vector3 (newWidth/ _originalLinkWidth, 0.6f, 1);
	}

	void ResetInstructions()
	{
		Boov1.color = _originalColor;
		Boov2.color = _originalColor;
		Boov3.color = _originalColor;
		LinkContainer.transform.localScale = Vector3.one;
	}

}
