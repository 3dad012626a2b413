/*
 * Activation hooks the level's move events and installs this power-up's power override. When the
 * next move begins, the override is removed and the selected boovs holding a current or pending
 * power are cached. After that move plays, each cached boov takes delayed power damage and the
 * power-up reports itself used. Each handler unsubscribes itself, so each fires for only one move.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Kaboom : PowerUp
{
	public List<LevelManager.PowerInMatch> PowersInMatchOverride;
	/// <summary>
	/// Filled in OnMovePlaying and consumed in OnMovePlayed, so it depends on those events arriving
	/// in that order.
	/// </summary>
	private List<Boov> _cachedPowerBoovs = new List<Boov>();

	protected override void ActivatePowerUp()
	{
		LevelManager.Instance.OnMovePlaying += new Action(this.OnMovePlaying);
		LevelManager.Instance.OnMovePlayed += new Action(this.OnMovePlayed);
		LevelManager.Instance.PowersInMatchOverride = this.PowersInMatchOverride;
		base.ActivatePowerUp();
	}

	private void OnMovePlaying()
	{
		LevelManager.Instance.OnMovePlaying -= new Action(this.OnMovePlaying);
		LevelManager.Instance.PowersInMatchOverride = null;
		this._cachedPowerBoovs.Clear();
		for (int i = 0; i < LevelManager.Instance.SelectedBoovs.Count; i++)
		{
			// A boov qualifies if either its current or its next power is set.
			if (LevelManager.Instance.SelectedBoovs[i].Power != Boov.Powers.None || LevelManager.Instance.SelectedBoovs[i].NextPower != Boov.Powers.None)
			{
				this._cachedPowerBoovs.Add(LevelManager.Instance.SelectedBoovs[i]);
			}
		}
	}

	private void OnMovePlayed()
	{
		LevelManager.Instance.OnMovePlayed -= new Action(this.OnMovePlayed);
		for (int i = 0; i < this._cachedPowerBoovs.Count; i++)
		{
			this._cachedPowerBoovs[i].CachedDamageable.DelayedDamage(Damageable.DamageContext.Initial(Damageable.DamageTypes.PowerBoovs, this), 0.5f, 1f);
		}
		this._cachedPowerBoovs.Clear();
		this.OnPowerUpUsed();
	}

	/// <summary>
	/// Detaches both handlers and clears the override so a destroyed power-up leaves no callbacks
	/// or override on LevelManager.
	/// </summary>
	public void OnDestroy()
	{
		LevelManager.Instance.OnMovePlayed -= new Action(this.OnMovePlayed);
		LevelManager.Instance.OnMovePlaying -= new Action(this.OnMovePlaying);
		LevelManager.Instance.PowersInMatchOverride = null;
	}
}
