// Stands in for the 2D Toolkit asset's tk2dUIItem: a touchable UI item. SimulateClick does what a tap on it does:
// it raises the down, release and click events and sends the matching message names to sendMessageTarget. Like the
// real item it is touched through its collider, so a disabled collider, an inactive object or disabled UI input
// (tk2dUIManager.InputEnabled) lets no click through.
using System;
using UnityEngine;

public class tk2dUIItem : MonoBehaviour
{
	public GameObject sendMessageTarget;
	public string SendMessageOnDownMethodName = "";
	public string SendMessageOnReleaseMethodName = "";
	public string SendMessageOnClickMethodName = "";

	public event Action OnDown;
	public event Action OnRelease;
	public event Action OnClick;
	public event Action OnHoverOver;
	public event Action OnHoverOut;
	public event Action<tk2dUIItem> OnDownUIItem;
	public event Action<tk2dUIItem> OnReleaseUIItem;
	public event Action<tk2dUIItem> OnClickUIItem;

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
		Raise(OnDown, OnDownUIItem, SendMessageOnDownMethodName);
		Raise(OnRelease, OnReleaseUIItem, SendMessageOnReleaseMethodName);
		Raise(OnClick, OnClickUIItem, SendMessageOnClickMethodName);
	}

	void Raise(Action plain, Action<tk2dUIItem> withItem, string methodName)
	{
		if (plain != null)
		{
			plain();
		}
		if (withItem != null)
		{
			withItem(this);
		}
		if (sendMessageTarget != null && !string.IsNullOrEmpty(methodName))
		{
			sendMessageTarget.SendMessage(methodName, this, SendMessageOptions.DontRequireReceiver);
		}
	}
}
