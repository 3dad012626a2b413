/// <summary>
/// A baby to rescue: it cannot be chained, and a match or power beside it frees it. It then flies
/// to its goal and counts as a cleared obstacle.
/// </summary>
public class BoovBaby : Boov
{
	public override bool IsObstacle()
	{
		return true;
	}

	/// <summary>
	/// The prefab's own sprite is kept; the colour sprites are for chainable pieces.
	/// </summary>
	public override void UpdateSprite()
	{
	}

	protected override void BoovFoomped()
	{
		FXHelper.Instance.PlayInstantEffect("BabyBoovRelease", CachedTransform.position, CachedTransform.rotation);
		AudioController.Play("sfx_balloon_inflate");
		LevelManager.Instance.RegisterObstacleMatch(GetType().ToString());
	}
}
