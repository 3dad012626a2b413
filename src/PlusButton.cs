/*
 * Animates a plus button when it is clicked: the stroke sprites and the plus turn pink, the parent
 * container dips in scale and springs back, and the button turns by -90 degrees on z. Start caches
 * the sprites, colours, scale and rotation and hooks the click event. OnEnable restores the idle
 * look, but only after Start has captured it. The collider is off during the animation, which
 * blocks new clicks until it ends.
 */
using UnityEngine;
using System.Collections;

public class PlusButton : MonoBehaviour
{
	public GameObject ButtonStroke;
	public tk2dSprite Plus;
	public Transform ParentContainerTransform;

    private Transform _cachedTransform;

    private tk2dBaseSprite[] _Sprites;
	private Color32 _originalColor;
	private Color32 _pressedColor;
	private Vector3 _parentContainerInitialScale;
	private Vector3 _parentContainerFinalScale;
	private Vector3 _originalRotation;
	private bool _startDone = false;

	public void Start()
	{
        _cachedTransform = transform;

        _Sprites = ButtonStroke.GetComponentsInChildren<tk2dBaseSprite>();
		// The idle colour comes from the first child sprite, so ButtonStroke needs at least one
		// sprite.
		_originalColor = _Sprites[0].color;
		_pressedColor = new Color32(233, 90, 228, 255);
		tk2dUIItem tk2dButton = GetComponent<tk2dUIItem>();

		if(tk2dButton != null)
		{
			tk2dButton.OnClick += OnClickAnimation;
		}

		_parentContainerInitialScale = ParentContainerTransform.localScale;
		// The pressed size is 0.1 smaller on each axis, e.g. a scale of 1 dips to 0.9.
		_parentContainerFinalScale = _parentContainerInitialScale - new Vector3(0.1f, 0.1f, 0.1f);
        _originalRotation = _cachedTransform.localEulerAngles;
		_startDone = true;
	}

	public void OnEnable()
	{
		// OnEnable can run before Start on first activation, when nothing is cached yet; restoring
		// then would apply zero values.
		if(!_startDone) return;

        ParentContainerTransform.localScale = _parentContainerInitialScale;
        // Deactivation stops the coroutine midway, leaving the collider off and the pressed colour
        // on, so both are reset here.
        GetComponent<Collider>().enabled = true;
        _cachedTransform.localEulerAngles = _originalRotation;
		ChangeColor(_originalColor);
	}

	void OnClickAnimation()
	{
		StartCoroutine(ClickCoroutine());
	}

	IEnumerator ClickCoroutine()
	{
		GetComponent<Collider>().enabled = false;
		ChangeColor(_pressedColor);
		float fraction = 0;
		Vector3 endRotation = new Vector3(0, 0, _originalRotation.z - 90);

		while(fraction < 1) 
		{
			yield return null;
			// The whole animation lasts 0.4 s of scaled time. The first half shrinks and the
			// second half grows back: fraction 0.25 gives a factor of 0.5, halfway to the small
			// scale.
			fraction += Time.deltaTime / 0.4f;
			if(fraction < 0.5f)
			{
				ParentContainerTransform.localScale = Vector3.Lerp(_parentContainerInitialScale, _parentContainerFinalScale, fraction * 2);
			}
			else
			{
				ParentContainerTransform.localScale = Vector3.Lerp(_parentContainerFinalScale, _parentContainerInitialScale, (fraction - 0.5f) * 2);
			}
            _cachedTransform.localEulerAngles = Vector3.Lerp(_originalRotation, endRotation, fraction);
        }

        // The rotation snaps back once the loop ends, so the -90 turn is never kept.
        _cachedTransform.localEulerAngles = _originalRotation;
		ChangeColor(_originalColor);
		GetComponent<Collider>().enabled = true;
	}

	void ChangeColor(Color color)
	{
		foreach (tk2dBaseSprite spriteItem in _Sprites)
        {
			spriteItem.color = color;
        }

		Plus.color = color;
	}
}
