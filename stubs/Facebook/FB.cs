// Stand-in for the Facebook SDK's FB (Facebook.Unity): Init completes at once; log-in succeeds only for the user the
// run names in StandInUser (a test sets it), else the user cancels; Graph (API), AppRequest and
// GetAppLink answer at once from the local store in FBStandIn. No network.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
	public static class FB
	{
		public static string StandInUser;

		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn
		{
			get { return AccessToken.CurrentAccessToken != null; }
		}

		public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			IsInitialized = true;
			if (onInitComplete != null)
			{
				onInitComplete();
			}
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			LogIn(permissions, callback);
		}

		public static void LogInWithPublishPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			LogIn(permissions, callback);
		}

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, IDictionary<string, string> formData = null)
		{
			FBResult result = FBStandIn.Graph(query, method, formData);
			if (callback != null)
			{
				callback(result);
			}
		}

		public static void AppRequest(string message, OGActionType actionType, string objectId, IEnumerable<string> to, string data, string title, FacebookDelegate<IAppRequestResult> callback)
		{
			FBResult result = FBStandIn.AppRequest(message, actionType.ToString().ToLowerInvariant(), objectId, to, data, title);
			if (callback != null)
			{
				callback(result);
			}
		}

		public static void AppRequest(string message, IEnumerable<string> to, IEnumerable<object> filters, IEnumerable<string> excludeIds, int? maxRecipients, string data, string title, FacebookDelegate<IAppRequestResult> callback)
		{
			FBResult result = FBStandIn.AppRequest(message, null, null, to, data, title);
			if (callback != null)
			{
				callback(result);
			}
		}

		public static void GetAppLink(FacebookDelegate<IAppLinkResult> callback)
		{
			FBResult result = FBResult.Ok(new Dictionary<string, object>());
			result.Url = string.Empty;
			callback(result);
		}

		private static void LogIn(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			FBResult result;
			if (string.IsNullOrEmpty(StandInUser))
			{
				result = FBResult.Cancel();
			}
			else
			{
				FBStandIn.AddUser(StandInUser, null);
				AccessToken token = AccessToken.CurrentAccessToken;
				if (token == null || token.UserId != StandInUser)
				{
					token = new AccessToken(Guid.NewGuid().ToString("N"), StandInUser, permissions);
					AccessToken.CurrentAccessToken = token;
				}
				else
				{
					foreach (string permission in permissions)
					{
						if (!token.Permissions.Contains(permission))
						{
							token.Permissions.Add(permission);
						}
					}
				}
				result = FBResult.Ok(new Dictionary<string, object> { { "user_id", token.UserId }, { "access_token", token.TokenString }, { "granted_permissions", token.Permissions } });
				result.AccessToken = token;
			}
			if (callback != null)
			{
				callback(result);
			}
		}
	}
}
