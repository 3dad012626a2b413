/*
 * Checks the life timer against the clock: each test boots a session, moves the saved timer or
 * unlimited-lives state, then runs a frame so that LifeSystem recounts lives and the time to the
 * next one from the profile.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

namespace Game.Tests
{
	public class RulesLivesTests : RulesTest
	{
		/// <summary>
		/// The session's LifeSystem, found after StartGameSession, so that its timers can be read.
		/// </summary>
		static LifeSystem Session()
		{
			Boot();
			GameFlowManager.Instance.StartGameSession();
			return Object.FindObjectOfType<LifeSystem>();
		}

		[Fact]
		public void RefillAddsALifePerIntervalAndCarriesTheRestOver()
		{
			LifeSystem lives = Session();
			HomePlayerProfile.Player.RemoveLives(3);
			// Five lives less three leaves two; 47 minutes are two 20-minute refills plus 7
			// carried, so four lives and 13 minutes to the next.
			HomePlayerProfile.Player.NewLifeTimerStart = DateTime.UtcNow.AddMinutes(-47);

			Engine.Frame();

			Assert.Equal(4, HomePlayerProfile.Player.Lives);
			Assert.InRange(lives.TimeLeftBeforeNextLife.TotalMinutes, 12.9, 13.0);
		}

		[Fact]
		public void TimeSpentAtFullLivesDoesNotCountTowardARefill()
		{
			LifeSystem lives = Session();
			// Two hours passed at full lives; the frame before the loss must not bank them, so the
			// next life still waits a whole 20 minutes.
			HomePlayerProfile.Player.NewLifeTimerStart = DateTime.UtcNow.AddHours(-2);
			Engine.Frame();

			HomePlayerProfile.Player.RemoveLives(1);
			Engine.Frame();

			Assert.Equal(4, HomePlayerProfile.Player.Lives);
			Assert.InRange(lives.TimeLeftBeforeNextLife.TotalMinutes, 19.9, 20.0);
		}

		[Fact]
		public void UnlimitedLivesKeepLivesUntilTheyExpire()
		{
			// The saved ult ticks lie two hours back, and the session opens without unlimited
			// lives; 3600 seconds added then leave 60 minutes, with no life taken.
			Saved("Player", "{\"ult\": " + DateTime.UtcNow.AddHours(-2).Ticks + ", \"ulb\": 3600}");
			LifeSystem lives = Session();

			Assert.False(HomePlayerProfile.Player.UnlimitedLives);

			HomePlayerProfile.Player.AddUnlimitedLivesTime(3600);
			Engine.Frame();

			Assert.True(HomePlayerProfile.Player.UnlimitedLives);
			Assert.InRange(lives.TimeLeftOfUnlimitedLives.TotalMinutes, 59.9, 60.0);
			Assert.False(HomePlayerProfile.Player.RemoveLives(1));
			Assert.Equal(5, HomePlayerProfile.Player.Lives);
		}
	}
}
