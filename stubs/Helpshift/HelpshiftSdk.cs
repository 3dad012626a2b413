// Stand-in for the Helpshift support SDK (Helpshift.HelpshiftSdk): records the calls, breadcrumbs, identity and
// metadata it is given; there is no support screen to show and no conversation, so no notification.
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

		public void clearBreadCrumbs()
		{
			BreadCrumbs.Clear();
		}

		public void showSingleFAQ(string faqId, Dictionary<string, object> config)
		{
			Calls.Add("showSingleFAQ " + faqId);
		}

		public void showFAQSection(string sectionId, Dictionary<string, object> config)
		{
			Calls.Add("showFAQSection " + sectionId);
		}

		public void showFAQs(Dictionary<string, object> config)
		{
			Calls.Add("showFAQs");
		}

		public void showConversation(Dictionary<string, object> config)
		{
			Calls.Add("showConversation");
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
