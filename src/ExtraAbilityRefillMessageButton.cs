/// <summary>
/// A character move refill kept because the move was already full: claiming it fills the move
/// once it has been used.
/// </summary>
public class ExtraAbilityRefillMessageButton : MessageButton
{
	public tk2dTextMesh ShortText;

	/// <summary>
	/// The special move to fill, e.g. "GravityGizmo".
	/// </summary>
	public string AbilityId;

	private void OnClick()
	{
		if (HomePlayerProfile.BoovMoves.GetBoovMoveRatio(AbilityId) < 1.0f)
		{
			HomePlayerProfile.BoovMoves.SetBoovMoveRatio(AbilityId, 1.0f);
			DeleteMessage();
		}
	}
}
