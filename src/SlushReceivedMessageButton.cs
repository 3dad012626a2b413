/// <summary>
/// Tells that a friend answered the gate request; the answer already counts, so tapping it opens
/// the gate popup, where the gate can now be unlocked.
/// </summary>
public class SlushReceivedMessageButton : MessageButton
{
	public tk2dTextMesh FriendName;

	private void OnClick()
	{
		DeleteMessage();
		if (HomePlayerProfile.Progression.ProgressionGate)
		{
			// Minors get the version of the popup without Facebook requests.
			ViewManager.Instance.ShowView(AppPersistentData.General.IsAgeMinor ? "ProgressionGatePopupNoFBRequest" : "ProgressionGatePopup");
		}
	}
}
