using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class LevelManager : MonoBehaviour {
	// Object prefabs, assigned/set in the editor
	public List<GameObject> LevelObjectPrefabs = new List<GameObject>();
	/// <summary>
	/// Prefabs keyed by GameObject name, filled in Awake from LevelObjectPrefabs;
	/// GetOrCreateLevelObject instantiates from here when the pool has no object of that name. A
	/// later prefab with the same name replaces an earlier one because the indexer assigns.
	/// </summary>
	private Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();
	
	// Objects
	public static LevelManager Instance = null;

	/// <summary>
	/// Parent of every spawned and unpacked level object. Spawn coordinates such as the fallback x
	/// range and the -1400 height are local to it, and packs tagged Downscale copy its local scale.
	/// </summary>
	public Transform LevelObjectsParent;

	public Camera GameCamera;
	public Camera UICamera;
	public Camera CharacterCamera;

	public MeshRenderer BackgroundMeshRenderer;

	public Transform Vaccum = null;
	public Transform CharacterTransformParent = null;
	public GoalContainer GoalContainer;

	/// <summary>
	/// Every live level object the manager tracks. Spawning, unpacking and GetOrCreateLevelObject
	/// add to it, and RecycleObject or ObjectDestroyed remove from it. Stability checks, neighbour
	/// searches, hints and reshuffles all walk this list.
	/// </summary>
	private List<LevelObject> _objects = new List<LevelObject>();
	/// <summary>
	/// Inactive recyclable objects. RecycleObject moves objects here from _objects, and
	/// GetOrCreateLevelObject moves the first one with a matching name back out.
	/// </summary>
	private List<LevelObject> _objectsPool = new List<LevelObject>();
	
	// Spawning
	public float StabilityDelay = 0.5f;
	
	/// <summary>
	/// Default on-board piece limit, used when the level's own BoovCount is 0. It also sizes the
	/// preload buffer (twice this value) and the spawn count that enables special objects.
	/// </summary>
	public int BoovCount = 65;
	/// <summary>
	/// VerifyIfLevelShouldFail only searches for a possible move once this many or fewer pieces are
	/// on screen.
	/// </summary>
	public int TresholdToVerifyFail = 7;

	[HideInInspector]
	public float TimeBeforeSpawn = 0.05f;
	/// <summary>
	/// Base delay between cascade steps. Entering Cascading divides it by selection size / 10 + 1,
	/// and it is also the delay added to each plain piece's foomped-event time.
	/// </summary>
	public float TimeBeforeCascade = 0.25f;
	
	public float BombExplosionStrengh = 2f;
	public float BombAreaRadius = 2f;
	/// <summary>
	/// Passed as radiusRatio to IsOnScreen for bombs. With -0.25 the margin turns inward, so a
	/// bomb's center must sit at least a quarter of its radius inside both vertical bounds before
	/// its counter ticks.
	/// </summary>
	public float BombOnScreenRadiusRatio = -0.25f;

	public float TimeBeforeHintShown = 5.0f;
	/// <summary>
	/// Delay before the Gorg takes side-match damage in DamageObjectsAround, matching the moment
	/// the attacking pieces reach it.
	/// </summary>
	public float TimeBeforeBoovAttacksGorgShip = 0.7f;
	/// <summary>
	/// How long ShowHint keeps its pieces rotating. ShowHint also sets the hint timer to minus this
	/// value, so the next hint cannot start until the current one has played out.
	/// </summary>
	public float HintDuration = 3.0f;
	
	/// <summary>
	/// Coin chance parameter for GetNextItem. Awake replaces it with the ABTestingData override
	/// whenever that override is zero or more.
	/// </summary>
	public int BoovOddCoin = 30;
	/// <summary>
	/// Chain length after which GetSelectionItem gives each newly added piece a coin. It can also
	/// be overridden in Awake.
	/// </summary>
	public int SpawnCoinAtBoovNumber = 15;
	public float BombingTimeout = 1.0f;
	public float DelayBetweenExplosionInFanfare = 1.0f;
	public float DelayBetweenPowerBoovCreationInFanfare = 0.2f;
	
	/// <summary>
	/// Counts cascades that count as moves, outside tutorials. ForceFailure sets it to the maximum,
	/// and EndFTUESequence resets it to 0 after a tutorial.
	/// </summary>
	private int _moveCounter = 0;
	/// <summary>
	/// Score captured when the win is detected in OnLevelEnd; OnVictoryFanfareEnded multiplies only
	/// the points earned after this value.
	/// </summary>
	private int _scoreBeforeFanfare = 0;
	/// <summary>
	/// Set in OnLevelEnd from the remaining moves or time, and applied once when the fanfare ends.
	/// </summary>
	private int _feelingBoovieMultiplier = 0;
	private int _currentScore = 0;
	/// <summary>
	/// Spawned or unpacked pieces so far. Once it reaches the board size,
	/// _canSpawnObjectAtBeginning turns on and special objects may appear.
	/// </summary>
	private int _spawnCounter = 0;
	/// <summary>
	/// Number of coming SpawnBoov calls to skip. It rises by one for each extra item queued with a
	/// piece, or by the child count for a cluster, so the board total does not grow past the limit.
	/// </summary>
	private int _preventNextSpawningCount = 0;
	/// <summary>
	/// Pieces force-created for the pool. Update keeps preloading until this reaches twice the
	/// board size.
	/// </summary>
	private int _spawnBufferNumber = 0;
	/// <summary>
	/// Spawns since each kind of special object last appeared. SpawnBoov raises all of these on
	/// each call that gets past its early returns, and a kind may spawn again only once its counter
	/// reaches the level's ObjectiveSpawnRate.
	/// </summary>
	private int _spawnLastBabyCount = 0;
	private int _spawnLastBoovClusterCount = 0;
	private int _spawnLastObjectDeliveryCount = 0;
	private int _spawnLastLineDestroyerObjectCount = 0;
	private int _spawnLastBombCount = 0;
	private int _spawnLastSwitchCount = 0;
	/// <summary>
	/// Index of the next template for clusters, deliveries and line destroyers. Each index wraps
	/// back to 0 after its last template.
	/// </summary>
	private int _clusterCircularIndex = 0;
	private int _objectDeliveryCircularIndex = 0;
	private int _lineDestroyerObjectCircularIndex = 0;

	/// <summary>
	/// Used only to split 100 evenly when the level sets no color odds; LoadLevel copies it from
	/// the level.
	/// </summary>
	[RangeAttribute(1, 6)]
	private int _differentBoovTypeCount = 5;
	/// <summary>
	/// Parallel to the level's OtherObjectsToSpawn: spawns since each entry last appeared. Reset
	/// clears it and LoadLevel appends one zero per entry.
	/// </summary>
	private List<int> _spawnLastOtherObjects = new List<int>();
	/// <summary>
	/// Parallel to OtherObjectsToSpawn: live instances of each entry, raised in SpawnBoov and
	/// lowered in RecycleObject or DecrementOtherObjectsCountAtIndex.
	/// </summary>
	private List<int> _otherObjectsCount = new List<int>();
	/// <summary>
	/// Spawner objects found in obstacle packs. SpawnBoov offers each new piece and its items to
	/// them in list order and stops at the first one that accepts.
	/// </summary>
	private List<Spawner> _spawners = new List<Spawner>();
	/// <summary>
	/// Non-preplaced cluster templates read from pack assets. SpawnCluster instantiates them in
	/// turn and never alters the templates.
	/// </summary>
	private List<BoovCluster> _clusterToSpawn = new List<BoovCluster>();
	private List<ObjectDelivery> _objectDeliveryToSpawn = new List<ObjectDelivery>();
	private List<LineDestroyerObject> _lineDestroyerObjectToSpawn = new List<LineDestroyerObject>();
	/// <summary>
	/// Marks which pieces rotate as candidates next to the current selection; it is refreshed after
	/// every selection change, release and hint.
	/// </summary>
	private BoovCandidateFinder _boovCandidateFinder = new BoovCandidateFinder();
	
	// Game rules
	public List<PowerInMatch> PowersInMatch = new List<PowerInMatch>();
	
	/// <summary>
	/// Changed through SetState so transition handlers run. LoadLevel writes None directly, with no
	/// handler.
	/// </summary>
	private LevelManager.GameLogicStates _currentState = GameLogicStates.None;
	/// <summary>
	/// Time.time of the last cascade step. Entering Cascading sets it to 0 so the first step fires
	/// on the next frame, and each power piece pushes it 0.7 s later.
	/// </summary>
	private float _cascadeTimer;
	/// <summary>
	/// Per-cascade step delay, computed once when Cascading starts from the selection size.
	/// </summary>
	private float _currentTimeBeforeCascade;
	private float _timeSinceLevelStarted;
	/// <summary>
	/// Grows while Playing and is zeroed on each frame a touch is held. A zero value with no
	/// selection marks a touch that began off any piece.
	/// </summary>
	private float _timeSinceTouch;
	/// <summary>
	/// Time since the last hint. It is zeroed on touch and state change and set negative while a
	/// hint shows.
	/// </summary>
	private float _timeSinceHintShown;
	
	/// <summary>
	/// Piece under the cursor on the current frame, or null.
	/// </summary>
	private Boov _currentObj = null;
	/// <summary>
	/// Last piece added to the chain. It is null between chains, which is how a new chain is
	/// recognised.
	/// </summary>
	private Boov _latestSelected = null;
	private Vector2 _cursorOrigin;
	private Vector2 _cursorNew;

	/// <summary>
	/// Every event starts with an empty handler, so they can be raised without a null check.
	/// </summary>
	public event System.Action OnSelectionChanged = () => { };
	public event System.Action<int> OnScoreChanged = _ => { };
	public event System.Action OnMovePlaying = () => { };
	public event System.Action OnMovePlayed = () => { };
	public event System.Action OnReshuffle = () => { };
	public event System.Action OnReshuffleFinished = () => { };
	public event System.Action OnShakeBoovs = () => { };
	public event System.Action OnLevelFinished = () => { };
	public event System.Action OnGoodCombo = () => { };
	public event System.Action OnRandomCombo = () => { };
	public event System.Action OnRestart = () => { };
	public event System.Action OnNearCharacter = () => { };
	public event System.Action OnLeavingCharacter = () => { };
	public event System.Action<bool, WinAnimationLength> OnGameWin = (_, __) => { };
	public event System.Action<int> OnNewScore = _ => { };

	// Shake related
	public float ShakeDetectionThreshold = 4f;
	public float ShakeImpulseIntensity = 1f;
	public float DelayBetweenShakes = 5f;

	public float DeliveryStabilityThreshold = 0.2f;
	public float GorgReshuffleDuration = 0.5f;

	/// <summary>
	/// Whether the level clock advances. The first touch on a piece turns it on in timed levels,
	/// and any path that ends the level turns it off.
	/// </summary>
	private bool _updateTime = false;
	private bool _bombExploded = false;
	/// <summary>
	/// True while a move's cascade runs and some live bomb has a counter of 1 or less. Cascading
	/// then waits until every object is stable before returning to Playing.
	/// </summary>
	private bool _bombsAboutToExplode = false;
	private bool _allGoalsAchieved = false;
	/// <summary>
	/// Once true, the next Update clears the selection, blocks matching and enters Ending. It is
	/// set by stability checks, bomb explosions and ForceLevelEnd, and cleared by Reset or
	/// ContinueGame.
	/// </summary>
	private bool _canEndGame = false;
	/// <summary>
	/// Guards both reshuffle coroutines so a second one exits at once while one is running.
	/// </summary>
	private bool _reshuffling = false;
	/// <summary>
	/// Set by RequestReshuffle or ForceReshuffle. Update turns it into the Reshuffling state, and
	/// the plain reshuffle hides its banner when this is set.
	/// </summary>
	private bool _reshuffleRequested = false;
	/// <summary>
	/// Chooses the sweeping Gorg reshuffle over the plain one when Reshuffling is entered.
	/// </summary>
	private bool _reshuffleFromGorg = false;
	private bool _paused = false;
	/// <summary>
	/// Gate for obstacles, clusters, deliveries and other objects. It starts from the level's
	/// SpawnObjectAtBeginning and turns on after one board's worth of spawns.
	/// </summary>
	private bool _canSpawnObjectAtBeginning = false;
	private bool _promptedBoosters = false;
	private bool _rainbowBoosterEnabled = false;
	private bool _powerMoveBoostEnabled = false;
	/// <summary>
	/// Flips each frame while preloading outside None, so only every second frame spawns a pooled
	/// piece.
	/// </summary>
	private bool _evenFramebuffering = false;
	
	private int _obstacleCount = 0;
	
	private BaseLevel _baseLevel;
	private View _feelingBoovieBanner;
	/// <summary>
	/// Outcome reported to restart analytics and the tally screen. ContinueGame sets it back to
	/// Playing.
	/// </summary>
	LevelManager.GameCompletionStates _completionState = GameCompletionStates.Playing;
	
	private FTUEGameplaySequenceBase _FTUEComponent;
	
	private Vector3 _screenBottomLeft;
	private Vector3 _screenTopRight;

	/// <summary>
	/// One flag per goal, so each goal's completion score is added only once. LoadLevel sizes it to
	/// the goal list.
	/// </summary>
	private bool[] _goalCompletionScoreGiven;

	/// <summary>
	/// Live piece count per color, obstacles excluded. Reset clears it, LoadLevel fills every color
	/// with 0, and AddBoovToStats or RemoveBoovFromStats keep it in step with _boovsByColor.
	/// </summary>
	private Dictionary<Boov.Colors, int> _boovCounts = new Dictionary<Boov.Colors, int>();
	/// <summary>
	/// Live pieces per color. Each piece stores its own node, so RemoveBoovFromStats can unlink it
	/// without a search.
	/// </summary>
	private Dictionary<Boov.Colors, LinkedList<Boov>> _boovsByColor = new Dictionary<Boov.Colors, LinkedList<Boov>>();
	/// <summary>
	/// Foomped pieces per color outside tutorials, read by match goals.
	/// </summary>
	private Dictionary<Boov.Colors, int> _matches = new Dictionary<Boov.Colors, int>();
	/// <summary>
	/// Exploded power pieces per color and power, read by power goals. LoadLevel creates an entry
	/// for every pair.
	/// </summary>
	private Dictionary<Boov.Colors, Dictionary<Boov.Powers, int>> _powerBoovMatches = new Dictionary<Boov.Colors, Dictionary<Boov.Powers, int>>();
	/// <summary>
	/// Cleared obstacles per type name. Unpacking seeds each pack type with 0.
	/// </summary>
	private Dictionary<string, int> _obstacleMatches = new Dictionary<string, int>();
	/// <summary>
	/// Pieces kept at full alpha by ShowPossibilities. It accumulates across calls until
	/// ClearPossibilities.
	/// </summary>
	private List<Boov> _neighbours = new List<Boov>();
	/// <summary>
	/// Neighbours added while the chosen piece was a rainbow. They are dropped later if they do not
	/// match the color the chain settles on.
	/// </summary>
	private List<Boov> _rainbowNeighboursChoices = new List<Boov>();
	private List<Bomb> _bombs = new List<Bomb>();
	
	/// <summary>
	/// Current chain in selection order. Cascading pops from the front, so order decides which
	/// piece is damaged first.
	/// </summary>
	private List<Boov> _selectedObjs = new List<Boov>();
	
	private bool _preventSpawning = false;

	/// <summary>
	/// Low-pass filtered acceleration used as the baseline for shake detection.
	/// </summary>
	private Vector3 _oldAcceleratorValue;
	private float _timeSinceLastShake = 0;

	private bool _forceWin = false;

	private Ray _raycastToChar;
	private RaycastHit hitObj;
	
	/// <summary>
	/// Index of the goal that must complete next when goals are completed in order.
	/// </summary>
	private int _activeGoalIndex;
	private bool _noMoreMovePossible = false;

	private Analytics.LevelCompletedEvent _levelCompletedEvent = null;
	
	/// <summary>
	/// Per-level power-up counts keyed by power-up id. Only the three ids added in Reset exist, and
	/// the getters index the dictionary directly.
	/// </summary>
	private Dictionary<string, int> _ephemeralPowerUpCounts = new Dictionary<string, int>();
	
	/// <summary>
	/// Set when an unpacked pack is tagged Downscale. Clusters, deliveries and line destroyers
	/// spawned later then copy LevelObjectsParent's scale.
	/// </summary>
	private bool _needsDownscale = false;

	private float _timeBeforePostScoreToMirrors = 0f;
	private Vector3 _mousePressedLocation;
	private bool _isTouchNearCharacter;
	private bool _highscoresAreVisible;
	
	/// <summary>
	/// Cumulative odds per level color, in the order GetColors returns them, ending at 100 after
	/// LoadLevel's rescaling.
	/// </summary>
	private Dictionary<Boov.Colors, float> _levelColorsWithOdds = new Dictionary<Boov.Colors, float>();
	
	/// <summary>
	/// Allows one mystery box to be added with a spawned piece. It turns off as soon as one is
	/// added, and LoadLevel decides it again.
	/// </summary>
	private bool _mysteryBoxCanBeSpawned = false;
	private GoalBanner _goalBanner;
	
	private bool _playingShakeSound = false;
	private float _timeLastShake;

	/// <summary>
	/// Instances of each combo feedback prefab, created in Awake and reused in turn.
	/// </summary>
	private const int _visualFeedbackInstances = 2;
	/// <summary>
	/// False only for a cascade made of a lone last-in-cluster piece. Such a cascade neither counts
	/// a move nor ticks bombs.
	/// </summary>
	private bool _isCurrentCascadeAMove = true;
	/// <summary>
	/// Set by ShowHint when a hinted piece lies behind the character. MustMoveCharacter then asks
	/// the character to step aside.
	/// </summary>
	private bool _mustMoveCharacterForHint;

	/// <summary>
	/// Pieces of the current or last hint, cleared by ClearHint and at the end of ShowHint.
	/// </summary>
	private List<Boov> _hintMatch = new List<Boov>();

	#region Properties
	
	public BaseLevel Level { get { return _baseLevel; } }
	/// <summary>
	/// False before a level is loaded, since _baseLevel is then null.
	/// </summary>
	public bool IsFixedGridLevel { get { return _baseLevel != null && _baseLevel.IsFixedGrid; } }
	public float CascadeTimer { get { return _cascadeTimer; } set { _cascadeTimer = value; } }
	public List<LevelObject> Objects { get { return _objects; } }
	public List<Boov> SelectedBoovs { get { return _selectedObjs; } }
	public float TimeSinceLevelStarted { get { return _timeSinceLevelStarted; } }
	public int RestartCounter { get { return _restartCounter; } }
	public float TimeSinceTouch { get { return _timeSinceTouch; } set { _timeSinceTouch = value; } }
	public int MoveCounter { get { return _moveCounter; } }
	public bool UpdateTime { set { _updateTime = value; } }
	public LevelManager.GameCompletionStates CompletionState { get { return _completionState; } }
	public int CurrentScore { get { return _currentScore; } }
	
	public bool PromptedBoosters { get { return _promptedBoosters; } set { _promptedBoosters = value; } }
	public bool RainbowBoostEnabled { set { _rainbowBoosterEnabled = value; } }
	public bool PowerMoveBoostEnabled { set { _powerMoveBoostEnabled = value; } }
	
	private List<PowerInMatch> _powersInMatchOverride;
	/// <summary>
	/// When set, SetSelectionPower reads this list instead of PowersInMatch. It is used as given,
	/// while Awake sorts only PowersInMatch.
	/// </summary>
	public List<PowerInMatch> PowersInMatchOverride { get { return _powersInMatchOverride; } set { _powersInMatchOverride = value; } }
	public bool IsRestarting { get; private set; }

	public Character CurrentCharacter { get; set; }
	
	public LevelManager.GameLogicStates CurrentState { get { return _currentState; } }
	public bool BombExploded { get { return _bombExploded; } }
	public bool PreventSpawning { get { return _preventSpawning; } set { _preventSpawning = value; } }
	public bool PreventMatching { get; set; }
	public bool PreventPowerupAndSpecialMoveHUD { get; set; }
	public bool PreventPowerBoov { get; set; }
	public bool PreventActivatingSinglePowerBoov { get; set; }
	public bool PreventUsingSemiTransparentBoovs { get; set; }

	public int ObstacleCount { get { return _obstacleCount; } }
	public bool MysteryBoxGrabbed { get; set;}
	
	public bool VictoryFanfareOn { get; set; }
	public bool Paused { get { return _paused; } }
	
	/// <summary>
	/// Reset sets this to 3. Chains shorter than this are dropped on release unless a single-piece
	/// case applies.
	/// </summary>
	public int MinimumMatchCount { get; set; }
	public List<UnityEngine.Renderer> ItemsToFadeOutWithBackground { get; protected set; }
	
	public bool InTutorial { get; set; }
	public FTUEGameplaySequenceBase FTUEComponent { get { return _FTUEComponent; } }
	
	/// <summary>
	/// Timed levels count as started once the clock runs, even before the first move.
	/// </summary>
	public bool UserHasStartedPlaying { get { return this.MoveCounter > 0 || (this.Level.RestrictionSelected != BaseLevel.RestrictionType.LimitedMoves && this._updateTime); } }
	
	public bool HighscoresAreVisible { get { return _highscoresAreVisible; } set { _highscoresAreVisible = value; } }
	
	public bool CanUserPauseGame()
	{
		// Pausing is blocked during endings, tutorials, startup, an unanswered booster prompt, the
		// booster menu and after all goals are met.
		if (_currentState == GameLogicStates.Ended)
			return false;
		
		if (GameHUD.Instance.TopElementState != GameHUD.TopMenuState.Normal)
			return false;
		
		if (InTutorial)
			return false;
		
		if (_currentState == GameLogicStates.Initializing || _currentState == GameLogicStates.None)
			return false;
		
		if (HomePlayerProfile.Boosters.IsBoosterMenuUnlocked() && !_promptedBoosters)
			return false;
		
		if (ViewManager.Instance.CurrentView != null && ViewManager.Instance.CurrentView.Name == "BoosterMenu")
			return false;
		
		if (_allGoalsAchieved)
			return false;
		
		return true;
	}
	
	/// <summary>
	/// Any override above -1, including 0, replaces the default of 12 hours.
	/// </summary>
	public int SlushiousWaitingTimeInHours
	{
		get
		{
			if (Database.Instance.ABTestingData.SlushiousWaitingTimeInHoursOverride > -1)
				return Database.Instance.ABTestingData.SlushiousWaitingTimeInHoursOverride;
			
			return 12;
		}
	}
	public bool PowerUpActivated { get; set;}
	
	/// <summary>
	/// Semicolon-separated level numbers, parsed by GetLevelNumbersToShowIncentiveFBInvite. A null
	/// or empty override falls back to the built-in list.
	/// </summary>
	public string ShowIncentiveFBInviteAtLevels
	{
		get
		{
			if (!string.IsNullOrEmpty(Database.Instance.ABTestingData.ShowIncentiveFBInviteAtLevels))
				return Database.Instance.ABTestingData.ShowIncentiveFBInviteAtLevels;
			
			return "5;18;45";
		}
	}
	
	/// <summary>
	/// Semicolon-separated tutorial ids that are skipped. With no override it returns an empty
	/// string, which splits into one empty entry.
	/// </summary>
	public string FTUEIdsToDisable
	{
		get
		{
			if (!string.IsNullOrEmpty(Database.Instance.ABTestingData.FTUEToDisableIdsOverride))
				return Database.Instance.ABTestingData.FTUEToDisableIdsOverride;
			
			return string.Empty;
		}
	}
	
	/// <summary>
	/// Set in LoadLevel when any goal clears Gorg obstacles. Reset does not clear it.
	/// </summary>
	public bool IsGorgBattle { get; private set; }
	
	#endregion
	
	#region Unity
	/// <summary>
	/// Counts calls to RestartLevel on this instance.
	/// </summary>
	int _restartCounter = 0;
	
	/// <summary>
	/// Runs before Start. It publishes the singleton, caches the screen bounds, the power-up
	/// components and the prefab lookup, sorts PowersInMatch, applies coin overrides and creates
	/// the combo feedback instances.
	/// </summary>
	void Awake()
	{
		Instance = this;
		
		_cachedTransform = gameObject.transform;

		// Cache the screen's bottom-left corner (in world coordinates)	
		_screenBottomLeft = Instance.GameCamera.ScreenToWorldPoint(Vector3.zero);
		// The bottom bound takes FloorMarker's height rather than the screen edge, so IsOnScreen
		// counts objects above that floor. The marker is hidden once read.
		_screenBottomLeft = new Vector3(_screenBottomLeft.x, FloorMarker.transform.position.y, _screenBottomLeft.z);
		FloorMarker.SetActive(false);
		// Cache the screen's top-right corner (in world coordinates)
		_screenTopRight = Instance.GameCamera.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height));
		
		_rainbowfy = PowerUpOneUI.GetComponent<Rainbowfy>();
		_crossClear = PowerUpTwoUI.GetComponent<CrossClear>();
		_magnetic = PowerUpThreeUI.GetComponent<MagneticPowerup>();
		ItemsToFadeOutWithBackground = new List<UnityEngine.Renderer>();

		// Ranking the available powers
		PowersInMatch.Sort(delegate (PowerInMatch x, PowerInMatch y)
		{
			// Sorted ascending by piece count, so powers are listed from the smallest chain.
			return x.BoovCount - y.BoovCount;
		});
		
		// Null entries are skipped, so an empty prefab slot does not break the lookup.
		foreach (GameObject objectPrefab in LevelObjectPrefabs)
		{
			if ( objectPrefab != null )
				_prefabs[objectPrefab.name] = objectPrefab;
		}
		
		ABTestingData.LevelManagerDataOverride levelManagerDataOverride = Database.Instance.ABTestingData.LevelManagerOverride;
		// Each override applies only when it is zero or more, so -1 leaves the inspector value.
		if (levelManagerDataOverride != null)
		{
			if (levelManagerDataOverride.CoinOdd >= 0)
				BoovOddCoin = levelManagerDataOverride.CoinOdd;
			
			if (levelManagerDataOverride.SpawnCoinsAtBoovNumber >= 0)
				SpawnCoinAtBoovNumber = levelManagerDataOverride.SpawnCoinsAtBoovNumber;
		}
		
		PowerUpActivated = false;
		
		// Two instances of each feedback let a new combo show while the previous one is still
		// animating.
		for (int i = 0; i < _visualFeedbackInstances; i++)
		{
			_firstComboVisualFeedbacks.Add(Instantiate(FirstComboVisualFeedbackPrefab));
			_secondComboVisualFeedbacks.Add(Instantiate(SecondComboVisualFeedbackPrefab));
		}
	}
	
	/// <summary>
	/// LoadLevel runs before the static piece and bomb events are subscribed. OnDestroy removes the
	/// same four handlers, because static events would otherwise keep calling this instance after
	/// it is destroyed.
	/// </summary>
	void Start()
	{
		LoadLevel(GameFlowManager.Instance.SelectedLevel.GetABTestingInstance());

		Boov.OnBoovFoomping += OnBoovFoomping;
		Boov.OnBoovFoomped += OnBoovFoomped;
		Bomb.OnBombExplosion += OnBombExplosion;
		Bomb.OnBombCleared +=  OnBombCleared;		
		StartCoroutine(LogTriggerEvent(Analytics.InAppMessageTrigger.Triggers.LevelStart));
	}
	
	private IEnumerator LogTriggerEvent(Analytics.InAppMessageTrigger.Triggers inAppMessageTrigger)
	{
		// Delay lets the level finish loading before the in-app trigger is logged.
		yield return new WaitForSeconds(0.5f);
		UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.InAppMessageTrigger(inAppMessageTrigger));
	}
	
	void OnDestroy()
	{
		Boov.OnBoovFoomping -= OnBoovFoomping;
		Boov.OnBoovFoomped -= OnBoovFoomped;
		Bomb.OnBombExplosion -= OnBombExplosion;
		Bomb.OnBombCleared -= OnBombCleared;
	}
	
	/// <summary>
	/// Backgrounding the app during play goes through the HUD's pause path. Returning to the app
	/// does not resume by itself.
	/// </summary>
	void OnApplicationPause(bool paused)
	{
		if (paused && !_paused)
			GameHUD.Instance.PauseGame();
	}

	/// <summary>
	/// Rebuilds per-color counts from _objects to compare them with _boovCounts and _boovsByColor.
	/// The Conditional attribute drops every call to it unless SELLARIA_DEBUG_ON is defined.
	/// </summary>
	[System.Diagnostics.Conditional("SELLARIA_DEBUG_ON")]
	void EnsureCountIsRight() // Dev use only. Useful if we modify something that affects _boovsByColor or _boovCounts
	{
		Dictionary<Boov.Colors, int> newBoovCounts = new Dictionary<Boov.Colors, int>();
		for (int i = 0; i < _objects.Count; i++)
		{
			Boov b = _objects[i] as Boov;
			if (b != null)
			{
				// Add Count in newBoovCounts
				int result = 0;
				if (!newBoovCounts.TryGetValue(b.Color, out result))
				{
					newBoovCounts.Add(b.Color, 1);
				}
				else
				{
					newBoovCounts[b.Color] = result + 1;
				}
			}
		}
		foreach (KeyValuePair<Boov.Colors, int> pair in newBoovCounts)
		{
			if (pair.Value != _boovsByColor[pair.Key].Count)
			{
			}
			
			if (pair.Value != _boovCounts[pair.Key])
			{
			}
		}
	}
	
	/// <summary>
	/// A level BoovCount of 0 means use the manager's default.
	/// </summary>
	public int MaxBoovCount()
	{
		return _baseLevel.BoovCount != 0 ? _baseLevel.BoovCount : BoovCount;
	}
	
	public bool MustSpawnMoreBoovs()
	{
		// Bubbles count toward the on-board limit together with pieces.
		return GetObjectCount(typeof(Boov), true) + GetObjectCount(typeof(Bubble), true) < MaxBoovCount();
	}
	
	/// <summary>
	/// Per-frame driver. It returns early once ending, ended or paused, then checks goals, shake
	/// input, stability, preloading and end conditions, runs the logic of the current state, and
	/// finally tells listeners whether the character should move aside.
	/// </summary>
	void Update()
	{
		if (_currentState == GameLogicStates.Ended || _currentState == GameLogicStates.Ending) {
			return;
		}
		if (_paused) {
			return;
		}
		// The press position is recorded only on the down frame; later frames compare against it
		// to tell whether the touch began on the character.
		if (Input.GetMouseButtonDown(0)) {
			_mousePressedLocation = Input.mousePosition;
		} // Didn't find a better way to evaluate isTouchNearCharacter only when pressed

		_timeSinceLastShake += Time.deltaTime;

		// Goals are checked every frame; with in-order goals, reaching the active one unlocks the
		// next. Each goal's completion score is given once, tracked by _goalCompletionScoreGiven.
		bool allGoalsAchievedAtOnce = true;
		for (int i = 0; i < _baseLevel.Goals.Count; i++)
		{
			allGoalsAchievedAtOnce &= _baseLevel.Goals[i].IsAchieved();
			// With in-order goals A then B, once A is achieved at index 0, OnGoalCompleted(0)
			// activates B and the index becomes 1. B can then complete later in this same loop.
			if (_baseLevel.CompleteGoalsInOrder && _baseLevel.Goals[i].IsAchieved() && _activeGoalIndex == i)
			{
				OnGoalCompleted(i);
				_activeGoalIndex++;
			}
			if (_baseLevel.Goals[i].IsAchieved() && !_goalCompletionScoreGiven[i])
			{
				_goalCompletionScoreGiven[i] = true;
				GiveScore(_baseLevel.Goals[i].CompletionScore);
			}
		}
		_allGoalsAchieved = allGoalsAchievedAtOnce;

		// Low-pass filtered acceleration: a shake is a sudden jump from the smoothed value whose
		// squared magnitude reaches ShakeDetectionThreshold.
		_oldAcceleratorValue = Vector3.Lerp(_oldAcceleratorValue, Input.acceleration, Time.fixedDeltaTime);
		// The difference from the smoothed value is near zero while the device is still and jumps
		// on a sudden movement.
		Vector3 deltaAcceleratorVal = Input.acceleration - _oldAcceleratorValue;
		
		if (deltaAcceleratorVal.sqrMagnitude >= ShakeDetectionThreshold)
		{
			ShakeBoovs();
			_timeLastShake = Time.time;
			if (CurrentCharacter != null && !_playingShakeSound)
			{
				SellariaAudioManager.PlayEvent("AudioObjectEvent_Shaking_" + CurrentCharacter.Id + "_On");
				_playingShakeSound = true;
			}
		}
		// The shake sound stops a quarter second after the last detected shake.
		if (_playingShakeSound && CurrentCharacter != null && Time.time - _timeLastShake > 0.25f)
		{
			SellariaAudioManager.PlayEvent("AudioObjectEvent_Shaking_" + CurrentCharacter.Id + "_Off");
			_playingShakeSound = false;
		}

		// A single unstable object blocks both preloading and the end checks for this frame.
		bool allObjsAreStable = true;
		bool mustGenerateNewBoov = _currentState == GameLogicStates.Playing;
		
		// Check if all boovs are stable
		for (int i = 0; i < Objects.Count; i++) {
			if (!Objects[i].IsStable) {
				allObjsAreStable = false;
				break;
			}
		}
		mustGenerateNewBoov &= allObjsAreStable;
		
		if (_currentState == GameLogicStates.None || mustGenerateNewBoov)
		{
			// Preloads up to twice the level's piece count into the pool during None and Playing;
			// outside None it spawns only every other frame so preloading is spread out.
			if (_spawnBufferNumber < (_baseLevel.BoovCount != 0 ? _baseLevel.BoovCount : BoovCount) * 2)
			{
				// With a board of 65, preloading stops after 130 pieces have been pooled.
				if (_evenFramebuffering || _currentState == GameLogicStates.None)
				{
					SpawnBoov(true);
				}
				_evenFramebuffering = ! _evenFramebuffering;
			}
		}
		
		if (mustGenerateNewBoov)
		{
			// The level may end only after every object has been stable for StabilityDelay
			// seconds, so a cascade cannot be cut off mid-fall.
			if (_stableTime >= StabilityDelay)
			{
				// An enabled restriction means moves or time are used up.
				if (_baseLevel.Restriction.IsEnabled()) {
					_canEndGame = true;
				} else if (_baseLevel.EndOnGoalCompletion && _allGoalsAchieved && _baseLevel.Goals.Count > 0) {
					_updateTime = false;
					_canEndGame = true;
				}
			}
			else
			{
				_stableTime += Time.deltaTime;
			}
		}
		else
		{
			_stableTime = 0;
		}

		// Entering Ending runs OnLevelEnd through OnStateChange; Update returns early from then
		// on.
		if (_canEndGame) {
			ClearSelectedObjects();
			// Prevents user from using a match before next scene is loaded
			PreventMatching = true;
			_updateTime = false;
			SetState(GameLogicStates.Ending);

		}
		if (_updateTime)
		{
			_timeSinceLevelStarted += Time.deltaTime;
		}
		switch (_currentState)
		{
		// Spawns one piece per frame until the board is full. Then it uses a pending power-move
		// booster once and enters Playing; leaving this state also starts the rainbow booster if
		// it is enabled.
		case GameLogicStates.InitialSpawning:
			if ( MustSpawnMoreBoovs() )
			{
				SpawnBoov();
			}
			else
			{
				if (_powerMoveBoostEnabled)
				{
					if (CurrentCharacter != null)
					{
						CurrentCharacter.RefillSpecialMove();
					}
					PowerMoveBoostEnabled = false;
				}
				
				SetState(GameLogicStates.Playing);
			}
			break;
		case GameLogicStates.Playing://Game Play
			// The request is turned into the Reshuffling state here. The rest of this case still
			// runs on this frame.
			if (_reshuffleRequested)
			{ // We will transition from Playing to Reshuffling in this case
				SetState(GameLogicStates.Reshuffling);
			}
			if (PreventMatching)
				return;
			// Holding a touch that started outside any piece is ignored until release.
			if (_latestSelected == null && Input.GetMouseButton(0) && _timeSinceTouch == 0) //if first touch was in a bush/doodad
				return;
			// While the rainbow or cross-clear power-up is armed, chains cannot be built; only the
			// character-move check runs.
			if (_rainbowfy.CurrentState == PowerUp.PowerUpStates.Activated || _crossClear.CurrentState == PowerUp.PowerUpStates.Activated) {
				if (MustMoveCharacter())
				{
					OnNearCharacter();
				}
				return;
			}
			
			// Once the restriction runs out, the selection is cleared every frame so no new match
			// can start.
			if (_baseLevel.Restriction.IsEnabled())
			{
				// Force deselecting all Boovs
				ClearSelectedObjects();
				_latestSelected = null;
				_currentObj = null;
				_boovCandidateFinder.UpdateRotatingCandidates<LevelObject>(_objects, _selectedObjs, true);
				return;
			}
			
			// Both timers advance only while matching is allowed and the restriction is not used
			// up.
			_timeSinceTouch += Time.deltaTime;
			_timeSinceHintShown += Time.deltaTime;

			bool boovsAreMoving = AreBoovsMoving();
			// Hint after TimeBeforeHintShown if pieces are at rest, or after twice that
			// regardless.
			if ((_timeSinceHintShown >= TimeBeforeHintShown && !boovsAreMoving) || _timeSinceHintShown >= 2*TimeBeforeHintShown)
			{
				if (!PreventMatching && (CurrentCharacter == null || (CurrentCharacter != null && !CurrentCharacter.IsSpecialActivated))) {
					StartCoroutine(ShowHint());
				}
			}
			// Every frame a touch is held: reset the touch timer, clear any hint, convert the
			// cursor to world space, and raycast for the character, the UI and a piece.
			if (Input.GetMouseButton(0) && !_canEndGame)
			{
				_timeSinceTouch = 0.0f;
				
				ClearHint();
				Vector3 cursorPosition = Input.mousePosition;
				Vector3 position = GameCamera.ScreenToWorldPoint(cursorPosition);
				_raycastToChar = CharacterCamera.ViewportPointToRay(GameCamera.WorldToViewportPoint(position));
				Vector3 mousePressedPosition = GameCamera.ScreenToWorldPoint(_mousePressedLocation);
				// The character counts as touched only when the press did not start on it, unless
				// a chain of two or more pieces is already under way.
				Ray mousePressedCharacter = CharacterCamera.ViewportPointToRay(GameCamera.WorldToViewportPoint(mousePressedPosition));
				//Test if we hit char
				_isTouchNearCharacter = (!Physics.Raycast(mousePressedCharacter) || _selectedObjs.Count > 1) // if hit a boov underneath the character
					&& Physics.Raycast(_raycastToChar, out hitObj);
				//Test if we hit Boov
				RaycastHit2D hit = Physics2D.Raycast(position, Vector2.zero);
				// A 2D raycast with zero direction returns the collider under the point. A 3D UI
				// collider in front of that point cancels the pick.
				LevelObject levelObj = null;
				Boov obj = null;
				Ray mousePressedUI = UICamera.ViewportPointToRay(GameCamera.WorldToViewportPoint(position));
				// Touching a level object also shows the power-up and special-move HUD unless it
				// is suppressed.
				if (hit.collider != null && !Physics.Raycast(mousePressedUI)) // if hit a boov and not hit UI
				{
					levelObj = hit.collider.gameObject.GetComponent<LevelObject>();
					if (levelObj != null)
					{ // If exists, show powers
						if (!PreventPowerupAndSpecialMoveHUD)
							GameHUD.Instance.ShowPowerupsAndSpecialMovesMeter();
						obj = levelObj as Boov;
					}
				}
				if (obj != null && PreventUsingSemiTransparentBoovs)
				{ // We prevent using partially transparent Boovs
					if (obj.GetAlpha() != 1)
						obj = null;
				}
				if (obj != null)
				{
					// In timed levels, the first valid touch on a piece starts the clock.
					if (!UserHasStartedPlaying) {
						_updateTime = true;
					}
					_currentObj = obj;
					// A piece joins the chain only if it is new, not a baby, touches a matching
					// selected piece, and neither it nor the first pick is the last piece of a
					// cluster.
					if ((!(_currentObj is BoovBaby)) && (IsNew(_currentObj)) &&
						(_selectedObjs.Count == 0 || obj.State != BoovCluster.BoovClusterState.LastInCluster) &&
						(_selectedObjs.Count == 0 || _selectedObjs[0].State != BoovCluster.BoovClusterState.LastInCluster) &&
						(_selectedObjs.Count == 0 || GetNeighbourMatchingColor(_currentObj) != null))
					{
						// Adding a piece sets its index, highlight and full alpha, and makes it
						// the latest selection.
						if (_currentObj.IsSelectable)
						{
							_selectedObjs.Add(_currentObj);
							_currentObj.SelectionIndex = _selectedObjs.Count - 1;
							_currentObj.SetHighlight(true);
							_currentObj.SetAlpha(1);
							// Once a rainbow is followed by a colored piece, every rainbow in the
							// chain takes that color.
							if (_latestSelected != null && _latestSelected.Color == Boov.Colors.Rainbow)
							{
								for (int i = 0; i < _selectedObjs.Count; i++)
								{
									if (_selectedObjs[i].Color == Boov.Colors.Rainbow)
									{
										_selectedObjs[i].Color = _currentObj.Color;
									}
								}
							}
							// Powers and coin items are decided from the second piece onward,
							// using the chain length after this piece was added.
							if (_latestSelected != null)
							{
								if (!PreventPowerBoov)
									SetSelectionPower();
								_currentObj.TempItem = GetSelectionItem();
							}
							_latestSelected = _currentObj;
							// The selection sound index is clamped to 1..30 and zero-padded: the
							// 7th piece plays sfx_selection_07 and every piece past 30 plays
							// sfx_selection_30.
							AudioController.Play("sfx_selection_" + Mathf.Clamp(_selectedObjs.Count, 1, 30).ToString("00"));
							SelectionChanged();
							// Combo callbacks fire randomly: over 15-19 pieces counts as a good
							// combo, otherwise a random check between 3 and 19.
							if (_selectedObjs.Count > UnityEngine.Random.Range(15, 20))
							{
								OnGoodCombo();
							}
							else if ((_selectedObjs.Count >= UnityEngine.Random.Range(3, 20)))
							{
								OnRandomCombo();
							}
						}
					}
				}

				// If the cursor has moved away from every selected piece, the whole chain is
				// dropped.
				if (_latestSelected != null)
				{
					bool boovSelected = false;
					_cursorNew = new Vector2(position.x, position.y);
					//if pressed on a selected boov, ignore
					for (int i = 0; i < _selectedObjs.Count; i++)
					{
						_cursorOrigin = new Vector2(_selectedObjs[i].CachedTransform.position.x, _selectedObjs[i].CachedTransform.position.y);
						// Compares squared world distance against 10, i.e. a radius of about 3.16
						// world units.
						if ((_cursorOrigin - _cursorNew).sqrMagnitude < 10)
						{
							boovSelected = true;
							break;
						}
					}
					if (!boovSelected)
					{
						// Force deselecting all Boovs
						ClearSelectedObjects();
					}
				}
				// Candidates are refreshed on every held frame to follow the current chain.
				_boovCandidateFinder.UpdateRotatingCandidates<LevelObject>(_objects, _selectedObjs, false);
			}

			#region ReleasingTouch
			if (Input.GetMouseButtonUp(0))
			{
				_isTouchNearCharacter = false;
				// On release, a lone last cluster piece or a lone power piece (except cross clear)
				// fires by itself; otherwise the chain must reach MinimumMatchCount.
				if (_selectedObjs.Count == 1 && _selectedObjs[0].State == BoovCluster.BoovClusterState.LastInCluster)
				{
					SetState(GameLogicStates.Cascading);
				}
				else if (_selectedObjs.Count == 1 && _selectedObjs[0].Power != Boov.Powers.None && _selectedObjs[0].Power != Boov.Powers.CrossClear && !PreventActivatingSinglePowerBoov)
				{
					SetState(GameLogicStates.Cascading);
				}
				else if (_selectedObjs.Count >= MinimumMatchCount)
				{
					SetState(GameLogicStates.Cascading);
				}
				else
				{
					// Force deselecting all Boovs
					ClearSelectedObjects();
				}
				// Whatever the outcome, the touch state is cleared so the next press starts a new
				// chain.
				_latestSelected = null;
				_currentObj = null;
				_boovCandidateFinder.UpdateRotatingCandidates<LevelObject>(_objects, _selectedObjs, true);
			}
			#endregion
			
			break;
		case GameLogicStates.Cascading:
			// Steps fire once per _currentTimeBeforeCascade. With 10 pieces and a 0.25 s base, a
			// piece pops about every 0.125 s, plus 0.7 s after each power piece.
			if (Time.time - _cascadeTimer > _currentTimeBeforeCascade)
			{
				_cascadeTimer = Time.time;
				// Pops one selected piece per step in selection order; power pieces add 0.7 s so
				// the next pop waits for the collapse.
				if (_selectedObjs.Count > 0)
				{
					if (_selectedObjs[0].Power != Boov.Powers.None)
					{
						_cascadeTimer += 0.7f; //Be consistent with Boovs collapsing
					}
					// A cluster piece that will gain a power is detached from its BoovCluster and
					// unlinked before it is damaged.
					if (_selectedObjs[0].IsInCluster && _selectedObjs[0].NextPower != Boov.Powers.None)
					{
						_selectedObjs[0].CachedTransform.parent.gameObject.GetComponent<BoovCluster>().RemoveChild(_selectedObjs[0]);
						_selectedObjs[0].BoovClusterParent = null;
					}

					if (_selectedObjs[0] != null)
					{
						_selectedObjs[0].CachedDamageable.Damage(Damageable.DamageContext.Initial(Damageable.DamageTypes.Match, this), 1);
					}
					
					// Removing the head moves on to the next piece. When the list is empty, the
					// state returns to Playing once no bomb is about to blow or everything is
					// stable.
					_selectedObjs.RemoveAt(0);
				}
				else if ((!_bombsAboutToExplode || allObjsAreStable))
				{
					SetState(GameLogicStates.Playing);
					_boovCandidateFinder.UpdateRotatingCandidates<LevelObject>(_objects, _selectedObjs, true);
				}
			}
			break;
		}
		// Listeners hear every frame whether the character should step aside, so they must
		// tolerate repeated calls.
		if (MustMoveCharacter())
		{
			OnNearCharacter();
		}
		else
		{
			OnLeavingCharacter();
		}
	}
	#endregion Unity
	
	/// <summary>
	/// Creates one piece, and possibly an obstacle or extra items, and places them through a
	/// spawner or below the screen. It returns null when spawning is blocked, when a pending skip
	/// is used up, or after a preload.
	/// </summary>
	public Boov SpawnBoov(bool preLoad = false)
	{
		if (_preventSpawning)
			return null;
		
		// Consumes one blocked spawn instead of creating a piece, balancing extra items added by
		// earlier spawns.
		if (_preventNextSpawningCount > 0)
		{
			_preventNextSpawningCount--;
			return null;
		}
		
		int xPos = 0;
		// Fixed-grid levels ask the grid for a column x. Preloads always use the random range
		// because they go straight into the pool.
		if (IsFixedGridLevel && !preLoad) {
			xPos = FixedGridLevelManager.Instance.FixedBoovXPosition();
		} else {
			// Fallback x range in local units of LevelObjectsParent for pieces that no spawner
			// accepted.
			xPos = UnityEngine.Random.Range(-413, 35);
		}
		// Only the first ClearObstacles goal drives obstacle spawning; the cast yields null when
		// there is none.
		ClearObstacles clearMatchObstacles = (ClearObstacles)_baseLevel.Goals.Find( a => a.GetType() == typeof(ClearObstacles) );
		
		// Increment counter at every frame
		_spawnLastBabyCount++;
		_spawnLastBoovClusterCount++;
		_spawnLastObjectDeliveryCount++;
		_spawnLastLineDestroyerObjectCount++;
		_spawnLastBombCount++;
		_spawnLastSwitchCount++;
		for (int i = 0; i < _spawnLastOtherObjects.Count; i++)
		{
			_spawnLastOtherObjects[i]++;
		}

		
		Boov spawnedBoov = null;
		bool mustGenerateObstacle = false;
		// Stays 0 without a ClearObstacles goal or during preloads, which also blocks clusters,
		// deliveries and line destroyers below, since their live counts cannot be under 0.
		int currentObjCount = 0;
		
		if ( (clearMatchObstacles != null) && !preLoad )
		{
			if (clearMatchObstacles.ClearAll)
			{
				// The objective count on screen is the smaller of MaxObjectiveOnScreen and the
				// amount still needed, e.g. max 3 with 2 left allows 2.
				currentObjCount = _baseLevel.MaxObjectiveOnScreen >= clearMatchObstacles.GetCompletionValueForLevel(_baseLevel) - clearMatchObstacles.GetCompletedValue() ?
				clearMatchObstacles.GetCompletionValueForLevel(_baseLevel) - clearMatchObstacles.GetCompletedValue() : _baseLevel.MaxObjectiveOnScreen;
			}
			else
			{
				// For example, MatchNumber 10 with 8 done and MaxObjectiveOnScreen 3 allows 2.
				currentObjCount = _baseLevel.MaxObjectiveOnScreen >= clearMatchObstacles.MatchNumber - clearMatchObstacles.GetCompletedValue() ?
				     clearMatchObstacles.MatchNumber - clearMatchObstacles.GetCompletedValue() : _baseLevel.MaxObjectiveOnScreen;
			}
			// At most one obstacle kind spawns per call. The goal must not be ClearAll, fewer than
			// the allowed number may be live, that kind's spawn counter must have reached
			// ObjectiveSpawnRate, and special spawns must be enabled.
			if ( clearMatchObstacles.Obstacle == ClearObstacles.ObstacleType.BoovBaby && !clearMatchObstacles.ClearAll &&
					GetObjectCount(typeof(BoovBaby), true) < currentObjCount && _spawnLastBabyCount >= _baseLevel.ObjectiveSpawnRate
					&& _canSpawnObjectAtBeginning
				)
			{
				spawnedBoov = GetOrCreateLevelObject("BoovBaby") as Boov;
				
				_spawnLastBabyCount = 0;
				mustGenerateObstacle = true;
			}
			else if ( clearMatchObstacles.Obstacle == ClearObstacles.ObstacleType.Switch && !clearMatchObstacles.ClearAll &&
					GetObjectCount(typeof(Switch), true) < currentObjCount && _spawnLastSwitchCount >= _baseLevel.ObjectiveSpawnRate
					&& _canSpawnObjectAtBeginning
				)
			{
				spawnedBoov = GetOrCreateLevelObject("Switch") as Boov;
				_spawnLastSwitchCount = 0;
				mustGenerateObstacle = true;
				// A spawned switch also becomes a bomb switch when the bomb counter is due, so the
				// two share the bomb spawn-rate counter.
				if ( _spawnLastBombCount >= _baseLevel.ObjectiveSpawnRate
					&& _canSpawnObjectAtBeginning)
				{
					Switch spawnedSwitch = spawnedBoov as Switch;
					spawnedSwitch.Bomb = true;
					spawnedSwitch.SetInitialDetonationCounter(_baseLevel.BombDetonationCounter);
					_bombs.Add(spawnedBoov as Bomb);
					_spawnLastBombCount = 0;
				}
				
			}
			else if ( clearMatchObstacles.Obstacle == ClearObstacles.ObstacleType.Bomb && !clearMatchObstacles.ClearAll &&
					GetObjectCount(typeof(Bomb), true) < currentObjCount && _spawnLastBombCount >= _baseLevel.ObjectiveSpawnRate
					&& _canSpawnObjectAtBeginning
				)
			{
				spawnedBoov = GetOrCreateLevelObject("Bomb") as Boov;
				Bomb spawnedBomb = spawnedBoov as Bomb;
				spawnedBomb.SetInitialDetonationCounter(_baseLevel.BombDetonationCounter);
				_bombs.Add(spawnedBomb);
				
				_spawnLastBombCount = 0;
				mustGenerateObstacle = true;
				
			}
		}
		
		float scaleMultiplier;
		// When an obstacle was chosen, it is the piece that gets placed and returned, with no size
		// roll, coin item or preload.
		if (!mustGenerateObstacle)
		{
			spawnedBoov = GetOrCreateLevelObject("Boov", preLoad) as Boov;
			spawnedBoov.Item = GetNextItem();
			
			scaleMultiplier = 1.0f;
			
			// Size entries are tried in order, each with its own roll out of 100, and the first
			// hit wins. Entries at 10% and 20% give the second size 0.9 × 0.2 = 18% overall.
			for (int i = 0; i < _baseLevel.DifferentSizedBoovOddsList.Count; i++)
			{
				float odds = UnityEngine.Random.Range(0f, 100f);
				if (odds < _baseLevel.DifferentSizedBoovOddsList[i].Odds)
				{
					scaleMultiplier = _baseLevel.DifferentSizedBoovOddsList[i].Size;
					break;
				}
			}
			
			spawnedBoov.SpawnScale = scaleMultiplier;
		
			// Preload spawns are force-created and recycled straight into the pool; the first 70
			// also warm up one "Foomp" effect each.
			if (preLoad)
			{
				_spawnBufferNumber++;
				RecycleObject(spawnedBoov);
				if (_spawnBufferNumber < 70)
				{
					var fx = FXHelper.Instance.GetOrCreateEffect("Foomp", true);
					if (fx != null)
						FXHelper.Instance.RecycleEffect(fx);
				}
				
				return null;
			}
		}
		
		// Extra objects to be placed together with the piece, by the same spawner or at the same
		// x.
		List<LevelObject> boovItems = new List<LevelObject>();
		
		// Clusters, deliveries and line destroyers each need templates, fewer live than
		// currentObjCount, their own spawn counter due and special spawns enabled.
		if (_clusterToSpawn.Count != 0 && BoovClusterManager.Instance.GetClustersCount() < currentObjCount && _spawnLastBoovClusterCount >= _baseLevel.ObjectiveSpawnRate
			&& _canSpawnObjectAtBeginning)
		{
			boovItems.Add(SpawnCluster());
		}
		if (_objectDeliveryToSpawn.Count != 0 && GetObjectCount(typeof(ObjectDelivery), true) < currentObjCount && _spawnLastObjectDeliveryCount >= _baseLevel.ObjectiveSpawnRate
			&& _canSpawnObjectAtBeginning)
		{
			boovItems.Add(SpawnObjectDelivery());
		}

		if (_lineDestroyerObjectToSpawn.Count != 0 && GetObjectCount(typeof(LineDestroyerObject), true) < currentObjCount && _spawnLastLineDestroyerObjectCount >= _baseLevel.ObjectiveSpawnRate
			&& _canSpawnObjectAtBeginning)
		{
			boovItems.Add(SpawnLineDestroyerObject());
		}

		// Each configured entry spawns a new instance when fewer than MaxOnScreen are live and its
		// own SpawnRate is due. Only bombs among these are marked recyclable; the others are
		// destroyed when recycled.
		for (int i = 0; i < _baseLevel.OtherObjectsToSpawn.Count; i++)
		{
			if (_otherObjectsCount[i] < _baseLevel.OtherObjectsToSpawn[i].MaxOnScreen &&
				_spawnLastOtherObjects[i] >= _baseLevel.OtherObjectsToSpawn[i].SpawnRate)
			{
				LevelObject otherObject = Instantiate(_baseLevel.OtherObjectsToSpawn[i].Prefab);
				
				otherObject.IndexInOtherObjectList = i;
				otherObject.IsSpawnedAsOtherObject = true;
				if (otherObject is Bomb)
				{
					otherObject.IsRecyclable = true;
				}
				else
				{
					otherObject.IsRecyclable = false;
				}
				
				otherObject.CachedTransform.parent = LevelObjectsParent;
				otherObject.CachedTransform.localScale = Vector3.one;
				// The cluster's child pieces are reparented and registered with this entry's
				// index, so the cluster manager can relate it to its list slot.
				if (otherObject is BoovCluster)
				{
					Boov[] boovs = (otherObject as BoovCluster).CachedGameObject.GetComponentsInChildren<Boov>();
					List<Boov> newCluster = new List<Boov>();
					for (int j = 0; j < boovs.Length; j++)
					{
						boovs[j].CachedTransform.parent = (otherObject as BoovCluster).CachedTransform;
						newCluster.Add(boovs[j]);
					}
					BoovClusterManager.Instance.AddClusterToList(newCluster, otherObject.IndexInOtherObjectList);
				}
				_otherObjectsCount[i]++;
				_objects.Add(otherObject);

				// Only objects that report IsBomb join _bombs and receive the level's detonation
				// counter.
				Bomb bomb = otherObject as Bomb;
				if (bomb != null && bomb.IsBomb()) {
					_bombs.Add(bomb);
					bomb.SetInitialDetonationCounter(_baseLevel.BombDetonationCounter);
				}

				boovItems.Add(otherObject);

				_spawnLastOtherObjects[i] = 0;
			}
		}

		// The color is drawn after all items are chosen, for obstacle pieces as well as plain
		// ones.
		spawnedBoov.SetOriginalColor(GetNextColor());
		spawnedBoov.UpdateColor();
		
		// A forced mystery box wins and records that it was forced. Otherwise one may appear by
		// chance while allowed and not yet grabbed in this level.
		if (HomePlayerProfile.MysteryBox.MysteryBoxNeedsToBeForced)
		{
			HomePlayerProfile.MysteryBox.SetWasForced();
			
			boovItems.Add(GetOrCreateLevelObject("MysteryBox"));
			_mysteryBoxCanBeSpawned = false;
		}
		else if (_mysteryBoxCanBeSpawned && !MysteryBoxGrabbed && UnityEngine.Random.Range(0f, 1f) <= Database.Instance.MysteryBoxData.SpawnRate)
		{
			boovItems.Add(GetOrCreateLevelObject("MysteryBox"));
			_mysteryBoxCanBeSpawned = false;
		}

		// Every extra item queued with this piece blocks one future spawn (a cluster blocks one
		// per child piece), keeping the on-screen total near the maximum.
		for (int i = 0; i < boovItems.Count; i++)
		{
			// For example, a four-piece cluster plus a mystery box queued with one piece blocks
			// the next five spawns.
			if (boovItems[i] is BoovCluster)
			{
				_preventNextSpawningCount += (boovItems[i] as BoovCluster).gameObject.GetComponentsInChildren<Boov>().Length;
			}
			else
			{
				_preventNextSpawningCount++;
			}
		}

		bool boovItemsHaveFoundTheirPlaces = false;
		
		// The first spawner whose Spawn returns true places the piece and all its items.
		foreach (Spawner spawner in _spawners)
		{
			if (spawner.Spawn(spawnedBoov, boovItems))
			{
				boovItemsHaveFoundTheirPlaces = true;
				break;
			}
		}
		
		if (!boovItemsHaveFoundTheirPlaces)
		{ // We place the spawned object below the screen
			spawnedBoov.CachedTransform.localPosition = new Vector3(xPos, -1400f, 0);

			// On a fixed grid the piece joins the column for its x and becomes kinematic, so the
			// grid rather than physics moves it.
			if (IsFixedGridLevel)
			{
				spawnedBoov.FixedXPos = xPos;
				
				int column = FixedGridLevelManager.Instance.GetColumnIndexFromXPosition(xPos);
				spawnedBoov.IndexInColumn = FixedGridLevelManager.Instance.AddBoovToGrid(spawnedBoov, xPos);
				
				Boov lastBoov = FixedGridLevelManager.Instance.GetBoovInGrid(column, spawnedBoov.IndexInColumn - 1);
				if (lastBoov != null)
				{
					// In a fixed grid, keeps each new piece at least 98 units below the previous
					// piece in its column so stacked spawns do not overlap.
					if (Mathf.Abs(lastBoov.CachedTransform.localPosition.y - spawnedBoov.CachedTransform.localPosition.y) < 98 ||
						lastBoov.CachedTransform.localPosition.y < spawnedBoov.CachedTransform.localPosition.y)
					{
						Vector3 localPosition = spawnedBoov.CachedTransform.localPosition;
						localPosition.y = lastBoov.CachedTransform.localPosition.y - 98;
						spawnedBoov.CachedTransform.localPosition = localPosition;
					}
				}
				
				spawnedBoov.CachedRigidBody.isKinematic = true;
				spawnedBoov.ColumnIndex = column;
			}
			
			// Deliveries that deliver downward start at a different height from the other items.
			foreach (LevelObject boovItem in boovItems)
			{
				if (boovItem is ObjectDelivery && (boovItem as ObjectDelivery).DeliverDown)
				{
					boovItem.CachedTransform.localPosition = new Vector3(xPos, -215, 0);
				}
				else
				{
					boovItem.CachedTransform.localPosition = new Vector3(xPos, -1400f, 0);
				}
			}
		}
		
		_spawnCounter++;
		// Special objects only start spawning after one full board's worth of pieces has been
		// spawned, unless the level allows them from the start.
		if (_spawnCounter >= (_baseLevel.BoovCount != 0 ? _baseLevel.BoovCount : BoovCount)) {
			_canSpawnObjectAtBeginning = true;
		}
		return spawnedBoov;
	}
	
	/// <summary>
	/// Instantiates the next cluster template under LevelObjectsParent, reparents its child pieces
	/// and registers them with the cluster manager using index -1. The cluster object itself is not
	/// added to _objects.
	/// </summary>
	private BoovCluster SpawnCluster()
	{
		BoovCluster cluster = Instantiate(_clusterToSpawn[_clusterCircularIndex]);
		cluster.name = "BoovCluster";
		// A downscaled level copies the parent's scale onto new clusters so they match the
		// unpacked objects.
		if (_needsDownscale)
		{
			cluster.CachedTransform.localScale = LevelObjectsParent.localScale;
		}
		cluster.CachedTransform.parent = LevelObjectsParent;
		
		Boov[] boovs = cluster.CachedGameObject.GetComponentsInChildren<Boov>();
		List<Boov> newCluster = new List<Boov>();
		for (int i = 0; i < boovs.Length; i++)
		{
			boovs[i].CachedTransform.parent = cluster.CachedTransform;
			newCluster.Add(boovs[i]);
		}
		BoovClusterManager.Instance.AddClusterToList(newCluster, -1);
		
		_clusterCircularIndex++;
		
		// Wraps the circular index so templates are spawned in turn; the same pattern is used for
		// deliveries and line destroyers.
		if (_clusterCircularIndex % _clusterToSpawn.Count == 0)
		{
			_clusterCircularIndex = 0;
		}
		_spawnLastBoovClusterCount = 0;
		return cluster;
	}
	
	/// <summary>
	/// Rotates through delivery templates like SpawnCluster, but adds the delivery to _objects so
	/// goals and counts see it.
	/// </summary>
	private ObjectDelivery SpawnObjectDelivery()
	{
		ObjectDelivery objectDelivery = Instantiate(_objectDeliveryToSpawn[_objectDeliveryCircularIndex]);
		objectDelivery.name = "ObjectDelivery";
		if (_needsDownscale)
		{
			objectDelivery.CachedTransform.localScale = LevelObjectsParent.localScale;
		}
		objectDelivery.CachedTransform.parent = LevelObjectsParent;
		
		_objectDeliveryCircularIndex++;
		
		if (_objectDeliveryCircularIndex % _objectDeliveryToSpawn.Count == 0)
		{
			_objectDeliveryCircularIndex = 0;
		}
		_spawnLastObjectDeliveryCount = 0;
		_objects.Add(objectDelivery);
		return objectDelivery;
	}
	
	/// <summary>
	/// Rotates through line destroyer templates like SpawnObjectDelivery and adds each instance to
	/// _objects.
	/// </summary>
	private LineDestroyerObject SpawnLineDestroyerObject()
	{
		LineDestroyerObject lineDestroyer = Instantiate(_lineDestroyerObjectToSpawn[_lineDestroyerObjectCircularIndex]);
		lineDestroyer.name = "LineDestroyerObject";
		if (_needsDownscale)
		{
			lineDestroyer.CachedTransform.localScale = LevelObjectsParent.localScale;
		}
		lineDestroyer.CachedTransform.parent = LevelObjectsParent;
		
		_lineDestroyerObjectCircularIndex++;
		
		if (_lineDestroyerObjectCircularIndex % _lineDestroyerObjectToSpawn.Count == 0)
		{
			_lineDestroyerObjectCircularIndex = 0;
		}
		_spawnLastLineDestroyerObjectCount = 0;
		_objects.Add(lineDestroyer);
		return lineDestroyer;
	}
	
	//When the player escapes, only stop spawning, but animation and sounds will continue anyway
	private void StopRainBowBoosterSpawning() 
	{
		StopCoroutine("StartBoosterRainbowsWithIntervals");
	}
	
	/// <summary>
	/// Turns three pieces into rainbows half a second apart and clears the booster flag so it runs
	/// once.
	/// </summary>
	private void SpawnBoosterRainbows()
	{
		// Started by name so StopRainBowBoosterSpawning can stop it with StopCoroutine(string).
		StartCoroutine("StartBoosterRainbowsWithIntervals", new BoosterRainbowsWithIntervalsParam(3, 0.5f));
		RainbowBoostEnabled = false;
	}
	
	/// <summary>
	/// Carries the coroutine's two settings, since StartCoroutine by name passes a single object.
	/// </summary>
	private class BoosterRainbowsWithIntervalsParam
	{
		public int RainbowCount;
		public float Interval;
		public BoosterRainbowsWithIntervalsParam(int rainbowCount, float interval)
		{
			RainbowCount = rainbowCount;
			Interval = interval;
		}
	}
	/// <summary>
	/// Picks random on-screen, non-rainbow pieces, recolors each one to rainbow with a splatter
	/// effect at each interval, then stops every effect one second after the last pick.
	/// </summary>
	private IEnumerator StartBoosterRainbowsWithIntervals(BoosterRainbowsWithIntervalsParam param)
	{
		Boov[] boovs = new Boov[param.RainbowCount];
		
		for (int i = 0; i < param.RainbowCount; i++)
		{
			// The loop retries until it finds a non-rainbow, on-screen piece.
			int randomKey = UnityEngine.Random.Range(0, _boovsByColor.Keys.Count);
			// ElementAt walks the key collection and the linked list, so each pick costs time
			// linear in their size.
			Boov.Colors randomColor = _boovsByColor.Keys.ElementAt(randomKey);
			int randomIndex = UnityEngine.Random.Range(0, _boovsByColor[randomColor].Count);

			// Never terminates if no non-rainbow piece is on screen.
			while (randomColor == Boov.Colors.Rainbow || _boovsByColor[randomColor].Count == 0 || !IsOnScreen(_boovsByColor[randomColor].ElementAt(randomIndex)))
			{
				randomKey = UnityEngine.Random.Range(0, _boovsByColor.Keys.Count);
				randomColor = _boovsByColor.Keys.ElementAt(randomKey);
				randomIndex = UnityEngine.Random.Range(0, _boovsByColor[randomColor].Count);
			}

			Boov boov  = _boovsByColor[randomColor].ElementAt(randomIndex);
			boovs[i] = boov;
			boov.SetOriginalColor(Boov.Colors.Rainbow);
			boov.EffectStart(new Boov.PowerEffectInfo { EffectName = "RainbowSplatter" });
			yield return new WaitForSeconds(param.Interval);
		}
		
		yield return new WaitForSeconds(1.0f); //Waiting animation to stop ...
		
		for (int i = 0; i < param.RainbowCount; i++)
		{
			boovs[i].EffectStop("RainbowSplatter");
		}
	}
	
	/// <summary>
	/// Iterates from the end so that any removal from _bombs during Detonate does not skip an
	/// entry.
	/// </summary>
	public void DetonateBombsAtZero()
	{
		for (int i = _bombs.Count - 1; i >= 0; i--)
		{
			if (_bombs[i].DetonationCounter == 0)
				_bombs[i].Detonate();
		}
	}
	
	/// <summary>
	/// Editor outline drawn in green and scaled by this object's local x scale. It fetches the
	/// transform itself because Awake may not have run in edit mode.
	/// </summary>
	void OnDrawGizmos()
	{
		if (_cachedTransform == null)
		{
			_cachedTransform = gameObject.transform;
		}
		Gizmos.color = Color.green;
		Gizmos.DrawLine(new Vector3(0.13f, -0.5f, -7) * _cachedTransform.localScale.x, new Vector3(-1.02f, -1.65f, -7) * _cachedTransform.localScale.x);
		Gizmos.DrawLine(new Vector3(0.13f, -0.5f, -7) * _cachedTransform.localScale.x, new Vector3(4.56f, -0.5f, -7) * _cachedTransform.localScale.x);
		Gizmos.DrawLine(new Vector3(4.56f, -0.5f, -7) * _cachedTransform.localScale.x, new Vector3(5.5f, -1.45f, -7) * _cachedTransform.localScale.x);
		Gizmos.DrawLine(new Vector3(-1.02f, -1.65f, -7) * _cachedTransform.localScale.x, new Vector3(-1.02f, -30, -7) * _cachedTransform.localScale.x);
		Gizmos.DrawLine(new Vector3(5.5f, -1.45f, -7) * _cachedTransform.localScale.x, new Vector3(5.5f, -30, -7) * _cachedTransform.localScale.x);
	}
	
	public void AddClusterToSpawn(BoovCluster cluster)
	{
		_clusterToSpawn.Add(cluster);
	}
	
	/// <summary>
	/// Returns all per-level state to its starting values. LoadLevel calls it first, so it must
	/// work while _baseLevel is still null on the first load.
	/// </summary>
	public void Reset()
	{
		if (_baseLevel != null)
		{
			_baseLevel.Reset();
		}
		
		HomePlayerProfile.Game.ShouldLoseLifeAtLaunch = false;

		_currentScore = 0;
		_levelCompletedEvent = null;
		_completionState = LevelManager.GameCompletionStates.Playing;
		_allGoalsAchieved = false;
		// LoadLevel reallocates this array, sized to the new goal list.
		_goalCompletionScoreGiven = null;
		_moveCounter = 0;
		_spawnCounter = 0;
        _obstacleCount = 0;
		_updateTime = false;
		_bombExploded = false;
		_canEndGame = false;
		_paused = false;
		_spawnLastBabyCount = 0;
		_matches.Clear();
		_powerBoovMatches.Clear();
		_obstacleMatches.Clear();
		_bombs.Clear();
		_selectedObjs.Clear();
		_spawners.Clear();
		_clusterToSpawn.Clear();
		_spawnLastBoovClusterCount = 0;
		_objectDeliveryToSpawn.Clear();
		_lineDestroyerObjectToSpawn.Clear();
		_spawnLastObjectDeliveryCount = 0;
		_spawnLastLineDestroyerObjectCount = 0;
		_spawnLastBombCount = 0;
		_spawnLastSwitchCount = 0;
		_spawnLastOtherObjects.Clear();
		
		_canSpawnObjectAtBeginning = false;
		_preventSpawning = false;

		_forceWin = false;
		
		_preventNextSpawningCount = 0;
		
		_noMoreMovePossible = false;
		VictoryFanfareOn = false;
		// Tutorials or later code may raise or lower this; each level starts again at 3.
		MinimumMatchCount = 3;
		
		PreventMatching = false;
		PreventPowerBoov = false;
		InTutorial = false;
		
		GameHUD.Instance.PauseButton.GetComponent<Collider>().enabled = true;
		
		OnScoreChanged( _currentScore );
		
		// Recycling runs before the color tables are cleared, so RemoveBoovFromStats can still
		// find and unlink each piece's node.
		RecycleAllObjects();
		_otherObjectsCount.Clear();
		_activeGoalIndex = 0;
		// Int32.MaxValue means no alert has been chosen yet, so the next loop-sound update always
		// counts as a change.
		_lastLowestBombCounter = Int32.MaxValue;
		IsRestarting = false;
		// Restores the velocity iterations that the victory fanfare lowers to 1.
		Physics2D.velocityIterations = 8;
		
		// Victory components left on this object from an earlier fanfare are destroyed.
		VictoryFanfareBase[] fanfares = gameObject.GetComponents<VictoryFanfareBase>();
		if (fanfares.Length > 0)
		{
			for (int i = 0; i < fanfares.Length; i++)
			{
				Destroy(fanfares[i]);
			}
		}
		
		// close feelingboovie banner if the level couldn't be finished in time
		if (_feelingBoovieBanner != null) {
			ViewManager.Instance.RequestClose(_feelingBoovieBanner);
			_feelingBoovieBanner = null;
		}
		
		// Pieces lose their node references before the lists are dropped, so no piece keeps a node
		// from a discarded list.
		foreach (var colorList in _boovsByColor)
		{
			foreach (var b in colorList.Value)
			{
				b.NodeInLevelManagerListByColor = null;
			}
		}

		_boovCounts.Clear();
		_boovsByColor.Clear();
		
		// Assumes Boov.Colors values run 0..N-1 with no gaps.
		for (int i = 0; i < Enum.GetNames(typeof(Boov.Colors)).Length; i++)
		{
			_boovsByColor[(Boov.Colors)i] = new LinkedList<Boov>();
		}
		// Goals are reset too, so their completed values start from zero.
		if (_baseLevel != null) {
			foreach (GoalBase a in _baseLevel.Goals) {
				a.Reset();
			}
		}
		
		_ephemeralPowerUpCounts.Clear();
		// These keys must exist before the ephemeral power-up count getters, which index the
		// dictionary directly.
		_ephemeralPowerUpCounts.Add(Rainbowfy.Id, 0);
		_ephemeralPowerUpCounts.Add(CrossClear.Id, 0);
		_ephemeralPowerUpCounts.Add(MagneticPowerup.Id, 0);
		
		ItemsToFadeOutWithBackground.Clear();
		
		StopBombSounds();
		// The helper managers are reset only when an instance of each exists.
		if ( BoovClusterManager.VerifyInstance() )
			BoovClusterManager.Instance.ResetClustersCount();

		if (GorgManager.VerifyInstance())
			GorgManager.Instance.Reset();
		if(FixedGridLevelManager.VerifyInstance())
			FixedGridLevelManager.Instance.Reset();
		GameHUD.Instance.Reset();
	}
	
	/// <summary>
	/// Throws KeyNotFoundException for a color with no entry; LoadLevel adds an entry for every
	/// color.
	/// </summary>
	public int GetBoovCountForColor(Boov.Colors color)
	{
		return _boovCounts[color];
	}
	
	/// <summary>
	/// Returns a new list, so callers can change it without touching the manager's tracking.
	/// </summary>
	public List<Boov> GetBoovListForColor(Boov.Colors color)
	{
		List<Boov> boovlist = new List<Boov>();
		boovlist.AddRange(_boovsByColor[color]);
		return boovlist;
	}

	/// <summary>
	/// Counts objects of the type or any subtype through IsAssignableFrom, so typeof(Boov) also
	/// counts BoovBaby. With excludeDestructedObjects, objects at 0 HP or below are skipped, while
	/// objects with no damageable still count.
	/// </summary>
	public int GetObjectCount(Type type, bool excludeDestructedObjects = false)
	{
		int ret = 0;
		for ( int i = 0; i < _objects.Count; i++ )
        {
            if (type.IsAssignableFrom(_objects[i].GetType()))
            {
				// excludeDestructedObjects treats the gorg if its life point are 0
				if (!excludeDestructedObjects || 
					_objects[i].CachedDamageable == null ||
					(_objects[i].CachedDamageable != null && _objects[i].CachedDamageable.HP > 0))
				{
					ret++;
				}
            }
        }
		return ret ;
	}

	/// <summary>
	/// Each semicolon-separated entry is converted with ToInt.
	/// </summary>
	private List<int> GetLevelNumbersToShowIncentiveFBInvite()
	{
		List<int> ret = new List<int>();
		
		string[] tmpStringArray = ShowIncentiveFBInviteAtLevels.Split( ';' );
		for (int i = 0; i < tmpStringArray.Length; i++)
		{
			ret.Add(tmpStringArray[i].ToInt());
		}
		return ret;
	}
	
	private List<string> GetFTUEIdsToDisable()
	{
		string[] tmpStringArray = FTUEIdsToDisable.Split( ';' );
		
		return tmpStringArray.ToList();
	}
	
	/// <summary>
	/// colorOverride lets ChangeColorForStats file the piece under a given color instead of its
	/// current one. Each add should be paired with one remove, because the piece keeps only the
	/// latest node.
	/// </summary>
	private void AddBoovToStats(Boov boov, Boov.Colors colorOverride = Boov.Colors.None)
	{
		if (boov == null || boov.IsObstacle())
		{
			return;
		}

		if (colorOverride == Boov.Colors.None)
		{
			colorOverride = boov.Color;
		}

		// Obstacle pieces are kept out of the per-color counts and lists.
		_boovCounts[colorOverride]++;
		
		// The linked-list node is stored on the piece so removal is O(1).
		boov.NodeInLevelManagerListByColor = _boovsByColor[colorOverride].AddFirst(boov);
	}
	
	/// <summary>
	/// The color passed must be the one the piece was filed under, or the wrong counter and list
	/// are changed.
	/// </summary>
	private void RemoveBoovFromStats(Boov boov, Boov.Colors colorOverride = Boov.Colors.None)
	{	
		if (boov == null || boov.IsObstacle())
		{
			return;
		}

		if (colorOverride == Boov.Colors.None)
		{
			colorOverride = boov.Color;
		}

		_boovCounts[colorOverride]--;

		// A piece with no node in the list still decrements its color count.
		if (boov.NodeInLevelManagerListByColor != null)
		{
			_boovsByColor[colorOverride].Remove(boov.NodeInLevelManagerListByColor);
			boov.NodeInLevelManagerListByColor = null;
		}
	}
	
	/// <summary>
	/// Reuses the first pooled object with this exact name, reactivated and Reset, unless
	/// forceCreation is set. Otherwise it instantiates the named prefab under LevelObjectsParent at
	/// the local origin with unit scale. Both paths add the object to _objects; an unknown name
	/// returns null.
	/// </summary>
	public LevelObject GetOrCreateLevelObject(string name, bool forceCreation = false)
	{
		if (!forceCreation)
		{
			//Use cached objects first
			for (int i = 0; i < _objectsPool.Count; i++)
			{
	            LevelObject obj = _objectsPool[i];
				
				if (obj.name == name)
				{
					obj.CachedGameObject.SetActive(true);
					obj.Reset();
					_objectsPool.RemoveAt(i);
					_objects.Add(obj);
					return obj;
				}
			}
		}
		
		GameObject prefab = null;
		if (_prefabs.TryGetValue(name, out prefab))
		{
			if (prefab != null)
			{
				GameObject instance = Instantiate(prefab);
				LevelObject lo = instance.GetComponent<LevelObject>();
				// Renaming the instance to the lookup name is what lets the pool match recycled
				// objects by name.
				instance.name = name;
				lo.CachedTransform.parent = LevelObjectsParent;
				lo.CachedTransform.localScale = Vector3.one;
				lo.CachedTransform.localPosition = Vector3.zero;
				lo.Reset();
				_objects.Add(lo);
				return lo;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Closing the booster menu starts the initial board fill.
	/// </summary>
	public void OnBoosterMenuClosing()
	{
		SetState(LevelManager.GameLogicStates.InitialSpawning);
	}
	
	/// <summary>
	/// The previous state is handed on so OnStateChange can run exit actions before entry actions.
	/// </summary>
	private void SetState(LevelManager.GameLogicStates state)
	{
		GameLogicStates oldState = _currentState;
		_currentState = state;
		OnStateChange(oldState, _currentState);
	}
	
	/// <summary>
	/// The first switch runs exit actions for the old state and the second runs entry actions for
	/// the new one, so moving from Cascading to Playing first ticks bombs and then resets the hint
	/// timer.
	/// </summary>
	private void OnStateChange(LevelManager.GameLogicStates oldState, LevelManager.GameLogicStates newState)
	{
		switch (oldState)
		{
			case GameLogicStates.Cascading:
				{
					// Bomb counters only decrement once a real move's cascade finishes, and only
					// for bombs on screen under BombOnScreenRadiusRatio; with a negative ratio a
					// bomb must be well inside the screen edge to count.
					if (_isCurrentCascadeAMove)
					{
						bool isOnScreen = false;
						int lowestBombCounter = Int32.MaxValue;
						for (int i = 0; i < _bombs.Count; i++)
						{
							if (IsOnScreen(_bombs[i], BombOnScreenRadiusRatio))
							{
								_bombs[i].Decrement(1);

								var checkCounter = _bombs[i].DetonationCounter;
								if (checkCounter < lowestBombCounter)
									lowestBombCounter = checkCounter;

								isOnScreen = true;
							}
						}

						if (isOnScreen)
						{ //Must get updated earlier than just after exiting playing mode
							// so that the lastLowestBombCounter are in sync with the
							// bombDetonationCounter when the spawnBoov call are made
							PlayBombCounterChangeSound(lowestBombCounter);
						}
						else
						{
							StopBombSounds();
						}
						
						// OnMovePlayed fires only after the bomb counters for the move have been
						// updated.
						OnMovePlayed();
					}
					break;
				}
			// Leaving the initial fill starts the rainbow booster when it was enabled.
			case GameLogicStates.InitialSpawning:
				{
					if (_rainbowBoosterEnabled)
					{
						SpawnBoosterRainbows();
					}
					break;
				}
		}
		switch (newState)
		{
			// Every entry to Playing restarts the hint countdown.
			case GameLogicStates.Playing:
			{
				_timeSinceHintShown = 0.0f;
				break;
			}
			case GameLogicStates.Reshuffling:
			{
				Reshuffle();
				break;
			}
			case GameLogicStates.Ending:
			{
				OnLevelEnd();
				break;
			}
			case GameLogicStates.Cascading:
			{
					_cascadeTimer = 0;
					// Cascade step time shrinks with selection size: with 0.25 s base and 10
					// selected, each step waits 0.25 / 2 = 0.125 s; with 20 selected, 0.25 / 3.
					_currentTimeBeforeCascade = TimeBeforeCascade / ((float)_selectedObjs.Count / 10f + 1f);

					_isCurrentCascadeAMove = true;
					// A lone last-in-cluster piece cascades without counting as a move, so it
					// neither increments the move counter nor ticks bombs.
					if (_selectedObjs.Count == 1 && _selectedObjs[0].State == BoovCluster.BoovClusterState.LastInCluster)
					{ // This case needs to be discarded (avoid bad move counting)
						_isCurrentCascadeAMove = false;
					}
					if (_isCurrentCascadeAMove && !InTutorial) {
						_moveCounter ++;
					}
					// Runs after the state is Cascading and the move flag is set, both of which
					// RecalculateBombsAboutToExplode checks.
					RecalculateBombsAboutToExplode();
					
					// Plain pieces get a foomped time of now plus TimeBeforeCascade. Pieces about
					// to gain a power are left untouched.
					for (int i = 0; i < _selectedObjs.Count; i++)
					{
						if (_selectedObjs[i].NextPower == Boov.Powers.None) //Not if there's a Power
						{
							_selectedObjs[i].TimeToSendFoompedEvent = Time.time + TimeBeforeCascade;
						}
					}

					// Side damage is applied at the start of the cascade, while the selected
					// pieces are still in place.
					DamageObjectsAround(_selectedObjs);
					
					if (_isCurrentCascadeAMove)
					{
						OnMovePlaying();
					}
					
					// The feedback hooks the last selected piece, so it appears when that piece
					// pops. With the default thresholds, 20 or more pieces use the second feedback
					// and 12 to 19 the first.
					if (_selectedObjs.Count >= SecondVisualFeedbackCombo)
					{
						_selectedObjs[_selectedObjs.Count - 1].OnSingleBoovFoomp += ShowSecondVisualFeedbackCombo;
					}
					else if (_selectedObjs.Count >= FirstVisualFeedbackCombo)
					{
						_selectedObjs[_selectedObjs.Count - 1].OnSingleBoovFoomp += ShowFirstVisualFeedbackCombo;
					}
					
					break;
			}
		}
	}
	
	/// <summary>
	/// Compares every active object with every matched piece, so the cost grows with object count
	/// times chain length.
	/// </summary>
	public void DamageObjectsAround<T> (List<T> selectedObjects) where T : LevelObject
	{
		for (int i = 0; i < _objects.Count; i++)
		{
			if (!_objects[i].CachedGameObject.activeSelf)
				continue;
			
			for (int j = 0; j < selectedObjects.Count; j++)
			{
				// Each object is damaged at most once per match, however many selected pieces
				// touch it.
				if (IsNeighbour(_objects[i], selectedObjects[j]))
				{
					if (_objects[i].CachedDamageable != null)
					{
						if (_objects[i] is Gorg)
						{ // Special case for gorg
							// The Gorg takes side damage equal to the chain length, delayed until
							// the pieces reach it.
							if (_objects[i].CachedDamageable.HP > 0)
							{
								_objects[i].CachedDamageable.DelayedDamage(Damageable.DamageContext.Initial(Damageable.DamageTypes.SideMatch, this), TimeBeforeBoovAttacksGorgShip, selectedObjects.Count);

								for (int k = 0; k < selectedObjects.Count; k++) {
									var boov = selectedObjects[k] as Boov;
									if (boov != null) {
										boov.AttackGorg(_objects[i] as Gorg);
									}
								}
							}
						}
						else
						{
							if (_objects[i] is Boov && !(_objects[i] is BoovBaby) && !(_objects[i] is MysteryBox))
							{ // excluding certain objects from boundaries
								// Plain pieces next to a match are skipped, as are cluster pieces
								// with one HP left; babies, mystery boxes and other damageables
								// are hit.
								if ( !((_objects[i] as Boov).IsInCluster) || (_objects[i].CachedDamageable != null && _objects[i].CachedDamageable.HP == 1))
								{ // Growing clusters can be damaged if theyre single
									continue;
								}
							}
							// Other damageables take side damage after 0.1 s, with an amount equal
							// to the chain length.
							_objects[i].CachedDamageable.DelayedDamage(Damageable.DamageContext.Initial(Damageable.DamageTypes.SideMatch, this), 0.1f, selectedObjects.Count);
						}
					}
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Seconds that all objects have been stable while Playing. Any unstable frame resets it to 0.
	/// </summary>
	private float _stableTime = 0;
	
	/// <summary>
	/// Unsubscribes first so each hooked piece shows the feedback once, then advances to the other
	/// pooled instance.
	/// </summary>
	private void ShowFirstVisualFeedbackCombo(Boov boov)
	{
		boov.OnSingleBoovFoomp -= ShowFirstVisualFeedbackCombo;
		ShowVisualFeedbackCombo(_firstComboVisualFeedbacks[_currentFirstComboVisualFeedbackIndex], boov, FirstComboVisualFeedbackEdgeDamping);
		_currentFirstComboVisualFeedbackIndex++;
		_currentFirstComboVisualFeedbackIndex %= _visualFeedbackInstances;
	}
	
	private void ShowSecondVisualFeedbackCombo(Boov boov)
	{
		boov.OnSingleBoovFoomp -= ShowSecondVisualFeedbackCombo;
		ShowVisualFeedbackCombo(_secondComboVisualFeedbacks[_currentSecondComboVisualFeedbackIndex], boov, SecondComboVisualFeedbackEdgeDamping);
		_currentSecondComboVisualFeedbackIndex++;
		_currentSecondComboVisualFeedbackIndex %= _visualFeedbackInstances;
	}
	
	/// <summary>
	/// Places the feedback on the piece and clamps its screen position inside a margin of Damping;
	/// with Damping (100, 50) on a 1080-wide screen, x stays within 100..980. It then sets z 1 unit
	/// past the near plane and reparents it to this manager, so it survives the piece being
	/// recycled.
	/// </summary>
	private void ShowVisualFeedbackCombo(TimedAnimationManager visualFeedBack, Boov boov, Vector2 Damping)
	{
		visualFeedBack.transform.parent = boov.CachedTransform;
		visualFeedBack.transform.localPosition = Vector3.zero;
		Vector3 feedbackScreenPosition = GameCamera.WorldToScreenPoint(visualFeedBack.transform.position);
		if (feedbackScreenPosition.x > Screen.width - Damping.x)
			feedbackScreenPosition.x = Screen.width - Damping.x;
		else if (feedbackScreenPosition.x < Damping.x)
			feedbackScreenPosition.x = Damping.x;
		if (feedbackScreenPosition.y > Screen.height - Damping.y)
			feedbackScreenPosition.y = Screen.height - Damping.y;
		else if (feedbackScreenPosition.y < Damping.y)
			feedbackScreenPosition.y = Damping.y;
		visualFeedBack.transform.position = GameCamera.ScreenToWorldPoint(feedbackScreenPosition);
		visualFeedBack.transform.position = new Vector3(visualFeedBack.transform.position.x, visualFeedBack.transform.position.y, GameCamera.transform.position.z + GameCamera.nearClipPlane + 1f);
		visualFeedBack.transform.parent = this.transform;
		visualFeedBack.StartAnimation();
	}
	/// <summary>
	/// Stops all three alert loops, whichever one is playing.
	/// </summary>
	private void StopBombSounds()
	{
		AudioController.Stop("sfx_bomb_alert1");
		AudioController.Stop("sfx_bomb_alert2");
		AudioController.Stop("sfx_bomb_alert3");
	}

	/// <summary>
	/// With no counter given, it finds the lowest counter among bombs on screen under
	/// BombOnScreenRadiusRatio.
	/// </summary>
	private void PlayBombLoopSound(int? lowestBombCounter = null)
	{
		if (lowestBombCounter == null)
		{
			lowestBombCounter = Int32.MaxValue;
			for (int i = 0; i < _bombs.Count; i++)
			{
				if (IsOnScreen(_bombs[i], BombOnScreenRadiusRatio))
				{
					var checkCounter = _bombs[i].DetonationCounter;
					if (lowestBombCounter != null && checkCounter < lowestBombCounter)
						lowestBombCounter = checkCounter;
				}
			}
		}

		// The loop sound restarts only when the lowest on-screen counter changes, so repeated
		// calls with the same counter do not retrigger it.
		if (_lastLowestBombCounter != lowestBombCounter || lowestBombCounter == null)
		{
			StopBombSounds();
			// Only counters 0 to 3 have a matching "sfx_bomb_alertN" loop, so other values leave
			// the alert silent.
			if (lowestBombCounter != null && 0 <= lowestBombCounter && lowestBombCounter <= 3)
			{ // Play loop sound which will constantly be updated
				AudioController.Play("sfx_bomb_alert" + lowestBombCounter);
			}
			// Stores Int32.MaxValue when no bomb is on screen, so the next on-screen bomb always
			// counts as a change.
			_lastLowestBombCounter = lowestBombCounter.Value;
		}
	}

	/// <summary>
	/// Plays the change cue, then refreshes the alert loop from the bombs currently on screen.
	/// </summary>
	private void PlayBombCounterChangeSound(int? lowestBombCounter = null)
	{
		AudioController.Play("sfx_bomb_change");
		PlayBombLoopSound();
	}

	public void TriggerOnMovePlayed()
	{
		if (OnMovePlayed != null)
			OnMovePlayed();
	}
	
	/// <summary>
	/// Only a real move's cascade can flag a bomb as about to explode; other states always clear
	/// the flag.
	/// </summary>
	void RecalculateBombsAboutToExplode()
	{
		_bombsAboutToExplode = false;
		if (_currentState == GameLogicStates.Cascading && _isCurrentCascadeAMove)
		{
			for (int i = 0; i < _bombs.Count; i++)
			{
				if (_bombs[i].DetonationCounter <= 1 && _bombs[i].CachedDamageable.HP > 0)
				{
					_bombsAboutToExplode = true;
					break;
				}
			}
		}
	}

	/// <summary>
	/// Music is chosen in this order: the level's own event, the challenge level type, a time
	/// limit, then the type of goal 0, falling back to the start theme. Goals after the first are
	/// not considered.
	/// </summary>
	string GetMusicEventName(BaseLevel level)
	{
		if (!string.IsNullOrEmpty(level.Music))
		{
			return level.Music;
		}

		if (level is SlushiousChallengeLevel)
		{
			return "AudioObjectEvent_Gameplay_Slushius";
		}
		
		if (level.Restriction is TimeLimit)
		{
			return "AudioObjectEvent_Gameplay_Timing";
		}

		if (level.Goals != null && level.Goals.Count > 0)
		{
			var goal = level.Goals[0];
			var matchGoal = goal as MatchGoal;
			if (matchGoal != null)
			{
				return "AudioObjectEvent_Gameplay_Collect";
			}

			var clearObstaclesGoal = goal as ClearObstacles;
			if (clearObstaclesGoal != null)
			{
				if (clearObstaclesGoal.Obstacle == ClearObstacles.ObstacleType.Bomb)
				{
					return "AudioObjectEvent_Gameplay_Bomb";
				}
				else if (clearObstaclesGoal.Obstacle == ClearObstacles.ObstacleType.Gorg)
				{
					return "AudioObjectEvent_Gameplay_Boss_Fight";
				}
				else if (clearObstaclesGoal.Obstacle == ClearObstacles.ObstacleType.BoovCluster)
				{
					return "AudioObjectEvent_Gameplay_Cluster";
				}
				else if (clearObstaclesGoal.Obstacle == ClearObstacles.ObstacleType.Infected)
				{
					return "AudioObjectEvent_Gameplay_Frozen";
				}
				else if (clearObstaclesGoal.Obstacle == ClearObstacles.ObstacleType.BoovBaby)
				{
					return "AudioObjectEvent_Gameplay_Rescue";
				}
				else if (clearObstaclesGoal.Obstacle == ClearObstacles.ObstacleType.ObjectDelivery)
				{
					return "AudioObjectEvent_Gameplay_Deliver";
				}
				else if (clearObstaclesGoal.Obstacle == ClearObstacles.ObstacleType.Switch)
				{
					return "AudioObjectEvent_Gameplay_SwitchTiles";
				}
				else if (clearObstaclesGoal.Obstacle == ClearObstacles.ObstacleType.LineDestroyerObject)
				{
					return "AudioObjectEvent_Gameplay_LineDestroyer";
				}
				else if (clearObstaclesGoal.Obstacle == ClearObstacles.ObstacleType.Bubble)
				{
					return "AudioObjectEvent_Gameplay_Bomb";
				}
			}

			var earnMinimumScore = goal as EarnMinimumScore;
			if (earnMinimumScore != null)
			{
				return "AudioObjectEvent_Gameplay_Score";
			}

			var boovPowerGoal = goal as BoovPowerGoal;
			if (boovPowerGoal != null)
			{
				return "AudioObjectEvent_Gameplay_Collect";
			}
		}

		return "AudioObjectEvent_Gameplay_Start";
	}
	
	/// <summary>
	/// Callback for the asynchronous background texture request made in LoadLevel.
	/// </summary>
	void UpdateBackgroundTextureAsync(Texture tex)
	{
		BackgroundMeshRenderer.material.mainTexture = tex;
	}
	
	/// <summary>
	/// Falls back to the "Oh" character when no character is selected.
	/// </summary>
	private static string GetCharacterToUse()
	{
		return string.IsNullOrEmpty(GameFlowManager.Instance.SelectedCharacter) ? "Oh" : GameFlowManager.Instance.SelectedCharacter;
	}
	
	/// <summary>
	/// Order matters: Reset comes first, then music, background and ground assets, the match and
	/// color tables, cumulative color odds, goal activation, other-object counters, analytics,
	/// obstacle packs, and finally the banner or tutorial coroutine.
	/// </summary>
	private void LoadLevel(BaseLevel baseLevel)
	{
		Reset();
		// Leaving the app before the level ends costs a life at the next launch (LifeSystem).
		HomePlayerProfile.Game.ShouldLoseLifeAtLaunch = true;
		// Null for levels that are not of type Level, which skip the ground, character and world
		// collision setup and hide the objects listed for challenge levels.
		var level = baseLevel as Level;
		SellariaAudioManager.PlayEvent(GetMusicEventName(baseLevel));
		_currentState = GameLogicStates.None;
		_timeSinceLevelStarted = 0;
		_moveCounter = 0;

		// The background is requested only for a new level when no texture is set yet; the
		// callback assigns it when it arrives.
		if (_baseLevel != baseLevel && BackgroundMeshRenderer.material.mainTexture == null && !string.IsNullOrEmpty(baseLevel.BackgroundTexture.Path))
		{
			BundleManager.RequestTextureAsync(baseLevel.BackgroundTexture.Path, UpdateBackgroundTextureAsync);
		}
		
		if (level != null)
		{
			//Load ground only if a new one is required
			if (_baseLevel != baseLevel && !string.IsNullOrEmpty(baseLevel.GroundPrefab.Path) )
			{
				GroundHud groundPrefab = UnityEngine.Resources.Load(baseLevel.GroundPrefab.Path, typeof(GroundHud)) as GroundHud;
				if (groundPrefab != null)
				{
					GameHUDPersp.Instance.SetGroundHud(Instantiate(groundPrefab));
				}
			}
			
			//Load character if not already done
			string character = GetCharacterToUse();
			// The character is replaced only when a different one is selected.
			if (CurrentCharacter != null && CurrentCharacter.name != character)
			{
				Destroy(CurrentCharacter.gameObject);
				CurrentCharacter = null;
			}
			
			//Load optional world specific collision box
			//Note that when changing worlds, the collision box will not be removed
			if (WorldSpecificCollisions != null && WorldSpecificCollisions.Length > 0)
			{
				int currentWorldNumber = level.WorldNumber;
				
				for (int i = 0; i < WorldSpecificCollisions.Length; i++)
				{
					WorldSpecificCollision collision = WorldSpecificCollisions[i];
					if (collision.WorldNumber == currentWorldNumber)
					{
						collision.Collision.SetActive(true);
						break;
					}
				}
			}
		}
		else
		{
			if (DeactivateInSlushiousLevels != null)
			{
				for (int i = 0; i < DeactivateInSlushiousLevels.Length; i++)
				{
					DeactivateInSlushiousLevels[i].SetActive(false);
				}
			}			
			
			GameHUD.Instance.SetCarDash();
		}
		
		// Entering a level while a progression gate is active pushes its automatic unlock time
		// forward and updates the reminder notification.
		if (HomePlayerProfile.Progression.ProgressionGate)
		{
			HomePlayerProfile.Progression.ProgressionGateAutoUnlockTime = DateTime.UtcNow.AddDays(ProgressionGateManager.Instance.AutoUnlockTimeInDays);
			HomeLocalNotificationManager.Instance.UpdateProgressionGateAutoUnlockNotification();
		}
		
		// Reset the match counters for each boov type
		for (int i = 0; i < Enum.GetNames(typeof(Boov.Colors)).Length; i++) {
			_matches[ (Boov.Colors)i ] = 0;
			_powerBoovMatches[ (Boov.Colors)i ] = new Dictionary<Boov.Powers, int>();


			for (int j = 0; j < Enum.GetNames(typeof(Boov.Powers)).Length; j++)
			{
				_powerBoovMatches[ (Boov.Colors)i ][ (Boov.Powers)j ] = 0;
			}
		}

		for (int i = 0; i < Enum.GetNames(typeof(Boov.Colors)).Length; i++)
		{
			_boovCounts[(Boov.Colors)i] = 0;
		}

		// _baseLevel is assigned only here, after the checks above have compared it with the
		// previous level.
		_baseLevel = baseLevel;
		// Fixed grid levels need far more position iterations to keep stacked columns from
		// overlapping.
		if (IsFixedGridLevel)
		{
			Physics2D.positionIterations = 25;
		}
		else
		{
			Physics2D.positionIterations = 3;
		}
		List<Boov.Colors> levelColors = _baseLevel.GetColors();
		float lastValue = 0;
		// Builds cumulative odds in the order of GetColors, so each entry is the running sum of
		// odds up to and including that color.
		for (int i = 0; i < levelColors.Count; i++)
		{
			// For example, odds 50, 30 and 20 give cumulative values 50, 80 and 100.
			if (i == 0)
			{
				_levelColorsWithOdds[levelColors[i]] = _baseLevel.GetColorOdds(levelColors[i]);
			}
			else
			{
				_levelColorsWithOdds[levelColors[i]] = _levelColorsWithOdds[levelColors[i - 1]] + _baseLevel.GetColorOdds(levelColors[i]);
			}
			lastValue = _levelColorsWithOdds[levelColors[i]];
		}
		// Copied before the equal-split fallback below, which divides by it.
		_differentBoovTypeCount = _baseLevel.DifferentBoovTypeCount;

		if (_levelColorsWithOdds.Values.All(v => v == 0))
		{ // If odds aren't configured
			// No odds configured: every color gets an equal slice of 100, e.g. 5 types gives
			// cumulative 20, 40, 60, 80, 100. The slice uses DifferentBoovTypeCount, not the
			// number of colors returned by GetColors.
			var amount = 100f / _differentBoovTypeCount;
			for (int i = 0; i < levelColors.Count; i++)
			{
				if (i == 0)
				{
					_levelColorsWithOdds[levelColors[i]] = amount;
				}
				else
				{
					_levelColorsWithOdds[levelColors[i]] = _levelColorsWithOdds[levelColors[i - 1]] + amount;
				}
			}
		}
		else if (lastValue < 100) // If we don't set 100% odds
		{
			for (int i = 0; i < levelColors.Count; i++)
			{ // Apply cumulative percents such as : [0, 10] -> [0, 100]; [0, 5] -> [0, 100]
				// Rescales cumulative odds so the last color ends at 100, e.g. cumulative [20, 40,
				// 50] becomes [40, 80, 100]; GetNextColor draws in [0, 100] and picks the first
				// color whose cumulative value is at or above the draw.
				_levelColorsWithOdds[levelColors[i]] = 100 * _levelColorsWithOdds[levelColors[i]] / lastValue;
			}	
		}

		// Levels may allow special objects from the start; otherwise they wait for one board's
		// worth of spawns.
		_canSpawnObjectAtBeginning = _baseLevel.SpawnObjectAtBeginning;
		
		if (FeelingBoovieMetalVFX != null)
			FeelingBoovieMetalVFX.SetColors(baseLevel.GetColors());
		
		// One score flag per goal. In-order levels deactivate every goal except the first, and
		// OnGoalCompleted activates them one by one.
		_goalCompletionScoreGiven = new bool[_baseLevel.Goals.Count];
		if (_baseLevel.CompleteGoalsInOrder) {
			_activeGoalIndex = 0;
			for (int i = 1; i < _baseLevel.Goals.Count; i++) {
				_baseLevel.Goals[i].Active = false;
			}
		}
		
		GoalContainer.ResetGoalUIs();
		GameHUD.Instance.ShowTopElements(GameHUD.TopMenuState.None, true);
		
		// One zeroed slot per other-object entry, matching the indices SpawnBoov uses.
		for(int i = 0; i < _baseLevel.OtherObjectsToSpawn.Count; i++)
		{
			_spawnLastOtherObjects.Add(0);
			_otherObjectsCount.Add(0);
		}
		
		// A single Gorg-clearing goal is enough to mark the level as a Gorg battle.
		for (int i = 0; i < _baseLevel.Goals.Count; i++)
		{
			var o = _baseLevel.Goals[i] as ClearObstacles;
			if (o != null && o.Obstacle == ClearObstacles.ObstacleType.Gorg)
			{
				IsGorgBattle = true;
				break;
			}
		}
		
		HomePlayerProfile.Stats.IncrementGamesStarted();
		if( level != null )
		{
			var gameStarted = new Analytics.LevelStartedEvent(_baseLevel);
			if (!HomePlayerProfile.Progression.GetLevelAlreadyEntered(level.isMiniMapLevel, level.LevelNumber))
			{
				HomePlayerProfile.Progression.SetLevelAsAlreadyEntered(level.isMiniMapLevel, level.LevelNumber);
				gameStarted.FirstPlay = true;
			}

			UnityService<AnalyticsService>.Instance.LogEvent(gameStarted);
		}

		GameHUD.Instance.Background.GetComponent<Renderer>().material.SetColor("_Color", UnityEngine.Color.white);
		
		// A tutorial's own packs are unpacked instead of the level's; EndFTUESequence may unpack
		// the level's packs afterwards.
		if ( _baseLevel.TutorialAttached == null )
		{
			UnpackObstacles(_baseLevel);
		}
		else
		{
			UnpackObstacles(_baseLevel.TutorialAttached);
		}

		// Only Level levels load the character before the banner.
		if (baseLevel is Level)
		{
			StartCoroutine(ShowGoalBannerAndCharacter());
		}
		else
		{
			StartCoroutine(ShowGoalBanner());
		}
		
		BlurController.SetBlurChannel(BlurController.Channel.MainGameplay);
		BundleManager.UpdateAllLoadedMaterial();
		// The mystery box may spawn unless it was grabbed and the level is being restarted.
		if ( Level != null )
			_mysteryBoxCanBeSpawned = ( !MysteryBoxGrabbed || !IsRestarting ) && HomePlayerProfile.MysteryBox.IsMysteryBoxUnlocked;
	}
	
	/// <summary>
	/// Instantiates the selected character under CharacterTransformParent when none exists, wires
	/// its special-move meter, then runs ShowGoalBanner.
	/// </summary>
	private IEnumerator ShowGoalBannerAndCharacter()
	{
		string character = GetCharacterToUse();
		
		GameObject loadedCharacter = (GameObject)Resources.Load("Characters/" + character);
		
		if (CurrentCharacter == null)
		{
			CurrentCharacter = Instantiate(loadedCharacter).GetComponent<Character>();
			CurrentCharacter.name = character;
			CurrentCharacter.Transform.parent = CharacterTransformParent;
			CurrentCharacter.Transform.localPosition = Vector3.zero;
			CurrentCharacter.Transform.localScale = Vector3.one;
			CurrentCharacter.Transform.localRotation = Quaternion.identity;
			CurrentCharacter.SpecialMoveMeter = GameHUD.Instance.SpecialMoveMeter;
		}
		
		yield return StartCoroutine(ShowGoalBanner());
	}
	
	private static bool HasTutorial(BaseLevel level)
	{
		// The boov move tutorial is skipped once its level has been completed.
		if ((level.TutorialId == "FTUEUsingBoovMove") &&
			(level is Level) &&
			HomePlayerProfile.Progression.GetLevelIsCompleted((level as Level).LevelNumber, true))
		{
			return false;
		}
		return level.TutorialAttached != null;
	}
	
	/// <summary>
	/// True only when the current character's ability move is unlocked and its tutorial has not
	/// been done.
	/// </summary>
	private bool MustShowSpecialAbilityFTUE()
	{
		if(!Instance.CurrentCharacter) 
		{
			return false;
		}
		
		string boovMoveId = Character.GetSpecialAbilityIdForCharacter(Instance.CurrentCharacter.Id);
		
		return HomePlayerProfile.BoovMoves.IsBoovMoveUnlocked(boovMoveId) && !HomePlayerProfile.BoovMoves.IsBoovMoveFTUEDone(boovMoveId);
	}
	
	/// <summary>
	/// Starts one of three paths: the level tutorial unless its id is disabled, the special ability
	/// tutorial, or the goal banner after the loading animation finishes. The banner's timeout
	/// moves the level to InitialSpawning.
	/// </summary>
	private IEnumerator ShowGoalBanner()
	{
		if (HasTutorial(_baseLevel) && !GetFTUEIdsToDisable().Contains(_baseLevel.TutorialId))
		{
			StartFTUESequence(_baseLevel.TutorialId);
			if (FTUEComponent != null && FTUEComponent.MustShowPowerUp)
			{
				GameHUD.Instance.ShowPowerupsAndSpecialMovesMeter();
			}
		}
		else if (MustShowSpecialAbilityFTUE())
		{
			StartSpecialAbilityFTUESequence();
		}
		else
		{
			while (Loading.Instance.LoadingAnimationRatio != 0)
				yield return null;
			_goalBanner = ViewManager.Instance.ShowView("GoalBanner") as GoalBanner;
			_goalBanner.OnGoalBannerTimeOut += EndOfShowGoalsBanner;
		}
	}
	
	/// <summary>
	/// Each pack is read twice: the asset itself supplies spawn templates, and an instance supplies
	/// the objects that are registered and reparented.
	/// </summary>
	private void UnpackObstacles(BaseLevel level)
	{
		for (int i = 0; i < level.ObstaclePacks.Count; i++)
		{
			// Packs are loaded from Resources by path.
			GameObject pack = UnityEngine.Resources.Load(level.ObstaclePacks[i].Path, typeof(GameObject)) as GameObject;

			LevelObject[] packItem = pack.GetComponentsInChildren<LevelObject>(true);
			// Non-preplaced clusters, deliveries and line destroyers are registered from the asset
			// itself as templates for later spawning.
			for (int j = 0; j < packItem.Length; j++)
			{
				if (packItem[j] is BoovCluster && !(packItem[j] as BoovCluster).Preplaced)
				{
					_clusterToSpawn.Add(packItem[j] as BoovCluster);
				}
				if (packItem[j] is ObjectDelivery && !(packItem[j] as ObjectDelivery).Preplaced)
				{
					_objectDeliveryToSpawn.Add(packItem[j] as ObjectDelivery);
				}
				if (packItem[j] is LineDestroyerObject && !(packItem[j] as LineDestroyerObject).Preplaced)
				{
					_lineDestroyerObjectToSpawn.Add(packItem[j] as LineDestroyerObject);
				}
			}
			// The instance is what gets played; the asset stays untouched for later templates.
			GameObject packInstance = Instantiate(pack);
			LevelObject[] levelObjects = packInstance.GetComponentsInChildren<LevelObject>();
			
			// Packs tagged "Downscale" are scaled and repositioned to match LevelObjectsParent;
			// later spawned clusters and deliveries copy that scale too.
			if (packInstance.tag == "Downscale")
			{
				_needsDownscale = true;
				packInstance.transform.localScale = LevelObjectsParent.localScale;
				packInstance.transform.localPosition = new Vector3(packInstance.transform.localPosition.x * LevelObjectsParent.localScale.x,
					packInstance.transform.localPosition.y * LevelObjectsParent.localScale.y,
					packInstance.transform.localPosition.z);
			}
			
			// GetComponentsInChildren lists a parent before its children, which the index skip
			// below depends on.
			for (int j = 0; j < levelObjects.Length; j++)
			{
				// Plain filler pieces and tar connectors are handled in the else branch;
				// everything else in a pack counts as an obstacle.
				if (levelObjects[j].GetType().ToString() != "Boov" && levelObjects[j].GetType().ToString() != "TarConnector")
				{
					int levelArrayOffset = 0;
					bool destroyInstance = false;
					
					BoovCluster bc = levelObjects[j] as BoovCluster;
					// Preplaced clusters register their pieces and any bomb pieces with the
					// cluster manager. Other clusters are only counted for the skip and then
					// destroyed.
					if (bc != null)
					{
						Boov[] boovsInChildren = levelObjects[j].CachedGameObject.GetComponentsInChildren<Boov>();
						levelArrayOffset = boovsInChildren.Length;

						if (bc.Preplaced)
						{
							var newCluster = new List<Boov>();
							for (int k = 0; k < boovsInChildren.Length; k++)
							{
								boovsInChildren[k].CachedTransform.parent = levelObjects[j].CachedTransform;
								newCluster.Add(boovsInChildren[k]);
								if (boovsInChildren[k].IsBomb())
									_bombs.Add(boovsInChildren[k] as Bomb);
							}
							BoovClusterManager.Instance.AddClusterToList(newCluster, -1);
						}
						else
						{
							destroyInstance = true;
							for (int k = 0; k < boovsInChildren.Length; k++)
							{
								boovsInChildren[k].CachedTransform.parent = levelObjects[j].CachedTransform;
							}
						}
					} 
					else if (levelObjects[j] is ActivatorContainer)
					{
						// Child pieces of an activator container are tracked in _objects and, when
						// bombs, in _bombs directly.
						Boov[] boovsInChildren = levelObjects[j].CachedGameObject.GetComponentsInChildren<Boov>();
						levelArrayOffset = boovsInChildren.Length;
						
						for (int k = 0; k < boovsInChildren.Length; k++)
						{
							_objects.Add(boovsInChildren[k]);
							if (boovsInChildren[k].IsBomb())
								_bombs.Add(boovsInChildren[k] as Bomb);
						}
					}

					levelObjects[j].CachedTransform.parent = LevelObjectsParent;
					levelObjects[j].IsRecyclable = false;
					
					// Seeds a 0 in _obstacleMatches for this type name so goals can read it before
					// any match.
					string type = levelObjects[j].GetType().ToString();
					int outValue;
					if (!_obstacleMatches.TryGetValue(type, out outValue))
					{
						_obstacleMatches[type] = 0;
					}
					
					// Both bombs and bomb switches join _bombs so their counters tick with moves.
					if (levelObjects[j] is Bomb)
						_bombs.Add(levelObjects[j] as Bomb);
					Switch spawnedSwitch = levelObjects[j] as Switch;
					if (spawnedSwitch != null)
					{
						if (spawnedSwitch.IsBomb())
							_bombs.Add(spawnedSwitch);
						// Switches flagged with a random color draw one from the level's odds.
						if (spawnedSwitch.RandomColor)
							spawnedSwitch.SetOriginalColor(GetNextColor());
					}
					// Spawners are kept in pack order, which is the order SpawnBoov tries them.
					if (levelObjects[j] is Spawner)
					{
						_spawners.Add(levelObjects[j] as Spawner);
					}
					_objects.Add(levelObjects[j]);
					_obstacleCount++;

					// Pack contents count toward _spawnCounter, so preplaced pieces bring forward
					// the point where special objects may spawn.
					if (levelArrayOffset > 0)
					{
						_spawnCounter += levelArrayOffset;
					}
					else
					{
						_spawnCounter++;
					}
					// Skips the child pieces of a cluster or activator container, which
					// GetComponentsInChildren lists right after their parent, so they are not
					// registered twice.
					j += levelArrayOffset;
					
					// Non-preplaced clusters only serve as templates for spawning; the instance in
					// the pack is destroyed.
					if (destroyInstance)
					{
						Destroy(bc.CachedGameObject);
					}
					
					// Non-preplaced deliveries and line destroyers in the instance are destroyed;
					// their assets were kept as templates in the first pass.
					if (levelObjects[j] is ObjectDelivery && !(levelObjects[j] as ObjectDelivery).Preplaced)
					{
						Destroy(levelObjects[j].CachedGameObject);
					}
					
					if (levelObjects[j] is LineDestroyerObject && !(levelObjects[j] as LineDestroyerObject).Preplaced)
					{
						Destroy(levelObjects[j].CachedGameObject);
					}
				} 
				else if (levelObjects[j].GetType().ToString() == "Boov")
				{
					// Plain filler pieces are skipped when the level's tutorial id is disabled.
					if (_baseLevel.TutorialAttached != null && !string.IsNullOrEmpty(_baseLevel.TutorialId) && GetFTUEIdsToDisable().Contains(_baseLevel.TutorialId))
					{
						continue;
					}
					
					Boov fillerBoov = levelObjects[j] as Boov;
	
					_objects.Add(fillerBoov);
	                fillerBoov.CachedTransform.parent = LevelObjectsParent;
					fillerBoov.IsRecyclable = true;
					// Filler pieces are recyclable, flattened to z 0, and keep their authored
					// scale as spawn scale.
					fillerBoov.CachedTransform.localPosition = new Vector3(fillerBoov.CachedTransform.localPosition.x, fillerBoov.CachedTransform.localPosition.y, 0);
					fillerBoov.SpawnScale = fillerBoov.CachedTransform.localScale.x;
					fillerBoov.UpdatePowerVisual();
					
					_spawnCounter++;
				}
			}
			// The pack root is destroyed after its level objects are reparented under
			// LevelObjectsParent.
			Destroy(packInstance);
		}
	}
	
	/// <summary>
	/// Unsubscribes from the banner before starting the initial board fill, so the handler runs
	/// once.
	/// </summary>
	private void EndOfShowGoalsBanner()
	{
		_goalBanner.OnGoalBannerTimeOut -= EndOfShowGoalsBanner;
		SetState(GameLogicStates.InitialSpawning);
		// Marks boosters as prompted, which lets CanUserPauseGame allow pausing.
		_promptedBoosters = true;
		GameHUD.Instance.ShowTopElements(GameHUD.TopMenuState.Normal, false);
	}
	
	/// <summary>
	/// Adds the tutorial component for the current character id. Other ids add none, while
	/// InTutorial is still set and the pause button stays disabled.
	/// </summary>
	private void StartSpecialAbilityFTUESequence()
	{
		InTutorial = true;
		
		GameHUD.Instance.PauseButton.GetComponent<Collider>().enabled = false;
		
		switch (Instance.CurrentCharacter.Id)
		{
		case "Oh":
			_FTUEComponent = this.gameObject.AddComponent<UsingOhSpecialAbility>();
			break;
		case "Tip":
			_FTUEComponent = this.gameObject.AddComponent<UsingTipSpecialAbility>();
			break;
		case "Smek":
			_FTUEComponent = this.gameObject.AddComponent<UsingSmekSpecialAbility>();
			break;
		case "Lucy":
			_FTUEComponent = this.gameObject.AddComponent<UsingLucySpecialAbility>();
			break;
		case "Pig":
			_FTUEComponent = this.gameObject.AddComponent<UsingPigSpecialAbility>();
			break;
		}
	}
	
	/// <summary>
	/// Some tutorials enter Playing at once, while others leave the state for their component to
	/// drive. Unknown ids add no component but still set InTutorial and disable pausing.
	/// </summary>
	private void StartFTUESequence(string id)
	{
		InTutorial = true;
		
		GameHUD.Instance.PauseButton.GetComponent<Collider>().enabled = false;

		switch (id)
		{
			case "FTUEMatchingMechanicFirstPowerBoov":
				SetState(GameLogicStates.Playing);
				_FTUEComponent = this.gameObject.AddComponent<MatchingMechanicFirstPowerBoov>();
				break;
			case "FTUEDiscoveringRainbow":
				SetState(GameLogicStates.Playing);
				_FTUEComponent = this.gameObject.AddComponent<DiscoveringRainbow>();
				break;
			case "FTUEUsingPowerUp":
				_FTUEComponent = this.gameObject.AddComponent<UsingPowerUp>();
				break;
			case "FTUEUsingBoovMove":
				_FTUEComponent = this.gameObject.AddComponent<UsingOhSpecialAbility>();
				break;
			case "FTUEUsingBooster":  
				_FTUEComponent = this.gameObject.AddComponent<UsingBooster>();
				break;
			case "FTUEGorgBattle":
				_FTUEComponent = this.gameObject.AddComponent<GorgBattle>();
				break;
			case "FTUESavingBabies":
				SetState(GameLogicStates.Playing);
				_FTUEComponent = this.gameObject.AddComponent<SavingBabies>();
				break;
			case "FTUETimeBasedLevel":
				_FTUEComponent = this.gameObject.AddComponent<TimeBasedLevel>();
				break;
			case "FTUEChainReactions":
				SetState(GameLogicStates.Playing);
				_FTUEComponent = this.gameObject.AddComponent<ChainReactions>();
				break;
			case "FTUEUsingSecondPowerUp":
				_FTUEComponent = this.gameObject.AddComponent<UsingSecondPowerUp>();
				break;
			case "FTUEUsingThirdPowerUp":
				SetState(GameLogicStates.Playing);
				_FTUEComponent = this.gameObject.AddComponent<UsingThirdPowerUp>();
				break;
			case "FTUEDiscoveringBomb":
				_FTUEComponent = this.gameObject.AddComponent<DiscoveringBomb>();
				break;
			case "FTUEUsingActivators":
				SetState(GameLogicStates.Playing);
				_FTUEComponent = this.gameObject.AddComponent<UsingActivators>();
				break;
			case "FTUEDiscoveringDeliverDown":
				SetState(GameLogicStates.Playing);
				_FTUEComponent = this.gameObject.AddComponent<DiscoveringDeliverDown>();
				break;
			case "FTUEDiscoveringSuperLianas":
				SetState(GameLogicStates.Playing);
				_FTUEComponent = this.gameObject.AddComponent<DiscoveringSuperLianas>();
				break;
			case "FTUEDiscoveringBoovirus":
				SetState(GameLogicStates.Playing);
				_FTUEComponent = gameObject.AddComponent<DiscoveringBoovirus>();
				break;
		}
	}
	
	/// <summary>
	/// After a level tutorial it may unpack the level's own packs and chain into the special
	/// ability tutorial; after an ability tutorial it marks that tutorial done. Then it re-enables
	/// spawning and pausing, shows the goal banner and resets the move count.
	/// </summary>
	public void EndFTUESequence()
	{
		if (!(_FTUEComponent is UsingSpecialAbilityBase))
		{
			if (_baseLevel.TutorialAttached != null && !_baseLevel.TutorialUsesSameObstaclePackAsLevel)
			{
				UnpackObstacles(_baseLevel);
				
				BundleManager.UpdateAllLoadedMaterial();
			}
			
			// A level tutorial can be chained into the special ability tutorial before the goal
			// banner.
			if (MustShowSpecialAbilityFTUE())
			{
				Destroy(_FTUEComponent);
				StartSpecialAbilityFTUESequence();
				return;
			}
		}
		else
		{
			HomePlayerProfile.BoovMoves.SetBoovMoveFTUEDone(Character.GetSpecialAbilityIdForCharacter(CurrentCharacter.Id));
		}
		
		_preventSpawning = false;
		Destroy(_FTUEComponent);
		
		GameHUD.Instance.PauseButton.GetComponent<Collider>().enabled = true;

		SetState(GameLogicStates.Initializing);
		_goalBanner = ViewManager.Instance.ShowView("GoalBanner") as GoalBanner;
		_goalBanner.OnGoalBannerTimeOut += EndOfShowGoalsBanner;
		
		_moveCounter = 0;
		
		InTutorial = false;
	}
	
	/// <summary>
	/// Reloads the selected level. It counts as a retry after a completed or failed level and as a
	/// restart otherwise, for both analytics and the in-app trigger.
	/// </summary>
	public void RestartLevel()
	{
		AudioController.Play( "sfx_ui_restart" );
		OnLevelFinished();
		
		IsRestarting = true;
		if (CurrentCharacter != null)
		{
			CurrentCharacter.CancelSpecialMove();
		}
		if (ViewManager.Instance != null)
		{
			ViewManager.Instance.EnableBlur = true;
		}
		// Restarting before the level ended costs a life; after the end it was already taken.
		if (_currentState != LevelManager.GameLogicStates.Ended)
		{
			HomePlayerProfile.Player.RemoveLives(1);
		}
		OnRestart();
		_restartCounter++;
		
		PromptedBoosters = false;
		
		Analytics.LevelEvent levelEvent;
		Analytics.InAppMessageTrigger.Triggers inAppMessageTrigger;
		if (CompletionState == GameCompletionStates.Completed || CompletionState == GameCompletionStates.Failed)
		{
			levelEvent = new Analytics.LevelRetriedEvent(_baseLevel);
			inAppMessageTrigger = Analytics.InAppMessageTrigger.Triggers.LevelRetried;
		}
		else
		{
			levelEvent = new Analytics.LevelRestartedEvent(_baseLevel);
			inAppMessageTrigger = Analytics.InAppMessageTrigger.Triggers.LevelRestart;
		}
		UnityService<AnalyticsService>.Instance.LogEvent(levelEvent);
		
		GameHUD.Instance.DeactivateAllPowerup();
		GameHUD.Instance.HidePowerUps();
		StopRainBowBoosterSpawning();
		LoadLevel(GameFlowManager.Instance.SelectedLevel.GetABTestingInstance());
		StartCoroutine(LogTriggerEvent(inAppMessageTrigger));
	}
	
	/// <summary>
	/// Adds moves or seconds, as for a continue, and gives bombs matching slack: with limited
	/// moves, +5 moves adds 5 to each bomb counter.
	/// </summary>
	public void ExtendRestriction(int extraValue)
	{
		if (GameHUD.Instance != null)
		{
			GameHUD.Instance.ShowTopElements(GameHUD.TopMenuState.Normal, false);
			GameHUD.Instance.MoveCounter.ShowCurrencyWhenUpdateIsDone = true;
		}
		if (_baseLevel.Restriction is TimeLimit)
		{
			// When time already ran past the limit, the elapsed time is clamped to the limit
			// before extra time is added.
			if (((_baseLevel.Restriction as TimeLimit).LimitWithAdditionalTime) - _timeSinceLevelStarted < 0)
			{
				_timeSinceLevelStarted = (_baseLevel.Restriction as TimeLimit).LimitWithAdditionalTime;
			}
			(_baseLevel.Restriction as TimeLimit).AddExtraTime(extraValue);
			for (int i = 0; i < _bombs.Count; i++)
			{
				// With a time limit, bombs gain one count per 6 extra seconds, e.g. 30 s adds 5.
				_bombs[i].Increment((int)(extraValue / 6f));
				// The change cue is played once per bomb.
				PlayBombCounterChangeSound();
			}
		}
		if (_baseLevel.Restriction is LimitedMoves)
			(_baseLevel.Restriction as LimitedMoves).AddToMaximum(extraValue);
		
		if (_baseLevel.Restriction is LimitedMoves)
		{
			for (int i = 0; i < _bombs.Count; i++)
			{
				_bombs[i].Increment(extraValue);
				PlayBombCounterChangeSound();
			}
		}
	}

	/// <summary>
	/// Freezes the game with timeScale 0 and drops the current chain.
	/// </summary>
	public void Pause()
	{
		if (CurrentCharacter != null)
		{
			CurrentCharacter.Paused();
		}
		if (ViewManager.Instance != null)
		{
			ViewManager.Instance.EnableBlur = true;
		}
		if (_playingShakeSound && CurrentCharacter != null)
		{
			SellariaAudioManager.PlayEvent("AudioObjectEvent_Shaking_" + CurrentCharacter.Id + "_Off");
			_playingShakeSound = false;
		}
		Time.timeScale = 0.0f;
		SellariaAudioManager.PlayEvent("AudioObjectEvent_Gameplay_Pause_On");
		// Force deselecting all Boovs
		ClearSelectedObjects();
		_paused = true;
	}
	
	/// <summary>
	/// Restores timeScale 1 and lets Update run again.
	/// </summary>
	public void Resume()
	{
		if (CurrentCharacter != null)
		{
			CurrentCharacter.Resume();
		}
		if (ViewManager.Instance != null)
		{
			ViewManager.Instance.EnableBlur = false;
		}
		Time.timeScale = 1.0f;
		SellariaAudioManager.PlayEvent("AudioObjectEvent_Gameplay_Pause_Off");
		_paused = false;
	}
	
	/// <summary>
	/// Enters Ending at once, without waiting for objects to become stable.
	/// </summary>
	public void ForceLevelEnd()
	{
	 	BannerManager.Instance.HideAllBanners();
		_canEndGame = true;
		_updateTime = false;
		SetState(GameLogicStates.Ending);
	}
	
	/// <summary>
	/// True when the piece is the second-to-last selected; it needs at least two selected pieces.
	/// </summary>
	private bool IsPreviousBoov(Boov boov)
	{
		return _selectedObjs.Count > 1 && boov == _selectedObjs[_selectedObjs.Count - 2];
	}
	
	/// <summary>
	/// Linear scan of the chain.
	/// </summary>
	private bool IsNew(Boov obj)
	{
		for (int i = 0; i < _selectedObjs.Count; i++)
		{
			if (_selectedObjs[i] == obj)
				return false;
		}
		return true;
	}
	
	
	/// <summary>
	/// With no latest selection, any piece counts as the same color.
	/// </summary>
	private bool IsSameColor(Boov boov)
	{
		if (_latestSelected == null)
			return true;
		return boov.MatchesColor(_latestSelected.Color);
	}
	
	/// <summary>
	/// Returns the first selected piece that touches boov and whose color boov matches, so a chain
	/// may extend from any selected piece, not only the last.
	/// </summary>
	public Boov GetNeighbourMatchingColor(Boov boov)
	{
		if (_selectedObjs.Count == 0)
			return null;
		for (int i = 0; i < _selectedObjs.Count; i++)
		{
			if (IsNeighbour(_selectedObjs[i], boov) && boov.MatchesColor(_selectedObjs[i].Color))
				return _selectedObjs[i];
		}
		return null;
	}
	
	/// <summary>
	/// Dims to half alpha every piece that is neither selected nor a matching neighbour.
	/// _neighbours grows across calls until ClearPossibilities; after a rainbow, neighbours picked
	/// only for the rainbow that do not match the chosen color are dropped.
	/// </summary>
	public void ShowPossibilities(Boov boov)
	{
		if (_objects.Count == 0)
			return;
		if (_latestSelected != null && _latestSelected.Color == Boov.Colors.Rainbow)
		{
			for (int i = 0; i < _neighbours.Count; i++)
			{
				if (_rainbowNeighboursChoices.Contains(_neighbours[i]))
				{
					//If not of color currently choosen
					if (!_neighbours[i].MatchesColor(boov.Color))
					{
						_neighbours[i].SetAlpha(1f);
						_neighbours.RemoveAt(i);
						i--;
					}
				}
			}
			_rainbowNeighboursChoices.Clear();
		}
		
		for (int i = 0; i < _objects.Count; i++)
		{
			Boov b = _objects[i] as Boov;
			if (b != null && !_neighbours.Contains(b))
			{
				if (IsNeighbour(boov, _objects[i]) && boov.MatchesColor(b.Color))
				{
					if (boov != b && !(b is BoovBaby))
					{
						_neighbours.Add(b);
						if (boov.Color == Boov.Colors.Rainbow)
						{
							_rainbowNeighboursChoices.Add(b);
						}
					}
				}
			}
		}
		
		foreach (LevelObject levelObject in _objects)
		{
			Boov otherBoov = levelObject as Boov;
			if (otherBoov != null)
			{
				if (!_neighbours.Contains(otherBoov) && !_selectedObjs.Contains(otherBoov))
				{
					otherBoov.SetAlpha(0.5f);
				}
				else
				{
					otherBoov.SetAlpha(1f);
				}
			}
		}
	}
	
	/// <summary>
	/// Restores full alpha on every piece and forgets the neighbour set.
	/// </summary>
	private void ClearPossibilities()
	{
		foreach (LevelObject levelObject in _objects)
		{
			Boov boov = levelObject as Boov;
			if (boov != null)
			{
				boov.SetAlpha(1f);
			}
		}
		_neighbours.Clear();
	}
	
	/// <summary>
	/// Matches made in a tutorial are not recorded.
	/// </summary>
	public void RegisterObstacleMatch(string obstacleType)
	{
		if ( !InTutorial )
		{
			int outValue;
			if (_obstacleMatches.TryGetValue(obstacleType, out outValue))
			{
				_obstacleMatches[obstacleType]++;
			}
			else
			{
				_obstacleMatches[obstacleType] = 1;
			}
		}
	}
	
	/// <summary>
	/// For example, centers 3 apart with radii 1 and 1.2 leave a gap of 0.8, which is a neighbour
	/// when ThresholdDistance is above 0.8.
	/// </summary>
	public bool IsNeighbour(LevelObject obj1, LevelObject obj2)
	{
		if (obj1 == null)
		{
			return true;
		}
		// A null first object always counts as a neighbour. Distance is edge to edge, so larger
		// pieces reach further.
		return Vector2.Distance(obj1.CachedTransform.position, obj2.CachedTransform.position) - obj1.GetRadius() - obj2.GetRadius() < ThresholdDistance;
	}
	
	public bool IsOnScreen(LevelObject obj, float radiusRatio = 1.0f)
	{
		float objRadius = obj.GetRadius() * radiusRatio;
		Vector3 objPos = obj.CachedTransform.position;
		// Only vertical bounds are checked; a ratio below 1 shrinks the margin, a negative one
		// requires the object fully inside.
		return objPos.y + objRadius >= _screenBottomLeft.y && obj.CachedTransform.position.y - objRadius <= _screenTopRight.y;
	}
	
	/// <summary>
	/// For example, cumulative values 40, 80 and 100 with a draw of 55 give the second color.
	/// </summary>
	public Boov.Colors GetNextColor()
	{
		// RainbowSpawnRate is a percentage; it is checked before the regular color draw, so
		// rainbows come on top of the per-color odds.
		if (UnityEngine.Random.value <= _baseLevel.RainbowSpawnRate / 100f)
		{
			return Boov.Colors.Rainbow;
		}
		float targetValue = UnityEngine.Random.Range(0.0f, 100.0f);
		// Relies on the dictionary enumerating in the order the cumulative odds were inserted; if
		// the draw exceeds every value, the first color is returned.
		foreach (KeyValuePair<Boov.Colors, float> colorVal in _levelColorsWithOdds)
		{
			if (targetValue <= colorVal.Value)
			{
				return colorVal.Key;
			}
		}
		return _levelColorsWithOdds.Keys.First();
	}
	
	private Boov.Items GetNextItem()
	{
		// Random.Range excludes the upper bound, so the coin chance is 1 in (BoovOddCoin - 1);
		// with BoovOddCoin 1 the range is empty and no coin spawns.
		if (BoovOddCoin > 0 && UnityEngine.Random.Range(1, BoovOddCoin) == 1 && _baseLevel is Level)
			return Boov.Items.Coin;
		
		return Boov.Items.None;
	}
	
	/// <summary>
	/// Chain length at which a power is granted; Awake sorts these ascending by count.
	/// </summary>
	[Serializable]
	public class PowerInMatch
	{
		public int BoovCount;
		public Boov.Powers Power;
	}
	
	private void SetSelectionPower()
	{
		List<PowerInMatch> curPowerInMatch = _powersInMatchOverride != null ? _powersInMatchOverride : PowersInMatch;

		for (int i = 0; i < curPowerInMatch.Count; i++)
		{
			// A power is granted only when the selection size equals a configured count exactly.
			if (_selectedObjs.Count == curPowerInMatch[i].BoovCount)
			{
				Boov.Powers power = curPowerInMatch[i].Power;
				// An Omni power becomes a vertical lane until level 4 has been completed, except on
				// level 4 itself.
				if (power == Boov.Powers.Omni && 
					!HomePlayerProfile.Progression.GetLevelIsCompleted(4, false) && 
					_baseLevel is Level &&
					(_baseLevel as Level).LevelNumber != 4)
				{
					power = Boov.Powers.VerticalLane;
				}
				_currentObj.NextPower = power;
				break;
			}
		}
	}
	
	private Boov.Items GetSelectionItem()
	{
		// Pieces picked after the chain exceeds SpawnCoinAtBoovNumber carry a coin.
		if (_selectedObjs.Count > SpawnCoinAtBoovNumber)
		{
			return Boov.Items.Coin;
		}
		return Boov.Items.None;
	}
	
	/// <summary>
	/// Moves a piece's stats from its old color to its new one; with an old color of None it is
	/// only added.
	/// </summary>
	public void ChangeColorForStats(Boov boov, Boov.Colors oldColor, Boov.Colors newColor)
	{
		// Remove boov from old counters
		if (oldColor != Boov.Colors.None)
		{
			RemoveBoovFromStats(boov, oldColor);
		}
		AddBoovToStats(boov, newColor);
	}

	/// <summary>
	/// Throws for a color with no entry; LoadLevel fills every color.
	/// </summary>
	public int GetNumberOfMatches(Boov.Colors color)
	{
		return _matches[ color ];
	}
	
	public int GetNumberOfExplodedBoovPower(Boov.Colors color, Boov.Powers powerBoov)
	{
		return _powerBoovMatches[ color ][ powerBoov ];
	}
	
	public int GetNumberOfObstacleMatches(string obstacleType)
	{
		int outValue = 0;
		_obstacleMatches.TryGetValue(obstacleType, out outValue);
		return outValue;
	}
	
	/// <summary>
	/// Refreshes rotating candidates before telling listeners.
	/// </summary>
	void SelectionChanged()
	{
		_boovCandidateFinder.UpdateRotatingCandidates<LevelObject>(_objects, _selectedObjs, true);
		OnSelectionChanged();
	}

	/// <summary>
	/// Before activating the next goal, sets its starting value from current progress minus its
	/// InactiveCompletedValue. A score goal adds the finished goal's completion score, because
	/// Update gives that score right after this call.
	/// </summary>
	private void OnGoalCompleted(int id)
	{
		if (_baseLevel.Goals.Count > id + 1)
		{
			GoalBase nextGoal = _baseLevel.Goals[id + 1];
			if (nextGoal is EarnMinimumScore && !nextGoal.Active)
			{
				(nextGoal as EarnMinimumScore).SetStartingValue(CurrentScore + _baseLevel.Goals[id].CompletionScore);
			}
			if (nextGoal is MatchGoal && !nextGoal.Active)
			{
				(nextGoal as MatchGoal).SetStartingValue(GetNumberOfMatches((nextGoal as MatchGoal).Color) - nextGoal.InactiveCompletedValue);
			}
			if (nextGoal is BoovPowerGoal && !nextGoal.Active)
			{
				BoovPowerGoal powerGoal = nextGoal as BoovPowerGoal;
				powerGoal.SetStartingValue(GetNumberOfExplodedBoovPower(powerGoal.Color, powerGoal.BoovPower) - nextGoal.InactiveCompletedValue);
			}
			if (nextGoal is ClearObstacles && !nextGoal.Active)
			{
				(nextGoal as ClearObstacles).SetStartingValue(GetNumberOfObstacleMatches((nextGoal as ClearObstacles).Obstacle.ToString()) - nextGoal.InactiveCompletedValue);
			}
			nextGoal.Active = true;
		}
	}

	/// <summary>
	/// Resets every selected piece, then empties the chain and notifies listeners.
	/// </summary>
	public void ClearSelectedObjects()
	{
		for (int i = 0; i < _selectedObjs.Count; i++)
		{
			ClearSelectedObject(_selectedObjs[i]);
		}
		_selectedObjs.Clear();
		_latestSelected = null;
		SelectionChanged();
	}

	/// <summary>
	/// Clears the highlight, the planned power, the temporary item and the selection index.
	/// </summary>
	private void ClearSelectedObject(Boov boov)
	{
		boov.SetHighlight(false);
		boov.ResetColor();
		boov.NextPower = Boov.Powers.None;
		boov.TempItem = Boov.Items.None;
		boov.SelectionIndex = -1;
	}

	/// <summary>
	/// Each popping piece triggers one spawn attempt, after it leaves the fixed grid when one
	/// exists.
	/// </summary>
	private void OnBoovFoomping(Boov boov)
	{
		if (FixedGridLevelManager.VerifyInstance())
		{
			FixedGridLevelManager.Instance.RemoveBoov(boov, boov.FixedXPos);
		}
		SpawnBoov();
	}

	/// <summary>
	/// Records match and power stats outside tutorials, pays one coin for coin pieces, and removes
	/// any Infected component on the piece.
	/// </summary>
	private void OnBoovFoomped(Boov boov)
	{
		if (!InTutorial && !boov.WasFoompedWhileInTutorial)
		{
			RegisterBoovMatch(boov.Color);
			if (boov.PreviousPower != Boov.Powers.None)
			{
				RegisterPowerBoovActivation(boov.Color, boov.PreviousPower);
			}
		}
		if (boov.Item == Boov.Items.Coin)
		{
			HomePlayerProfile.Player.AddVirtualCurrency(1, false);
			UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.CurrencyGivenEvent(PurchasablesData.VirtualCurrency.Coin, 1));
		}
		if (boov != null)
		{
			Infected infected = boov.GetComponent<Infected>();
			if (infected != null)
			{
				infected.Remove();
			}
		}
	}

	public void RegisterBoovMatch(Boov.Colors color)
	{
		_matches[color]++;
	}

	public void RegisterPowerBoovActivation(Boov.Colors color, Boov.Powers power)
	{
		_powerBoovMatches[color][power]++;
	}

	/// <summary>
	/// Caps each award at the level's MaxScore and shows a pop-up only when points were given and
	/// text effects are enabled.
	/// </summary>
	public void GiveInGameScore(int score, Vector3 inGamePopPosition)
	{
		score = Math.Min(score, _baseLevel.Scoring.MaxScore);
		if (GiveScore(score) && Boov.TextEffectEnabled)
		{
			ScorePop scorePop = GetOrCreateLevelObject("ScorePop") as ScorePop;
			scorePop.Init(score, inGamePopPosition);
		}
	}

	/// <summary>
	/// Zero or negative scores change nothing and return false.
	/// </summary>
	public bool GiveScore(int score)
	{
		if (score > 0)
		{
			_currentScore += score;
			OnNewScore(score);
			OnScoreChanged(_currentScore);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Index in the sorted PowersInMatch, or -1 when the power is not listed.
	/// </summary>
	public int GetPowerIndex(Boov.Powers power)
	{
		for (int i = 0; i < PowersInMatch.Count; i++)
		{
			if (PowersInMatch[i].Power == power)
				return i;
		}
		return -1;
	}

	/// <summary>
	/// An explosion ends the level on the next Update and marks it as a bomb failure.
	/// </summary>
	private void OnBombExplosion()
	{
		_canEndGame = true;
		_updateTime = false;
		_bombExploded = true;
	}

	/// <summary>
	/// A cleared bomb stops counting, is recorded as an obstacle match, and the alert sound is
	/// recomputed.
	/// </summary>
	private void OnBombCleared(Bomb bomb)
	{
		_bombs.Remove(bomb);
		RegisterObstacleMatch(bomb.GetType().ToString());
		RecalculateBombsAboutToExplode();
		PlayBombLoopSound();
	}

	public void RemoveBombFromList(Bomb bomb)
	{
		_bombs.Remove(bomb);
	}

	public void HideFeelingBoovieBanner()
	{
		if (_feelingBoovieBanner != null)
		{
			_feelingBoovieBanner.Close();
		}
		if (FeelingBoovieMetalVFX != null && VictoryFanfareOn)
		{
			FeelingBoovieMetalVFX.Show();
		}
	}

	/// <summary>
	/// The banner view is kept so Reset or HideFeelingBoovieBanner can close it.
	/// </summary>
	public void ShowFeelingBoovieBanner()
	{
		_feelingBoovieBanner = ViewManager.Instance.ShowView("FeelingBoovieBanner", null);
	}

	/// <summary>
	/// Collects the remaining power pieces, except Omni, for PowerBoovsClearer, and adds
	/// TimeOrMovesLeft, whose end event runs OnVictoryFanfareEnded.
	/// </summary>
	public void StartVictoryFanfare()
	{
		VictoryFanfareOn = true;
		GameHUD.Instance.DeactivateAllPowerup();
		if (this.Level is Level)
		{
			if (!this.Level.isMiniMapLevel)
			{
				GameFlowManager.Instance.LastLevelCompleted = (this.Level as Level).LevelNumber;
				GameFlowManager.Instance.LastLevelCompletedType = 0;
			}
			else
			{
				GameFlowManager.Instance.LastMiniLevelCompleted = (this.Level as Level).LevelNumber;
				GameFlowManager.Instance.LastLevelCompletedType = 1;
			}
		}
		if (CurrentCharacter != null)
		{
			CurrentCharacter.CancelSpecialMove();
		}
		List<Boov> remainingPowerBoovs = new List<Boov>();
		for (int i = 0; i < _objects.Count; i++)
		{
			if (_objects[i] is Boov)
			{
				Boov boov = _objects[i] as Boov;
				if (boov.Power != Boov.Powers.None && boov.Power != Boov.Powers.Omni)
				{
					remainingPowerBoovs.Add(boov);
				}
			}
		}
		PowerBoovsClearerComponent = gameObject.AddComponent<PowerBoovsClearer>();
		PowerBoovsClearerComponent.RemainingPowerBoovs = remainingPowerBoovs;
		PowerBoovsClearerComponent.CanFoompRemainingPowerBoovs = true;
		TimeOrMovesLeftComponent = gameObject.AddComponent<TimeOrMovesLeft>();
		TimeOrMovesLeftComponent.OnFanfareEnded += OnVictoryFanfareEnded;
	}

	private void OnVictoryFanfareEnded()
	{
		Level level = _baseLevel as Level;
		VictoryFanfareOn = false;
		if (FeelingBoovieMetalVFX != null)
		{
			FeelingBoovieMetalVFX.Hide();
		}
		if (level != null)
		{
			if (level.isMiniMapLevel)
			{
				if (!HomePlayerProfile.Progression.GetMiniLevelIsCompleted(level.LevelNumber, true))
				{
					HomePlayerProfile.Progression.SetMiniLevelIsCompleted(level.LevelNumber);
				}
			}
			else
			{
				if (!HomePlayerProfile.Progression.GetLevelIsCompleted(level.LevelNumber, true))
				{
					HomePlayerProfile.Progression.SetLevelIsCompleted(level.LevelNumber);
					HomePlayerProfile.SocialMap.ReachedLevel = "Level " + (level.LevelNumber + 1);
				}
				HomePlayerProfile.Progression.SetLevelAsAlreadyPlayed(level.isMiniMapLevel, level.LevelNumber);
				HomePlayerProfile.Progression.ClearLastLevelFailed();
			}
		}
		// Only points earned after the win (during the fanfare) are multiplied and added on top.
		int fanfareBonus = (_currentScore - _scoreBeforeFanfare) * _feelingBoovieMultiplier;
		// For example, 1000 at the win and 1400 at the fanfare's end with a multiplier of 2 gives
		// a bonus of 800 and a final score of 2200.
		_currentScore += fanfareBonus;
		// The star rating is computed after the bonus is added.
		int starRating = _baseLevel.GetStarRatingForScore(_currentScore);
		if (level != null)
		{
			int previousStarRating = 0;
			if (!level.isMiniMapLevel)
			{
				previousStarRating = HomePlayerProfile.Progression.GetLevelStarRating(level.LevelNumber);
			}
			if (_levelCompletedEvent != null)
			{
				_levelCompletedEvent.StarRatingAtLevelStart = previousStarRating;
				_levelCompletedEvent.NewStarRating = starRating;
				UnityService<AnalyticsService>.Instance.LogEvent(_levelCompletedEvent);
				_levelCompletedEvent = null;
			}
			// Stars are only ever raised, and only for regular levels.
			if (starRating > previousStarRating && !level.isMiniMapLevel)
			{
				HomePlayerProfile.Progression.SetLevelStarRating(level.LevelNumber, starRating);
			}
			UnlockLib.UnlockItemsAfterLevel(level.isMiniMapLevel, level.LevelNumber);
		}
		if (CurrentCharacter != null)
		{
			CurrentCharacter.Reset();
		}
		if (level != null)
		{
			if (!level.isMiniMapLevel)
			{
				// Scores are uploaded to the leaderboard only when they beat the stored best or
				// the stored score is marked dirty; otherwise the name is passed as null.
				bool uploadLeaderboard = level != null && (_currentScore > HomePlayerProfile.Progression.GetLevelBestScore(level.LevelNumber) || HomePlayerProfile.Progression.IsLevelScoreDirty(level.LevelNumber));
				ServerCommandManager.Instance.UploadSingleScore(uploadLeaderboard ? level.GetLeaderboardName() : null, level.LevelNumber, _currentScore, level.isMiniMapLevel);
			}
			else
			{
				ServerCommandManager.Instance.UploadSingleScore(level.GetLeaderboardName(), level.LevelNumber, _currentScore, level.isMiniMapLevel);
			}
		}
		ShowTallyScreen(true);
	}

	private IEnumerator CoroutineShowLevelPassMenu(bool newScore)
	{
		// Waits for the feeling banner to close before showing the pass menu.
		while (ViewManager.Instance.CurrentView is FeelingBoovieBanner)
			yield return null;
		
		if (Instance.Level is SlushiousChallengeLevel)
		{
			ViewManager.Instance.ShowView("LevelPassSlushiousMenu", null);
		}
		else
		{
			LevelPassMenu view = ViewManager.Instance.ShowView("LevelPassMenu", null) as LevelPassMenu;
			view.NewScore = newScore;
		}
	}

	/// <summary>
	/// Mini-map levels always count as a new score; regular levels only when they beat the stored
	/// best.
	/// </summary>
	private void ShowTallyScreen(bool levelPassed)
	{
		HomePlayerProfile.Achievements.UpdateCumulatedScore(_currentScore);
		AchievementManager.Instance.UpdateEndLevelRelatedAchievements(_baseLevel, levelPassed);
		if (levelPassed)
		{
			bool newScore = false;
			Level level = _baseLevel as Level;
			if (level != null)
			{
				if (level.isMiniMapLevel)
				{
					newScore = true;
					HomePlayerProfile.Progression.SetLevelBestScore(level.isMiniMapLevel, level.LevelNumber, _currentScore);
					GameFlowManager.Instance.AskForHighScorePushNotificationPermission = true;
				}
				else if (_currentScore > HomePlayerProfile.Progression.GetLevelBestScore(level.LevelNumber))
				{
					HomePlayerProfile.Progression.SetLevelBestScore(level.isMiniMapLevel, level.LevelNumber, _currentScore);
					newScore = true;
					GameFlowManager.Instance.AskForHighScorePushNotificationPermission = true;
				}
			}
			// Unlockables are ordered by required stars, so the first entry left is the cheapest.
			List<RewardablesData.UnlockableItem> unlockables = Database.Instance.RewardablesData.Unlockables.OrderBy(r => r.CollectedStars).ToList();
			// Items with negative star counts are dropped; throws if none remain.
			unlockables.RemoveAll(u => u.CollectedStars < 0);
			RewardablesData.UnlockableItem firstUnlockable = unlockables[0];
			if (UnlockLib.CanItemBeClaimed(firstUnlockable))
			{
				GameFlowManager.Instance.ShowRisingStarsTutorial = true;
			}
			StartCoroutine(CoroutineShowLevelPassMenu(newScore));
			// A gift is awarded when the box is unlocked, was not available to spawn this level,
			// and is not pending a forced appearance.
			if (HomePlayerProfile.MysteryBox.IsMysteryBoxUnlocked && !_mysteryBoxCanBeSpawned && !HomePlayerProfile.MysteryBox.MysteryBoxNeedsToBeForced)
			{
				MysteryBoxGifLib.AwardMysteryBoxGift();
			}
		}
		else
		{
			Level level = _baseLevel as Level;
			// Failure from running out of moves or time, or from a bomb, offers a continue; no
			// move left offers only quit; anything else counts as user-ended.
			if (_baseLevel.Restriction.IsEnabled() && GetLevelRestrictionsLeftRatio() == 0f)
			{
				AudioController.Play("sfx_crowd_hoo");
				_completionState = GameCompletionStates.Failed;
				if (level != null)
				{
					HomePlayerProfile.Progression.SetLastLevelFailed(level.LevelNumber);
				}
				ViewManager.Instance.ShowView("LevelFailContinue", null);
			}
			else if (_bombExploded)
			{
				AudioController.Play("sfx_crowd_hoo");
				_completionState = GameCompletionStates.Failed;
				if (level != null)
				{
					HomePlayerProfile.Progression.SetLastLevelFailed(level.LevelNumber);
				}
				ViewManager.Instance.ShowView("LevelFailContinue", null);
			}
			else if (_noMoreMovePossible)
			{
				ViewManager.Instance.ShowView("LevelFailQuit", null);
			}
			else
			{
				_completionState = GameCompletionStates.UserEnded;
			}
		}
	}

	private WinAnimationLength GetAnimationLength()
	{
		float restrictionsLeftRatio = GetLevelRestrictionsLeftRatio();
		// Ratio above 0.9 of moves or time remaining picks the long win animation, above 0.7 the
		// medium one, otherwise the short one.
		if (restrictionsLeftRatio > 0.9f)
			return WinAnimationLength.Long;
		if (restrictionsLeftRatio > 0.7f)
			return WinAnimationLength.Medium;
		return WinAnimationLength.Short;
	}

	/// <summary>
	/// A win needs at least one goal with every goal achieved, or a forced win; everything else
	/// takes the failure path.
	/// </summary>
	private void OnLevelEnd()
	{
		OnLevelFinished();
		Level level = _baseLevel as Level;
		HomePlayerProfile.Game.ShouldLoseLifeAtLaunch = false;
		HomePlayerProfile.Stats.IncrementGamesCompleted();
		// Facebook connect incentive triggers after levels 6 and 19.
		GameFlowManager.Instance.ShowIncentiveFBConnect = level != null && (level.LevelNumber == 6 || level.LevelNumber == 19);
		// Uses the semicolon list from ShowIncentiveFBInviteAtLevels.
		if (level != null && GetLevelNumbersToShowIncentiveFBInvite().Contains(level.LevelNumber))
		{
			GameFlowManager.Instance.ShowIncentiveFBInvite = true;
		}
		
		if ((_allGoalsAchieved && _baseLevel.Goals.Count > 0) || _forceWin)
		{
			if (ViewManager.Instance != null)
			{
				ViewManager.Instance.EnableBlur = false;
			}
			if (level != null)
			{
				ProgressionGate gate = WorldMap.Instance.GetGateRightAfterLevel(level);
				if (gate != null)
				{
					ProgressionGateManager.Instance.TriggerProgressionGate(gate.Id);
				}
			}
			// Points earned from here on are multiplied when the fanfare ends.
			_scoreBeforeFanfare = _currentScore;
			if (this.Level.RestrictionSelected == BaseLevel.RestrictionType.LimitedMoves)
			{
				LimitedMoves limitedMoves = this.Level.Restriction as LimitedMoves;
				// Multiplier scales with moves left, e.g. 4 moves left of 20 with a maximum
				// multiplier of 5 gives (4+1)*5/20 = 1 in integer division; it is applied to
				// points scored during the fanfare.
				_feelingBoovieMultiplier = (limitedMoves.MovesLeft + 1) * this.Level.MaximumFeelingBoovieMultiplier / limitedMoves.MaximumMoves;
			}
			else if (this.Level.RestrictionSelected == BaseLevel.RestrictionType.TimeLimit)
			{
				TimeLimit timeLimit = this.Level.Restriction as TimeLimit;
				// Time variant truncates to int, e.g. 30 s left of 60 with a maximum of 5 gives 2.
				_feelingBoovieMultiplier = (int)(timeLimit.TimeLeft * this.Level.MaximumFeelingBoovieMultiplier / timeLimit.Limit);
			}
			// Physics iterations drop during the fanfare; the next load restores them.
			Physics2D.velocityIterations = 1;
			Physics2D.positionIterations = 1;
			OnGameWin(true, GetAnimationLength());
			_completionState = GameCompletionStates.Completed;
			AudioController.Play("sfx_crowd_hooray");
			StartVictoryFanfare();
			ShowFeelingBoovieBanner();
			_levelCompletedEvent = new Analytics.LevelCompletedEvent(_baseLevel);
			_levelCompletedEvent.RestrictionLeftRatio = GetLevelRestrictionsLeftRatio();
			// The rating popup needs enough completed games and, after an earlier prompt,
			// ShowRateAppAgainEachGameCount more games.
			if (!HomePlayerProfile.RateThisApp.RateThisAppDone && HomePlayerProfile.Stats.GamesCompleted >= GameFlowManager.Instance.ShowRateAppAfterGameCount)
			{
				if (HomePlayerProfile.RateThisApp.LastRateThisApp == 0 || HomePlayerProfile.Stats.GamesCompleted >= HomePlayerProfile.RateThisApp.LastRateThisApp + GameFlowManager.Instance.ShowRateAppAgainEachGameCount)
				{
					GameFlowManager.Instance.ShowAppRatingPopup = true;
				}
			}
			// A give-life popup is flagged when the stored session start is more than three days
			// before now.
			DateTime lastSessionStarted = new DateTime(HomePlayerProfile.Stats.LastSessionStartedTicks);
			if (DateTime.UtcNow > lastSessionStarted.AddDays(3d))
			{
				GameFlowManager.Instance.ShowGiveLifePopup = true;
			}
			// Finishing a challenge level either starts the wait for the next one or unlocks the
			// current progression gate.
			if (_baseLevel is SlushiousChallengeLevel)
			{
				DateTime nextUnlockDate = DateTime.MinValue;
				if (!HomePlayerProfile.Progression.IsSlushiousChallengeCompleted(0))
				{
					nextUnlockDate = DateTime.UtcNow.AddHours(SlushiousWaitingTimeInHours);
					GameFlowManager.Instance.AskForProgressionGateNotificationPermission = true;
					HomePlayerProfile.Progression.SetSlushiousChallengeCompleted();
					HomePlayerProfile.Progression.SetNextSlushiousChallengeUnlockDate(nextUnlockDate.Ticks);
				}
				else if (HomePlayerProfile.Progression.IsSlushiousChallengeUnlocked(1) && !HomePlayerProfile.Progression.IsSlushiousChallengeCompleted(1))
				{
					nextUnlockDate = DateTime.UtcNow.AddHours(SlushiousWaitingTimeInHours);
					HomePlayerProfile.Progression.SetSlushiousChallengeCompleted();
					UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.GateUnlocked(HomePlayerProfile.Progression.ProgressionGateId, Analytics.GateUnlocked.Vias.PlayingLevels));
					ProgressionGateManager.Instance.UnlockCurrentProgressionGate(true);
				}
				HomeLocalNotificationManager.Instance.UpdateProgressionGateNextChallengeNotification();
			}
		}
		else
		{
			// On failure the mystery box grab is forgotten, a life is removed and the tally screen
			// is shown.
			MysteryBoxGrabbed = false;
			OnGameWin(false, GetAnimationLength());
			ShowTallyScreen(false);
			if (CurrentCharacter != null)
			{
				CurrentCharacter.Reset();
			}
			if (level != null)
			{
				HomePlayerProfile.Progression.SetLevelAsAlreadyPlayed(level.isMiniMapLevel, level.LevelNumber);
			}
			HomePlayerProfile.Player.RemoveLives(1);
			SellariaAudioManager.PlayEvent("AudioObjectEvent_Gameplay_TallyScreen");
			// User-ended levels log no failure event and keep the top elements as they were.
			if (_completionState != GameCompletionStates.UserEnded)
			{
				GameHUD.Instance.ShowTopElements(GameHUD.TopMenuState.LifeAndCurrency, false);
				Analytics.LevelFailedEvent levelFailedEvent = new Analytics.LevelFailedEvent(_baseLevel);
				levelFailedEvent.RestrictionLeftRatio = GetLevelRestrictionsLeftRatio();
				levelFailedEvent.CompletionRatio = GetLevelCompletionRatio();
				UnityService<AnalyticsService>.Instance.LogEvent(levelFailedEvent);
			}
		}
		// Ended stops Update for good until a restart or continue.
		SetState(GameLogicStates.Ended);
	}

	public void ExitLevel()
	{
		GameFlowManager.Instance.ExitCurrentLevel(true, true);
	}

	/// <summary>
	/// For example, two goals of 10 and 20 with 10 and 5 done give 15 / 30 = 0.5.
	/// </summary>
	private float GetLevelCompletionRatio()
	{
		int completed = 0;
		int total = 0;
		for (int i = 0; i < _baseLevel.Goals.Count; i++)
		{
			GoalBase goal = _baseLevel.Goals[i];
			if (goal is ClearObstacles && (goal as ClearObstacles).Obstacle == ClearObstacles.ObstacleType.Gorg)
			{
				for (int j = 0; j < _objects.Count; j++)
				{
					if (_objects[j] is Gorg)
					{
						completed += _objects[j].CachedDamageable.TotalHP - _objects[j].CachedDamageable.HP;
						total += _objects[j].CachedDamageable.TotalHP;
					}
				}
			}
			else
			{
				int completionValue = goal.GetCompletionValueForLevel(_baseLevel);
				total += completionValue;
				completed += Math.Min(goal.GetCompletedValue(), completionValue);
			}
		}
		// Gorg goals count damage dealt against total HP; other goals are capped at their target
		// so overshoot cannot push the ratio over 1. With no goals the total is zero and the
		// division yields NaN.
		return (float)completed / (float)total;
	}

	/// <summary>
	/// For example, 3 moves left of 20 gives 0.15; levels with neither restriction return 0.
	/// </summary>
	private float GetLevelRestrictionsLeftRatio()
	{
		LimitedMoves limitedMoves = _baseLevel.Restriction as LimitedMoves;
		if (limitedMoves != null)
		{
			// Ratio is against the maximum including bought extras, so continues lower the ratio
			// rather than raise it past 1.
			return (float)limitedMoves.MovesLeft / (float)limitedMoves.MaximumMovesWithAdditionalMoves;
		}
		TimeLimit timeLimit = _baseLevel.Restriction as TimeLimit;
		if (timeLimit != null)
		{
			return timeLimit.TimeLeft / (float)timeLimit.LimitWithAdditionalTime;
		}
		return 0f;
	}

	/// <summary>
	/// The character never moves aside while its special move is active or once the level may end.
	/// </summary>
	private bool MustMoveCharacter()
	{
		if (CurrentCharacter != null && CurrentCharacter.IsSpecialActivated)
			return false;
		
		return !_canEndGame && (_mustMoveCharacterForHint || _isTouchNearCharacter ||
			_rainbowfy.CurrentState == PowerUp.PowerUpStates.Activated ||
			_crossClear.CurrentState == PowerUp.PowerUpStates.Activated ||
			_magnetic.CurrentState == PowerUp.PowerUpStates.Activated);
	}

	/// <summary>
	/// Undoes the end: matching and the clock resume, the bomb flag clears, the state returns to
	/// Playing and the HUD shows again.
	/// </summary>
	public void ContinueGame()
	{
		AudioController.Play("sfx_ui_continu");
		PreventMatching = false;
		_canEndGame = false;
		_updateTime = true;
		_bombExploded = false;
		_completionState = GameCompletionStates.Playing;
		SetState(GameLogicStates.Playing);
		// Continuing refunds the life taken at the failure and undoes the game-completed count.
		HomePlayerProfile.Player.AddLives(1, false);
		HomePlayerProfile.Stats.DecrementGamesCompleted();
		GameHUD.Instance.ShowTopElements(GameHUD.TopMenuState.Normal, false);
		GameHUD.Instance.ShowPowerupsAndSpecialMovesMeter();
		UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.LevelContinueEvent(_baseLevel));
	}

	/// <summary>
	/// Walks backwards because RecycleObject removes entries from _objects.
	/// </summary>
	public void RecycleAllObjects()
	{
		for (int i = _objects.Count - 1; i >= 0; i--)
		{
			RecycleObject(_objects[i]);
		}
	}

	/// <summary>
	/// Only objects in _objects are handled. Recyclable ones are deactivated into the pool, and the
	/// others are destroyed.
	/// </summary>
	public void RecycleObject(LevelObject obj)
	{
		if (obj == null)
			return;
		
		if (_objects.Contains(obj))
		{
			if (obj is Boov)
			{
				RemoveBoovFromStats(obj as Boov);
			}
			// Keeps the per-slot on-screen count used by OtherObjectsToSpawn limits in step.
			if (obj.IsSpawnedAsOtherObject)
			{
				_otherObjectsCount[obj.IndexInOtherObjectList]--;
			}
			_objects.Remove(obj);
			if (!obj.IsRecyclable)
			{
				Destroy(obj.CachedGameObject);
			}
			else
			{
				obj.CachedGameObject.SetActive(false);
				_objectsPool.Add(obj);
			}
		}
	}

	public void DecrementOtherObjectsCountAtIndex(int index)
	{
		_otherObjectsCount[index]--;
	}

	/// <summary>
	/// Drops a destroyed object from both lists without touching color stats.
	/// </summary>
	public void ObjectDestroyed(LevelObject obj)
	{
		_objects.Remove(obj);
		_objectsPool.Remove(obj);
	}

	/// <summary>
	/// Throws for any id other than the three added in Reset.
	/// </summary>
	public int GetEphemeralPowerUpCount(string powerUpId)
	{
		return _ephemeralPowerUpCounts[powerUpId];
	}

	public void IncrementEphemeralPowerUpCount(string powerUpId, int value = 1)
	{
		_ephemeralPowerUpCounts[powerUpId] += value;
	}

	public void DecrementEphemeralPowerUpCount(string powerUpId, int value = 1)
	{
		// Counts stop decrementing at zero but a value above zero can go negative.
		if (_ephemeralPowerUpCounts[powerUpId] <= 0)
			return;
		
		_ephemeralPowerUpCounts[powerUpId] -= value;
	}

	/// <summary>
	/// Always resets the hint timer; the rotating flags and candidates are only refreshed when a
	/// hint exists.
	/// </summary>
	private void ClearHint()
	{
		_timeSinceHintShown = 0f;
		if (_hintMatch.Count == 0)
			return;
		
		for (int i = 0; i < _hintMatch.Count; i++)
		{
			_hintMatch[i].IsCandidateRotating = false;
		}
		_hintMatch.Clear();
		_boovCandidateFinder.UpdateRotatingCandidates<LevelObject>(_objects, _selectedObjs, true);
	}

	private List<Boov> GetBoovsOnScreen()
	{
		List<Boov> boovs = new List<Boov>();
		for (int i = 0; i < _objects.Count; i++)
		{
			if (_objects[i] is Boov && IsOnScreen(_objects[i]))
			{
				boovs.Add(_objects[i] as Boov);
			}
		}
		return boovs;
	}

	public List<Bubble> GetClearBubblesOnScreen()
	{
		List<Bubble> bubbles = new List<Bubble>();
		for (int i = 0; i < _objects.Count; i++)
		{
			if (_objects[i] is Bubble && IsOnScreen(_objects[i]))
			{
				bubbles.Add(_objects[i] as Bubble);
			}
		}
		return bubbles;
	}

	/// <summary>
	/// A piece with at least two tracked neighbours of any color counts as a possible move. When
	/// none exists, the level ends as having no move.
	/// </summary>
	private void VerifyIfLevelShouldFail()
	{
		List<Boov> boovsOnScreen = GetBoovsOnScreen();
		// The no-move check only runs once few enough pieces remain on screen.
		if (boovsOnScreen.Count <= TresholdToVerifyFail)
		{
			int boovIndex = 0;
			bool noMovePossible = true;
			List<Boov> neighbours = new List<Boov>();
			Boov.Colors color = Boov.Colors.Rainbow;
			for (int i = 0; i < boovsOnScreen.Count; i++)
			{
				color = boovsOnScreen[i].Color;
				neighbours = GetAllNeighbouringBoovs(boovsOnScreen[i]);
				if (neighbours.Count >= 2)
				{
					boovIndex = i;
					noMovePossible = false;
					break;
				}
			}
			if (noMovePossible)
			{
				_noMoreMovePossible = true;
				SetState(GameLogicStates.Ending);
			}
			else
			{
				// For example, with MinimumMatchCount 3 and one matching neighbour, 1 + 1 < 3, so
				// every neighbour takes the piece's color.
				int matchingNeighbours = 0;
				for (int i = 0; i < neighbours.Count; i++)
				{
					if (neighbours[i].MatchesColor(boovsOnScreen[boovIndex].Color))
					{
						matchingNeighbours++;
					}
				}
				// If the chosen piece cannot form a match, its neighbours are recolored to its
				// color so a move stays possible.
				if (matchingNeighbours + 1 < MinimumMatchCount)
				{
					for (int i = 0; i < neighbours.Count; i++)
					{
						neighbours[i].Color = color;
					}
				}
			}
		}
	}

	/// <summary>
	/// Only awake rigidbodies of non-obstacle pieces count as moving.
	/// </summary>
	private bool AreBoovsMoving()
	{
		bool allSleeping = true;
		foreach (LevelObject levelObject in _objects)
		{
			Boov boov = levelObject as Boov;
			if (boov != null && !boov.IsObstacle() && boov.CachedRigidBody != null && boov.CachedRigidBody.IsAwake())
			{
				allSleeping = false;
				break;
			}
		}
		return !allSleeping;
	}

	/// <summary>
	/// Looks for a selectable, on-screen match, trying rainbow groups first and then colors from
	/// most to least common. It marks the match rotating for HintDuration, and when no match exists
	/// while Playing it starts a reshuffle.
	/// </summary>
	private IEnumerator ShowHint()
	{
		// Negative start keeps a new hint from being scheduled while this one is displayed.
		_timeSinceHintShown = -HintDuration;
		_hintMatch.Clear();
		bool found = false;
		
		// Rainbow boovs match with any neighbour
		if (_boovCounts[Boov.Colors.Rainbow] > 0)
		{
			foreach (Boov rainbowBoov in _boovsByColor[Boov.Colors.Rainbow])
			{
				_hintMatch.Clear();
				if (!IsOnScreen(rainbowBoov) || rainbowBoov.GetAlpha() != 1f)
					continue;
				
				_hintMatch.Add(rainbowBoov);
				// Every on-screen, selectable neighbour of the rainbow joins it, regardless of
				// color.
				for (int i = 0; i < _objects.Count && !found; i++)
				{
					Boov boov = _objects[i] as Boov;
					if (boov != null && !boov.IsObstacle() && IsOnScreen(boov) && IsNeighbour(rainbowBoov, boov) &&
						boov.GetAlpha() == 1f && boov != rainbowBoov && boov.IsSelectable)
					{
						_hintMatch.Add(boov);
						if (_hintMatch.Count >= MinimumMatchCount)
							found = true;
					}
				}
				if (found)
					break;
			}
		}
		
		if (_hintMatch.Count < MinimumMatchCount)
		{
			// Most frequent colors first
			List<Boov.Colors> colors = new List<Boov.Colors>();
			// Colors are tried from the most to the least common; each search grows a connected
			// group breadth first until it reaches MinimumMatchCount.
			colors.AddRange(_boovCounts.Keys);
			colors.Sort((a, b) => _boovCounts[b].CompareTo(_boovCounts[a]));
			for (int c = 0; c < colors.Count && !found; c++)
			{
				LinkedList<Boov> candidates = new LinkedList<Boov>();
				// Rainbows are added as candidates for every color.
				candidates.AppendRange(_boovsByColor[colors[c]]);
				candidates.AppendRange(_boovsByColor[Boov.Colors.Rainbow]);
				LinkedListNode<Boov> first = candidates.First;
				while (first != null && !found)
				{
					_hintMatch.Clear();
					candidates.RemoveFirst();
					if (IsOnScreen(first.Value) && first.Value.GetAlpha() == 1f && first.Value.IsSelectable)
					{
						_hintMatch.Add(first.Value);
						for (int m = 0; m < _hintMatch.Count && !found; m++)
						{
							LinkedListNode<Boov> node = candidates.First;
							while (node != null && !found)
							{
								LinkedListNode<Boov> next = node.Next;
								if (IsNeighbour(_hintMatch[m], node.Value) && IsOnScreen(node.Value) && node.Value.GetAlpha() == 1f &&
									node.Value != _hintMatch[m] && node.Value.IsSelectable)
								{
									_hintMatch.Add(node.Value);
									candidates.Remove(node);
									if (_hintMatch.Count >= MinimumMatchCount)
										found = true;
								}
								node = next;
							}
						}
					}
					first = candidates.First;
				}
			}
		}
		
		if (_hintMatch.Count >= MinimumMatchCount)
		{
			// Assumes the character is out of the way until a raycast hits it.
			_mustMoveCharacterForHint = false;
			for (int i = 0; i < _hintMatch.Count; i++)
			{
				_hintMatch[i].IsCandidateRotating = true;
				_raycastToChar = CharacterCamera.ViewportPointToRay(GameCamera.WorldToViewportPoint(_hintMatch[i].CachedTransform.position));
				// When a hinted piece is behind the character, the character must move so the hint
				// is visible.
				if (!_mustMoveCharacterForHint && Physics.Raycast(_raycastToChar, out hitObj))
				{
					_mustMoveCharacterForHint = true;
				}
			}
			
			// The hint lasts HintDuration of scaled time, so it holds still while paused.
			float elapsedTime = 0f;
			while (elapsedTime < HintDuration)
			{
				elapsedTime += Time.deltaTime;
				yield return null;
			}
			
			for (int i = 0; i < _hintMatch.Count; i++)
			{
				_hintMatch[i].IsCandidateRotating = false;
			}
			_mustMoveCharacterForHint = false;
			_boovCandidateFinder.UpdateRotatingCandidates<LevelObject>(_objects, _selectedObjs, true);
		}
		else if (_currentState == GameLogicStates.Playing)
		{ // No possible match: reshuffle
			// A reshuffle started here uses the plain animation with a banner, since no request
			// flag is set.
			_reshuffleFromGorg = false;
			SetState(GameLogicStates.Reshuffling);
		}
		_hintMatch.Clear();
	}

	/// <summary>
	/// Only sets flags; Update enters Reshuffling on the next Playing frame.
	/// </summary>
	public void RequestReshuffle(bool fromGorg = false)
	{
		if (_currentState != GameLogicStates.Reshuffling)
		{
			_reshuffleRequested = true;
			_reshuffleFromGorg = fromGorg;
		}
	}

	/// <summary>
	/// Enters Reshuffling at once, with the request flag set so no banner is shown.
	/// </summary>
	public void ForceReshuffle()
	{
		_reshuffleRequested = true;
		SetState(GameLogicStates.Reshuffling);
	}
	
	[HideInInspector]
	public PowerBoovsClearer PowerBoovsClearerComponent;
	[HideInInspector]
	public TimeOrMovesLeft TimeOrMovesLeftComponent;
	
	/// <summary>
	/// Largest edge gap at which IsNeighbour treats two objects as touching.
	/// </summary>
	public float ThresholdDistance;
	
	public GameObject PowerUpOneUI;
	public GameObject PowerUpTwoUI;
	public GameObject PowerUpThreeUI;
	public GameObject FloorMarker;
	public GameObject Ceiling;
	
	public Material ReshuffleMaterial;
	public FeelingBoovieMetalVFX FeelingBoovieMetalVFX;
	public Material GorgReshuffleMaterial;

	public List<ExplosionSource> ExplosionSources;
	
	/// <summary>
	/// Limited by DelayBetweenShakes and ignored in tutorials. Each non-kinematic piece gets a
	/// random velocity kick of up to ShakeImpulseIntensity.
	/// </summary>
	public void ShakeBoovs() {
		if (_timeSinceLastShake < DelayBetweenShakes) {
			return;
		}
		if (InTutorial) {
			return;
		}

		_timeSinceLastShake = 0;
		
		// Hide any other visual cues, so we can show the new situation
		ClearHint();
		
		for (int i = 0; i < _objects.Count; i++)
		{
			Boov b = _objects[i] as Boov;
			if (b != null && b.CachedRigidBody != null && !b.CachedRigidBody.isKinematic)
				b.CachedRigidBody.velocity += UnityEngine.Random.insideUnitCircle * ShakeImpulseIntensity;
		}
		if (OnShakeBoovs != null)
			OnShakeBoovs();
	}

	/// <summary>
	/// Drops the current chain before either reshuffle animation starts.
	/// </summary>
	private void Reshuffle()
	{
		ClearSelectedObjects();
		_latestSelected = null;
		_currentObj = null;
		_boovCandidateFinder.UpdateRotatingCandidates<LevelObject>(_objects, _selectedObjs, true);
		if (_reshuffleFromGorg)
		{
			StartCoroutine(CoroutineReshuffleFromGrog());
		}
		else
		{
			StartCoroutine(CoroutineReshuffle());
		}
	}

	/// <summary>
	/// Blocks matching and spawning, then sweeps a line down the board so each piece plays an
	/// effect and takes a new color halfway through its one-second animation.
	/// </summary>
	private IEnumerator CoroutineReshuffleFromGrog()
	{
		if (_reshuffling)
			yield break;
		
		PreventMatching = true;
		PreventSpawning = true;
		if (OnReshuffle != null)
			OnReshuffle();
		_timeSinceHintShown = 0f;
		_reshuffling = true;
		
		Material oldMaterial = null;
		List<Boov> boovsToReshuffle = new List<Boov>(_objects.Count);
		for (int i = 0; i < _objects.Count; i++)
		{
			Boov boov = _objects[i] as Boov;
			if (boov != null && !boov.IsObstacle() && !boov.IsRainbow())
			{
				boovsToReshuffle.Add(boov);
				if (oldMaterial == null)
				{
					oldMaterial = boov.CachedSpriteRenderer.sharedMaterial;
				}
				boov.CachedSpriteRenderer.sharedMaterial = GorgReshuffleMaterial;
				boov.CachedSprite.color = new Color(1f, 1f, 1f, 0f);
			}
		}
		
		// Stays empty when no piece qualifies, so the final recycle loop does nothing.
		FXHelper.Effect[] vfxs = new FXHelper.Effect[0];
		if (boovsToReshuffle.Count > 0)
		{
			// From top to bottom
			boovsToReshuffle.Sort((a, b) => b.CachedTransform.position.y.CompareTo(a.CachedTransform.position.y));
			float startY = boovsToReshuffle[0].CachedTransform.position.y;
			float endY = boovsToReshuffle[boovsToReshuffle.Count - 1].CachedTransform.position.y;
			float currentY = startY;
			float elapsedTime = 0f;
			float[] elapsedTimes = new float[boovsToReshuffle.Count];
			vfxs = new FXHelper.Effect[boovsToReshuffle.Count];
			int completedBoovAnimation = 0;
			while (completedBoovAnimation != boovsToReshuffle.Count)
			{
				yield return null;
				elapsedTime += Time.deltaTime;
				// With a duration of 0.5, the line is midway between the top and bottom pieces
				// after 0.25 s.
				currentY = Mathf.Lerp(startY, endY, elapsedTime / GorgReshuffleDuration);
				for (int i = 0; i < boovsToReshuffle.Count; i++)
				{
					if (boovsToReshuffle[i] == null)
						continue;
					
					Boov currentBoov = boovsToReshuffle[i];
					// A sweep line descends from top to bottom over GorgReshuffleDuration; each
					// piece starts its one-second animation when the line passes it, or after 1.5
					// s.
					if ((currentBoov.CachedTransform.position.y > currentY || currentY == endY || elapsedTime > 1.5f) && elapsedTimes[i] < 1f)
					{
						if (elapsedTimes[i] == 0f)
						{
							FXHelper.Effect fx = vfxs[i] = FXHelper.Instance.GetOrCreateEffect("GorgMove_Boov", false);
							fx.CachedTransform.parent = currentBoov.CachedTransform;
							fx.CachedTransform.localPosition = Vector3.zero;
							fx.Fx.Play();
						}
						float newElapsedTime = Mathf.Clamp01(elapsedTimes[i] + Time.deltaTime);
						// The color changes at the midpoint, when the alpha pingpong is fully
						// transparent.
						if (elapsedTimes[i] < 0.5f && newElapsedTime >= 0.5f)
						{
							currentBoov.SetOriginalColor(GetNextColor());
						}
						elapsedTimes[i] = newElapsedTime;
						// Alpha follows PingPong of twice the progress: 0 at the start, 1 at the
						// midpoint and 0 again at the end; the color is reset to white afterwards.
						currentBoov.CachedSprite.color = new Color(1f, 1f, 1f, Mathf.PingPong(newElapsedTime * 2f, 1f));
						if (newElapsedTime == 1f)
						{
							completedBoovAnimation++;
						}
					}
				}
			}
		}
		
		// Pieces recycled during the sweep are skipped when materials are restored.
		for (int i = 0; i < boovsToReshuffle.Count; i++)
		{
			if (boovsToReshuffle[i] != null)
			{
				Boov boov = boovsToReshuffle[i];
				boov.CachedSpriteRenderer.sharedMaterial = oldMaterial;
				boov.CachedSprite.color = Color.white;
			}
		}
		
		PreventMatching = false;
		PreventSpawning = false;
		if (OnReshuffleFinished != null)
			OnReshuffleFinished();
		_reshuffling = false;
		_reshuffleRequested = false;
		_timeSinceHintShown = 0f;
		SetState(GameLogicStates.Playing);
		
		// Refills the board after a Gorg reshuffle, one piece per frame.
		while (MustSpawnMoreBoovs())
		{
			SpawnBoov();
			yield return null;
		}
		
		// Effects are recycled two seconds after the refill, letting them finish playing.
		yield return new WaitForSeconds(2f);
		for (int i = 0; i < vfxs.Length; i++)
		{
			FXHelper.Instance.RecycleEffect(vfxs[i]);
		}
	}

	/// <summary>
	/// Recolors every non-obstacle, non-rainbow piece behind a one-second shader ramp up and down.
	/// A banner appears only for reshuffles nobody requested, such as one started when no match
	/// exists.
	/// </summary>
	private IEnumerator CoroutineReshuffle()
	{
		if (_reshuffling)
			yield break;
		
		if (OnReshuffle != null)
			OnReshuffle();
		_timeSinceHintShown = 0f;
		_reshuffling = true;
		
		Material oldMaterial = null;
		if (!_reshuffleRequested)
		{
			BannerManager.Instance.ShowBanner("ReshuffleBanner");
		}
		
		List<Boov> boovsToReshuffle = new List<Boov>();
		for (int i = 0; i < _objects.Count; i++)
		{
			Boov boov = _objects[i] as Boov;
			if (boov != null && !boov.IsObstacle() && !boov.IsRainbow())
			{
				boovsToReshuffle.Add(boov);
				if (oldMaterial == null)
				{
					oldMaterial = boov.CachedSpriteRenderer.sharedMaterial;
				}
				boov.CachedSpriteRenderer.sharedMaterial = ReshuffleMaterial;
			}
		}
		
		// Starts below zero so the first frame's increment brings intensity to exactly 0.
		float elapsedTime = -Time.deltaTime;
		while (elapsedTime < 1f)
		{
			elapsedTime += Time.deltaTime;
			ReshuffleMaterial.SetFloat("_Intensity", elapsedTime);
			yield return null;
		}
		ReshuffleMaterial.SetFloat("_Intensity", 1f);
		
		// New colors are assigned at full intensity, between the two ramps.
		for (int i = 0; i < boovsToReshuffle.Count; i++)
		{
			boovsToReshuffle[i].SetOriginalColor(GetNextColor());
			boovsToReshuffle[i].CachedSpriteRenderer.sharedMaterial = ReshuffleMaterial;
		}
		yield return null;
		
		elapsedTime = -Time.deltaTime;
		while (elapsedTime < 1f)
		{
			elapsedTime += Time.deltaTime;
			ReshuffleMaterial.SetFloat("_Intensity", Mathf.Lerp(1f, 0f, elapsedTime));
			yield return null;
		}
		
		for (int i = 0; i < boovsToReshuffle.Count; i++)
		{
			boovsToReshuffle[i].CachedSpriteRenderer.sharedMaterial = oldMaterial;
		}
		
		// Returning to Playing resets the hint timer before the reshuffle flags clear.
		SetState(GameLogicStates.Playing);
		if (!_reshuffleRequested)
		{
			BannerManager.Instance.HideBanner("ReshuffleBanner");
		}
		if (OnReshuffleFinished != null)
			OnReshuffleFinished();
		_reshuffling = false;
		_reshuffleRequested = false;
		_timeSinceHintShown = 0f;
	}

	/// <summary>
	/// Runs once per level; a second call returns early.
	/// </summary>
	public void ForceWin(bool withThreeStars = false)
	{
		if (_forceWin)
			return;
		
		_forceWin = true;
		if (withThreeStars)
		{
			// Three stars means the third star's score requirement.
			_currentScore = _baseLevel.StarRatingRequirements[2];
		}
		ForceLevelEnd();
	}

	public void ForceFailure()
	{
		if (_currentState != GameLogicStates.Ending && _currentState != GameLogicStates.Ended)
		{
			if (this.Level.RestrictionSelected == BaseLevel.RestrictionType.LimitedMoves)
			{
				// Forces failure by exhausting moves or time; the next stable frame ends the
				// level.
				_moveCounter = (this.Level.Restriction as LimitedMoves).MaximumMovesWithAdditionalMoves;
			}
			else if (this.Level.RestrictionSelected == BaseLevel.RestrictionType.TimeLimit)
			{
				_timeSinceLevelStarted = (this.Level.Restriction as TimeLimit).LimitWithAdditionalTime;
			}
		}
	}

	public List<Boov> GetBoovsAssimilationList()
	{
		List<Boov.Colors> colors = new List<Boov.Colors>();
		foreach (KeyValuePair<Boov.Colors, int> colorCount in _boovCounts)
		{
			if (colorCount.Value > 0)
			{
				colors.Add(colorCount.Key);
			}
		}
		// Groups of every color are built from least to most common color; all but the largest
		// group are returned.
		colors.Sort((a, b) => _boovCounts[a].CompareTo(_boovCounts[b]));
		
		List<List<Boov>> groups = new List<List<Boov>>();
		for (int c = 0; c < colors.Count; c++)
		{
			LinkedList<Boov> candidates = new LinkedList<Boov>();
			candidates.AppendRange(_boovsByColor[colors[c]]);
			LinkedListNode<Boov> first = candidates.First;
			while (first != null)
			{
				List<Boov> group = new List<Boov>();
				// Rainbows and off-screen pieces never join a group, though rainbow neighbours are
				// removed from the candidates.
				if (!first.Value.IsRainbow() && IsOnScreen(first.Value))
				{
					group.Add(first.Value);
				}
				candidates.RemoveFirst();
				for (int m = 0; m < group.Count; m++)
				{
					LinkedListNode<Boov> next;
					for (LinkedListNode<Boov> node = candidates.First; node != null; node = next)
					{
						next = node.Next;
						if (IsNeighbour(group[m], node.Value) && IsOnScreen(node.Value) && node.Value != group[m])
						{
							if (!node.Value.IsRainbow())
							{
								group.Add(node.Value);
							}
							candidates.Remove(node);
						}
					}
				}
				// Empty groups, from rainbow or off-screen starting pieces, are kept too; sorting
				// puts them first.
				groups.Add(group);
				first = candidates.First;
			}
		}
		
		// The biggest group is kept
		groups.Sort((a, b) => a.Count.CompareTo(b.Count));
		// Throws if no on-screen piece exists, since groups is then empty.
		groups.RemoveAt(groups.Count - 1);
		
		List<Boov> assimilationList = new List<Boov>();
		for (int i = 0; i < groups.Count; i++)
		{
			assimilationList.AddRange(groups[i]);
		}
		return assimilationList;
	}

	/// <summary>
	/// The piece itself is not excluded: with a non-negative ThresholdDistance it counts as its own
	/// neighbour, so two neighbours means at least one other piece.
	/// </summary>
	public List<Boov> GetAllNeighbouringBoovs(LevelObject boov)
	{
		List<Boov> neighbours = new List<Boov>();
		foreach (KeyValuePair<Boov.Colors, LinkedList<Boov>> colorList in _boovsByColor)
		{
			foreach (Boov b in colorList.Value)
			{
				if (IsNeighbour(boov, b))
				{
					neighbours.Add(b);
				}
			}
		}
		return neighbours;
	}

	private Transform _cachedTransform;
	
	private Rainbowfy _rainbowfy;
	private CrossClear _crossClear;
	private MagneticPowerup _magnetic;

	/// <summary>
	/// Chain lengths for the first and second combo feedback; SecondVisualFeedbackCombo is checked
	/// first.
	/// </summary>
	public int FirstVisualFeedbackCombo = 12;
	public int SecondVisualFeedbackCombo = 20;
	
	public TimedAnimationManager FirstComboVisualFeedbackPrefab;
	public TimedAnimationManager SecondComboVisualFeedbackPrefab;
	
	/// <summary>
	/// Screen-space margins, in pixels, that keep each feedback inside the screen.
	/// </summary>
	public Vector2 FirstComboVisualFeedbackEdgeDamping;
	public Vector2 SecondComboVisualFeedbackEdgeDamping;
	
	/// <summary>
	/// Last alert counter played; PlayBombLoopSound restarts the loop only when this changes.
	/// </summary>
	private int _lastLowestBombCounter = Int32.MaxValue;
	private List<TimedAnimationManager> _firstComboVisualFeedbacks = new List<TimedAnimationManager>();
	private List<TimedAnimationManager> _secondComboVisualFeedbacks = new List<TimedAnimationManager>();
	private int _currentFirstComboVisualFeedbackIndex;
	private int _currentSecondComboVisualFeedbackIndex;
	
	/// <summary>
	/// Links a world number to a collision object; LoadLevel activates the first entry whose number
	/// matches the level's world.
	/// </summary>
	[Serializable]
	public class WorldSpecificCollision
	{
		public int WorldNumber;
		public GameObject Collision;
	}
	public WorldSpecificCollision[] WorldSpecificCollisions;
	/// <summary>
	/// Objects deactivated when the loaded level is not a Level.
	/// </summary>
	public GameObject[] DeactivateInSlushiousLevels;
	
	private List<float> _tempOdds = new List<float>();

	/// <summary>
	/// Final outcome of a level attempt; Playing until OnLevelEnd or ShowTallyScreen decides
	/// otherwise.
	/// </summary>
	public enum GameCompletionStates
	{
		Playing,
		Completed,
		Failed,
		UserEnded,
	}

	/// <summary>
	/// Update acts on InitialSpawning, Playing and Cascading itself; None also allows preloading,
	/// and Ending or Ended stop Update.
	/// </summary>
	public enum GameLogicStates
	{
		Initializing,
		InitialSpawning,
		Playing,
		Reshuffling,
		Cascading,
		Ending,
		Ended,
		AssigningDestination,
		WaitingStability,
		None,
	}

	/// <summary>
	/// Chosen by GetAnimationLength from the share of moves or time left.
	/// </summary>
	public enum WinAnimationLength
	{
		Short,
		Medium,
		Long,
	}
}
