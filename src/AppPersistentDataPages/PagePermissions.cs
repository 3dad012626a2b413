/*
 * Stores whether the push-notification prompt was asked and a permission state for each
 * notification category, and persists both in Blob as JSON. The states live in a map from enum
 * value to int. SetNotificationPermissionsState writes to that map.
 * GetCombinedNotificationPermissionState folds every category into one state, which
 * IsNotificationAllowed and MustAskNotificationPermission combine with an A/B testing switch.
 * Serialize nests the map as a JSON string under np, and Deserialize parses that string a second
 * time.
 */
using System.Collections.Generic;
using System;
namespace AppPersistentDataPages
{	
	public class PagePermissions : PlayerProfilePage
	{
		/// <summary>
		/// The underlying int of each member is the key stored in the permission map, so reordering
		/// or inserting members changes the meaning of saved data.
		/// </summary>
		public enum NotificationPermission
		{
			None,
			LifeRefill,
			ProgressionGate,
			HighScore,
			Helpshift,
		}
		
		/// <summary>
		/// These ints are what gets saved, and they are cast back to this enum on read, so member
		/// order must stay stable.
		/// </summary>
		public enum NotificationPermissionState
		{
			Unknown,
			Given,
			Denied,
			Postponed,
		}
		
		#region Properties
		public bool PushNotificationsPermissionAsked
		{
			get { return _pushNotificationsPermissionAsked; }
			set { if(_pushNotificationsPermissionAsked != value) { Unsync(); _pushNotificationsPermissionAsked = value; } }
		}
		#endregion  
		
		#region PlayerProfilePage
		public override void Deserialize()
		{
			var blobString = !string.IsNullOrEmpty(Blob) ? Blob : "{}";
			var dictionary = SellariaMiniJSON.Json.Deserialize(blobString) as Dictionary<string, object>;
			_pushNotificationsPermissionAsked = PersistentDataHelper.GetBool(dictionary, "pna", false);
			// The map is cleared first so that entries loaded earlier don't survive a reload when
			// the blob lacks them.
			_notificationPermissions.Clear();
			var permissionStates = PersistentDataHelper.GetString(dictionary, "np", string.Empty);
			if (!string.IsNullOrEmpty(permissionStates))
			{
				var stateDict = SellariaMiniJSON.Json.Deserialize(permissionStates) as Dictionary<string, object>;
				if (stateDict != null)
				{
					foreach (var kvp in stateDict)
					{
						// Keys come back from the parser as strings and numbers as long, hence the
						// string-to-int conversion and the double cast.
						_notificationPermissions[StringExtensions.ToInt(kvp.Key)] = (int)(long)kvp.Value;
					}
				}
			}
		}

		public override void Serialize()
		{
			var dictionary = new Dictionary<string, object>();
			dictionary["pna"] = _pushNotificationsPermissionAsked;
			// The map becomes a JSON string stored as the np value, not a nested object.
			dictionary["np"] = SellariaMiniJSON.Json.Serialize(_notificationPermissions);
			
			Blob = SellariaMiniJSON.Json.Serialize(dictionary);
			return;
		}
		#endregion //PlayerProfilePage
		
		public NotificationPermissionState GetNotificationPermissionsState(NotificationPermission permission)
		{
			int state;
			// A category with no stored entry reads as Unknown.
			if (_notificationPermissions.TryGetValue((int)permission, out state))
				return (NotificationPermissionState)state;
			return NotificationPermissionState.Unknown;
		}
		
		public bool IsNotificationAllowed(NotificationPermission permission)
		{
			// Returns true when the OSControlledNotifications A/B feature is on; otherwise it
			// returns true only when at least one category is Given.
			return Database.Instance.ABTestingData.IsFeatureEnabled(ABTestingData.ABTestedFeatures.OSControlledNotifications) || GetCombinedNotificationPermissionState() == NotificationPermissionState.Given;
		}
		
		public bool MustAskNotificationPermission(NotificationPermission permission)
		{
			var previousPermissionState = GetCombinedNotificationPermissionState();
			// Never asks while OSControlledNotifications is on. Otherwise it asks while the
			// combined state is Unknown or Postponed, and stops once any category is Given or one
			// is Denied with none Given.
			return !Database.Instance.ABTestingData.IsFeatureEnabled(ABTestingData.ABTestedFeatures.OSControlledNotifications) && (previousPermissionState == NotificationPermissionState.Unknown || previousPermissionState == NotificationPermissionState.Postponed);
		}
		
		public void SetNotificationPermissionsState(NotificationPermission permission, NotificationPermissionState state)
		{
			// Unsync is called even when the stored state is unchanged.
			_notificationPermissions[(int)permission] = (int)state;
			Unsync();
		}
		
		#region Private Members
		private bool _pushNotificationsPermissionAsked;
		private Dictionary<int, int> _notificationPermissions = new Dictionary<int, int>();
		
		/// <summary>
		/// Precedence is Given over Denied over Postponed over Unknown, checked across every enum
		/// member including None. Example: LifeRefill Postponed and HighScore Denied give Denied;
		/// adding Helpshift Given returns Given as soon as the loop reaches it.
		/// </summary>
		private NotificationPermissionState GetCombinedNotificationPermissionState()
		{
			var combinedState = NotificationPermissionState.Unknown;
			foreach (NotificationPermission permission in Enum.GetValues(typeof(NotificationPermission)))
			{
				var permissionState = GetNotificationPermissionsState(permission);
				if (permissionState == NotificationPermissionState.Given)
				{
					//If one of the required notifications permissions has been granted, we can proceed safely, no need to disturb the player anymore.
					return NotificationPermissionState.Given;
				}
				
				if (permissionState == NotificationPermissionState.Denied)
				{
					combinedState = NotificationPermissionState.Denied;
				}
				else if (permissionState == NotificationPermissionState.Postponed && combinedState != NotificationPermissionState.Denied)
				{
					combinedState = NotificationPermissionState.Postponed;
				}
			}
			return combinedState;
		}
		#endregion //Private Members
	}
}
