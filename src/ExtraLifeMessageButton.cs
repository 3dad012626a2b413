/// <summary>
/// A life kept because the player's lives were full: claiming it adds it once there is room.
/// </summary>
public class ExtraLifeMessageButton : MessageButton
{
	protected void OnClick()
	{
		if (HomePlayerProfile.Player.Lives < HomePlayerProfile.Player.MaxLives)
		{
			HomePlayerProfile.Player.AddLives(1);
			DeleteMessage();
		}
	}
}
