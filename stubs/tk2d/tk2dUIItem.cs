// Stands in for the 2D Toolkit asset's tk2dUIItem: a touchable UI item. SimulateClick does what a tap on it does:
// it raises the down, release and click events and sends the click message name to sendMessageTarget. Like the
// real item it is touched through its collider, so a disabled collider, an inactive object or disabled UI input
// (tk2dUIManager.InputEnabled) lets no click through.
using System;
using UnityEngine;

public class tk2dUIItem : MonoBehaviour
{
	public GameObject sendMessageTarget;
	public string SendMessageOnClickMethodName = "";

	public event Action OnDown;
	public event Action OnRelease;
	public event Action OnClick;
	public event Action OnHoverOver;
	public event Action OnHoverOut;

	public tk2dUITouch Touch
	{
		get { return new tk2dUITouch { position = Input.mousePosition }; }
	}

	void Awake()
	{
		if (GetComponent<Collider>() == null)
		{
			gameObject.AddComponent<BoxCollider>();
		}
	}

	public void SimulateClick()
	{
		Collider touchArea = GetComponent<Collider>();
		tk2dUIManager manager = tk2dUIManager.Instance__NoCreate;
		if (!enabled || !gameObject.activeInHierarchy || (touchArea != null && !touchArea.enabled) || (manager != null && !manager.InputEnabled))
		{
			return;
		}
		OnDown?.Invoke();
		OnRelease?.Invoke();
		OnClick?.Invoke();
		if (sendMessageTarget != null && !string.IsNullOrEmpty(SendMessageOnClickMethodName))
		{
			sendMessageTarget.SendMessage(SendMessageOnClickMethodName, this, SendMessageOptions.DontRequireReceiver);
		}
	}
}
