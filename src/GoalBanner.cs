using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shown before play: the level's goals and, once the booster menu is unlocked, the three
/// pre-level boosters. Without boosters it closes by itself after TimeOut seconds; with them the
/// player closes it with a tap. Closing raises OnGoalBannerTimeOut, which starts the level.
/// </summary>
public class GoalBanner : View
{
	public event Action OnGoalBannerTimeOut = () => { };
	public event Action OnBoosterBought = () => { };

	public float TimeOut = 3f;
	public GoalContainer GoalContainer;
	public GameObject BoostersRoot;
	public GameObject BoosterTwoIcon;
	public BoxCollider Booster1Collider;
	public BoxCollider Booster3Collider;
	public List<GameObject> BoosterGO = new List<GameObject>();
	public List<GameObject> BackgroundObjects = new List<GameObject>();
	public List<Booster> Boosters = new List<Booster>();

	private bool _isClosable = true;
	private bool _closing;
	private bool _showsBoosters;
	private float _elapsedTime;
	private List<string> _startedPurchases = new List<string>();

	public bool IsClosable { get { return _isClosable; } set { _isClosable = value; } }

	/// <summary>
	/// A banner is built for each level, as its first booster follows the level's restriction.
	/// BoosterGO holds the three slots: time or moves, rainbows, then the power booster.
	/// </summary>
	void Awake()
	{
		Cached = false;

		if (BoosterGO.Count >= 3)
		{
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
	}

	public override void Init(ViewManager viewManager)
	{
		base.Init(viewManager);
		OnClosing += RaiseTimeOut;
	}

	protected override void OnShow()
	{
		_elapsedTime = 0f;
		_closing = false;

		GoalContainer.InGoalBanner = true;
		GoalContainer.Level = LevelManager.Instance.Level;

		_showsBoosters = Boosters.Count > 0 && (HomePlayerProfile.Boosters.IsBoosterMenuUnlocked() || LevelManager.Instance.FTUEComponent is UsingBooster);
		BoostersRoot.SetActive(_showsBoosters);
		if (_showsBoosters)
		{
			GameHUD.Instance.ShowTopElements(GameHUD.TopMenuState.Currency, false);
		}
	}

	void Update()
	{
		if (_closing || _showsBoosters || !_isClosable)
		{
			return;
		}

		_elapsedTime += Time.unscaledDeltaTime;
		if (_elapsedTime >= TimeOut)
		{
			Close();
		}
	}

	private void OnClick()
	{
		Close();
	}

	public override void Close()
	{
		if (!_isClosable || _closing)
		{
			return;
		}
		base.Close();
	}

	private void RaiseTimeOut(View view)
	{
		_closing = true;
		OnGoalBannerTimeOut();
	}

	public void HideBackgroundForFTUE()
	{
		for (int i = 0; i < BackgroundObjects.Count; i++)
		{
			BackgroundObjects[i].SetActive(false);
		}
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

	/// <summary>
	/// As in the booster menu: a bought booster is delivered at once and its button turned off;
	/// without enough coins the coin store opens.
	/// </summary>
	private void BuyBooster(int index)
	{
		if (index >= Boosters.Count || Boosters[index].Purchased)
		{
			return;
		}

		Booster booster = Boosters[index];
		if (!_startedPurchases.Contains(booster.PurchasableId))
		{
			_startedPurchases.Add(booster.PurchasableId);
			UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.PurchaseStartedEvent(booster.Purchasable));
		}

		if (PurchasesManager.Instance.Purchase(booster.Purchasable, 1, new PriceModifier[] { booster.PriceModifier }))
		{
			booster.Purchased = true;
			booster.GetComponent<Collider>().enabled = false;
			UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.BoosterUsedEvent(LevelManager.Instance.Level, booster.Id));
			OnBoosterBought();
		}
		else
		{
			ViewManager.Instance.ShowView("GetCoinsMenu", null);
		}
	}
}
