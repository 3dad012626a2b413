/*
 * Debug buttons for notifications. One schedules a local test notification. The other sends a
 * numbered test push to the logged-in player's friends through the server command manager.
 */
using UnityEngine;
using System.Reflection;
using System.Collections.Generic;

public class DebugSectionNotifications : DebugSection 
{

    [DebugAction]
    public System.Action GenerateLocalNotification;
    [DebugAction]
    public System.Action SendTestPushNotification;

    /// <summary>
    /// Counts the pushes actually sent, so each message text differs. It starts at 0 for every new
    /// component and is not saved.
    /// </summary>
    int _testPushId = 0;
    
    public override void OnValueChanged( FieldInfo fieldInfo )
    {
        switch( fieldInfo.Name )
        {
            case "GenerateLocalNotification":
            {
                string notificationID = "TestNotification";
                // The text is localized for this ID before UpdateNotification is called with the
                // same ID, so both calls must share notificationID.
                NotificationLocalManager.Instance.LocalizeNotificationText(notificationID, "TestTitle", "TestBody");
                NotificationLocalManager.Instance.UpdateNotification(notificationID, 2);
                break;
            }
            case "SendTestPushNotification":
            {
                if(ServerCommandManager.Instance.IsLoggedInFacebook())
                {
                    // The coroutine is started by method name, so renaming it breaks this call
                    // without a compile error. The push below is sent without waiting for the
                    // coroutine to finish.
                    GCMPushNotification.Instance.StartCoroutine("RegisterAndroidPhoneId");

                    List<string> fbFriendsList = new List<string>();
                    if(ServerCommandManager.Instance.FriendList != null && ServerCommandManager.Instance.FriendList.Result != null)
                    {
                        for (int i = 0; i < ServerCommandManager.Instance.FriendList.Result.Count; ++i)
                        {
                            fbFriendsList.Add(ServerCommandManager.Instance.FriendList.Result[i].Id);
                        }
                    }
                    // With no friend IDs, nothing is sent and the counter stays put. Example: two
                    // friends and a counter of 3 send "Push Notification TEST 3" to both friends,
                    // and the counter then becomes 4.
                    if(fbFriendsList.Count > 0)
                    {
                        MirrorsPlayer.PushdPayload updateEnergyGift = new MirrorsPlayer.PushdPayload();
                        updateEnergyGift.NotificationId = 999;
                        updateEnergyGift.SummaryMode = true;
                        updateEnergyGift.Msg = "Push Notification TEST " + _testPushId;
                        
                        MirrorsPlayer.PushDirectNotification pushDirectNotif = new MirrorsPlayer.PushDirectNotification();
                        pushDirectNotif.Payload = updateEnergyGift;
                        pushDirectNotif.FriendsList = fbFriendsList;
                        ServerCommandManager.Instance.PushDirectNotif(pushDirectNotif);
                        _testPushId++;
                    }
                }

                break;
            }
            default:
                break;
        }
    }
}
