using UnityEngine;

/// <summary>
/// Class for the object to be delivered.
/// 
/// Extends the level object.
/// </summary>
public class ObjectDelivery : LevelObject
{
    /// <summary>
    /// Describes the possible states of an object that has to be delivered.
    /// </summary>
    public enum State
    {
        Normal,
        Lifting,
        GoingToGoal
    }

    #region Public Members

    /// <summary>
    /// Flag for whether this delivery object is preplaced in the level.
    /// </summary>
    public bool Preplaced;

    /// <summary>
    /// Object that represents a bubble.
    /// </summary>
    public GameObject Bubble;

    /// <summary>
    /// Flag of whether the object has to be delivered down.
    /// </summary>
    public bool DeliverDown;
    #endregion  // Public Members

    #region Private Members

    /// <summary>
    /// Flag for whether this object is currently stable or not.
    /// </summary>
    private bool _isStable = true;

    /// <summary>
    /// Current state of an object that has to be delivered.
    /// </summary>
    private State _currentState;

    /// <summary>
    /// The scale size you wish to reach.
    /// </summary>
    private Vector3 _targetScaleSize = new Vector3(60, 60, 60);

    /// <summary>
    /// Rate at which the object gets to be scaled.
    /// </summary>
    private float _scalingRate;

    /// <summary>
    /// Stored position for reference later on.
    /// <para> This is the position where this object has to go.</para>
    /// </summary>
    private Vector3 _goalPosition;

    /// <summary>
    /// Cached transform of the object.
    /// </summary>
    private Transform _bubbleCachedTransform;

    /// <summary>
    /// Custom Object to represent an object which must be delivered.
    /// </summary>
    private GameObject _customObject;

    /// <summary>
    /// Cached transform of the custom object.
    /// </summary>
    private Transform _customObjectCachedTransform;

    /// <summary>
    /// A cached reference for the bubble particle effect.
    /// </summary>
    private FXHelper.Effect _bubbleFX;

    /// <summary>
    /// Cached starting scale of the object.
    /// </summary>
    private Vector3 _goalStartScale;

    /// <summary>
    /// Cached reference to the character for adding a customobject.
    /// </summary>
    private Character _cachedCharacter;
    #endregion //Private Members

    #region Getters & Setters

    public override bool IsStable
    {
        get
        {
            return _isStable;
        }
    }
    #endregion //Getters & Setters

    #region Protected Functions

    /// <summary>
    /// Base awake function of this object.
    /// <remarks>Instantiate everything here.</remarks>
    /// </summary>
    protected override void Awake()
    {
        // Base setup runs first so the cached transform, rigidbody and damageable used below are
        // assigned.
        base.Awake();

        _cachedCharacter = LevelManager.Instance.CurrentCharacter;
        // Destruction does not remove this object; it switches to the bubble lift. The handler
        // unsubscribes itself, so it fires once per Awake.
        CachedDamageable.OnDestruction += GoInBubble;

		// Deliver-down objects skip the character-specific model and use their own model below.
		if (_cachedCharacter != null && !this.DeliverDown)
        {
            // Check for character information to provide the corresponding 
            // object to be delivered.
			switch (_cachedCharacter.name)
			{
			// The switch compares the character's GameObject name, so a renamed character falls
			// through to the default model.
			case "Oh":
                _customObject = GameObject.Instantiate(Resources.Load<GameObject>("FromModels/LevelObjects/Delivery/OilBottle"));
                SetCustomObject("OilBottle");
                break;
			case "Smek":
                _customObject = GameObject.Instantiate(Resources.Load<GameObject>("FromModels/LevelObjects/Delivery/Football"));
                SetCustomObject("Football");
                break;
			case "Tip":
                _customObject = GameObject.Instantiate(Resources.Load<GameObject>("FromModels/LevelObjects/Delivery/Butterfly"));
                SetCustomObject("Butterfly");
                break;
			case "Lucy":
                _customObject = GameObject.Instantiate(Resources.Load<GameObject>("FromModels/LevelObjects/Delivery/Flowers"));
                SetCustomObject("Flowers");
                break;
			case "Pig":
                _customObject = GameObject.Instantiate(Resources.Load<GameObject>("FromModels/LevelObjects/Delivery/Catfood"));
                SetCustomObject("Catfood");
                break;
			default:
                _customObject = GameObject.Instantiate(Resources.Load<GameObject>("FromModels/LevelObjects/Delivery/OilBottle"));
                SetCustomObject("OilBottle");
                break;
			}
        }

        if (this.DeliverDown)
        {
            // SetCustomObject expects this prefab to carry a DeliverDown component and hands it
            // this object's rigidbody.
            _customObject = GameObject.Instantiate(Resources.Load<GameObject>("FromModels/LevelObjects/Delivery/DeliverDownObject"));
            SetCustomObject("DeliverDownObject");
        }

        // Cache the bubble's transform.
        _bubbleCachedTransform = Bubble.transform;
        // Turn the bubble off for now.
        Bubble.SetActive(false);
    }

    private void OnEnable()
    {
        if (DeliverDown)
        {
            // Each enable adds a fresh DeliverDown component, and OnDisable destroys it, so enable
            // and disable must stay paired.
            CachedGameObject.AddComponent<DeliverDown>();
        }
    }

    private void OnDisable()
    {
        DeliverDown deliverDown = CachedGameObject.GetComponent<DeliverDown>();

        if (DeliverDown && deliverDown != null)
        {
            Destroy(deliverDown);
        }
    }

    /// <summary>
    /// Parents the spawned model under this object at its origin and gives it the exact name passed
    /// in.
    /// </summary>
    private void SetCustomObject(string name) 
    {
        // Names of the custom object and the correct game object must be the same!
        _customObject.name = name;
        // The model moves and scales with this object from here on because it is parented to the
        // cached transform.
        _customObjectCachedTransform = _customObject.transform;
        _customObjectCachedTransform.parent = _cachedTransform;
        _customObjectCachedTransform.localPosition = Vector3.zero;

        if (DeliverDown)
        {
            _customObject.GetComponent<DeliverDown>().RigidBody = CachedRigidBody;
        }
    }

    private void Update()
    {
        // Normal watches stability, Lifting scales up in place, and GoingToGoal flies to the goal
        // icon.
        switch (_currentState)
        {
            case State.Normal:
                // Determine whether this object is stable.
                _isStable = CachedRigidBody.velocity.y < LevelManager.Instance.DeliveryStabilityThreshold;
                break;
            case State.Lifting:
                // The lerp factor grows with time, so the lift takes about 0.6 seconds at any
                // frame rate before the next phase.
                _scalingRate += Time.deltaTime * 1f;
                // Lerp toward 125% of the normalised start scale, as a swell before the flight.
                _cachedTransform.localScale = Vector3.Lerp(_cachedTransform.localScale, 1.25f * _goalStartScale, _scalingRate);

                if (_scalingRate >= 0.6f)
                {
                    // Override the previous scaling rate. we want to lerp 0-1 now
                    _scalingRate = 0f;
                    SetState(State.GoingToGoal);

                    // Keep the object 100 units in front of the goal icon in z while it travels,
                    // so it draws over the UI.
                    _cachedTransform.position = new Vector3(_cachedTransform.position.x,
                                                            _cachedTransform.position.y,
                                                            _goalPosition.z - 100f);
                }
      
                break;
            case State.GoingToGoal:
                // The factor grows by 0.6 per second, reaching 1 after about 1.7 seconds. Because
                // each frame lerps from the current position, the object eases in.
                _scalingRate += Time.deltaTime * 0.6f;
                _cachedTransform.position = Vector3.Lerp(_cachedTransform.position,
                                                         _goalPosition,
                                                         _scalingRate);
                // Scale moves toward _targetScaleSize, which the Lifting state sets to 15.
                _cachedTransform.localScale = Vector3.Lerp(_cachedTransform.localScale,
                                                           _targetScaleSize,
                                                           _scalingRate);

                // If the delivery object has arrived on the goal position,
                // all we have to do is recycle it and register an obstacle match.
                if (VectorsApproximatelyEqual(_cachedTransform.position, _goalPosition))
                {
                    // Report stable again before recycling so the level does not wait on this
                    // object.
                    _isStable = true;
                    LevelManager.Instance.RegisterObstacleMatch(GetType().ToString());
                    LevelManager.Instance.RecycleObject(this);

                    if (_cachedCharacter != null)
                    {
                        _cachedCharacter.PlayExcited();
                    }

                    // Returning to Normal lets a recycled instance start from a clean state.
                    SetState(State.Normal);
                }

            break;
        }
    }

    /// <summary>
    /// Approximately equal function for vectors.
    /// </summary>
    /// <param name="vectorOne">Vector that is being compared with the other one.</param>
    /// <param name="vectorTwo">Vector that is being compared with the other one.</param>
    /// <returns>True or false on whether it's almost identical.</returns>
    private bool VectorsApproximatelyEqual(Vector3 vectorOne, Vector3 vectorTwo)
    {
        // The tolerance is relative: 0.1% of the first vector's length. For a goal near (100, 50,
        // 0) that is about 0.11 units. Near the world origin it shrinks toward zero.
        float accuracy = 0.001f;
        Vector3 diff = vectorOne - vectorTwo;

        return diff.sqrMagnitude <= (vectorOne * accuracy).sqrMagnitude;
    }

    /// <summary>
    /// Setter for changing the state of the enum.
    /// <para>Used in order to change the state.</para>
    /// </summary>
    /// <param name="newState">New state to be set.</param>
    private void SetState(State newState)
    {
        State oldState = _currentState;
        _currentState = newState;

        OnStateChange(oldState, _currentState);
    }

    /// <summary>
    /// Called when the state of the delivery object changes.
    /// </summary>
    /// <param name="oldState">Old state of the object.</param>
    /// <param name="newState">New state of the object.</param>
    private void OnStateChange(State oldState, State newState)
    {
        switch (newState)
        {
            case State.Normal:
                break;
            // Entered from GoInBubble when the object is destroyed on a delivery line.
            case State.Lifting:
                // Spawn the appear FX
                _bubbleFX = FXHelper.Instance.GetOrCreateEffect("FX_ObjectAppearInBubble", false);
                // The effect is placed 10 units in front of the bubble in z so it draws over it.
                FXHelper.Instance.PlayInstantEffect(_bubbleFX, new Vector3(_bubbleCachedTransform.position.x, _bubbleCachedTransform.position.y, _bubbleCachedTransform.position.z - 10), Quaternion.identity, null);

                // Turn instability ON
                _isStable = false;
                // Turn the bubble ON
                Bubble.SetActive(true);
                // Scale it (depending on the size of the new bubble) so
                // that it is the same size as before
                _bubbleCachedTransform.localScale = new Vector3(2.5f, 2.5f, 2.5f);

                // The flight ends at scale 15, not the field default of 60.
                _targetScaleSize = new Vector3(15, 15, 15);
                // Turn physics OFF
                _cachedRigidBody.isKinematic = true;

                // Delivery object rises to the new position
                // Goal is always on the left-hand side
                // so there is no need to alter positions
                
                // Set the new goal position.
                var screenPos = LevelManager.Instance.GameCamera.WorldToScreenPoint(_cachedTransform.position);
                var uiPos = LevelManager.Instance.UICamera.ScreenToWorldPoint(screenPos);

                // Dividing by the world scale removes parent scaling. For example, local 2 under
                // world 4 gives 0.5, so world scale ends up about 1 on the UI side.
                _goalStartScale = _cachedTransform.localScale / _cachedTransform.lossyScale.x;
                _cachedTransform.localScale = _goalStartScale;

                var goalPos = LevelManager.Instance.GoalContainer.GetGoalUIForObjectDelivery().GetIconPosition();
                var textPos = LevelManager.Instance.GoalContainer.GetGoalUIForObjectDelivery().CompletionTextMesh.transform.position;

                _cachedTransform.position = new Vector3(uiPos.x,
                                                        uiPos.y,
                                                        goalPos.z - 100f);
                                                        
                // The UI layer is set on every child so the UI camera renders the whole object
                // during the flight.
                SetObjectLayer(LayerMask.NameToLayer("UI"));

                // The goal z sits halfway between the icon and its completion text, measured from
                // the icon.
                _goalPosition = new Vector3(goalPos.x,
                                            goalPos.y,
                                            goalPos.z - (0.5f * (goalPos - textPos)).z);
                break;
        }
    }

    /// <summary>
    /// Function for setting this object and its childrens' layer.
    /// </summary>
    /// <param name="layer">Layerint that it has to be set to.</param>
    private void SetObjectLayer(int layer)
    {
        // Set the parent's layer
        CachedGameObject.layer = layer;

        // Set all children's layer as well.
        Transform[] childrenTransforms = CachedGameObject.GetComponentsInChildren<Transform>(true);

        // Includes inactive children, so the Bubble and the custom model switch layers too.
        foreach (Transform childTransf in childrenTransforms)
            childTransf.gameObject.layer = layer;
    }
    #endregion //Protected Functions

    #region Collision

    /// <summary>
    /// On trigger enter.
    /// <para> Used when the object enters a trigger. </para>
    /// </summary>
    /// <param name="coll">Collider that was entered.</param>
    private void OnTriggerEnter2D(Collider2D coll)
    {
        // If the object is within a delivery line,
        // destroy it and trigger the delivery animation
        if (coll.gameObject.tag == "DeliveryLine")
        {
            DeliveryLine deliveryLine = coll.GetComponent<DeliveryLine>();

            // Reset lines only return the object to its spawn point while the victory fanfare is
            // off.
            if (deliveryLine.IsResetLine && !LevelManager.Instance.VictoryFanfareOn)
            {
                Reset();
            }
            else if (deliveryLine.CanReceiveObject())
            {
                // Full damage triggers destruction, and through OnDestruction the bubble lift.
                CachedDamageable.Damage(Damageable.DamageContext.Initial(Damageable.DamageTypes.DeliveryLine, coll.gameObject), 1f);
                deliveryLine.ObjectReceived();
            }
        }
    }
    #endregion //Collision

    #region Delegates

    /// <summary>
    /// Function that is called when the object is destroyed.
    /// </summary>
    /// <param name="context">Context of the damageable.</param>
    private void GoInBubble(Damageable.DamageContext context)
    {
        // Remove it from the event
        CachedDamageable.OnDestruction -= GoInBubble;

        SetState(State.Lifting);
        // A replacement piece is spawned as soon as the delivery starts lifting.
        LevelManager.Instance.SpawnBoov(false);
    }
    #endregion //Delegates
    
    #region LevelObject Override Functions
    
    public override void Reset()
    {
        base.Reset();

        // Fixed respawn point used by reset lines.
        CachedTransform.position = new Vector3(3.25f, -13f, 201f);
    }
    #endregion //LevelObject Override Functions
}
