/*
 * Star counter icon. When enabled it shows the collected star count and checks whether any
 * unlockable can be claimed, which turns the pulse, the exclamation mark and the particles on or
 * off together. Opening the menu passes the icon to it, so claims in the menu run this check
 * again.
 */
using UnityEngine;

public class StarsMenuIcon : MonoBehaviour 
{
	public tk2dTextMesh Number;

	public UIAnimator Pulser;

    public GameObject ExclamationIcon;

    public ParticleSystem StarFX;

	private int _totalStarsCount;

    private void OnEnable()
    {
		_totalStarsCount = HomePlayerProfile.Progression.CollectedStars; 
		Number.text = SellariaLocalization.Instance.GetFormattedInt(_totalStarsCount);

        VerifyClaimableItems();
    }


	private void OpenStarsMenu()
	{
		StarsMenu starsMenu = ViewManager.Instance.ShowView("StarsMenu") as StarsMenu;
		starsMenu.StarsMenuIcon = this;
	}

	public void VerifyClaimableItems()
	{
		// The scan stops at the first claimable unlockable; only if none is found is the pulse
		// turned off.
		for(int i = 0; i < Database.Instance.RewardablesData.Unlockables.Count; i++)
		{
			if (UnlockLib.CanItemBeClaimed(Database.Instance.RewardablesData.Unlockables[i]))
			{
				SetIconPulse(true);
				return;
			}
		}
		SetIconPulse(false);
	}

    void SetIconPulse(bool enable)
    {
		Pulser.enabled = enable;
		ExclamationIcon.SetActive(enable);

        // Play and Stop are called only on a state change, so an effect that is already running is
        // not restarted.
        if (enable && StarFX.isStopped)
            StarFX.Play();
        else if (!enable && StarFX.isPlaying)
            StarFX.Stop();
	}
}
