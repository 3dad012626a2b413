using UnityEngine;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// Controller for objects that can take damage from an outside source.
/// Should be a simple low-level generic damage model, will leave highly unique/abnormal damagers to be customized in their respective scripts
/// </summary>
public class Damageable : MonoBehaviour
{
    //Damage calculation lookup table
    public DamageTable DamageTable;
    public tk2dUIProgressBar HPBar;

    //this is private because most things shouldn't need to know or irrelevant information
    private int _currentHp;

    //the hp total to start off this entity with
    public int TotalHP = 1;
    //the current remaining hp of this entity
    public int HP { get { return _currentHp; } }
    //current remaining as percentage
    public float RemainingHPRatio { get { return (float) _currentHp / TotalHP; } }

    /// <summary>
    /// This context is sent to the various delegate events.
    /// Contains the type of damage, and anything it's referred from (for example the target location on a powerup, or an entity it was interacting/triggered off of).
    /// </summary>
    public class DamageContext
    {
        private object _damager;
        private DamageTypes _damageType;
        /// <summary>
        /// An initial context counts its own type once and sits at index 0 with no previous
        /// context.
        /// </summary>
        protected DamageContext(DamageTypes type, object damager)
        {
            _cumulativeTypesInChain = new Dictionary<DamageTypes, int>();
            _damageType = type;
            _damager = damager;
            _cumulativeTypesInChain[type] = 1;
        }
        protected DamageContext(DamageContext previousContext, DamageTypes type, object damager)
        {
            _damageType = type;
            _damager = damager;
            if (previousContext != null)
            {
                // The counts are copied so each context in a chain keeps its own tally, and adding
                // this hit never changes the earlier context. For example, Match, then PowerUps,
                // then Match gives Match 2, PowerUps 1, index 2.
                _cumulativeTypesInChain = new Dictionary<DamageTypes, int>(previousContext._cumulativeTypesInChain);
                _previousContextInChain = previousContext;
                _indexInChain = previousContext.IndexInChain + 1;
            }
            else
            {
                // A null previous context starts a fresh chain at index 0, the same as Initial.
                _cumulativeTypesInChain = new Dictionary<DamageTypes, int>();
            }
            if (_cumulativeTypesInChain.ContainsKey(type))
            {
            	_cumulativeTypesInChain[type] = _cumulativeTypesInChain[type] + 1;
            }
            else
            {
            	_cumulativeTypesInChain[type] = 1;
            }
        }

		public object Damager { get { return _damager; } }
		private DamageContext _previousContextInChain;
		public DamageContext PreviousContextInChain { get { return _previousContextInChain; } }
		private int _indexInChain = 0;
		public int IndexInChain { get { return _indexInChain; } }
		public DamageTypes DamageType { get { return _damageType; } }

        public static DamageContext Initial(DamageTypes type, object damager)
        {
            return new DamageContext(type, damager);
        }

        public static DamageContext Chained(DamageContext previousContext, DamageTypes type, object damager)
        {
            return new DamageContext(previousContext, type, damager);
        }

        private Dictionary<DamageTypes, int> _cumulativeTypesInChain = new Dictionary<DamageTypes, int>();
        
        public int GetDamageTypeCountInChain(DamageTypes type)
        {
            int count = 0;
            Dictionary<DamageTypes, int> dict = _cumulativeTypesInChain;
            if (dict != null)
            {
                dict.TryGetValue(type, out count);
            }
            return count;
        }
    }
    
    public enum DamageTypes
    {
        Match,
        SideMatch,
        PowerBoovs,
        PowerUps,
        BoovMove,
        DeliveryLine,
        Effect
    }

    /// <summary>
    /// HP starts at TotalHP each time the component wakes. A bar value of 1 means full.
    /// </summary>
    private void Awake()
    {
        _currentHp = TotalHP;
        if (HPBar != null)
        {
            HPBar.Value = 1;
        }
    }


	#region Event definitions

	//some events from Damageable model

	//Damage has begun to be applied.
	public event System.Action<DamageContext> OnDamageBegin = delegate { };
	//Damage has been committed and changed the HP.
	public event System.Action<DamageContext, int,int> OnDamaged = delegate { };

	//Seperate event for when this entity is completely reduced to 0 HP
	public event System.Action<DamageContext> OnDestruction = delegate { };

	//Fires after the damage has been applied. The last event for a given damage context.
	public event System.Action<DamageContext> OnDamageEnd = delegate { };

	#endregion Event definitions



    public void Damage(DamageContext context,
                             float multiplier = 1f)
    {
        // A disabled component or a missing table ignores the hit entirely, and no events fire.
        if (!enabled)
        {
            return;
        }
        if (DamageTable == null)
        {
            return;
        }

        if (OnDamageBegin != null)
        {
            OnDamageBegin(context);
        }

        ApplyDamage(context, multiplier);

        if (OnDamageEnd != null)
        {
            OnDamageEnd(context);
        }
    }

    public void Heal(int HealPoints)
    {
        // The result is capped at TotalHP. No events fire, and Heal(0) does nothing.
        int updatedHP = _currentHp + HealPoints;
        if (updatedHP != _currentHp)
        {
            _currentHp = updatedHP <= TotalHP ? updatedHP : TotalHP;

            if (HPBar != null)
            {
                HPBar.Value = (float) _currentHp / TotalHP;
            }
        }
     }

    /// <summary>
    /// Applies the damage after the given delay
    /// </summary>
    /// <param name="context"></param>
    /// <param name="multiplier"></param>
    /// <param name="delay"></param>
    public void DelayedDamage(DamageContext context,
                              float delay,
                              float multiplier = 1f)
    {
        if (!enabled)
        {
            return;
        }
        if (DamageTable == null)
        {
            return;
        }

        // Begin fires now, but the HP change and End wait for the delay, so listeners see a gap
        // between them.
        if (OnDamageBegin != null)
        {
            OnDamageBegin(context);
        }
        
        StartCoroutine(DelayedDamageCoroutine(context, delay, multiplier));
    }
    
    private IEnumerator DelayedDamageCoroutine(DamageContext context, float delay, float multiplier)
    {
        yield return new WaitForSeconds(delay);
        ApplyDamage(context, multiplier);
        
        if (OnDamageEnd != null)
        {
            OnDamageEnd(context);
        }
		
		yield break;
    }
    
	//HP and damage functions

	private void ApplyDamage(DamageContext context, float multiplier)
	{
		//get the intended damage
		DamageTable.DamageTableItem item = DamageTable.GetDamageTableItem(context.DamageType);
		// The multiplier scales the base before flooring and clamping. For example, base 10 × 0.25
		// = 2.5 floors to 2 and is then raised to Min if Min is higher. Min still applies with a
		// multiplier of 0.
		int totalDamage = Mathf.Clamp(Mathf.FloorToInt(item.BaseValue * multiplier), item.Min, item.Max);
        // HP is floored at 0. If the damage comes to 0, HP is unchanged and UpdateHP fires
        // nothing.
        UpdateHP(context, Mathf.Max(0, HP - totalDamage));
	}



    private void UpdateHP(DamageContext context, int newHPValue)
    {
        int oldHPValue = _currentHp;
        // Events fire only on a real change, so a hit on a piece already at 0 raises neither
        // OnDamaged nor OnDestruction again.
        if (newHPValue != _currentHp)
        {
            _currentHp = newHPValue;
            if (HPBar != null)
            {
                HPBar.Value = (float) _currentHp / TotalHP;
            }

            // This null check matters because OnDestroy clears this event.
            if (OnDamaged != null)
            {
                OnDamaged(context, oldHPValue, _currentHp);
            }

            if (_currentHp <= 0)
            {
                if(OnDestruction != null)
                {
                    OnDestruction(context);
                }
            }

        }
    }



	public void OnDestroy()
	{
        OnDamaged = null;
        OnDestruction = null;
	}

    /// <summary>
    /// Function to enable a revive mechanic on this entity and fully restore its HP, reset its HP bar, etc
    /// </summary>
    public void Reset()
    {
        // Restores full HP and the bar without firing any events.
        _currentHp = TotalHP;
        if (HPBar != null)
        {
            HPBar.Value = 1;
        }
    }
}
