// Like FriendsAddPopup, this asks friends for life, using a half modified friends select popup.
// Friends that were already asked within the wait time are removed from the popup.

using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Shows the player's friends as a scrolling list of selectable buttons, leaving out anyone already
/// asked for a life within the wait time.
/// </summary>
public class AskFriendsForLivesPopup : FriendsSelectorPopup 
{
	protected override void SetButtons()
	{
		Transform friendContainer = ScrollableArea.contentContainer.transform;
        
		// Remove all friends already asked for a life within the wait time.
        var removeList = (HomePlayerProfile.LifeGifting.GetAlreadyAskedForIds(1d));
        Debug.LogError("AskFriendsForLivesPopup   friends list   " + _friendsList.Count);
        Debug.LogError("AskFriendsForLivesPopup   remove list" + removeList.Count);
        // Ids with no matching friend are skipped, so a stale or repeated id in the remove list
        // leaves the list unchanged.
        foreach (var id in removeList)
        {
            Debug.LogError("AskFriendsForLivesPopup   remove list" + id );            
            FBFriend friend = _friendsList.Find(f => f.Id == id);
            Debug.LogError("AskFriendsForLivesPopup   remove list" + id + "   " + (friend != null ? friend.Name : string.Empty));
            if (friend != null)
            {
                _friendsList.Remove(friend);
            }
        }
        
		// Instantiate buttons to display
		FriendButton friendButton;
		// The removal above must run first, because button positions and the scroll length come
		// from the filtered list count.
		for (int i = 0; i < _friendsList.Count; ++i)
		{
			friendButton = GameObject.Instantiate<GameObject>(FriendButtonPrefab).GetComponent<FriendButton>();
			friendButton.gameObject.transform.parent = friendContainer;
			// Rows are stacked 100 units apart downward, so the third friend (i = 2) sits at y =
			// -200.
			friendButton.gameObject.transform.localPosition = new Vector3(0f, i * -100f, 0f);
			friendButton.FBId = _friendsList[i].Id;
			// Names over 17 characters are cut to 16 and padded with one dot, so "Alexandria
			// Montgomery" becomes "Alexandria Montg.", exactly 17 characters. This rewrites the
			// name stored in the friends list itself.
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

		// Five rows fit without scrolling, so swiping is only enabled from the sixth friend on;
		// the content length matches the 100-unit row spacing.
		ScrollableArea.allowSwipeScrolling = _buttons.Count > 5;
        ScrollableArea.ContentLength = 100f * _buttons.Count;
	}

	// Gather checked ids, then ask those friends for lives.
    private void AskFriendsForLives()
    {
        // Only selected buttons are sent, and the server is not called at all when none are
        // selected; the popup closes either way.
        var idsToAskLife = new List<string>();

        foreach (FriendButton button in _buttons)
        {
            if (button.Selected)
            {
                idsToAskLife.Add(button.FBId);
            }
        }
        
        Debug.LogError("AskFriendsForLivesPopup idsToAskLife   " + idsToAskLife.Count);
        foreach (var id in idsToAskLife)
        {
            Debug.LogError("AskFriendsForLivesPopup   individual ids to ask  " + id);
        }
        if (idsToAskLife.Count > 0)
        {
            ServerCommandManager.Instance.AskFriendsForLife(idsToAskLife);
        }

        Close();
    }
}
