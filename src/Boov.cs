/*
 * Runs one colored board piece that can carry a power, an item and a cluster membership, and moves
 * it through an integer state machine that Update advances each frame. Foomp is the clearing entry
 * point, reached from Damageable destruction or Destroy. It scores the piece and fires its power
 * through UsePower, which damages other level objects through lane ray sweeps, an area check or a
 * color sweep. The piece then either stays on the board when a NextPower is pending, or flies to a
 * goal icon or gorg ship before Recycle hands it back to the LevelManager. Effects are started
 * through EffectStart, tracked in _powerEffects and handed back to FXHelper through EffectStop.
 * Reset returns a pooled instance to a blank state, and UpdateColor syncs the sprite and color
 * statistics with Color each frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Runtime.CompilerServices;
using Random = UnityEngine.Random;

[RequireComponent(typeof(Damageable))]
[ExecuteInEditMode]
public class Boov : LevelObject
{	
	/// <summary>
	/// Per-instance event raised at the start of Recycle, before the LevelManager takes the object
	/// back. It is initialized with an empty delegate, so subscribers can be added without a null
	/// check.
	/// </summary>
	public delegate void OnBoovRecycledHandler(Boov boov);
	public event OnBoovRecycledHandler OnBoovRecycled = delegate {};
	
	public delegate void OnBoovFoompedHandler(Boov boov);
    /// <summary>
    /// Static event shared by all instances, raised through BoovFoomped in three cases: when a goal
    /// flight lands, when a foomped piece has no active goal, and when a pending NextPower keeps
    /// the piece on the board.
    /// </summary>
    public static event OnBoovFoompedHandler OnBoovFoomped = delegate {};

    /// <summary>
    /// Invoked first thing in Foomp, even when Foomp then returns early because the object is
    /// inactive or in a state other than normal or lifted.
    /// </summary>
    public System.Action<Boov> OnSingleBoovFoomp;
	
	/// <summary>
	/// Occurs when on destruction.
	/// </summary>
	public static System.Action<Damageable.DamageContext> OnDestructionCallBack;

    /// <summary>
    /// Raised from CompleteFoomp only on the path where the piece is foompable and has no pending
    /// NextPower, just before its collider is disabled.
    /// </summary>
    public static event OnBoovFoompingHandler OnBoovFoomping = delegate {};

    /// <summary>
    /// Raised at the top of UsePower, before the per-power switch, for every power that gets used.
    /// </summary>
    public static event OnBoovPowerUsedHandler OnBoovPowerUsed = delegate {};
    public delegate void OnBoovPowerUsedHandler();

    public delegate void OnBoovFoompingHandler(Boov boov);
	/// <summary>
	/// Colors.None serves as the unset value: UpdateColor captures the original color when moving
	/// away from it, and GetColorFromBoovColors returns black for it and for DarkBlue.
	/// </summary>
	public enum Colors
	{
		Purple = 0,
		Red,
		Green,
		Yellow,
		Blue,
		Orange,
		Rainbow,
		Pink,
		DarkBlue,
		None
	}
	
	/// <summary>
	/// None is not the last value, since CrossClear follows it, so code checks for a power with ==
	/// None rather than by ordinal.
	/// </summary>
	public enum Powers
	{			
		Rainbow = 0,
		VerticalLane,
		HorizontalLane,
		Bomb,
		Omni,
		XClear,
        None,
        CrossClear
	}
	
	/// <summary>
	/// Its first four values equal StateNormal through StateSelected below; _currentState stores
	/// the int constants, which go on to values 4 to 7.
	/// </summary>
	public enum States
	{
		Normal = 0,
		Lifted,
		Foomping,
		Selected
	}
	
	public enum Items
	{
		Coin = 0,
		Baby,
		None
	}

	/// <summary>
	/// Values stored in _currentState and passed to SetState; Update and OnStateChange switch on
	/// them, and IsStable needs StateNormal.
	/// </summary>
	public const int StateNormal = 0;
	public const int StateLifted = 1;
	public const int StateFoomping = 2;
	public const int StateSelected = 3;
	public const int StateGoToGoal = 4;
	public const int StateWaitForSynchronizedRecycle = 5;
	public const int StateAttackGorgShip = 6;
    public const int StateFeedGorgShip = 7;
	
	/// <summary>
	/// Used while a piece winds up before its goal flight: _scalingRate grows by deltaTime × 5 per
	/// frame, and the phase ends at 0.4, that is after about 0.08 s of frame time, lerping scale
	/// toward 1.25 × the start scale.
	/// </summary>
	public const float FoompScalingRateMultiplier = 5.0f;
	public const float FoompScalingRateMax = 0.4f;
	public const float FoompScale = 1.25f;
	
	/// <summary>
	/// Spreads the delayed damage from powers: lane hits wait this 0.6 s plus up to another 0.6 s,
	/// while area hits are spread from 0 up to 0.6 s.
	/// </summary>
	private const float _kPowerUsedCascadingDelay = 0.6f;
	
	/// <summary>
	/// Static switch read by every effect path. When it is false, EffectStart and
	/// EffectPowerTileCreationStart produce nothing, and powers skip their particles but still deal
	/// damage.
	/// </summary>
	public static bool EffectEnabled = true;
	public static bool TextEffectEnabled = false;
	
	public GameObject Sprite = null;
	public GameObject PowerSpriteObject = null;
	public GameObject ItemSpriteObject = null;
	public GameObject RainbowBoovObject = null;
	public bool IsFoompable = true;
	public float TimeRateForFoomper = 1.0f;
	/// <summary>
	/// Both are per-second accelerations, scaled by deltaTime in the StateFoomping branch of
	/// Update.
	/// </summary>
	public float FoompVelocity = 40.0f;
	public float VelocityOnX = 20.0f;
	public Colors Color = Colors.None;
    [HideInInspector]
    public List<Boov> LinkedBoovs = new List<Boov>();
    public LinkedListNode<Boov> NodeInLevelManagerListByColor { get; set; }
	
	/// <summary>
	/// Color that visuals and color statistics were last synced to. UpdateColor compares Color with
	/// it every frame. MatchesColor, UpdateSprite and the XClear effect name read this field
	/// instead of Color, so a new Color shows there only after the next UpdateColor.
	/// </summary>
	private Colors _lastColor = Colors.None;
	/// <summary>
	/// Captured the first time Color moves away from None, and restored by ResetColor whenever the
	/// piece enters StateNormal.
	/// </summary>
	protected Colors _originalColor = Colors.None;
	protected tk2dSprite _sprite = null;
	protected Transform _spriteTransform = null;
	[SerializeField]
	protected Powers _power = Powers.None;
	/// <summary>
	/// Power granted at the next OnLevelNewTurn. While it is not None, a foomp leaves the piece on
	/// the board instead of flying it away.
	/// </summary>
	protected Powers _nextPower = Powers.None;
	
	/// <summary>
	/// FinalItem prefers _item and falls back to _tempItem, but only _item triggers RetrieveItem
	/// during Foomp.
	/// </summary>
	private Items _item = Items.None;
	private Items _tempItem = Items.None;
	
	private tk2dSprite _itemSprite = null;	
	
	protected bool _highlight = false;
	private string _clusterId = "";	
	
	/// <summary>
	/// Each child tk2dSprite paired with its alpha as captured in Awake, so SetAlpha scales from
	/// those values instead of compounding earlier calls.
	/// </summary>
	private List<KeyValuePair<tk2dSprite, float>> _spritesAlpha = new List<KeyValuePair<tk2dSprite, float>>();
    protected Renderer _cachedSpriteRenderer = null;

	/// <summary>
	/// Fetched lazily from Sprite on first access, so Sprite must be assigned before any access.
	/// </summary>
	public Renderer CachedSpriteRenderer
	{
		get
		{
			if(null == _cachedSpriteRenderer)
			{
				_cachedSpriteRenderer = Sprite.GetComponent<Renderer>();
			}
			
			return _cachedSpriteRenderer;
		}
	}

    /// <summary>
    /// Lazy as well, although InitializeSprites already fills _sprite in Awake; UpdateSprite uses
    /// _sprite directly.
    /// </summary>
    public tk2dSprite CachedSprite
    {
        get
        {
            if (_sprite == null)
            {
                _sprite = Sprite.GetComponent<tk2dSprite>();
            }

            return _sprite;
        }
    }
	
	public Powers PreviousPower
	{
		get
		{
			return _previousPower;
		}
	}
	
	// fixedXPos will be always interpreted relative to parent cluster
	private float _fixedXPos = 0.0f;	
	/// <summary>
	/// The setter applies the new x to the local position at once, leaving y and z untouched.
	/// </summary>
	public float FixedXPos
	{
		get { 
				return _fixedXPos; 
			}
		set { 
				_fixedXPos = value;
				var temppos = _cachedTransform.localPosition;
				temppos.x = _fixedXPos;
				_cachedTransform.localPosition =temppos;
			}
	}
	
	public int IndexInColumn { get; set; }
	
	public int ColumnIndex { get; set; }
	
	/// <summary>
	/// Set by LateUpdate when the piece's slot index in its column changes, and by Reset; cleared
	/// when the piece reaches its slot.
	/// </summary>
	public bool ShouldMoveBoov { get; set; }
	
	public Powers Power
	{
		get{ return _power; }
		set
		{
			_power = value;
			
			UpdatePowerVisual();
		}
	}
	
	public Powers NextPower
	{
		get{ return _nextPower; }
		set
		{
			_nextPower = value;
			
			UpdatePowerVisual();
		}
	}
	
	public Items Item
	{
		get{ return _item; }
		set
		{
			_item = value;
			
			UpdateItemVisual();
		}
	}
	
	public Items TempItem
	{
		get{ return _tempItem; }
		set
		{
			_tempItem = value;
			
			UpdateItemVisual();
		}
	}
	
	/// <summary>
	/// A value of -1 means the piece was not part of a player selection. GiveScore scores any
	/// negative value as index 0 and sets it back to -1 afterwards.
	/// </summary>
	private int _selectionIndex = -1;
	public int SelectionIndex 
	{
		get {return _selectionIndex;}
		set {_selectionIndex = value;}
	}
	
	/// <summary>
	/// For example, with _item None and _tempItem Coin the result is Coin; with _item Baby it is
	/// Baby whatever _tempItem holds.
	/// </summary>
	public Items FinalItem
	{
		get{ return (_item == Items.None ? _tempItem : _item); }
	}
	
	/// <summary>
	/// Based only on BoovClusterParent. Foomp, however, reaches the cluster through the parent
	/// transform's BoovCluster component.
	/// </summary>
	public bool IsInCluster 
	{
		get 
       	{
       		return (BoovClusterParent != null);
        }
    }
    
    public bool WasFoompedWhileInTutorial
    {
    	get;
    	protected set;
    }

    public string ClusterId 
    {
    	get 
    	{
   			return _clusterId;
		}
       	set 
       	{
   			_clusterId = value;
   		}
    }
	
	// state
	protected int _currentState = 0;
	protected float _stateTime = 0.0f;
	
	/// <summary>
	/// Read-only view of _currentState, which changes through SetState, except in Reset, which
	/// writes it directly and skips OnStateChange.
	/// </summary>
	public int State
	{
		get { return _currentState; }
	}
	
	/// <summary>
	/// Holds -1 until Start or Reset reads localScale.x. It feeds GetRadius, the lifted and
	/// foomping scale targets and the effect scale names, and the setter also applies it as a
	/// uniform local scale.
	/// </summary>
	private float _spawnScale = -1.0f;
	public float SpawnScale
	{
		get
		{
			return _spawnScale;
		}
		set
		{
			_spawnScale = value;
			CachedTransform.localScale = new Vector3(_spawnScale, _spawnScale, _spawnScale);
		}
	}
	
	// runtime
	private float _scalingRate = 0.0f;
	
	// vacuum	
	private Vector3 _vacuum;
	
	// foomp
	private Vector2 _foompDirection;

	/// <summary>
	/// A value of 0 marks the first rotating frame, when Update picks a new random phase offset; it
	/// goes back to 0 while the rotation eases out.
	/// </summary>
	private float _timeSinceRotating = 0;
	private float _candidateRotationOffset = 0;

	// lifting
	private Vector3 _cachedLiftingPosition;
	/// <summary>
	/// Set by Lift and read by the StateLifted branch, which needs the curve to have at least one
	/// key.
	/// </summary>
	private AnimationCurve _liftingScaleCurve = null;
	private float _liftedHold = 0.0f;
	private float _liftingTime = 0.0f;

	// item
	private Transform _itemSpriteTransform = null;
	/// <summary>
	/// Keeps increasing for as long as the item sprite is visible, and drives its wobble in Update.
	/// </summary>
	private float _itemWobblePhase = 0.0f;
	private Vector3 _itemOriginalLocalPos;

	// goal
	protected GoalUI _goalui = null;
	/// <summary>
	/// Filled on the first StateSelected frame by converting the goal icon into UI-camera space;
	/// StateGoToGoal then lerps toward these values.
	/// </summary>
	protected Vector3 _goalPosition;
	protected Vector3 _goalStartScale;
	protected Vector3 _goalFinalScale;
	protected int _defaultLayer;
	protected int _uitempLayer;

	/// <summary>
	/// Gorg targets queued by AttackGorg and FeedGorg, without duplicates; GoToGorgShip clears the
	/// list it is given once it has picked its nearest target.
	/// </summary>
	private List<Gorg> _gorgsToAttack = new List<Gorg>();
	private List<Gorg> _gorgsToFeed = new List<Gorg>();

    /// <summary>
    /// Non-null only while OnDestruction runs, so that GiveScore and UsePower can chain from the
    /// destroying context. It is null when Foomp is reached through Destroy or a direct call.
    /// </summary>
    private Damageable.DamageContext _damageContext = null;
    public Damageable.DamageContext DamageContext
    {
    	get
    	{
    		return _damageContext;
    	}
    }
	
	/// <summary>
	/// Effects currently attached to this piece; EffectUpdate moves them every frame, and each
	/// leaves only through EffectStop.
	/// </summary>
	private List<PowerEffectInfo> _powerEffects = new List<PowerEffectInfo>(3);

    private FXHelper.Effect _effectPowerTileCreation = null;
    private Transform _effectPowerTileCreationTransform = null;
    /// <summary>
    /// Set once CompleteFoomp starts the fly-away, which stops LateUpdate from moving the piece in
    /// its column; cleared by Reset.
    /// </summary>
    private bool _isBeingFoomped = false;
    public BoovCluster BoovClusterParent { get; set; }
	
	public tk2dSprite TarSprite { get; set; }

    private Powers _previousPower = Powers.None;

    public bool IsHighlighted
    {
        get
        {
            return _highlight;
        }
    }

    public bool IsCandidateRotating { get; set; }
    
    public bool IsSelectable
    {
    	get
    	{
    		// A piece still at 2 or more HP, such as a cluster member that has not cracked yet,
    		// cannot be selected.
    		return CachedDamageable.HP < 2;
    	}
    }
    
    /// <summary>
    /// The StateWaitForSynchronizedRecycle branch recycles the piece 2 seconds after this time.
    /// </summary>
    public float TimeToSendFoompedEvent { get; set; }

	/// <summary>
	/// Orange and Yellow change with the color-blind setting; DarkBlue, None and any other value
	/// fall through to black.
	/// </summary>
	public static Color GetColorFromBoovColors(Boov.Colors color)
	{
		switch (color)
		{
		case Boov.Colors.Blue: return new Color(0.529411780834198f, 0.8235294222831726f, 1f);
		case Boov.Colors.Green: return new Color(0.4588235318660736f, 0.8509804010391235f, 0.003921568859368563f);
		case Boov.Colors.Orange: return (HomePlayerProfile.Settings.ColorBlindOn) ? new Color(0.3529411852359772f, 0.3529411852359772f, 0.3529411852359772f) : new Color(1f, 0.49019607901573181f, 0.007843137718737125f);
		case Boov.Colors.Pink: return new Color(1f, 0.6470588445663452f, 0.9607843160629272f);
		case Boov.Colors.Yellow: return (HomePlayerProfile.Settings.ColorBlindOn) ? UnityEngine.Color.white : new Color(0.9803921580314636f, 0.843137264251709f, 0.1568627506494522f);
		case Boov.Colors.Purple: return new Color(0.6078431606292725f, 0f, 0.7450980544090271f);
		case Boov.Colors.Red: return new Color(0.929411768913269f, 0.1372549086809158f, 0.1607843190431595f);
		case Boov.Colors.Rainbow: return UnityEngine.Color.white;
		}

        return UnityEngine.Color.black;
	}

    #region Unity Functions
    public override bool IsStable
    {
        get
        {
            // A piece counts as settled only when no damage is in progress and it is in
            // StateNormal.
            return _damageProcessCount == 0 && _currentState == StateNormal;
        }
    }
	
	/// <summary>
	/// Runs once per instance, so subscribing OnDestruction here adds one handler however often a
	/// pooled instance is reused. ItemSpriteObject and Sprite must be assigned beforehand.
	/// </summary>
	protected override void Awake() 
	{
        base.Awake();

        _itemSpriteTransform = ItemSpriteObject.transform;
        _itemOriginalLocalPos = _itemSpriteTransform.localPosition;
        WasFoompedWhileInTutorial = false;

        InitializeSprites();

        if (LevelManager.Instance != null)
        {
            _vacuum = LevelManager.Instance.Vaccum.position;
        }

        CachedDamageable.OnDestruction += OnDestruction;

        // GetComponentsInChildren without arguments skips inactive children, so only sprites
        // active at this moment have their alpha recorded.
        var spritesChildren = _cachedGameObject.GetComponentsInChildren<tk2dSprite>();
        for (int i = 0; i < spritesChildren.Length; i++)
        {
            _spritesAlpha.Add(new KeyValuePair<tk2dSprite, float>(spritesChildren[i], spritesChildren[i].color.a));
        }

        _defaultLayer = LayerMask.NameToLayer("Default");
        _uitempLayer = LayerMask.NameToLayer("UItemp");
	}

    /// <summary>
    /// Also sets the root, because GetComponentsInChildren includes the object's own Transform;
    /// passing true reaches inactive children too.
    /// </summary>
    private static void SetLayerRecursively(GameObject go, int layerNumber)
    {
        if (go == null) return;
        foreach (Transform trans in go.GetComponentsInChildren<Transform>(true))
        {
            trans.gameObject.layer = layerNumber;
        }
    }
	
	// Use this for initialization
	protected virtual void Start() 
	{				
        // Start runs once per instance, so the LevelManager list entry and the two turn-event
        // subscriptions persist across pooled reuse until OnDestroy removes the subscriptions.
        if (LevelManager.Instance != null && false == LevelManager.Instance.Objects.Contains(this))
		{
			LevelManager.Instance.Objects.Add(this);
		}

        if (LevelManager.Instance != null)
        {
            LevelManager.Instance.OnMovePlayed += OnLevelNewTurn;
            LevelManager.Instance.OnMovePlaying += OnLevelStartCascading;              
        }

		// Takes whatever scale the piece was spawned with as its reference scale.
		_spawnScale = _cachedTransform.localScale.x;
	}

    public override void OnDestroy()
    {
        base.OnDestroy();

        if (LevelManager.Instance != null)
        {
            LevelManager.Instance.OnMovePlayed -= OnLevelNewTurn;
            LevelManager.Instance.OnMovePlaying -= OnLevelStartCascading;
        }
    }

    /// <summary>
    /// Not called by Awake, so a caller must opt in. Each call adds one more OnDamage subscription,
    /// and OnDamage removes one of them when a cluster piece cracks.
    /// </summary>
    public void RegisterToOnDamage()
    {
        CachedDamageable.OnDamaged += OnDamage;
    }

	#endregion
	
	#region Public Interface
    public void UpdateColor()
    {
        // For example, the first change from None to Red stores Red as the original, tells the
        // stats that None became Red and redraws. A later change from Red to Rainbow keeps Red as
        // the original.
        if (Color != _lastColor)
        {
            // NOTE -- save original color

            if (_lastColor == Colors.None)
            {
                _originalColor = Color;
            }

            if (LevelManager.Instance != null)
            {
                LevelManager.Instance.ChangeColorForStats(this, _lastColor, Color);
            }

            _lastColor = Color;
            UpdateSprite();
        }
    }
	
	private void LateUpdate()
	{
	    if (_isBeingFoomped)
	    {
	        return;
	    }
	    // Column reflow runs only on fixed-grid levels: when FixedGridLevelManager reports that
	    // this column changed, the piece looks up its new slot and starts moving.
	    if (LevelManager.Instance != null && LevelManager.Instance.IsFixedGridLevel)
	    {			
	        if (FixedGridLevelManager.Instance.ColumnHadChanged(ColumnIndex))
	        {
	            int newIndex = FixedGridLevelManager.Instance.GetBoovIndex(ColumnIndex, this);
	            
	            if (newIndex != IndexInColumn)
	            {
	                ShouldMoveBoov = true;
	                IndexInColumn = newIndex;
	            }
	        }

	        if (ShouldMoveBoov)
	        {
	            {
	                // Slot 0 sits at y -205 and each index is 98 units lower, so index 2 targets
	                // -401. The piece only moves upward, at 800 units per second, and is clamped
	                // on arrival: from -500 to -401 takes about 0.12 s. A piece above its slot
	                // does not move, and ShouldMoveBoov stays true.
	                float newPositionY = -205 - IndexInColumn * 98;
	                if (_cachedTransform.localPosition.y < newPositionY)
	                {
                        var localPosition = _cachedTransform.localPosition;
	                    localPosition.y += 800 * Time.deltaTime;

	                    float limit = newPositionY;
                        if (localPosition.y >= limit)
	                    {
                            localPosition.y = limit;
	                        ShouldMoveBoov = false;
	                    }
                        _cachedTransform.localPosition = localPosition;
	                }
	            }
	        }
	    }	        
	}
	
	protected virtual void Update()
	{			
		// The order matters: the color sync comes first so that this frame's sprite matches Color,
		// and EffectUpdate moves the attached effects before the state code moves the piece.
		UpdateColor();
		
		_stateTime += Time.deltaTime;
		EffectUpdate();
	
		switch (_currentState)
		{
			case StateSelected:				
				// The selected state acts only while no power is pending. CompleteFoomp puts a
				// piece with a pending power straight back into StateNormal, so this branch
				// handles pieces that are leaving the board.
				if (NextPower == Powers.None)
				{																								
					if (IsFoompable)
					{
                        // A queued gorg attack takes priority over the goal flight.
                        if (_gorgsToAttack.Count > 0)
                        {
                            SetState(StateAttackGorgShip);
                        }
                        else if (CountsTowardsObjective())
                        {						
	                        // The first frame re-projects the piece from the game camera onto the
	                        // UI camera and moves it to the UItemp layer, so that it can fly over
	                        // the goal UI.
	                        if (_initiateStateSelectedWorkDone == false)
	                        {
	                            Vector3 screenPosition = LevelManager.Instance.GameCamera.WorldToScreenPoint(_cachedTransform.position);
	                            Vector3 worldPositionOfUnitInCam = LevelManager.Instance.UICamera.ScreenToWorldPoint(screenPosition);
	                            
	                            //Set the layer of boov and of its childen to "UItemp"                                                            
	                            Boov.SetLayerRecursively(_cachedGameObject, _uitempLayer);
	                            
	                            Vector3 goalPosition = _goalui.GetIconPosition();
	                            Vector3 completionTextPosition = _goalui.CompletionTextMesh.transform.position;
	                            // The target z is halfway between the icon and its completion
	                            // text: with the icon at z 10 and the text at z 0, the piece aims
	                            // for z 5.
	                            _goalPosition = new Vector3(goalPosition.x, goalPosition.y, goalPosition.z - (0.5f * (goalPosition-completionTextPosition)).z);
	                            // Dividing by lossyScale.x gives a local scale whose world scale
	                            // is about 1: a local scale of 0.5 with a lossy scale of 0.25
	                            // becomes 2.
	                            _goalStartScale = _cachedTransform.localScale / _cachedTransform.lossyScale.x;
	                            _goalFinalScale = new Vector3(40, 40, 40);
	
	                            _cachedTransform.localScale = _goalStartScale;
	                            _cachedTransform.position = new Vector3(worldPositionOfUnitInCam.x, 
	                                                                    worldPositionOfUnitInCam.y, 
	                                                                    _goalui.CachedTransform.position.z - 100);
	                            _initiateStateSelectedWorkDone = true;
	                        }
	                        else if (Time.deltaTime > 0)	                        
	                        {
	                            // On the following frames the piece swells toward 1.25 × its start
	                            // scale. When the rate reaches 0.4, its effects are stopped and it
	                            // starts flying to the goal 100 units in z below the goal UI.
	                            _scalingRate += Time.deltaTime * FoompScalingRateMultiplier;
	                            
	                            _cachedTransform.localScale = Vector3.Lerp(_cachedTransform.localScale, FoompScale * _goalStartScale, _scalingRate);								
	                            if (_scalingRate >= FoompScalingRateMax)
	                            {
	                                _scalingRate = 0;
	                                EffectStop();                 
	                                SetState(StateGoToGoal);
	                                _cachedTransform.position = new Vector3(_cachedTransform.position.x, _cachedTransform.position.y, _goalui.CachedTransform.position.z - 100);
	                            }							
	                        }
	                    }
	                    else
	                    {
	                        Recycle();
	                    }
	                }
	                else
	                {
	                    Recycle();
	                }
				}
				break;
				
			case StateLifted:
				// constant randomized motion, lerping down of scale before selecting state
			    CachedTransform.localPosition = _cachedLiftingPosition + WUnityExtensions.ToVector3(Random.insideUnitCircle) * 1.5f;
			    if (_liftedHold > 0 && _liftingTime < _liftingScaleCurve.keys[_liftingScaleCurve.keys.Length - 1].time)
			    {
			        CachedTransform.localScale = new Vector3(_spawnScale, _spawnScale, _spawnScale) * _liftingScaleCurve.Evaluate(_liftingTime);
			        CachedTransform.localPosition = _cachedLiftingPosition + WUnityExtensions.ToVector3(Random.insideUnitCircle) * 1.5f;
			        _liftingTime += Time.deltaTime;
			    }
			    else if (_liftedHold > 0)
			    {
			        _liftedHold -= Time.deltaTime;
			    }
			    else if (_liftingTime > 0)
			    {
			        CachedTransform.localScale = new Vector3(_spawnScale, _spawnScale, _spawnScale) * _liftingScaleCurve.Evaluate(_liftingTime);
			        _liftingTime -= 2 * Time.deltaTime;
			    }
			    else
			    {
			        SetState(StateNormal);
			    }
				break;
				
			case StateFoomping:
				// movement on X
				_cachedRigidBody.velocity += new Vector2((_vacuum.x - _cachedTransform.position.x) * VelocityOnX * Time.deltaTime, 0.0f);
				
				// exponential acceleration
				{
					_foompDirection = _vacuum - _cachedTransform.position;
					_foompDirection.Normalize();

					if (_foompDirection.y < 0)
					{
					    // The vertical component is forced upward, so the piece never accelerates
					    // downward even when the vacuum is below it.
					    _foompDirection.y = -_foompDirection.y;
					}

					_cachedRigidBody.velocity += _foompDirection * FoompVelocity * Time.deltaTime;
				}
				
				// scale down
				_scalingRate += Time.deltaTime * 0.6f;
				// The scale eases back to the spawn scale, and x velocity loses 5% each frame.
				// Frames with a zero deltaTime, such as while paused, skip both.
				if (Time.deltaTime > 0)
				{
					_cachedTransform.localScale = Vector3.Lerp(_cachedTransform.localScale, new Vector3(_spawnScale, _spawnScale, _spawnScale), _scalingRate);
					_cachedRigidBody.velocity = new Vector2(_cachedRigidBody.velocity.x * 0.95f, _cachedRigidBody.velocity.y);
				}
				
				// recycle if exiting screen
				if (_cachedTransform.position.y >= 1.36f)
				{
					// The piece is recycled once its world y reaches 1.36.
					Recycle();
				}
				break;
				
			case StateGoToGoal:
				// quick travelling of boov towards goal
				
				_scalingRate += Time.deltaTime * 0.6f;
				// The lerp factor grows by 0.6 per second, so the piece covers an ever larger
				// share of the remaining distance and would land fully after about 1.67 s.
				if (Time.deltaTime > 0)
				{
					_cachedTransform.position = Vector3.Lerp(_cachedTransform.position, _goalPosition, _scalingRate);
					_cachedTransform.localScale = Vector3.Lerp(_cachedTransform.localScale, _goalFinalScale, _scalingRate);
					
					// when very close handle collision
					if (VectorsApproximatelyEqual(_cachedTransform.position, _goalPosition))
					{
						// On arrival the piece snaps onto the goal, raises the foomped event and
						// waits for the synchronized recycle.
						_cachedTransform.position = _goalPosition;
						SetState(StateWaitForSynchronizedRecycle);
						BoovFoomped();
					}
				}
				break;
				
			case StateWaitForSynchronizedRecycle:
				// The piece is recycled 2 seconds after TimeToSendFoompedEvent, which is set
				// elsewhere.
				if (Time.time > TimeToSendFoompedEvent + 2)
				{
				    Recycle();
				}
				break;
		}
		
		if (ItemSpriteObject.activeSelf)
		{
			_itemWobblePhase += Time.deltaTime;
			// The item drifts ±5 units in x and ±3.11 in y at different rates and sways ±30°. The
			// rotation is reset to identity first, so Rotate does not accumulate between frames.
			_itemSpriteTransform.localPosition = _itemOriginalLocalPos + new Vector3(Mathf.Cos(_itemWobblePhase * 3 + 1) * 5, 
			                                                                       Mathf.Cos(_itemWobblePhase * 4 + 1) * 3.11f, 
			                                                                       0);
			_itemSpriteTransform.rotation = Quaternion.identity;
			_itemSpriteTransform.Rotate(new Vector3(0, 0, Mathf.Cos(_itemWobblePhase) * 30));
		}
		
        // Candidate wobble applies to every non-obstacle piece and also to Bomb, which counts as
        // an obstacle.
        if (!IsObstacle() || this is Bomb)
        {
            if (IsCandidateRotating == true)
            {				
                if (_timeSinceRotating == 0f)
                {
                    _candidateRotationOffset = Random.Range(0.0f, 1.0f);
                }
				
                _timeSinceRotating += Time.deltaTime;
                // The angle swings ±45° with a period of about 2.1 s (2π/3). The blend weight
                // Mathf.Min(1, time) reaches full strength after the first second.
                float angle = Mathf.Sin((_timeSinceRotating + _candidateRotationOffset) * 3) * 45;
                _spriteTransform.localRotation = Quaternion.Lerp(_spriteTransform.localRotation, Quaternion.Euler(new Vector3(0, 0, angle)), Mathf.Min(1, _timeSinceRotating));
            }
            else if (_spriteTransform.localRotation != Quaternion.identity)
            {
                _timeSinceRotating = 0f;
                // Each frame keeps a 0.1^deltaTime share of the current tilt, so about 10% of the
                // tilt remains after one second regardless of frame rate.
                _spriteTransform.localRotation = Quaternion.Lerp(Quaternion.identity, _spriteTransform.localRotation, Mathf.Pow(.1f, Time.deltaTime));
            }
        }
	}
    private bool VectorsApproximatelyEqual (Vector3 vectorOne, Vector3 vectorTwo)
    {
        float threshold = 0.001f;
        Vector3 diff = vectorOne - vectorTwo;
        // The tolerance is relative to the first vector: within 0.1% of its length, so a goal at
        // distance 500 from the origin accepts 0.5 units. A zero first vector requires exact
        // equality.
        return diff.sqrMagnitude <= (vectorOne * threshold).sqrMagnitude;
    }
	
	public void Recycle()
    {
        // Listeners run before the LevelManager takes the object. Moving to StateNormal afterwards
        // clears the highlight and restores the original color, and the final EffectStop also
        // releases effects marked ManualDelete.
        if (OnBoovRecycled != null)
        {
            OnBoovRecycled(this);
        }
        LevelManager.Instance.RecycleObject(this);

        SetState(StateNormal);

        EffectStop(string.Empty, true);
    }
	
	public override void Destroy()
	{
		// Foomp runs here without a damage context, so GiveScore applies no chain multiplier and
		// power damage chains from null.
		base.Destroy();
		Foomp();
	}
	
    protected virtual void OnDisable()
    {
        // Stops only effects not marked ManualDelete.
        EffectStop();
    }

    #endregion
	
	/// <summary>
	/// Sets both colors, then rebuilds power visuals at once with the new Color; the sprite follows
	/// at the next UpdateColor.
	/// </summary>
	public virtual void SetOriginalColor(Colors color)
	{
		_originalColor = color;
		Color = _originalColor;
		
		UpdatePowerVisual();
	}

	public Colors GetOriginalColor()
	{
		return _originalColor;
	}

    #region Overriden Functions
	
	public override void Reset()
	{
		// Restores a pooled instance. _currentState is written directly, so OnStateChange does not
		// run. The Power, NextPower, Item and TempItem setters each rebuild their visuals as they
		// are cleared.
		base.Reset();
		
		WasFoompedWhileInTutorial = false;
		
		// reset state
		_currentState = StateNormal;
		_selectionIndex = -1;

        _damageContext = null;
        _previousPower = Powers.None;

		// reset transform
		_cachedTransform.localPosition = Vector3.zero;
		// The scale goes back to 1, which then becomes the spawn scale used by GetRadius and the
		// effect scale names.
		_cachedTransform.localScale = new Vector3(1, 1, 1);

        _cachedCollider2D.enabled = true;
        _cachedRigidBody.gravityScale = 1.0f;
		
		_spawnScale = _cachedTransform.localScale.x;
		
		// reset properties
		Power = Powers.None;
		NextPower = Powers.None;
		Item = Items.None;
		TempItem = Items.None;	
		
		Color = Colors.None;
		// With Color and _lastColor both None, the next real color the piece receives is captured
		// as its original color by UpdateColor.
		_lastColor = Colors.None;
		_originalColor = Colors.None;
		
		_highlight = false;
		
		EffectStop(string.Empty, true);
		_powerEffects.Clear();
        _effectPowerTileCreation = null;
        _effectPowerTileCreationTransform = null;
		
		// set sprite
		UpdateSprite();
		
		_goalui = null;
		_goalFinalScale = Vector3.zero; 
		
		// Undoes the UItemp layer set for the goal flight, for this object and all its children.
		Boov.SetLayerRecursively(_cachedGameObject, _defaultLayer);
		_initiateStateSelectedWorkDone = false;

        _gorgsToAttack.Clear();
		
		BoovClusterParent = null;


		IndexInColumn = 0;
		ColumnIndex = 0;
        _isBeingFoomped = false;
        // Lets LateUpdate move the reused piece into its slot on fixed-grid levels.
        ShouldMoveBoov = true;

        var infected = GetComponent<Infected>();
        if (infected != null)
        {
            infected.Remove();
        }
    }

    #endregion
	
    #region Public Functions
        public virtual void SetHighlight(bool visible)
        {
            // Redraws only on a real change, because UpdateSprite swaps the sprite.
            if (visible != _highlight)
            {
                _highlight = visible;
                UpdateSprite();
            }
        }

        public void SetHighlightColor(Color color)
        {
        }

        public void SetAlpha(float alpha)
        {
            // Scales each child's alpha as captured in Awake, so repeated calls do not compound:
            // SetAlpha(0.5) on a child captured at 0.8 gives 0.4 every time.
            for (int i = 0; i < _spritesAlpha.Count; ++i)
            {
                KeyValuePair<tk2dSprite, float> pair = _spritesAlpha[i];
                tk2dSprite spriteRef = pair.Key;
                float originalAlpha = _spritesAlpha[i].Value;

                Color color = spriteRef.color;
                color.a = originalAlpha * alpha;
                spriteRef.color = color;
            }
        }

        public float GetAlpha()
        {
            // Returns the current alpha of the first captured sprite, not the multiplier last
            // passed to SetAlpha, or 1 when no sprite was captured.
            if(_spritesAlpha.Count > 0)           
            {
                return _spritesAlpha[0].Key.color.a;                
            }

            return 1f;
        }

        public virtual void AttackGorg(Gorg gorg)
        {
            // Only queues the target; the switch to StateAttackGorgShip happens when Update next
            // runs StateSelected.
            if (!_gorgsToAttack.Contains(gorg))
            {
                _gorgsToAttack.Add(gorg);
            }
        }

        public virtual void FeedGorg(Gorg gorg)
        {
            if (!_gorgsToFeed.Contains(gorg))
            {
                // Unlike AttackGorg, this switches state at once, which starts the fly-to-gorg
                // coroutine; a gorg already queued changes nothing.
                _gorgsToFeed.Add(gorg);
                SetHighlight(true);
                SetState(StateFeedGorgShip);
            }
        }

        #endregion
    #region Private Functions	
	private bool _initiateStateSelectedWorkDone = false;

    public void InitializeSprites()
    {
        // Called from Awake and required before UpdateSprite, which uses _sprite directly.
        _sprite = Sprite.GetComponent<tk2dSprite>();
        _spriteTransform = _sprite.transform;
        _itemSprite = ItemSpriteObject.GetComponent<tk2dSprite>();
    }
	
	public void UpdatePowerVisual()
	{
		// Stopping the current non-manual effects first means repeated calls do not stack glows;
		// the creation flash, the current-power effects and the pending-power preview are then
		// started in that order.
		EffectStop();
		UpdatePowerCreationVisual();
	
		UpdateCurrentPowerVisual();
		UpdateSelectingPowerVisual();
	}
	
	public void UpdateCurrentPowerVisual()
	{
	    // Rainbow and None start nothing here.
	    switch (Power)
	    {
	        case Powers.VerticalLane:
	        case Powers.HorizontalLane:
	        case Powers.Bomb:
	        case Powers.Omni:
	        case Powers.XClear:
	        case Powers.CrossClear:
	            EffectStart(GetPowerEffects(Power));
	            break;
	    }
	}
	
	public virtual void UpdatePowerCreationVisual()
	{
        // The creation flash plays only while the piece has no power but has one pending.
        if(Power == Powers.None && NextPower != Powers.None)
        {
            EffectPowerTileCreationStart("BoovTile_SpecialCreation");
        }
	}
	
	public void UpdateSelectingPowerVisual()
	{
	    // Previews the pending power: a rainbow glow for Rainbow, a white preview for the lane,
	    // bomb and clear powers, and nothing for None.
	    switch (NextPower)
	    {
            case Powers.Rainbow:
                EffectStart(GetRainbowEffects());
                break;
	        case Powers.VerticalLane:
	        case Powers.HorizontalLane:
	        case Powers.Bomb:
	        case Powers.Omni:
	        case Powers.XClear:
	        case Powers.CrossClear:
	            EffectStart(GetSelectingPowerEffects(NextPower));
	            break;
	        case Powers.None:
	            SetHighlightColor(UnityEngine.Color.white);
	            break;
	    }
	}
	
	public static string GetColorNameForEffects(Colors color)
	{
		// Yellow and Orange both map to White when color-blind mode is on, DarkBlue shares Blue,
		// and None gives an empty string.
		switch (color)
		{
			case Colors.Purple: return "Purple";
			case Colors.Red: return "Red";
			case Colors.Green: return "Green";
		    case Colors.Yellow:
		        {
                    if (HomePlayerProfile.Settings.ColorBlindOn)
                        return "White";
                    else return "Yellow";
		        }			
		    case Colors.Blue: return "Blue";
		    case Colors.Orange:
		        {
                    if (HomePlayerProfile.Settings.ColorBlindOn)
                        return "White";
                    else return "Orange";
		        }			
		    case Colors.Pink: return "Pink";
		    case Colors.DarkBlue:
                {
                    return "Blue";
                }		
			case Colors.Rainbow: return "Rainbow";
		}

        return string.Empty;
	}
	
	public static string GetScaleNameForEffect(float scale)
	{
	    // Thresholds: 1.5 and above is Large, 1.25 up to 1.5 is Medium, below 0.9 is Small,
	    // anything else Normal. A scale of 1.0 gives Normal; an unset spawn scale of -1 gives
	    // Small.
	    if (scale >= 1.5f)
	        return "Large";
	    if (scale >= 1.25f)
	        return "Medium";
	    if (scale < 0.9f)
	        return "Small";
	    return "Normal";
    }

	/// <summary>
	/// Describes one attached effect. EffectStop with no name skips ManualDelete entries unless the
	/// piece is being killed, EffectUpdate copies the sprite rotation onto entries with
	/// MustFollowSpriteRotation, and a PreviewEffect is drawn at 80% scale.
	/// </summary>
	public class PowerEffectInfo
	{
		public string EffectName;
		public bool MustFollowSpriteRotation = false;
		public bool ManualDelete = false;
		public FXHelper.Effect Effect;
        public Boov.Powers Power;
		public Transform CachedTransform;
        public bool PreviewEffect = false;
	}
	protected virtual PowerEffectInfo[] GetPowerEffects(Powers PowerParam)
	{	
		// Returns two effects: a glow named after the current color that carries the power, and a
		// dots overlay sized by spawn scale that turns with the sprite.
		string lColorNameForEffects = Boov.GetColorNameForEffects(Color);
		string lScaleNameForEffect = Boov.GetScaleNameForEffect(SpawnScale);

		return new PowerEffectInfo[]
		{
			new PowerEffectInfo
			{
				EffectName = "BoovPower_" + lColorNameForEffects,
                Power = PowerParam
			},
			new PowerEffectInfo
			{
				EffectName = "BoovDots_" + lScaleNameForEffect,
				MustFollowSpriteRotation = true
			}
		};
	}

	protected virtual PowerEffectInfo[] GetSelectingPowerEffects(Powers PowerParam)
	{
		// A single white glow for the pending power, marked as a preview so EffectStart shrinks
		// it.
		return new PowerEffectInfo[]
		{
			new PowerEffectInfo
			{
				EffectName = "BoovPower_White",
                Power = PowerParam,
                PreviewEffect = true
			}
		};
	}
	
	protected virtual PowerEffectInfo[] GetRainbowEffects()
	{
		return new PowerEffectInfo[]
		{
			new PowerEffectInfo
			{
				EffectName = "BoovRainbow"
			}
		};
	}
	
	private void UpdateItemVisual()
	{
		// The sprite follows FinalItem, so a temporary item shows whenever no permanent one is
		// set; None hides the item object.
		switch (FinalItem)
		{
		case Items.Coin: SetItemSprite("Boov_coin"); break;
		case Items.Baby: SetItemSprite("Boov_baby"); break;
		case Items.None: SetItemSprite(null); break;			
		}
	}
	
	protected void OnDestruction(Damageable.DamageContext context)
	{
        // The context is stored only for this call, so that GiveScore and UsePower, called from
        // Foomp, can read and chain it; it is cleared again afterwards.
        _damageContext = context;

		// Achievements fire only when the chain index is exactly 2, 5 or 10 and the level is not a
		// tutorial.
		if (context.IndexInChain == 2 && !LevelManager.Instance.InTutorial)
		{
			GamePlatformServicesManager.Instance.ReportAchievementCounter("Make your first chain reaction", 1);
			GamePlatformServicesManager.Instance.SendAchievements();
		}
		else if(context.IndexInChain == 5 && !LevelManager.Instance.InTutorial)
		{
			GamePlatformServicesManager.Instance.ReportAchievementCounter("Make a chain reaction of 5", 1);
			GamePlatformServicesManager.Instance.SendAchievements();
		}
		else if(context.IndexInChain == 10 && !LevelManager.Instance.InTutorial)
		{		
			GamePlatformServicesManager.Instance.ReportAchievementCounter("Make a chain reaction of 10", 1);
			GamePlatformServicesManager.Instance.SendAchievements();
		}
        
		if(OnDestructionCallBack != null)
		{
			OnDestructionCallBack(context);
		}
		
		Foomp();
		_damageContext = null;
	}
	
	private void OnDamage(Damageable.DamageContext context, int oldHp, int currentHp)
	{
		// A clustered piece cracks when a non-Effect hit takes its HP from 2 to 1. That hit
		// unsubscribes this handler, pins TotalHP at 1, refreshes the cluster sprite and plays the
		// cluster pop.
		if (context.DamageType != Damageable.DamageTypes.Effect && IsInCluster && oldHp == 2 && currentHp == 1)
		{
            CachedDamageable.OnDamaged -= OnDamage;
            CachedDamageable.TotalHP = 1;
            BoovClusterParent.UpdateClusterSprite(this);
            var effectCluster = GetFoompClusterEffect();
            FXHelper.Instance.PlayInstantEffect(effectCluster, _cachedTransform.position + new Vector3(0, 0, -2), effectCluster.CachedTransform.rotation);
		}
		else if (IsInCluster)
		{
			// Any other damage to a clustered piece is undone, so the piece keeps its HP until a
			// cracking hit lands.
			CachedDamageable.Reset();
		}
	
        // An Infected component, if present, is removed by any damage that reaches this handler.
        var infected = GetComponent<Infected>();
        if (infected != null)
        {
            infected.Remove();
        }
    }

	public virtual void Lift(AnimationCurve scaleCurve, float liftedHold)
	{
		// The hold time is consumed only after the grow phase of the curve ends; see the
		// StateLifted branch of Update.
		_liftedHold = liftedHold;
		_liftingTime = 0f;
		_liftingScaleCurve = scaleCurve;
		SetState(StateLifted);
	}

	/// <summary>
	/// One ray hit with its distance from the ray start and whether the hit object carries
	/// BlockRays.
	/// </summary>
	private struct CircleCastHitInfo
	{
	    public float Distance;
	    public bool IsBlocking;
	    public RaycastHit2D HitInfo;

	    public CircleCastHitInfo(float distance, bool isBlocking, RaycastHit2D hitInfo)
	    {
	        Distance = distance;
	        IsBlocking = isBlocking;
	        HitInfo = hitInfo;
	    }
	}

    public static List<RaycastHit2D> CircleCastAllPATCH(Vector2 startPos, float radius, Vector2 normalDirection)
    {
        // Approximates a swept circle with parallel rays spread across its diameter, at right
        // angles to normalDirection. Each ray gives its own hit list, which is filtered on its own
        // further down.
        var sameLineRaycasts = new List<List<CircleCastHitInfo>>();

        Vector2 normalLineDirection = new Vector2(-normalDirection.y, normalDirection.x);
        Vector2 sideRayStart = startPos - normalLineDirection * radius;
        // rayCount = floor(radius × 5) + 2, spaced evenly from -radius to +radius: radius 1 gives
        // 7 rays about 0.333 apart, and radius 0 gives 2 rays from the same point.
        int rayCount = (int)(radius*5) + 2;
        float distBetweenRaycast = (radius * 2) / (rayCount - 1);

        var results = new List<RaycastHit2D>();
        RaycastHit2D[] raycasts = null;
        List<CircleCastHitInfo> currentHitsInfos = null;

        for (int raycastIdx = 0; raycastIdx < rayCount; ++raycastIdx)
        {
            // No distance is passed, so each ray is unlimited in length.
            raycasts = Physics2D.RaycastAll(sideRayStart, normalDirection);

            sameLineRaycasts.Add(currentHitsInfos = new List<CircleCastHitInfo>());
            if (raycasts != null && raycasts.Length > 0)
            {
                for (int i = 0; i < raycasts.Length; ++i)
                {
                    if (raycasts[i].collider != null)
                        currentHitsInfos.Add(new CircleCastHitInfo(Vector2.Distance(sideRayStart, raycasts[i].point), raycasts[i].collider.gameObject.GetComponent<BlockRays>() != null, raycasts[i]));
                }
            }

            sideRayStart += normalLineDirection*distBetweenRaycast;
        }


        // For each ray, hits closer than that ray's nearest BlockRays hit are kept. The blocker
        // itself fails the strict less-than test and is dropped, and a ray without a blocker keeps
        // all its hits.
        for (int i = 0; i < sameLineRaycasts.Count; ++i)
        {
            float minDist = float.MaxValue;
            currentHitsInfos = sameLineRaycasts[i];

            for (int j = 0; j < currentHitsInfos.Count; ++j)
            {
                var hitInfo = currentHitsInfos[j];

                if (hitInfo.IsBlocking && hitInfo.Distance < minDist)
                {
                    minDist = hitInfo.Distance;
                }
            }

            for (int j = 0; j < currentHitsInfos.Count; ++j)
            {
                var hitInfo = currentHitsInfos[j];

                if (hitInfo.Distance < minDist)
                {
                    bool found = false;

                    // Deduplicates by collider, so an object crossed by several rays appears once,
                    // in the order it was first reached.
                    for (int k = 0; k < results.Count && found == false; ++k)
                    {
                        found = hitInfo.HitInfo.collider == results[k].collider;
                    }

                    if(!found)
                        results.Add(hitInfo.HitInfo);
                }
            }
        }

        return results;
    }

	private FXHelper.Effect GetFoompClusterEffect()
	{
		// Requires BoovClusterParent to be set; an empty or null name from the cluster falls back
		// to FX_ClusterPop.
		string effectName = BoovClusterParent.GetFoompEffectName();
		if (string.IsNullOrEmpty(effectName))
		{
			effectName = "FX_ClusterPop";
		}
		return FXHelper.Instance.GetOrCreateEffect(effectName);
	}

	public void CreateFoompEffect()
	{
	    // Both effects play 2 units toward the camera from the piece, and the cluster pop plays
	    // only for cluster members.
	    FXHelper.Effect effect = FXHelper.Instance.GetOrCreateEffect("Foomp");
        FXHelper.Instance.PlayInstantEffect(effect, _cachedTransform.position + new Vector3(0, 0, -2), effect.CachedTransform.rotation);


        if (IsInCluster)
        {
            var effectCluster = GetFoompClusterEffect();
            FXHelper.Instance.PlayInstantEffect(effectCluster, _cachedTransform.position + new Vector3(0, 0, -2), effectCluster.CachedTransform.rotation);   
        }
		AudioController.Play("sfx_floomp_spawn");
		AudioController.Play("sfx_balloon_inflate");
	}

	public virtual void Foomp()
	{
		if (OnSingleBoovFoomp != null)
		{
		    OnSingleBoovFoomp(this);
		}
		
		// Gate: an inactive object stops here. A lifted piece is reset to its spawn scale and
		// forced to carry Bomb. Every other state except normal returns, so a second Foomp on a
		// piece already selected does nothing.
		if (CachedGameObject.activeSelf == false)
		    return;
		
		if (_currentState == StateLifted)
		{
		    CachedTransform.localScale = new Vector3(_spawnScale, _spawnScale, _spawnScale);
            _power = Powers.Bomb;
		}
		else if (_currentState != StateNormal)
		    return;        

        // Moving to StateSelected before scoring and using the power matters: GiveScore still
        // reads the power being triggered, and any recursive Foomp reaching this piece during
        // UsePower finds it no longer normal.
        WasFoompedWhileInTutorial = LevelManager.Instance.InTutorial;
		SetState(StateSelected);
		GiveScore();
        
		// power use
		if (_power != Powers.None)
		{
            // The power is saved for PreviousPower before use and cleared afterwards without going
            // through the setter.
            _previousPower = _power;
            UsePower();
			_power = Powers.None;
		}
		
		// item retrieval
		if (_item != Items.None)
		{
			RetrieveItem();
		}
		
		// remove from cluster
		if (IsInCluster && NextPower == Powers.None)
		{
			// A piece with a pending power stays on the board, so it keeps its cluster membership.
			_cachedTransform.parent.gameObject.GetComponent<BoovCluster>().RemoveChild(this);
		}

		if(!LevelManager.Instance.InTutorial && !LevelManager.Instance.VictoryFanfareOn)
		{
		    // The per-color match count is skipped in tutorials and during the victory fanfare.
		    HomePlayerProfile.Achievements.IncrementMatchForColor(Color);
		}

        var infected = GetComponent<Infected>();
        if (infected != null)
        {
            infected.Remove();
        }
   
		CompleteFoomp();
	}


    protected virtual void CompleteFoomp()
    {
        // With a pending power, the piece is healed, reports the foomp and goes back to normal so
        // that OnLevelNewTurn can grant the power.
        if (NextPower != Powers.None)
        {
            CachedDamageable.Reset();
			BoovFoomped();
            SetState(StateNormal);
        }
        else
        {
            if (IsFoompable)
            {
                _isBeingFoomped = true;
                OnBoovFoomping(this);

                // The fly-away moves the piece 110 units toward the camera and disables its
                // collider and gravity, so it no longer touches the pile while animating.
                _cachedTransform.localPosition += new Vector3(0,0,-110);
                _cachedCollider2D.enabled = false;
                if (CachedRigidBody != null)
                {
                    CachedRigidBody.gravityScale = 0;
                }

                if (Boov.EffectEnabled)
                {
                    CreateFoompEffect();
                }

                // A goal that is inactive counts as no goal. Without a goal, or with a completed
                // one, the foomp is reported at once; the next StateSelected frame then finds no
                // objective and recycles the piece.
                _goalui = LevelManager.Instance.GoalContainer.GetGoalUIForBoov(this);
                if (_goalui != null)
                {
                    if (!_goalui.GetGoal().Active)
                    {
                        _goalui = null;
                    }
                }

                if (_goalui == null || _goalui.IsCompleted())
                {
                    // no goal or goal already fulfilled, don't bother doing the animation
                    BoovFoomped();
                }
            }
            else
            {
                // A non-foompable piece goes straight to the LevelManager, bypassing Recycle, so
                // OnBoovRecycled is not raised and the state stays StateSelected until Reset.
                LevelManager.Instance.RecycleObject(this);        
            }
        }
    }

	private bool CountsTowardsObjective()
	{
		// Also refreshes _goalui, which the first StateSelected frame then uses to locate the
		// icon.
		_goalui = LevelManager.Instance.GoalContainer.GetGoalUIForBoov(this);
		return !(_goalui == null ||
			     !_goalui.GetGoal().Active ||
			     _goalui.IsCompleted());
	}
	
	protected void GiveScore()
	{
		// Outside tutorials, the score sums the match score for the selection index, the triggered
		// score of the current power and the created score of the pending power.
		if (LevelManager.Instance != null && LevelManager.Instance.InTutorial == false)
		{
            int score = 0;
            var table = LevelManager.Instance.Level.Scoring;

            //Color score
            int selectionIndex = SelectionIndex < 0 ? 0 : SelectionIndex;
            // For example, index 3 scoring 10 plus a triggered power worth 50 gives 60; with two
            // PowerBoovs entries in the chain this becomes 120.
            score += table.GetMatchScoreByIndexInMatch(selectionIndex);

            //Power tile triggered score
            if (Power != Powers.None)
            {
                var powerScore = table.GetPowerScoresByPowerIndex(LevelManager.Instance.GetPowerIndex(Power));
                if (powerScore != null)
                    score += powerScore.TriggeredScore;
            }

            //Power tile created score
            if (NextPower != Powers.None)
            {
                var powerScore = table.GetPowerScoresByPowerIndex(LevelManager.Instance.GetPowerIndex(NextPower));
                if (powerScore != null)
                    score += powerScore.CreatedScore;
            }

			// skip 1 otherwise combo works from frst boov of cscade
			if (_damageContext != null)
			{							
				// The multiplier is at least 1, and the ceiling leaves the already-integer product
				// unchanged.
				int powerMultiplier = Math.Max(1, _damageContext.GetDamageTypeCountInChain(Damageable.DamageTypes.PowerBoovs));
				score = Mathf.CeilToInt(score * powerMultiplier);
			}
			LevelManager.Instance.GiveInGameScore(score, CachedTransform.position);
		}
		
		// Runs even in tutorials, so the index never carries over to a later foomp.
		_selectionIndex = -1;
	}

    protected virtual void BoovFoomped()
    {
        // Virtual hook over the static event.
        OnBoovFoomped(this);
    }

	protected void UsePower()
	{
        if (OnBoovPowerUsed != null)
        {
            OnBoovPowerUsed();
        }

		switch (_power)
		{				
			case Powers.VerticalLane:
			case Powers.HorizontalLane:
			{					
                // Each damaging branch extends the LevelManager's CascadeTimer by BombingTimeout.
                LevelManager.Instance.CascadeTimer += LevelManager.Instance.BombingTimeout;

				Vector2 position = new Vector2(_cachedTransform.position.x, _cachedTransform.position.y);
				Vector2 direction;
				float zRot;
				
                // The vertical lane sweeps (0,1) with the effect unrotated; the horizontal lane
                // sweeps (1,0) with the effect turned 90°.
                if (_power == Powers.VerticalLane)
				{
					direction = new Vector2(0, 1);
					zRot = 0;
				}
				else
				{
					direction = new Vector2(1, 0);
					zRot = 90;
				}
                
				if (Boov.EffectEnabled)
                {
                    // If the effect carries BoovCustomVFX, it is scaled, aimed, placed 10 units
                    // toward the camera and played by hand, and added to EffectsPlaying; otherwise
                    // it plays as an instant effect rotated for the lane.
                    FXHelper.Effect boovParticleEffect = FXHelper.Instance.GetOrCreateEffect(GetLaneBoovExplosionEffectName());
                    BoovCustomVFX boovParticleVFX = boovParticleEffect.Fx.GetComponent<BoovCustomVFX>();
                    if (boovParticleVFX)
                    {
                        Vector3 pos = new Vector3(_cachedTransform.position.x, _cachedTransform.position.y, _cachedTransform.position.z - 10);
                        boovParticleVFX.SetVFXScale(this.SpawnScale);
                        boovParticleVFX.SetVFXDirection(Power, false);
                        boovParticleEffect.CachedTransform.position = pos;
                        boovParticleEffect.CachedTransform.rotation = Quaternion.identity;
                        FXHelper.Instance.EffectsPlaying.Add(boovParticleEffect);
                        boovParticleEffect.Fx.Play();
                    }
                    else
                    {
                        FXHelper.Instance.PlayInstantEffect(boovParticleEffect, position, Quaternion.AngleAxis(zRot, new Vector3(0, 0, 1)));
                    }
                }
                // The lane sweeps both ways along the direction; see DestroyBoovsInLaneDirection.
                Boov.DestroyBoovsInLaneDirection(this, direction);
			}
			break;
		
			case Powers.Bomb:
			{
				// Unlike the lane branch, the bomb plays particles only when the effect has
				// BoovCustomVFX.
				LevelManager.Instance.CascadeTimer += LevelManager.Instance.BombingTimeout;

                if (Boov.EffectEnabled)
                {
                    FXHelper.Effect boovParticleEffect = FXHelper.Instance.GetOrCreateEffect(GetBombBoovExplosionEffectName());
                    Vector3 pos = new Vector3(_cachedTransform.position.x, _cachedTransform.position.y,
                        _cachedTransform.position.z - 10);
                    var particles = boovParticleEffect.Fx.GetComponent<BoovCustomVFX>();

                    //Linked Boovs amplification
                    float numberOfboovsLinked = 0;
                    float areaRadius = FXHelper.Instance.BombRadius;
                    var boovs = LevelManager.Instance.Objects;
                    for (int i = 0; i < boovs.Count; ++i)
                    {
                        Boov boov = boovs[i] as Boov;
                        // Each neighbouring Bomb-power boov multiplies the effect radius once
                        // more. Example: BombRadius 1 and BombMultiply 1.5 with 2 such neighbours
                        // gives 2.25. With no neighbours the radius is BombRadius. This sizes the effect
                        // only, not TriggerAreaDamage.
                        if (boov != null && boov != this && LevelManager.Instance.IsNeighbour(boov, this) && boov.Power == Powers.Bomb)
                        {
                            numberOfboovsLinked = numberOfboovsLinked + 1;
                            areaRadius = FXHelper.Instance.BombRadius * Mathf.Pow(FXHelper.Instance.BombMultiply, numberOfboovsLinked);
                        }
                    }

                    if (particles)
                    {
                        particles.SetVFXScale(areaRadius);
                        particles.SetVFXDirection(Power, false);
                        boovParticleEffect.CachedTransform.position = pos;
                        boovParticleEffect.CachedTransform.rotation = Quaternion.identity;
                        FXHelper.Instance.EffectsPlaying.Add(boovParticleEffect);
                        boovParticleEffect.Fx.Play();
                    }
                }
                // Damage uses BombAreaRadius through IsInBombArea, independent of the radius
                // computed for the effect.
                Boov.TriggerAreaDamage(this);
			}
			break;
				
			case Powers.Omni:
			{
				LevelManager.Instance.CascadeTimer += LevelManager.Instance.BombingTimeout;
				
				// Picks one of the level's color slots at random, then damages every on-screen
				// non-obstacle Boov of that color at once, with no cascade delay.
				int colorIndex = Random.Range(0, LevelManager.Instance.Level.DifferentBoovTypeCount);		
				
				var boovs = LevelManager.Instance.Objects;
				for (int i = 0; i < boovs.Count; ++i)
				{
					Boov boov = boovs[i] as Boov;
					if (boov != null && 
						boov.IsObstacle() == false && 
						LevelManager.Instance.IsOnScreen(boov) && 
						boov.Color == LevelManager.Instance.Level.GetColors()[colorIndex])
					{
						boov.CachedDamageable.Damage(Damageable.DamageContext.Chained(_damageContext, Damageable.DamageTypes.PowerBoovs, this), 1);
					}
				}
				// Omni clears its own power through the setter, which also rebuilds visuals; the
				// other branches leave clearing to Foomp.
				Power = Powers.None;
			}
			break;
            case Powers.XClear:
                {
                    // The two diagonals, each swept both ways, give four diagonal arms. The effect
                    // name uses _lastColor.
                    var directions = new Vector2[] { new Vector2(1, 1), new Vector2(-1, 1) };
                    LevelManager.Instance.CascadeTimer += LevelManager.Instance.BombingTimeout;
                    Vector3 pos = new Vector3(_cachedTransform.position.x, _cachedTransform.position.y,
                        _cachedTransform.position.z - 10);
                    if (Boov.EffectEnabled)
                    {
                        FXHelper.Effect boovParticleEffect = FXHelper.Instance.GetOrCreateEffect(GetXBoovExplosionEffectName());
                        BoovCustomVFX boovParticleVFX = boovParticleEffect.Fx.GetComponent<BoovCustomVFX>();
                        if (boovParticleVFX)
                        {
                            boovParticleVFX.SetVFXScale(this.SpawnScale);
                            boovParticleVFX.SetVFXDirection(Powers.XClear, false);
                            boovParticleEffect.CachedTransform.position = pos;
                            boovParticleEffect.CachedTransform.rotation = Quaternion.identity;
                            FXHelper.Instance.EffectsPlaying.Add(boovParticleEffect);
                            boovParticleEffect.Fx.Play();
                        }
                        else
                        {
                            FXHelper.Instance.PlayInstantEffect(boovParticleEffect, pos, Quaternion.identity);
                        }
                    }
                    foreach (var direction in directions)
                    {
                        DestroyBoovsInLaneDirection(this, direction);
                    }
                }
                break;

		}
	}

    public static void DestroyBoovsInLaneDirection(Boov boov, Vector2 direction)
    {
        // Both half-sweeps use 80% of the piece's radius, so neighbours that only graze the lane's
        // edge are left out.
        var raysLeft = CircleCastAllPATCH(new Vector2(boov.CachedTransform.position.x, boov.CachedTransform.position.y), boov.GetRadius()*0.8f, direction);
        var raysRight = CircleCastAllPATCH(new Vector2(boov.CachedTransform.position.x, boov.CachedTransform.position.y), boov.GetRadius()*0.8f, -direction);
        var rays = new List<RaycastHit2D>();

        for (int i = 0; i < raysLeft.Count; ++i)
        {
            if (!rays.Contains(raysLeft[i])) // False for explosing square boov occuring twice
            {
                rays.Add(raysLeft[i]);
            }
        }

        for (int i = 0; i < raysRight.Count; ++i)
        {
            if (!rays.Contains(raysRight[i])) // False for exploding square boov occuring twice
            {
                rays.Add(raysRight[i]);
            }
        }

        for (int i = 0; i < rays.Count; ++i)
        {
            LevelObject obj = rays[i].collider.GetComponent<LevelObject>();
            // Targets must be some other object, be alive and be on screen; non-Boov level objects
            // are damaged too.
            if (obj != null &&
                obj != boov &&
                obj.CachedDamageable != null &&
                obj.CachedDamageable.HP > 0 &&
                LevelManager.Instance.IsOnScreen(obj))
            {
                Boov objAsBoov = obj as Boov;
                if (objAsBoov != null)
                {
                    // A rainbow piece without a power is spared while play continues, but not once
                    // the level is ending or ended, and not if it is a Bomb. During the victory
                    // fanfare, pieces carrying a power are spared. Every other Boov hit is
                    // highlighted.
                    if (objAsBoov.IsRainbow() &&
                        objAsBoov.Power == Powers.None &&
                        LevelManager.Instance.CurrentState != LevelManager.GameLogicStates.Ending &&
                        LevelManager.Instance.CurrentState != LevelManager.GameLogicStates.Ended && !(objAsBoov is Bomb))
                        continue;
                    else
                    {
                        if (objAsBoov.Power != Powers.None)
                        {
                            if (LevelManager.Instance.VictoryFanfareOn)
                            {
                                continue;
                            }
                        }
                        objAsBoov.SetHighlight(true);
                    }
                }

                // NOTE -- cascade damage over the power used delay
                float delay = Mathf.Lerp(0, _kPowerUsedCascadingDelay, i / (float)rays.Count);
                // Hit i of n waits 0.6 + 0.6 × i / n seconds: four hits land at 0.6, 0.75, 0.9 and
                // 1.05 s.
                obj.CachedDamageable.DelayedDamage(Damageable.DamageContext.Chained(boov.DamageContext, Damageable.DamageTypes.PowerBoovs, boov),
                                                _kPowerUsedCascadingDelay + delay,
                                                1);
            }
        }
    }
	
	public static void TriggerAreaDamage(Boov boov)
	{
	    var objectsToDamage = new List<LevelObject>();
		for (int i = 0; i < LevelManager.Instance.Objects.Count; i++)
		{
			LevelObject obj = LevelManager.Instance.Objects[i];
			
			// Only objects with a Damageable and positive HP are considered.
			if (obj.CachedDamageable != null && obj.CachedDamageable.HP > 0)
			{
				Boov objAsBoov = obj as Boov;
				bool inBombArea = boov.IsInBombArea(obj);
				
				if (objAsBoov != null)
				{					
					if (inBombArea)
					{
						// The same sparing rules as the lane sweep apply. A spared piece is
						// skipped before being added, so it takes no damage.
						if (objAsBoov.IsRainbow() &&
						    objAsBoov.Power == Powers.None &&
						    LevelManager.Instance.CurrentState != LevelManager.GameLogicStates.Ending &&
						    LevelManager.Instance.CurrentState != LevelManager.GameLogicStates.Ended && !(objAsBoov is Bomb))
							continue;
						else 
						{
							if (objAsBoov.Power != Powers.None)
							{
								if (LevelManager.Instance.VictoryFanfareOn)
								{
									continue;
								}
							}
							objAsBoov.SetHighlight(true);
						}
					}
					else
					{
					    // Boovs outside the area are pushed away with speed BombExplosionStrengh /
					    // distance: strength 10 at distance 2 adds 5 along the outward direction.
					    // Obstacles, lifted pieces, kinematic bodies and zero distances (an
					    // infinite modifier) are not pushed.
					    Vector2 distance = objAsBoov.CachedTransform.position - boov.CachedTransform.position;
						float forceModifier = (1f/distance.magnitude)*LevelManager.Instance.BombExplosionStrengh;

						if (objAsBoov.IsObstacle() == false && 
						    objAsBoov.State != Boov.StateLifted &&
						    objAsBoov.CachedRigidBody != null &&
						    objAsBoov.CachedRigidBody.isKinematic == false &&
							!float.IsInfinity(forceModifier))
                        {
                            objAsBoov.CachedRigidBody.velocity += forceModifier * distance.normalized;
                        }
					}
				}
				
				// NOTE -- finally check if we should blow up and add if true
				if (inBombArea)
				{
					objectsToDamage.Add(obj);
				}
			}
		}
		
		// NOTE -- cascade damage over the power used delay
		for (int i = 0; i < objectsToDamage.Count; i++)
		{
			// Object i of n waits 0.6 × i / n seconds: three objects land at 0, 0.2 and 0.4 s.
			float delay = Mathf.Lerp(0, _kPowerUsedCascadingDelay, i / (float)objectsToDamage.Count);
			objectsToDamage[i].CachedDamageable.DelayedDamage(Damageable.DamageContext.Chained(boov._damageContext, Damageable.DamageTypes.PowerBoovs, boov),
									delay,
									1);
		}
	}
	
	// checks if obj is within the bomb radius and not behind a ray blocker
	private bool IsInBombArea(LevelObject obj)
	{
		// The radius test is strict. The linecast runs from the other object to this piece, and
		// any collider on it that has BlockRays, including either end's own, sets the flag and
		// makes the result false.
		bool radiusCheck = Vector2.Distance(obj.CachedTransform.position, CachedTransform.position) < LevelManager.Instance.BombAreaRadius;
		bool isNotBlocked = false;
	
		if (radiusCheck)
		{
			RaycastHit2D[] results = Physics2D.LinecastAll(obj.CachedTransform.position, CachedTransform.position);
	
			for (int i = 0; i < results.Length && !isNotBlocked; ++i)
			{
				Collider2D col = results[i].collider;

				if (col != null
					&& col.GetComponent<BlockRays>() != null)
				{
					isNotBlocked = true;							
				}
			}
		}

		return radiusCheck && !isNotBlocked;
	}
	
	protected void RetrieveItem()
	{
		// Only Coin has a pickup effect, played 10 units toward the camera; Baby does nothing
		// here.
		switch (_item)
		{
		case Items.Coin:			
			FXHelper.Effect effect = FXHelper.Instance.GetOrCreateEffect("Coin");
			Vector3 pos = new Vector3(_cachedTransform.position.x, _cachedTransform.position.y, _cachedTransform.position.z - 10);
			FXHelper.Instance.PlayInstantEffect(effect, pos, Quaternion.identity);
			break;
		}
	}

	public void GetAllConnectedBoovs(ref List<Boov> allBoovsConnected)
	{
	    // Depth-first walk in which the list doubles as the visited set, so mutual links end: with
	    // A and B linked both ways, A adds itself and B, and B's walk then finds both already
	    // present.
	    if (!allBoovsConnected.Contains(this))
	    {
	        allBoovsConnected.Add(this);
	    }

	    for (int i = 0; i < LinkedBoovs.Count; ++i)
	    {
	        if (!allBoovsConnected.Contains(LinkedBoovs[i]))
	        {
                allBoovsConnected.Add(LinkedBoovs[i]);
	            LinkedBoovs[i].GetAllConnectedBoovs(ref allBoovsConnected);
	        }
	    }
	}
	
    public override float GetRadius()
    {
        // The radius scales with spawn scale, so it shrinks or grows with the piece's reference
        // size, not its current animated scale.
        return Radius * _spawnScale;
    }

    private string GetBombBoovExplosionEffectName()
    {
        // Bomb and lane explosions are named after Color, while XClear uses _lastColor.
        string lColorNameForEffects = Boov.GetColorNameForEffects(Color);
        return "BoovExplode_" + lColorNameForEffects;
    }
    
    private string GetLaneBoovExplosionEffectName()
    {
        string lColorNameForEffects = Boov.GetColorNameForEffects(Color);
        return "BoovExplode_" + lColorNameForEffects;	    
    }

    private string GetXBoovExplosionEffectName()
    {
        string lColorNameForEffects = Boov.GetColorNameForEffects(_lastColor);
        return "BoovExplode_" + lColorNameForEffects;
    }

	public bool MatchesColor(Boov.Colors color)
	{
		// A rainbow on either side matches anything: Red matches Rainbow, and a Rainbow piece
		// matches Blue.
		return color == _lastColor ||
				color == Colors.Rainbow ||
				_lastColor == Colors.Rainbow;
	}
	
	public virtual bool IsObstacle()
	{
		return false;
	}
	
	public virtual bool IsBomb()
	{
		return false;
	}
	
	public bool IsRainbow()
	{
		return (Color == Colors.Rainbow);
	}
	
	public bool WasRainbow()
	{
		return (_originalColor == Colors.Rainbow);
	}
	
	public void ResetColor()
	{
		// Does nothing until an original color has been captured.
		if (_originalColor != Colors.None)
		{
			Color = _originalColor;
		}
	}

    public virtual void UpdateSprite()
    {
        // The shared material is saved before the sprite switch and reassigned afterwards, so the
        // renderer keeps the material it had before SetSprite.
        var material = CachedSpriteRenderer.sharedMaterial;
        
        switch (_lastColor)
        {
        // The lit "On" variant is used when highlighted or lifted. Yellow and Orange use
        // color-blind sprites only when HomePlayerProfile.Instance exists and the setting is on,
        // and None shows the plain blue sprite.
        case Colors.Purple: _sprite.SetSprite(!_highlight && _currentState != StateLifted ? "Boov_purple" : "Boov_Purple_On"); break;
        case Colors.Red: _sprite.SetSprite(!_highlight && _currentState != StateLifted ? "Boov_red" : "Boov_Red_On"); break;
        case Colors.Green: _sprite.SetSprite(!_highlight && _currentState != StateLifted ? "Boov_green" : "Boov_Green_On"); break;
 		case Colors.Yellow: _sprite.SetSprite(!_highlight && _currentState != StateLifted ? (HomePlayerProfile.Instance != null && HomePlayerProfile.Settings.ColorBlindOn ? "Boov_white_color_blind" : "Boov_yellow") : (HomePlayerProfile.Instance != null && HomePlayerProfile.Settings.ColorBlindOn ? "Boov_white_color_blind_on" : "Boov_Yellow_On")); break;
        case Colors.Blue: _sprite.SetSprite(!_highlight && _currentState != StateLifted ? "Boov_blue" : "Boov_Blue_On"); break;
		case Colors.Orange: _sprite.SetSprite(!_highlight && _currentState != StateLifted ? (HomePlayerProfile.Instance != null && HomePlayerProfile.Settings.ColorBlindOn ? "Boov_Grey_color_blind" : "Boov_orange") : (HomePlayerProfile.Instance != null && HomePlayerProfile.Settings.ColorBlindOn ? "Boov_grey_color_blind_on" : "Boov_Orange_On")); break;
        case Colors.Pink: _sprite.SetSprite(!_highlight && _currentState != StateLifted ? "Boov_pink" : "Boov_Pink_On"); break;
        case Colors.DarkBlue: _sprite.SetSprite(!_highlight && _currentState != StateLifted ? "Boov_DarkBlue" : "Boov_DarkBlue_On"); break;
        case Colors.Rainbow: _sprite.SetSprite(!_highlight && _currentState != StateLifted ? "Boov_rainbow" : "Boov_Rainbow_On"); break;
        case Colors.None: _sprite.SetSprite(!_highlight && _currentState != StateLifted ? "Boov_blue" : "Boov_Blue_On"); break;
        }

        CachedSpriteRenderer.sharedMaterial = material;
    }

	private void SetItemSprite(string name)
	{
		// A null name hides the item object instead of setting a sprite.
		if (name == null)
		{
			ItemSpriteObject.SetActive(false);
		}
		else
		{
			ItemSpriteObject.SetActive(true);
			_itemSprite.SetSprite(name);
		}
	}
	
    protected void SetState(int newState)
    {
        // OnStateChange runs even when the new state equals the old one, and _stateTime always
        // restarts at 0.
        int previousState = _currentState;

        _currentState = newState;
        _stateTime = 0;

		OnStateChange(previousState, _currentState);
    }
	
	protected virtual void OnStateChange(int oldState, int newState)
	{			
		// Entering StateNormal clears the highlight and restores the original color, so every path
		// back to normal redraws the sprite.
		switch (newState)
		{
		case StateNormal:
			SetHighlight(false);
            ResetColor();
			break;
			
		case StateLifted:
			{
				// reset velocities
				CachedRigidBody.gravityScale = 0;
				// Lifting turns gravity off, gives a small random drift and spin, unlocks
				// rotation, moves the piece 120 units toward the camera and takes that spot as the
				// jitter anchor.
				CachedRigidBody.velocity = Random.insideUnitCircle * 0.25f;
                CachedRigidBody.AddTorque(Random.Range(-1f, 1f));
                CachedRigidBody.fixedAngle = false;

				// reset layer and z-depth position
                CachedGameObject.layer = 10;
			    _cachedTransform.localPosition += new Vector3(0, 0, -120);

			    _cachedLiftingPosition = _cachedTransform.localPosition;

                UpdateSprite();
			}
			break;
		
		case StateSelected:						
			break;
			
		case StateFoomping:
			{
                CachedRigidBody.isKinematic = false;
				_scalingRate = 0;
			}
			break;

		case StateAttackGorgShip:
			{
				// The coroutine drains the matching gorg list and finishes by recycling the piece.
				StartCoroutine(GoToGorgShip(_gorgsToAttack, TriggerOnAttackByBoovOnGorg));
			}
			break;

        case StateFeedGorgShip:
            {
                StartCoroutine(GoToGorgShip(_gorgsToFeed, TriggerOnPowerStealFromBoovOnGorg));
            }
            break;
		}
	}

    void TriggerOnAttackByBoovOnGorg(Gorg target)
    {
        target.OnAttackByBoov();
    }

    void TriggerOnPowerStealFromBoovOnGorg(Gorg target)
    {
        target.OnPowerStealFromBoov();
    }

    IEnumerator GoToGorgShip(List<Gorg> targets, System.Action<Gorg> toCallOnGorg)
    {
      EffectStop();

      // search for nearest gorg ship target
      Gorg targetGorg = null;
      // Picks the nearest gorg; the list must not be empty, since the position lookup below needs
      // a target.
      for (int i = 0; i < targets.Count; i++)
      {
        if (targetGorg == null || Vector3.Distance(targets[i].CachedTransform.position, CachedTransform.position) < 
            Vector3.Distance(targetGorg.CachedTransform.position, CachedTransform.position))
        {
          targetGorg = targets[i];
        }
      }
      
      // clean up gorg target list
      targets.Clear();

      // hold onto gorg position and compute vector from boov to gorg
      var gorgPosition = targetGorg.CachedTransform.position;
      // The direction is taken once, so a gorg moving later does not change the path.
      var directionToGorg = (gorgPosition - CachedTransform.position).normalized;

      CachedRigidBody.isKinematic = true;
			
			// positional states
			var originalLocalScale = CachedTransform.localScale;
      // The wind-up backs away from the gorg by two radii while growing to 1.5 ×, over half of
      // TimeBeforeBoovAttacksGorgShip: with 1 s, the wind-up lasts 0.5 s.
      var elapsedTime = 0f;

      // 1. Wind up boov to give a notification
      var timeForWindUp = LevelManager.Instance.TimeBeforeBoovAttacksGorgShip * 0.5f;
      var destinationScale = originalLocalScale * 1.5f;
      var destination = CachedTransform.position + -directionToGorg * GetRadius() * 2;
      CachedTransform.localPosition = new Vector3(
        CachedTransform.localPosition.x,
        CachedTransform.localPosition.y,
        gorgPosition.z - 100);
      destination = new Vector3(destination.x, destination.y, CachedTransform.position.z);
      while (elapsedTime < timeForWindUp)
      {
        CachedTransform.position = Vector3.Lerp(CachedTransform.position, destination, elapsedTime / timeForWindUp);
        CachedTransform.localScale = Vector3.Lerp(CachedTransform.localScale, destinationScale, elapsedTime / timeForWindUp);
        elapsedTime += Time.deltaTime;
        yield return null;
      }
      
      // 2. Attack toward gorg
      var scalingRate = 0f;
      // The clock runs 5 × faster against a limit 5 × larger, so the attack also lasts half of
      // TimeBeforeBoovAttacksGorgShip. The piece aims at a random point within 30% of the gorg's
      // radius and shrinks to 0.3.
      float scalingMultiplier = 5f;
      var timeForAttack = LevelManager.Instance.TimeBeforeBoovAttacksGorgShip * 0.5f * scalingMultiplier;
			destination = gorgPosition + targetGorg.GetRadius() * 0.3f * WUnityExtensions.ToVector3(Random.insideUnitCircle) - new Vector3(0, 0, 100);
      destinationScale = new Vector3(0.3f, 0.3f, 0.3f);
      while (scalingRate < timeForAttack)
      {
        CachedTransform.position = Vector3.Lerp(CachedTransform.position, destination, scalingRate / timeForAttack);
        CachedTransform.localScale = Vector3.Lerp(CachedTransform.localScale, destinationScale, scalingRate / timeForAttack);
        scalingRate += Time.deltaTime * scalingMultiplier;
        yield return null;
      }

      // recycle this boov
      CachedRigidBody.isKinematic = false;
      // Physics comes back on, the gorg is notified and the piece is recycled.
      toCallOnGorg(targetGorg);
      Recycle();
    }

    #region Events handling
    public virtual void OnLevelNewTurn()
	{
        // Inactive pooled pieces ignore the turn event.
        if (CachedGameObject.activeSelf == false)
            return;
		// handle power creation
		if (NextPower != Powers.None)
		{
			// Rainbow becomes the color and also the original color, so ResetColor keeps the
			// rainbow; any other pending power becomes the active Power. The gorg queues are
			// dropped in both cases.
			if (NextPower == Powers.Rainbow)
			{
				Color = Colors.Rainbow;
                _originalColor = Colors.Rainbow;
			}
            else
			{
				Power = NextPower;
			}
            _gorgsToFeed.Clear();
            _gorgsToAttack.Clear();
            NextPower = Powers.None;
			
			SetState(StateNormal);
        }
	}

    private void OnLevelStartCascading()
    {
        // Update then eases the sprite back to upright.
        IsCandidateRotating = false;
    }

	private void OnCollisionEnter2D(Collision2D collision) {
        // Contact sound only above y -10 and at a relative speed over 2 (squared magnitude over
        // 4), with volume speed / 5 clamped: speed 3 plays at 0.6, and 5 or more at full volume.
        if (_cachedTransform.position.y > -10) {
            Vector2 relativeVelocity = collision.relativeVelocity;
            if (relativeVelocity.sqrMagnitude > 4.0f) {
			    AudioController.Play("sfx_balloon_contact", Mathf.Clamp01(collision.relativeVelocity.magnitude/5));
            }
		}
	}
	#endregion

    public bool EffectPowerTileCreationStart(string name, System.Action initFunction = null)
    {
		// Returns false only when effects are disabled. The effect is parented to this piece and
		// played 5 units toward the camera, and the optional callback runs after EffectUpdate.
		if (!Boov.EffectEnabled)
		{
			return false;
		}
        if (!string.IsNullOrEmpty(name))
        {
            FXHelper.Effect effect = FXHelper.Instance.GetOrCreateEffect(name);
            effect.CachedTransform.parent = CachedTransform;
            FXHelper.Instance.PlayInstantEffect(effect, _cachedTransform.position + new Vector3(0, 0, -5), effect.CachedTransform.rotation);
        }

        EffectUpdate();

        if (initFunction != null)
        {
            initFunction();
        }

		return true;
    }

	public void EffectStart(params PowerEffectInfo[] effectInfos)
	{
		if (!Boov.EffectEnabled)
		{
            return;
        }

		// Attaching any effect puts the piece at local z -100, and EffectStop puts it back at 0
		// once nothing remains attached.
		_cachedTransform.localPosition = new Vector3(_cachedTransform.localPosition.x, _cachedTransform.localPosition.y, -100);
		
		foreach (PowerEffectInfo effectInfo in effectInfos)
		{
			FXHelper.Effect effect  = FXHelper.Instance.GetOrCreateEffect(effectInfo.EffectName);
			var VFX = effect.Fx.GetComponent<BoovCustomVFX>();
			// Effects with BoovCustomVFX are scaled and aimed but not played here. Other effects
			// are resized through VFXResizer when present and then played.
			if (VFX)
			{
				VFX.SetVFXScale(effectInfo.PreviewEffect ? 0.8f * this.SpawnScale : this.SpawnScale);
                VFX.SetVFXDirection(effectInfo.Power, false);
			}
            else
			{
				var resizer = effect.Fx.GetComponent<VFXResizer>();
				if (resizer)
				{
					resizer.SetVFXScale(SpawnScale);
				}
				effect.Fx.Play();
			}
			effectInfo.Effect = effect;
            effectInfo.CachedTransform = effect.CachedTransform;

            // Registering the effect lets EffectUpdate move it and EffectStop release it.
            _powerEffects.Add(effectInfo);
        }		
		EffectUpdate();
	}
	
	public void EffectUpdate()
	{
        if (_powerEffects.Count == 0 || !Boov.EffectEnabled)
        {
            return;
        }

        foreach (var effect in _powerEffects)
        {
            // Effects follow the piece's world position every frame; only flagged effects also
            // copy the sprite rotation.
            effect.CachedTransform.position = new Vector3(_cachedTransform.position.x, _cachedTransform.position.y, _cachedTransform.position.z);
			
			if (effect.MustFollowSpriteRotation)
			{
				effect.CachedTransform.rotation = _spriteTransform.rotation;
			}
        }

        if (_effectPowerTileCreationTransform != null)
        {
            _effectPowerTileCreationTransform.position = new Vector3(_cachedTransform.position.x, _cachedTransform.position.y, _cachedTransform.position.z);
        }
	}
    
    public void EffectPowerTileCreationStop()
    {
        // Stops and hands back the creation effect, then forgets it, so a second call does
        // nothing.
        if (_effectPowerTileCreation != null && _effectPowerTileCreation.Fx != null)
        {
            _effectPowerTileCreation.Fx.Stop();
			FXHelper.Instance.RecycleEffect(_effectPowerTileCreation);
			_effectPowerTileCreation = null;
			_effectPowerTileCreationTransform = null;
        }
    }
		
	public void EffectStop(string effectName = "", bool onKillBoov = false)
	{        
        // Returns without changes when FXHelper.Instance is null.
        if (FXHelper.Instance == null)
        {
            return;
        }

        // Walks backwards so RemoveAt does not skip entries. An empty name removes every
        // non-manual effect, or every effect when onKillBoov is true; a given name removes only
        // effects of that name, manual ones included.
        for (int i = _powerEffects.Count - 1; i >= 0; i--)
        {
            var effect = _powerEffects[i];
			bool areAllEffects = string.IsNullOrEmpty(effectName);
			if (areAllEffects && (onKillBoov || !effect.ManualDelete) ||
				effect.EffectName == effectName)
			{
				if (effect.Effect.Fx != null)
				{
					effect.Effect.Fx.Stop();
				}
				
				FXHelper.Instance.RecycleEffect(effect.Effect);

		        effect.CachedTransform = null;
		        effect.Effect = null;
				_powerEffects.RemoveAt(i);
			}
		}

        if (_powerEffects.Count == 0)
        {
            // Once nothing remains attached, the piece returns to local z 0, undoing the -100 set
            // by EffectStart.
            _cachedTransform.localPosition = new Vector3(_cachedTransform.localPosition.x, _cachedTransform.localPosition.y, 0);
        }
	}
    #endregion (Private Functions)
}
