using System;
using System.Collections.Generic;
using UnityEngine;
using System.Globalization;
using System.Text.RegularExpressions;
using Facebook.Unity;

/// <summary>
/// This class handles the processing of Analytics events and integration with Swrve analytics service.
/// It mainly maps events provided by the Analytics proxy and converts them for to the custom events service
/// implemented by Swrve.
/// </summary>
public class HomeSwrveAnalyticsAdapter : BaseSwrveAnalyticsAdapter
{
    // Objects used to group game metrics by signifiant ranges.
    private AnalyticsRangeClassificator _remainingCoinsClassificator;
    private AnalyticsRangeClassificator _remainingTimeClassificator;

    // Cache remaining lives at life purchase start until the complete purchase event
    private string _cachedRemainingLifeParamValue = string.Empty;

    /// <summary>
    /// Create a new SwrveAnalyticsAdapter object and initialize all its mappings.
    /// </summary>
    /// <param name="swrveAnalytics"> The parent object that hold the identity of the player to be used for each event.</param>
    public HomeSwrveAnalyticsAdapter(SwrveAnalytics swrveAnalytics) : base(swrveAnalytics)
    {
        MapEventType<Analytics.FacebookLoginStartedEvent>(LogFacebookLoginStarted);
        MapEventType<Analytics.FacebookLoginCompletedEvent>(LogFacebookLoginCompleted);
        MapEventType<Analytics.FacebookFriendCountUpdatedEvent>(LogFacebookFriendCountUpdated);
        MapEventType<Analytics.FacebookEvent>(LogFacebookEvent);
        MapEventType<Analytics.MiniLevelIconClick>(MiniLevelIconTap);
        MapEventType<Analytics.MiniLevelStartEvent>(MiniLevelStart);
        MapEventType<Analytics.MiniLevelRewardPopUpActive>(MiniLevelRewardPopUp);
        MapEventType<Analytics.MiniLevelRewardCollection>(MiniLevelRewardCollect);
        MapEventType<Analytics.GamePlatformLoginCompletedEvent>(LogGamePlatformLoginCompleted);
        MapEventType<Analytics.AchievementUnlockedCountUpdatedEvent>(LogAchievementCountUpdated);
        MapEventType<Analytics.LevelLoadedEvent>(LogLevelLoaded);
        MapEventType<Analytics.LevelStartedEvent>(LogLevelStarted);
        MapEventType<Analytics.LevelRestartedEvent>(LogLevelRestarted);
        MapEventType<Analytics.LevelQuitEvent>(LogLevelQuit);
        MapEventType<Analytics.LevelCompletedEvent>(LogLevelCompleted);
        MapEventType<Analytics.LevelFailedEvent>(LogLevelFailed);
        MapEventType<Analytics.LevelRetriedEvent>(LogLevelRetried);
        MapEventType<Analytics.LevelContinueEvent>(LogLevelContinue);
        MapEventType<Analytics.StoreEnteredEvent>(LogStoreEntered);
        MapEventType<Analytics.PurchaseStartedEvent>(LogPurchaseStarted);
        MapEventType<Analytics.PurchaseCompletedEvent>(LogPurchaseCompleted);
        MapEventType<Analytics.IAPStartedEvent>(LogIAPStarted);
        MapEventType<Analytics.IAPCompletedEvent>(LogIAPCompleted);
        MapEventType<Analytics.IAPValidationEvent>(LogIAPValidation);
        MapEventType<Analytics.MainScreenUIEvent>(LogMainScreenUIEvent);
        MapEventType<Analytics.SettingsMenuUIEvent>(LogSettingsMenuUIEvent);
        MapEventType<Analytics.PauseMenuUIEvent>(LogPauseMenuUIEvent);
        MapEventType<Analytics.NavigationMenuUIEvent>(LogNavigationMenuUIEvent);
        MapEventType<Analytics.AppLaunch>(LogAppLaunch);
        MapEventType<Analytics.SessionStarted>(LogSessionStarted);
        MapEventType<Analytics.InAppMessageTrigger>(LogInAppMessageTrigger);
        MapEventType<Analytics.CustomInAppMessageTrigger>(LogCustomInAppMessageTrigger);
        MapEventType<Analytics.GateReached>(LogGateReached);
        MapEventType<Analytics.GateUnlocked>(LogGateUnlocked);
        MapEventType<Analytics.PowerUpUsedEvent>(LogPowerUpUsed);
        MapEventType<Analytics.BoosterUsedEvent>(LogBoosterUsed);
        MapEventType<Analytics.CurrencyGivenEvent>(LogCurrencyGiven);
        MapEventType<Analytics.TutorialEvent>(LogTutorialEvent);
        MapEventType<Analytics.AfterAgeGateEvent>(LogAfterAgeGateEvent);
        MapEventType<Analytics.LoginFlowEvent>(LogLoginFlowEvent);
        MapEventType<Analytics.RateThisAppEvent>(LogRateThisAppEvent);
        MapEventType<Analytics.WheelOfSmekFlowEvent>(LogWheelOfSmekFlowEvent);
        MapEventType<Analytics.VideoAdFlowEvent>(LogVideoAdFlowEvent);
        MapEventType<Analytics.SpecialOfferFlowEvent>(LogSpecialOfferFlowEvent);
        MapEventType<Analytics.LocalNotificationReceived>(LogLocalNotificationReceived);
        MapEventType<Analytics.UnlockedCharactersUpdated>(LogUnlockedCharactersUpdated);
        MapEventType<Analytics.HelpshiftTipPopupDisplayed>(LogHelpshiftTipPopupDisplayed);
        MapEventType<Analytics.HelpshiftTipVideoWatch>(LogHelpshiftTipVideoWatch);
        MapEventType<Analytics.PowerUpTipPopupDisplayed>(LogPowerUpTipPopupDisplayed);
        MapEventType<Analytics.PowerUpTipPurchaseCompleted>(PowerUpTipPurchaseCompleted);

        _remainingCoinsClassificator = AnalyticsRangeClassificator.FromStep(0, 200, 5000);
        _remainingTimeClassificator = AnalyticsRangeClassificator.FromStep(0, 2, 48);
    }

    private void LogAppLaunch(Analytics.AppLaunch e)
    {
        Dictionary<string, string> eventParams = new Dictionary<string, string>();

        // Event parameters for device type, OS version and game version
        eventParams["device_type"] = SystemInfo.deviceModel;
        eventParams["OS_version"] = SystemInfo.operatingSystem;
        eventParams["game_version"] = BundleVersion.Version;

        if (HomePlayerProfile.Stats.SessionCount > 0)
        {
            //Log the session_start event with the device parameters.
            _swrveAnalytics.LogNamedEvent("sellaria.usage.device.session_start", eventParams);
        }
        else
        {
            _swrveAnalytics.LogNamedEvent("sellaria.usage.device.first_session_start", eventParams);
        }
    }

    private void LogSessionStarted(Analytics.SessionStarted e)
    {
        //Custom User Property LoggedInFBAtSessionStart
        var eventParams = new Dictionary<string, string>();
        eventParams["Connected_FB"] = ServerCommandManager.Instance.IsLoggedInFacebook() ? "YES" : "NO";
        _swrveAnalytics.LogNamedEvent("social.facebook.session_start_connected_facebook", eventParams);

        //Custom User Property HasTip
        //Custom User Property HasSmek
        //Custom User Property HasLucy
        UpdateUnlockedCharacterUserProperties();
    }

    private void LogUnlockedCharactersUpdated(Analytics.UnlockedCharactersUpdated e)
    {
        UpdateUnlockedCharacterUserProperties();
    }

    private void UpdateUnlockedCharacterUserProperties()
    {
        _swrveAnalytics.UpdateUserProperty("has_tip_character", HomePlayerProfile.Characters.IsCharacterUnlocked("Tip") ? "yes" : "no");
        _swrveAnalytics.UpdateUserProperty("has_smek_character", HomePlayerProfile.Characters.IsCharacterUnlocked("Smek") ? "yes" : "no");
        _swrveAnalytics.UpdateUserProperty("has_lucy_character", HomePlayerProfile.Characters.IsCharacterUnlocked("Lucy") ? "yes" : "no");
    }

    private void LogFacebookLoginStarted(Analytics.FacebookLoginStartedEvent e)
    {
        //Custom Event FBBegin
        Dictionary<string, string> eventParams = new Dictionary<string, string>();
        eventParams["never_logged_in"] = (!AppPersistentData.General.LoggedToFacebookOnce).ToString();
        _swrveAnalytics.LogNamedEvent("social.facebook.click", eventParams);
    }

    private void LogFacebookLoginCompleted(Analytics.FacebookLoginCompletedEvent e)
    {
        if (!AppPersistentData.General.LoggedToFacebookOnce)
        {
            Dictionary<string, string> eventParams = new Dictionary<string, string>();
            AddContextualLevelInfoInParams(eventParams);
            eventParams["logged_into_GC"] = GamePlatformServicesManager.Instance.IsPlayerAuthenticated.ToString();
            _swrveAnalytics.LogNamedEvent("social.facebook.first_login", eventParams);
        }
    }

    private void LogFacebookFriendCountUpdated(Analytics.FacebookFriendCountUpdatedEvent e)
    {
        //Custom User Property Total Friends Playing at Home
        _swrveAnalytics.UpdateUserProperty("friends_#_playing_home", e.FriendCount.ToString());
    }

    private void LogFacebookEvent(Analytics.FacebookEvent e)
    {
        //Custom Event FBSubmit
        Dictionary<string, string> eventParams = new Dictionary<string, string>();

        //Parameter for FBSubmit -- Remaining Life Pool
        if (e.RemainingLives == 0 || e.RemainingLives == 1)
        {
            eventParams["Remaining_Life_Pool"] = e.RemainingLives.ToString() + " life";
        }
        else if (e.RemainingLives > 1 && e.RemainingLives <= 8)
        {
            eventParams["Remaining_Life_Pool"] = e.RemainingLives.ToString() + " lives";
        }

        AddContextualLevelInfoInParams(eventParams);

        _swrveAnalytics.LogNamedEvent("social.facebook." + e.Name, eventParams);
    }

    private void LogGamePlatformLoginCompleted(Analytics.GamePlatformLoginCompletedEvent e)
    {
        if (!AppPersistentData.General.LoggedToGamePlatformOnce)
        {
            Dictionary<string, string> eventParams = new Dictionary<string, string>();
            AddContextualLevelInfoInParams(eventParams);
            eventParams["logged_into_FB"] = FB.IsLoggedIn.ToString();
            _swrveAnalytics.LogNamedEvent("social.game_center.first_login", eventParams);
        }
    }

    private void LogAchievementCountUpdated(Analytics.AchievementUnlockedCountUpdatedEvent e)
    {
        _swrveAnalytics.UpdateUserProperty("achievements_#_reached", e.AchievementCount.ToString());
    }

    private void LogLevelLoaded(Analytics.LevelLoadedEvent e)
    {
        // Temporary fix to categories Swrve file in chunk under 5MB
#if !ALPHA_RELEASE
        if (e.Level.IsTestLevel) // Ignore events when Level is playing in editor
            return;
#endif

        Dictionary<string, string> eventParams = new Dictionary<string, string>();
        eventParams["load_time"] = e.LoadingTime.ToString("F1", CultureInfo.InvariantCulture);

        _swrveAnalytics.LogNamedEvent("gameplay.level_detailed." + EncodeForEventName(e.Level.name) + ".loaded", eventParams);
    }

    private void LogLevelStarted(Analytics.LevelStartedEvent e)
    {
        // Temporary fix to categories Swrve file in chunk under 5MB
#if !ALPHA_RELEASE
        if (e.Level.IsTestLevel) // Ignore events when Level is playing in editor
            return;
#endif

        LogBasicLevelEvent(e, "gameplay.level.start");

        if (e.FirstPlay)
        {
            LogBasicLevelEvent(e, "gameplay.level.first_played");
        }
    }    

    private void LogLevelRestarted(Analytics.LevelRestartedEvent e)
    {
        // Temporary fix to categories Swrve file in chunk under 5MB
#if !ALPHA_RELEASE
        if (e.Level.IsTestLevel) // Ignore events when Level is playing in editor
            return;
#endif

        LogBasicLevelEvent(e, "gameplay.level.restart");
    }

    private void LogLevelQuit(Analytics.LevelQuitEvent e)
    {
        // Temporary fix to categories Swrve file in chunk under 5MB
#if !ALPHA_RELEASE
        if (e.Level.IsTestLevel) // Ignore events when Level is playing in editor
            return;
#endif

        LogBasicLevelEvent(e, "gameplay.level.quit");
    }

    private void LogLevelCompleted(Analytics.LevelCompletedEvent e)
    {
        // Temporary fix to categories Swrve file in chunk under 5MB
#if !ALPHA_RELEASE
        if (e.Level.IsTestLevel) // Ignore events when Level is playing in editor
            return;
#endif

        LogBasicLevelEvent(e, "gameplay.level.completed");

        Dictionary<string, string> eventParams = new Dictionary<string, string>();
        eventParams["restriction_left_ratio"] = e.RestrictionLeftRatio.ToString("F", CultureInfo.InvariantCulture);
        eventParams["First_Time_Star_1_Reached"] = e.NewStarRating >= 1 && e.StarRatingAtLevelStart < 1 ? "YES" : "NO";
        eventParams["First_Time_Star_2_Reached"] = e.NewStarRating >= 2 && e.StarRatingAtLevelStart < 2 ? "YES" : "NO";
        eventParams["First_Time_Star_3_Reached"] = e.NewStarRating >= 3 && e.StarRatingAtLevelStart < 3 ? "YES" : "NO";
        _swrveAnalytics.LogNamedEvent("gameplay.level_detailed." + EncodeForEventName(e.Level.name) + ".completed", eventParams);
    }

    private void LogLevelFailed(Analytics.LevelFailedEvent e)
    {
        // Temporary fix to categories Swrve file in chunk under 5MB
#if !ALPHA_RELEASE
        if (e.Level.IsTestLevel) // Ignore events when Level is playing in editor
            return;
#endif

        LogBasicLevelEvent(e, "gameplay.level.failed");

        Dictionary<string, string> eventParams = new Dictionary<string, string>();
        eventParams["restriction_left_ratio"] = e.RestrictionLeftRatio.ToString("F", CultureInfo.InvariantCulture);
        eventParams["completion_ratio"] = e.CompletionRatio.ToString("F", CultureInfo.InvariantCulture);
        _swrveAnalytics.LogNamedEvent("gameplay.level_detailed." + EncodeForEventName(e.Level.name) + ".failed", eventParams);
    }

    private void LogLevelRetried(Analytics.LevelRetriedEvent e)
    {
        // Temporary fix to categories Swrve file in chunk under 5MB
#if !ALPHA_RELEASE
        if (e.Level.IsTestLevel) // Ignore events when Level is playing in editor
            return;
#endif

        LogBasicLevelEvent(e, "gameplay.level.retried");
    }

    private void LogLevelContinue(Analytics.LevelContinueEvent e)
    {
        // Temporary fix to categories Swrve file in chunk under 5MB
#if !ALPHA_RELEASE
        if (e.Level.IsTestLevel) // Ignore events when Level is playing in editor
            return;
#endif

        LogBasicLevelEvent(e, "gameplay.level.continue");
    }

    private void LogBasicLevelEvent(Analytics.LevelEvent e, string eventName)
    {
        Dictionary<string, string> eventParams = new Dictionary<string, string>();
        eventParams["level_ID"] = e.Level.name;
        _swrveAnalytics.LogNamedEvent(eventName, eventParams);
    }

    private void LogPowerUpUsed(Analytics.PowerUpUsedEvent e)
    {
        Dictionary<string, string> eventParams = new Dictionary<string, string>();
        eventParams["level_ID"] = e.Level.name;
        eventParams["power_up_ID"] = e.PowerUpId;
        _swrveAnalytics.LogNamedEvent("usage.power_up", eventParams);
    }

    private void LogBoosterUsed(Analytics.BoosterUsedEvent e)
    {
        Dictionary<string, string> eventParams = new Dictionary<string, string>();
        eventParams["level_ID"] = e.Level.name;
        eventParams["booster_ID"] = e.BoosterId;
        _swrveAnalytics.LogNamedEvent("usage.booster", eventParams);
    }
        

    private void LogInAppMessageTrigger(Analytics.InAppMessageTrigger e)
    {
        _swrveAnalytics.LogNamedEvent(Analytics.InAppMessageTrigger.GetSwrveEventName(e.Trigger), null);
    }
    
    private void LogCustomInAppMessageTrigger(Analytics.CustomInAppMessageTrigger e)
    {
        _swrveAnalytics.LogNamedEvent(Analytics.CustomInAppMessageTrigger.GetSwrveEventName(e.Name), null);
    }    

    private void LogGateReached(Analytics.GateReached e)
    {
        Dictionary<string, string> eventParams = new Dictionary<string, string>();
        eventParams["sessions_#"] = HomePlayerProfile.Stats.SessionCount.ToString();
        eventParams["cumulated_game_started_#"] = HomePlayerProfile.Stats.GamesStarted.ToString();
        _swrveAnalytics.LogNamedEvent("gameplay.gate.reached." + EncodeForEventName(e.GateId), eventParams);
    }

    private void LogGateUnlocked(Analytics.GateUnlocked e)
    {
        Dictionary<string, string> eventParams = new Dictionary<string, string>();
        eventParams["via"] = e.Via.ToString();
        eventParams["sessions_#"] = HomePlayerProfile.Stats.SessionCount.ToString();
        eventParams["cumulated_game_started_#"] = HomePlayerProfile.Stats.GamesStarted.ToString();
        _swrveAnalytics.LogNamedEvent("gameplay.gate.unlocked." + EncodeForEventName(e.GateId), eventParams);
    }

    private void LogLocalNotificationReceived(Analytics.LocalNotificationReceived e)
    {
        _swrveAnalytics.LogNamedEvent("swrve.localnotification." + e.Id.ToString(), null);
    }

    private void LogCurrencyGiven(Analytics.CurrencyGivenEvent e)
    {
        // Log currency given
        _swrveAnalytics.LogCurrencyGiven(e.Currency.ToString(), e.Amount);
    }

    private void LogStoreEntered(Analytics.StoreEnteredEvent e)
    {
        Dictionary<string, string> eventParams = new Dictionary<string, string>();
        eventParams["store_ID"] = e.Store;

        _swrveAnalytics.LogNamedEvent("monetization.enter_store", eventParams);
    }

    private void LogPurchaseStarted(Analytics.PurchaseStartedEvent e)
    {
        // Event for stat real money spending.
        LogMonetizationEvents(e.Purchasable, true);
    }

    private void LogPurchaseCompleted(Analytics.PurchaseCompletedEvent e)
    {
        // Do not send event if the player bought with a free SC/Diamond.
        if (e.PurchasablePrice <= 0)
            return;

        // In-game virtual currency purchase for a game item
        _swrveAnalytics.LogPurchase(e.Purchasable.Id, e.Amount, e.PurchasablePrice, e.Purchasable.Currency.ToString());

        // Log real money spending (the stat sent in the previous start purchase event is only an estimation
        // and therefore it can't be trusted as information like this is critical.
        LogMonetizationEvents(e.Purchasable, false);
    }

    private void LogIAPStarted(Analytics.IAPStartedEvent e)
    {
        //Purchasable, real money IAP to event
        LogMonetizationEvents(e.Purchasable, true);       
    }

    private void LogIAPCompleted(Analytics.IAPCompletedEvent e)
    {
        // In game IAP
        string eventName = string.Empty;
        string signature = string.Empty;
        string currencyCode = "USD";
        eventName = e.InAppPurchase.ResponseData;
        signature = e.InAppPurchase.ResponseSignature;
        currencyCode = e.StoreItem.CurrencyCode;
        _swrveAnalytics.LogIAP(e.StoreItem.ItemId, e.StoreItem.Price, currencyCode, GetIapRewardsForPurchasable(e.Purchasable), 1, eventName, signature);

        // Log real money spending
        LogMonetizationEvents(e.Purchasable, false);
    }

    private void LogMonetizationEvents(PurchasablesData.BasePurchasable purchasable, bool isStartPurchase)
    {
        Dictionary<string, string> eventParams = new Dictionary<string, string>();
        string purchaseEvent = isStartPurchase ? "start_purchase" : "complete_purchase";

        if (!isStartPurchase && HomePlayerProfile.Stats.IsDay0)
        {
            eventParams["item_ID"] = purchasable.Id;
            AddContextualLevelInfoInParams(eventParams);
            _swrveAnalytics.LogNamedEvent("monetization.first_day_purchase", eventParams);

            _swrveAnalytics.UpdateUserProperty("day0_purchase_count", HomePlayerProfile.Stats.Day0PurchaseCount.ToString());
        }

        if (purchasable.AnalyticCategory == PurchasablesData.AnalyticCategory.SCPack)
        {
            eventParams = new Dictionary<string, string>();
            eventParams["item_ID"] = purchasable.Id;
            AddContextualLevelInfoInParams(eventParams);
            _swrveAnalytics.LogNamedEvent("monetization.SC_pack." + purchaseEvent, eventParams);

            if (!isStartPurchase)
            {
                eventParams = new Dictionary<string, string>();
                AddContextualLevelInfoInParams(eventParams);
                _swrveAnalytics.LogNamedEvent("monetization.SC_pack." + EncodeForEventName(purchasable.Id), eventParams);
            }
        }
        else if (purchasable.AnalyticCategory == PurchasablesData.AnalyticCategory.Life)
        {
            eventParams = new Dictionary<string, string>();
            eventParams["item_ID"] = purchasable.Id;
            _swrveAnalytics.LogNamedEvent("monetization.life." + purchaseEvent, eventParams);

            if (isStartPurchase)
            {
                _cachedRemainingLifeParamValue = HomePlayerProfile.Player.Lives + "/" + HomePlayerProfile.Player.MaxLives;
            }
            else
            {
                eventParams = new Dictionary<string, string>();
                eventParams["remaining_life_#"] = _cachedRemainingLifeParamValue;
                AddContextualLevelInfoInParams(eventParams);
                _swrveAnalytics.LogNamedEvent("monetization.life." + EncodeForEventName(purchasable.Id), eventParams);
            }
        }
        else if (purchasable.AnalyticCategory == PurchasablesData.AnalyticCategory.PowerUp)
        {
            eventParams = new Dictionary<string, string>();
            eventParams["power_up_ID"] = purchasable.Id;
            _swrveAnalytics.LogNamedEvent("monetization.power_up." + purchaseEvent, eventParams);

            if (!isStartPurchase)
            {
                eventParams = new Dictionary<string, string>();
                AddContextualLevelInfoInParams(eventParams);
                _swrveAnalytics.LogNamedEvent("monetization.power_up." + EncodeForEventName(purchasable.Id), eventParams);

                _swrveAnalytics.UpdateUserProperty("cumul_power_up_bought", HomePlayerProfile.Stats.PowerUpPurchaseCount.ToString());
            }
        }
        else if (purchasable.AnalyticCategory == PurchasablesData.AnalyticCategory.CharacterAbility)
        {
            eventParams = new Dictionary<string, string>();
            eventParams["id"] = purchasable.Id;
            _swrveAnalytics.LogNamedEvent("monetization.character_ability." + purchaseEvent, eventParams);

            if (!isStartPurchase)
            {
                eventParams = new Dictionary<string, string>();
                AddContextualLevelInfoInParams(eventParams);
                _swrveAnalytics.LogNamedEvent("monetization.character_ability." + EncodeForEventName(purchasable.Id), eventParams);
            }
        }
        else if (purchasable.AnalyticCategory == PurchasablesData.AnalyticCategory.Character)
        {
            eventParams = new Dictionary<string, string>();
            eventParams["id"] = purchasable.Id;
            _swrveAnalytics.LogNamedEvent("monetization.character." + purchaseEvent, eventParams);

            if (!isStartPurchase)
            {
                eventParams = new Dictionary<string, string>();
                AddContextualLevelInfoInParams(eventParams);
                _swrveAnalytics.LogNamedEvent("monetization.character." + EncodeForEventName(purchasable.Id), eventParams);
            }
        }
        else if (purchasable.AnalyticCategory == PurchasablesData.AnalyticCategory.Booster)
        {
            string when = (LevelManager.Instance != null && LevelManager.Instance.CompletionState != LevelManager.GameCompletionStates.Playing) ? "post-game" : "pre-game";

            eventParams = new Dictionary<string, string>();
            eventParams["booster_ID"] = purchasable.Id;
            eventParams["when"] = when;
            _swrveAnalytics.LogNamedEvent("monetization.booster." + purchaseEvent, eventParams);

            if (!isStartPurchase)
            {
                eventParams = new Dictionary<string, string>();
                eventParams["when"] = when;
                AddContextualLevelInfoInParams(eventParams);
                _swrveAnalytics.LogNamedEvent("monetization.booster." + EncodeForEventName(purchasable.Id), eventParams);
            }
        }
        else if (purchasable.AnalyticCategory == PurchasablesData.AnalyticCategory.SpecialOffer)
        {
            eventParams = new Dictionary<string, string>();
            eventParams["purchasable_ID"] = purchasable.Id;
            _swrveAnalytics.LogNamedEvent("monetization.special_offer_purchasable." + purchaseEvent, eventParams);

            if (!isStartPurchase)
            {
                eventParams = new Dictionary<string, string>();
                AddContextualLevelInfoInParams(eventParams);
                _swrveAnalytics.LogNamedEvent("monetization.special_offer_purchasable." + EncodeForEventName(purchasable.Id), eventParams);
            }
        }
        else if (purchasable.AnalyticCategory == PurchasablesData.AnalyticCategory.WheelOfSmek)
        {
            eventParams = new Dictionary<string, string>();
            eventParams["id"] = purchasable.Id;
            _swrveAnalytics.LogNamedEvent("monetization.wheel." + purchaseEvent, eventParams);

            if (!isStartPurchase)
            {
                eventParams = new Dictionary<string, string>();
                AddContextualLevelInfoInParams(eventParams);
                _swrveAnalytics.LogNamedEvent("monetization.wheel." + EncodeForEventName(purchasable.Id), eventParams);
            }
        }
    }

    private void AddContextualLevelInfoInParams(Dictionary<string, string> parameters)
    {
        //Context level for analytics
        if (GameFlowManager.Instance.CurrentState == GameFlowManager.GameFlowStates.InLevel && LevelManager.Instance != null && LevelManager.Instance.Level != null)
        {
            parameters["level_#"] = LevelManager.Instance.Level.name;
        }
        else if (HomePlayerProfile.Progression.ProgressionGate)
        {
            parameters["level_#"] = HomePlayerProfile.Progression.ProgressionGateId;
        }
        else
        {
            parameters["level_#"] = HomePlayerProfile.SocialMap.ReachedLevel;
        }
    }

    private IapRewards GetIapRewardsForPurchasable(PurchasablesData.BasePurchasable purchasable)
    {
        var iapRewards = new IapRewards();

        // NOTE: Only sending back virtual currency info as we don't have in-game back the quantity of the other case and that
        // we are trying to keep a game event system easy to use and not cluttered.
        foreach (PurchasablesData.PurchasableItem item in purchasable.Items)
        {
            // Decomposition of item is by currency on game side but can be generalized to any type of purchased items.
            if (item.Type.IsCurrency())
            {
                iapRewards.AddCurrency(item.Type.ToString(), item.Quantity);
            }
        }

        return iapRewards;
    }

    private void LogIAPValidation(Analytics.IAPValidationEvent e)
    {
        Dictionary<string, string> eventParams = new Dictionary<string, string>();

        string flowOrder = "KillSwitch: " + (e.MirrorsKillSwitchOn ? "On" : "Off") + ", ApplyValidation: " + (e.ValidationApplied ? "True" : "False") + ", Validation: ";
        if (e.ValidationRequestResult == RequestResult.Succeeded)
        {
            flowOrder += e.ReceiptIsValid ? "Valid" : "Invalid";
        }
        else
        {
            flowOrder += e.ValidationRequestResult == RequestResult.Cancelled ? "Skipped" : "Failed (" + e.ValidationRequestErrorCode + ")";
        }
        flowOrder += ", Delivery: " + e.PurchasedItemsDeliveryResult.ToString();
        eventParams["process"] = flowOrder;
        _swrveAnalytics.LogNamedEvent("sellaria.iap.validation", eventParams);
        if (!string.IsNullOrEmpty(e.ItemId))
        {
            _swrveAnalytics.LogNamedEvent("sellaria.iap.validation." + EncodeForEventName(e.ItemId), eventParams);
        }
    }

    private void LogMainScreenUIEvent(Analytics.MainScreenUIEvent e)
    {
        Dictionary<string, string> eventParams = new Dictionary<string, string>();
        switch (e.Type)
        {
            case Analytics.MainScreenUIEvent.Types.Enter:
                {
                    // First event envoyed from the home screen.
                    LogEnterUIEvent("main_start_screen");
                    return;
                }
            case Analytics.MainScreenUIEvent.Types.FBButton:
                {
                    eventParams["never_logged_in"] = (!AppPersistentData.General.LoggedToFacebookOnce).ToString();
                    break;
                }
        }
        LogUIEvent("main_start_screen", e.Type.ToString(), eventParams);
    }

    private void LogSettingsMenuUIEvent(Analytics.SettingsMenuUIEvent e)
    {
        Dictionary<string, string> eventParams = new Dictionary<string, string>();
        switch (e.Type)
        {
            case Analytics.SettingsMenuUIEvent.Types.Enter:
                {
                    LogEnterUIEvent("settings_menu");
                    return;
                }
            case Analytics.SettingsMenuUIEvent.Types.MusicButton:
                {
                    eventParams["muted"] = (!AppPersistentData.Settings.MusicOn).ToString();
                    break;
                }
            case Analytics.SettingsMenuUIEvent.Types.SoundButton:
                {
                    eventParams["muted"] = (!AppPersistentData.Settings.SoundOn).ToString();
                    break;
                }
            case Analytics.SettingsMenuUIEvent.Types.HelpButton:
                {
                    AddContextualLevelInfoInParams(eventParams);
                    break;
                }
            case Analytics.SettingsMenuUIEvent.Types.FBButton:
                {
                    eventParams["never_logged_in"] = (!AppPersistentData.General.LoggedToFacebookOnce).ToString();
                    break;
                }
        }
        LogUIEvent("settings_menu", e.Type.ToString(), eventParams);
    }

    private void LogPauseMenuUIEvent(Analytics.PauseMenuUIEvent e)
    {
        Dictionary<string, string> eventParams = new Dictionary<string, string>();
        switch (e.Type)
        {
            case Analytics.PauseMenuUIEvent.Types.Enter:
                {
                    LogEnterUIEvent("pause_menu");
                    return;
                }
            case Analytics.PauseMenuUIEvent.Types.MusicButton:
                {
                    eventParams["muted"] = (!AppPersistentData.Settings.MusicOn).ToString();
                    break;
                }
            case Analytics.PauseMenuUIEvent.Types.SoundButton:
                {
                    eventParams["muted"] = (!AppPersistentData.Settings.SoundOn).ToString();
                    break;
                }
            case Analytics.PauseMenuUIEvent.Types.HelpButton:
                {
                    AddContextualLevelInfoInParams(eventParams);
                    break;
                }
        }
        LogUIEvent("pause_menu", e.Type.ToString(), eventParams);
    }

    private void LogNavigationMenuUIEvent(Analytics.NavigationMenuUIEvent e)
    {
        Dictionary<string, string> eventParams = new Dictionary<string, string>();
        switch (e.Type)
        {
            case Analytics.NavigationMenuUIEvent.Types.Enter:
                {
                    LogEnterUIEvent("hand_menu");
                    return;
                }
            case Analytics.NavigationMenuUIEvent.Types.HomeButton:
                {
                    eventParams["last_level_ID_reached"] = HomePlayerProfile.SocialMap.ReachedLevel;
                    break;
                }
        }
        LogUIEvent("hand_menu", e.Type.ToString(), eventParams);
    }

    private void LogEnterUIEvent(string menuID)
    {
        var eventParams = new Dictionary<string, string>();
        eventParams["menu_ID"] = menuID;

        _swrveAnalytics.LogNamedEvent("ui.visit.menus", eventParams);
    }

    private void LogUIEvent(string menuID, string eventName, Dictionary<string, string> parameters = null)
    {
        _swrveAnalytics.LogNamedEvent("ui.visit." + menuID + "." + eventName, parameters);
    }

    private void LogTutorialEvent(Analytics.TutorialEvent e)
    {
        // In-game tutorial trigger.
        _swrveAnalytics.LogNamedEvent("gameplay.tutorial." + e.Name, null);
    }

    private void LogAfterAgeGateEvent(Analytics.AfterAgeGateEvent e)
    {
        Dictionary<string, string> eventParams = new Dictionary<string, string>();
        eventParams["Under_13_yo"] = AppPersistentData.General.IsAgeMinor ? "YES" : "NO";

        _swrveAnalytics.LogNamedEvent("gameplay.tutorial.count_players_after_age_gate", eventParams);
    }

    private void LogLoginFlowEvent(Analytics.LoginFlowEvent e)
    {
        Dictionary<string, string> eventParams = new Dictionary<string, string>();
        eventParams["endpoints"] = e.GetEventString();
        _swrveAnalytics.LogNamedEvent("login.flow_endpoints", eventParams);
    }

    private void LogRateThisAppEvent(Analytics.RateThisAppEvent e)
    {
        _swrveAnalytics.LogNamedEvent("social.app_rating." + (e.IsFirstTime ? "first_time_" : string.Empty) + e.Answer.ToString().ToLower(), null);
    }

    private void LogWheelOfSmekFlowEvent(Analytics.WheelOfSmekFlowEvent e)
    {
        string eventName = "gameplay.wheel_of_smek.";
        if (e.FlowPoint != Analytics.WheelOfSmekFlowEvent.FlowPoints.WheelBackBeforeStart && e.IsFirstTime)
        {
            eventName += "first_time_";
        }

        switch (e.FlowPoint)
        {
            case Analytics.WheelOfSmekFlowEvent.FlowPoints.WheelEnter:
                eventName += "click";
                break;
            case Analytics.WheelOfSmekFlowEvent.FlowPoints.WheelStarted:
                eventName += "start";
                break;
            case Analytics.WheelOfSmekFlowEvent.FlowPoints.WheelBackBeforeStart:
                eventName += "back";
                break;
        }

        _swrveAnalytics.LogNamedEvent(eventName, null);
    }

    private void LogVideoAdFlowEvent(Analytics.VideoAdFlowEvent e)
    {
        Dictionary<string, string> eventParams = new Dictionary<string, string>();

        string eventName = "monetization.video_ad." + (e.Context == Analytics.VideoAdFlowEvent.Contexts.MapScreen ? "world_map" : "level") + ".";
        if (e.FlowPoint != Analytics.VideoAdFlowEvent.FlowPoints.VideoClosed && e.IsFirstTime)
        {
            eventName += "first_time_";
        }

        switch (e.FlowPoint)
        {
            case Analytics.VideoAdFlowEvent.FlowPoints.PopupEntered:
                eventName += "click";
                break;

            case Analytics.VideoAdFlowEvent.FlowPoints.VideoStarted:
                eventName += (e.Context == Analytics.VideoAdFlowEvent.Contexts.MapScreen ? "play" : "click");

                eventParams.Add("Remaining_Coins", _remainingCoinsClassificator.GetClassification(HomePlayerProfile.Player.VirtualCurrency));

                break;

            case Analytics.VideoAdFlowEvent.FlowPoints.RewardClaimed:
                eventName += "complete";
                break;

            case Analytics.VideoAdFlowEvent.FlowPoints.VideoClosed:
                eventName += "close";
                break;
        }

        _swrveAnalytics.LogNamedEvent(eventName, eventParams);
    }

    private void LogSpecialOfferFlowEvent(Analytics.SpecialOfferFlowEvent e)
    {
        Dictionary<string, string> eventParams = new Dictionary<string, string>();

        string eventName = "monetization.special_offer." + EncodeForEventName(e.SpecialOffer.Id) + ".";
        if (e.FlowPoint == Analytics.SpecialOfferFlowEvent.FlowPoints.Opened && e.IsFirstTime)
        {
            eventName += "first_time_";
        }

        switch (e.FlowPoint)
        {
            case Analytics.SpecialOfferFlowEvent.FlowPoints.Shown:
                eventName += "shown";
                break;

            case Analytics.SpecialOfferFlowEvent.FlowPoints.Opened:
                eventName += "click";
                break;

            case Analytics.SpecialOfferFlowEvent.FlowPoints.PurchaseStarted:
                eventName += "start_purchase";
                break;

            case Analytics.SpecialOfferFlowEvent.FlowPoints.PurchaseCompleted:
                eventName += "complete_purchase";

                TimeSpan remainingTime = SpecialOffersHelper.GetOfferRemainingTime(e.SpecialOffer);
                if (remainingTime == TimeSpan.MaxValue) // Infinite offer time!
                {
                    eventParams.Add("Remaining_Time", "Infinite");
                }
                else
                {
                    eventParams.Add("Remaining_Time", _remainingTimeClassificator.GetClassification(remainingTime.TotalHours) + " h");
                }
                break;
        }

        _swrveAnalytics.LogNamedEvent(eventName, eventParams);
    }

    private void LogHelpshiftTipPopupDisplayed(Analytics.HelpshiftTipPopupDisplayed e)
    {
        _swrveAnalytics.LogNamedEvent("popup.helpshift_popup.displayed", null);
    }

    private void LogHelpshiftTipVideoWatch(Analytics.HelpshiftTipVideoWatch e)
    {
        Dictionary<string, string> eventParams = new Dictionary<string, string>();
        AddContextualLevelInfoInParams(eventParams);
        _swrveAnalytics.LogNamedEvent("popup.helpshift_popup.visit_helpshift_tip", eventParams);
    }

    private void LogPowerUpTipPopupDisplayed(Analytics.PowerUpTipPopupDisplayed e)
    {
        _swrveAnalytics.LogNamedEvent("popup.powerup_popup.displayed", null);
    }

    private void PowerUpTipPurchaseCompleted(Analytics.PowerUpTipPurchaseCompleted e)
    {
        Dictionary<string, string> eventParams = new Dictionary<string, string>();
        AddContextualLevelInfoInParams(eventParams);
        _swrveAnalytics.LogNamedEvent("popup.powerup_popup.purchase_powerup", eventParams);
    }

    // Helper function to use on your AnalyticsEvent must not contain anything other than alpha caracter!
    private string EncodeForEventName(string str)
    {
        Regex rgx = new Regex("[^a-zA-Z0-9_-]");
        return rgx.Replace(str, string.Empty);
    }

    private void MiniLevelIconTap(Analytics.MiniLevelIconClick e)
    {
        Dictionary<string, string> eventParams = new Dictionary<string, string>();
        eventParams["event_No"] = e.EventNo.ToString();
        _swrveAnalytics.LogNamedEvent("MiniLevel.iconTap", eventParams);
    }

    private void MiniLevelStart(Analytics.MiniLevelStartEvent e)
    {
        // Temporary fix to categories Swrve file in chunk under 5MB
#if !ALPHA_RELEASE
        if (e.Level.IsTestLevel) // Ignore events when Level is playing in editor
            return;
#endif
        LogBasicLevelEvent(e, "MiniLevel.gameStarts");
    }

    private void MiniLevelRewardPopUp(Analytics.MiniLevelRewardPopUpActive e)
    {
        Dictionary<string, string> eventParams = new Dictionary<string, string>();
        eventParams["event_No"] = e.EventNo.ToString();
        eventParams["power_up_ID"] = e.PowerUpId;
        _swrveAnalytics.LogNamedEvent("MiniLevel.reward.popup", eventParams); 
    }

    private void MiniLevelRewardCollect(Analytics.MiniLevelRewardCollection e)
    { 
        Dictionary<string, string> eventParams = new Dictionary<string, string>();
        eventParams["event_No"] = e.EventNo.ToString();
        eventParams["power_up_ID"] = e.PowerUpId;
        _swrveAnalytics.LogNamedEvent("MiniLevel.reward.collection", eventParams);
    }

}
