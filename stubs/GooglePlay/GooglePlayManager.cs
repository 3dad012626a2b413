// Stand-in for the Google Play Games wrapper (GooglePlayManager): a sign-in answers on the next frame; it succeeds for
// the Google Play player that the run's accounts file names (accounts.json in the data folder:
// {"google_play": {"id": "...", "name": "...", "picture": "url"}}), whose platform (PlayGamesPlatform) then becomes
// Social's active one, else it fails and no one is signed in. Achievements are reported to that platform while a
// player is signed in.
using System;
using System.Collections.Generic;
using GooglePlayGames;
using UnityEngine;

public class GooglePlayManager : MonoBehaviour
{
	public static event Action OnSignInSucceeded;
	public static event Action OnSignInFailed;
	public static event Action OnSignedOut;

	private static PlayGamesPlatform Platform
	{
		get { return Social.Active as PlayGamesPlatform; }
	}

	public void GoogleAuthenticate()
	{
		Dictionary<string, object> player = Facebook.Unity.FBStandIn.Account("google_play");
		Lifecycle.sLater.Add(delegate
		{
			if (player == null)
			{
				if (OnSignInFailed != null)
				{
					OnSignInFailed();
				}
				return;
			}
			if (Platform == null || Platform.localUser.id != (string)player["id"])
			{
				Social.Active = new PlayGamesPlatform((string)player["id"], player.GetValueOrDefault("name") as string, player.GetValueOrDefault("picture") as string);
			}
			if (OnSignInSucceeded != null)
			{
				OnSignInSucceeded();
			}
		});
	}

	public string GetCurrentPlayerId()
	{
		return Platform != null ? Platform.localUser.id : string.Empty;
	}

	public string GetCurrentPlayerDisplayName()
	{
		return Platform != null ? Platform.localUser.userName : string.Empty;
	}

	public string GetCurrentPlayerImagePath()
	{
		return Platform != null ? Platform.PictureUrl : string.Empty;
	}

	public bool IncrementAchievement(string achievementId, float ratio)
	{
		return Report(achievementId, ratio * 100.0);
	}

	public bool UnlockAchievement(string achievementId, float ratio)
	{
		return Report(achievementId, 100.0);
	}

	private static bool Report(string achievementId, double percent)
	{
		if (Platform == null)
		{
			return false;
		}
		Platform.ReportProgress(achievementId, percent);
		return true;
	}
}
