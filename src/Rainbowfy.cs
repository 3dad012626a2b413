using UnityEngine;

/// <summary>
/// Turns the tapped piece into a rainbow piece, which matches any colour.
/// </summary>
public class Rainbowfy : PowerUp
{
	public new const string Id = "Rainbowfy";

	protected override bool HasEphemeralCount { get { return true; } }

	protected override void Update()
	{
		base.Update();
		if (!WaitsForUse())
		{
			return;
		}

		Boov boov = GetTappedBoov();
		// Obstacles and pieces already rainbow are left as they are, and the power-up stays active.
		if (boov != null && !boov.IsObstacle() && !boov.IsRainbow() && boov.IsSelectable && LevelManager.Instance.IsOnScreen(boov))
		{
			boov.SetOriginalColor(Boov.Colors.Rainbow);
			boov.EffectStart(new Boov.PowerEffectInfo { EffectName = "RainbowSplatter" });
			StartCoroutine(StopSplatter(boov));
			OnPowerUpUsed();
		}
	}

	private System.Collections.IEnumerator StopSplatter(Boov boov)
	{
		yield return new WaitForSeconds(1f);
		if (boov != null)
		{
			boov.EffectStop("RainbowSplatter");
		}
	}
}
