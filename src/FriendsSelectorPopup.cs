/*
 * Fetches the logged-in player's Facebook friends through the Graph API, reads each friend's id,
 * name and avatar URL from the JSON reply, and leaves it to a subclass to build one selectable
 * button per friend. Update builds the buttons only once the friend list has arrived and the show
 * transition has ended, and a timer in Update shows a timeout message if no buttons exist after
 * Timeout seconds. The static FriendButton check and uncheck events keep a running count of
 * checked buttons, and that count drives the Next button and the check-all mark. For that reason
 * the events are subscribed in OnShow and removed again in Close.
 */
using System.Collections.Generic;
using System;
using Facebook.Unity;
using SellariaMiniJSON;
using UnityEngine;

public abstract class FriendsSelectorPopup : View
{
    protected class FBFriend
    {
        public string Id;
        public string Name;
        public string AvatarUrl;
    }

    public GameObject FriendButtonPrefab;

    public tk2dUIScrollableArea ScrollableArea;

    public GameObject CheckAllCheckmark;

    public GameObject NextButton;

    public GameObject LoadingIcon;

    public tk2dTextMesh ErrorMessage;

    /// <summary>
    /// Filled by the Graph API callback; subclasses read it, and may trim it, in SetButtons.
    /// </summary>
    protected List<FBFriend> _friendsList = new List<FBFriend>();

    protected List<FriendButton> _buttons = new List<FriendButton>();

    /// <summary>
    /// Running count of selected buttons, and Next is shown only while it is above zero.
    /// GiveLivesMenu raises it once for each button it creates.
    /// </summary>
    protected int _buttonsChecked;

    protected bool _friendsListIsSet;

    /// <summary>
    /// Starts true, so the first CheckAll call clears every selection.
    /// </summary>
    private bool _checkAll = true;

    private bool _popupTransitionIsFinished;

    /// <summary>
    /// Seconds summed since the first Update and never reset, so the timeout counts from the first
    /// frame, not from the API request.
    /// </summary>
    private float _timeOut;

    private bool _errorOccured = false;

    private bool _friendsButtonsSet = false;

    public float Timeout = 10.0f;

    public override void Init(ViewManager viewManager)
    {
        base.Init(viewManager);
        if (LoadingIcon != null)
            LoadingIcon.SetActive(true);
        // OnTransitionDistortEnded unsubscribes itself, so this gate opens once per Init.
        OnShown += OnTransitionDistortEnded;
    }

    protected override void OnShow()
    {
        FriendButton.ButtonUnchecked += UncheckCheckAll;
        FriendButton.ButtonChecked += ButtonChecked;

        // When the player is not logged in, no request is made, the list never arrives and the
        // timeout message appears after Timeout seconds.
        if (FB.IsLoggedIn)
            FB.API("me/friends?fields=id,name,picture", HttpMethod.GET, SetFriendsListCallback);
    }

    public override void Close()
    {
        FriendButton.ButtonUnchecked -= UncheckCheckAll;
        FriendButton.ButtonChecked -= ButtonChecked;
        base.Close();
    }

    protected virtual void Update()
    {
        NextButton.SetActive(_buttonsChecked > 0);

        if (!_errorOccured && _friendsListIsSet && _popupTransitionIsFinished)
        {
            if (LoadingIcon != null)
                LoadingIcon.SetActive(false);
         
            SetButtons();
            // Clearing both flags keeps SetButtons from running again on later frames.
            _friendsListIsSet = false;
            _popupTransitionIsFinished = false;
            _friendsButtonsSet = true;
        }
        _timeOut += Time.deltaTime;
        // _friendsButtonsSet stops the timeout once buttons exist, and _errorOccured keeps the
        // message from being written again on every frame.
        if (_timeOut > Timeout && !_errorOccured && !_friendsButtonsSet)
            SetErrorMessage("FriendsSelector_Error_TimeOut");
    }

    void SetErrorMessage(string messageKey)
    {
        if (LoadingIcon != null)
            LoadingIcon.SetActive(false);
        _errorOccured = true;
        ErrorMessage.text = SellariaLocalization.Instance.GetValue(messageKey);
        ErrorMessage.gameObject.SetActive(true);
    }

    void SetFriendsListCallback(IResult response)
    {
        // A reply with an error or an empty body is ignored here, which leaves the timeout in
        // Update to report it.
        if (String.IsNullOrEmpty(response.Error) && !String.IsNullOrEmpty(response.RawResult))
        {
            var responseDictionary = Json.Deserialize(response.RawResult) as Dictionary<string, object>;
            var data = responseDictionary["data"] as List<object>;
            foreach(Dictionary<string, object> friend in data)
            {
                FBFriend Buddy = new FBFriend();
                Buddy.Id = friend["id"] as string;
                Buddy.Name = friend["name"] as string;
                object picture;
                if (friend.TryGetValue("picture", out picture))
                {
                    object pictureData;
                    // The avatar URL is read from picture.data.url; if any level is missing,
                    // AvatarUrl stays null.
                    if ((picture as Dictionary<string, object>).TryGetValue("data", out pictureData))
                    {
                        if ((pictureData as Dictionary<string, object>).TryGetValue("url", out pictureData))
                            Buddy.AvatarUrl = pictureData as string;
                    }
                }

                _friendsList.Add(Buddy);
            }
            // An empty data array is reported at once as having no friends instead of waiting for
            // the timeout.
            if (_friendsList.Count > 0)
                _friendsListIsSet = true;
            else
                SetErrorMessage("FriendsSelector_Error_NoFriend");
        }
    }

    private void OnTransitionDistortEnded(View view)
    {
        OnShown -= OnTransitionDistortEnded;
        _popupTransitionIsFinished = true;
    }

    private void UncheckCheckAll()
    {
        CheckAllCheckmark.SetActive(false);
        _checkAll = false;
        _buttonsChecked--;
    }

    private void ButtonChecked()
    {
        _buttonsChecked++;
        // When the last unchecked button is checked again, the count reaches the button total (for
        // example 3 of 3) and the check-all mark comes back.
        if (_buttonsChecked == _buttons.Count)
        {
            CheckAllCheckmark.SetActive(true);
            _checkAll = true;
        }
    }

    /// <summary>
    /// Toggles between selecting and clearing every button, then sets the count directly to match
    /// instead of counting events.
    /// </summary>
    private void CheckAll()
    {
        if (_checkAll == true)
        {
            CheckAllCheckmark.SetActive(false);
            _checkAll = false;
            foreach (FriendButton Button in _buttons)
                Button.Selected = false;
            _buttonsChecked = 0;
        }
        else
        {
            CheckAllCheckmark.SetActive(true);
            foreach (FriendButton Button in _buttons)
                Button.Selected = true;
            _checkAll = true;
            _buttonsChecked = _buttons.Count;
        }
    }

    protected abstract void SetButtons();

}
