// Stands in for the 2D Toolkit asset's tk2dUIScrollbar: keeps its scroll Value (0..1) and raises OnScroll when a
// change of Value moves it.
using System;
using UnityEngine;

public class tk2dUIScrollbar : tk2dUIBaseItemControl
{
	float _value;

	public float scrollWheelPercent = 0.1f;

	public event Action<tk2dUIScrollbar> OnScroll;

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
		}
	}

	public void SetScrollPercentWithoutEvent(float newScrollPercent)
	{
		_value = Mathf.Clamp01(newScrollPercent);
	}

	public void ScrollUpFixed()
	{
		Value -= scrollWheelPercent;
	}

	public void ScrollDownFixed()
	{
		Value += scrollWheelPercent;
	}
}
