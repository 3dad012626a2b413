/*
 * Refills the player's lives in real time from a timer start stored in the player profile, and
 * clears unlimited lives once their bought time runs out. Each session start resets the local time
 * tracking, clears expired unlimited lives and may remove one life at launch. FixedUpdate adds a
 * whole life for each elapsed interval and moves the timer start so the remainder is kept. Update
 * also recomputes when lives will be full. On losing focus with lives not full, the refill
 * notification is updated; otherwise it is cancelled.
 */
using System;
using UnityEngine;

public class LifeSystem : MonoBehaviour
{
	public static LifeSystem Instance;

	public float NewLifeEveryXMinutes = 20f;
	private bool _fillingLives = true;
	
	#region Unity Events

	private void Awake()
	{
		Instance = this;
	}

	private void Start()
	{
		GameFlowManager.Instance.OnGameSessionStarted += OnGameSessionStarted;
	}

	private void OnGameSessionStarted ()
	{
		_fillingLives = true; 
		
		// Reset time count
		_totalTime			= TimeSpan.Zero;
		_timeAtFull			= null;
		
		// Reset expired unlimited lives
		ClearUnlimitedLivesIfNeeded();
		
		// Lose lives if needed
		if (HomePlayerProfile.Game.ShouldLoseLifeAtLaunch)
		{
			HomePlayerProfile.Game.ShouldLoseLifeAtLaunch = false;
			// Checked before the removal: if lives were full, filling stays off, so FixedUpdate
			// restarts the timer now instead of using an old timer start.
			_fillingLives = HomePlayerProfile.Player.Lives < HomePlayerProfile.Player.MaxLives;
			HomePlayerProfile.Player.RemoveLives(1);
		}
	}
	
	private void Update()
	{
		if (!GameFlowManager.Instance.IsGameSessionStarted)
			return;
		
		CheckTotalTimeTillMaxLife();

		if (LevelManager.Instance != null && LevelManager.Instance.Paused)
		{
			// Runs the refill step from Update as well while a level is paused.
			FixedUpdate();
		}
	}
	
	private void FixedUpdate()
	{
		if (!GameFlowManager.Instance.IsGameSessionStarted)
			return;
		
		// Reset expired unlimited lives
		ClearUnlimitedLivesIfNeeded();

		// Handle new life
		if (HomePlayerProfile.Player.Lives < HomePlayerProfile.Player.MaxLives)
		{
			if (!_fillingLives)
			{
				// if we were not filling, start fillin just when the lives are missing
				HomePlayerProfile.Player.NewLifeTimerStart = DateTime.UtcNow;
				_fillingLives = true;
			}
			
			double totalMinutes = (DateTime.UtcNow - HomePlayerProfile.Player.NewLifeTimerStart).TotalMinutes;
			// With 20 minutes per life and 47 minutes elapsed, floor(47 / 20) gives 2 lives; a
			// zero or negative interval grants MaxLives at once.
			int livesToAdd = NewLifeEveryXMinutes <= 0 ? HomePlayerProfile.Player.MaxLives : Convert.ToInt32(Math.Floor(totalMinutes / NewLifeEveryXMinutes));
			
			if (livesToAdd > 0)
			{
				HomePlayerProfile.Player.AddLives(livesToAdd, false);
				// In that example the start moves to 7 minutes ago, so partial progress toward the
				// next life is kept.
				HomePlayerProfile.Player.NewLifeTimerStart = DateTime.UtcNow - TimeSpan.FromMinutes(totalMinutes - (livesToAdd * NewLifeEveryXMinutes));
			}
		}
		// stop filling
		else
		{
			_fillingLives = false;
		}
	}

	#endregion
	
	private void ClearUnlimitedLivesIfNeeded()
	{
		if (HomePlayerProfile.Player.UnlimitedLives && TimeLeftOfUnlimitedLives <= TimeSpan.Zero)
		{
			HomePlayerProfile.Player.ClearUnlimitedLives();
		}
	}
	
	private TimeSpan			_totalTime;
	private DateTime?			_timeAtFull;

	public TimeSpan TimeLeftBeforeNextLife
	{
		get
		{
			if (HomePlayerProfile.Player.Lives >= HomePlayerProfile.Player.MaxLives)
				return TimeSpan.Zero;

			// Can be negative once the interval has passed but FixedUpdate has not yet added the
			// life.
			return HomePlayerProfile.Player.NewLifeTimerStart + TimeSpan.FromMinutes(NewLifeEveryXMinutes) - DateTime.UtcNow;
		}
	}
	
	public TimeSpan TimeLeftOfUnlimitedLives
	{
		get
		{
			if (!HomePlayerProfile.Player.UnlimitedLives)
				return TimeSpan.Zero;
			
			return HomePlayerProfile.Player.UnlimitedLifeTimerStart.AddSeconds(HomePlayerProfile.Player.UnlimitedLifeBoughtTime) - DateTime.UtcNow;
		}
	}
	
	private void CheckTotalTimeTillMaxLife()
	{		
		if (HomePlayerProfile.Player.Lives < HomePlayerProfile.Player.MaxLives)
		{
			//maxLives - currentLives
			int lifeRecoveriesNeeded = HomePlayerProfile.Player.MaxLives - HomePlayerProfile.Player.Lives;
			
			// With 2 lives missing at 20 minutes each, this is the timer start plus 40 minutes,
			// minus now.
			_totalTime = HomePlayerProfile.Player.NewLifeTimerStart.ToUniversalTime()
				+ TimeSpan.FromMinutes(NewLifeEveryXMinutes * lifeRecoveriesNeeded)
					- DateTime.UtcNow;
			
			_timeAtFull = DateTime.UtcNow.AddMinutes(_totalTime.TotalMinutes);
		}
		else
		{
			_timeAtFull = null;
		}
	}
	
	private void ResetTimeCount()
	{
		_totalTime = TimeSpan.Zero;
	}

	private void OnApplicationPause(bool lostFocus)
	{
		if(GameFlowManager.Instance.IsGameSessionStarted)
		{
			// A non-null _timeAtFull means lives were below max at the last Update.
			if(lostFocus && _timeAtFull != null)
			{
				//loose focus
				HomeLocalNotificationManager.Instance.UpdateLifeRefillNotification();
				ResetTimeCount();
			}
			else
			{
				HomeLocalNotificationManager.Instance.CancelNotification("LifeRefill");
			}
		}
	}
}
