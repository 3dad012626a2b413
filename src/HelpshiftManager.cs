/*
 * Wraps a Helpshift SDK instance behind a scene singleton so game code can show FAQ and
 * conversation screens, set user details, leave breadcrumbs and route pushes. Every public SDK
 * call first goes through CheckInstall, which asks the assigned CallbackGameObject whether the
 * feature is enabled and installs the SDK lazily on first use. Methods that open a support screen
 * turn music off through SessionBegan. The callback object later calls
 * InternalTriggerHelpshiftSessionEndedCallbacks, which turns music back on if the saved setting
 * allows it and raises OnHelpshiftSessionEnded. Notification counts come back the same way through
 * InternalTriggerAsyncNotificationCountCallbacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Default callback target whose methods do nothing and whose IsEnabled returns false, so a manager
/// wired to this base class skips every SDK call; subclasses override these to receive SDK
/// callbacks, decide whether the feature is on and supply device-token registration.
/// </summary>
public class BaseHelpshiftGameObject : MonoBehaviour
{
    virtual public void didReceiveNotificationCount(string count)
    { }

    virtual public void helpshiftSessionEnded(string noop)
    { }

    virtual public void updateMetaData()
    { }

    virtual public bool IsEnabled()
    {
        return false;
    }

    virtual public void RegisterDeviceToken()
    {}
}

public class HelpshiftManager : MonoBehaviour
{
    /// <summary>
    /// Keys of the config dictionary built by the three FAQ show methods and ShowConversation and
    /// passed to the SDK.
    /// </summary>
    const string kConfigRequireEmail = "requireEmail";
    const string kConfigEnableFullPrivacy = "enableFullPrivacy";
    const string kConfigEnableContactUs = "enableContactUs";

    /// <summary>
    /// Each FAQ show method turns these values into the strings "always", "never" and
    /// "after_viewing_faqs" under kConfigEnableContactUs; ShowConversation takes no ContactUs
    /// value.
    /// </summary>
    public enum ContactUs
    {
        Always = 0,
        Never,
        AfterViewingFAQ,
    }

    [SerializeField]
    public string APIKey;

    [SerializeField]
    public string DomainName;

    [SerializeField]
    public string AppIDiOS;

    [SerializeField]
    public string AppIDAndroid;

    [SerializeField]
    public bool RequireEmail;

    [SerializeField]
    public bool EnableFullPrivacy;

    /// <summary>
    /// Must be assigned, because CheckInstall dereferences it on every call and RegisterDeviceToken
    /// hands the work to it.
    /// </summary>
    [SerializeField]
    public BaseHelpshiftGameObject CallbackGameObject;
    
    /// <summary>
    /// Starting each event with an empty delegate lets the internal trigger methods invoke it
    /// without a null check, even when nothing has subscribed.
    /// </summary>
    public event Action<int> OnNotificationCountUpdate = delegate { };
    public event Action OnHelpshiftSessionEnded = delegate { };

    Helpshift.HelpshiftSdk _support;

    /// <summary>
    /// Set by the most recent Awake, so a second manager in a scene replaces the first; Instance
    /// stays null until some Awake has run.
    /// </summary>
    private static HelpshiftManager sInstance;
    public static HelpshiftManager Instance { get { return sInstance; } }

    /// <summary>
    /// Guards Install so getInstance, install and delegate registration happen once per manager;
    /// _support stays null until then, so Support returns null before the first CheckInstall that
    /// passes.
    /// </summary>
    private bool _installed;
    public Helpshift.HelpshiftSdk Support { get { return _support; } }

    private void Awake()
    {
        sInstance = this;
    }

    public void LeaveBreadCrumb(string value, params object[] formatParams)
    {
        if (!CheckInstall())
        {
            return;
        }

        // Formats only when arguments are given, so a message with literal braces passed alone
        // never goes through string.Format. Example: LeaveBreadCrumb("level {0}", 12) leaves
        // "level 12".
        if (formatParams.Length > 0)
        {
            _support.leaveBreadCrumb(string.Format(value, formatParams));
        }
        else
        {
            _support.leaveBreadCrumb(value);
        }

    }

    public void ClearBreadCrumbs()
    {
        if (!CheckInstall())
        {
            return;
        }
        _support.clearBreadCrumbs();
    }

    public void ShowSingleFAQ(String faqId, ContactUs contactUs)
    {
        if (!CheckInstall())
        {
            return;
        }
		
        // RequireEmail and EnableFullPrivacy are read from the inspector fields on each call, so a
        // change made at runtime applies to the next screen opened.
        Dictionary<string, object> configMap = new Dictionary<string, object>();
        configMap[kConfigRequireEmail] = RequireEmail;
        configMap[kConfigEnableFullPrivacy] = EnableFullPrivacy;


        // A value outside the three cases leaves kConfigEnableContactUs out of the map.
        switch (contactUs)
        {
            case ContactUs.Always:
                configMap[kConfigEnableContactUs] = "always";
                break;
            case ContactUs.Never:
                configMap[kConfigEnableContactUs] = "never";
                break;
            case ContactUs.AfterViewingFAQ:
                configMap[kConfigEnableContactUs] = "after_viewing_faqs";
                break;
        }
        // Music is switched off before the screen opens and comes back only through
        // InternalTriggerHelpshiftSessionEndedCallbacks.
        SessionBegan();
        _support.showSingleFAQ(faqId, configMap);
    }

    public void ShowFAQSection(String sectionId, ContactUs contactUs)
    {
        if (!CheckInstall())
        {
            return;
        }

		Dictionary<string, object> configMap = new Dictionary<string, object>();
        configMap[kConfigRequireEmail] = RequireEmail;
        configMap[kConfigEnableFullPrivacy] = EnableFullPrivacy;

        switch (contactUs)
        {
            case ContactUs.Always:
                configMap[kConfigEnableContactUs] = "always";
                break;
            case ContactUs.Never:
                configMap[kConfigEnableContactUs] = "never";
                break;
            case ContactUs.AfterViewingFAQ:
                configMap[kConfigEnableContactUs] = "after_viewing_faqs";
                break;
        }
        SessionBegan();
        _support.showFAQSection(sectionId, configMap);
    }

    public void ShowFAQs(ContactUs contactUs)
    {
        if (!CheckInstall())
        {
            return;
        }

		Dictionary<string, object> configMap = new Dictionary<string, object>();
        configMap[kConfigRequireEmail] = RequireEmail;
        configMap[kConfigEnableFullPrivacy] = EnableFullPrivacy;

		switch (contactUs)
		{
		    case ContactUs.Always:
                configMap[kConfigEnableContactUs] = "always";
				break;
		    case ContactUs.Never:
                configMap[kConfigEnableContactUs] = "never";
				break;
		    case ContactUs.AfterViewingFAQ:
                configMap[kConfigEnableContactUs] = "after_viewing_faqs";
				break;
		}
		SessionBegan();
        _support.showFAQs(configMap);
    }

    public void SetUserIdentifier(string userId)
    {
        if (!CheckInstall())
        {
            return;
        }
        _support.setUserIdentifier(userId);
    }

    public void SetNameAndEmail(string name, string email)
    {
        if (!CheckInstall())
        {
            return;
        }
        _support.setNameAndEmail(name, email);
    }

    public void RegisterDeviceToken()
    {
        if (!CheckInstall())
        {
            return;
        }
        CallbackGameObject.RegisterDeviceToken();
    }

    public void UnregisterDeviceToken()
    {
        if (!CheckInstall())
        {
            return;
        }
        // Passes an empty string to the SDK in place of a real token; ShowConversation takes this
        // path when push notifications are not wanted.
        _support.registerDeviceToken(string.Empty);
    }

    public void HandlePushNotification(string issueId)
    {
        if (!CheckInstall())
        {
            return;
        }
        _support.handlePushNotification(issueId);
    }

    public void ShowConversation(string userId, string name, string email, bool withPushNotifications)
    {
        if (!CheckInstall())
        {
            return;
        }
        
        // These calls repeat CheckInstall, which only does a flag test once installed; user
        // details are set before the conversation screen is opened.
        SetUserIdentifier(userId);
        SetNameAndEmail(name, email);

        Dictionary<string, object> configMap = new Dictionary<string, object>();
        configMap[kConfigRequireEmail] = RequireEmail;
        configMap[kConfigEnableFullPrivacy] = EnableFullPrivacy;

        // Through the callback object, registration can finish later, once a registration id
        // arrives, so the token may reach the SDK after the conversation is already showing.
        if (withPushNotifications)
        {
            RegisterDeviceToken();
        }
        else
        {
            UnregisterDeviceToken();
        }

        SessionBegan();
        _support.showConversation(configMap);
    }

    #region Notification count
    /// <summary>
    /// Returns -1 when the feature is disabled, so callers can tell that case apart from a real
    /// count of zero.
    /// </summary>
    public int GetNotificationCount(bool isAsync)
    {
        if (!CheckInstall())
        {
            return -1;
        }
        return _support.getNotificationCount(isAsync);
    }

    /// <summary>
    /// Called by the callback object when the SDK reports a count, which it passes on to
    /// OnNotificationCountUpdate subscribers.
    /// </summary>
    public void InternalTriggerAsyncNotificationCountCallbacks(int count)
    {
        OnNotificationCountUpdate(count);
    }
    #endregion
	
    public void InternalTriggerHelpshiftSessionEndedCallbacks()
    {
		// Turns music back on only when the player's saved setting has it on, which undoes
		// SessionBegan without unmuting a game the player muted.
		if (AppPersistentData.Settings.MusicOn)
		{
			AudioController.EnableMusic(true);
		}
        OnHelpshiftSessionEnded();
    }
	
	#region Private functions
    /// <summary>
    /// Returns false without installing while the callback object reports the feature disabled, so
    /// the SDK is never touched; the first call after it is enabled installs it.
    /// </summary>
    bool CheckInstall()
    {
        if (!CallbackGameObject.IsEnabled())
        {
            return false;
        }

        if (!_installed)
        {   
            Install();            
        }
        return true;
    }

    /// <summary>
    /// The flag is set only after all three SDK calls return, so an exception during install leaves
    /// it false and the next CheckInstall tries again.
    /// </summary>
    void Install()
    {
        _support = Helpshift.HelpshiftSdk.getInstance();
        _support.install();
        _support.registerSessionDelegates();
        _installed = true;
    }
    
	void SessionBegan()
	{
		AudioController.EnableMusic(false);
	}
	#endregion
}
