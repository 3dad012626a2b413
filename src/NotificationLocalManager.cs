/*
 * Schedules and cancels Android local notifications from a configured list of named entries. It
 * also hands a callback the message the native side reports when the app starts or resumes. Public
 * calls find an entry by name, then go through _updateNotification_private, which cancels the
 * native notification for that name before it optionally schedules a new one. Update polls the
 * native receiver once, and OnApplicationPause re-arms that poll on each resume. Scheduling and
 * cancelling errors are logged as warnings, and polling errors are ignored.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;
public class NotificationLocalManager : MonoBehaviour {
	
	[Serializable]
	public class NotificationData
	{
		public string NotificationName;
		public string TitleText;
		public string BodyText;
		public int DefaultSecond;
	}
	
	public Action<string>	LocalNotificationReceived;
	public NotificationData[]   ListNotification;
	
	private bool				_verifyNotificationCount=true;
		
	public static NotificationLocalManager Instance { get; private set; }

#region Public methodes
	public void UpdateNotification(string Notification,int SecondsToSignal=0)
	{
		NotificationData data=FindNotification(Notification);
		if (data!=null)
		{
			// If neither the argument nor the entry's default gives a delay, the call returns
			// early and leaves any scheduled notification untouched.
			if (data.DefaultSecond==0&&SecondsToSignal==0) return;
			// A nonzero argument overrides DefaultSecond. For example, argument 0 with default
			// 3600 schedules in 3600 seconds, and argument 60 schedules in 60.
			_updateNotification_private(data,(SecondsToSignal!=0)?SecondsToSignal:data.DefaultSecond);
		}
	}
	
	public void CancelNotification(string Notification)
	{
		NotificationData data=FindNotification(Notification);
		if (data!=null)
		{
			// A delay of zero makes the private method cancel without rescheduling.
			_updateNotification_private(data,0);
		}
	}
	
	public void LocalizeNotificationText(string Notification,string Title,string Body)
	{
		NotificationData data=FindNotification(Notification);
		if (data!=null)
		{
			// The new text changes the shared config entry and takes effect only on the next
			// schedule, because that is when TitleText and BodyText are read.
			data.TitleText=Title;
			data.BodyText=Body;
		}
	}
#endregion

#region Unity methodes
	private void Awake()
	{
		Instance = this;
	}
	
	private void Start()
	{
	}
	
	private void Update()
	{
		if (_verifyNotificationCount)
		{
			try{
				AndroidJavaObject NotificationManager = new AndroidJavaClass("com.androidnative.localnotification.LocalNotificationReceiver");
				if (NotificationManager!=null)
				{
					// The returned string goes to LocalNotificationReceived whenever a subscriber
					// is attached, even if no message was stored.
					string sMessage=NotificationManager.CallStatic<string>("GetLocalNotificationMessageAndResetIt");
					if (LocalNotificationReceived!=null)
						LocalNotificationReceived(sMessage);
				}
			}catch(Exception ){}
		    // The flag is cleared even when the native call throws, so polling happens once per
		    // start or resume, not every frame.
		    _verifyNotificationCount=false;
		}	
	}
	
	private void OnApplicationPause( bool pausedStatus )
	{
		// Resuming passes false, which sets the flag so the next Update polls again. Pausing
		// clears it.
		_verifyNotificationCount=!pausedStatus;
	}
#endregion

#region Private methodes
	private NotificationData FindNotification(string Notification)
	{
		// A null or empty name returns null, so every public method silently does nothing.
		if (String.IsNullOrEmpty(Notification))
			return null;
		// This is a linear scan that returns the first match. If two entries share a name, only
		// the first can be reached.
		foreach(NotificationData data in ListNotification)
		{
			if (data.NotificationName==Notification)
				return data;
		}	
		return null;	
	}
		
	private void _updateNotification_private(NotificationData Notification, int SecondsToSignal)
	{
		//Cancel previous notification
	    AndroidCancelLocalNotification(Notification.NotificationName.GetHashCode(),Notification.TitleText, Notification.BodyText);
	    // Only a nonzero delay schedules again, reusing the ID derived from the name's hash that
	    // the cancel just used.
	    if (SecondsToSignal!=0)
			AndroidScheduleLocalNotification(Notification.NotificationName.GetHashCode(), Notification.TitleText, Notification.BodyText, SecondsToSignal);
	}
	
	private void _removeNotification_private(string NotifName){
	}

	
	/// <summary>
	/// Gets the application context from UnityPlayer's currentActivity and passes it, with the ID,
	/// texts and delay, to the native controller's static scheduleNotification.
	/// </summary>
	private static void AndroidScheduleLocalNotification(int uniqueID, string title, string message, int seconds) {
		try{
		    AndroidJavaClass classPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		    AndroidJavaObject currentActivity = classPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		    AndroidJavaObject context = currentActivity.Call<AndroidJavaObject>("getApplicationContext");
		    AndroidJavaClass LocalNotification = new AndroidJavaClass("com.androidnative.localnotification.LocalNotificationsController");
	        LocalNotification.CallStatic("scheduleNotification",context, uniqueID, title, message, seconds);
		}catch(Exception ex)
		{
			Debug.LogWarning(ex.Message);
		}
	}
	
	/// <summary>
	/// Uses the same context lookup as scheduling and calls the native cancelNotification with the
	/// ID and texts. A failure is logged, not thrown.
	/// </summary>
	private static void AndroidCancelLocalNotification(int uniqueID, string title, string message) {
		try{
			AndroidJavaClass  classPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		    AndroidJavaObject currentActivity = classPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		    AndroidJavaObject context = currentActivity.Call<AndroidJavaObject>("getApplicationContext");
		    AndroidJavaClass LocalNotification = new AndroidJavaClass("com.androidnative.localnotification.LocalNotificationsController");
		    LocalNotification.CallStatic("cancelNotification", context,uniqueID, title, message);
		}catch(Exception ex)
		{
			Debug.LogWarning(ex.Message);
		}
	}
#endregion

}
