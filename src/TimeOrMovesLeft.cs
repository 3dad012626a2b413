/*
 * Runs an end-of-level bonus sequence that starts when the power boovs cleared event fires. It
 * turns the remaining time (one boov per five seconds) or the remaining moves into new power
 * boovs, each with a random level colour. Update then places them one at a time with their
 * creation score while counting down a manual time or move override, explodes them in turn, and
 * destroys every remaining Boov and Bubble. It raises OnFanfareEnded once at the end. Each phase
 * is gated by a boolean flag and its own delta-time accumulator, so it waits for the previous
 * queue to empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class TimeOrMovesLeft : VictoryFanfareBase
{
	// Delegates
	public delegate void OnFanfareEndedHandler();

	// Events
	public event OnFanfareEndedHandler OnFanfareEnded = delegate{  };

	// Public
	public bool SetTimerOrMoveCounterManually { get; set; }

	/// <summary>
	/// Seeded from the level restriction in the event callback and lowered by Update as each boov
	/// is placed; only meaningful once SetTimerOrMoveCounterManually is true.
	/// </summary>
	public float TimeLeftManualOverride { get; set; }

	public int MovesLeftManualOverride { get; set; }

	// Private
	private List<Boov> _powerBoovs = new List<Boov>();
	/// <summary>
	/// Makes the hand-off from placing boovs to exploding them happen exactly once.
	/// </summary>
	private bool _triggerNextStepInFanfare = true;

	private bool _canSpawnPowerBoovs;
	private float _cumulatedDeltaTimeSpawning;

	private List<Boov> _powerBoovsToDestroy = new List<Boov>();
	/// <summary>
	/// Holds every created boov until placement finishes, then is copied into _powerBoovsToDestroy.
	/// </summary>
	private List<Boov> _powerBoovsToDestroyAwaiting = new List<Boov>();
	private float _cumulatedDeltaTimeDestroying;
    private int _powerBoovsToCreateCount;

	private bool _canDestroyPowerBoovs;

	private List<LevelObject> _lastObjectsToDestroy = new List<LevelObject>();
	private bool _canDestroyLastObjects;
	private float _cumulatedDeltaTimeLastBoovs;

	/// <summary>
	/// The end condition stays true on every later frame, so this flag keeps OnFanfareEnded to a
	/// single call.
	/// </summary>
	private bool _fanfareEndTriggered;

	// Mono
	private void Awake()
	{
		GameHUD.Instance.PlayRestrictionSounds = false;
		// The whole sequence starts only through this event.
		PowerBoovsClearer.OnPowerBoovsCleared += OnPowerBoovsClearedCallback;

		SetTimerOrMoveCounterManually = false;
	}

	private void OnDestroy()
	{
		PowerBoovsClearer.OnPowerBoovsCleared -= OnPowerBoovsClearedCallback;
        GameHUD.Instance.PlayRestrictionSounds = true;
	}

	private void Update()
	{
		// We need to spawn 1 power boovs per 5 seconds left
		if (_canSpawnPowerBoovs && _powerBoovs.Count > 0 && _cumulatedDeltaTimeSpawning > LevelManager.Instance.DelayBetweenPowerBoovCreationInFanfare)
		{
			var randomXposition = UnityEngine.Random.Range(-0.5f, 5f);
			var randomYposition = -UnityEngine.Random.Range(        1f, 10f);

			var itemToPositionBehindCamera = _powerBoovs[0];
			var score = LevelManager.Instance.Level.Scoring.GetPowerScoresByPowerIndex(LevelManager.Instance.GetPowerIndex(itemToPositionBehindCamera.Power));

			itemToPositionBehindCamera.CachedTransform.position = new Vector3(randomXposition, randomYposition, 0f);
			if (score != null)
			{
				LevelManager.Instance.GiveInGameScore(score.CreatedScore, itemToPositionBehindCamera.CachedTransform.position);
			}
			// Removing the head makes the next interval take the next boov, so one is placed per
			// delay.
			_powerBoovs.RemoveAt(0);

			// The timer only grows in the else branch, so after each placement the full delay must
			// pass again.
			_cumulatedDeltaTimeSpawning = 0;

			var levelRestriction = LevelManager.Instance.Level.Restriction;
			if (levelRestriction is TimeLimit)
			{
				// We don't modify the timer in game HUD, so we need to manually calculate the time that has passed
				TimeLeftManualOverride -= 5f;
				// Clamps at zero. With 12 seconds, the value drops to 7 and then to 2, which is
				// below 5, so it becomes 0 instead of going negative.
				if (TimeLeftManualOverride < 5f)
				{
					TimeLeftManualOverride = 0f;
				}
			}
			else if (levelRestriction is LimitedMoves)
			{
				MovesLeftManualOverride -= 1;
			}
		}
		else
		{
			_cumulatedDeltaTimeSpawning += Time.deltaTime;
		}


		// True once, right after the last queued boov has been placed.
		if (_powerBoovs.Count == 0 && _triggerNextStepInFanfare && _canSpawnPowerBoovs)
		{
			ClearCreatedPowerBoovs();
			
			_triggerNextStepInFanfare = false;
		}

		if (_powerBoovsToDestroy.Count > 0 && _canDestroyPowerBoovs && _cumulatedDeltaTimeDestroying > LevelManager.Instance.DelayBetweenExplosionInFanfare)
		{
			_powerBoovsToDestroy[0].Foomp();
			_powerBoovsToDestroy.RemoveAt(0);

			_cumulatedDeltaTimeDestroying = 0;
			if (_powerBoovsToDestroy.Count == 0)
			{
				// The final cleanup list is gathered only after the last explosion has fired.
				GetRemainingObjectsToDestroy();
			}
		}
		else
		{
			_cumulatedDeltaTimeDestroying += Time.deltaTime;
		}

		// Destroys one object per frame, with no delay, unless the game is paused.
		if (Time.timeScale != 0 && _canDestroyLastObjects && _lastObjectsToDestroy.Count > 0)
		{
			LevelManager.Instance.PreventSpawning = true;

			// Entries may already be null by the time they are reached, so they are skipped but
			// still removed.
			if (_lastObjectsToDestroy[0] != null)
			{
				_lastObjectsToDestroy[0].Destroy();
			}
			_lastObjectsToDestroy.RemoveAt(0);

			_cumulatedDeltaTimeLastBoovs = 0;
		}
		else
		{
			_cumulatedDeltaTimeLastBoovs += Time.deltaTime;
		}

		if (_canDestroyLastObjects && _lastObjectsToDestroy.Count == 0 && !_fanfareEndTriggered && OnFanfareEnded != null)
		{
			_fanfareEndTriggered = true;
			OnFanfareEnded();
		}
	}

	// Private
	private void ClearCreatedPowerBoovs()
	{
		foreach(var powerBoov in _powerBoovsToDestroyAwaiting)
		{
			_powerBoovsToDestroy.Add(powerBoov);
		}
		
		_canDestroyPowerBoovs = true;
	}

	private void GetRemainingObjectsToDestroy()
	{
		for(int i = 0; i < LevelManager.Instance.Objects.Count; i ++)
		{
			// Only Boov and Bubble objects are queued; other level objects are left in place.
			if (LevelManager.Instance.Objects[i] is Boov || LevelManager.Instance.Objects[i] is Bubble)
			{
				_lastObjectsToDestroy.Add(LevelManager.Instance.Objects[i]);
			}
		}
		
		_canDestroyLastObjects = true;
	}

	// Events
	private void OnPowerBoovsClearedCallback()
	{
        var levelRestriction = LevelManager.Instance.Level.Restriction;
		if (levelRestriction is TimeLimit)
		{
			var timeLimit = levelRestriction as TimeLimit;
			// Integer division: 23 seconds left gives 4 boovs.
			_powerBoovsToCreateCount = timeLimit.TimeLeft / 5;
			TimeLeftManualOverride = timeLimit.TimeLeft;
		}
		else if (levelRestriction is LimitedMoves)
		{
			var moveLimit = levelRestriction as LimitedMoves;
			_powerBoovsToCreateCount = moveLimit.MovesLeft;
			MovesLeftManualOverride = moveLimit.MovesLeft;
		}

		// Create the power boovs
		for(int i = 0; i < _powerBoovsToCreateCount; i ++)
		{
			// Instantiate
			var boov = LevelManager.Instance.GetOrCreateLevelObject("Boov", false) as Boov;
			
			// Setup
			var colors = LevelManager.Instance.Level.GetColors();
			
			var randomIndex = UnityEngine.Random.Range(0, colors.Count);
			boov.Color = colors[randomIndex];
			
			// Powers cycle by index, so 6 boovs get vertical, horizontal, bomb, XClear, vertical,
			// horizontal.
			var power = i % 4;
			switch(power)
			{
			case 0:
				boov.Power = Boov.Powers.VerticalLane;
				break;
			case 1:
				boov.Power = Boov.Powers.HorizontalLane;
				break;
			case 2:
				boov.Power = Boov.Powers.Bomb;
				break;
			case 3:
				boov.Power = Boov.Powers.XClear;
				break;
			}
			
			// Save
			_powerBoovs.Add(boov);
			_powerBoovsToDestroyAwaiting.Add(boov);
		}
		
		_canSpawnPowerBoovs = true;
		SetTimerOrMoveCounterManually = true;
		// With nothing left to convert, go straight to final cleanup. Update's hand-off still runs
		// once, with an empty explosion list.
		if (_powerBoovsToCreateCount == 0)
		{
			GetRemainingObjectsToDestroy();
		}
	}
}
