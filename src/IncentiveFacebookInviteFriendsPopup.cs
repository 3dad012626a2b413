/// <summary>
/// The map's offer to a signed-in player to invite friends: OK invites them as the level picker's invite does.
/// </summary>
public class IncentiveFacebookInviteFriendsPopup : GenericPopup
{
	public override void Init(ViewManager viewManager)
	{
		base.Init(viewManager);
		OnAccept = () => ServerCommandManager.Instance.InviteFacebookFriendsToPlay();
	}
}
