/*
 * Wraps the native ADM push addon in a scene singleton. Start initializes the addon and forwards
 * its error, message, registration and unregistration callbacks to the matching C# events. It then
 * requests registration. A callback that fires while its event has no subscriber is dropped.
 * RegisterAmazonDeviceId is a coroutine that requests registration and then waits frame by frame
 * until the addon reports a non-null registration id.
 */
using System;
using System.Collections;
using UnityEngine;

public class ADMPushNotification : MonoBehaviour
{
    public event Action<string> OnRegistered;
    public event Action<string> OnUnregistered;
    public event Action<string> OnMessage;
    public event Action<string> OnError;
 
    public static ADMPushNotification Instance { get { return sInstance; } }


    /// <summary>
    /// Set in Awake, so the last instance to awake replaces any earlier one, and Instance is null
    /// until some instance has awoken.
    /// </summary>
    private static ADMPushNotification sInstance;
    
    private void Awake()
    {
        sInstance = this;
    }

    /// <summary>
    /// Unity runs this after Awake, so Instance is already set. All four callbacks are set before
    /// the registration request is made, so the result of that request reaches the events.
    /// </summary>
    private void Start() 
    {
        // Initialize addon
        ADM.Initialize();
 
        // Register if we get some errors in the operation.
        ADM.SetErrorCallback((string errorId) =>
        {
            if (OnError != null)
                OnError(errorId);
        });
        
        // Register callback to catch if ADM message is Received
        ADM.SetMessageCallback((string message) =>
        {
            if (OnMessage != null)
                OnMessage(message);
        });
        
        // Register if we successfully register.
        ADM.SetRegisteredCallback((string registrationId) =>
        {
            if (OnRegistered != null)
                OnRegistered(registrationId);
        });
 
        // Register if we successfully unregister.
        ADM.SetUnregisteredCallback((string registrationId) =>
        {
            if (OnUnregistered != null)
                OnUnregistered(registrationId);
        });

		RegisterToADM();
    }
    
    public void RegisterToADM()
    {
		ADM.RegisterADM();
    }

    public void UnregisterFromADM()
    {
		ADM.UnregisterADM();
    }

    public string GetRegistrationId()
    {
         return ADM.GetRegistrationId();
    }

    public IEnumerator RegisterAmazonDeviceId()
    {
        // The request is skipped when no instance has awoken, but the waiting loop below still
        // reads Instance.
        if (ADMPushNotification.Instance != null)
        {
            ADMPushNotification.Instance.RegisterToADM();
            
        }
        
        yield return null;
        
        // Polls once per frame, and the loop ends only when the addon returns a non-null id, so
        // the coroutine keeps running for as long as no id is available.
        while(ADMPushNotification.Instance.GetRegistrationId() == null)
        {
            yield return null;
        }
        
        string registrationId = ADMPushNotification.Instance.GetRegistrationId();
    }

    

}
