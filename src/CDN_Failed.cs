/*
 * A failure popup whose three buttons all close it. Closing eases the NPC out, then after 0.05 s
 * hides the NPC object and closes the base view.
 */
using UnityEngine;
using System.Collections;

public class CDN_Failed : View
{
	public EaseInEaseOutAnimator NPCAnimator;

	protected override void OnShow()
	{
		if (NPCAnimator != null)
		{
			NPCAnimator.EaseIn();
		}
	}

	void OnYesButton()
	{
		Close();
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
}
