/*
 * Switches to the Facebook-linked profile. Shortly after showing, it subscribes to the login
 * callback and starts login with sync. An access token leads to loading the profile keyed by the
 * user id; no token and no network shows a server-down popup, and any other case closes. Each
 * handler unsubscribes itself when called, and Close removes both so that no callback outlives the
 * popup.
 */
using System;
using System.Collections;
using Facebook.Unity;
using UnityEngine;

public class PlayerProfileSwitchPopup : View
{
	protected override void OnShow()
	{
		base.StartCoroutine(this.DelayedLogin());
	}

	public override void Close()
	{
		ServerCommandManager.Instance.OnLoginFacebook -= new ServerCommandManager.OnBasicCallback(this.OnFacebookLogin);
		HomePlayerProfile.Instance.OnProfileLoaded -= new HomePlayerProfile.OnProfileLoadedCallback(this.OnProfileLoaded);
		base.Close();
	}

	private IEnumerator DelayedLogin()
	{
		yield return new WaitForSeconds(0.2f);
		ServerCommandManager.Instance.OnLoginFacebook += new ServerCommandManager.OnBasicCallback(this.OnFacebookLogin);
		ServerCommandManager.Instance.LoginAndSyncToFacebook(false);
		yield break;
	}

	private void OnFacebookLogin(bool loggedIn)
	{
		ServerCommandManager.Instance.OnLoginFacebook -= new ServerCommandManager.OnBasicCallback(this.OnFacebookLogin);
		if (AccessToken.CurrentAccessToken != null)
		{
			HomePlayerProfile.Instance.OnProfileLoaded += new HomePlayerProfile.OnProfileLoadedCallback(this.OnProfileLoaded);
			HomePlayerProfile.Instance.LoadProfile("fb_" + AccessToken.CurrentAccessToken.UserId);
		}
		else if (UnityEngine.Application.internetReachability == NetworkReachability.NotReachable)
		{
			this._recoverFocusTransition.EnableAnimation(false);
			ViewManager.Instance.ShowView("ServerDownPopup", new Action<View>(this.OnServerDownPopupClosed));
		}
		else
		{
			this.Close();
		}
	}

	private void OnProfileLoaded()
	{
		HomePlayerProfile.Instance.OnProfileLoaded -= new HomePlayerProfile.OnProfileLoadedCallback(this.OnProfileLoaded);
		// If the local profile moved into the pending loaded one, that profile is activated, any
		// due first-login reward is given and the popup closes; otherwise the game resets to the
		// map screen.
		if (HomePlayerProfile.Instance.LocalUserProfileTransferedToPendingLoadedProfile)
		{
			HomePlayerProfile.Instance.ActivatePendingLoadedProfile();
			GameFlowManager.Instance.GiveFirstTimeLoginToFacebookRewardIfNeeded();
			this.Close();
		}
		else
		{
			GameFlowManager.Instance.ResetToMapScreen(false);
		}
	}

	private void OnServerDownPopupClosed(View v)
	{
		v.OnClosed -= new Action<View>(this.OnServerDownPopupClosed);
		this._closeTransition.EnableAnimation(false);
		this.Close();
	}

	/// <summary>
	/// Empty, so the back button cannot interrupt the switch.
	/// </summary>
	public override void OnBack()
	{
	}
}
