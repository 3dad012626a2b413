/*
 * A popup view shown while asset bundles download. While enabled it listens to BundleManager
 * status and progress events, and it fills a clipped progress bar from byte counts. It closes
 * itself when the download finishes or fails, and opens a success or failure view when BundleData
 * says the current download belongs to a result screen. If it is shown when the status is not
 * NeedDownloading, it closes after a short delay.
 */
using UnityEngine;
using System.Collections;

public class CDN_Downloading : View
{
	public EaseInEaseOutAnimator NPCAnimator;

	public tk2dClippedSprite MissionBarEmpty;
	public tk2dClippedSprite MissionBarFill;

	/// <summary>
	/// Set once closing has begun, so later status events neither close the view again nor open
	/// another view; reset on every show.
	/// </summary>
	private bool _disableCallback = false;

	void OnEnable()
	{
		BundleManager.OnBundleManagerStatusChange += OnBundleStatusChange;
		BundleManager.OnBundleManagerProgress += OnProgressChange;
	}
	void OnDisable()
	{
		BundleManager.OnBundleManagerStatusChange -= OnBundleStatusChange;
		BundleManager.OnBundleManagerProgress -= OnProgressChange;
	}

	protected override void OnShow()
	{
		_disableCallback = false;

		// Any other status means there is nothing to wait for, so the view closes without easing
		// the NPC in.
		if (BundleManager.GetStatus() != BundleManager.BundlesStatus.NeedDownloading)
		{
			_disableCallback = true;
			StartCoroutine(DelayedClose());
			return;
		}

		if (NPCAnimator != null)
		{
			NPCAnimator.EaseIn();
		}
	}

	void OnYesButton()
	{
	}

	void OnNoButton()
	{
	}

	void OnLaterButton()
	{
	}

	public override void OnBack()
	{ 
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
        // The 0.05 s wait gives the NPC ease-out time to start before its object is hidden and the
        // base view closes.
        yield return new WaitForSeconds(0.05f);

    	if (NPCAnimator != null)
	    {
		    NPCAnimator.gameObject.SetActive(false);
	    }

        base.Close();
    }

	void OnBundleStatusChange(BundleManager.BundlesStatus newStatus, BundleManager.BundlesStatus newOld)
	{
		if (_disableCallback)
			return;

		//If we finished downloading, then we just close that window.
		//Except if the player started a mission, in which case we show a successfull result.
		if ((newStatus == BundleManager.BundlesStatus.FinishedDownloading && newOld == BundleManager.BundlesStatus.NeedDownloading) ||
			(newStatus == BundleManager.BundlesStatus.FinishedUpdating))
		{
			_disableCallback = true;
			// Status-driven closes call base.Close directly, skipping the NPC ease-out and delay.
			base.Close();

			if (BundleData.CurrenDownload_IsResultScreen())
			{
				ViewManager.Instance.ShowView("CDN_Success");
			}
		}
		else if (newStatus == BundleManager.BundlesStatus.Offline ||
		         newStatus == BundleManager.BundlesStatus.FailedToContactCDN ||
		         newStatus == BundleManager.BundlesStatus.ErrorDownloadingBundle ||
			     newStatus == BundleManager.BundlesStatus.DownloadingSkipped)
		{
			_disableCallback = true;
			base.Close();

			if (BundleData.CurrenDownload_IsResultScreen())
			{
				ViewManager.Instance.ShowView("CDN_Failed");
			}
		}
	}



	void OnProgressChange(int currentFile, int MaxNumberFile, long TotalSizeDownloaded, long totalSizeToDownload)
	{
		// A zero total counts as complete, which also avoids dividing by zero; otherwise 3 of 12
		// bytes gives 0.25.
		if (totalSizeToDownload == 0)
		{
			SetProgressBarClip(1f);
		}
		else
		{
			SetProgressBarClip(TotalSizeDownloaded / (float)totalSizeToDownload);
		}
	}

	void SetProgressBarClip(float ratio)
	{
		if (MissionBarEmpty != null && MissionBarFill != null)
		{
			// Both sprites are clipped at the same ratio, so at 0.25 the fill shows the first
			// quarter and the empty bar the remaining three quarters.
			MissionBarEmpty.clipBottomLeft  = new Vector2(ratio, 0);
			MissionBarFill.clipTopRight     = new Vector2(ratio, 1);
		}
	}


}
