// Stands in for the studio's backend client (Mirrors): signing in through Facebook (FacebookLogin, run by
// UserLogin) and out (UserLogout, LoginCache). A Facebook user becomes the backend player of the same id, named
// from the Facebook profile, and the backend friend of those of its Facebook friends who are players; the session is
// kept in MirrorsCache.
using System;
using System.Collections.Generic;
using Facebook.Unity;
using SellariaMiniJSON;

public class UserLogin
{
	private static UserLogin sInstance;

	public event Action<bool> OnLoginCompleted;

	public static UserLogin Instance
	{
		get
		{
			return sInstance ?? (sInstance = new UserLogin());
		}
	}

	public void Login(FacebookLogin login, bool silent)
	{
		login.Run(success => OnLoginCompleted?.Invoke(success));
	}
}

public class UserLogout
{
	private static UserLogout sInstance;

	public event Action<bool> OnLogoutCompleted;

	public static UserLogout Instance
	{
		get
		{
			return sInstance ?? (sInstance = new UserLogout());
		}
	}

	public void Logout()
	{
		FB.LogOut();
		FacebookLogin.LoginStatus = FacebookLogin.LoginStatusEnum.None;
		OnLogoutCompleted?.Invoke(true);
	}
}

public static class LoginCache
{
	public static void OnLogout()
	{
		MirrorsCache.Instance.ActivePlayer = null;
	}
}

public class FacebookLogin
{
	public enum LoginStatusEnum
	{
		None,
		LoginSuccess,
		LoginCancelled,
		LoginFailed
	}

	public static LoginStatusEnum LoginStatus;

	internal void Run(Action<bool> done)
	{
		if (FB.IsLoggedIn)
		{
			Connect(done);
			return;
		}
		FB.LogInWithReadPermissions(new List<string> { "public_profile", "user_friends" }, delegate(ILoginResult result)
		{
			if (FB.IsLoggedIn)
			{
				Connect(done);
			}
			else
			{
				LoginStatus = string.IsNullOrEmpty(result.Error) ? LoginStatusEnum.LoginCancelled : LoginStatusEnum.LoginFailed;
				done(false);
			}
		});
	}

	private void Connect(Action<bool> done)
	{
		string id = AccessToken.CurrentAccessToken.UserId;
		FB.API("me?fields=picture,name", HttpMethod.GET, delegate(IGraphResult me)
		{
			FB.API("me/friends?fields=id,name", HttpMethod.GET, delegate(IGraphResult friends)
			{
				MirrorsCache.Instance.ActivePlayer = MirrorsServer.Login(id, Answer(me), Answer(friends));
				LoginStatus = LoginStatusEnum.LoginSuccess;
				done(true);
			});
		});
	}

	private static Dictionary<string, object> Answer(IGraphResult result)
	{
		return Json.Deserialize(result.RawResult) as Dictionary<string, object> ?? new Dictionary<string, object>();
	}
}

public class OAuthRequest
{
}
