/*
 * Wraps the GCM plugin as a scene singleton. Start initialises the plugin and forwards its message
 * and registration callbacks to the OnMessage and OnRegister events. It then requests registration
 * with SENDER_IDS. The RegisterAndroidPhoneId coroutine waits for registration and then subscribes
 * the device's registration id through ServerCommandManager.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GCMPushNotification : MonoBehaviour
{
    public string[] SENDER_IDS = new string[]{ "YOUR_GCM_SENDER_ID" };
    private static GCMPushNotification sInstance;

    public event System.Action<Dictionary<string,object>> OnMessage;
    public event System.Action<string> OnRegister;

    public static GCMPushNotification Instance
    {
        get { return sInstance; }
    }

    void Awake ()
    {
        sInstance = this;
    }

    void Start ()
    {
        GCM.Initialize ();
        GCM.SetErrorCallback ((string errorId) => {
        });
        GCM.SetMessageCallback ((Dictionary<string,object> table) => {
            // An event is raised only when a listener is subscribed, so callbacks that arrive with
            // no listeners are dropped.
            if (OnMessage != null)
            {
                OnMessage (table);
            }
        });
        GCM.SetRegisteredCallback ((string registrationId) => {
            if (OnRegister != null)
            {
                OnRegister (registrationId);
            }
        });
        GCM.SetUnregisteredCallback ((string registrationId) => {
        });
        GCM.SetDeleteMessagesCallback ((int total) => {
        });
        RegisterToGCM ();
    }

    public void RegisterToGCM ()
    {
        GCM.Register (SENDER_IDS);
    }

    public void UnregisterFromGCM ()
    {
        GCM.Unregister ();
    }

    public bool IsRegistered ()
    {
        return GCM.IsRegistered ();
    }

    public string GetRegistrationId ()
    {
        return GCM.GetRegistrationId ();
    }

    public bool IsRegisteredOnServer ()
    {
        return GCM.IsRegisteredOnServer ();
    }

    public long GetLifeSpanOnServer ()
    {
        return GCM.GetRegisterOnServerLifespan ();
    }

    public IEnumerator RegisterAndroidPhoneId ()
    {
        if (Instance != null)
        {
            Instance.RegisterToGCM ();
        }
        // Polls once per frame and stops as soon as either the device or the server reports
        // registration.
        while (!Instance.IsRegistered () && !GCM.IsRegisteredOnServer ())
        {
            yield return null;
        }
        string registrationId = Instance.GetRegistrationId ();  
        
        // Because the loop ends on either condition, this id can be sent before server
        // registration is confirmed.
        ServerCommandManager.Instance.SubscribeSelf (registrationId);
    }
}
