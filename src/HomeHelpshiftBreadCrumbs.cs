/*
 * Holds constant breadcrumb message texts, most of them composite format strings whose {0} and {1}
 * slots are filled in with string.Format, while a few are complete sentences with no slots. The
 * class has only const members, so callers read them through the type name and never need an
 * instance.
 */
using System;

public class HomeHelpshiftBreadCrumbs {
    // Application Lifecycle.
    public const String kApplicationStart = "Application started.";

    // Level common.
    // Param 0 = the level being played (e.g. Level 1, ..).
    public const String kLevelFailed = "{0} Failed.";

    /// <summary>
    /// Like kLevelFailed, each of these takes the level as its single argument; formatting "{0}
    /// started." with "Level 1" gives "Level 1 started.".
    /// </summary>
    public const String kLevelStarted = "{0} started.";
    public const String kLevelContinued = "{0} continued.";
    public const String kLevelRestarted = "{0} restarted.";
    public const String kLevelRetried = "{0} retried.";
    public const String kLevelQuit = "{0} quit.";
    public const String kLevelCompleted = "{0} completed.";

    // Booster.
    public const String kBoosterUsed = "Booster {0} used.";

    // Powerup.
    public const String kPowerupUsed = "Powerup {0} used.";

    // Progression.
    public const String kProgressionGateReached = "Progression gate {0} reached.";
    /// <summary>
    /// Needs two arguments, {0} for the gate and {1} for how it was unlocked; passing only one
    /// makes string.Format throw a FormatException.
    /// </summary>
    public const String kProgressionGateUnlocked = "Progression gate {0} unlocked via {1}.";

    // Currency.
    public const String kCurrencyGiven = "Coins given: {0}";

    // Currency store.
    public const String kStoreEntered = "Store entered : {0}.";
    /// <summary>
    /// Both purchase messages take one argument, and a second argument would be ignored.
    /// </summary>
    public const String kPurchaseStarted = "Purchase started: {0}.";
    public const String kPurchaseCompleted = "Purchase completed: {0}.";

    // IAP Purchases..
    public const String kInAppPurchaseStarted = "IAP purchase started: {0}.";

    /// <summary>
    /// Failed and cancelled add a second slot after the first sentence, so formatting with "pack"
    /// and "timeout" gives "IAP purchase failed : pack. timeout".
    /// </summary>
    public const String kInAppPurchaseFailed = "IAP purchase failed : {0}. {1}";
    public const String kInAppPurchaseCancelled = "IAP purchase cancelled : {0}. {1}";
    public const String kInAppPurchaseDeferred = "IAP purchase deferred: {0}.";
    public const String kInAppPurchaseAwaitingValidation = "IAP purchase awaiting validation : {0}.";
    public const String kInAppPurchaseValidation = "IAP purchase validation: {0}.";

    public const String kInAppPurchaseCompleted = "IAP purchase completed: {0}.";

    // Account setup.
    // param : {0} = button pressed.
    public const String kMainScreenUIEvent = "Main screen UI event: {0}";

    // param : {0} = button pressed.
    public const String kSettingsMenuUIEvent = "Settings menu UI event: {0}";

    // param : {0} = button pressed.
    public const String kPauseMenuUIEvent = "Pause menu UI event: {0}";

    // param : {0} = button pressed.
    public const String kNavigationMenuUIEvent = "Navigation menu (hand) UI event: {0}";

    // param : {0} = flow execution.
    public const String kLoginFlowEvent = "Login flow : {0}";

    /// <summary>
    /// These login messages contain no slots and can be logged as written without string.Format.
    /// </summary>
    public const String kFacebookLoginStarted = "Started logging into Facebook (not the first time).";
    public const String kFacebookLoginStarted_FirstTime = "Started logging into Facebook (first time).";
    public const String kFacebookLogin = "Logged into Facebook.";
    public const String kFacebookLogout = "Logged out of Facebook.";
    public const String kGamePlatformLoginCompleted = "Logged into Game Platform.";

    /// <summary>
    /// Has an empty body, and an instance holds no state because every member is const.
    /// </summary>
    public HomeHelpshiftBreadCrumbs() {
    }
}
