// Stands in for the 2D Toolkit asset's tk2dUIScrollableArea: keeps the content and visible lengths and the scroll
// Value (0..1), moves contentContainer to match, and raises OnScroll when Value changes.
using System;
using UnityEngine;

public class tk2dUIScrollableArea : MonoBehaviour
{
	public enum Axes
	{
		XAxis,
		YAxis,
	}

	float _contentLength = 1f;
	float _visibleAreaLength = 1f;
	float _value;
	GameObject _contentContainer;

	public Axes scrollAxes = Axes.YAxis;
	public bool allowSwipeScrolling = true;

	public event Action<tk2dUIScrollableArea> OnScroll;

	// The scrolled content; an area that was given none gets an empty child for it.
	public GameObject contentContainer
	{
		get
		{
			if (_contentContainer == null)
			{
				_contentContainer = new GameObject("contentContainer");
				_contentContainer.transform.SetParent(transform, false);
			}
			return _contentContainer;
		}
		set { _contentContainer = value; }
	}

	public float ContentLength
	{
		get { return _contentLength; }
		set { _contentLength = value; SetContentPosition(); }
	}

	public float VisibleAreaLength
	{
		get { return _visibleAreaLength; }
		set { _visibleAreaLength = value; SetContentPosition(); }
	}

	public float Value
	{
		get { return _value; }
		set
		{
			float newValue = Mathf.Clamp01(value);
			if (newValue != _value)
			{
				_value = newValue;
				if (OnScroll != null)
				{
					OnScroll(this);
				}
			}
			SetContentPosition();
		}
	}

	// The content moves by the scrolled part of its overflow: left along X, up along Y.
	void SetContentPosition()
	{
		float offset = Mathf.Max(0f, (_contentLength - _visibleAreaLength) * _value);
		Vector3 position = contentContainer.transform.localPosition;
		if (scrollAxes == Axes.XAxis)
		{
			position.x = -offset;
		}
		else
		{
			position.y = offset;
		}
		contentContainer.transform.localPosition = position;
	}
}
