using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// What the power-ups and the pre-level boosters do to a level, for a guest who has them all open (as the debug menu's
	// UnlockAllPowerups and UnlockAllBoosters give them) and 200 coins more.
	public class RulesPowerUpTests : RulesTest
	{
		void Open()
		{
			Boot();
			Run.PastAgeGate();
			Run.Do("send PlayAsGuestButton SimulateClick", "frames 90");
			foreach (string powerUp in new[] { Rainbowfy.Id, MagneticPowerup.Id })
				HomePlayerProfile.Powerup.SetPowerUpUnlocked(powerUp, true);
			HomePlayerProfile.Boosters.SetBoosterMenuUnlocked(true);
			foreach (string booster in new[] { "ExtraTimeBooster", "SpawnRainbowsBooster", "BoovPowerBooster" })
				HomePlayerProfile.Boosters.SetBoosterUnlocked(booster);
			HomePlayerProfile.Player.AddVirtualCurrency(200);
		}

		static int Foomped()
		{
			return Enum.GetValues(typeof(Boov.Colors)).Cast<Boov.Colors>().Where(c => c != Boov.Colors.None).Sum(LevelManager.Instance.GetNumberOfMatches);
		}

		static string Tap(Boov boov)
		{
			Vector3 screen = LevelManager.Instance.GameCamera.WorldToScreenPoint(boov.transform.position);
			return FormattableString.Invariant($"tap {screen.x} {screen.y}");
		}

		// Level 1 (one colour): the rainbow booster turns three pieces into rainbows as the play starts; Rainbowfy turns
		// the tapped piece into one; with Magnetic on, a chain of three along the bottom row also takes the four pieces
		// that touch it (the row above and the next in the row).
		[Fact]
		public void TheRainbowBoosterRainbowfyAndMagneticChangeTheBoard()
		{
			Open();
			Run.Do("frames 320", "send BoosterTwo SimulateClick", "frames 30", "send PlayButton SimulateClick", "frames 90");
			LevelManager level = LevelManager.Instance;
			Assert.Equal(3, level.Objects.OfType<Boov>().Count(b => b.IsRainbow()));

			Boov plain = level.Objects.OfType<Boov>().First(b => !b.IsRainbow() && level.IsOnScreen(b));
			Run.Do("send Powerups/Rainbowfy SimulateClick", "frames 30", Tap(plain), "frames 120");
			Assert.True(plain.IsRainbow());
			Assert.Equal(4, level.Objects.OfType<Boov>().Count(b => b.IsRainbow()));

			Run.Do("send Powerups/MagneticPowerup SimulateClick", "frames 30", "drag 75 979 271 979", "frames 120");
			Assert.Equal(7, Foomped());
		}

		// Level 1 made a timed level by the remote config: the time booster adds its seconds to the clock and the power
		// booster fills the character's special move meter (Oh's, open) before the first move.
		[Fact]
		public void TheTimeAndPowerBoostersStartATimedLevelWithMoreTimeAndAFullMeter()
		{
			Run.SwrveData("{\"resources\": [{\"uid\": \"Level1\", \"item_class\": \"level\", \"restriction\": \"time, 60\"}]}");
			Open();
			HomePlayerProfile.BoovMoves.SetBoovMoveUnlocked(Character.kOhSpecialAbility);
			HomePlayerProfile.BoovMoves.SetBoovMoveFTUEDone(Character.kOhSpecialAbility);
			string hud = Run.Do("frames 320", "send BoosterOne SimulateClick", "send BoosterThree SimulateClick", "frames 30", "send PlayButton SimulateClick", "frames 90", "screen");

			Assert.Contains("GameHUD/GameTimer/TimeLabel: \"01:30\"", hud);
			Assert.Equal(1f, LevelManager.Instance.CurrentCharacter.SpecialMoveRatio);
		}
	}
}
