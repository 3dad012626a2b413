/*
 * Base for a shop booster tile whose subclasses supply Id, sprite name and quantity text. Awake
 * finds its parts by fixed child paths, so the prefab must contain them. It then shows the normal
 * state and either sets the booster sprite or hides the tile when the player has not unlocked the
 * booster. The price comes from the database purchasable matching Id, passed through the current
 * PriceModifier. Assigning PriceModifier redraws the price text.
 */
using UnityEngine;
using static PurchasablesData;

public abstract class Booster : MonoBehaviour
{
    public tk2dSprite SpriteIcon;

    public tk2dTextMesh CostText;
    public tk2dTextMesh QuantityTextMesh;

    public GameObject CoinIcon;
    public GameObject PriceButton;
    
    public GameObject NormalState;
    public GameObject BoughtState;

    private VirtualCurrencyPurchasable _cachedPurchasable = null;
	
	private PriceModifier _priceModifier = PriceModifier.Identity();

    private GameObject _cachedGameObject;
    private BoxCollider _cachedBoxCollider;

    public abstract string Id { get; }

    public abstract string SpriteName { get; }
    public abstract string QuantityText { get; }

    /// <summary>
    /// Overrides must call this base method, because UpdatePrice and SetIconLocked use the
    /// references it caches.
    /// </summary>
    public virtual void Awake()
    {
        SpriteIcon = gameObject.transform.GetComponentInChildren<tk2dSprite>();

        CostText = transform.FindChild("BottomPart/Normal/PriceText").gameObject.GetComponent<tk2dTextMesh>();
        
        PriceButton = transform.FindChild("BottomPart/SmallYellowButton").gameObject;
        CoinIcon = transform.FindChild("BottomPart/Normal/Coin").gameObject;

        NormalState = transform.FindChild("BottomPart/Normal").gameObject;
        BoughtState = transform.FindChild("BottomPart/Bought").gameObject;

        QuantityTextMesh = transform.FindChild("TopPart/QuantityText").gameObject.GetComponent<tk2dTextMesh>();

        _cachedGameObject = gameObject;
        _cachedBoxCollider = _cachedGameObject.GetComponent<BoxCollider>();

        QuantityTextMesh.text = QuantityText;
        QuantityTextMesh.Commit();

        NormalState.SetActive(true);
        BoughtState.SetActive(false);

        Purchased = false;

        // Runs after the collider and CostText are cached, since both calls depend on them.
        SetBoosterSprite();
        UpdatePrice();
    }

    public string PurchasableId
    {
        get { return Id; }
    }

    public bool Purchased
    {
        get; set;
    }
	
	public PriceModifier PriceModifier {
		get {
			return _priceModifier;
		}
		set {
			_priceModifier = value;
			UpdatePrice();
		}
	}

    public VirtualCurrencyPurchasable Purchasable
    {
        get
        {
            // The `as` cast yields null for a purchasable that is not a
            // VirtualCurrencyPurchasable; the cache then stays empty and the lookup repeats on the
            // next access.
            if (_cachedPurchasable == null)
            {
                _cachedPurchasable = (Database.Instance.PurchasablesData.GetPurchasableById(PurchasableId)) as VirtualCurrencyPurchasable;
            }

            return _cachedPurchasable;
        }
    }

    public int PurchasablePrice
    {
        // Reads the base price on each access and applies the modifier, so a new modifier or price
        // is reflected without recaching.
        get { return _priceModifier.Apply(Purchasable.Price); }
    }

    private void UpdatePrice()
    {
        var price = PurchasablePrice;
		
        // A modified price of zero shows the localized "Free" text instead of a number.
        CostText.text = PurchasablePrice != 0 ? price.ToString() : SellariaLocalization.Instance.GetValue("Free");
        CostText.Commit();
    }

    protected void SetBoosterSprite()
    {
        if (HomePlayerProfile.Boosters.IsBoosterUnlocked(Id))
        {
            SpriteIcon.SetSprite(SpriteName);
        }
        else
        {
            SetIconLocked();
        }
    }

    void SetIconLocked()
    {
        // The collider is turned off before the whole tile is deactivated.
        _cachedBoxCollider.enabled = false;
        gameObject.SetActive(false);
    }
}
