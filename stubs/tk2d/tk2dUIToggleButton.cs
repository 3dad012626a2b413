// Stands in for the 2D Toolkit asset's tk2dUIToggleButton: a click on its item flips IsOn, raises OnToggle and sends
// SendMessageOnToggleMethodName (with the button) to sendMessageTarget. Setting IsOn only sets the state.
using System;
using UnityEngine;

public class tk2dUIToggleButton : tk2dUIBaseItemControl
{
	bool _isOn = true;
	tk2dUIItem _listenedItem;

	public string SendMessageOnToggleMethodName = "";

	public event Action<tk2dUIToggleButton> OnToggle;

	public bool IsOn
	{
		get { return _isOn; }
		set { _isOn = value; }
	}

	void OnEnable()
	{
		_listenedItem = Item;
		if (_listenedItem != null)
		{
			_listenedItem.OnClick += ButtonClick;
		}
	}

	void OnDisable()
	{
		if (_listenedItem != null)
		{
			_listenedItem.OnClick -= ButtonClick;
		}
	}

	void ButtonClick()
	{
		_isOn = !_isOn;
		if (OnToggle != null)
		{
			OnToggle(this);
		}
		DoSendMessage(SendMessageOnToggleMethodName, this);
	}
}
