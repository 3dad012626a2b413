// Stand-in for the Swrve SDK's listener interfaces: in-app message listener, animator, custom button and
// triggered-message listeners (Swrve.Messaging) and the push notification listener (Swrve).
using System.Collections.Generic;

namespace Swrve.Messaging
{
	public interface ISwrveMessageListener
	{
		void OnShow(SwrveMessageFormat format);
		void OnShowing(SwrveMessageFormat format);
		void OnDismiss(SwrveMessageFormat format);
	}

	public interface ISwrveCustomButtonListener
	{
		void OnAction(string customAction);
	}

	public interface ISwrveMessageAnimator
	{
		void InitMessage(SwrveMessageFormat format);
		void AnimateMessage(SwrveMessageFormat format);
		bool IsMessageDismissed(SwrveMessageFormat format);
	}

	public interface ISwrveTriggeredMessageListener
	{
		void OnMessageTriggered(SwrveMessage message);
	}
}

namespace Swrve
{
	public interface ISwrvePushNotificationListener
	{
		void OnNotificationReceived(Dictionary<string, object> notificationJson);
		void OnOpenedFromPushNotification(Dictionary<string, object> notificationJson);
	}
}
