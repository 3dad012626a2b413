/*
 * Shows a horizontal leaderboard for the selected level with the player's rank, avatars and
 * life-gifting buttons for Facebook friends. Enabling subscribes to server events, and once
 * Facebook login is confirmed it fetches the friends list, mapping friend names to Facebook ids,
 * and then requests the leaderboard. Only the reply whose id matches the latest request is drawn.
 * RefreshCurrentLeaderboard rebuilds every entry from the cached reply and runs again when avatars
 * download or lives are sent. Tapping the position pin starts a coroutine that scrolls to the
 * player's entry.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Collections.Generic;
using Facebook.Unity;
using System.Collections;
using SellariaMiniJSON;
using UnityEngine;

public class Highscore : MonoBehaviour
{
    public GameObject LoadingObject;
    public Transform LeaderboardEntryParent;
    public UILeaderboardEntry LeaderboardEntryPrefab;
    public tk2dUIScrollableArea ScrollableArea;
    public tk2dTextMesh SelfPosition;
    public GameObject PositionCircle;
    public GameObject GiveToAllButton;
    public Transform TransformButtonAddFriend;
    public GameObject FirstPlaceIcon;
    
    private BaseLevel _level;
    /// <summary>
    /// Together with _lastPlayerId, records the last request, so a repeat request for the same
    /// level and player is skipped.
    /// </summary>
    private string _lastLeaderboardName = string.Empty;
    private string _lastPlayerId = string.Empty;
    private List<GameObject> _leaderboardItems = new List<GameObject>();
    
    /// <summary>
    /// X position of the player's entry; 0 means the entry was not found, and OnPinClick treats
    /// that as having no target.
    /// </summary>
    private float _playerXPosition;
    private float _totalWidth;
    /// <summary>
    /// Entries start at x = 1.1 and step by 2, and 0.6 is added after the last one, so three
    /// entries give a content length of 1.1 + 3·2 + 0.6 = 7.7.
    /// </summary>
    private const float _kLeftPadding = 1.1f;
    private const float _kRightPadding = 0.6f;
    private const float _kItemWidth = 2f;
    /// <summary>
    /// Set by RequestLeaderboard; replies that carry any other id are ignored.
    /// </summary>
    private int _requestLeaderboardID;
    private MirrorsPlayer.Leaderboard _lastLeaderboardRequest;
    /// <summary>
    /// Friend ids that can still receive a life. The list is rebuilt on every refresh and sent by
    /// GiveLifeToAll.
    /// </summary>
    private List<string> _availableIdsToSendLife = new List<string>();

    private bool _disabled = true;
    /// <summary>
    /// Keyed by Facebook display name because leaderboard entries are matched to friends by player
    /// name.
    /// </summary>
    private Dictionary<string, string> _friends = new Dictionary<string, string>();

    private class FBFriend
    {
        public string Id;
        public string Name;
    }

    private void Start()
    {
        //center self position
        Vector3 vec = ScrollableArea.transform.position;
        // Aligns the scroll area's x position with the add-friend button.
        ScrollableArea.transform.position = new Vector3(TransformButtonAddFriend.position.x, vec.y, vec.z);
        FirstPlaceIcon.SetActive(false);

        if (AppPersistentData.General.IsAgeMinor)
            TransformButtonAddFriend.gameObject.SetActive(false);
    }


    private void Update()
    {
        if (LoadingObject.activeInHierarchy)
        {
            LoadingObject.transform.Rotate(new Vector3(0, 0, 90) * Time.deltaTime);
        }
    }

    private void OnEnable()
    {
        ServerCommandManager.Instance.OnLeaderboardRequest += OnLeaderboardCallback;
        ServerCommandManager.Instance.OnPictureDownloaded += OnPictureUpdated;
        ServerCommandManager.Instance.OnLoginFacebook += OnLoginFacebook;
        ServerCommandManager.Instance.OnLivesSend += RefreshCurrentLeaderboard;
        
        _disabled = false;
        _level = GameFlowManager.Instance.SelectedLevel;
        // Runs the login handler with the current state, so an existing session loads straight
        // away.
        OnLoginFacebook(ServerCommandManager.Instance.IsLoggedInFacebook());
    }

    private void OnDisable()
    {
        // UpdateLeaderboard checks this flag, so a friends reply that arrives after disabling
        // issues no request.
        _disabled = true;

        ServerCommandManager.Instance.OnLeaderboardRequest -= OnLeaderboardCallback;
        ServerCommandManager.Instance.OnPictureDownloaded -= OnPictureUpdated;
        ServerCommandManager.Instance.OnLoginFacebook -= OnLoginFacebook;
        ServerCommandManager.Instance.OnLivesSend -= RefreshCurrentLeaderboard;
    }

    private void GetFriendsListFromFacebook()
    {
        // Requires both the server's login state and the SDK's login state.
        if (ServerCommandManager.Instance.IsLoggedInFacebook() && FB.IsInitialized && FB.IsLoggedIn)
        {
            FB.API("me/friends?fields=id,name", HttpMethod.GET, SetFriendsListCallback);
        }
    }

    void SetFriendsListCallback(IResult response)
    {
        if (String.IsNullOrEmpty(response.Error) && !String.IsNullOrEmpty(response.RawResult))
        {
            var responseDictionary = Json.Deserialize(response.RawResult) as Dictionary<string, object>;
            var data = responseDictionary["data"] as List<object>;

            foreach(Dictionary<string, object> friend in data)
            {
                FBFriend Buddy = new FBFriend();
                object res;

                if (friend.TryGetValue("id", out res))
                    Buddy.Id = res as string;

                if (friend.TryGetValue("name", out res))
                    Buddy.Name = res as string;

                // The first id for a given name wins, and later friends with the same name are
                // dropped.
                if (!_friends.ContainsKey(Buddy.Name))
                    _friends[Buddy.Name] = Buddy.Id;
            }
            // The leaderboard is requested only after the friends list has arrived, so gift
            // buttons can be matched to friends.
            UpdateLeaderboard();
        }
    }

    private void UpdateLeaderboard()
    {
        if (_disabled || _level == null)
        {
            return;
        }

        string leaderboardName = _level.GetLeaderboardName();
        // Same level and player as the previous request, so what is already shown is kept.
        if (_lastLeaderboardName == leaderboardName && _lastPlayerId == MirrorsCache.Instance.ActivePlayerId)
        {
            return;
        }
        FirstPlaceIcon.transform.parent = ScrollableArea.transform;
        FirstPlaceIcon.SetActive(false);

        PositionCircle.SetActive(false);

        _playerXPosition = 0.0f;

        ClearEntries();

        _lastLeaderboardName = leaderboardName;
        _lastPlayerId = MirrorsCache.Instance.ActivePlayerId;
        LoadingObject.SetActive(true);
        SelfPosition.text = "-";

        // The out parameter records this request's id for OnLeaderboardCallback.
        ServerCommandManager.Instance.RequestLeaderboard(leaderboardName, out _requestLeaderboardID, _level as Level);
    }

    private void OnLeaderboardCallback(bool sucess, int ID, MirrorsPlayer.Leaderboard leaderboard)
    {
        // Replies to earlier requests are dropped.
        if (ID != _requestLeaderboardID)
        {
            return;
        }
        LoadingObject.SetActive(false);

        _lastLeaderboardRequest = leaderboard;
        RefreshCurrentLeaderboard();
    }

    private void OnPictureUpdated(bool sucess)
    {
        if (sucess)
        {
            RefreshCurrentLeaderboard();
        }
    }

    private void OnLoginFacebook(bool success)
    {
        if (success)
        {
            GetFriendsListFromFacebook();
        }
        else
        {
            // Clearing the cached name lets the next login request the leaderboard again.
            _lastLeaderboardName = string.Empty;
            PositionCircle.SetActive(false);
            SelfPosition.text = string.Empty;
        }
    }

    private string FormatNameOnLeaderboard(string name)
    {
        if (!string.IsNullOrEmpty(name))
        {
            // Keeps the first word in capitals; a word of 8 or more letters becomes 5 letters plus
            // "...", so "ALEXANDRA" becomes "ALEXA...", while "MICHAEL" (7 letters) stays as it
            // is.
            name = name.Split(' ')[0].ToUpper();
            if (name.Length >= 8)
            {
                name = name.Substring(0, 5) + "...";
            }
            return name;
        }
        // A null or empty name shows the localized guest label.
        return SellariaLocalization.Instance.GetValue("Leaderboard_Guest");
    }

    /// <summary>
    /// Calls to this method are compiled away unless SELLARIA_DEBUG_ON is defined.
    /// </summary>
    [Conditional("SELLARIA_DEBUG_ON")]
    void PrintUVs(string playerId, Vector2[] uvs)
    {
        StringBuilder sb = new StringBuilder();

        sb.Append("Highscore: Player " + playerId + " has UVs : {");

        for (int i = 0; i < uvs.Length; ++i)
        {
            sb.Append(uvs[i].ToString());
        }

        sb.Append("}");
    }

    void RefreshCurrentLeaderboard()
    {
        ClearEntries();
        _availableIdsToSendLife.Clear();

        if (_lastLeaderboardRequest != null && _lastLeaderboardRequest.Items != null)
        {
            float currentX = _kLeftPadding;
            for (int i = 0; i < _lastLeaderboardRequest.Items.Count; i++)
            {
                MirrorsPlayer.LeaderboardEntry entry = _lastLeaderboardRequest.Items[i];
                UILeaderboardEntry entryUI = Instantiate(LeaderboardEntryPrefab);
                entryUI.transform.parent = LeaderboardEntryParent;
                entryUI.transform.localPosition = new Vector3(currentX, 0, 0);
                entryUI.transform.localScale = new Vector3(0.95f, 0.95f, 0.95f);

                entryUI.LabelName.text = FormatNameOnLeaderboard(entry.Player.Name);
                entryUI.LabelScore.text = SellariaLocalization.Instance.GetFormattedInt(entry.Value);
                entryUI.LabelPosition.text = (i + 1).ToString();
                

                // The player's row is the one with the active player's id, or, when there is no
                // active player, the row whose player id is null.
                if (MirrorsCache.Instance.ActivePlayer != null && entry.Player.Id == MirrorsCache.Instance.ActivePlayer.Id
                    || MirrorsCache.Instance.ActivePlayer == null && entry.Player.Id == null)
                {
                    SelfPosition.text = entry.Rank.ToString();
                    PositionCircle.SetActive(true);
                    // At index 0 the first-place colour set below is used instead of the player
                    // colour.
                    if (i != 0)
                        entryUI.SetColor(UILeaderboardEntry.CurrentUserColor);
                    _playerXPosition = currentX;
                    // Hiding the gift circle on the player's own entry makes the gift check below
                    // skip it.
                    entryUI.GiveLifeCircle.SetActive(false);
                }

                if (i == 0)
                {
                    entryUI.SetColor(UILeaderboardEntry.FirstPlaceColor);
                    entryUI.SetFirstPlaceIcon(FirstPlaceIcon);
                }

                // Gift state applies only to entries whose name matches a Facebook friend. A
                // friend who was already gifted gets a disabled checkmark; any other friend gets
                // an active gift icon and is added to the give-to-all list.
                if (entryUI.GiveLifeCircle.activeSelf && entry.Player.Name != null && _friends.ContainsKey(entry.Player.Name))
                {
                    entryUI.FacebookId = _friends[entry.Player.Name];
                    if (HomePlayerProfile.LifeGifting.IsAlreadySendToId(_friends[entry.Player.Name], 1))
                    {
                        entryUI.GiveLifeCollider.enabled = false;
                        entryUI.GiveLifeIcon.SetSprite("CheckMark");
                        entryUI.GiveLifeIcon.scale = Vector3.one;
                    }
                    else
                    {
                        entryUI.GiveLifeCollider.enabled = true;
                        entryUI.GiveLifeIcon.SetSprite("LifeGifting");
                        entryUI.GiveLifeIcon.scale = new Vector3(.55f, .55f, 1);
                        _availableIdsToSendLife.Add(_friends[entry.Player.Name]);
                    }
                }

                // Avatars share one atlas, and each mesh UV is scaled and offset into the player's
                // rectangle: u = 0.5 with width 0.25 and x = 0.5 gives 0.625.
                var avatarEntry = AvatarImageManager.Instance.GetPlayerEntry(entry.Player.Id);
                if (avatarEntry != null)
                {
                    // Setting sharedMaterial changes every renderer that uses this material, while
                    // MeshFilter.mesh gives this entry its own mesh copy to remap.
                    entryUI.Image.GetComponent<Renderer>().sharedMaterial.mainTexture = AvatarImageManager.Instance.Atlas;

                    Mesh mesh = entryUI.Image.GetComponent<MeshFilter>().mesh;
                    Vector2[] uvs = mesh.uv;
                    Vector2[] newUVs = new Vector2[uvs.Length];

                    for (int j = 0; j < uvs.Length; j++)
                    {
                        newUVs[j] = new Vector2(uvs[j].x * avatarEntry.AltasUVs.width + avatarEntry.AltasUVs.x, uvs[j].y * avatarEntry.AltasUVs.height + avatarEntry.AltasUVs.y);
                    }

                    mesh.uv = newUVs;
                }
                else
                {
                    // Using .material gives this renderer its own material instance, so clearing
                    // the texture does not affect entries that show avatars.
                    entryUI.Image.GetComponent<Renderer>().material.mainTexture = null;
                }


                currentX += _kItemWidth;
                _leaderboardItems.Add(entryUI.gameObject);
            }
            // Total content width, which is the last step position plus the right padding.
            _totalWidth = currentX + _kRightPadding;

            if (_lastLeaderboardRequest.Items.Count > 0)
            {
                ScrollableArea.ContentLength = _totalWidth;

                float rightAnchorWorldPos;
                //If GameHUD is not initialized, it is most likely because the player open the highscore from the map and hasn't play yet
                if (GameHUD.Instance == null)
                    rightAnchorWorldPos = MapScreen.Instance.AnchorPointRight.transform.position.x;
                else
                    rightAnchorWorldPos = GameHUD.Instance.AnchorTopRight.transform.position.x;
                float scrollableAreaAnchor = ScrollableArea.transform.position.x;
                // The visible length is the world distance from the scroll area to the right
                // screen anchor, divided by the area's world x scale to get local units.
                float width = Mathf.Abs(scrollableAreaAnchor - rightAnchorWorldPos);
                ScrollableArea.VisibleAreaLength = width / ScrollableArea.transform.lossyScale.x;
            }
        }
    }

    void ClearEntries()
    {
        while (_leaderboardItems.Count > 0)
        {
            // Removing from the end keeps the remaining indices valid.
            Destroy(_leaderboardItems[_leaderboardItems.Count - 1]);
            _leaderboardItems.RemoveAt(_leaderboardItems.Count - 1);
        }
    }


    void OnPinClick()
    {
        // A real entry position is never 0, because the first entry starts at 1.1, so 0 means the
        // player's entry was not found.
        if (_playerXPosition != 0)
        {
            StartCoroutine(ScrollToPosition());
        }
    }

    void AddFriendsClicked()
    {
        if (HomePlayerProfile.Stats.FirstTimeFBInvite) 
        {
            UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.FacebookEvent("invite.first_time_invite", -1));
            HomePlayerProfile.Stats.FirstTimeFBInvite = false;
        }
        else
            UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.FacebookEvent("invite.invite", -1));

        ServerCommandManager.Instance.InviteFacebookFriendsToPlay();
    }

    void GiveLifeToAll()
    {
        ServerCommandManager.Instance.SendLivesToFriends(_availableIdsToSendLife);
    }

    private float GetScrollPercent(float targetPosition)
    {
        // Maps a content x position to the scroll value that centres it; with visible length 6,
        // content 20 and target 10 the result is (10 − 3) / 14 = 0.5.
        return (targetPosition - ScrollableArea.VisibleAreaLength * .5f) / (ScrollableArea.ContentLength - ScrollableArea.VisibleAreaLength);
    }

    IEnumerator ScrollToPosition()
    {
        float time = 1.0f;
        
        float percentage = ScrollableArea.Value;
        // Adding 1, which is half an item width, aims at the middle of the player's entry.
        float targetPosition = _playerXPosition + 1;
        float positionPercentage = GetScrollPercent(targetPosition);


        // Moves one full scroll range per second (time = 1) toward the target, then snaps exactly
        // onto it.
        if (percentage < positionPercentage)
        {
            while (percentage < positionPercentage)
            {
                yield return null;
                percentage += Time.deltaTime / time;
                ScrollableArea.Value = percentage;
            }
        }
        else
        {
            while (percentage > positionPercentage)
            {
                yield return null;
                percentage -= Time.deltaTime / time;
                ScrollableArea.Value = percentage;
            }
        }
        ScrollableArea.Value = positionPercentage;
        yield break;
    }
}
