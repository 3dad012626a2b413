/*
 * Acts as a persistent singleton in the Unity scene that connects the game to the platform social
 * services, through Unity's Social API and an attached GooglePlayManager component. Update drives
 * most of the work with timer fields compared against Time.time: zero means "run on the next
 * logged-in frame", float.MaxValue means idle, and Time.time plus a retry delay schedules a retry
 * after a failure. Achievement descriptions have to load before achievement progress is requested.
 * Leaderboard score requests are queued and fetched one at a time, each success starting the next.
 * Scores and achievement progress reported while signed out are held in dictionaries and sent on
 * the next logged-in frame.
 */
using System;
using System.Security.Cryptography;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System.Linq;

public class GamePlatformServicesManager : MonoBehaviour
{
	
	/// <summary>
	/// Retry delays in seconds, added to Time.time after a failed load; the 5-second score delay
	/// also sets how often a known player id is re-checked in Update.
	/// </summary>
	private const float _kAchievementsRetryTime = 10f;
	private const float _kLeaderboardsRetryTime = 10f;
	private const float _kScoresRetryTime		= 5f;

	/// <summary>
	/// Set by the first Awake or by the lazy Instance getter; it is never cleared.
	/// </summary>
	private static GamePlatformServicesManager _sInstance;
	
	/// <summary>
	/// Chooses which id set GetId and GetAchievementById return; Awake sets it to true.
	/// </summary>
	private bool _useReleaseIDs;
	
	/// <summary>
	/// Receives the old and the new player id when Update sees Social.localUser.id change.
	/// </summary>
	public Action<string, string> OnPlayerChanged;
	
	public Action<List<GamePlatformAchievement>> OnAchievementDescriptionsLoaded;
	public Action<List<GamePlatformAchievement>> OnAchievementProgressLoaded;
	public Action<GamePlatformAchievement> OnAchievementUnlockedLocally;
	public Action OnScoresLoaded;
	public Action OnAuthenticatePlayerSuccess;
	public Action<string> OnAuthenticatePlayerFail;
	public Action OnSignedOut;
	
	public Action<Texture2D> OnFriendImageLoaded;

	/// <summary>
	/// Time.time after which Update compares the platform player id with the cached one again.
	/// </summary>
	private float _nextPlayerChangedCheck;

	#region Player Profile

	/// <summary>
	/// Starts at zero so the first Update fetches the profile; UpdatePlayer then sets it to
	/// MaxValue until FetchPlayerInfo resets it.
	/// </summary>
	private float _askPlayerProfileTime = 0f;
	private GamePlatformServicesData _gamePlatformServicesData; 
	private LocalPlayerInfo _localPlayerInfo = null;
	public LocalPlayerInfo GetLocalPlayerInfo{ get{ return _localPlayerInfo; } }
	public bool IsLogged{
		get{ return IsPlayerAuthenticated;}
	}


	#endregion

	#region Achievements
	
	private float 		_askAchievementsDescriptionTime = 0f;
	/// <summary>
	/// Becomes true only after a description load succeeds, and gates every progress request in
	/// UpdateAchievements.
	/// </summary>
	private bool 		_receivedAchievementsDescription = false;
	private List<GamePlatformAchievement> 		_achievements = new List<GamePlatformAchievement>();
	public List<GamePlatformAchievement> 		Achievements{ get{ return _achievements; }}
	
	private float 		_askAchievementsProgressTime = 0f;
	/// <summary>
	/// Pending achievement completions keyed by platform id, as ratios from 0 to 1; an entry stays
	/// until the platform call for it returns true.
	/// </summary>
	private Dictionary<string, float> _achievementsToPost = new Dictionary<string, float>();

	private bool			_sendAchievementsOnNextLogin = false;

	#endregion

	#region Leaderboards

	private List<GamePlatformLeaderboard> 	_leaderboards = new List<GamePlatformLeaderboard>();
	public List<GamePlatformLeaderboard>	Leaderboards{ get{ return _leaderboards; } }

	
	public enum LeaderboardScopes
	{
		Global,
		Friends
	}

	/// <summary>
	/// Starts at MaxValue, unlike the achievement timers, so no scores are fetched until a Retrieve
	/// call queues a request.
	/// </summary>
	private float _askScoresTime = float.MaxValue;

	/// <summary>
	/// Queue of pending score fetches, consumed from the end of the list.
	/// </summary>
	List<ScoreRequest> _wantedLeaderboardScores = new List<ScoreRequest>();

	/// <summary>
	/// The request currently in flight; the success callback removes this same object from the
	/// queue by reference.
	/// </summary>
	private ScoreRequest _currentScoreRequest = null;

	/// <summary>
	/// Highest pending score per leaderboard id, sent and then cleared by SendScores.
	/// </summary>
	private Dictionary<string, long> _scoresToPost = new Dictionary<string, long>();

	private bool			_sendScoresOnNextLogin = false;
	#endregion

	#region Social

	GooglePlayManager _googlePlayManagerInstance = null;

	#endregion

	#region Unity

	/// <summary>
	/// Creates a new GameObject with this component if no instance exists yet; AddComponent runs
	/// Awake, which also registers the instance.
	/// </summary>
	public static GamePlatformServicesManager Instance
	{
		get{
			if( _sInstance == null )
			{
				GameObject go = new GameObject( typeof(GamePlatformServicesManager).Name );
				
				_sInstance = go.AddComponent<GamePlatformServicesManager>();
			}
			
			return _sInstance;
		}
	}

	public bool IsPlayerAuthenticated
	{
		get
		{return Social.localUser.authenticated;}
	}
	
	/// <summary>
	/// Keeps the object across scene loads and attaches the GooglePlayManager that authentication,
	/// profile reads and achievement posting go through.
	/// </summary>
	private void Awake()
	{
		if( _sInstance == null )
		{
			_sInstance = this;
		}
		
		GameObject.DontDestroyOnLoad( this.gameObject );
		_useReleaseIDs = true;
		_sInstance.name = typeof(GooglePlayManager).Name;
		_sInstance._googlePlayManagerInstance = gameObject.AddComponent<GooglePlayManager>();
	}

	/// <summary>
	/// Hooks the static GooglePlayManager sign-in events, so sign-in results reach the callbacks in
	/// the Google region below.
	/// </summary>
	public void Start()
	{
		GooglePlayManager.OnSignInSucceeded += GoogleOnSignInSuccess;
		GooglePlayManager.OnSignInFailed += GoogleOnSignInFail;
		GooglePlayManager.OnSignedOut += GoogleOnSignedOut;
	}
	
	/// <summary>
	/// Starts authentication and marks descriptions to be loaded; the load itself waits in Update
	/// until IsLogged is true.
	/// </summary>
	public void Login()
	{
		AuthenticatePlayer();
		RetrieveAchievementDescriptions();
	}

	public void SetGamePlatformServicesData(GamePlatformServicesData data)
	{
		_gamePlatformServicesData = data;
	}

	public void AuthenticatePlayer()
	{
		Debug.Log ("******************AuthenticatePlayer******************");
		_googlePlayManagerInstance.GoogleAuthenticate();
	}

	/// <summary>
	/// Polls the player id, then runs timed loads and queued sends only while logged in, and
	/// finally checks the profile timer. While no id is known the poll repeats every 0.5 s, and
	/// every 5 s once an id is cached.
	/// </summary>
	public void Update()
	{
		if( Time.time > _nextPlayerChangedCheck )
		{
			string currentPlayerId = string.Empty;
			string previousPlayerId = string.Empty;			
			
			currentPlayerId = Social.localUser.id;
			if(_localPlayerInfo != null)
				previousPlayerId = _localPlayerInfo.PlayerId;
			
			// On a change, the cached id is replaced before the event fires, so handlers get (old,
			// new); the first id seen gives an empty old id.
			if( previousPlayerId != currentPlayerId )
			{
					string oldPlayerId = previousPlayerId;
					previousPlayerId = currentPlayerId;
					if(_localPlayerInfo == null)
						_localPlayerInfo = new LocalPlayerInfo();
					_localPlayerInfo.PlayerId = currentPlayerId;
					
					if( OnPlayerChanged != null )
						OnPlayerChanged( oldPlayerId, previousPlayerId );
			}

			if(_localPlayerInfo != null)
				previousPlayerId = _localPlayerInfo.PlayerId;
			if(string.IsNullOrEmpty(previousPlayerId))
			{
				_nextPlayerChangedCheck = Time.time + 0.5f;
			}
			else
			{
				_nextPlayerChangedCheck = Time.time + _kScoresRetryTime;
			}
		}

		// Pending sends run after the loads, in the first logged-in frame after SendScores or
		// SendAchievements deferred them.
		if (IsLogged)
		{
			UpdateAchievements();
			UpdateScores();

			if (_sendAchievementsOnNextLogin)
			{
				SendAchievements ();
				_sendAchievementsOnNextLogin = false;
			}
			
			if (_sendScoresOnNextLogin)
			{
				SendScores ();
				_sendScoresOnNextLogin = false;
			}
		}
		UpdatePlayer();
	}
	
	#endregion
	
	#region Player Profile
	
	/// <summary>
	/// Only re-arms the timer; the fetch happens in the next UpdatePlayer call, which runs even
	/// while signed out.
	/// </summary>
	public void FetchPlayerInfo()
	{
		_askPlayerProfileTime = 0f;
	}
	
	private void UpdatePlayer()
	{
		if( Time.time > _askPlayerProfileTime ) 
		{
			_askPlayerProfileTime = float.MaxValue;
			DoRetrievePlayerProfile();
		}
	}
	
	/// <summary>
	/// Replaces the cached object, so any fields other than id, name and avatar URL set earlier on
	/// it are lost.
	/// </summary>
	private void DoRetrievePlayerProfile()
	{
		 _localPlayerInfo = new LocalPlayerInfo();
		 _localPlayerInfo.PlayerId = _googlePlayManagerInstance.GetCurrentPlayerId ();
		 _localPlayerInfo.PlayerName = _googlePlayManagerInstance.GetCurrentPlayerDisplayName ();
		 _localPlayerInfo.AvatarUrl  = _googlePlayManagerInstance.GetCurrentPlayerImagePath ();
	}
	#endregion
	
	#region Leaderboards
	
	/// <summary>
	/// Needs SetGamePlatformServicesData to have been called first, since it walks the configured
	/// leaderboards. It replaces the whole queue with a Friends and a Global request per
	/// leaderboard. Because the queue is read from its end, the Global scores of the last
	/// configured leaderboard load first. The timer is started only when the queue was empty,
	/// because a non-empty queue already has a fetch chain or a retry pending.
	/// </summary>
	public void RetrieveAllLeaderboardScores()
	{
		if( _wantedLeaderboardScores.Count == 0 )
		{
			_askScoresTime = 0f;
		}
		_wantedLeaderboardScores.Clear();

		foreach(GamePlatformServicesData.Leaderboard l in this._gamePlatformServicesData.Leaderboards)
		{
			_wantedLeaderboardScores.Add( new ScoreRequest( l.Type, LeaderboardScopes.Friends ) );
			_wantedLeaderboardScores.Add( new ScoreRequest( l.Type, LeaderboardScopes.Global ) );
		}
	}
	
	/// <summary>
	/// Adds one request unless an equal type and scope pair is already queued, so repeated calls do
	/// not fetch twice.
	/// </summary>
	public void RetrieveLeaderboardScores( string type, LeaderboardScopes scope )
	{
		if( _wantedLeaderboardScores.Count == 0 )
		{
			_askScoresTime = 0f;
		}
		
		if( _wantedLeaderboardScores.Find( ( ScoreRequest l )=> { return l.LeaderboardType == type && l.Scope == scope; } ) == null )
		{
			_wantedLeaderboardScores.Add( new ScoreRequest( type, scope ) );
		}
	}
	
	/// <summary>
	/// Loads one page of scores for the mapped leaderboard id. It rebuilds the matching local list
	/// (index 0, Global, fills Scores; Friends fills FriendsScore), then loads the user profiles of
	/// those scores to fill IsFriend and Alias before reporting success. A failed load leaves the
	/// request at the end of the queue, so the retry fetches it first.
	/// </summary>
	private void DoRetrieveLeaderboardScores( string type, LeaderboardScopes scope )
	{
		string id;
		GetLeaderboardInfoFromType(type, out id);
		ILeaderboard lb = Social.CreateLeaderboard();
			lb.id = id;
			lb.userScope = scope == LeaderboardScopes.Global ? UserScope.Global : UserScope.FriendsOnly;
			
			lb.LoadScores( ( bool success )=>
			              {
				if( success == false )
				{
					OnRetrieveScoresFailedCallback( "Failed to load the scores of Leaderboard: " + lb.id );
				}
				else
				{
					GamePlatformLeaderboard leaderboard = GetLeaderboardById( lb.id );
					
					// The cast relies on Global being the first enum member, value 0.
					var scoresList = ( int )scope == 0 ? leaderboard.Scores : leaderboard.FriendsScore;
					
					scoresList.Clear();

					List<string> userIds = new List<string>(scoresList.Count);
					if(lb.scores.Length > 0)
					{
						foreach( IScore score in lb.scores )
						{
							GamePlatformScore gpscore = new GamePlatformScore();
							
							gpscore.Date = score.date;
							gpscore.FormattedValue = score.formattedValue;
							
							gpscore.PlayerId = score.userID;
							userIds.Add(score.userID);
							
							gpscore.Rank = score.rank;
							gpscore.Value = score.value;
								
							scoresList.Add( gpscore );
						}
					}

					// Runs even with no scores, so the success callback, and with it the next
					// queued fetch, always follows a successful score load.
					Social.LoadUsers(userIds.ToArray(), (users) => { 
						
						if(userIds.Count > 0)
						{
							foreach(IUserProfile profile in users)
							{
								GamePlatformScore score = scoresList.Find( ( GamePlatformScore s )=> s.PlayerId == profile.id );
								if( score != null )
								{
									score.IsFriend = profile.isFriend;
									score.Alias = profile.userName;
								}
							}
						}
						
						OnRetrieveScoresSuccessCallback();
						
					} );
				}
			} );
	}
	
	/// <summary>
	/// Reverse lookup from a platform id to the configured type; gives an empty type and false when
	/// nothing matches or no data is set.
	/// </summary>
	public bool GetLeaderboardInfoFromId( string id, out string type )
	{
		if(_gamePlatformServicesData != null)
		{
			foreach(GamePlatformServicesData.Leaderboard l in this._gamePlatformServicesData.Leaderboards)
			{
				if(id == l.GetId(this._useReleaseIDs))
				{
					type = l.Type;
					return true;
				}
			}
		}
		type = string.Empty;
		return false;
	}
	
	/// <summary>
	/// Gives the id for the current release setting, or an empty id and false when the type is
	/// unknown or no data is set.
	/// </summary>
	public bool GetLeaderboardInfoFromType( string type , out string id )
	{
		if( _gamePlatformServicesData != null )
		{
			foreach( GamePlatformServicesData.Leaderboard l in this._gamePlatformServicesData.Leaderboards )
			{
				if( l.Type == type )
				{
					id = l.GetId( _useReleaseIDs );
					return true;
				}
			}
		}
		id = string.Empty;
		return false;
	}
	
	/// <summary>
	/// Returns a non-null entry for any configured type, even one whose scores have not loaded yet,
	/// because GetLeaderboardById creates missing entries.
	/// </summary>
	public GamePlatformLeaderboard GetLeaderboard( string type )
	{
		string id;
		if( GetLeaderboardInfoFromType( type, out id ) )
		{
			return GetLeaderboardById( id );
		}
		return null;
	}
	
	/// <summary>
	/// Find-or-create: the first lookup of an id adds an empty leaderboard to _leaderboards.
	/// </summary>
	private GamePlatformLeaderboard GetLeaderboardById( string id )
	{
		GamePlatformLeaderboard leaderboard = _leaderboards.Find( ( GamePlatformLeaderboard l )=> { return l.LeaderboardId == id; } );
		
		if( leaderboard == null )
		{
			leaderboard = new GamePlatformLeaderboard();
			leaderboard.LeaderboardId = id;
			_leaderboards.Add( leaderboard );
		}
		
		return leaderboard;
	}

	private void OnRetrieveLeaderboardsSuccessCallback()
	{
	}
	
	private void OnRetrieveLeaderboardsFailedCallback( string message )
	{
		Debug.Log( "GamePlatformServicesManager - OnLeaderboardsFailedCallback:" + message );
	}
	
	/// <summary>
	/// Setting the timer to MaxValue before fetching stops later frames from starting a second
	/// fetch while one is in flight.
	/// </summary>
	private void UpdateScores()
	{
		if( Time.time > _askScoresTime )
		{
			_askScoresTime = float.MaxValue;
			
			if( _wantedLeaderboardScores.Count > 0 )
			{
				RetrieveNextLeaderboardScores();
			}
		}
	}

	/// <summary>
	/// Takes the last queued request without removing it; removal happens only on success.
	/// </summary>
	private bool RetrieveNextLeaderboardScores()
	{
		if( _wantedLeaderboardScores.Count > 0 )
		{
			_currentScoreRequest = _wantedLeaderboardScores[_wantedLeaderboardScores.Count - 1];
			DoRetrieveLeaderboardScores( _currentScoreRequest.LeaderboardType, _currentScoreRequest.Scope );
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Every queued score is removed after the report calls are made, whatever their result;
	/// failures are only logged. While signed out, nothing is removed and Update sends everything
	/// after login.
	/// </summary>
	public void SendScores( )
	{
		if(this.IsLogged)
		{
			foreach( KeyValuePair<string, long> score in _scoresToPost )
			{
				Social.ReportScore( score.Value, score.Key, (bool success) => {
					if(!success) 
					{
						Debug.LogWarning(string.Format("Failed to Report Score: {0} to Leaderboard: {1}", score.Value, score.Key));
					}
				});
			}
			_scoresToPost.Clear();
		}
		else
		{
			_sendScoresOnNextLogin = true;
		}
	}
	
	public void ShowLeaderboardScreen( string type  )
	{
		string id;
		GetLeaderboardInfoFromType( type, out id );
	}
	
	/// <summary>
	/// Keeps only the highest pending value per leaderboard: reporting 100, then 80, then 150
	/// leaves 150 queued. Types with no configured id are ignored.
	/// </summary>
	public void ReportScore ( string type, long score ) 
	{
		string id;
		GetLeaderboardInfoFromType( type, out id );
		
		if( string.IsNullOrEmpty( id ) == false )
		{
			if( _scoresToPost.ContainsKey( id ) == false || score > _scoresToPost[id] )
			{
				_scoresToPost[id] = score;
			}
		}
	}
	
	/// <summary>
	/// Fires OnScoresLoaded once for each leaderboard and scope that loads. When the queue empties,
	/// the chain stops and the timer stays at MaxValue.
	/// </summary>
	private void OnRetrieveScoresSuccessCallback()
	{
		if( _wantedLeaderboardScores.Count > 0 )
		{
			_wantedLeaderboardScores.Remove( _currentScoreRequest );
		}
		
		RetrieveNextLeaderboardScores();
		
		if( OnScoresLoaded != null )
		{
			OnScoresLoaded();
		}
	}
	
	/// <summary>
	/// Only sets the retry time; the failed request stays queued for UpdateScores to pick up again.
	/// </summary>
	private void OnRetrieveScoresFailedCallback( string message )
	{
		Debug.Log( "GamePlatformServicesManager - OnRetrieveScoresFailedCallback:" + message );
		_askScoresTime = Time.time + _kScoresRetryTime;
	}

	#endregion
	
	#region Achievements Methods

	/// <summary>
	/// Descriptions and progress each load once per request, since both timers go to MaxValue until
	/// a public Retrieve call or a failure callback re-arms them.
	/// </summary>
	private void UpdateAchievements()
	{
		if( Time.time > _askAchievementsDescriptionTime )
		{
			// Requests the descriptions; their success callback sets the flag that lets the
			// progress request below run.
			_askAchievementsDescriptionTime = float.MaxValue;
			DoRetrieveAchievementDescriptions();
		}
		
		if( Time.time > _askAchievementsProgressTime && _receivedAchievementsDescription)
		{
			DoRetrieveAchievementProgression();
			
			_askAchievementsProgressTime = float.MaxValue;
		}
	}
	
	#region Reset achievements
	public void ResetGameCenter()
	{
	}

	/// <summary>
	/// On success, clears the local step counts only; completion ratios and unlock flags are left
	/// as they are.
	/// </summary>
	private void HandleAchievementReset(bool status)
	{
		Debug.Log(status ? "Debug:: Reset succeeded": "Debug:: Reset Failed");
		if(status)
		{
			for(int i = 0; i < Achievements.Count; i++)
			{
				Achievements[i].CompletionSteps = 0;
			}
		}
	}

	#endregion
	#region Achievements Descriptions
	public void RetrieveAchievementDescriptions()
	{
		_askAchievementsDescriptionTime = 0f;
	}
	
	/// <summary>
	/// Merges the descriptions into _achievements by identifier, creating entries the first time
	/// and refreshing text and points on later loads. An empty result counts as a failure and is
	/// retried after 10 s.
	/// </summary>
	private void DoRetrieveAchievementDescriptions()
	{
		Social.LoadAchievementDescriptions( ( IAchievementDescription[]  achDescriptions )=>
		                                   {
			if( achDescriptions.Length > 0 )
			{
				
				foreach( IAchievementDescription achDesc in achDescriptions)
				{
					GamePlatformAchievement achievement = _achievements.Find( ( GamePlatformAchievement a )=> { return a.Identifier == achDesc.id; } );
					
					if( achievement == null )
					{
						achievement = new GamePlatformAchievement();
						achievement.Identifier = achDesc.id;
						
						_achievements.Add( achievement );
					}
					
					achievement.Title = achDesc.title;
					achievement.UnachievedDescription = achDesc.unachievedDescription;
					achievement.AchievedDescription   = achDesc.achievedDescription;
					achievement.IsHidden = achDesc.hidden;
					achievement.PointValue = achDesc.points;
				}
				
				OnRetrieveAchievementDescriptionsSuccessCallback();
			}
			else
			{
				OnRetrieveAchievementDescriptionsFailedCallback( "Failed to retrieve Achievement Descriptions." );
			}
		} );
	}
	#endregion
	#region Achievements Progress
	
	/// <summary>
	/// Queues a description load first if none has succeeded yet; the progress request then waits
	/// for it in UpdateAchievements.
	/// </summary>
	public void RetrieveAchievementProgression()
	{
		if( _receivedAchievementsDescription == false )
		{
			RetrieveAchievementDescriptions();
		}
		_askAchievementsProgressTime = 0f;
	}
	
	/// <summary>
	/// Copies platform progress into achievements that are already described and skips unknown ids.
	/// Steps are derived from the configured counter total: 37.5 percent with 8 counters gives
	/// 0.375 × 8 = 3 after truncation. An empty result is treated as a failure and retried after 10
	/// s.
	/// </summary>
	private void DoRetrieveAchievementProgression()
	{
		Social.LoadAchievements( ( IAchievement[]  achievements )=>
		                        {
			if( achievements.Length > 0 )
			{
				foreach( IAchievement ach in achievements )
				{
					GamePlatformAchievement achievement = _achievements.Find( ( GamePlatformAchievement a )=> { return a.Identifier == ach.id; } );
					GamePlatformServicesData.Achievement achData = GetAchievementDataById( ach.id );
					
					if( achievement != null )
					{
						achievement.IsHidden = ach.hidden;
						achievement.IsUnlocked = ach.completed;
						achievement.LastReportedDate = ach.lastReportedDate;
						achievement.CompletionRatio = ach.percentCompleted / (double)100;
						achievement.CompletionSteps = (int)(achievement.CompletionRatio * achData.ProgressCounters);
						achievement.CompletionStepsTotal = achData.ProgressCounters;
					}
				}
				
				OnRetrieveAchievementProgressSuccessCallback();
			}
			else
			{
				OnRetrieveAchievementProgressFailedCallback( "Failed to retrieve Achievement Progress." );
			}
		} );
	}

	#endregion
	#region Achievements Send
	/// <summary>
	/// Iterates over a copy so that entries can be removed during the loop. Achievements configured
	/// with more than one progress counter are sent as increments, the others as unlocks. Entries
	/// whose call returns false stay queued for a later send.
	/// </summary>
	public void SendAchievements()
	{
		if (this.IsLogged) 
		{
			foreach(KeyValuePair<string, float> achievement in new List<KeyValuePair<string, float>>(_achievementsToPost))
			{
				GamePlatformServicesData.Achievement achData = GetAchievementDataById(achievement.Key);
				bool reportAchievement = false;
				if (achData.ProgressCounters > 1)
				{
					reportAchievement = _googlePlayManagerInstance.IncrementAchievement(achievement.Key, achievement.Value);

					if (reportAchievement)
						_achievementsToPost.Remove(achievement.Key);
				}
				else
				{
					reportAchievement = _googlePlayManagerInstance.UnlockAchievement(achievement.Key, achievement.Value);

					if (reportAchievement)
						_achievementsToPost.Remove(achievement.Key);
				}
			}
		}
		else
		{
			_sendAchievementsOnNextLogin = true;
		}
	}

	public void ShowAchievementsScreen()
	{
		Social.ShowAchievementsUI();
	}
	
	/// <summary>
	/// Converts a counter into a clamped completion ratio: 3 of 10 gives 0.3. It queues the ratio
	/// only if it beats both the pending value and the locally known CompletionRatio; otherwise it
	/// returns without changes. When it does queue, the matching local achievement is updated at
	/// once.
	/// </summary>
	public void ReportAchievementCounter ( string type, int progressCounter ) { 
		string id; int count;
		this.GetAchievementInfoFromType(type, out id, out count);
		if(!string.IsNullOrEmpty(id)) { 
			float newCompletion = Mathf.Clamp((float)progressCounter /(float) count, 0.0f, 1.0f);
			//Bug with image unlock (need at least 1%
			if(progressCounter != 0 && newCompletion < 0.01f)
				newCompletion = 0.01f;
			// Example: 1 of 200 gives 0.005, raised to 0.01 above. If 0.02 is already pending,
			// nothing changes.
			if(!this._achievementsToPost.ContainsKey(id) || newCompletion > this._achievementsToPost[id]) { 
				if(this._achievements != null) { 
					foreach(GamePlatformAchievement a in this._achievements)
						if(a.Identifier == id) { 
								if(Mathf.Clamp((float)(a.CompletionRatio), 0.0f, 1.0f) >= newCompletion) {
									return;
								} else {
									a.CompletionRatio = newCompletion;
									a.CompletionSteps = progressCounter;
									a.CompletionStepsTotal = count;
									break;
								}
						}
				}
				this._achievementsToPost[id] = newCompletion;
			}
		}
	}

	/// <summary>
	/// Returns null when no services data has been set.
	/// </summary>
	public GamePlatformServicesData.Achievement GetAchievementDataById( string id )
	{
		if( _gamePlatformServicesData != null )
		{
			return _gamePlatformServicesData.GetAchievementById( id, _useReleaseIDs );
		}
		return null;
	}
	
	/// <summary>
	/// Outputs an empty id and 0 counters when the type is unknown or no data is set, which callers
	/// test through the empty id.
	/// </summary>
	public void GetAchievementInfoFromType( string type, out string id, out int progressCounters )
	{
		id = string.Empty;
		progressCounters = 0;
		if( _gamePlatformServicesData != null )
		{
			GamePlatformServicesData.Achievement achievement =
				_gamePlatformServicesData.GetAchievement( type );
			if( achievement != null )
			{
				id = achievement.GetId( _useReleaseIDs );
				progressCounters = achievement.ProgressCounters;
			}
		}
	}

	private void OnRetrieveAchievementDescriptionsSuccessCallback()
	{
		Debug.Log( "GamePlatformServicesManager - OnRetrieveAchievementDescriptionsSuccessCallback" );
		_receivedAchievementsDescription = true;

		if( OnAchievementDescriptionsLoaded != null )
		{
			OnAchievementDescriptionsLoaded( _achievements );
		}
	}
	
	/// <summary>
	/// Schedules another description load 10 s later; the flag stays false, so progress stays
	/// blocked until then.
	/// </summary>
	private void OnRetrieveAchievementDescriptionsFailedCallback( string message )
	{
		_askAchievementsDescriptionTime = Time.time + _kAchievementsRetryTime;
		
		Debug.Log( "GamePlatformServicesManager - OnRetrieveAchievementDescriptionsFailedCallback:" + message );
	}
	
	private void OnRetrieveAchievementProgressSuccessCallback()
	{
		Debug.Log( "GamePlatformServicesManager - OnRetrieveAchievementProgressSuccessCallback" );
		
		if( OnAchievementProgressLoaded != null )
		{
			OnAchievementProgressLoaded( _achievements );
		}
	}
	
	/// <summary>
	/// Schedules the next progress load 10 s later; this runs only while the player is logged in.
	/// </summary>
	private void OnRetrieveAchievementProgressFailedCallback( string message )
	{
		_askAchievementsProgressTime = Time.time + _kAchievementsRetryTime;
		Debug.Log( "GamePlatformServicesManager - OnRetrieveAchievementProgressFailedCallback:" + message );
	}
	
	/// <summary>
	/// Linear search by identifier; returns null for achievements that no description load has
	/// added.
	/// </summary>
	public GamePlatformAchievement GetAchievement( string id )
	{
		foreach( GamePlatformAchievement a in Achievements )
		{
			if( a.Identifier == id )
			{
				return a;
			}
		}
		return null;
	}

	#endregion
	#endregion
	#region Google
	private void GoogleOnSignInSuccess()
	{
		if(OnAuthenticatePlayerSuccess != null)
		{
			OnAuthenticatePlayerSuccess();
		}
		// Both loads are requested on sign-in; progress waits until descriptions have been
		// received.
		RetrieveAchievementDescriptions();
		RetrieveAchievementProgression();
	}

	/// <summary>
	/// Forwards the failure with an empty message, since the GooglePlayManager event carries none.
	/// </summary>
	private void GoogleOnSignInFail()
	{
		if(OnAuthenticatePlayerFail != null)
		{
			OnAuthenticatePlayerFail(string.Empty);
		}
	}

	private void GoogleOnSignedOut()
	{
		Debug.Log ("GamePlatformServicesManager - GoogleOnSignedOut");
		if(OnSignedOut != null)
		{
			OnSignedOut();
		}
	}
	#endregion
	/// <summary>
	/// Treats the value as a count of milliseconds and converts it to ticks (1 ms is 10,000 ticks
	/// of 100 ns), so 1 becomes 10,000 ticks. A value of -1 gives the default DateTime.
	/// </summary>
	private DateTime GetDateTimeFromGoogleTimeStamp(long timestamp)
	{
		if(timestamp == -1)
			return default(System.DateTime);
		return new System.DateTime(10000 * timestamp);
   }

	/// <summary>
	/// Plain data holder for the signed-in player. The four-argument constructor sets only the key
	/// URL, signature, salt and timestamp.
	/// </summary>
	public class LocalPlayerInfo
	{
		public string PublicKeyUrl;
		public string Signature;
		public string Salt;
		public ulong TimeStamp;
		public string PlayerName;
		public string PlayerId;
		public string AvatarUrl;
		public List<FriendInfo> FriendsInfo;
		//PlayerPic
		public byte[] TexturePlayerImageByteArray;
		public string TexturePlayerImageToString;
		public Texture2D TexturePlayerImage;
		public string TexturePlayerImageMd5Encoded;

		public LocalPlayerInfo () {}

		public LocalPlayerInfo(string publicKeyUrl, string signature, string salt, ulong timeStamp)
		{
			PublicKeyUrl = publicKeyUrl;
			Signature = signature;
			Salt = salt;
			TimeStamp = timeStamp;
		}
	}

	public class FriendInfo
	{
		public string FriendID;
		public string FriendDisplayName;
		public Texture2D FriendImage;

		public FriendInfo () {}
	}


	/// <summary>
	/// One queued score fetch. Instances are compared by reference when removed from the queue, and
	/// by field values when duplicates are checked.
	/// </summary>
	private class ScoreRequest
	{
		public string LeaderboardType;
		public LeaderboardScopes Scope;
		
		public ScoreRequest( string leaderboardType, LeaderboardScopes scope )
		{
			this.LeaderboardType = leaderboardType;
			this.Scope = scope;
		}
	}
}
