/*
 * Records login, level, store, purchase, UI and progression events as Helpshift breadcrumbs. The
 * constructor binds each event type to one handler through MapEventType. Each handler builds a
 * short message and calls HelpshiftManager.Instance.LeaveBreadCrumb, most of them with a format
 * string plus arguments. The level handlers skip test levels and share one formatting helper, and
 * the purchase-validation handler condenses several result fields into one line. Nothing is
 * buffered here, so the forced flush has nothing to do.
 */
using Analytics;

public class HomeHelpshiftAnalyticsAdapter : BaseAnalyticsAdapter
{
	/// <summary>
	/// To add an event, write a handler below and map its type here; the handler's parameter type
	/// must match the generic argument.
	/// </summary>
	public HomeHelpshiftAnalyticsAdapter() : base()
	{
		MapEventType<FacebookLoginStartedEvent>(LogFacebookLoginStarted);
		MapEventType<FacebookLoginCompletedEvent>(LogFacebookLoginCompleted);
		MapEventType<FacebookLogoutCompletedEvent>(LogFacebookLogoutCompleted);
		MapEventType<GamePlatformLoginCompletedEvent>(LogGamePlatformLoginCompleted);
		MapEventType<LevelStartedEvent>(LogLevelStarted);
		MapEventType<LevelRestartedEvent>(LogLevelRestarted);
		MapEventType<LevelQuitEvent>(LogLevelQuit);
		MapEventType<LevelCompletedEvent>(LogLevelCompleted);
		MapEventType<LevelFailedEvent>(LogLevelFailed);
		MapEventType<LevelRetriedEvent>(LogLevelRetried);
		MapEventType<LevelContinueEvent>(LogLevelContinue);
		MapEventType<StoreEnteredEvent>(LogStoreEntered);
		MapEventType<PurchaseStartedEvent>(LogPurchaseStarted);
		MapEventType<PurchaseCompletedEvent>(LogPurchaseCompleted);
		MapEventType<IAPStartedEvent>(LogIAPStarted);
		MapEventType<IAPFailedEvent>(LogIAPFailed);
		MapEventType<IAPCancelledEvent>(LogIAPCancelled);
		MapEventType<IAPDeferredEvent>(LogIAPDeferred);
		MapEventType<IAPAwaitingValidationEvent>(LogIAPAwaitingValidation);
		MapEventType<IAPValidationEvent>(LogIAPValidation);
		MapEventType<IAPCompletedEvent>(LogIAPCompleted);
		MapEventType<MainScreenUIEvent>(LogMainScreenUIEvent);
		MapEventType<SettingsMenuUIEvent>(LogSettingsMenuUIEvent);
		MapEventType<PauseMenuUIEvent>(LogPauseMenuUIEvent);
		MapEventType<NavigationMenuUIEvent>(LogNavigationMenuUIEvent);
		MapEventType<AppLaunch>(LogAppLaunch);
		MapEventType<GateReached>(LogGateReached);
		MapEventType<GateUnlocked>(LogGateUnlocked);
		MapEventType<PowerUpUsedEvent>(LogPowerUpUsed);
		MapEventType<BoosterUsedEvent>(LogBoosterUsed);
		MapEventType<CurrencyGivenEvent>(LogCurrencyGiven);
		MapEventType<LoginFlowEvent>(LogLoginFlowEvent);
		MapEventType<HelpshiftLog>(LogHelpshiftLog);
	}

	/// <summary>
	/// Breadcrumbs go straight to HelpshiftManager as events arrive, so there is no queue to flush.
	/// </summary>
	public override void ForceSendQueuedAnalytics ()
	{
	}
	
	/// <summary>
	/// Public, unlike the other handlers; the event's message becomes the breadcrumb text
	/// unchanged.
	/// </summary>
	public void LogHelpshiftLog(HelpshiftLog e)
	{
		HelpshiftManager.Instance.LeaveBreadCrumb(e.Message);
	}
	
	private void LogAppLaunch(AppLaunch e)
	{
		HelpshiftManager.Instance.LeaveBreadCrumb("Application started.");
	}
	
	private void LogFacebookLoginStarted(FacebookLoginStartedEvent e)
	{
		// The persisted flag only changes the wording, telling a first Facebook login apart from
		// later ones; it is read here, not set.
		if (AppPersistentData.General.LoggedToFacebookOnce)
		{
			HelpshiftManager.Instance.LeaveBreadCrumb("Started logging into Facebook (not the first time).");
		}
		else
		{
			HelpshiftManager.Instance.LeaveBreadCrumb("Started logging into Facebook (first time).");
		}
	}

	private void LogFacebookLoginCompleted(FacebookLoginCompletedEvent e)
	{
		HelpshiftManager.Instance.LeaveBreadCrumb("Logged into Facebook.");
	}

	private void LogFacebookLogoutCompleted(FacebookLogoutCompletedEvent e)
	{
		HelpshiftManager.Instance.LeaveBreadCrumb("Logged out of Facebook.");
	}

	private void LogGamePlatformLoginCompleted(GamePlatformLoginCompletedEvent e)
	{
		HelpshiftManager.Instance.LeaveBreadCrumb("Logged into Game Platform.");
	}

	private void LogLevelStarted(LevelStartedEvent e)
	{
		// Test levels leave no breadcrumb; every level handler below repeats this check before
		// calling the shared helper.
		if(e.Level.IsTestLevel)
		{
			return;
		}

		LogBasicLevelEvent(e, "{0} started.");
	}

	private void LogLevelRestarted(LevelRestartedEvent e)
	{
		if(e.Level.IsTestLevel)
		{
			return;
		}

		LogBasicLevelEvent(e, "{0} restarted.");
	}
	
	private void LogLevelQuit(LevelQuitEvent e)
	{
		if(e.Level.IsTestLevel)
		{
			return;
		}

		LogBasicLevelEvent(e, "{0} quit.");
	}
	
	private void LogLevelCompleted(LevelCompletedEvent e)
	{
		if(e.Level.IsTestLevel)
		{
			return;
		}

		LogBasicLevelEvent(e, "{0} completed.");
	}

	private void LogLevelFailed(LevelFailedEvent e)
	{
		if(e.Level.IsTestLevel)
		{
			return;
		}

		LogBasicLevelEvent(e, "{0} Failed.");
	}
	
	private void LogLevelRetried(LevelRetriedEvent e)
	{
		if(e.Level.IsTestLevel)
		{
			return;
		}

		LogBasicLevelEvent(e, "{0} retried.");
	}

	private void LogLevelContinue(LevelContinueEvent e)
	{
		if(e.Level.IsTestLevel)
		{
			return;
		}

		LogBasicLevelEvent(e, "{0} continued.");
	}

	/// <summary>
	/// Shared by the seven level handlers, so each event type must derive from LevelEvent. The
	/// level's name fills {0}, so "{0} restarted." for a level named Level_12 gives "Level_12
	/// restarted."
	/// </summary>
	private void LogBasicLevelEvent (LevelEvent e, string formatString)
	{
		HelpshiftManager.Instance.LeaveBreadCrumb(formatString, e.Level.name);
	}

	private void LogPowerUpUsed(PowerUpUsedEvent e)
	{
		HelpshiftManager.Instance.LeaveBreadCrumb("Powerup {0} used.", e.PowerUpId);
	}
	
	private void LogBoosterUsed(BoosterUsedEvent e)
	{
		HelpshiftManager.Instance.LeaveBreadCrumb("Booster {0} used.", e.BoosterId);
	}
	
	private void LogGateReached(GateReached e)
	{
		HelpshiftManager.Instance.LeaveBreadCrumb("Progression gate {0} reached.", e.GateId);
	}
	
	private void LogGateUnlocked(GateUnlocked e)
	{
		// Via is logged by its ToString text, in the second placeholder after the gate ID.
		HelpshiftManager.Instance.LeaveBreadCrumb("Progression gate {0} unlocked via {1}.", e.GateId, e.Via.ToString());
	}
	
	private void LogCurrencyGiven(CurrencyGivenEvent e)
	{
		HelpshiftManager.Instance.LeaveBreadCrumb("Coins given: {0}", e.Amount);
	}

	private void LogStoreEntered(StoreEnteredEvent e)
	{
		HelpshiftManager.Instance.LeaveBreadCrumb("Store entered : {0}.", e.Store);
	}

	private void LogPurchaseStarted(PurchaseStartedEvent e)
	{
		HelpshiftManager.Instance.LeaveBreadCrumb("Purchase started: {0}.", e.Purchasable.Id);
	}

	private void LogPurchaseCompleted(PurchaseCompletedEvent e)
	{
		HelpshiftManager.Instance.LeaveBreadCrumb("Purchase completed: {0}.", e.Purchasable.Id);
	}

	private void LogIAPStarted(IAPStartedEvent e)
	{
		HelpshiftManager.Instance.LeaveBreadCrumb("IAP purchase started: {0}.", e.Purchasable.Id);
	}
	
	private void LogIAPFailed(IAPFailedEvent e)
	{
		// Failed and cancelled purchases also append the error message after the purchasable ID.
		HelpshiftManager.Instance.LeaveBreadCrumb("IAP purchase failed : {0}. {1}", e.Purchasable.Id, e.ErrorMessage);
	}

	private void LogIAPCancelled(IAPCancelledEvent e)
	{
		HelpshiftManager.Instance.LeaveBreadCrumb("IAP purchase cancelled : {0}. {1}", e.Purchasable.Id, e.ErrorMessage);
	}
	
	private void LogIAPDeferred(IAPDeferredEvent e)
	{
		HelpshiftManager.Instance.LeaveBreadCrumb("IAP purchase deferred: {0}.", e.Purchasable.Id);
	}

	private void LogIAPAwaitingValidation(IAPAwaitingValidationEvent e)
	{
		HelpshiftManager.Instance.LeaveBreadCrumb("IAP purchase awaiting validation : {0}.", e.Purchasable.Id);
	}

	private void LogIAPCompleted(IAPCompletedEvent e)
	{
		HelpshiftManager.Instance.LeaveBreadCrumb("IAP purchase completed: {0}.", e.Purchasable.Id);
	}

	/// <summary>
	/// Builds one line from four results: kill switch state, whether validation was applied, the
	/// validation outcome and the delivery result. For example, switch off, validation applied, a
	/// successful request with a valid receipt and a delivery result whose text is Delivered gives
	/// "IAP purchase validation: KillSwitch: Off, ApplyValidation: True, Validation: Valid,
	/// Delivery: Delivered."
	/// </summary>
	private void LogIAPValidation(IAPValidationEvent e)
	{
		string E = (e.MirrorsKillSwitchOn)?"On":"Off";
		string A = (e.ValidationApplied)?"True":"False";
		string V;

		// Receipt validity is read only when the request succeeded. A cancelled request shows as
		// Skipped, and any other result shows as Failed with its error code, for example "Failed
		// (42)".
		if(e.ValidationRequestResult != RequestResult.Succeeded)
		{
			V = (e.ValidationRequestResult == RequestResult.Cancelled)?"Skipped":"Failed ("+e.ValidationRequestErrorCode+")";
		}
		else
		{
			V = (e.ReceiptIsValid)?"Valid":"Invalid";
		}
		string D = e.PurchasedItemsDeliveryResult.ToString();

		string S = "KillSwitch: "+E+", ApplyValidation: "+A+", Validation: "+V+", Delivery: "+D;

		HelpshiftManager.Instance.LeaveBreadCrumb("IAP purchase validation: {0}.", S);
	}

	private void LogMainScreenUIEvent(MainScreenUIEvent e)
	{
		// Each UI handler logs the event's Type by its ToString text; the four menus differ only
		// in the message prefix.
		HelpshiftManager.Instance.LeaveBreadCrumb("Main screen UI event: {0}", e.Type.ToString());
	}
	
	private void LogSettingsMenuUIEvent(SettingsMenuUIEvent e)
	{
		HelpshiftManager.Instance.LeaveBreadCrumb("Settings menu UI event: {0}", e.Type.ToString());
	}

	private void LogPauseMenuUIEvent(PauseMenuUIEvent e)
	{
		HelpshiftManager.Instance.LeaveBreadCrumb("Pause menu UI event: {0}", e.Type.ToString());
	}
	
	private void LogNavigationMenuUIEvent(NavigationMenuUIEvent e)
	{
		HelpshiftManager.Instance.LeaveBreadCrumb("Navigation menu (hand) UI event: {0}", e.Type.ToString());
	}

	private void LogLoginFlowEvent(LoginFlowEvent e)
	{
		// Logs the same event string the GA adapter sends, here without the "LoginFlow:" prefix.
		HelpshiftManager.Instance.LeaveBreadCrumb("Login flow : {0}", e.GetEventString());
	}
}
