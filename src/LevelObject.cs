/*
 * Base component for level objects. It caches its transform, game object, physics body, collider
 * and optional Damageable, and counts damage processes in progress through the Damageable's begin
 * and end events. The base IsStable is true only while that count is zero. Awake fills the caches
 * and subscribes to the events. OnDestroy unsubscribes and notifies LevelManager, and Reset clears
 * the counter, the velocity and the Damageable's state so the object can be reused.
 */
using UnityEngine;

public class LevelObject : MonoBehaviour 
{
    protected Transform _cachedTransform;
    protected GameObject _cachedGameObject;
    protected Rigidbody2D _cachedRigidBody;
    protected Collider2D _cachedCollider2D;
    protected Damageable _cachedDamageable;

    /// <summary>
    /// OnDamageBegin adds one and OnDamageEnd takes one away. For example, two overlapping damage
    /// processes give 2, and the object is stable again only after both end events.
    /// </summary>
    protected int _damageProcessCount = 0;
    /// <summary>
    /// This flag is needed because a missing Damageable leaves the cached field null. A null check
    /// alone would repeat GetComponent on every access.
    /// </summary>
    private bool _damageableComponentCached = false;
    
    public float Radius = 0.5f;
    protected bool _isRecyclable = true;
    
    public virtual bool IsStable { get { return _damageProcessCount == 0; } }

    void OnDrawGizmos() 
    {
        if (_cachedRigidBody != null)
        {
            // Yellow marks an awake body and gray a sleeping one. Nothing is drawn until a
            // Rigidbody2D has been cached.
            Gizmos.color = _cachedRigidBody.IsAwake() ? Color.yellow : Color.gray;
            Gizmos.DrawWireSphere(transform.position, GetRadius());
        }
    }
    
    public Transform CachedTransform { 
        get {
            if(_cachedTransform == null) 
            {
                _cachedTransform = transform;
            }
            return _cachedTransform;
        }
    }

    public GameObject CachedGameObject { 
        get {
            if(_cachedGameObject == null) 
            {
                _cachedGameObject = gameObject;
            }
            return _cachedGameObject;
        }
    }

    public Rigidbody2D CachedRigidBody { 
        get {
            if(_cachedRigidBody == null) 
            {
                _cachedRigidBody = GetComponent<Rigidbody2D>();
            }
            return _cachedRigidBody;
        }
    }
    
    public Collider2D CachedCollider {
        get 
        {
            if(_cachedCollider2D == null)
            {
                _cachedCollider2D = GetComponent<Collider2D>();
            }
            return _cachedCollider2D;
        }
    }

    public Damageable CachedDamageable {
        get 
        {
            if(!_damageableComponentCached)
            {
                _cachedDamageable = gameObject.GetComponent<Damageable>();
                _damageableComponentCached = true;
            }
            return _cachedDamageable;
        }
    }
    public bool IsRecyclable { get{return _isRecyclable;} set{_isRecyclable = value;}}
    
    public int IndexInOtherObjectList { get; set; }
    public bool IsSpawnedAsOtherObject { get; set; }
    
    /// <summary>
    /// A subclass that overrides this without calling base leaves the damage events unsubscribed,
    /// and the caches then fill lazily through the properties.
    /// </summary>
    protected virtual void Awake()
    {
        _cachedTransform = transform;
        _cachedGameObject = gameObject;
        _cachedRigidBody = GetComponent<Rigidbody2D>();
        _cachedCollider2D = GetComponent<Collider2D>();
        _cachedDamageable = gameObject.GetComponent<Damageable>();
        _damageableComponentCached = true;

        IsSpawnedAsOtherObject = false;

        if(_cachedDamageable != null)
        {
            // OnDestroy removes these same two handlers.
            _cachedDamageable.OnDamageBegin += OnDamageBegin;
            _cachedDamageable.OnDamageEnd += OnDamageEnd;
        }
    }
    
    public void OnDamageBegin(Damageable.DamageContext context)
    {
        _damageProcessCount++;
    }

    public void OnDamageEnd(Damageable.DamageContext context)
    {
        _damageProcessCount--;
    }

    /*
      *  FOR BOOVS, ONDESTROY BEHAVIOR IS DEFINED IN BOOV CLASS TO MATCH RECYCLE BEHAVIOR
      *  TO IMPLEMENT IN SUBCLASSES WITH CAUTION: each Destroy method implementation should
      *  call base.Destroy
      */
    public virtual void OnDestroy()
    {
        // DESTROY UNREGISTER
        if(_cachedDamageable != null)
        {
            _cachedDamageable.OnDamageBegin -= OnDamageBegin;
            _cachedDamageable.OnDamageEnd -= OnDamageEnd;
        }
        
        // RESET GAME LOGIC
        if(LevelManager.Instance != null)
        {
            // The null check lets destruction proceed when no LevelManager instance exists.
            LevelManager.Instance.ObjectDestroyed(this);
        }
    }
    
    // DO NOT DELETE : POLYMORPHIC METHOD USED BY OTHER SCRIPTS THAT HANDLE
    // BOOVS AND LEVEL OBJECTS
    /*
     * TO IMPLEMENT IN SUBCLASSES WITH CAUTION: each Destroy method implementation should
     * call base.Destroy and add specific cleaning
     */
    public virtual void Destroy()
    {
        
    }
    
    public virtual void Reset()
    {
        _damageProcessCount = 0;
        // This reads the field, not the property, so velocity is cleared only if the body was
        // already cached.
        if(_cachedRigidBody != null)
        {
            _cachedRigidBody.velocity = Vector3.zero;
        }    
        
        if(CachedDamageable != null)
        {
            CachedDamageable.Reset();
        }
    }
    
    /// <summary>
    /// This is virtual, and OnDrawGizmos uses it for the gizmo size.
    /// </summary>
    public virtual float GetRadius()
    {
        return Radius;
    }
}
