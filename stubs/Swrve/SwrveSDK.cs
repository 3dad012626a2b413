// Stand-in for the Swrve SDK object (SwrveSDK): keeps the events and user properties logged in the run (each also a
// line of analytics.log in the data folder), takes its user resources and in-app messages from swrve.json in the data
// folder (the run's campaigns), else from Resources/swrve_resources.json, and shows a message when an event that
// triggers it is logged. A push notification that reaches the device goes to its push listener. No network.
// File format: {"resources": [{"uid": "...", "item_class": "...", "attr": "value", ...}],
//               "messages": [{"trigger": "triggers.X", "buttons": [{"action": "custom action"}, {}]}]}
// (a button without "action" dismisses).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using Swrve;
using Swrve.Messaging;
using Swrve.ResourceManager;
using UnityEngine;

public class SwrveSDK
{
	public const string DataFile = "swrve.json";

	public readonly List<KeyValuePair<string, Dictionary<string, string>>> Events = new List<KeyValuePair<string, Dictionary<string, string>>>();
	public readonly Dictionary<string, string> UserProperties = new Dictionary<string, string>();
	public Action ResourcesUpdatedCallback;
	public ISwrveMessageListener GlobalMessageListener;
	public ISwrveCustomButtonListener GlobalCustomButtonListener;
	public ISwrveMessageAnimator GlobalMessageAnimator;
	public ISwrveTriggeredMessageListener TriggeredMessageListener;
	public ISwrvePushNotificationListener PushNotificationListener;

	private MonoBehaviour _container;
	private List<SwrveMessage> _messages = new List<SwrveMessage>();

	public SwrveResourceManager ResourceManager { get; private set; }
	public string UserId { get; private set; }
	public SwrveMessageFormat CurrentFormat { get; private set; }

	/// <summary>
	/// appId and apiKey are not used here, while the real SDK needs them to reach Swrve's servers.
	/// </summary>
	public void Init(MonoBehaviour container, int appId, string apiKey)
	{
		_container = container;
		UserId = PlayerPrefs.GetString("swrve_user_id", string.Empty);
		if (UserId == string.Empty)
		{
			UserId = Guid.NewGuid().ToString();
			PlayerPrefs.SetString("swrve_user_id", UserId);
		}
		ResourceManager = new SwrveResourceManager();
		LoadData();
	}

	/// <summary>
	/// Rereads the local data file rather than fetching resources and campaigns from Swrve's
	/// servers as the real SDK does.
	/// </summary>
	public void RefreshUserResourcesAndCampaigns()
	{
		LoadData();
		if (ResourcesUpdatedCallback != null)
		{
			ResourcesUpdatedCallback();
		}
	}

	public void NamedEvent(string name, Dictionary<string, string> payload)
	{
		Log(name, payload);
		SwrveMessage message = GetMessageForEvent(name, payload);
		if (message == null || CurrentFormat != null)
		{
			return;
		}
		if (TriggeredMessageListener != null)
		{
			TriggeredMessageListener.OnMessageTriggered(message);
			return;
		}
		CurrentFormat = new SwrveMessageFormat(message);
		if (GlobalMessageAnimator != null)
		{
			GlobalMessageAnimator.InitMessage(CurrentFormat);
		}
		if (GlobalMessageListener != null)
		{
			GlobalMessageListener.OnShow(CurrentFormat);
		}
		_container.StartCoroutine(ShowMessage(CurrentFormat));
	}

	public void UserUpdate(Dictionary<string, string> attributes)
	{
		foreach (KeyValuePair<string, string> item in attributes)
		{
			UserProperties[item.Key] = item.Value;
		}
		AnalyticsLog.Append("swrve", "user " + SellariaMiniJSON.Json.Serialize(attributes));
	}

	// A push notification that the device received, with its fields, as the SDK hands it to the game.
	public void NotificationReceived(Dictionary<string, object> notification)
	{
		if (PushNotificationListener != null)
		{
			PushNotificationListener.OnNotificationReceived(notification);
		}
	}

	public void CurrencyGiven(string givenCurrency, double amount)
	{
		Log("currency_given", "given_currency", givenCurrency, "given_amount", amount.ToString(CultureInfo.InvariantCulture));
	}

	public void Purchase(string item, string currency, int cost, int quantity)
	{
		Log("purchase", "item", item, "currency", currency, "cost", cost.ToString(), "quantity", quantity.ToString());
	}

	public void Iap(int quantity, string productId, double productPrice, string currency, IapRewards rewards, string receipt, string signature)
	{
		Log("iap", "product_id", productId, "quantity", quantity.ToString(), "cost", productPrice.ToString(CultureInfo.InvariantCulture),
			"local_currency", currency, "rewards", string.Join(",", rewards.Currencies), "receipt", receipt, "signature", signature);
	}

	public SwrveMessage GetMessageForEvent(string eventName, IDictionary<string, string> payload)
	{
		return _messages.Find(m => m.Trigger == eventName);
	}

	// What a tap on a button of the message on screen does.
	public void PressButton(SwrveButton button)
	{
		if (button.ActionType == SwrveActionType.Custom && GlobalCustomButtonListener != null)
		{
			GlobalCustomButtonListener.OnAction(button.Action);
		}
		if (CurrentFormat != null && (button.ActionType == SwrveActionType.Dismiss || TriggeredMessageListener == null))
		{
			CurrentFormat.Dismiss();
		}
	}

	private IEnumerator ShowMessage(SwrveMessageFormat format)
	{
		while (!format.Closing || (GlobalMessageAnimator != null && !GlobalMessageAnimator.IsMessageDismissed(format)))
		{
			if (GlobalMessageAnimator != null)
			{
				GlobalMessageAnimator.AnimateMessage(format);
			}
			if (GlobalMessageListener != null)
			{
				GlobalMessageListener.OnShowing(format);
			}
			yield return null;
		}
		CurrentFormat = null;
		if (GlobalMessageListener != null)
		{
			GlobalMessageListener.OnDismiss(format);
		}
	}

	private void Log(string name, params string[] pairs)
	{
		Dictionary<string, string> payload = new Dictionary<string, string>();
		for (int i = 0; i < pairs.Length; i += 2)
		{
			payload[pairs[i]] = pairs[i + 1];
		}
		Log(name, payload);
	}

	private void Log(string name, Dictionary<string, string> payload)
	{
		Events.Add(new KeyValuePair<string, Dictionary<string, string>>(name, payload));
		AnalyticsLog.Append("swrve", "event " + name + " " + SellariaMiniJSON.Json.Serialize(payload));
	}

	private void LoadData()
	{
		string json = null;
		string file = Path.Combine(Application.persistentDataPath, DataFile);
		if (File.Exists(file))
		{
			json = File.ReadAllText(file);
		}
		else
		{
			TextAsset asset = Resources.Load<TextAsset>("swrve_resources");
			json = asset != null ? asset.text : null;
		}
		_messages.Clear();
		ResourceManager.UserResources = null;
		if (json == null)
		{
			return;
		}
		using (JsonDocument doc = JsonDocument.Parse(json))
		{
			JsonElement list;
			Dictionary<string, SwrveResource> resources = new Dictionary<string, SwrveResource>();
			if (doc.RootElement.TryGetProperty("resources", out list))
			{
				foreach (JsonElement item in list.EnumerateArray())
				{
					Dictionary<string, string> attributes = new Dictionary<string, string>();
					foreach (JsonProperty p in item.EnumerateObject())
					{
						attributes[p.Name] = p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText();
					}
					string uid;
					resources[attributes.TryGetValue("uid", out uid) ? uid : resources.Count.ToString()] = new SwrveResource(attributes);
				}
			}
			ResourceManager.UserResources = resources;
			if (doc.RootElement.TryGetProperty("messages", out list))
			{
				foreach (JsonElement item in list.EnumerateArray())
				{
					SwrveMessage message = new SwrveMessage(item.GetProperty("trigger").GetString());
					JsonElement buttons;
					if (item.TryGetProperty("buttons", out buttons))
					{
						foreach (JsonElement b in buttons.EnumerateArray())
						{
							JsonElement action;
							message.Buttons.Add(b.TryGetProperty("action", out action) ? new SwrveButton(SwrveActionType.Custom, action.GetString()) : new SwrveButton(SwrveActionType.Dismiss, string.Empty));
						}
					}
					_messages.Add(message);
				}
			}
		}
	}
}
