using System;
using System.Collections.Generic;

/// <summary>
/// While active, the next match also pulls in every piece touching the chain, whatever its colour;
/// they pop just after the chain.
/// </summary>
public class MagneticPowerup : PowerUp
{
	public new const string Id = "MagneticPowerup";

	protected override bool HasEphemeralCount { get { return true; } }

	protected override void ActivatePowerUp()
	{
		LevelManager.Instance.OnMovePlaying += OnMovePlaying;
		base.ActivatePowerUp();
	}

	protected override void Update()
	{
		base.Update();
		// A cancelled or dropped activation stops listening for the move.
		if (!WaitsForUse())
		{
			LevelManager.Instance.OnMovePlaying -= OnMovePlaying;
		}
	}

	private void OnMovePlaying()
	{
		LevelManager.Instance.OnMovePlaying -= OnMovePlaying;
		if (_currentState != PowerUpStates.Activated)
		{
			return;
		}

		List<Boov> chain = LevelManager.Instance.SelectedBoovs;
		List<Boov> attracted = new List<Boov>();
		for (int i = 0; i < chain.Count; i++)
		{
			List<Boov> neighbours = LevelManager.Instance.GetAllNeighbouringBoovs(chain[i]);
			for (int j = 0; j < neighbours.Count; j++)
			{
				Boov boov = neighbours[j];
				if (!chain.Contains(boov) && !attracted.Contains(boov) && boov.CachedDamageable != null && LevelManager.Instance.IsOnScreen(boov))
				{
					attracted.Add(boov);
				}
			}
		}

		for (int i = 0; i < attracted.Count; i++)
		{
			attracted[i].SetHighlight(true);
			// The attracted pieces pop after the chain's own pieces, spread over half a second.
			float delay = LevelManager.Instance.TimeBeforeCascade * chain.Count + 0.5f * i / Math.Max(1, attracted.Count);
			attracted[i].CachedDamageable.DelayedDamage(Damageable.DamageContext.Initial(Damageable.DamageTypes.PowerUps, this), delay, 1f);
		}

		OnPowerUpUsed();
	}

	private void OnDestroy()
	{
		if (LevelManager.Instance != null)
		{
			LevelManager.Instance.OnMovePlaying -= OnMovePlaying;
		}
	}
}
