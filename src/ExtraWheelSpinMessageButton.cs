/// <summary>
/// A wheel spin kept because the wheel was already available: claiming it makes the wheel
/// available again once it has been used.
/// </summary>
public class ExtraWheelSpinMessageButton : MessageButton
{
	private void OnClick()
	{
		if (!HomePlayerProfile.WheelOfSmek.IsAvailable())
		{
			HomePlayerProfile.WheelOfSmek.SetAsAvailable(false);
			DeleteMessage();
		}
	}
}
