using System.Collections.Generic;

/// <summary>
/// A message left by a Swrve campaign or push: tapping it shows its text, if any, and performs its
/// action; the message is then used up.
/// </summary>
public class SwrveInAppMessageButton : MessageButton
{
	public tk2dTextMesh ShortText;
	public tk2dSprite SpriteIcon;

	public string ActionType;
	/// <summary>
	/// The action's parameters joined with ';'.
	/// </summary>
	public string ActionParams;
	public string Message;

	private void OnClick()
	{
		if (!string.IsNullOrEmpty(Message))
		{
			ShowMessagePopup(ShortText.text, Message);
		}

		List<string> actionParams = string.IsNullOrEmpty(ActionParams) ? new List<string>() : new List<string>(ActionParams.Split(';'));
		SwrveActionManager.Instance.PerformAction(ActionType, actionParams);
		DeleteMessage();
	}
}
