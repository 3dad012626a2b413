/// <summary>
/// The map's offer of a rewarded video: OK shows the video.
/// </summary>
public class TheaterPopup : GenericPopup
{
	public override void Init(ViewManager viewManager)
	{
		base.Init(viewManager);
		OnAccept = () => SupersonicAdsManager.Instance.ShowVideo();
	}
}
