/*
 * Runs a horizontally scrolling carousel of items. Each frame, Update turns mouse presses on
 * DragCollider into drags with momentum, eases the current position toward a target position, and
 * shifts ItemContainer by the negative of the current position. UpdateSprites scales items by
 * their distance from that position, shows the names of items near the centre, and drives
 * LockedText with the centred item's description. Setting SelectedIndex moves the target to that
 * item's x and raises OnSelectedIndexChanged. A coroutine reveals an unlocked character by
 * blocking input, gliding slowly to it and playing effects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

public class Carousel : MonoBehaviour
{
	/// <summary>
	/// One frame of drag: the horizontal distance moved in local units and the frame's duration,
	/// kept so speed can be averaged over several frames.
	/// </summary>
	private struct FrameDeltaInfo
	{
		public float DeltaX;

		public float DeltaTime;

		public FrameDeltaInfo(float deltaX, float deltaTime)
		{
			this.DeltaX = deltaX;
			this.DeltaTime = deltaTime;
		}
	}

	/// <summary>
	/// Bases for Pow(ratio, deltaTime). At 60 fps, 1E-09 keeps about 71% of the gap to the target
	/// each frame (1E-09 left after one second). 0.01 keeps about 93% per frame, which gives the
	/// slower glide used during the unlock animation.
	/// </summary>
	private const float _kNormalLockingSpeedRatio = 1E-09f;

	private const float _kSlowLockingSpeedRatio = 0.01f;

	public GameObject ItemContainer;

	public CarouselItem[] Items;

	public Collider DragCollider;

	public CarouselLockedText LockedText;

	public float MinimumScale = 0.75f;

	private bool _touching;

	private Camera _uiCamera;

	private Transform _carouselTransform;

	private float _touchSpeed;

	private Vector3 _touchLastPosition;

	/// <summary>
	/// The current position is what is drawn and the target position is where it is heading; both
	/// are local x offsets that Update clamps to the scroll limits set in Awake.
	/// </summary>
	private float _currentPosition;

	private float _targetPosition;

	private int _selectedIndex;

	private float _itemWidth;

	private float _maximumScrollDistance;

	private float _minimumScrollDistance;

	private List<Carousel.FrameDeltaInfo> _touchLastDeltas = new List<Carousel.FrameDeltaInfo>(5);

	/// <summary>
	/// Starts at float.MinValue so that the first Update always sees movement and lays out the
	/// sprites.
	/// </summary>
	private float _lastPosition = float.MinValue;

	private float _lockingSpeedRatio = _kNormalLockingSpeedRatio;

	/// <summary>
	/// -1 means no description is shown, so the next centred item always updates LockedText.
	/// </summary>
	private int _lastIndexDescriptionTextShown = -1;

	/// <summary>
	/// Starts as an empty handler so that the SelectedIndex setter can invoke it without a null
	/// check.
	/// </summary>
	private Action<int> _onSelectedIndexChanged = delegate(int _)
	{
	};

	public event Action<int> OnSelectedIndexChanged
	{
		// Lock-free add: CompareExchange stores the combined delegate only if the field still
		// holds the value that was read; otherwise the loop retries with the newer value, so
		// concurrent subscriptions are not lost.
		add
		{
			Action<int> current = this._onSelectedIndexChanged;
			Action<int> expected;
			do
			{
				expected = current;
				current = Interlocked.CompareExchange<Action<int>>(ref this._onSelectedIndexChanged, (Action<int>)Delegate.Combine(expected, value), current);
			}
			while (current != expected);
		}
		remove
		{
			Action<int> current = this._onSelectedIndexChanged;
			Action<int> expected;
			do
			{
				expected = current;
				current = Interlocked.CompareExchange<Action<int>>(ref this._onSelectedIndexChanged, (Action<int>)Delegate.Remove(expected, value), current);
			}
			while (current != expected);
		}
	}

	public bool IsShowingCharacterUnlockAnimation
	{
		get;
		protected set;
	}

	public int SelectedIndex
	{
		get
		{
			return this._selectedIndex;
		}
		// Only a changed value moves the target and raises the event, and the value must index
		// Items. Update then eases the current position toward the new target.
		set
		{
			if (value != this._selectedIndex)
			{
				this._selectedIndex = value;
				this._targetPosition = this.Items[this._selectedIndex].CachedTransform.localPosition.x;
				this._onSelectedIndexChanged(value);
			}
		}
	}

	/// <summary>
	/// Jumps to the selected item with no easing. Syncing _lastPosition stops the next Update from
	/// laying out the sprites again, and the forced UpdateSprites refreshes scales, names and the
	/// description even where a scale did not change.
	/// </summary>
	public void MoveToSelectedIndexInstantly()
	{
		this._targetPosition = this.Items[this._selectedIndex].CachedTransform.localPosition.x;
		this._currentPosition = this._targetPosition;
		this._lastPosition = this._currentPosition;
		this.ItemContainer.transform.localPosition = new Vector3(-this._currentPosition, 0f, 0f);
		this.UpdateSprites(true);
	}

	private void Awake()
	{
		this._uiCamera = ViewManager.Instance.Camera;
		this._carouselTransform = base.transform;
		// Every item is treated as being as wide as the first item's icon; this width sets the
		// scroll margins and the scaling falloff in UpdateSprites.
		this._itemWidth = this.Items[0].Icon.GetBounds().size.x;
		this.IsShowingCharacterUnlockAnimation = false;
		float halfItemWidth = this._itemWidth * 0.5f;
		this._maximumScrollDistance = this.Items[this.Items.Length - 1].CachedTransform.localPosition.x + halfItemWidth;
		this._minimumScrollDistance = -halfItemWidth;
		for (int i = 0; i < this.Items.Length; i++)
		{
			this.Items[i].CachedTransform.localScale = new Vector3(this.MinimumScale, this.MinimumScale, this.MinimumScale);
			this.Items[i].CachedNameGameObject.SetActive(false);
		}
	}

	private void Start()
	{
		base.enabled = true;
	}

	private void Update()
	{
		// Frame-rate independent easing weight, meaning the share of the remaining gap kept this
		// frame; for example, Pow(1E-09, 0.0167) is about 0.71.
		float easingFactor = Mathf.Pow(this._lockingSpeedRatio, Time.deltaTime);
		Vector3 mousePosition = Input.mousePosition;
		// A press starts a drag only if some hit of the ray from the UI camera is DragCollider.
		// The delta history is cleared so that an earlier drag's speed is not averaged in.
		if (!this._touching && this.DragCollider.enabled && Input.GetMouseButtonDown(0))
		{
			RaycastHit[] hits = Physics.RaycastAll(this._uiCamera.ScreenPointToRay(mousePosition));
			for (int i = 0; i < hits.Length; i++)
			{
				RaycastHit raycastHit = hits[i];
				if (raycastHit.collider == this.DragCollider)
				{
					this._touching = true;
					this._touchLastDeltas.Clear();
					this._touchLastPosition = this.ConvertTouchPositionToLocalPosition(mousePosition);
					break;
				}
			}
		}
		else if (this.DragCollider.enabled && Input.GetMouseButton(0) && this._touching)
		{
			mousePosition = this.ConvertTouchPositionToLocalPosition(mousePosition);
			// Moving the pointer left gives a positive deltaX and raises the position, while the
			// container sits at -position, so the items follow the pointer.
			float deltaX = this._touchLastPosition.x - mousePosition.x;
			this.AddFrameDeltaInfo(deltaX);
			this._touchSpeed = this.GetAverageSpeed();
			this._targetPosition += deltaX;
			// Making current equal to target turns the easing below into a no-op, so the carousel
			// tracks the pointer without lag while dragging.
			this._currentPosition = this._targetPosition;
			this._touchLastPosition = mousePosition;
		}
		else
		{
			if (this.DragCollider.enabled && Input.GetMouseButtonUp(0))
			{
				this._touching = false;
				// On release, the item nearest the current position is selected, but momentum can
				// still carry the target on before snapping starts.
				this.SelectedIndex = this.GetIndexFromPosition(this._currentPosition);
			}
			// Momentum decays by a fixed 3 units per frame, not per second, and drops to zero
			// rather than changing sign. For example, a speed of 10 becomes 7, then 4, then 1,
			// then 0.
			float deceleration = 3f * Mathf.Sign(this._touchSpeed);
			if (Mathf.Abs(this._touchSpeed) < Mathf.Abs(deceleration))
			{
				this._touchSpeed = 0f;
			}
			else
			{
				this._touchSpeed -= deceleration;
			}
			this._targetPosition += this._touchSpeed * Time.deltaTime;
			// The target eases toward the selected item's x only once speed is below 0.6, so a
			// flick coasts before it locks.
			if (Mathf.Abs(this._touchSpeed) < 0.6f)
			{
				this._targetPosition = this._targetPosition * easingFactor + this.Items[this._selectedIndex].CachedTransform.localPosition.x * (1f - easingFactor);
			}
		}
		this._targetPosition = Mathf.Clamp(this._targetPosition, this._minimumScrollDistance, this._maximumScrollDistance);
		this._currentPosition = this._currentPosition * easingFactor + this._targetPosition * (1f - easingFactor);
		this._currentPosition = Mathf.Clamp(this._currentPosition, this._minimumScrollDistance, this._maximumScrollDistance);
		// The sprites and container are touched only when the position moved by more than 0.0001,
		// so a settled carousel does no per-item work.
		if (Mathf.Abs(this._lastPosition - this._currentPosition) > 0.0001f)
		{
			this.UpdateSprites(false);
			this.ItemContainer.transform.localPosition = new Vector3(-this._currentPosition, 0f, 0f);
		}
		this._lastPosition = this._currentPosition;
	}

	public void ShowCharacterUnlockAnimation(string characterId, bool popupReady = false)
	{
		HomePlayerProfile.Progression.CharacterToForce = string.Empty;
		base.StartCoroutine(this.CoroutineCharacterUnlockAnimation(characterId, popupReady));
	}

	/// <summary>
	/// Only CharacterCarouselItem entries can match; -1 means no item has that id.
	/// </summary>
	public int GetIndexFromCharacterId(string id)
	{
		for (int i = 0; i < this.Items.Length; i++)
		{
			CharacterCarouselItem characterCarouselItem = this.Items[i] as CharacterCarouselItem;
			if (characterCarouselItem != null && characterCarouselItem.CharacterId == id)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// DragCollider stays disabled for the whole reveal. Without popupReady, it waits a second,
	/// glides at the slow ratio to the character and waits another second; popupReady skips both
	/// waits. When the lock effect ends, normal easing returns and a forced sprite update refreshes
	/// the description. Both effects are destroyed only after the reveal effect also finishes.
	/// </summary>
	private IEnumerator CoroutineCharacterUnlockAnimation(string characterId, bool popupReady = false)
	{
		this.IsShowingCharacterUnlockAnimation = true;
		int index = this.GetIndexFromCharacterId(characterId);
		this.DragCollider.enabled = false;
		if (!popupReady)
		{
			yield return new WaitForSeconds(1f);
		}
		this._lockingSpeedRatio = _kSlowLockingSpeedRatio;
		this.SelectedIndex = index;
		if (!popupReady)
		{
			yield return new WaitForSeconds(1f);
		}
		FXHelper.Effect fx = FXHelper.Instance.GetOrCreateEffect("CharacterReveal", false);
		fx.CachedTransform.parent = this.Items[index].CachedTransform;
		fx.CachedTransform.localPosition = Vector3.zero;
		fx.Fx.Play();
		FXHelper.Effect fxLock = FXHelper.Instance.GetOrCreateEffect("LockReveal", false);
		fxLock.CachedTransform.parent = this.Items[index].LockIcon.transform;
		fxLock.CachedTransform.localPosition = Vector3.zero;
		fxLock.Fx.Play();
		while (fxLock.Fx.isPlaying)
		{
			yield return null;
		}
		this._lockingSpeedRatio = _kNormalLockingSpeedRatio;
		this.Items[index].UpdateLockIcon();
		this.UpdateSprites(true);
		while (fx.Fx.isPlaying)
		{
			yield return null;
		}
		UnityEngine.Object.Destroy(fx.CachedGameObject);
		UnityEngine.Object.Destroy(fxLock.CachedGameObject);
		this.DragCollider.enabled = true;
		this.IsShowingCharacterUnlockAnimation = false;
		yield break;
	}

	/// <summary>
	/// Maps a screen point through the UI camera into world space and then into the carousel's
	/// local space, so drag distances use the same units as positions.
	/// </summary>
	private Vector3 ConvertTouchPositionToLocalPosition(Vector3 touchPosition)
	{
		touchPosition = this._uiCamera.ScreenToWorldPoint(touchPosition);
		touchPosition = this._carouselTransform.worldToLocalMatrix.MultiplyPoint(touchPosition);
		return touchPosition;
	}

	/// <summary>
	/// Pairs each drag delta with its frame time for GetAverageSpeed, keeping at most five frames.
	/// </summary>
	private void AddFrameDeltaInfo(float deltaX)
	{
		// Once full, the oldest delta makes room for the newest.
		if (this._touchLastDeltas.Count == 5)
		{
			this._touchLastDeltas.RemoveAt(0);
		}
		this._touchLastDeltas.Add(new Carousel.FrameDeltaInfo(deltaX, Time.deltaTime));
	}

	/// <summary>
	/// Returns the item whose x is nearest to position and expects items ordered by ascending x.
	/// For example, with items at 0, 2 and 4, position 2.7 first falls below x at index 2, and
	/// distances of 1.3 against 0.7 give index 1. A tie picks the lower index, and positions past
	/// either end give the first or last item.
	/// </summary>
	private int GetIndexFromPosition(float position)
	{
		for (int i = 0; i < this.Items.Length; i++)
		{
			float x = this.Items[i].CachedTransform.localPosition.x;
			if (i == 0 && position <= x)
			{
				return i;
			}
			if (i == this.Items.Length - 1 && position >= x)
			{
				return i;
			}
			if (position < x)
			{
				float previousX = this.Items[i - 1].CachedTransform.localPosition.x;
				float distance = Mathf.Abs(x - position);
				float previousDistance = Mathf.Abs(previousX - position);
				if (distance < previousDistance)
				{
					return i;
				}
				return i - 1;
			}
		}
		return 0;
	}

	/// <summary>
	/// Speed is total distance over total time across the kept frames, in local units per second;
	/// for example, five frames of 0.1 over 0.02 s each give 0.5 / 0.1 = 5.
	/// </summary>
	private float GetAverageSpeed()
	{
		if (this._touchLastDeltas.Count == 0)
		{
			return 0f;
		}
		float pos = 0f;
		float time = 0f;
		this._touchLastDeltas.ForEach(delegate(Carousel.FrameDeltaInfo a)
		{
			pos += a.DeltaX;
			time += a.DeltaTime;
		});
		return pos / time;
	}

	private void UpdateSprites(bool force = false)
	{
		// Scale falls linearly from 1 at the centre to MinimumScale at three quarters of an item
		// width, and Lerp clamps beyond that. For example, a width of 2 and a distance of 0.3 give
		// t = 0.2 and a scale of 0.95 when MinimumScale is 0.75.
		float minimumScaleDistance = this._itemWidth * 0.75f;
		// While dragging, the description is hidden and forgotten so that it shows again after
		// release.
		if (this._touching)
		{
			this.LockedText.EaseOut();
			this._lastIndexDescriptionTextShown = -1;
		}
		int centredIndex = -1;
		for (int i = 0; i < this.Items.Length; i++)
		{
			Transform cachedTransform = this.Items[i].CachedTransform;
			float distance = Mathf.Abs(this._currentPosition - cachedTransform.localPosition.x);
			float scale = Mathf.Lerp(1f, this.MinimumScale, distance / minimumScaleDistance);
			// Unforced calls skip items whose scale did not change, so a centred item is detected
			// only in a frame where its scale changed.
			if (cachedTransform.localScale.x != scale || force)
			{
				cachedTransform.localScale = new Vector3(scale, scale, scale);
				// Names show from scale 0.9 up, and the item moves to z -0.5; at exactly 0.9 both
				// tests hold their current state, so nothing changes.
				if (scale >= 0.9f && !this.Items[i].CachedNameGameObject.activeSelf)
				{
					this.Items[i].CachedNameGameObject.SetActive(true);
					cachedTransform.localPosition = new Vector3(cachedTransform.localPosition.x, cachedTransform.localPosition.y, -0.5f);
				}
				else if (scale <= 0.9f && this.Items[i].CachedNameGameObject.activeSelf)
				{
					this.Items[i].CachedNameGameObject.SetActive(false);
					cachedTransform.localPosition = new Vector3(cachedTransform.localPosition.x, cachedTransform.localPosition.y, 0f);
				}
				// An item counts as centred at scale 0.99 or more, which is a distance of 0.06 for
				// width 2, and only when not dragging.
				if (scale >= 0.99f && !this._touching)
				{
					centredIndex = i;
				}
			}
		}
		// A forced call with no centred item hides the text until an item is centred.
		if ((centredIndex >= 0 && centredIndex != this._lastIndexDescriptionTextShown) || force)
		{
			this._lastIndexDescriptionTextShown = centredIndex;
			string descriptionText = centredIndex >= 0 ? this.Items[centredIndex].GetDescriptionText() : null;
			if (!string.IsNullOrEmpty(descriptionText))
			{
				this.LockedText.LockedTextMesh.text = descriptionText;
				this.LockedText.EaseIn();
			}
			else
			{
				this.LockedText.EaseOut();
			}
		}
	}

	/// <summary>
	/// Hides the text and resets tracking, so the next centred item shows its description again and
	/// the next Update redraws unless the position is already 0.
	/// </summary>
	private void OnDisable()
	{
		this.LockedText.Hide();
		this._lastIndexDescriptionTextShown = -1;
		this._lastPosition = 0f;
	}
}
