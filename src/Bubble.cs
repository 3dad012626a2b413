using UnityEngine;

/// <summary>
/// A clear bubble left where an infected piece popped. It takes up a piece's room on the board
/// until a match beside it, a power or a special move pops it.
/// </summary>
[RequireComponent(typeof(Damageable))]
public class Bubble : LevelObject
{
	protected override void Awake()
	{
		base.Awake();
		CachedDamageable.OnDestruction += OnDestruction;
	}

	private void OnDestruction(Damageable.DamageContext context)
	{
		Pop();
		LevelManager.Instance.RegisterObstacleMatch(GetType().ToString());
	}

	/// <summary>
	/// Popped without counting, as the end of the victory fanfare clears the board.
	/// </summary>
	public override void Destroy()
	{
		base.Destroy();
		Pop();
	}

	private void Pop()
	{
		FXHelper.Effect effect = FXHelper.Instance.GetOrCreateEffect("Foomp");
		FXHelper.Instance.PlayInstantEffect(effect, CachedTransform.position + new Vector3(0, 0, -2), effect.CachedTransform.rotation);
		AudioController.Play("sfx_floomp_spawn");
		LevelManager.Instance.RecycleObject(this);
	}
}
