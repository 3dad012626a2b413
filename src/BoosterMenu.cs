/*
 * Runs the pre-level booster store as a View with three booster slots. Awake attaches a Booster
 * component to each of the three BoosterGO objects: slot 0 becomes a TimeBooster or MoveBooster
 * depending on the level's restriction, slot 1 a RainbowBooster and slot 2 a BoovPowerBooster. On
 * show, the slots scale in along their curves while Close is blocked. A tap-triggered BuyBooster
 * goes through PurchasesManager: success marks the booster bought and lights its VFX, and failure
 * opens GetCoinsMenu. Closing resumes the level and restores the HUD and blur.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;

public class BoosterMenu : View
{
    public event Action OnBoosterBought = () =>
    {
    };

    public int TimeOut;
    public GameObject BoosterOneIcon;
    public GameObject BoosterTwoIcon;
    public GameObject BoosterThreeIcon;
    public BoxCollider Booster1Collider;
    public BoxCollider Booster2Collider;
    public BoxCollider Booster3Collider;
    public AnimationCurve Booster1ScaleCurve;
    public AnimationCurve Booster2ScaleCurve;
    public AnimationCurve Booster3ScaleCurve;
    public GameObject Booster1BoughtVFX;
    public GameObject Booster2BoughtVFX;
    public GameObject Booster3BoughtVFX;
    public List<GameObject> BackgroundObjects;

    private Booster _chosenBooster;
    private System.Diagnostics.Stopwatch _stopwatch;
    private bool _isClosable;
    private Transform _booster1Transform;
    private Transform _booster2Transform;
    private Transform _booster3Transform;
    /// <summary>
    /// Holds the PurchasableIds already logged as purchase-started. It is emptied in Init and
    /// Close, so each booster logs PurchaseStartedEvent at most once per visit.
    /// </summary>
    private List<string> _startedPurchases;

    public List<Booster> Boosters = new List<Booster>();
    public List<GameObject> BoosterGO = new List<GameObject>();

    public bool IsClosable { get { return _isClosable; } set { _isClosable = value; } }  

    public void ShowBackground()
    {
        if (BackgroundObjects == null)
        {
            return;
        }
        for (int i = 0; i < BackgroundObjects.Count; ++i)
        {
            BackgroundObjects[i].SetActive(true);
        }
    }

    public void HideBackground()
    {
        if (BackgroundObjects == null)
        {
            return;
        }
        for (int i = 0; i < BackgroundObjects.Count; ++i)
        {
            BackgroundObjects[i].SetActive(false);
        }
    }

    public override void Init(ViewManager menuManager)
    {
        base.Init(menuManager);
        // Clears the purchased flags so a reopened menu starts with nothing bought and no
        // bought-VFX showing.
        _startedPurchases = new List<string>();
        for (int i = 0; i < Boosters.Count; i++)
        {
            Boosters[i].Purchased = false;
        }
        HideVFX();
        ShowBackground();
    }
    
    void Awake()
    {
        _isClosable = true;

        // Requires BoosterGO to hold at least three objects. Index order fixes which curve, VFX
        // and collider field belongs to each slot.
        _booster1Transform = BoosterGO[0].transform;
        _booster2Transform = BoosterGO[1].transform;
        _booster3Transform = BoosterGO[2].transform;
        _stopwatch = new System.Diagnostics.Stopwatch();
        _stopwatch.Start();

        //Ok this is bad, but it is the only way without clonning the class
        if (LevelManager.Instance.Level.Restriction is TimeLimit)
        {
            Boosters.Add(BoosterGO[0].AddComponent<TimeBooster>());
        }
        else
        {
            Boosters.Add(BoosterGO[0].AddComponent<MoveBooster>());
        }
        Boosters.Add(BoosterGO[1].AddComponent<RainbowBooster>());
        Boosters.Add(BoosterGO[2].AddComponent<BoovPowerBooster>());
    }

    protected override void OnLostFocus()
    {
        base.OnLostFocus();
        HideVFX();
    }

    protected override void OnRecoverFocus()
    {
        base.OnRecoverFocus();
        // Re-applies the enlarged scale and bought-VFX that OnLostFocus hid, so bought boosters
        // stay marked after another view, such as GetCoinsMenu, closes.
        SetCurrentScaleState();
        for (int i = 0; i < Boosters.Count; i++)
        {
            if (Boosters[i].Purchased)
            {
                ActivateBoosterVFX(Boosters[i]);
            }
        }
    }

    private void HideVFX()
    {
        Booster1BoughtVFX.SetActive(false);
        Booster2BoughtVFX.SetActive(false);
        Booster3BoughtVFX.SetActive(false);
    }

    protected override void OnShow()
    {
        gameObject.SetActive(true);

        if (ViewManager.Instance != null)
        {
            ViewManager.Instance.EnableBlur = false;
        }
        
        GameHUD.Instance.ShowTopElements(GameHUD.TopMenuState.Currency, false);
        StartCoroutine(ShowElements());

        UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.StoreEnteredEvent(GetType().ToString()));
    }

    private IEnumerator ShowElements()
    {
        SetCollidersState(true);
        ShowPriceInfo(true);
        // Close is ignored while the intro animation runs. The earlier closable state is restored
        // only if it was true, so a lock set elsewhere stays.
        bool isClosablePreviousState = _isClosable;
        _isClosable = false;

        // All three slots animate over the time of the third curve's last key. Keys the first two
        // curves have beyond that time are never reached.
        var curveDuration = Booster3ScaleCurve.keys[Booster3ScaleCurve.length - 1].time;
        var animTime = 0f;
        var ratio = 0f;

     
        // Unscaled time keeps the animation running when the game's time scale is zero. For
        // example, with a last key at 0.5 s and 60 fps, this loop runs about 31 frames.
        while (animTime <= curveDuration)
        {
            animTime += Time.unscaledDeltaTime;
            
            _booster1Transform.localScale = new Vector3((Booster1ScaleCurve.Evaluate(animTime)), (Booster1ScaleCurve.Evaluate(animTime)), 1f);
            _booster2Transform.localScale = new Vector3((Booster2ScaleCurve.Evaluate(animTime)), (Booster2ScaleCurve.Evaluate(animTime)), 1f);
            _booster3Transform.localScale = new Vector3((Booster3ScaleCurve.Evaluate(animTime)), (Booster3ScaleCurve.Evaluate(animTime)), 1f);
            ratio += Time.unscaledDeltaTime / curveDuration;
            yield return null;
        }
        if (isClosablePreviousState)
        {
            _isClosable = true;
        }
    }

    public override void Close()
    {
        if (!_isClosable)
        {
            return;
        }

        HideVFX();
        // Forgets logged purchase starts, so the next visit reports them again.
        _startedPurchases = new List<string>();

        GameHUD.Instance.ShowTopElements(GameHUD.TopMenuState.Normal, false);
        base.Close();
        // Resumes the level, which stays paused while the store is open.
        LevelManager.Instance.Resume();

        if (ViewManager.Instance != null)
        {
            ViewManager.Instance.EnableBlur = true;
        }
    }

    private void ChooseBooster(int index)
    {
        // An out-of-range index leaves the previous choice in place.
        if (Boosters.Count == 0 || Boosters.Count <= index)
        {
            return;
        }
        _chosenBooster = Boosters[index];
    }

    void BuyBoosterOne()
    {
        BuyBooster(0);
    }

    void BuyBoosterTwo()
    {
        BuyBooster(1);
    }

    void BuyBoosterThree()
    {
        BuyBooster(2);
    }

    void BuyBooster(int index)
    {
        ChooseBooster(index);
        // Logs the start only on the first tap per booster. It logs even when the purchase then
        // fails for lack of coins.
        if (!_startedPurchases.Contains(_chosenBooster.PurchasableId))
        {
            _startedPurchases.Add(_chosenBooster.PurchasableId);
            UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.PurchaseStartedEvent(_chosenBooster.Purchasable));
        }
        BuyBooster();

        // Auto-closes only when every slot has its configured collider disabled or its object
        // inactive, meaning nothing is left to buy.
        if (!Booster1Collider.enabled || !_booster1Transform.gameObject.activeSelf)
        {
            if (!Booster2Collider.enabled || !_booster2Transform.gameObject.activeSelf)
            {
                if (!Booster3Collider.enabled || !_booster3Transform.gameObject.activeSelf)
                {
                    StartCoroutine(CloseAfterDelay());
                }
            }
        }
    }

    private void BuyBooster()
    {
        // The booster's own PriceModifier goes with the purchase. On success, disabling the
        // booster's collider stops it being bought twice.
        if (PurchasesManager.Instance.Purchase(_chosenBooster.Purchasable, 1, new PriceModifier[] { _chosenBooster.PriceModifier }))
        {
            _chosenBooster.Purchased = true;
            _chosenBooster.GetComponent<Collider>().enabled = false;
            UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.BoosterUsedEvent(LevelManager.Instance.Level, _chosenBooster.Id));
            if (OnBoosterBought != null)
            {
                OnBoosterBought();
            }
            ActivateBoosterVFX(_chosenBooster);
        }
        else
        {
            // A failed purchase is treated as lacking coins and sends the player to the coin
            // store, while this menu stays open underneath.
            ViewManager.Instance.ShowView("GetCoinsMenu", null);
        }
    }

    private void ActivateBoosterVFX(Booster booster)
    {
        if (booster == null)
        {
            return;
        }
        // Maps a booster to its VFX by reference against the first three list entries. Any other
        // booster gets no effect.
        if (booster == Boosters[0])
        {
            Booster1BoughtVFX.SetActive(true);
        }
        else if (booster == Boosters[1])
        {
            Booster2BoughtVFX.SetActive(true);
        }
        else if (booster == Boosters[2])
        {
            Booster3BoughtVFX.SetActive(true);
        }
    }

    private IEnumerator CloseAfterDelay()
    {
        // Blocks other Close calls during the 0.6 s wait, measured in unscaled time. The flag is
        // then set back so the final Close is not refused.
        _isClosable = false;
        float elapsedTime = 0f;
        while (elapsedTime < 0.6f)
        {
            elapsedTime += Time.unscaledDeltaTime;
            yield return null;
        }
        _isClosable = true;
        Close();
    }

    /// <summary>
    /// Each BoosterGO must carry a Booster component, and that component's object must have a
    /// Collider, or these loops throw.
    /// </summary>
    private void SetCollidersState(bool state)
    {
        foreach (var go in BoosterGO)
        {
            var booster = go.GetComponent<Booster>();
            booster.GetComponent<Collider>().enabled = state;
        }
    }

    private void ShowPriceInfo(bool state)
    {
        foreach (var go in BoosterGO)
        {
            var booster = go.GetComponent<Booster>();
            booster.CostText.gameObject.SetActive(state);
            booster.CoinIcon.SetActive(state);
        }
    }

    private void SetCurrentScaleState()
    {
        foreach (var go in BoosterGO)
        {
            var booster = go.GetComponent<Booster>();
            if (booster.Purchased)
            {
                // Bought boosters are held at 1.3 on all axes, while the intro animation sets z to
                // 1.
                booster.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
            }
        }
    }
}
