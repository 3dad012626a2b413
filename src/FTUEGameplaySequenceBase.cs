/// <summary>
/// Base for the tutorials played inside a level: adds the narrative banner, the HUD power-ups and
/// the tap detector to the hand and banner of FTUESequenceBase. LevelManager shows the power-ups
/// at the start when MustShowPowerUp is set.
/// </summary>
public abstract class FTUEGameplaySequenceBase : FTUESequenceBase
{
	private const string kNarrativeBannerId = "NarrativeFTUEBanner";

	protected bool _mustShowPowerUp;
	protected InputDetector _inputDetector;

	private GenericGameplayFTUEBanner _narrativeBanner;

	public bool MustShowPowerUp
	{
		get { return _mustShowPowerUp; }
	}

	/// <summary>
	/// The banner is shown again if something hid it, which puts it back at its own position.
	/// </summary>
	protected GenericGameplayFTUEBanner ShowNarrativeBanner(string title, string description)
	{
		if (_narrativeBanner == null || !_narrativeBanner.gameObject.activeSelf)
		{
			_narrativeBanner = BannerManager.Instance.ShowBanner(kNarrativeBannerId).GetComponent<GenericGameplayFTUEBanner>();
		}

		_narrativeBanner.Title = title;
		_narrativeBanner.Description = description;

		return _narrativeBanner;
	}

	protected void HideNarrativeBanner()
	{
		BannerManager.Instance.HideBanner(kNarrativeBannerId);
	}

	protected void HideAllPowerups()
	{
		GameHUD.Instance.HidePowerUps();
	}

	protected void ShowAllPowerups()
	{
		GameHUD.Instance.ShowPowerUps();
	}
}
