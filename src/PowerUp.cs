using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A power-up button of the level HUD. A tap (the tk2d OnClick message) activates it when a charge
/// is left and deactivates it when active; the subclass uses it and calls OnPowerUpUsed, which
/// spends a charge and cools the button down for CoolDownInSeconds. With no charge left, an
/// unlocked power-up offers the recharge popup.
/// </summary>
public abstract class PowerUp : MonoBehaviour
{
	public enum PowerUpStates
	{
		Available,
		Activated,
		Cooldown
	}

	public event Action OnUsed = () => { };

	public float CoolDownInSeconds = 5f;
	public tk2dSprite Icon;
	public tk2dTextMesh CountText;

	protected PowerUpStates _currentState = PowerUpStates.Available;

	private Transform _cachedTransform;
	private float _cooldownTimeLeft;
	private int _countBeforeRecharge;

	public PowerUpStates CurrentState { get { return _currentState; } }
	public bool HasFinishDeactivation { get; private set; }
	public Vector3 InitialPosition { get; private set; }

	/// <summary>
	/// The class name, which is also the power-up's id in the profile and the purchasables.
	/// </summary>
	public string Id { get { return GetType().ToString(); } }

	public string ActivationMessage
	{
		get { return SellariaLocalization.Instance.GetValue("UnlockSystem_PowerUpDescription" + Id); }
	}

	public Transform CachedTransform
	{
		get
		{
			if (_cachedTransform == null)
			{
				_cachedTransform = transform;
			}
			return _cachedTransform;
		}
	}

	/// <summary>
	/// Only the stocked power-ups have a per-level (ephemeral) count in LevelManager.
	/// </summary>
	protected virtual bool HasEphemeralCount { get { return false; } }

	/// <summary>
	/// Tutorial charges, then charges granted during the level, then the player's stock.
	/// </summary>
	public int Count
	{
		get
		{
			int count = HomePlayerProfile.Powerup.GetPowerUpFTUECount(Id) + HomePlayerProfile.Powerup.GetPowerUpCount(Id);
			if (HasEphemeralCount)
			{
				count += LevelManager.Instance.GetEphemeralPowerUpCount(Id);
			}
			return count;
		}
	}

	protected virtual void Awake()
	{
		InitialPosition = CachedTransform.localPosition;
		HasFinishDeactivation = true;
	}

	protected virtual void Update()
	{
		if (_currentState == PowerUpStates.Cooldown)
		{
			_cooldownTimeLeft -= Time.deltaTime;
			if (_cooldownTimeLeft <= 0f)
			{
				SetState(PowerUpStates.Available);
			}
		}

		if (CountText != null)
		{
			string count = Count.ToString();
			if (CountText.text != count)
			{
				CountText.text = count;
				CountText.Commit();
			}
		}
	}

	/// <summary>
	/// Whether the power-up is active and waiting for its use; once the level has ended, an active one goes back to
	/// Available instead.
	/// </summary>
	protected bool WaitsForUse()
	{
		if (_currentState == PowerUpStates.Activated && LevelManager.Instance.CurrentState == LevelManager.GameLogicStates.Ended)
		{
			SetState(PowerUpStates.Available);
		}
		return _currentState == PowerUpStates.Activated;
	}

	protected void SetState(PowerUpStates state)
	{
		PowerUpStates oldState = _currentState;
		_currentState = state;

		// Leaving Activated by any way other than a use (cancel, level end) gives the HUD back.
		if (oldState == PowerUpStates.Activated && state == PowerUpStates.Available)
		{
			StartDeactivation();
		}
	}

	private void OnClick()
	{
		if (GameHUD.Instance.ArePowerUpsCurrentlyAnimating || LevelManager.Instance.Paused)
		{
			return;
		}

		if (_currentState == PowerUpStates.Activated)
		{
			SellariaAudioManager.PlayEvent("AudioObjectEvent_PowerUp_Select_Off");
			SetState(PowerUpStates.Available);
		}
		else if (_currentState == PowerUpStates.Available && CanActivate())
		{
			if (Count > 0)
			{
				ActivatePowerUp();
			}
			else if (HomePlayerProfile.Powerup.IsPowerUpUnlocked(Id))
			{
				ShowRechargePopup();
			}
		}
	}

	private bool CanActivate()
	{
		LevelManager levelManager = LevelManager.Instance;
		return levelManager.CurrentState != LevelManager.GameLogicStates.Ending
			&& levelManager.CurrentState != LevelManager.GameLogicStates.Ended
			&& !levelManager.VictoryFanfareOn
			&& !levelManager.PowerUpActivated
			&& (levelManager.CurrentCharacter == null || !levelManager.CurrentCharacter.IsSpecialActivated);
	}

	protected virtual void ActivatePowerUp()
	{
		SellariaAudioManager.PlayEvent("AudioObjectEvent_PowerUp_Select_On");
		_currentState = PowerUpStates.Activated;
		HasFinishDeactivation = false;
		LevelManager.Instance.PowerUpActivated = true;
		GameHUD.Instance.ActivatePowerup(this);
	}

	public void DeactivateIfActive()
	{
		if (_currentState == PowerUpStates.Activated)
		{
			SetState(PowerUpStates.Available);
		}
	}

	/// <summary>
	/// Spends one charge (tutorial first, then the level's, then the stock), reports the use and
	/// starts the cooldown.
	/// </summary>
	protected void OnPowerUpUsed()
	{
		if (HomePlayerProfile.Powerup.GetPowerUpFTUECount(Id) > 0)
		{
			HomePlayerProfile.Powerup.DecrementPowerUpFTUECount(Id);
		}
		else if (HasEphemeralCount && LevelManager.Instance.GetEphemeralPowerUpCount(Id) > 0)
		{
			LevelManager.Instance.DecrementEphemeralPowerUpCount(Id);
		}
		else
		{
			HomePlayerProfile.Powerup.DecrementPowerUpCount(Id);
		}

		UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.PowerUpUsedEvent(LevelManager.Instance.Level, Id));

		_cooldownTimeLeft = CoolDownInSeconds;
		SetState(PowerUpStates.Cooldown);
		StartDeactivation();

		OnUsed();
	}

	private void StartDeactivation()
	{
		HasFinishDeactivation = false;
		LevelManager.Instance.PowerUpActivated = false;
		StartCoroutine(CoroutineDeactivate());
	}

	/// <summary>
	/// The HUD drops an animation asked for while another runs, so the request waits its turn.
	/// </summary>
	private IEnumerator CoroutineDeactivate()
	{
		while (GameHUD.Instance.ArePowerUpsCurrentlyAnimating)
		{
			yield return null;
		}
		GameHUD.Instance.DeactivatePowerup(this, () => HasFinishDeactivation = true);
	}

	private void ShowRechargePopup()
	{
		PurchasablesData.VirtualCurrencyPurchasable purchasable = Database.Instance.PurchasablesData.GetPurchasableById(Id) as PurchasablesData.VirtualCurrencyPurchasable;
		if (purchasable == null)
		{
			return;
		}

		RechargePowerUpPopup popup = ViewManager.Instance.ShowView("RechargePowerUpPopup") as RechargePowerUpPopup;
		popup.PowerUpPurchasable = purchasable;
		popup.PowerUpId = Id;
		popup.PowerUpSpriteId = Icon.spriteId;
		popup.OnClosed += OnRechargePopupClosed;
		_countBeforeRecharge = Count;
		UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.PowerUpTipPopupDisplayed());
	}

	private void OnRechargePopupClosed(View view)
	{
		view.OnClosed -= OnRechargePopupClosed;
		if (Count > _countBeforeRecharge)
		{
			UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.PowerUpTipPurchaseCompleted());
		}
	}

	/// <summary>
	/// The piece under a tap that starts this frame in the game view, ignoring taps on the HUD.
	/// </summary>
	protected Boov GetTappedBoov()
	{
		if (!Input.GetMouseButtonDown(0))
		{
			return null;
		}

		LevelManager levelManager = LevelManager.Instance;
		Vector3 worldPoint = levelManager.GameCamera.ScreenToWorldPoint(Input.mousePosition);
		if (Physics.Raycast(levelManager.UICamera.ViewportPointToRay(levelManager.GameCamera.WorldToViewportPoint(worldPoint))))
		{
			return null;
		}

		RaycastHit2D hit = Physics2D.Raycast(worldPoint, Vector2.zero);
		return hit.collider != null ? hit.collider.GetComponent<Boov>() : null;
	}
}
