/// <summary>
/// The map's offer to a player never signed in to Facebook: OK signs in as the game's other connect buttons do (the
/// profile switch popup, which gives the first sign-in reward).
/// </summary>
public class IncentiveFacebookConnectPopup : GenericPopup
{
	public override void Init(ViewManager viewManager)
	{
		base.Init(viewManager);
		OnAccept = () => ViewManager.Instance.ShowView("PlayerProfileSwitchPopup");
	}
}
