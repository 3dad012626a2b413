// Stand-in for the Helpshift support SDK (Helpshift.HelpshiftSdk): records the calls, breadcrumbs, identity and
// metadata it is given; there is no support screen to show and no conversation, so no notification, and a session
// that opens ends on the next frame (its "helpshiftSessionEnded" callback sent to the scene's objects).
using System.Collections.Generic;

namespace Helpshift
{
	public class HelpshiftSdk
	{
		private static HelpshiftSdk sInstance;

		public readonly List<string> Calls = new List<string>();
		public readonly List<string> BreadCrumbs = new List<string>();
		public Dictionary<string, object> MetaData;
		public string UserIdentifier;
		public string DeviceToken;

		public static HelpshiftSdk getInstance()
		{
			if (sInstance == null)
			{
				sInstance = new HelpshiftSdk();
			}
			return sInstance;
		}

		public void install()
		{
			Calls.Add("install");
		}

		public void registerSessionDelegates()
		{
			Calls.Add("registerSessionDelegates");
		}

		public void leaveBreadCrumb(string breadCrumb)
		{
			BreadCrumbs.Add(breadCrumb);
		}

		private void Show(string call)
		{
			Calls.Add(call);
			UnityEngine.Lifecycle.sLater.Add(delegate
			{
				foreach (UnityEngine.GameObject root in UnityEngine.Engine.Roots())
					root.BroadcastMessage("helpshiftSessionEnded", "", UnityEngine.SendMessageOptions.DontRequireReceiver);
			});
		}

		public void clearBreadCrumbs()
		{
			BreadCrumbs.Clear();
		}

		public void showSingleFAQ(string faqId, Dictionary<string, object> config)
		{
			Show("showSingleFAQ " + faqId);
		}

		public void showFAQSection(string sectionId, Dictionary<string, object> config)
		{
			Show("showFAQSection " + sectionId);
		}

		public void showFAQs(Dictionary<string, object> config)
		{
			Show("showFAQs");
		}

		public void showConversation(Dictionary<string, object> config)
		{
			Show("showConversation");
		}

		public void setUserIdentifier(string userId)
		{
			UserIdentifier = userId;
		}

		public void setNameAndEmail(string name, string email)
		{
			Calls.Add("setNameAndEmail " + name + " " + email);
		}

		public void registerDeviceToken(string deviceToken)
		{
			DeviceToken = deviceToken;
		}

		public void handlePushNotification(string issueId)
		{
			Calls.Add("handlePushNotification " + issueId);
		}

		public int getNotificationCount(bool isAsync)
		{
			return 0;
		}

		public void updateMetaData(Dictionary<string, object> metaData)
		{
			MetaData = metaData;
		}
	}
}
