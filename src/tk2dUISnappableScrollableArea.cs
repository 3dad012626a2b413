/*
 * Scrolls a content container along one axis inside a fixed visible area by turning a 0–1 scroll
 * percent into a content offset of (contentLength − visibleAreaLength) × percent. Input comes from
 * scrollbar events, presses on the background item (drag with rubber-banding and coasting), and
 * the mouse wheel while hovering. Per-frame motion runs in BackgroundOverUpdate, which is
 * subscribed to the UI manager's input update only while a press, swipe or snap is active, and
 * which unsubscribes itself once the content settles. With snapping on, a release eases the
 * content to a layout item picked by the closest or next/previous rule and then raises the snap
 * events. Content and visible lengths can be fed from layout callbacks, and changing either
 * rescales the percent so the absolute offset stays put.
 */
using UnityEngine;

/// <summary>
/// UI Scroll Area
/// Helper class for making a scrollable area.
/// </summary>
[AddComponentMenu("2D Toolkit/UI/tk2dUISnappableScrollableArea")]
[ExecuteInEditMode]
public class tk2dUISnappableScrollableArea : MonoBehaviour 
{
	/// <summary>
	/// Axes of scroll.
	/// </summary>
    public enum Axes
    {
        /// <summary>
        /// With XAxis the X offset is negated by ContentContainerOffset, so a growing percent moves
        /// the content to the left; with YAxis a growing percent moves it up.
        /// </summary>
        XAxis = 0,
        YAxis = 1,
    };

	/// <summary>
	/// ClosestItem picks the item whose target offset lies nearest to where the drag left the
	/// content; NextPreviousItem steps one index from the current snapped item in the direction of
	/// the drag.
	/// </summary>
	public enum SnapMethod
	{
		ClosestItem = 0,
		NextPreviousItem = 1,
	}

	/// <summary>
	/// Chooses which part of an item GetUILayoutItemDestPosition lines up with the view: the item's
	/// origin at the view start, its centre at the view centre, or its far edge at the view's far
	/// edge.
	/// </summary>
	public enum SnapAnchor
	{
		LeftTop = 0,
		Middle = 1,
		RightBottom = 2,
	}

    /// <summary>
    /// Distance along the scroll axis, in this object's local units, that a press must move before
    /// it becomes a swipe; smaller moves leave presses on child items alone.
    /// </summary>
    private const float SWIPE_SCROLLING_FIRST_SCROLL_THRESHOLD = 0.02f;
    /// <summary>
    /// Share of the full range moved per wheel notch when there is no scrollbar and no snapping;
    /// for example, one notch down from Value 0.5 gives 0.6.
    /// </summary>
    private const float WITHOUT_SCROLLBAR_FIXED_SCROLL_WHEEL_PERCENT = 0.1f;

	/// <summary>
	/// OnEnable forces this back to false when no content layout container is attached, because the
	/// snap targets are read from that container's items.
	/// </summary>
	public bool allowSnapping = false;
	public SnapMethod snapMethod = SnapMethod.ClosestItem;
	public SnapAnchor snapAnchor = SnapAnchor.LeftTop;

	/// <summary>
	/// Index into contentLayoutContainer.layoutItems of the current or pending snap target; the
	/// snap routines clamp it to 0..ItemCount−1 whenever they set it.
	/// </summary>
	public int snappedUILayoutItemIndex = 0;
	private tk2dUILayoutItem UILayoutItemToSnap = null;
	/// <summary>
	/// Set once a target has been chosen and kept until the content arrives, so
	/// BackgroundOverUpdate does not pick a new target on every frame.
	/// </summary>
	private bool isSnapInProgress = false;
	/// <summary>
	/// Target content offset along the scroll axis, in the same units as ContentContainerOffset, as
	/// returned by GetUILayoutItemDestPosition.
	/// </summary>
	private float snappedItemDestLocalPosition = 0;
	/// <summary>
	/// Index last reported through the snap events; a finished snap raises them only when it lands
	/// on an index different from this one.
	/// </summary>
	private int snappedOldUILayoutItemIndex = 0;

    //events
	/// <summary>
	/// OnSnapUILayoutItemChanged will be called when the snapped UILayout item is changed.
	/// </summary>
	public event System.Action<tk2dUISnappableScrollableArea> OnSnapUILayoutItemChanged;
	/// <summary>
	/// OnSnappedUIItem will be called when scrolling area is successfully snapped.
	/// </summary>
	public event System.Action<tk2dUILayoutItem> OnSnappedUIItem;
	/// <summary>
	/// OnScroll will be called whenever the scrollable area gets scrolled.
	/// </summary>
    public event System.Action<tk2dUISnappableScrollableArea> OnScroll;

    //public vars
	/// <summary>
	/// GameObject the contains the scrollable content.
	/// The Y pivot position should be at the center of the content.
	/// </summary>
    public GameObject contentContainer;
	/// <summary>
	/// If scroll bar is attached use this to reference it.
	/// </summary>
    public tk2dUIScrollbar scrollBar;
	
	/// <summary>
	/// Attach a UIItem if you want this to be draggable.
	/// </summary>
    public tk2dUIItem backgroundUIItem;

	/// <summary>
	/// Attach a tk2dUILayout if you want this to be resizable.
	/// </summary>
    [SerializeField]
    [HideInInspector]
    tk2dUILayout backgroundLayoutItem = null;
    /// <summary>
    /// Gets and sets the Background Layout Item.
    /// </summary>
    public tk2dUILayout BackgroundLayoutItem
    {
        get { return backgroundLayoutItem; }
        set
        {
            // Rewiring happens only on a real change, so assigning the same layout twice does not
            // add LayoutReshaped a second time.
            if (backgroundLayoutItem != value)
            {
                if (backgroundLayoutItem != null)
                {
                    backgroundLayoutItem.OnReshape -= LayoutReshaped;
                }

                backgroundLayoutItem = value;

                if (backgroundLayoutItem != null)
                {
                    backgroundLayoutItem.OnReshape += LayoutReshaped;
                }
            }
        }
    }

	/// <summary>
	/// Attach a tk2dUILayoutContainer if contentContainer has one since
	/// it must been content length updated each time the content is changing.
	/// </summary>
    [SerializeField]
    [HideInInspector]
    tk2dUILayoutContainer contentLayoutContainer = null;
    /// <summary>
    /// Gets and sets the Content Layout Container.
    /// </summary>
    public tk2dUILayoutContainer ContentLayoutContainer
    {
        get { return contentLayoutContainer; }
        set
        {
            // Same pattern as BackgroundLayoutItem: the handler moves from the old container to
            // the new one, and an unchanged assignment does nothing.
            if (contentLayoutContainer != value)
            {
                if (contentLayoutContainer != null)
                {
                    contentLayoutContainer.OnChangeContent -= ContentLayoutChangeCallback;
                }

                contentLayoutContainer = value;

                if (contentLayoutContainer != null)
                {
                    contentLayoutContainer.OnChangeContent += ContentLayoutChangeCallback;
                }
            }
        }
    }

	/// <summary>
	/// SendMessage target GameObject.
	/// </summary>
    public GameObject SendMessageTarget 
    {
        // The target is stored on the background UI item. Without one, reads return null and
        // writes are dropped, so TargetOnScrollCallback never sends.
        get
        {
            if (backgroundUIItem != null)
            {
                return backgroundUIItem.sendMessageTarget;
            }
            else
            {
                return null;
            }
        }
        set
        {
            if (backgroundUIItem != null && backgroundUIItem.sendMessageTarget != value)
            {
                backgroundUIItem.sendMessageTarget = value;
            }
        }
    }

	/// <summary>
	/// SendMessage method name for when scrollabel area is scrolled.
	/// </summary>
    public string SendMessageOnScrollMethodName = string.Empty;

	/// <summary>
	/// Axes of scroll.
	/// </summary>
    public Axes scrollAxes = Axes.YAxis;

	/// <summary>
	/// Enables swipe scrolling.
	/// </summary>
    public bool allowSwipeScrolling = true;
	/// <summary>
	/// Enables scroll wheel.
	/// </summary>
    public bool allowScrollWheel = true;

	/// <summary>
	/// Gets and sets scroll area content length.
	/// </summary>
    public float ContentLength
    {
        get { return contentLength; }
        // Both setters route through ContentLengthVisibleAreaLengthChange, which rescales the
        // percent so the content keeps its current absolute offset.
        set { ContentLengthVisibleAreaLengthChange(contentLength, value, visibleAreaLength, visibleAreaLength); }
    }
    /// <summary>
    /// Gets and sets scroll area visible area length.
    /// </summary>
    public float VisibleAreaLength
    {
        get { return visibleAreaLength; }
        set { ContentLengthVisibleAreaLengthChange(contentLength, contentLength, visibleAreaLength, value); }
    }

    [SerializeField]
    float contentLength = 1.0f; //To prevent divide by 0

    [SerializeField]
    float visibleAreaLength = 1.0f; //To prevent divide by 0

    /// <summary>
    /// Measures the content length.
    /// Useful when you want a recalculating the content length.
    /// @note it requires content container object to have MeshFilter attached.
    /// </summary>
    /// <returns>
	/// The content length.
    /// </returns>
	public float MeasureContentLength()
	{
		Vector3 minDefault = new Vector3(float.MinValue, float.MinValue, float.MinValue);
		Vector3 maxDefault = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
		// Slot 0 holds the running minimum and starts at MaxValue, and slot 1 holds the running
		// maximum and starts at MinValue, so the first corner found replaces both.
		Vector3[] minMax = new Vector3[2] { maxDefault, minDefault };

		Transform containerTransform = contentContainer.transform;
		GetRendererBoundsInChildren(containerTransform.worldToLocalMatrix, minMax, containerTransform);

		// If no mesh was found in the hierarchy, both slots still hold their seeds, which is
		// caught here.
		if (minMax[0] != maxDefault && minMax[1] != minDefault)
		{
			// The container's pivot always counts as content, so content lying wholly on one side
			// still measures from 0; for example, Y bounds from −10 to −2 become −10..0, giving a
			// length of 10.
			minMax[0] = Vector3.Min(minMax[0], Vector3.zero);
			minMax[1] = Vector3.Max(minMax[1], Vector3.zero);

			return (scrollAxes == Axes.YAxis ? (minMax[1].y - minMax[0].y) : (minMax[1].x - minMax[0].x));
		}
		else
		{
			Debug.LogError("Unable to measure content length");
			// The fallback is shorter than the view, so if it is assigned to ContentLength, the
			// area does not scroll and the scrollbar is hidden.
			return (this.VisibleAreaLength * 0.9f);
		}
	}

    void OnEnable()
    {
        if (scrollBar != null)
        {
            scrollBar.OnScroll += ScrollBarMove;
        }
        if (backgroundUIItem != null)
        {
            backgroundUIItem.OnDown += BackgroundButtonDown;
            backgroundUIItem.OnRelease += BackgroundButtonRelease;
            backgroundUIItem.OnHoverOver += BackgroundButtonHoverOver;
            backgroundUIItem.OnHoverOut += BackgroundButtonHoverOut;
        }
        if (backgroundLayoutItem != null)
        {
            backgroundLayoutItem.OnReshape += LayoutReshaped;
        }
        if (contentLayoutContainer != null)
        {
            contentLayoutContainer.OnChangeContent += ContentLayoutChangeCallback;
        }

        // Snapping needs the container's items, so it is switched off for good when none is
        // attached at enable time.
        if (allowSnapping && contentLayoutContainer == null)
        {
            allowSnapping = false;
        }
    }

    void OnDisable()
    {
        if (scrollBar != null)
        {
            scrollBar.OnScroll -= ScrollBarMove;
        }
        if (backgroundUIItem != null)
        {
            backgroundUIItem.OnDown -= BackgroundButtonDown;
            backgroundUIItem.OnRelease -= BackgroundButtonRelease;
            backgroundUIItem.OnHoverOver -= BackgroundButtonHoverOver;
            backgroundUIItem.OnHoverOut -= BackgroundButtonHoverOut;
        }
        // Manager subscriptions were added only while these flags were set, so the flags decide
        // what gets removed. The flags are cleared either way, so a later enable starts with no
        // pending hover, press or swipe.
        if (isBackgroundButtonOver)
        {
            if (tk2dUIManager.Instance__NoCreate != null)
            {
                tk2dUIManager.Instance.OnScrollWheelChange -= BackgroundHoverOverScrollWheelChange;
            }
            isBackgroundButtonOver = false;
        }
        if (isBackgroundButtonDown || isSwipeScrollingInProgress)
        {
            if (tk2dUIManager.Instance__NoCreate != null)
            {
                tk2dUIManager.Instance.OnInputUpdate -= BackgroundOverUpdate;
            }
            isBackgroundButtonDown = false;
            isSwipeScrollingInProgress = false;
        }
        if (backgroundLayoutItem != null)
        {
            backgroundLayoutItem.OnReshape -= LayoutReshaped;
        }
        if (contentLayoutContainer != null)
        {
            contentLayoutContainer.OnChangeContent -= ContentLayoutChangeCallback;
        }
        // Clearing the fling velocity stops a re-enabled area from resuming an old coast.
        swipeCurrVelocity = 0.0f;
    }
    /// @cond 
    void Start() {
        // Shows or hides the scrollbar from the serialized lengths before the first frame.
        UpdateScrollbarActiveState();
    }
    /// <summary>
    /// A positive wheel change moves toward the start (a lower percent) and a negative one toward
    /// the end. With snapping, a notch steps one item, and GoToUILayoutItemIndex clamps the index
    /// at both ends.
    /// </summary>
    void BackgroundHoverOverScrollWheelChange(float mouseWheelChange)
    {
        if (mouseWheelChange > 0)
		{
			if (allowSnapping)
			{
				// With snapping on, a notch eases to the previous item. The plain step is left out,
				// since setting Value would cancel the snap that was just started.
				GoToUILayoutItemIndex(snappedUILayoutItemIndex - 1);
			}
			else if (scrollBar)
			{
				scrollBar.ScrollUpFixed();
			}
			else
			{
				Value -= WITHOUT_SCROLLBAR_FIXED_SCROLL_WHEEL_PERCENT;
			}
        }
        else if (mouseWheelChange < 0)
		{
			if (allowSnapping)
			{
				GoToUILayoutItemIndex(snappedUILayoutItemIndex + 1);
			}
			else if (scrollBar)
			{
				scrollBar.ScrollDownFixed();
			}
			else
			{
				Value += WITHOUT_SCROLLBAR_FIXED_SCROLL_WHEEL_PERCENT;
			}
        }
    }
    /// <summary>
    /// Scrollbar drags go through the Value setter, so OnScroll and SendMessage fire. Ending the
    /// swipe and the press here stops background dragging from fighting the scrollbar.
    /// </summary>
    void ScrollBarMove(tk2dUIScrollbar scrollBar)
    {
        Value = scrollBar.Value;
        isSwipeScrollingInProgress = false;
        if (isBackgroundButtonDown)
        {
            BackgroundButtonRelease();
        }
    }
    /// <summary>
    /// The X component is negated both ways so a larger offset always means further along the
    /// scroll: offset.x 5 places the content at local x −5, and offset.y 5 places it at local y 5.
    /// </summary>
    private Vector3 ContentContainerOffset
    {
        get
        {
            return Vector3.Scale(new Vector3(-1.0f, 1.0f, 1.0f), contentContainer.transform.localPosition);
        }
        set
        {
            contentContainer.transform.localPosition = Vector3.Scale(new Vector3(-1.0f, 1.0f, 1.0f), value);
        }
    }
    /// <summary>
    /// Gets and sets scroll position by percentage.
    /// A setter will fire a scroll event.
    /// </summary>
    public float Value
    {
        get
        {
            // While a drag pulls past either end or bounces back, percent can leave 0..1; the
            // getter clamps it for readers.
            return Mathf.Clamp01(percent);
        }
        set
        {
			value = Mathf.Clamp(value, 0.0f, 1.0f);

			// Events and drag cancellation run only on a real change. Scrollbar sync and content
			// positioning below run even when nothing changed, so reassigning Value reapplies the
			// position.
			if (value != percent)
			{
				UnpressAllUIItemChildren();

				percent = value;

				if (OnScroll != null)
				{
					OnScroll(this);
				}

				// A change made in code cancels a drag, a fling or a running snap by unsubscribing
				// the per-frame update, so the content stays where it was set.
				if (isBackgroundButtonDown || isSwipeScrollingInProgress)
				{
					if (tk2dUIManager.Instance__NoCreate != null)
					{
						tk2dUIManager.Instance.OnInputUpdate -= BackgroundOverUpdate;
					}
					isBackgroundButtonDown = false;
					isSwipeScrollingInProgress = false;
                }
				TargetOnScrollCallback();
			}

			if (scrollBar != null)
			{
				scrollBar.SetScrollPercentWithoutEvent(percent);
			}

            SetContentPosition();
        }
    }
	private float percent = 0.0f; //0~1

    /// <summary>
    /// Sets scroll position by percentage.
    /// Other than the setter, an event is not fired.
    /// </summary>
    public void SetScrollPercentWithoutEvent(float newScrollPercent)
    {
        // Unlike the setter, this does not stop a running swipe or snap; their next update moves
        // the content toward their own destination again.
        percent = Mathf.Clamp(newScrollPercent, 0.0f, 1.0f);
        UnpressAllUIItemChildren();
        if (scrollBar != null)
        {
            scrollBar.SetScrollPercentWithoutEvent(percent);
        }
        SetContentPosition();
    }

    private void SetContentPosition()
    {
        Vector3 oldOffset = ContentContainerOffset;
        // Offset is the scrollable range times Value; for example, content 30, view 10 and Value
        // 0.25 give 5. When the content is shorter than the view, the negative range is clamped to
        // 0 and the content stays at its start. Only the component on the scroll axis is replaced.
        float newOffset = (contentLength - visibleAreaLength) * Value;
        if (newOffset < 0)
        {
            newOffset = 0;
        }
        if (scrollAxes == Axes.XAxis)
        {
            oldOffset.x = newOffset;
        }
        else if (scrollAxes == Axes.YAxis)
        {
            oldOffset.y = newOffset;
        }
        ContentContainerOffset = oldOffset;
    }

    /// <summary>
    /// Starts tracking only when swiping is allowed and there is something to scroll. The per-frame
    /// update is added only if no press, fling or snap already has it, which avoids a double
    /// subscription. The press point and content offset are stored so later frames work from deltas
    /// against them.
    /// </summary>
    void BackgroundButtonDown()
    {
        if (allowSwipeScrolling)
        {
            if (contentLength > visibleAreaLength)
            {
                if (!isBackgroundButtonDown && !isSwipeScrollingInProgress)
                {
                    tk2dUIManager.Instance.OnInputUpdate += BackgroundOverUpdate;
                }
                // The touch point is taken into this object's local space, so drag deltas can be
                // added directly to the content offset.
                swipeScrollingPressDownStartLocalPos = transform.InverseTransformPoint(CalculateClickWorldPos(backgroundUIItem));
                swipePrevScrollingContentPressLocalPos = swipeScrollingPressDownStartLocalPos;
                swipeScrollingContentStartLocalPos = ContentContainerOffset;
                swipeScrollingContentDestLocalPos = swipeScrollingContentStartLocalPos;
                isBackgroundButtonDown = true;
                swipeCurrVelocity = 0.0f;
                // A press stops a snap that is still running, so the release picks a new target.
                isSnapInProgress = false;
            }
        }
    }
    Vector3 swipeScrollingPressDownStartLocalPos = Vector3.zero;
    Vector3 swipeScrollingContentStartLocalPos = Vector3.zero;
    /// <summary>
    /// Destination the per-frame update writes into ContentContainerOffset; during a drag it is
    /// rebuilt each frame from the start offset plus the press delta.
    /// </summary>
    Vector3 swipeScrollingContentDestLocalPos = Vector3.zero;
    Vector3 swipePrevScrollingContentPressLocalPos = Vector3.zero;
	
    /// <summary>
    /// Runs each input frame while subscribed. While held, the content follows the press, with
    /// resistance past either end. After release it either eases to a snap target, or springs back
    /// to the crossed bound, or coasts with decaying velocity, and it unsubscribes once it has
    /// settled. Percent comes from the destination offset, and the content moves and events fire
    /// only when that percent changes.
    /// </summary>
    void BackgroundOverUpdate()
    {
        if (isBackgroundButtonDown)
        {
            UpdateSwipeScrollDestintationPosition();
        }
        if (isSwipeScrollingInProgress)
        {
			float newPercent = percent;
			float destLocalPos = 0.0f;

			if (scrollAxes == Axes.XAxis)
            {
				destLocalPos = swipeScrollingContentDestLocalPos.x; //<for turns
            }
            else if (scrollAxes == Axes.YAxis)
            {
				destLocalPos = swipeScrollingContentDestLocalPos.y;
            }

			const float scroll_area_bound_min	= 0.0f;
			// Largest valid offset; for example, content 30 and view 10 allow offsets from 0 to
			// 20.
			float scroll_area_bound_max			= contentLength - visibleAreaLength;

			//Scroll background
			if (isBackgroundButtonDown)
			{
				//Bound check and bounce back
				if (destLocalPos < scroll_area_bound_min)
				{
				    // Pulls the overshoot back by overshoot/view/2. With view 10 and destination
				    // −4, this gives −4 + 0.2 = −3.8. The destination is rebuilt from the drag
				    // each frame, so the pull does not pile up across frames.
				    destLocalPos += -destLocalPos / visibleAreaLength / 2.0f; //for bounce effect
				    if (destLocalPos > scroll_area_bound_min)
				    {
				        destLocalPos = scroll_area_bound_min; //for preventing overshooting
				    }
				}
				else if (destLocalPos > scroll_area_bound_max)
				{
				    destLocalPos -= (destLocalPos - scroll_area_bound_max) / visibleAreaLength / 2.0f; //for bounce effect
				    if (destLocalPos < scroll_area_bound_max)
				    {
				        destLocalPos = scroll_area_bound_max; //for preventing overshooting
				    }
				}

				if (scrollAxes == Axes.XAxis)
				{
					swipeScrollingContentDestLocalPos.x = destLocalPos;
				}
				else if (scrollAxes == Axes.YAxis)
				{
					swipeScrollingContentDestLocalPos.y = destLocalPos;
				}

                // Guards the division when the content is not longer than the view.
                if (contentLength - visibleAreaLength > Mathf.Epsilon)
                { 
				    newPercent = destLocalPos / (contentLength - visibleAreaLength);
                }
                else
                {
                    newPercent = 0.0f;
                }
			}
			else //Scroll to adjust to bounds
			{
                // Release phase: the press has ended but the swipe is still being settled.
                if (allowSnapping)
                {
                    if (isSnapInProgress == false)
                    {
                        // The target is chosen once per release, from where the drag left the
                        // content.
                        if (snapMethod == SnapMethod.ClosestItem)
                        {
                            UpdateClosestDestPosition();
                        }
                        else if (snapMethod == SnapMethod.NextPreviousItem)
                        {
                            UpdateNextPreviousDestPosition();
                        }

                        isSnapInProgress = true;
                    }

                    // An exact comparison is enough to end the loop, because the slow-speed branch
                    // below sets the destination exactly onto the target.
                    if (destLocalPos != snappedItemDestLocalPosition)
                    {
                        const float threshold = 0.001f;
                        const float smoothTime = 0.05f;
                        const float maxSpeed = Mathf.Infinity;

                        // The stop speed scales with the view; for example, view 10 gives 0.01
                        // units per second.
                        float speedCheckThresholode = visibleAreaLength * threshold;
                        
                        // SmoothDamp eases toward the target and carries snapBackVelocity from
                        // frame to frame; the remaining fling velocity is zeroed so it cannot add
                        // to the motion.
                        destLocalPos = Mathf.SmoothDamp(destLocalPos, snappedItemDestLocalPosition, ref snapBackVelocity, smoothTime, maxSpeed, tk2dUITime.deltaTime);

                        if (Mathf.Abs(snapBackVelocity) < speedCheckThresholode)
                        {
                            destLocalPos = snappedItemDestLocalPosition;
                            snapBackVelocity = 0.0f;
                        }
                        swipeCurrVelocity = 0.0f;
                    }
                    else
                    {
                        // On arrival the flags are cleared and the handler unsubscribes itself, so
                        // nothing runs until the next press, wheel notch or GoToUILayoutItemIndex
                        // call.
                        isSwipeScrollingInProgress = false;
                        isSnapInProgress = false;
                        
                        tk2dUIManager.Instance.OnInputUpdate -= BackgroundOverUpdate;

                        // Re-snapping to the item already reported stays silent; only a new index
                        // raises both events.
                        if (snappedOldUILayoutItemIndex != snappedUILayoutItemIndex)
                        {
                            snappedOldUILayoutItemIndex = snappedUILayoutItemIndex;

                            if (OnSnapUILayoutItemChanged != null)
                            {
                                OnSnapUILayoutItemChanged(this);
                            }

                            if (OnSnappedUIItem != null)
                            {
                                OnSnappedUIItem(contentLayoutContainer.layoutItems[snappedUILayoutItemIndex]);
                            }
                        }
                    }
                }
                else
                {
                    // Stop speed for both the bounce and the coast, relative to the view; view 10
                    // gives 0.01.
                    float threshold = visibleAreaLength * 0.001f;

                    //Bounce off effect with bounds
                    if (destLocalPos < scroll_area_bound_min || destLocalPos > scroll_area_bound_max)
                    {
                        // Springs back to whichever end was crossed: 0 below the range, or the
                        // largest offset above it.
                        float bounciBackArea = (destLocalPos < scroll_area_bound_min ? scroll_area_bound_min : scroll_area_bound_max);
                        const float smoothTime = 0.05f;

                        destLocalPos = Mathf.SmoothDamp(destLocalPos, bounciBackArea, ref snapBackVelocity, smoothTime, Mathf.Infinity, tk2dUITime.deltaTime);
                        if (Mathf.Abs(snapBackVelocity) < threshold)
                        {
                            destLocalPos = bounciBackArea;
                            snapBackVelocity = 0.0f;
                        }
                        swipeCurrVelocity = 0.0f;
                    }
                    else if (swipeCurrVelocity != 0.0f)
                    {
                        // Coasting uses the last per-frame press movement as velocity, scaled by
                        // 20 × deltaTime. The Lerp decay keeps (1 − 2.5·deltaTime) of it per
                        // frame, about 96% at 60 fps, until it drops under the threshold.
                        destLocalPos += swipeCurrVelocity * tk2dUITime.deltaTime * 20.0f;
                        if (swipeCurrVelocity > threshold || swipeCurrVelocity < -threshold)
                        {
                            swipeCurrVelocity = Mathf.Lerp(swipeCurrVelocity, 0.0f, tk2dUITime.deltaTime * 2.5f);
                        }
                        else
                        {
                            swipeCurrVelocity = 0.0f;
                        }
                    }
                    else
                    {
                        // No overshoot and no velocity left, so the fling is over and the handler
                        // unsubscribes.
                        isSwipeScrollingInProgress = false;
                        tk2dUIManager.Instance.OnInputUpdate -= BackgroundOverUpdate;
                    }                    
                }

				if (scrollAxes == Axes.XAxis)
				{
					swipeScrollingContentDestLocalPos.x = destLocalPos;
				}
				else if (scrollAxes == Axes.YAxis)
				{
					swipeScrollingContentDestLocalPos.y = destLocalPos;
				}

				newPercent = destLocalPos / (contentLength - visibleAreaLength);
			}
			
			// The content is repositioned and OnScroll and SendMessage fire only on frames where
			// the percent moved.
			if (newPercent != percent)
			{
				percent = newPercent;

				ContentContainerOffset = swipeScrollingContentDestLocalPos;

				if (OnScroll != null)
				{
					OnScroll(this);
				}
				TargetOnScrollCallback();
			}

			if (scrollBar != null)
			{
                // The scrollbar value is read back from the container's actual offset, so it
                // follows the content on every frame of the motion.
                float scrollBarUpdatePercent = percent;

                if (scrollAxes == Axes.XAxis)
                {
                    scrollBarUpdatePercent = ContentContainerOffset.x / (contentLength - visibleAreaLength);
                }
                else if (scrollAxes == Axes.YAxis)
                {
                    scrollBarUpdatePercent = (ContentContainerOffset.y / (contentLength - visibleAreaLength));
                }

				scrollBar.SetScrollPercentWithoutEvent(scrollBarUpdatePercent);
			}
        }
    }

    /// <summary>
    /// The drag delta is measured from the press start in local space, with X negated to match
    /// ContentContainerOffset: dragging right by 2 gives −2 and moves the content right. Velocity
    /// is the press movement since the previous frame under the same sign rule; for example, moving
    /// up by 0.5 on Y gives +0.5, which pushes the offset further.
    /// </summary>
    void UpdateSwipeScrollDestintationPosition()
    {
        Vector3 pressDownCurrLocalPos = transform.InverseTransformPoint(CalculateClickWorldPos(backgroundUIItem));
        Vector3 deltaDelta = pressDownCurrLocalPos - swipeScrollingPressDownStartLocalPos;
        deltaDelta.x *= -1;
		float delta = 0;
        if (scrollAxes == Axes.XAxis)
        {
            delta = deltaDelta.x;
            swipeCurrVelocity = -(pressDownCurrLocalPos.x - swipePrevScrollingContentPressLocalPos.x);
        }
        else if (scrollAxes == Axes.YAxis)
        {
            delta = deltaDelta.y;
            swipeCurrVelocity = (pressDownCurrLocalPos.y - swipePrevScrollingContentPressLocalPos.y);
        }
		// Once the threshold is passed, the swipe stays active until the update settles it, and
		// presses on child items are cleared so they do not fire as clicks.
		if (!isSwipeScrollingInProgress && Mathf.Abs(delta) > SWIPE_SCROLLING_FIRST_SCROLL_THRESHOLD)
		{
			isSwipeScrollingInProgress = true;
			
			// Disable all pressed children
			tk2dUIManager.Instance.OverrideClearAllChildrenPresses(backgroundUIItem);
		}

        if (isSwipeScrollingInProgress)
        {
            // The new destination is the start offset plus the whole delta, with only the
            // scroll-axis component taken from the drag and the others copied from the current
            // offset.
            Vector3 newPos = swipeScrollingContentStartLocalPos + deltaDelta;
            newPos.z = ContentContainerOffset.z; //<for turns
            if (scrollAxes == Axes.XAxis)
            {
                newPos.y = ContentContainerOffset.y; //<for turns
            }
            else if (scrollAxes == Axes.YAxis)
            {
                newPos.x = ContentContainerOffset.x; //<for turns
            }
            newPos.z = ContentContainerOffset.z; //<Prevent turn over
            swipeScrollingContentDestLocalPos = newPos;
            swipePrevScrollingContentPressLocalPos = pressDownCurrLocalPos;
        }
    }

    /// <summary>
    /// A tap, meaning a press without a swipe, unsubscribes right away. After a swipe the handler
    /// stays subscribed so the release phase can bounce, coast or snap.
    /// </summary>
    void BackgroundButtonRelease()
    {
        if (allowSwipeScrolling)
        {
            if (isBackgroundButtonDown && !isSwipeScrollingInProgress)
            {
                tk2dUIManager.Instance.OnInputUpdate -= BackgroundOverUpdate;
            }
            isBackgroundButtonDown = false;
        }
    }

    /// <summary>
    /// The wheel handler is added once per hover, and the flag records it so that HoverOut and
    /// OnDisable remove it.
    /// </summary>
    void BackgroundButtonHoverOver()
    {
        if (allowScrollWheel)
        {
            if (!isBackgroundButtonOver)
            {
                tk2dUIManager.Instance.OnScrollWheelChange += BackgroundHoverOverScrollWheelChange;
            }
            isBackgroundButtonOver = true;
        }
    }

    void BackgroundButtonHoverOut()
    {
        if (isBackgroundButtonOver)
        {
            tk2dUIManager.Instance.OnScrollWheelChange -= BackgroundHoverOverScrollWheelChange;
        }
        isBackgroundButtonOver = false;
    }

    bool isBackgroundButtonDown = false;
    bool isBackgroundButtonOver = false;
    bool isSwipeScrollingInProgress = false;
    float swipeCurrVelocity = 0.0f;
	float snapBackVelocity = 0.0f;

    /// <summary>
    /// Turns the touch's screen position into a world point. The depth passed to ScreenToWorldPoint
    /// is the button's z minus the camera's z, and the result's z is then set to the button's z.
    /// </summary>
    Vector3 CalculateClickWorldPos(tk2dUIItem btn)
    {
        Vector2 screenPos = btn.Touch.position;

        Camera cam = tk2dUIManager.Instance.GetUICameraForControl(gameObject);
        Vector3 worldPos = cam.ScreenToWorldPoint(new Vector3(screenPos.x, screenPos.y, btn.transform.position.z - cam.transform.position.z));

        worldPos.z = btn.transform.position.z;
        return worldPos;
    }

    private void UpdateScrollbarActiveState()
    {
        // The scrollbar is shown only when the content is longer than the view, and it is toggled
        // only when its state actually differs.
        bool isActive = contentLength > visibleAreaLength;
        if (scrollBar != null && scrollBar.gameObject.activeSelf != isActive)
        {
            tk2dUIBaseItemControl.ChangeGameObjectActiveState(scrollBar.gameObject, isActive);
        }
    }

    /// <summary>
    /// Keeps the absolute offset across a length change: new percent = old range × old percent /
    /// new range. For example, content 30 and view 10 at 0.5 gives an offset of 10; growing the
    /// content to 50 gives 20 × 0.5 / 40 = 0.25, and the offset stays 10. A shrink beyond the
    /// current offset clamps to 1 in the Value setter.
    /// </summary>
    void ContentLengthVisibleAreaLengthChange(float prevContentLength, float newContentLength, float prevVisibleAreaLength, float newVisibleAreaLength)
    {
        float newValue;
        if (newContentLength - newVisibleAreaLength != 0)
        {
            newValue = (prevContentLength - prevVisibleAreaLength) * Value / (newContentLength - newVisibleAreaLength);
        }
        else
        {
            newValue = 0.0f;
        }
        contentLength = newContentLength;
        visibleAreaLength = newVisibleAreaLength;

        UpdateScrollbarActiveState();
        // Assigning Value also repositions the content even when the percent is unchanged, so the
        // new lengths take effect at once.
        Value = newValue;
    }

    void UnpressAllUIItemChildren()
    {
    }

    void TargetOnScrollCallback()
    {
        // RequireReceiver makes Unity log an error when the target has no method with this name.
        if (SendMessageTarget != null && SendMessageOnScrollMethodName.Length > 0)
        {
            SendMessageTarget.SendMessage(SendMessageOnScrollMethodName, this, SendMessageOptions.RequireReceiver);
        }
    }

    /// <summary>
    /// Signs of the eight corners of a box; multiplying them by a bounds' extents and adding its
    /// centre gives that box's corners.
    /// </summary>
    private static readonly Vector3[] boxExtents = new Vector3[] { 
		new Vector3(-1.0f, -1.0f, -1.0f),
		new Vector3(1.0f, -1.0f, -1.0f), 
		new Vector3(-1.0f, 1.0f, -1.0f), 
		new Vector3(1.0f, 1.0f, -1.0f), 
		new Vector3(-1.0f, -1.0f, 1.0f), 
		new Vector3(1.0f, -1.0f, 1.0f), 
		new Vector3(-1.0f, 1.0f, 1.0f), 
		new Vector3(1.0f, 1.0f, 1.0f) 
	};

    /// <summary>
    /// Recursively grows minMax with the mesh bounds of t and its active descendants, expressed in
    /// the root's local space through rootWorldToLocal × localToWorld. All eight corners are
    /// transformed so that rotated or scaled children are still enclosed.
    /// </summary>
    private static void GetRendererBoundsInChildren(Matrix4x4 rootWorldToLocal, Vector3[] minMax, Transform t)
    {
        MeshFilter meshFilter = t.GetComponent<MeshFilter>();
        if (meshFilter != null && meshFilter.sharedMesh != null)
        {
            Bounds bounds = meshFilter.sharedMesh.bounds;

            Matrix4x4 mat = rootWorldToLocal * t.localToWorldMatrix;

            for (int i = 0; i < 8; ++i)
            {
                Vector3 localPos = bounds.center + Vector3.Scale(bounds.extents, boxExtents[i]);
                Vector3 p = mat.MultiplyPoint(localPos);
                minMax[0] = Vector3.Min(minMax[0], p);
                minMax[1] = Vector3.Max(minMax[1], p);
            }
        }
        
        int numChildren = t.childCount;
        for (int i = 0; i < numChildren; ++i)
        {
            Transform c = t.GetChild(i);
            // Inactive children are skipped with everything under them.
            if (c.gameObject.activeSelf)
            {
                GetRendererBoundsInChildren(rootWorldToLocal, minMax, c);
            }
        }
    }

    private void LayoutReshaped(Vector3 dMin, Vector3 dMax)
    {
        // Adds the change in the layout's size along the scroll axis; for example, dMin.y −1 and
        // dMax.y 2 grow the visible length by 3.
        VisibleAreaLength = VisibleAreaLength + (scrollAxes == Axes.XAxis ? (dMax.x - dMin.x) : (dMax.y - dMin.y));
    }

    private void ContentLayoutChangeCallback()
    {
        if (contentLayoutContainer != null)
        {
            Vector2 size = contentLayoutContainer.GetInnerSize();
            // The container's inner size along the scroll axis becomes the content length, which
            // rescales the percent and updates the scrollbar.
            ContentLength = (scrollAxes == Axes.XAxis ? size.x : size.y);
        }
    }

    private void GoToUILayoutItemIndex(int index)
    {
		// Clamping at both ends lets wheel steps past the first or last item land on that item
		// again.
		snappedUILayoutItemIndex = Mathf.Clamp(index, 0, ContentLayoutContainer.ItemCount - 1);
        // set fix target
		UILayoutItemToSnap = ContentLayoutContainer.layoutItems[snappedUILayoutItemIndex];
        snappedItemDestLocalPosition = GetUILayoutItemDestPosition(UILayoutItemToSnap);

        // The update is added only if it is not already running, then the flags are set so it
        // eases straight to the fixed target without choosing another; clearing the press flag
        // means a held press stops steering.
        if (!isBackgroundButtonDown && !isSwipeScrollingInProgress)
        {
            tk2dUIManager.Instance.OnInputUpdate += BackgroundOverUpdate;
        }

        isBackgroundButtonDown = false;
        swipeCurrVelocity = 0.0f;
        isSwipeScrollingInProgress = true;
        isSnapInProgress = true;
    }

    /// <summary>
    /// Keeps the item with the smallest distance between its target and the current destination. A
    /// strictly smaller distance is needed to replace the pick, so the earlier item wins a tie. For
    /// example, destination 12 with items at 0, 10 and 20 gives distances 12, 2 and 8, so index 1
    /// is picked and the loop stops at 20.
    /// </summary>
    private void UpdateClosestDestPosition()
    {
        float curScrollContentPosition = 0;
        if (scrollAxes == Axes.XAxis)
        {
            curScrollContentPosition = swipeScrollingContentDestLocalPos.x;
        }
        else if (scrollAxes == Axes.YAxis)
        {
            curScrollContentPosition = swipeScrollingContentDestLocalPos.y;
        }
        float newSnappedItemDestLocalPosition = 0;
        float newSnappedItemDestMinDeltaPos = 0;

		bool isFoundMinDeltaPos = false;
		// The loop stops early once the distance starts growing, which assumes the item positions
		// increase in order.
		for (int i = 0; !isFoundMinDeltaPos && i < ContentLayoutContainer.ItemCount; i++)
        {
            tk2dUILayoutItem currUILayoutItem = ContentLayoutContainer.layoutItems[i];
            float currPosition = GetUILayoutItemDestPosition(currUILayoutItem);
            float absDeltaPosition = Mathf.Abs(curScrollContentPosition - currPosition);
			if (i == 0 || absDeltaPosition < newSnappedItemDestMinDeltaPos)
            {
                newSnappedItemDestMinDeltaPos = absDeltaPosition;
				newSnappedItemDestLocalPosition = currPosition;
				snappedUILayoutItemIndex = i;
			}
			else if (absDeltaPosition > newSnappedItemDestMinDeltaPos)
			{
				isFoundMinDeltaPos = true;
            }
        }

		snappedItemDestLocalPosition = newSnappedItemDestLocalPosition;
	}

    private void UpdateNextPreviousDestPosition()
    {
        float curScrollContentPosition = 0;
        if (scrollAxes == Axes.XAxis)
        {
            curScrollContentPosition = swipeScrollingContentDestLocalPos.x;
        }
        else if (scrollAxes == Axes.YAxis)
        {
            curScrollContentPosition = swipeScrollingContentDestLocalPos.y;
        }

        // The move is measured from the item snapped to before the drag.
        curScrollContentPosition -= GetUILayoutItemDestPosition(contentLayoutContainer.layoutItems[snappedUILayoutItemIndex]);

		// For example, a view of 10 gives 0.01; with the previous item at 10 and the destination
		// at 10.5, the move is +0.5 and the index goes up by one.
		float detectThreshold = visibleAreaLength * 0.001f;
        int newSnappedUILayoutItemIndex = snappedUILayoutItemIndex;
        // Any movement past 0.1% of the view length steps one item. The sign of the move picks
        // the direction.
        if (curScrollContentPosition < -detectThreshold) // <for scrolling item left or down
        {
            newSnappedUILayoutItemIndex--;
        }
        else if (curScrollContentPosition > detectThreshold) // <for scrolling item right or up
        {
            newSnappedUILayoutItemIndex++;
        }
		snappedUILayoutItemIndex = Mathf.Clamp(newSnappedUILayoutItemIndex, 0, contentLayoutContainer.ItemCount - 1);
		tk2dUILayoutItem targetUILayoutItem = contentLayoutContainer.layoutItems[snappedUILayoutItemIndex];

        snappedItemDestLocalPosition = GetUILayoutItemDestPosition(targetUILayoutItem);
    }

    /// <summary>
    /// Converts an item's layout position into the content offset that shows it at the chosen
    /// anchor. Y is negated because offsets grow as items sit further down. For Middle on Y, an
    /// item at y −20 with bMin.y −6 in a view of 10 gives (20 + 20 + 6) × 0.5 − 5 = 18, centring
    /// the view span 18..28 on 23. For RightBottom on X, x 40 with bMax.x 8 gives 38, so the view
    /// ends at the item's edge, 48.
    /// </summary>
    private float GetUILayoutItemDestPosition(tk2dUILayoutItem item)
    {
        float newPosition = 0;

        if (snapAnchor == SnapAnchor.LeftTop)
        {
                if (scrollAxes == Axes.XAxis)
                {
					Vector3 pos = item.layout.transform.localPosition;
					newPosition = pos.x;
                }
                else if (scrollAxes == Axes.YAxis)
                {
					Vector3 pos = item.layout.transform.localPosition;
					newPosition = -pos.y;
                }
        }
        else if (snapAnchor == SnapAnchor.Middle)
        {
			if (scrollAxes == Axes.XAxis)
            {
					Vector3 pos = item.layout.transform.localPosition;
					newPosition = ((pos.x + item.layout.transform.localPosition.x + item.layout.bMax.x) * 0.5f) - (visibleAreaLength * 0.5f);
            }
            else if (scrollAxes == Axes.YAxis)
            {
					Vector3 pos = item.layout.transform.localPosition;
					newPosition = ((-pos.y - item.layout.transform.localPosition.y - item.layout.bMin.y) * 0.5f) - (visibleAreaLength * 0.5f);
            }
        }
        else if (snapAnchor == SnapAnchor.RightBottom)
        {
            if (scrollAxes == Axes.XAxis)
            {
					Vector3 pos = item.layout.transform.localPosition;
					newPosition = pos.x + item.layout.bMax.x - visibleAreaLength;
            }
            else if (scrollAxes == Axes.YAxis)
            {
					newPosition = -item.layout.transform.localPosition.y - item.layout.bMin.y - visibleAreaLength;
            }
        }

        return newPosition;
    }
    /// @endcond
}
