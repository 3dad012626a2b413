/*
 * Result popup shown after a content bundle download. It takes its text key from BundleData and
 * eases an NPC in, and every button simply closes it. Close eases the NPC out, then a coroutine
 * waits 0.05 s, hides the NPC, closes the view and, if BundleData asks for it, navigates by
 * download mode.
 */
using System;
using System.Collections;
using UnityEngine;

public class CDN_Success : View
{
	public EaseInEaseOutAnimator NPCAnimator;

	public SellariaLocalize TextField;

	protected override void OnShow()
	{
		// Both references are optional, and each step is skipped when its reference is unassigned.
		if (TextField != null)
		{
			TextField.Key = BundleData.CurrenDownload_GetResultPopupText();
			TextField.Localize();
		}
		if (NPCAnimator != null)
		{
			NPCAnimator.EaseIn();
		}
	}

	private void OnYesButton()
	{
		Close();
	}

	private void OnNoButton()
	{
		Close();
	}

	private void OnLaterButton()
	{
		Close();
	}

	public override void Close()
	{
		if (NPCAnimator != null)
		{
			NPCAnimator.EaseOut();
		}
		// base.Close is deferred to the coroutine, so the view stays open 0.05 s after the
		// ease-out starts.
		StartCoroutine(DelayedClose());
	}

	private IEnumerator DelayedClose()
	{
		yield return new WaitForSeconds(0.05f);
		if (NPCAnimator != null)
		{
			NPCAnimator.gameObject.SetActive(value: false);
		}
		base.Close();
		// Navigation happens after base.Close, so this popup is already closed when the next
		// screen loads.
		if (BundleData.CurrenDownload_IsReturnMainMenu())
		{
			if (BundleData.CurrentDownloadMode == BundleData.DownloadMode.Level)
			{
				GameFlowManager.Instance.ReloadMapScreen();
			}
			else if (BundleData.CurrentDownloadMode == BundleData.DownloadMode.Character)
			{
				GameFlowManager.Instance.EnterSelectedLevel();
			}
			else if (BundleData.CurrentDownloadMode == BundleData.DownloadMode.WheelOfSmek && WheelOfSmekHelper.GetTimeRemainingBeforeWheelAvailable() == TimeSpan.Zero)
			{
				GameFlowManager.Instance.EnterWheelOfSmek();
			}
		}
	}
}
