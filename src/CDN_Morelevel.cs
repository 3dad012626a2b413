/*
 * A popup that offers more content, with its text key taken from BundleData. The Yes button calls
 * BundleManager.ForceInit, and the view then watches status changes. After an Initing status, the
 * next listed status closes this view and opens the failed, downloading or success view. No and
 * Later close it with the NPC animation.
 */
using UnityEngine;
using System.Collections;

public class CDN_Morelevel : View
{
	public EaseInEaseOutAnimator NPCAnimator;

	public SellariaLocalize TextField;

	/// <summary>
	/// Becomes true when an Initing status arrives and is reset on enable, so statuses before
	/// initialisation are ignored.
	/// </summary>
	private bool _WaitingOnBundleManager = false;

	void OnEnable()
	{
		_WaitingOnBundleManager = false;
		BundleManager.OnBundleManagerStatusChange += OnBundleStatusChange;
	}
	void OnDisable()
	{
		BundleManager.OnBundleManagerStatusChange -= OnBundleStatusChange;
	}

	protected override void OnShow()
	{
		if (TextField != null)
		{
			TextField.Key = BundleData.CurrenDownload_GetDownloadPopupText();
			TextField.Localize();
		}

		if (NPCAnimator != null)
		{
			NPCAnimator.EaseIn();
		}
	}

	void OnYesButton()
	{
		BundleManager.ForceInit();
	}

	void OnNoButton()
	{
		Close();
	}

	void OnLaterButton()
	{
		Close();
	}

	public override void Close()
	{
	    if (NPCAnimator != null)
	    {
		    NPCAnimator.EaseOut();
	    }

	    StartCoroutine(DelayedClose());
	}

    private IEnumerator DelayedClose()
    {
        yield return new WaitForSeconds(0.05f);

    	if (NPCAnimator != null)
	    {
		    NPCAnimator.gameObject.SetActive(false);
	    }
        base.Close();
    }

	void OnBundleStatusChange(BundleManager.BundlesStatus newStatus, BundleManager.BundlesStatus newOld)
	{
		if (newStatus == BundleManager.BundlesStatus.Initing)
		{
			_WaitingOnBundleManager = true;
		}
		// The flag is cleared here and restored in the final else, so Initing itself and any
		// unlisted status keep waiting, while a listed status ends the wait.
		if (_WaitingOnBundleManager)
		{
			_WaitingOnBundleManager = false;
			if (newStatus == BundleManager.BundlesStatus.Offline)
			{
				base.Close();
				ViewManager.Instance.ShowView("CDN_Failed");
			}
			else if (newStatus == BundleManager.BundlesStatus.FailedToContactCDN)
			{
				base.Close();
				ViewManager.Instance.ShowView("CDN_Failed");
			}
			else if (newStatus == BundleManager.BundlesStatus.DownloadingSkipped)
			{
				base.Close();
				ViewManager.Instance.ShowView("CDN_Failed");
			}
			else if (newStatus == BundleManager.BundlesStatus.NeedDownloading)
			{
				base.Close();
				ViewManager.Instance.ShowView("CDN_Downloading");
			}
			else if (newStatus == BundleManager.BundlesStatus.FinishedUpdating)
			{
				base.Close();
				ViewManager.Instance.ShowView("CDN_Success");
			}
			else
			{
				_WaitingOnBundleManager = true;
			}
		}
	}
}
