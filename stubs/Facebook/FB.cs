// Stand-in for the Facebook SDK's FB (Facebook.Unity): Init completes at once; log-in succeeds only for the user the
// run's accounts file names (FBStandIn), else the user cancels; Graph (API), AppRequest and GetAppLink are carried
// out on the local store in FBStandIn when called and answer on the next frame, as the SDK's replies do. No network.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
	public static class FB
	{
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
			Later(callback, FBStandIn.Current.Graph(query, method, formData));
		}

		public static void AppRequest(string message, OGActionType actionType, string objectId, IEnumerable<string> to, string data, string title, FacebookDelegate<IAppRequestResult> callback)
		{
			Later(callback, FBStandIn.Current.AppRequest(message, actionType.ToString().ToLowerInvariant(), objectId, to, data, title));
		}

		public static void AppRequest(string message, IEnumerable<string> to, IEnumerable<object> filters, IEnumerable<string> excludeIds, int? maxRecipients, string data, string title, FacebookDelegate<IAppRequestResult> callback)
		{
			Later(callback, FBStandIn.Current.AppRequest(message, null, null, to, data, title));
		}

		public static void GetAppLink(FacebookDelegate<IAppLinkResult> callback)
		{
			FBResult result = FBResult.Ok(new Dictionary<string, object> { { "url", FBStandIn.Current.AppLink } });
			result.Url = FBStandIn.Current.AppLink;
			Later(callback, result);
		}

		private static void Later<T>(FacebookDelegate<T> callback, T result) where T : IResult
		{
			if (callback != null)
			{
				Lifecycle.sLater.Add(() => callback(result));
			}
		}

		private static void LogIn(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			FBResult result;
			string user = FBStandIn.Current.Me;
			if (string.IsNullOrEmpty(user))
			{
				result = FBResult.Cancel();
			}
			else
			{
				AccessToken token = AccessToken.CurrentAccessToken;
				if (token == null || token.UserId != user)
				{
					token = new AccessToken(Guid.NewGuid().ToString("N"), user, permissions);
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
