/*
 * Builds one packed texture of player avatar pictures, plus a lookup from player id to that
 * picture's UV rectangle, so many avatars can be drawn from one texture. A caller runs
 * CoroutineRefreshFriends with a friends list. It downloads each avatar in turn, packs them into
 * Atlas, then replaces the repository with a new one that maps each pictured player to its rect.
 * GetPlayerEntry reads that repository afterwards. The repository is kept in memory and counts as
 * stale when the active player changes or it grows older than CacheTimeoutHours.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using UnityEngine;

public class AvatarImageManager : MonoBehaviour
{
    const string ATLAS_PATH = "/Temp/AvatarImageManager/Atlas.png";
    const string REPOSITORY_PATH = "/Temp/AvatarImageManager/Repository.json";

    /// <summary>
    /// Age in hours after which MustRefreshPlayers treats the repository as stale; with 1.0, a
    /// repository built 90 minutes ago is 1.5 hours old and is rebuilt.
    /// </summary>
    public float CacheTimeoutHours = 1.0f;

    private PlayerRepository _playerRepository = new PlayerRepository();
    /// <summary>
    /// Set while a refresh is downloading and packing; a second refresh started meanwhile waits for
    /// it to clear and then exits without doing its own work.
    /// </summary>
    private bool _refreshing;
    
    // One Texture2D to save all Playerpictures in one DrawCall (Atlas)
    public Texture2D Atlas
    {
        get;
        set;
    }

    public class PlayerEntry
    {
        /// <summary>
        /// The rectangle PackTextures returned for this player's picture, in the atlas's normalized
        /// UV coordinates.
        /// </summary>
        public Rect AltasUVs
        {
            get;
            set;
        }
    }

    public class PlayerRepository
    {
        /// <summary>
        /// A fresh repository is stamped with the current time but has no MirrorsPlayerId, so it
        /// fails the id check in MustRefreshPlayers unless the active player id is also null.
        /// </summary>
        public PlayerRepository()
        {
            Players = new Dictionary<string, PlayerEntry>();
            Timestamp = DateTime.UtcNow.Ticks;
        }
        public Dictionary<string, PlayerEntry> Players
        {
            get;
            set;
        }
        public long Timestamp
        {
            get;
            set;
        }

        public string MirrorsPlayerId
        {
            get;
            set;
        }

        /// <summary>
        /// Counts rebuilds: each refresh copies the previous value and adds one, so the first
        /// rebuild gives 1.
        /// </summary>
        public int Version
        {
            get;
            set;
        }
    }

    private static AvatarImageManager sInstance;
    /// <summary>
    /// Set in Awake, so it is null until a component has awoken and then refers to the most
    /// recently awoken one.
    /// </summary>
    public static AvatarImageManager Instance
    {
        get { return sInstance; }
    }

    /// <summary>
    /// An empty id mismatches any non-empty active player id, so the next refresh rebuilds even
    /// within the timeout.
    /// </summary>
    public void ClearAllPicture()
    {
        _playerRepository.MirrorsPlayerId = String.Empty;
        _playerRepository.Players.Clear();
    }

    private void Awake()
    {
        sInstance = this;
    }

    /// <summary>
    /// Rebuild conditions are checked in order: no repository, a different active player, then age,
    /// with the stored ticks turned back into a DateTime and measured against UtcNow.
    /// </summary>
    private bool MustRefreshPlayers()
    {
        if (_playerRepository == null)
        {
            return true;
        }

        if (_playerRepository.MirrorsPlayerId != MirrorsCache.Instance.ActivePlayerId)
        {
            return true;
        }

        DateTime repoDateTime = new DateTime(_playerRepository.Timestamp);

        if (DateTime.UtcNow.Subtract(repoDateTime).TotalHours > CacheTimeoutHours)
        {
            return true;
        }
        return false;
    }

    private string GetAtlasPath()
    {
        return Path.Combine(Application.persistentDataPath, ATLAS_PATH);
    }

    private string GetRepositoryPath()
    {
        return Path.Combine(Application.persistentDataPath, REPOSITORY_PATH);
    }

    /// <summary>
    /// Returns null when there is no repository, when the id is null or empty, or when the id has
    /// no entry, such as a friend without an avatar URL or beyond the 64-player cap.
    /// </summary>
    public PlayerEntry GetPlayerEntry(string playerId)
    {
        if (_playerRepository == null)
        {
            return null;
        }
        if (String.IsNullOrEmpty(playerId))
        {
            return null;
        }

        PlayerEntry result = null;
        _playerRepository.Players.TryGetValue(playerId, out result);
        return result;
    }

    #region Coroutines

    public IEnumerator CoroutineRefreshFriends(MirrorsPlayer.FriendsList friendList)
    {
        if (!MustRefreshPlayers())
        {
            yield break;
        }

        if (friendList == null)
        {
            yield break;
        }

        // A caller arriving during another refresh yields once per frame until that refresh ends,
        // then returns and relies on its result.
        if (_refreshing)
        {
            while (_refreshing)
            {
                yield return null;
            }
            yield break;
        }

        _refreshing = true;

        List<MirrorsPlayer.Friend> players = friendList.Result;
        
        //Adding active user profile to show info of user in leaderboards
        if (MirrorsCache.Instance.ActivePlayer != null && !string.IsNullOrEmpty(MirrorsCache.Instance.ActivePlayer.AvatarImageUrl))
        {
            MirrorsPlayer.Friend ourself = new MirrorsPlayer.Friend();
            ourself.Id = MirrorsCache.Instance.ActivePlayer.Id;
            ourself.AvatarImageUrl = MirrorsCache.Instance.ActivePlayer.AvatarImageUrl;
            // The active player is appended after the friends in the list Result returned, so with
            // 64 or more friends it falls outside the cap below and gets no picture.
            players.Add(ourself);
        }

        List<Texture2D> playerPictures = new List<Texture2D>();
        Texture2D playerPictureAtlas = new Texture2D(1, 1, TextureFormat.ARGB32, false);
        // At most 64 players are handled; with 70 entries, only the first 64 are downloaded here
        // and mapped below.
        int playerCount = Mathf.Min(players.Count, 64);


        for (int i = 0; i < playerCount; ++i)
        {
            MirrorsPlayer.Friend player = players[i];
            if (!String.IsNullOrEmpty(player.AvatarImageUrl))
            {
                WWW request = new WWW(player.AvatarImageUrl);
                // Yields until this download finishes, so avatars are fetched one after another.
                yield return request;

                var avatarTexture = new Texture2D(128, 128);
                request.LoadImageIntoTexture(avatarTexture);
                // An 8x8 result is taken as a failed load and replaced with the default picture,
                // so the player still gets a slot in the atlas.
                if (avatarTexture.width == 8 && avatarTexture.height == 8)
                {
                    avatarTexture = ServerCommandManager.Instance.DefaultFacebookPicture;
                }

                playerPictures.Add(avatarTexture);
            }
        }

        // PackTextures grows the 1x1 texture to hold every picture with no padding and at most
        // 1024 pixels per side, and returns one rect per input in playerPictures order.
        Rect[] textUVs = playerPictureAtlas.PackTextures(playerPictures.ToArray(), 0, 1024);
        playerPictureAtlas.wrapMode = TextureWrapMode.Repeat;
        Atlas = playerPictureAtlas;

        int lastVersion = 0;
        if (_playerRepository != null)
        {
            lastVersion = _playerRepository.Version;
        }
        // The old repository is replaced, not cleared; only its version number carries over.
        _playerRepository = new PlayerRepository();
        _playerRepository.Timestamp = DateTime.UtcNow.Ticks;
        _playerRepository.MirrorsPlayerId = MirrorsCache.Instance.ActivePlayerId;
        _playerRepository.Version = lastVersion + 1;

        // Only the players with a picture have one in the atlas, in the same order.
        int picture = 0;
        for (int i = 0; i < playerCount; ++i)
        {
            MirrorsPlayer.Friend player = players[i];
            if (String.IsNullOrEmpty(player.AvatarImageUrl))
                continue;

            PlayerEntry entry = new PlayerEntry();
            // The counter skips players without a URL: for A (URL), B (none), C (URL), A takes
            // textUVs[0] and C takes textUVs[1]. Dictionary.Add throws if two players share an Id.
            entry.AltasUVs = textUVs[picture++];
            _playerRepository.Players.Add(player.Id, entry);
        }

        // Cleared only after the new repository is complete, which releases any coroutines waiting
        // above.
        _refreshing = false;
    }

    #endregion
}
