/*
 * Keeps a scene-wide singleton, assigned in Awake, with an IOSToken that only this class can set,
 * and token polling starts switched off. Each application pause or resume goes through
 * HandleRemoteNotifications.
 */
using UnityEngine;

public class RemoteIOSNotificationManager : MonoBehaviour {
    //Singleton
	private static RemoteIOSNotificationManager sInstance;

    // APNs Token 
    public string IOSToken {get; private set;}
    private DeviceTokenConverter _tokenConverter = new DeviceTokenConverter();
    
    private bool pollIOSToken {get;set;}
    
    public static RemoteIOSNotificationManager Instance
    {
        get 
        {
            return sInstance;
        }
    }

	private void Awake()
	{
		// The last instance to awake replaces any earlier one.
		sInstance = this;
        pollIOSToken = false;
	}
	
	// Update is called once per frame
	private void Update () {
	
	}
	
	public void GetIOSDeviceToken()
	{
        
	}
  
    private void RegisterIOSDevice()
    {
    }
    
    private void UnregisterIOSDevice()
    {
    }
    
    private void HandleRemoteNotifications()
    {   
    }
    
    private void OnApplicationPause(bool isPaused)
    {
        HandleRemoteNotifications();
    }    
}
