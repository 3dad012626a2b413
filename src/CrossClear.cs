using UnityEngine;

/// <summary>
/// Blasts the row and the column through the tapped piece; rainbow pieces on the lines are spared,
/// as with XClear's diagonals.
/// </summary>
public class CrossClear : PowerUp
{
	public new const string Id = "CrossClear";

	protected override bool HasEphemeralCount { get { return true; } }

	protected override void Update()
	{
		base.Update();
		if (!WaitsForUse())
		{
			return;
		}

		Boov tapped = GetTappedBoov();
		if (tapped == null)
		{
			return;
		}

		Vector3 position = tapped.CachedTransform.position;
		Vector3 fxPosition = new Vector3(position.x, position.y, position.z - 10);
		for (int angle = 0; angle < 180; angle += 90)
		{
			FXHelper.Effect effect = FXHelper.Instance.GetOrCreateEffect("BoovLineExplode_Rainbow", false);
			FXHelper.Instance.PlayInstantEffect(effect, fxPosition, Quaternion.Euler(0f, 0f, (float)angle), null);
		}

		Vector2[] directions = new Vector2[] { new Vector2(1f, 0f), new Vector2(0f, 1f) };
		foreach (Vector2 direction in directions)
		{
			// Each ray starts 100 units back so it covers both sides of the tapped piece.
			RaycastHit2D[] hits = Physics2D.RaycastAll((Vector2)position - direction * 100.0f, direction);
			for (int i = 0; i < hits.Length; i++)
			{
				LevelObject levelObj = hits[i].collider.GetComponent<LevelObject>();
				if (levelObj == null || levelObj.CachedDamageable == null || !LevelManager.Instance.IsOnScreen(levelObj, 1f))
				{
					continue;
				}

				Boov boov = levelObj as Boov;
				if (boov != null)
				{
					if (boov.IsRainbow())
					{
						continue;
					}
					boov.SetHighlight(true);
				}
				levelObj.CachedDamageable.Damage(Damageable.DamageContext.Initial(Damageable.DamageTypes.PowerUps, this), 1f);
			}
		}

		OnPowerUpUsed();
	}
}
