// Stands in for the 2D Toolkit asset's tk2dUIBaseItemControl: the base of the UI controls, driven by a tk2dUIItem
// (uiItem, else the one on its own object, added if it has none) and sending its messages to sendMessageTarget.
using UnityEngine;

public class tk2dUIBaseItemControl : MonoBehaviour
{
	public tk2dUIItem uiItem;
	public GameObject sendMessageTarget;

	public static void ChangeGameObjectActiveState(GameObject go, bool active)
	{
		go.SetActive(active);
	}

	protected tk2dUIItem Item
	{
		get
		{
			if (uiItem == null)
			{
				uiItem = GetComponent<tk2dUIItem>();
			}
			if (uiItem == null)
			{
				uiItem = gameObject.AddComponent<tk2dUIItem>();
			}
			return uiItem;
		}
	}

	protected void DoSendMessage(string methodName, object param)
	{
		if (sendMessageTarget != null && !string.IsNullOrEmpty(methodName))
		{
			sendMessageTarget.SendMessage(methodName, param, SendMessageOptions.DontRequireReceiver);
		}
	}
}
