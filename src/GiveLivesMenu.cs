/*
 * Builds the life-gifting friend list and sends lives to the chosen friends. Friends who have
 * already been sent a life are removed, and each remaining friend gets a button, counted as
 * checked, stacked 100 units below the previous one. SendLives passes the Facebook ids of the
 * selected buttons to the server and then closes the popup.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using SellariaMiniJSON;
using UnityEngine;

public class GiveLivesMenu : FriendsSelectorPopup
{   
    protected override void SetButtons()
    {
        var contentTransform = ScrollableArea.contentContainer.transform;
        List<string> idsToRemove = new List<string>();
        foreach (FBFriend Buddy in _friendsList)
        {
            if (HomePlayerProfile.LifeGifting.IsAlreadySendToId(Buddy.Id, 1))
                idsToRemove.Add(Buddy.Id);
        }
        // Ids are collected first and removed afterwards because the list cannot be changed while
        // the foreach walks it.
        _friendsList.RemoveAll(f => idsToRemove.Contains(f.Id));
        for (int i = 0; i < _friendsList.Count; ++i)
        {
            FriendButton button = Instantiate(FriendButtonPrefab).GetComponent<FriendButton>();
            button.gameObject.transform.parent = contentTransform;
            // Row i sits at y = -100·i, so the third row is at -200, which matches a ContentLength
            // of 100 per button.
            button.gameObject.transform.localPosition = new Vector3(0, i * -100, 0);

            button.FBId = _friendsList[i].Id;
            button.FriendName.text = _friendsList[i].Name;

            button.DownloadFBPicture(_friendsList[i].AvatarUrl);

            _buttons.Add(button);
            // Each new button counts as checked, so the Next button shows as soon as any friend
            // remains.
            _buttonsChecked++;
        }

        // Swipe scrolling is turned on only when there are more than five rows.
        ScrollableArea.allowSwipeScrolling = _buttons.Count > 5;
        ScrollableArea.ContentLength = 100 * (_buttons.Count);
    }

    private void SendLives()
    {
        List<string> friendsId = new List<string>();

        foreach (FriendButton button in _buttons)
        {
            if (button.Selected)
                friendsId.Add(button.FBId);
        }

        if (friendsId.Count > 0)
            ServerCommandManager.Instance.SendLivesToFriends(friendsId);

        Close();
    }
}
