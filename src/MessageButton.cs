using System;
using UnityEngine;

/// <summary>
/// Base of the message center's buttons: each one stands for the stored message with its Id.
/// </summary>
public class MessageButton : MonoBehaviour
{
	/// <summary>
	/// Raised once a message is deleted, so the message center can rebuild its list.
	/// </summary>
	public static event Action OnMessageDeletion;

	public string Id;

	/// <summary>
	/// Removes the message for good (a claimed gift, or the player's delete button) and saves.
	/// </summary>
	public void DeleteMessage()
	{
		HomePlayerProfile.Messages.DeleteMessage(Id);
		HomePlayerProfile.Instance.ForcePlayerPrefsSave();
		HomePlayerProfile.Instance.SaveAllOnline(false);

		if (OnMessageDeletion != null)
		{
			OnMessageDeletion();
		}
	}

	/// <summary>
	/// The stored message is changed in place and its page marked for saving; the unread count is
	/// brought in line when the message center next rebuilds.
	/// </summary>
	protected void MarkMessageRead()
	{
		MessageData message = HomePlayerProfile.Messages.GetMessages().Find(m => m.Id == Id);
		if (message != null && !message.Read)
		{
			message.Read = true;
			HomePlayerProfile.Messages.Unsync();
		}
	}

	protected void ShowMessagePopup(string title, string message)
	{
		MessagePopup popup = ViewManager.Instance.ShowView("MessagePopup") as MessagePopup;
		popup.SetMessage(title, message);
	}
}
