// Stand-in for the Helpshift support SDK (Helpshift.HelpshiftSdk): records the calls, breadcrumbs, identity and
// metadata it is given (the calls, breadcrumbs and metadata also as lines of analytics.log in the data folder); there
// is no support screen to show and no conversation, so no notification; a session that opens asks the game for its
// metadata (the "updateMetaData" callback) and ends on the next frame (the "helpshiftSessionEnded" callback), each
// callback sent to the scene's objects.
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
			Call("install");
		}

		public void registerSessionDelegates()
		{
			Call("registerSessionDelegates");
		}

		public void leaveBreadCrumb(string breadCrumb)
		{
			BreadCrumbs.Add(breadCrumb);
			Log("breadcrumb " + breadCrumb.Replace("\n", " "));
		}

		private void Call(string call)
		{
			Calls.Add(call);
			Log(call);
		}

		private static void Log(string line)
		{
			AnalyticsLog.Append("helpshift", line);
		}

		private void Show(string call)
		{
			Call(call);
			foreach (UnityEngine.GameObject root in UnityEngine.Engine.Roots())
				root.BroadcastMessage("updateMetaData", null, UnityEngine.SendMessageOptions.DontRequireReceiver);
			UnityEngine.Lifecycle.sLater.Add(delegate
			{
				foreach (UnityEngine.GameObject root in UnityEngine.Engine.Roots())
					root.BroadcastMessage("helpshiftSessionEnded", "", UnityEngine.SendMessageOptions.DontRequireReceiver);
			});
		}

		public void clearBreadCrumbs()
		{
			BreadCrumbs.Clear();
			Log("clearBreadCrumbs");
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
			Call("setNameAndEmail " + name + " " + email);
		}

		public void registerDeviceToken(string deviceToken)
		{
			DeviceToken = deviceToken;
		}

		public void handlePushNotification(string issueId)
		{
			Call("handlePushNotification " + issueId);
		}

		public int getNotificationCount(bool isAsync)
		{
			return 0;
		}

		public void updateMetaData(Dictionary<string, object> metaData)
		{
			MetaData = metaData;
			Log("metadata " + SellariaMiniJSON.Json.Serialize(metaData));
		}
	}
}
