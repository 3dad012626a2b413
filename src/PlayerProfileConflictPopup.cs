/*
 * Shows the local profile and its online counterpart side by side, with save date, reached level,
 * coins and collected stars, and lets the player keep one of them. OnShow re-enables both choice
 * buttons, clears ConflictResolved, marks the warning as shown and fills both panels through
 * UpdateUI, which reads each side into a PlayerProfileInfo and formats it with SetProfileInfo.
 * Either choice disables the buttons, sets ConflictResolved, clears the shown-once flag and
 * records the resolution for the login-flow analytics event. The local choice calls
 * ResolveConflicts and closes through a short delayed close, while the online choice sends the
 * analytics event itself and resets to the map screen.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Side-by-side summary of the local and online profiles; picking one resolves the conflict.
/// </summary>
public class PlayerProfileConflictPopup : View
{
	/// <summary>
	/// Serializable so each side's text meshes and button collider can be assigned in the Unity
	/// inspector.
	/// </summary>
	[Serializable]
	public class PlayerProfileInfoUI
	{
		public tk2dTextMesh InfoLine;

		public tk2dTextMesh Coins;

		public tk2dTextMesh CollectedStars;

		public Collider ButtonCollider;
	}

	/// <summary>
	/// Plain values gathered from one profile, so the local and online sides are formatted by the
	/// same SetProfileInfo call.
	/// </summary>
	private class PlayerProfileInfo
	{
		public string LevelReached;

		public int VirtualCurrency;

		public int CollectedStars;

		public DateTime LatestSave;
	}

	public EaseInEaseOutAnimator NPCAnimator;

	public PlayerProfileConflictPopup.PlayerProfileInfoUI LocalProfileUI;

	public PlayerProfileConflictPopup.PlayerProfileInfoUI OnlineProfileUI;

	/// <summary>
	/// True once a choice has been made during the current showing; OnShow sets it back to false.
	/// </summary>
	public bool ConflictResolved
	{
		get;
		protected set;
	}

	protected override void OnShow()
	{
		this.SetButtonsColliderEnabled(true);
		this.ConflictResolved = false;
		GameFlowManager.Instance.PlayerProfileConflictWarningShownOnce = true;
		this.NPCAnimator.EaseIn();
		this.UpdateUI();
	}

	private void UpdateUI()
	{
		PlayerProfileConflictPopup.PlayerProfileInfo localProfileInfo = new PlayerProfileConflictPopup.PlayerProfileInfo();
		PlayerProfileConflictPopup.PlayerProfileInfo onlineProfileInfo = new PlayerProfileConflictPopup.PlayerProfileInfo();
		// Casts assume the online counterpart pages exist with these types; a null here fails
		// later in UpdateUI.
		PlayerProfilePages.PageSaveInfo pageSaveInfo = HomePlayerProfile.Instance.GetCurrentProfileOnlineCounterpart("SaveInfo") as PlayerProfilePages.PageSaveInfo;
		PlayerProfilePages.PageProgression pageProgression = HomePlayerProfile.Instance.GetCurrentProfileOnlineCounterpart("Progression") as PlayerProfilePages.PageProgression;
		PlayerProfilePages.PageSocialMap pageSocialMap = HomePlayerProfile.Instance.GetCurrentProfileOnlineCounterpart("SocialMap") as PlayerProfilePages.PageSocialMap;
		PlayerProfilePages.PagePlayer pagePlayer = HomePlayerProfile.Instance.GetCurrentProfileOnlineCounterpart("Player") as PlayerProfilePages.PagePlayer;
		localProfileInfo.LatestSave = HomePlayerProfile.SaveInfo.LastSave;
		// Strips the "Level " prefix so only the rest is passed to the localized template; for
		// example "Level 12" becomes "12".
		localProfileInfo.LevelReached = HomePlayerProfile.SocialMap.ReachedLevel.Replace("Level ", string.Empty);
		localProfileInfo.CollectedStars = HomePlayerProfile.Progression.CollectedStars;
		localProfileInfo.VirtualCurrency = HomePlayerProfile.Player.VirtualCurrency;
		onlineProfileInfo.LatestSave = pageSaveInfo.LastSave;
		onlineProfileInfo.LevelReached = pageSocialMap.ReachedLevel.Replace("Level ", string.Empty);
		onlineProfileInfo.CollectedStars = pageProgression.CollectedStars;
		onlineProfileInfo.VirtualCurrency = pagePlayer.VirtualCurrency;
		this.SetProfileInfo(localProfileInfo, this.LocalProfileUI);
		this.SetProfileInfo(onlineProfileInfo, this.OnlineProfileUI);
	}

	private void SetProfileInfo(PlayerProfileConflictPopup.PlayerProfileInfo profileInfo, PlayerProfileConflictPopup.PlayerProfileInfoUI ui)
	{
		// The save time is converted to local time and shown with the "d" date format, followed by
		// a soft hyphen separator and the localized level string with LevelReached as its {0}
		// argument.
		ui.InfoLine.text = SellariaLocalization.Instance.GetFormattedDateTime(profileInfo.LatestSave.ToLocalTime(), "d") + " \u00AD- " + string.Format(SellariaLocalization.Instance.GetValue("PlayerProfile_Conflict_Level"), profileInfo.LevelReached);
		ui.Coins.text = SellariaLocalization.Instance.GetFormattedInt(profileInfo.VirtualCurrency);
		ui.CollectedStars.text = SellariaLocalization.Instance.GetFormattedInt(profileInfo.CollectedStars);
	}

	private void OnLocalProfileChoosen()
	{
		// Buttons are disabled first so a double tap cannot resolve twice.
		this.SetButtonsColliderEnabled(false);
		this.ConflictResolved = true;
		GameFlowManager.Instance.PlayerProfileConflictWarningShownOnce = false;
		HomePlayerProfile.Instance.ResolveConflicts(HomePlayerProfile.ConflictResolution.Local);
		GameFlowManager.Instance.LoginFlowAnalyticEvent.ConflictResolution = HomePlayerProfile.ConflictResolution.Local;
		this.Close();
	}

	private void OnOnlineProfileChoosen()
	{
		this.SetButtonsColliderEnabled(false);
		this.ConflictResolved = true;
		GameFlowManager.Instance.PlayerProfileConflictWarningShownOnce = false;
		GameFlowManager.Instance.LoginFlowAnalyticEvent.ConflictResolution = HomePlayerProfile.ConflictResolution.Online;
		// The online choice resets to the map instead of closing, so the analytics event is sent
		// here; Close sends it for the local choice.
		GameFlowManager.Instance.SendLoginFlowAnalyticEvent();
		GameFlowManager.Instance.ResetToMapScreen(true);
	}

	private void SetButtonsColliderEnabled(bool value)
	{
		this.LocalProfileUI.ButtonCollider.enabled = value;
		this.OnlineProfileUI.ButtonCollider.enabled = value;
	}

	/// <summary>
	/// The analytics event is sent at once, while the view only closes after the delayed coroutine
	/// runs.
	/// </summary>
	public override void Close()
	{
		this.NPCAnimator.EaseOut();
		base.StartCoroutine(this.DelayedClose());
		GameFlowManager.Instance.SendLoginFlowAnalyticEvent();
	}

	private IEnumerator DelayedClose()
	{
		// Short delay before the NPC is hidden and the view closes.
		yield return new WaitForSeconds(0.05f);
		// The NPC is hidden before base.Close so it does not stay visible once the view has
		// closed.
		this.NPCAnimator.gameObject.SetActive(false);
		base.Close();
		yield break;
	}
}
