// Popup to pick friends for slush.

using UnityEngine;
using System.Collections.Generic;

public class AskFriendsForSlushPopup : FriendsSelectorPopup 
{
	/// <summary>
	/// Same list building as the lives popup, but every friend is shown with no filtering by
	/// earlier requests.
	/// </summary>
	protected override void SetButtons()
	{
		Transform friendContainer = ScrollableArea.contentContainer.transform;
        
		// Instantiate buttons to display
		for (int i = 0; i < _friendsList.Count; ++i)
		{
			FriendButton friendButton = GameObject.Instantiate<GameObject>(FriendButtonPrefab).GetComponent<FriendButton>();
			friendButton.gameObject.transform.parent = friendContainer;
			friendButton.gameObject.transform.localPosition = new Vector3(0f, i * -100f, 0f);
			friendButton.FBId = _friendsList[i].Id;
			// A name longer than 17 characters keeps its first 16 and gets one trailing dot,
			// written back into the friends list.
			if(_friendsList[i].Name.Length > 17)		// string is longer than 17 characters
			{
				_friendsList[i].Name = _friendsList[i].Name.Substring(0, 16);
				_friendsList[i].Name = _friendsList[i].Name.PadRight(17, '.');
			}
			friendButton.FriendName.text = _friendsList[i].Name;
			friendButton.DownloadFBPicture(_friendsList[i].AvatarUrl);
			_buttons.Add(friendButton);
			_buttonsChecked++;
		}

		// Swiping turns on only past five rows; the content length is 100 units per row.
		ScrollableArea.allowSwipeScrolling = _buttons.Count > 5;
        ScrollableArea.ContentLength = 100f * _buttons.Count;
	}

	// Gather checked ids, then ask those friends for slush.
    private void AskFriendsForLives()
    {
        // Collects the checked ids and sends them the slush request, skipping the call when the
        // list is empty.
        var idsToAskLife = new List<string>();

        foreach (FriendButton button in _buttons)
        {
            if (button.Selected)
            {
                idsToAskLife.Add(button.FBId);
            }
        }

        if (idsToAskLife.Count > 0)
        {
            ServerCommandManager.Instance.AskFriendsForSlush(idsToAskLife);
        }

        Close();
    }
}
