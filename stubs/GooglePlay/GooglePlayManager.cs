// Stand-in for the Google Play Games wrapper (GooglePlayManager): sign-in always fails (never signed in), so there is
// no player and achievements are not reported.
using System;
using UnityEngine;

public class GooglePlayManager : MonoBehaviour
{
	public static event Action OnSignInSucceeded;
	public static event Action OnSignInFailed;
	public static event Action OnSignedOut;

	public void GoogleAuthenticate()
	{
		if (OnSignInFailed != null)
		{
			OnSignInFailed();
		}
	}

	public string GetCurrentPlayerId()
	{
		return string.Empty;
	}

	public string GetCurrentPlayerDisplayName()
	{
		return string.Empty;
	}

	public string GetCurrentPlayerImagePath()
	{
		return string.Empty;
	}

	public bool IncrementAchievement(string achievementId, float ratio)
	{
		return false;
	}

	public bool UnlockAchievement(string achievementId, float ratio)
	{
		return false;
	}
}
