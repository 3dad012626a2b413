/// <summary>
/// Makes HoverParent bob while its View is shown. Awake subscribes to the View's shown and closing
/// events: showing saves the local position and adds an Animator that loads the HoverController
/// resource and runs on unscaled time, and closing restores that position and destroys the
/// Animator. Update disables the Animator while the left mouse button is held. LateUpdate scales
/// the animated position by Offset.
/// </summary>
public class HoveringEffect : UnityEngine.MonoBehaviour
{
	public UnityEngine.GameObject HoverParent;

	private UnityEngine.Animator _hoverAnimator;

	private View _view;

	public float Offset = 15f;

	private UnityEngine.Vector3 _startPosition;

	private bool _animating;

	private void Awake()
	{
		_view = GetComponent<View>();
		_view.OnShown += StartHovering;
		_view.OnClosing += StopHovering;
	}

	private void StartHovering(View view)
	{
		if (_hoverAnimator)
		{
			// Removing an existing Animator first puts the start position back, so a repeated show
			// does not save a mid-hover position as the new start.
			StopHovering(view);
		}
		_startPosition = HoverParent.transform.localPosition;
		_hoverAnimator = HoverParent.AddComponent<UnityEngine.Animator>();
		_hoverAnimator.runtimeAnimatorController = UnityEngine.Resources.Load("HoverController") as UnityEngine.RuntimeAnimatorController;
		_hoverAnimator.updateMode = UnityEngine.AnimatorUpdateMode.UnscaledTime;
		_animating = true;
	}

	private void StopHovering(View view)
	{
		HoverParent.transform.localPosition = _startPosition;
		_animating = false;
		UnityEngine.Object.Destroy(_hoverAnimator);
	}

	private void Update()
	{
		if (_hoverAnimator == null)
		{
			return;
		}
		if (UnityEngine.Input.GetMouseButton(0) && _hoverAnimator.enabled)
		{
			_hoverAnimator.enabled = false;
		}
		else if (!UnityEngine.Input.GetMouseButton(0) && !_hoverAnimator.enabled)
		{
			_hoverAnimator.enabled = true;
		}
	}

	private void LateUpdate()
	{
		if (_animating && _hoverAnimator.enabled)
		{
			// Runs after the Animator has written the position and treats that value as an offset
			// from the start, scaled by Offset/15; with the default Offset of 15 the factor is 1.
			HoverParent.transform.localPosition = _startPosition + HoverParent.transform.localPosition * (0.06666667f * Offset);
		}
	}
}
