using System;
using UnityEngine;

public class ADM : MonoBehaviour {
	
	private const string CLASS_NAME = "com.home.admplugin.ADMNotificationManager";
	
	// Our ADM listener Unity object
	private static GameObject _admReceiver = null;
	
	public static void Initialize () {
		// Check for initialization.
		if (Application.platform == RuntimePlatform.Android && _admReceiver == null) {
			// Create our unity ADM receiver object. We need this so ADM callbacks
			// can be done through the unity messaging system
			_admReceiver = new GameObject("ADMReceiver");
			_admReceiver.AddComponent<ADMReceiver>();
		}
	}

	public static void RegisterADM () {
		// Registers our device with ADM.
		if (Application.platform == RuntimePlatform.Android) {
			// Each call opens and disposes its own Java class handle.
			using (AndroidJavaClass jc = new AndroidJavaClass (CLASS_NAME)) {
				if (jc != null) {
					jc.CallStatic ("register");
				}
			}
		}
	}
	
	public static void UnregisterADM () {
		// Unregisters our device from ADM.
		if (Application.platform == RuntimePlatform.Android) {
			using (AndroidJavaClass jc =
			       new AndroidJavaClass (CLASS_NAME)) {
				if (jc != null) {
					jc.CallStatic ("unregister");
				}
			}
		}
	}
	
	public static string GetRegistrationId () {
		// Returns our ADM registration id, or null if not set.
		if (Application.platform == RuntimePlatform.Android) {
			using (AndroidJavaClass jc = new AndroidJavaClass (CLASS_NAME)) {
				if (jc != null) {
					return jc.CallStatic<string> ("getRegistrationId");
				}
			}
		}
		// Off Android this always returns null, so callers can't tell that apart from an unset id.
		return null;
	}

	/// <summary>
	/// Handlers are stored in static fields on ADMReceiver, so they can be set before Initialize,
	/// and each call replaces the previous handler.
	/// </summary>
	public static void SetErrorCallback(Action<string> onError) {
		ADMReceiver._onError = onError;
	}

	public static void SetMessageCallback(Action<string> onMessage) {
		ADMReceiver._onMessage = onMessage;
	}
			  
	public static void SetRegisteredCallback(Action<string> onRegistered) {
		ADMReceiver._onRegistered = onRegistered;
	}
	
	public static void SetUnregisteredCallback(Action<string> onUnregistered) {
		ADMReceiver._onUnregistered = onUnregistered;
	}
}
