/*
 * Serves as listener, custom-button handler and animator for Swrve in-app messages. While a
 * message shows, the current view loses focus, the level is paused and tk2d input is turned off.
 * On dismiss these are restored, unless SwrveActionManager has a cached event to trigger first. In
 * that case ReturnToGame runs as that event's callback, and the next OnShow skips the pause.
 * Custom actions are semicolon-separated strings parsed into an action type, parameters and
 * optional message-center key=value pairs. Those pairs also add a message to the player's inbox.
 * Animation uses unscaled time, so it runs while the game is paused.
 */
using System;
using System.Collections.Generic;
using Swrve.Messaging;
using UnityEngine;

public class SwrveInAppMessageController: ISwrveMessageListener, ISwrveCustomButtonListener, ISwrveMessageAnimator {
	public SwrveMessageFormat CurrentMessageFormat { get; private set; }
	
	private float _cachedTimeScale;
	/// <summary>
	/// Cleared when a dismiss hands off to a cached event, so a chained pop-up does not pause
	/// again. ReturnToGame sets it back.
	/// </summary>
	private bool _firstPopUpInSequence = true;

	#region ISwrveMessageListener

    public void OnShow(SwrveMessageFormat format) {
		if (_firstPopUpInSequence) {
			if (ViewManager.Instance != null && ViewManager.Instance.CurrentView != null) {
				ViewManager.Instance.CurrentView.LoseFocus();
				ViewManager.Instance.enabled = false;
			}
			
			if (LevelManager.Instance != null) {
				LevelManager.Instance.Pause();
			}
			tk2dUIManager.Instance.InputEnabled = false;
		}
		
		// While the progression gate is closed, a message with an "open_unlock_gate" button is
		// dismissed at once. The pause above has already been applied by then.
		for (int i = 0; i < format.Buttons.Count; i++) {
			if (!HomePlayerProfile.Progression.ProgressionGate && format.Buttons[i].Action == "open_unlock_gate") {
				format.Dismiss();
				break;
			}
		}
		
	}

    public void OnShowing(SwrveMessageFormat format) {}

    public void OnDismiss(SwrveMessageFormat format) {
		// Queued analytics are flushed on every dismiss, before control returns to the game.
		UnityService<AnalyticsService>.Instance.ForceSendQueuedAnalytics();
		
		CurrentMessageFormat = null;

		if (SwrveActionManager.Instance.TriggerCachedEventNeeded) {
			SwrveActionManager.Instance.TriggerCachedEvent(ReturnToGame);
			_firstPopUpInSequence = false;
		} else {
			ReturnToGame();
		}
    }
	
	private void ReturnToGame() {
		if (LevelManager.Instance != null) {
			LevelManager.Instance.Resume();
		}
		tk2dUIManager.Instance.InputEnabled = true;

		if (ViewManager.Instance != null && ViewManager.Instance.CurrentView != null) {
			ViewManager.Instance.enabled = true;
			ViewManager.Instance.CurrentView.RecoverFocus ();
		}

		// Restarts a map progression animation only when MapScreen has flagged that one is waiting
		// on this message.
		if (MapScreen.Instance != null && MapScreen.Instance.InAppMessageMustStartProgressionAnimation) {
			MapScreen.Instance.StartProgressionAnimation();
		}
		_firstPopUpInSequence = true;
	}

    public void OnAction(string customAction) {
		string actionType;
		List<string> actionParams = new List<string>();
		Dictionary<string, string> messageCenterParams = new Dictionary<string, string>();
		bool shouldCancelDismiss;
		
		// For example, "cancel_dismiss;give_coins;100;message_center;id=a1" gives
		// shouldCancelDismiss true, action type give_coins, parameters ["100"] and message-center
		// id a1.
		ExtractParts(customAction, out actionType, ref actionParams, ref messageCenterParams, out shouldCancelDismiss);

		SwrveActionManager.Instance.PerformAction(actionType, actionParams);
		if (shouldCancelDismiss) {
			// Replaces the SDK's triggered-message listener with a canceller whose handler does
			// nothing.
			SwrveService.Instance.SDK.TriggeredMessageListener = new SwrveInAppMessageDismissCanceller();
		}
			
		if (messageCenterParams.Count > 0) {
			string id;
			if (!messageCenterParams.TryGetValue("id", out id)) {
				// Missing keys fall back to defaults: a GUID-based id, a fixed short text and a
				// fixed icon sprite.
				id = "swrve_unique_id_" + Guid.NewGuid();
			}
				
			string shortText;
			if (!messageCenterParams.TryGetValue("shortText", out shortText)) {
				shortText = "MESSAGE FROM SWRVE";
			}
			
			string spriteIcon;
			if (!messageCenterParams.TryGetValue("spriteIcon", out spriteIcon)) {
				spriteIcon = "CharacterSmekSmall";
			}
			
			string endDateStr;
			DateTime endDate;
			if (!messageCenterParams.TryGetValue("endDate", out endDateStr) || 
			    !DateTime.TryParse(endDateStr, out endDate)) {
				// A missing or unparseable endDate becomes one day from now in UTC.
				endDate = DateTime.UtcNow.AddDays(1);
			}
					
			// Parameters are joined back with semicolons, so the stored message holds the action
			// parameters without blanks and without the message-center section.
			string message = "";
			for (int i = 0; i < actionParams.Count; i++) {
				message += actionParams[i];
				if (i != actionParams.Count - 1) {
					message += ";";
				}		
			}
			
			HomePlayerProfile.Messages.AddNewMessage(MessageData.MessageType.FromSwrve, 
			                                         string.Empty, 
			                                         shortText, 
			                                         string.Empty, 
			                                         string.Empty, 
			                                         spriteIcon, 
			                                         false, 
			                                         false, 
			                                         0, 
			                                         id, 
			                                         actionType, 
			                                         message, 
			                                         endDate.Ticks, 
			                                         string.Empty);
		}
    }

    #endregion
    
	private void ExtractParts(string customAction, out string actionType, ref List<string> actionParams, ref Dictionary<string, string> messageCenterParams, out bool shouldCancelDismiss) {
		string[] parts = customAction.Split(';');
		int partIndex = 0;
		shouldCancelDismiss = false;
		// A leading "cancel_dismiss" shifts the action type to the second part.
		if (parts.Length > 0 && parts[0].Trim() == "cancel_dismiss") {
			partIndex = 1;
			shouldCancelDismiss = true;
		}
		
		// If the action is only "cancel_dismiss", there is no part left and the action type is
		// null.
		actionType = parts.Length > partIndex ? parts[partIndex].Trim() : null;
		
		for (int i = partIndex + 1; i < parts.Length; i++) {
			parts[i] = parts[i].Trim();
		
			// Parameter collection stops at "message_center", so its key=value pairs are not taken
			// as parameters. Empty parts are skipped.
			if (!string.IsNullOrEmpty(parts[i]) && parts[i] == "message_center") {
				break;
			}

			if (!string.IsNullOrEmpty(parts[i])) {
				actionParams.Add(parts[i]);
			}
		}
		
		if (customAction.Contains("message_center")) {
			// Pairs are read only when "message_center" is followed by a semicolon. A trailing
			// "message_center" alone yields no pairs.
			int messageCenterIndex = customAction.IndexOf("message_center;");
			if (messageCenterIndex < 0) {
				return;
			}
			string messageCenterSection = customAction.Substring(messageCenterIndex);
			string[] separateParts = messageCenterSection.Split(';');	
			for (int i = 1; i < separateParts.Length; i++) {
				separateParts[i] = separateParts[i].Trim();
				// A part without "=" is skipped, and anything after a second "=" is dropped. A
				// repeated key keeps its last value.
				string[] keyValuePairSplit = separateParts[i].Split('=');
				if (keyValuePairSplit.Length < 2) {
					continue;
				}
				messageCenterParams[keyValuePairSplit[0]] = keyValuePairSplit[1];
			}
		}
	}

	#region ISwrveMessageAnimator implementation

    public void InitMessage(SwrveMessageFormat format) {
		// Opening starts from zero alpha and zero scale, and AnimateOpening grows them.
		CurrentMessageFormat = format;
		format.Message.BackgroundAlpha = 0;
    	format.Message.AnimationScale = 0;
        format.Init(SwrveOrientation.Portrait);
	}
	
    public void AnimateMessage(SwrveMessageFormat format) {
		if (format.Closing) {
			AnimateClosing(format);
		} else {
			AnimateOpening(format);
		}
	}
	
	private void AnimateOpening(SwrveMessageFormat format) {
		if (format.Message.BackgroundAlpha < 0.75f) {
			// Both values change at 2 per second, so the background reaches 0.75 after 0.375
			// seconds and the scale reaches 1 after 0.5 seconds.
			format.Message.BackgroundAlpha = Mathf.Min(0.75f, format.Message.BackgroundAlpha + Time.unscaledDeltaTime*2);
		}
		
		if (format.Message.AnimationScale < 1) {
			format.Message.AnimationScale = Mathf.Min(1, format.Message.AnimationScale + Time.unscaledDeltaTime*2);
		}
	}
	
	private void AnimateClosing(SwrveMessageFormat format) {
		if (format.Message.BackgroundAlpha > 0) {
			format.Message.BackgroundAlpha = Mathf.Max(0, format.Message.BackgroundAlpha - Time.unscaledDeltaTime*2);
		}
		
		if (format.Message.AnimationScale > 0) {
			format.Message.AnimationScale = Mathf.Max(0, format.Message.AnimationScale - Time.unscaledDeltaTime*2);
		}
	}
	
    public bool IsMessageDismissed(SwrveMessageFormat format) {
		// The exact comparison with zero holds because AnimateClosing clamps both values to
		// exactly 0 with Mathf.Max.
		return format.Closing && format.Message.BackgroundAlpha == 0 && format.Message.AnimationScale == 0;
	}
	
    public void AnimateButton(SwrveButton button) {}
	
    public void AnimateButtonPressed(SwrveButton button) {}
	#endregion
}
