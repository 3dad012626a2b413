/*
 * Foomps the remaining power Boovs one at a time during a victory fanfare, spaced by the level's
 * delay. OnPowerBoovsCleared is raised when an empty list is assigned or when the last Boov in the
 * list is recycled.
 */
using UnityEngine;

using System.Collections.Generic;

public class PowerBoovsClearer : VictoryFanfareBase
{
	public delegate void	OnPowerBoovsClearedEvent();
	public static event OnPowerBoovsClearedEvent	OnPowerBoovsCleared = delegate {};

	public List< Boov >		RemainingPowerBoovs
	{
		set
		{
			_remainingPowerBoovs = value;

			if (_remainingPowerBoovs.Count > 0)
			{
				// Update removes entries from the front, so the last entry is the final one
				// foomped, and its recycling marks the end.
				_lastBoovFoomped = _remainingPowerBoovs[_remainingPowerBoovs.Count - 1];
				_lastBoovFoomped.OnBoovRecycled += BoovRecycled;
			}
			else
			{
				_canGoNextStep = true;
			}
		}
	}
	
	public bool				CanFoompRemainingPowerBoovs
	{
		get;
		set;
	}

	private List< Boov >	_remainingPowerBoovs = new List<Boov>();
	private float			_cumulatedDeltaTime;
	private Boov			_lastBoovFoomped;
	private bool			_canGoNextStep;
	private bool			_triggerNextStepInFanfare = true;

	private void			Update()
	{
		// The delay counter grows only on frames with no foomp and resets to zero after each one.
		if (CanFoompRemainingPowerBoovs == true && _remainingPowerBoovs.Count > 0 && _cumulatedDeltaTime > LevelManager.Instance.DelayBetweenExplosionInFanfare)
		{
			_remainingPowerBoovs[0].Foomp();
			_remainingPowerBoovs.RemoveAt(0);

			_cumulatedDeltaTime = 0f;
		}
		else
		{
			_cumulatedDeltaTime += Time.deltaTime;
		}

		// _triggerNextStepInFanfare lets this path raise the event only once.
		if (_canGoNextStep == true && _triggerNextStepInFanfare == true)
		{
			_triggerNextStepInFanfare = false;
			GoNextStep();
		}
	}

	private void			BoovRecycled(Boov boov)
	{
		boov.OnBoovRecycled -= BoovRecycled;

		if (_remainingPowerBoovs.Count == 0 || _canGoNextStep == true)
		{
			GoNextStep();
		}
	}

	private void			GoNextStep()
	{
		if (OnPowerBoovsCleared != null)
		{
			OnPowerBoovsCleared();
		}
	}
}
