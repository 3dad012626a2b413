using System;
using System.Collections.Generic;

/// <summary>
/// The message center inbox: messages in arrival order, keyed by id when saved, and the unread
/// count shown on the inbox button.
/// </summary>
public class PageMessages : HomePlayerProfilePage
{
	private List<MessageData> _messages = new List<MessageData>();
	private int _unreadMessageCount;

	protected override void GrabData()
	{
		_messages = new List<MessageData>(Data.GrabPlayerProfileDataDictionary<MessageData>("ms").Values);
		_unreadMessageCount = Data.GrabInt("uc", 0);
	}

	protected override void PutData()
	{
		Dictionary<string, MessageData> messagesById = new Dictionary<string, MessageData>();
		for (int i = 0; i < _messages.Count; i++)
		{
			messagesById[_messages[i].Id] = _messages[i];
		}

		Data.PutPlayerProfileDataDictionary("ms", messagesById);
		Data.Put("uc", _unreadMessageCount);
	}

	/// <summary>
	/// A message without an id gets a new one; a message whose id is already in the inbox is not
	/// added again.
	/// </summary>
	public void AddNewMessage(MessageData.MessageType type, string title = "", string shortText = "", string message = "", string imageUrl = "", string spriteIcon = "", bool isChecked = false, bool read = false, int amount = 0, string id = "", string actionType = "", string actionParams = "", long endDateTick = 0, string fbFriendId = "")
	{
		if (string.IsNullOrEmpty(id))
		{
			id = Guid.NewGuid().ToString("N");
		}
		else if (_messages.Exists(m => m.Id == id))
		{
			return;
		}

		MessageData messageData = new MessageData();
		messageData.Type = (int)type;
		messageData.Title = title;
		messageData.ShortText = shortText;
		messageData.Message = message;
		messageData.ImageUrl = imageUrl;
		messageData.SpriteIcon = spriteIcon;
		messageData.Checked = isChecked;
		messageData.Read = read;
		messageData.Amount = amount;
		messageData.Id = id;
		messageData.ActionType = actionType;
		messageData.ActionParams = actionParams;
		messageData.EndDateTick = endDateTick;
		messageData.FBFriendId = fbFriendId;
		_messages.Add(messageData);

		if (!read)
		{
			_unreadMessageCount++;
		}

		Unsync();
	}

	/// <summary>
	/// A copy of the list, so callers may delete messages while going through it.
	/// </summary>
	public List<MessageData> GetMessages()
	{
		return new List<MessageData>(_messages);
	}

	public void DeleteMessage(string id)
	{
		if (_messages.RemoveAll(m => m.Id == id) > 0)
		{
			Unsync();
		}
	}

	public void ForceMessageCount(int count)
	{
		if (_unreadMessageCount != count)
		{
			_unreadMessageCount = count;
			Unsync();
		}
	}
}
