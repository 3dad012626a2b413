/*
 * Turns Swrve push notification payloads into player inbox messages, or hands Helpshift pushes to
 * HelpshiftManager. Received and opened pushes take the same path. The "text" value becomes the
 * body, recognised keys are copied into a string dictionary, and a payload whose message_center
 * value is "true" gets defaults filled in and is saved. Saving before a game session starts queues
 * the data. The constructor subscribes to GameFlowManager's session-start event, which drains the
 * queue in arrival order, so GameFlowManager.Instance must exist when the listener is created.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Swrve;

public class SwrvePushNotificationListener: ISwrvePushNotificationListener
{
	#region ISwrvePushNotificationListener implementation

    public void OnNotificationReceived(Dictionary<string, object> notificationJson) {
		OnManageAndroidPushNotification(notificationJson);
	}

    public void OnOpenedFromPushNotification(Dictionary<string, object> notificationJson) {
		OnManageAndroidPushNotification(notificationJson);
	}
	
	private void OnManageAndroidPushNotification(Dictionary<string, object> notificationJson) {
		object notificationObject;
        // Without a "text" key, the body falls back to a fixed string.
        string notificationText = "Empty message";
        if (notificationJson.TryGetValue("text", out notificationObject)) {
            notificationText = (string)notificationObject;
		}
		
		ParseDictionary(notificationJson, notificationText);
    }
	
    private void ParseDictionary(IDictionary dic, string notificationText)
    {
    	string message = "Empty message";
        // Null or empty text gets the same fallback, so "message" is always set.
        if (!string.IsNullOrEmpty(notificationText)) {
    		message = notificationText;
		}
		
		string tempValue;
		DateTime tempDateValue;
		Dictionary<string, string> pushNotificationData = new Dictionary<string, string>();
		pushNotificationData["message"] = message;
		// Only the listed keys are kept, each value cast to string. endDate is stored as ticks
		// text, and an unparseable endDate is dropped so the default below replaces it.
		foreach (DictionaryEntry item in dic)
        {
			if ((string)item.Key == "actionType") {
				pushNotificationData["actionType"] = (string)item.Value;
			} else if ((string)item.Key == "actionParams") {
				pushNotificationData["actionParams"] = (string)item.Value;
			} else if ((string)item.Key == "message_center") {
				pushNotificationData["message_center"] = (string)item.Value;
			} else if ((string)item.Key == "id") {
				pushNotificationData["id"] = (string)item.Value;
			} else if ((string)item.Key == "shortText") {
				pushNotificationData["shortText"] = (string)item.Value;
			} else if ((string)item.Key == "endDate") {
				if (DateTime.TryParse((string)item.Value, out tempDateValue)) {
        			pushNotificationData["endDate"] = tempDateValue.Ticks.ToString();
				}
			} else if ((string)item.Key == "spriteIcon") {
				pushNotificationData["spriteIcon"] = (string)item.Value;
			} else if ((string)item.Key == "origin") {
				pushNotificationData["origin"] = (string)item.Value;
			} else if ((string)item.Key == "issue_id") {
				pushNotificationData["issue_id"] = (string)item.Value;
			}
        }

		// The value must be exactly "true". The Helpshift branch runs only for payloads not sent
		// to the message center.
		if (pushNotificationData.TryGetValue("message_center", out tempValue) && 
			tempValue == "true") {
			
			if (!pushNotificationData.TryGetValue("id", out tempValue)) {
				pushNotificationData["id"] = "swrve_unique_id_" + Guid.NewGuid();
			}
				
			if (!pushNotificationData.TryGetValue("shortText", out tempValue)) {
				pushNotificationData["shortText"] = "MESSAGE FROM SWRVE";
			}
				
			if (!pushNotificationData.TryGetValue("spriteIcon", out tempValue)) {
				pushNotificationData["spriteIcon"] = "CharacterSmekSmall";
			}
				
			if (!pushNotificationData.TryGetValue("endDate", out tempValue)) {
				// A missing end date defaults to one day from now in UTC, stored as ticks like a
				// parsed one.
				tempDateValue = DateTime.UtcNow.AddDays(1);
				pushNotificationData["endDate"] = tempDateValue.Ticks.ToString();
			}
				
			if (!pushNotificationData.TryGetValue("actionType", out tempValue)) {
				// Without an action, the message gets "read_message" with empty parameters.
				pushNotificationData["actionType"] = "read_message";
			}
				
			if (!pushNotificationData.TryGetValue("actionParams", out tempValue)) {
				pushNotificationData["actionParams"] = "";
			}

			SaveToMessageCenter(pushNotificationData);
		} else if (pushNotificationData.TryGetValue("origin", out tempValue) && 
		           tempValue == "helpshift") {
			   // Only the issue_id is passed to Helpshift. Nothing is saved to the inbox.
			   HelpshiftManager.Instance.HandlePushNotification(pushNotificationData["issue_id"]);
		}
	}
	
	/// <summary>
	/// Holds payloads that arrive before a game session has started, in arrival order.
	/// </summary>
	private Queue<Dictionary<string, string>> pushNotificationDataQueue = new Queue<Dictionary<string, string>>();
	public SwrvePushNotificationListener() {
		GameFlowManager.Instance.OnGameSessionStarted += OnGameSessionStarted;
	}
	
	private void OnGameSessionStarted() {
		while (pushNotificationDataQueue.Count > 0) {
			SaveToMessageCenter(pushNotificationDataQueue.Dequeue());
		}
	}
	private void SaveToMessageCenter(Dictionary<string, string> pushNotificationData) {
		if (!GameFlowManager.Instance.IsGameSessionStarted) {
			pushNotificationDataQueue.Enqueue(pushNotificationData);
			return;
		}
		
		// ParseDictionary has already filled every key read here, either from the payload or from
		// a default.
		string id = pushNotificationData["id"];
			
		string message = pushNotificationData["message"];
			
		string spriteIcon = pushNotificationData["spriteIcon"];
		
		string url = pushNotificationData["actionParams"];

		// endDate holds ticks as text. For example, "638000000000000000" converts back to that
		// long value.
		long endDateTicks = Convert.ToInt64(pushNotificationData["endDate"]);
			
		HomePlayerProfile.Messages.AddNewMessage(MessageData.MessageType.FromSwrve, 
		                                         string.Empty, 
		                                         pushNotificationData["shortText"], 
		                                         message, 
		                                         string.Empty, 
		                                         spriteIcon, 
		                                         false, 
		                                         false, 
		                                         0, 
		                                         id, 
		                                         pushNotificationData["actionType"],
		                                         url, 
		                                         endDateTicks, 
		                                         string.Empty);
	}

	#endregion
}
