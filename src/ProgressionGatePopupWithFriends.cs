/*
 * Shows the progression-gate popup variant where friends' answers can unlock the gate. On show,
 * RefreshPopup counts the received answers against the required number and asks the gate manager
 * whether the gate should unlock. It then shows either the ask-friend button or the unlock button,
 * and greys out the ask button when its collider is disabled. UnlockGateByFriends closes the
 * popup, unlocks the current gate and logs the unlock as coming from friends' help. Init must run
 * before the popup is shown, because RefreshPopup uses the collider cached there.
 */
using UnityEngine;

public class ProgressionGatePopupWithFriends : ProgressionGatePopup
{
	public GameObject AskFriendButton;
	public GameObject GreyedOutOverlay;
	public GameObject UnlockGateByFriendsButton;
	public tk2dTextMesh FriendAnswersText;

    BoxCollider _cachedAskFriendButtonCollider;

    public override void Init(ViewManager viewManager)
    {
        base.Init(viewManager);
        _cachedAskFriendButtonCollider = AskFriendButton.GetComponent<BoxCollider>();
    }
	
	protected override void OnShow()
	{
        base.OnShow();	
		RefreshPopup();
	}
	
	public void RefreshPopup()
	{
		bool shouldUnlock = ProgressionGateManager.Instance.VerifyIfGateShouldBeUnlocked();
		
		FriendAnswersText.text = GetAnswersReceivedCount().ToString() + "/" + ProgressionGatesData.NUMBER_OF_REQUIRED_ANSWERS;
		
		AskFriendButton.SetActive(!shouldUnlock);
		// The ask button stays clickable unless the server reports a Facebook login while the
		// Facebook SDK itself is not logged in.
		_cachedAskFriendButtonCollider.enabled = !ServerCommandManager.Instance.IsLoggedInFacebook() || Facebook.Unity.FB.IsLoggedIn;
        // The overlay appears only while the ask button is visible but cannot be clicked.
        GreyedOutOverlay.SetActive(AskFriendButton.activeSelf && !_cachedAskFriendButtonCollider.enabled);
		UnlockGateByFriendsButton.SetActive(shouldUnlock);
	}
	
	public int GetAnswersReceivedCount()
	{
		int numberOfAnswersReceived = 0;
		
		// Checks answer slots 0 to NUMBER_OF_REQUIRED_ANSWERS - 1, so the result ranges from zero
		// to that constant.
		for (int i = 0; i < ProgressionGatesData.NUMBER_OF_REQUIRED_ANSWERS; i++)
		{
			if (HomePlayerProfile.Progression.IsAnswerReceived(i))
			{
				numberOfAnswersReceived += 1;
			}
		}
		
		return numberOfAnswersReceived;
	}
	
	void UnlockGateByFriends()
	{
		Close();
		ProgressionGateManager.Instance.UnlockCurrentProgressionGate(false);
		UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.GateUnlocked(HomePlayerProfile.Progression.ProgressionGateId, Analytics.GateUnlocked.Vias.FriendsHelp));
	}
}
