using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The characters' special moves in their tutorials (Using<Character>SpecialAbility), the first time the character
	// plays: Oh's arms from its button, and what Pig's, Lucy's, Smek's and Tip's do to the board.
	public class RulesSpecialMoveTests
	{
		// A launch on the data folder that gives the save the character and its move (and what save adds), then a later
		// one: Play (an automatic special offer closed), the level's bubble on the map, a drag on the level picker that
		// brings the character to the centre (the strip coasts on, then settles), and Next: the level's first frames.
		static GameRun InLevelWith(string data, int level, string character, Action save = null)
		{
			using (GameRun first = new GameRun(data))
			{
				first.Do("frames 30", "send PlayAsGuestButton SimulateClick", "frames 90");
				HomePlayerProfile.Characters.SetCharacterUnlocked(character);
				HomePlayerProfile.BoovMoves.SetBoovMoveUnlocked(Character.GetSpecialAbilityIdForCharacter(character));
				if (save != null)
					save();
				first.Do("frames 1", "quit");
			}
			GameRun run = new GameRun(data);
			run.Do("frames 30", "send PlayAsGuestButton SimulateClick", "frames 90");
			if (GameRun.Shown() is SpecialOfferMenu)
				run.Do("send SpecialOfferMenu(Clone)/CloseButton SimulateClick", "frames 30");
			int width = 128 * Array.IndexOf(Character.kAvailableCharacters, character);
			run.Do("send Level" + level + " SimulateClick", "frames 30", "drag " + (320 + width / 2) + " 568 " + (320 - width / 2) + " 568",
				"frames " + (width + 30), "send NextButton SimulateClick");
			return run;
		}

		static string LaterLaunchData()
		{
			using (GameRun first = GameRun.LaterLaunch())
				return first.Data;
		}

		static void TutorialEnded(string moveId)
		{
			Assert.False(LevelManager.Instance.InTutorial);
			Assert.True(HomePlayerProfile.BoovMoves.IsBoovMoveFTUEDone(moveId));
			Assert.Equal(1f, LevelManager.Instance.CurrentCharacter.SpecialMoveRatio);
		}

		[Fact]
		public void OhsMoveTutorialArmsTheMoveFromItsButtonAndEndsOnATap()
		{
			// Level 1 for a save with Oh's move unlocked, its tutorial not seen: the tutorial fills the meter.
			using (GameRun run = JobsLevelTests.InLevel1(() => HomePlayerProfile.BoovMoves.SetBoovMoveUnlocked(Character.kOhSpecialAbility)))
			{
				Character oh = LevelManager.Instance.CurrentCharacter;
				Assert.IsType<UsingOhSpecialAbility>(LevelManager.Instance.FTUEComponent);
				run.Do("send ButtonSpecialMove SimulateClick", "frames 60");
				Assert.True(oh.IsSpecialActivated);
				run.Do("tap 320 700", "frames 90");
				Assert.False(oh.IsSpecialActivated);
				// The meter's refill shown, a tap anywhere ends the tutorial for the goal banner.
				run.Do("send InputDetector(Clone) SimulateClick", "frames 90");
				Assert.False(LevelManager.Instance.InTutorial);
				Assert.True(HomePlayerProfile.BoovMoves.IsBoovMoveFTUEDone(Character.kOhSpecialAbility));
				Assert.IsType<GoalBanner>(GameRun.Shown());
			}
		}

		[Fact]
		public void PigsMoveAdvancesAScoreGoalByATenthOfItsTargetEachTime()
		{
			// Level 1: 1,600 points to earn.
			using (GameRun run = InLevelWith(LaterLaunchData(), 1, Character.kPig))
			{
				run.Do("frames 400");
				Assert.IsType<UsingPigSpecialAbility>(LevelManager.Instance.FTUEComponent);
				run.Do("send ButtonSpecialMove SimulateClick", "frames 30", "tap 320 600", "frames 5");
				Assert.Equal(160, LevelManager.Instance.CurrentScore);
				run.Do("frames 90");
				TutorialEnded(Character.kPigSpecialAbility);

				// In play, after a chain of five (750 points), a tenth of the target again, not of the 690 left.
				run.Do("frames 200", "drag 75 979 467 979", "frames 60");
				Assert.Equal(910, LevelManager.Instance.CurrentScore);
				run.Do("send ButtonSpecialMove SimulateClick", "frames 30", "tap 320 600", "frames 5");
				Assert.Equal(1070, LevelManager.Instance.CurrentScore);
				Assert.Equal(1070, LevelManager.Instance.Level.Goals[0].GetCompletedValue());
			}
		}

		[Fact]
		public void LucysMoveGivesOneOfTheUnlockedPowerUpsForTheLevelAndReshufflesTheBoard()
		{
			// Level 1, with Cross Clear the one power-up unlocked.
			using (GameRun run = InLevelWith(LaterLaunchData(), 1, Character.kLucy, () => HomePlayerProfile.Powerup.SetPowerUpUnlocked(CrossClear.Id, true)))
			{
				run.Do("frames 400");
				Assert.IsType<UsingLucySpecialAbility>(LevelManager.Instance.FTUEComponent);
				run.Do("send ButtonSpecialMove SimulateClick", "frames 30", "tap 320 600", "frames 5");
				Assert.Equal(1, LevelManager.Instance.GetEphemeralPowerUpCount(CrossClear.Id));
				Assert.Equal(0, LevelManager.Instance.GetEphemeralPowerUpCount(Rainbowfy.Id));
				Assert.Equal(LevelManager.GameLogicStates.Reshuffling, LevelManager.Instance.CurrentState);
				// The tutorial shows the power-up given, out of reach until a tap ends it.
				Assert.Contains("GenericFTUEBanner/DescriptionTextMesh: \"Tap to start the level.\"", run.Do("screen"));
				Assert.False(LevelManager.Instance.PowerUpTwoUI.GetComponent<Collider>().enabled);
				run.Do("tap 320 600", "frames 70");
				TutorialEnded(Character.kLucySpecialAbility);
				Assert.True(LevelManager.Instance.PowerUpTwoUI.GetComponent<Collider>().enabled);
				Assert.Equal(LevelManager.GameLogicStates.Initializing, LevelManager.Instance.CurrentState);
			}
		}

		[Fact]
		public void LucysMoveUsedAgainAfterPlayFlashesThePiecesOnTheBoardThen()
		{
			// Level 1: her move's tutorial, a chain of five popped (its pieces to the pool, new ones in), the move readied
			// again: each flash of its dance falls on the pieces on the board now.
			using (GameRun run = InLevelWith(LaterLaunchData(), 1, Character.kLucy, () => HomePlayerProfile.Powerup.SetPowerUpUnlocked(CrossClear.Id, true)))
			{
				run.Do("frames 400", "send ButtonSpecialMove SimulateClick", "frames 30", "tap 320 600", "frames 5", "tap 320 600", "frames 70");
				run.Do("frames 200", "drag 75 979 467 979", "frames 60", "send ButtonSpecialMove SimulateClick");
				for (int i = 0; i < 10; i++)
				{
					run.Do("frames 10");
					Assert.All(LevelManager.Instance.LevelObjectsParent.GetComponentsInChildren<Boov>(true)
						.Where(b => b.CachedSpriteRenderer.sharedMaterial == LevelManager.Instance.GorgReshuffleMaterial),
						b => Assert.Contains(b, LevelManager.Instance.Objects));
				}
			}
		}

		[Fact]
		public void SmeksStickGivesThePowersOfTheTierThePiecesInHisAimMakeAndComesBack()
		{
			// Level 1: his aim, swept for two seconds, takes in more than thirty pieces: the stick carries the fourth pack's
			// seven powers to seven of them.
			using (GameRun run = InLevelWith(LaterLaunchData(), 1, Character.kSmek))
			{
				run.Do("frames 400");
				Assert.IsType<UsingSmekSpecialAbility>(LevelManager.Instance.FTUEComponent);
				Smek smek = (Smek)LevelManager.Instance.CurrentCharacter;
				run.Do("send ButtonSpecialMove SimulateClick", "frames 60", "tap 320 600", "frames 30");
				SmekStick stick = GameRun.Find<SmekStick>();
				Assert.Same(smek.Powerpacks[3].PowerNames, stick.PowersToGive);
				Assert.True(stick.gameObject.activeSelf);
				// Back from its flight, the stick goes to the pool; the tutorial ends soon after.
				run.Do("frames 150");
				Assert.False(stick.gameObject.activeSelf);
				// Each piece it reached took the next power of the pack.
				Assert.Equal(smek.Powerpacks[3].PowerNames.OrderBy(p => p), LevelManager.Instance.Objects.OfType<Boov>()
					.Where(b => b.Power != Boov.Powers.None).Select(b => b.Power.ToString()).OrderBy(p => p));
				run.Do("frames 60");
				TutorialEnded(Character.kSmekSpecialAbility);
			}
		}

		[Fact]
		public void TipsMoveGivesThePiecesOfTheSmallerColourGroupsANeighboursColour()
		{
			// Level 3 (three colours, and blue and purple pieces above the board), once level 2 is done; its bomb tutorial
			// first (a tap ends it).
			string data = GameRun.DataAfter("level-win.txt");
			using (GameRun run = InLevelWith(data, 3, Character.kTip, () => HomePlayerProfile.Progression.SetLevelIsCompleted(2)))
			{
				run.Do("frames 360", "tap 320 300", "frames 60");
				Assert.IsType<UsingTipSpecialAbility>(LevelManager.Instance.FTUEComponent);
				Dictionary<Boov, Boov.Colors> before = LevelManager.Instance.Objects.OfType<Boov>().ToDictionary(b => b, b => b.Color);
				// The wave takes two pieces a step up to its third; a second after the move is readied it holds six.
				run.Do("send ButtonSpecialMove SimulateClick", "frames 30", "tap 320 600", "frames 5");
				List<Boov> changed = before.Keys.Where(b => b.Color != before[b]).ToList();
				Assert.InRange(changed.Count, 1, 6);
				Assert.All(changed, b => Assert.Equal(b.Color, b.GetOriginalColor()));
				// Each took a neighbour's colour: one the neighbour had before the move, or one the wave gave a neighbour
				// that took its own so.
				List<Boov> taken = new List<Boov>();
				for (Boov next; (next = changed.Except(taken).FirstOrDefault(b => LevelManager.Instance.GetAllNeighbouringBoovs(b)
					.Any(n => before.ContainsKey(n) && before[n] == b.Color || taken.Contains(n) && n.Color == b.Color))) != null; )
					taken.Add(next);
				Assert.Equal(changed.Count, taken.Count);
				run.Do("frames 60");
				TutorialEnded(Character.kTipSpecialAbility);
			}
		}

		[Fact]
		public void PigsMoveTakesATenthOfAMatchGoalAndOfEachObstacleGoalAndHitsTheBoss()
		{
			// Level 2 (its timer's tutorial first, a tap ends it): 12 red pieces, 2 babies, 2 cluster pieces and the Gorg
			// ship to clear. His tutorial's move takes a red piece and hits the ship for a tenth of its points, at least one
			// (a tutorial counts no obstacle).
			using (GameRun run = InLevelWith(GameRun.DataAfter("level-win.txt"), 2, Character.kPig))
			{
				run.Do("frames 100", "tap 320 300", "frames 250", "send ButtonSpecialMove SimulateClick", "frames 60", "tap 320 600", "frames 5");
				List<GoalBase> goals = LevelManager.Instance.Level.Goals;
				Assert.Equal(1, goals[0].GetCompletedValue());
				Damageable ship = GameRun.Find<Gorg>().CachedDamageable;
				Assert.Equal(ship.TotalHP - 1, ship.HP);
				// In play: a red piece, a baby and a cluster piece more.
				run.Do("frames 295", "send ButtonSpecialMove SimulateClick", "frames 30", "tap 320 600", "frames 5");
				Assert.Equal(new[] { 2, 1, 1, 0 }, goals.Select(g => g.GetCompletedValue()));
			}
		}
	}
}
