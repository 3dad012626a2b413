using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Game.Tests
{
	// Jobs 6-14 and 20: level play and the Wheel of Smek, run from the start as a player does.
	public class JobsLevelTests
	{
		// The first launch: the age gate answered, Play, and the map's first-time reveal takes the player into level 1
		// (one colour on a fixed grid), where the board is ready for the first move. The save may be given something on
		// the map first.
		internal static GameRun InLevel1(Action save = null)
		{
			GameRun run = new GameRun();
			run.PastAgeGate();
			run.Do("send PlayAsGuestButton SimulateClick", "frames 90");
			if (save != null)
				save();
			run.Do("frames 410");
			return run;
		}

		// A save with these levels done (GameRun.OnTheMapAfter): the map.
		static GameRun OnTheMapWithLevelsDone(params int[] levels)
		{
			return GameRun.OnTheMapAfter(() =>
			{
				foreach (int level in levels)
					HomePlayerProfile.Progression.SetLevelIsCompleted(level);
			});
		}

		[Fact]
		public void Job06_TheSelectedLevelLoadsItsBoardRestrictionGoalsAndHUD()
		{
			using (GameRun run = InLevel1())
			{
				LevelManager level = LevelManager.Instance;
				Assert.Equal(LevelManager.GameLogicStates.Playing, level.CurrentState);
				Assert.Same(GameFlowManager.Instance.SelectedLevel, level.Level);
				Assert.Equal(1, (level.Level as Level).LevelNumber);
				// Level 1 is on the fixed grid, which its first load already gives the physics' extra position iterations.
				Assert.Equal(25, Physics2D.positionIterations);
				Assert.Equal(42, level.Objects.OfType<Boov>().Count(b => b.Color == Boov.Colors.Blue));
				Assert.Equal(5, Assert.IsType<LimitedMoves>(level.Level.Restriction).MovesLeft);
				Assert.Equal(1600, Assert.IsType<EarnMinimumScore>(Assert.Single(level.Level.Goals)).MinimumScore);
				string hud = run.Do("screen");
				Assert.Contains("GameHUD/MoveCounter/CountLabel: \"5\"", hud);
				Assert.Contains("GameHUD/GoalContainer/GoalsParent/EarnMinimumScoreUI(Clone)/CompletionTextMesh: \"0/1,600\"", hud);
				Assert.DoesNotContain("GameTimer", hud);
			}
		}

		[Fact]
		public void Job07_AChainOfSixFoompsScoresLeavesALanePieceRefillsTheBoardAndCountsAMove()
		{
			using (GameRun run = InLevel1())
			{
				LevelManager level = LevelManager.Instance;
				run.Do("drag 75 979 565 979", "frames 90");
				Assert.Equal(50 + 100 + 150 + 200 + 250 + 300, level.CurrentScore);
				Assert.Equal(level.CurrentScore, level.Level.Goals[0].GetCompletedValue());
				Assert.Single(level.Objects.OfType<Boov>(), b => b.Power == Boov.Powers.VerticalLane);
				Assert.Equal(42, level.Objects.Count);
				Assert.Equal(LevelManager.GameLogicStates.Playing, level.CurrentState);
				Assert.Equal(1, level.MoveCounter);
				Assert.Equal(4, ((LimitedMoves)level.Level.Restriction).MovesLeft);
			}
		}

		[Fact]
		public void Job08_ALostLevelCostsALifeAndShowsTheFailPopupAWonOneSavesItsStarsAndShowsTheTally()
		{
			using (GameRun run = InLevel1())
			{
				// Five moves of three pieces (300 points each) fall short of the 1,600 points.
				for (int i = 0; i < 5; i++)
					run.Do("drag 75 979 271 979", "frames 45");
				run.Do("frames 45");
				Assert.Equal("LevelFailContinue", GameRun.Shown().Name);
				Assert.Equal(LevelManager.GameCompletionStates.Failed, LevelManager.Instance.CompletionState);
				Assert.Equal(4, HomePlayerProfile.Player.Lives);
				Assert.False(HomePlayerProfile.Progression.GetLevelIsCompleted(1));

				// Played again from the map: three moves of five pieces meet the goal, the moves left go to the fanfare.
				run.Do("send LevelManager ExitLevel", "frames 200", "send Level1 SimulateClick", "frames 30", "send NextButton SimulateClick", "frames 360",
					"drag 75 979 467 979", "frames 60", "drag 75 979 467 979", "frames 60", "drag 75 979 467 979", "frames 390");
				Assert.IsType<LevelPassMenu>(GameRun.Shown());
				int score = LevelManager.Instance.CurrentScore;
				Assert.Contains("ScoreTextMesh: \"" + score.ToString("N0") + "\"", run.Do("screen"));
				Assert.True(HomePlayerProfile.Progression.GetLevelIsCompleted(1));
				Assert.Equal(3, HomePlayerProfile.Progression.GetLevelStarRating(1));
				Assert.Equal(score, HomePlayerProfile.Progression.GetLevelBestScore(1));
				Assert.Equal(4, HomePlayerProfile.Player.Lives);
			}
		}

		[Fact]
		public void Job09_PauseStopsTheLevelAndARestartOrAQuitFromItCostsALife()
		{
			using (GameRun run = InLevel1())
			{
				run.Do("drag 75 979 271 979", "frames 45", "send PauseButton SimulateClick", "frames 30");
				Assert.IsType<PauseMenu>(GameRun.Shown());
				Assert.Equal(0f, Time.timeScale);
				run.Do("send ResumeButton SimulateClick", "frames 30");
				Assert.Null(GameRun.Shown());
				Assert.Equal(1f, Time.timeScale);

				// The restart warning's cancel goes back to the level.
				run.Do("send PauseButton SimulateClick", "frames 30", "send RestartButton SimulateClick", "frames 30");
				Assert.IsType<LevelQuitWarning>(GameRun.Shown());
				run.Do("send CancelButton SimulateClick", "frames 30");
				Assert.Null(GameRun.Shown());
				Assert.Equal(5, HomePlayerProfile.Player.Lives);

				run.Do("send PauseButton SimulateClick", "frames 30", "send RestartButton SimulateClick", "frames 30",
					"send ConfirmButton SimulateClick", "frames 400");
				Assert.Null(GameRun.Shown());
				Assert.Empty(Object.FindObjectsOfType<PauseMenu>());
				Assert.Equal(4, HomePlayerProfile.Player.Lives);
				Assert.Equal(0, LevelManager.Instance.CurrentScore);
				Assert.Equal(5, ((LimitedMoves)LevelManager.Instance.Level.Restriction).MovesLeft);
				Assert.Equal(LevelManager.GameLogicStates.Playing, LevelManager.Instance.CurrentState);

				run.Do("send PauseButton SimulateClick", "frames 30", "send QuitButton SimulateClick", "frames 30",
					"send ConfirmButton SimulateClick", "frames 200");
				Assert.Equal("MapScreen", GameRun.Shown().Name);
				Assert.Equal(3, HomePlayerProfile.Player.Lives);
			}
		}

		static int Coins(string screen)
		{
			return int.Parse(System.Text.RegularExpressions.Regex.Match(screen, "CoinsBox/AmountText: \"(\\d+)\"").Groups[1].Value);
		}

		[Fact]
		public void Job10_TheBoosterOfferSellsMovesAPowerUpClearsARowAndAColumnAndCoinsRechargeIt()
		{
			using (GameRun run = GameRun.LaterLaunch())
			{
				string[] screens = run.DoFile("level-powerups.txt").Split("> screen");
				// The banner's offer: +5 moves for 30 coins, bought before play.
				Assert.Contains("Boosters/BoosterOne/BottomPart/Normal/PriceText: \"30\"", screens[2]);
				Assert.Contains("GameHUD/MoveCounter/CountLabel: \"10\"", screens[3]);
				Assert.Contains("GameHUD/CoinsBox/AmountText: \"95\"", screens[3]);
				// Cross Clear on piece (2, 3): its row of 6 and column of 7, 12 pieces of 50 points, no move spent.
				Assert.Contains("GameHUD/ScoreMeter/ScoreLabel: \"600 pts\"", screens[4]);
				Assert.Contains("GameHUD/MoveCounter/CountLabel: \"10\"", screens[4]);
				Assert.Contains("GameHUD/Powerups/CrossClear/CountText: \"0\"", screens[4]);
				// No charge left: the recharge popup, whose Buy takes 50 coins for three charges.
				Assert.Contains("[RechargePowerUpPopup]", screens[5]);
				Assert.Equal(Coins(screens[5]) - 50, Coins(screens[6]));
				Assert.Contains("GameHUD/Powerups/CrossClear/CountText: \"3\"", screens[6]);
			}
		}

		// The meter not full, a poke on Oh (his head or belly, level-poke.txt) offers the rest for coins, and a poke takes
		// the offer back.
		[Fact]
		public void Job11_PlayOrAPokesRefillFillsTheMeterAndOhsSpecialMoveFoompsEveryPieceOfTheBallsColour()
		{
			// A save with Oh's move unlocked, its tutorial seen and its meter at 90% (a piece fills 1/40).
			using (GameRun run = InLevel1(() =>
			{
				HomePlayerProfile.BoovMoves.SetBoovMoveUnlocked(Character.kOhSpecialAbility);
				HomePlayerProfile.BoovMoves.SetBoovMoveFTUEDone(Character.kOhSpecialAbility);
				HomePlayerProfile.BoovMoves.SetBoovMoveRatio(Character.kOhSpecialAbility, 0.9f);
			}))
			{
				Character oh = LevelManager.Instance.CurrentCharacter;
				CharacterMoveBuyPrompt offer = GameHUD.Instance.CharacterMoveBuyPrompt;
				run.Do("drag 75 979 271 979", "frames 60");
				Assert.Equal(0.975f, oh.SpecialMoveRatio, 3);
				Assert.False(oh.ButtonSpecialMove.activeSelf);
				run.Do("send ButtonIdleHead SimulateClick", "frames 30");
				Assert.Equal(EaseInEaseOutAnimator.States.Shown, offer.AnimatorState);
				Assert.Equal("20", offer.PriceText.text);
				run.Do("send ButtonIdleHead SimulateClick", "frames 30");
				Assert.Equal(EaseInEaseOutAnimator.States.Hidden, offer.AnimatorState);
				int coins = HomePlayerProfile.Player.VirtualCurrency;
				run.Do("send ButtonIdleBody SimulateClick", "frames 30", "send CharacterMoveBuyPrompt/BuyButton SimulateClick", "frames 30");
				Assert.Equal(1, HomePlayerProfile.Achievements.TapCharacterBelly);
				Assert.Equal(coins - 20, HomePlayerProfile.Player.VirtualCurrency);
				Assert.Equal(1f, oh.SpecialMoveRatio);
				Assert.True(oh.ButtonSpecialMove.activeSelf);
				Assert.Equal(EaseInEaseOutAnimator.States.Hidden, offer.AnimatorState);

				run.Do("send ButtonSpecialMove SimulateClick", "frames 60");
				Assert.True(oh.IsSpecialActivated);
				int foomped = 0;
				Boov.OnBoovFoompedHandler count = b => foomped++;
				Boov.OnBoovFoomped += count;
				try
				{
					run.Do("tap 320 700", "frames 2");
					Assert.Equal(0f, HomePlayerProfile.BoovMoves.GetBoovMoveRatio(Character.kOhSpecialAbility));
					run.Do("frames 30");
				}
				finally
				{
					Boov.OnBoovFoomped -= count;
				}
				Assert.Equal(42, foomped);
				Assert.Equal(1, LevelManager.Instance.MoveCounter);
				Assert.True(LevelManager.Instance.Level.Goals[0].IsAchieved());
			}
		}

		[Fact]
		public void Job12_TheMovesBesideTheObstaclesClearThemAndTheObstaclesActAfterEachMove()
		{
			// The command files from the start: level 1 won, then level 2's obstacles played, on a new launch on the data folder
			// the first left. The goals left show on the screen after each move (babies, cluster pieces, the Gorg ship), the
			// obstacles in the tree.
			string[] level2;
			using (GameRun run = new GameRun(GameRun.DataAfter("level-win.txt")))
			{
				level2 = run.DoFile("level-obstacles.txt").Split("> drag");
				// The mystery box's prize, given at the tally: a life (four before), 50 coins or a Rainbowfy charge beside
				// the one its unlock gives.
				Assert.True(HomePlayerProfile.Player.Lives == 5 || HomePlayerProfile.Player.VirtualCurrency >= Coins(level2[0]) + 50 ||
					HomePlayerProfile.Powerup.GetPowerUpCount(Rainbowfy.Id) == 2);
			}

			// A baby freed, the ice spread, the mystery box gone to the HUD's gift spot.
			Assert.Contains("ClearObstaclesUI(Clone)/CompletionTextMesh x3: \"1\" \"2\" \"1\"", level2[1]);
			Assert.Contains("    Frozen [Damageable, Frozen]", level2[1]);
			Assert.Contains("MysteryGiftPosition\n    FreeMysteryBox [FreeObject]", level2[1]);
			// The activator's first hit: its platform, on its way a column right, pops the piece it meets.
			Assert.Contains("    Piece [Damageable, Boov, CircleCollider2D, Rigidbody2D]\n", level2[1]);
			Assert.Contains("    Piece [Damageable, Boov, CircleCollider2D, Rigidbody2D] (inactive)", level2[2]);
			// The frozen block broken and the Gorg ship destroyed; the activator ended at its second hit.
			Assert.Contains("ClearObstaclesUI(Clone)/CompletionTextMesh x3: \"1\" \"2\" \"0\"", level2[3]);
			Assert.Contains("    Frozen [Damageable, Frozen] (inactive)", level2[3]);
			Assert.Contains("        Activator [Damageable, UnfoompableBoov, CircleCollider2D, Rigidbody2D] (inactive)", level2[4]);
			// A piece infected; the second baby freed, the infected piece a bubble.
			Assert.Contains("Infected]\n", level2[6]);
			Assert.Contains("ClearObstaclesUI(Clone)/CompletionTextMesh x3: \"0\" \"2\" \"0\"", level2[7]);
			Assert.Contains("    Bubble [Damageable, Bubble]", level2[7]);
			// The cluster cleared, the unfoompable piece stays; the level won.
			Assert.Contains("ClearObstaclesUI(Clone)/CompletionTextMesh x3: \"0\" \"0\" \"0\"", level2[8]);
			Assert.Contains("    Unfoompable [", level2[8]);
			Assert.DoesNotContain("    Cluster [BoovCluster]", level2[8]);
			Assert.Contains("view LevelViews/ViewManager/LevelPassMenu(Clone) [LevelPassMenu]", level2[8]);
		}

		[Fact]
		public void Job13_TheTimedLevelsTutorialShowsItsBannerAndATapEndsItForTheGoalBanner()
		{
			using (GameRun run = OnTheMapWithLevelsDone(1))
			{
				string tutorial = run.Do("send Level2 SimulateClick", "frames 30", "send NextButton SimulateClick", "frames 100", "screen");
				LevelManager level = LevelManager.Instance;
				Assert.True(level.InTutorial);
				Assert.IsType<TimeBasedLevel>(level.FTUEComponent);
				Assert.Contains("GenericFTUEBanner/TitleTextMesh: \"This level is timed!\"", tutorial);
				Assert.Contains("TimerUI(Clone)/TimerText: \"01:00\"", tutorial);
				Assert.False(GameHUD.Instance.PauseButton.GetComponent<Collider>().enabled);

				string after = run.Do("tap 320 300", "frames 10", "screen");
				Assert.False(level.InTutorial);
				Assert.True(level.FTUEComponent == null);
				Assert.DoesNotContain("GenericFTUEBanner", after);
				Assert.DoesNotContain("TimerUI", after);
				Assert.IsType<GoalBanner>(GameRun.Shown());
				Assert.True(GameHUD.Instance.PauseButton.GetComponent<Collider>().enabled);
				run.Do("frames 200");
				Assert.Equal(LevelManager.GameLogicStates.Playing, level.CurrentState);
			}
		}

		[Fact]
		public void Job14_TheHUDShowsTheClockTheScoreTheGoalAndTheLives()
		{
			using (GameRun run = OnTheMapWithLevelsDone(1))
			{
				Random.InitState(3);
				string before = run.Do("send Level2 SimulateClick", "frames 30", "send NextButton SimulateClick", "frames 350", "screen");
				Assert.Contains("GameHUD/GameTimer/TimeLabel: \"01:00\"", before);
				Assert.DoesNotContain("MoveCounter", before);
				Assert.Contains("GameHUD/LivesBox/LifeAmount: \"5\"", before);
				Assert.Contains("GameHUD/LivesBox/Chrono: \"Full\"", before);

				// The clock starts at the first touch of a piece; ten seconds later three red pieces (the level's one colour)
				// are matched.
				Assert.Contains("GameHUD/GameTimer/TimeLabel: \"00:50\"", run.Do("tap 75 979", "frames 300", "screen"));
				string after = run.Do("drag 271 685 467 685", "frames 90", "screen");
				Assert.Contains("GameHUD/ScoreMeter/ScoreLabel: \"300 pts\"", after);
				Assert.Contains("GameHUD/GoalContainer/GoalsParent/MatchGoalUI(Clone)/CompletionTextMesh: \"9\"", after);
				Assert.Contains("GameHUD/GameTimer/TimeLabel: \"00:47\"", after);
				// The first star fills up to 4,000 points.
				Assert.Equal(new[] { 300f / 4000f, 0f, 0f }, GameHUD.Instance.ScoreMeter.Stars.Select(s => s.Icon.clipTopRight.y));
			}
		}

		[Fact]
		public void Job20_TheUnlockedWheelEnteredFromTheMapSpinsToTheSlotItRollsGivesItsRewardAndCoolsDown()
		{
			using (GameRun run = GameRun.LaterLaunch())
			{
				// The shipped remote config's features, and its wheel rewards all coins (the others weighted out).
				string weightless = string.Join(", ", new[] { "Lives1", "Lives3", "Rainbowfy1", "CrossClear1", "Magnetic1", "AllPowerUps1", "UnlimitedLife1" }
					.Select(id => "{\"uid\": \"wosreward_" + id + "\", \"item_class\": \"wheel_of_smek_reward\", \"weight\": \"0\"}"));
				run.SwrveData("{\"resources\": [{\"uid\": \"features\", \"item_class\": \"features\", \"WheelOfSmek\": \"1\"}, " + weightless + "]}");
				// Unlocked by the debug menu (as level 5's reward unlocks it), entered from the map's button through the bundle popups.
				run.DoFile("level-wheel.txt", "send PlayButton");
				Assert.True(BundleManager.IsMasterBundleDownloaded("WheelOfSmek"));
				int coins = HomePlayerProfile.Player.VirtualCurrency;

				// The spin rolls the slot it will stop on (kept in the profile until the reward is given), one of the coin slots.
				run.Do("send PlayButton SimulateClick", "frames 1");
				WheelOfSmekRewardSlot slot = WheelOfSmekManager.Instance.Slots[HomePlayerProfile.WheelOfSmek.TargetSlot];
				Assert.Equal("SmekCoinBig", slot.Icon);

				string spun = run.Do("frames 300", "screen");
				Assert.Contains("RewardTextMesh: \"" + slot.QuantityText + " Coins\"", spun);
				Assert.Equal(coins + int.Parse(slot.QuantityText), HomePlayerProfile.Player.VirtualCurrency);
				Assert.Contains("WheelHUD/RespinPriceText: \"20\"", spun);
				Assert.False(HomePlayerProfile.WheelOfSmek.IsAvailable());
				Assert.Equal(-1, HomePlayerProfile.WheelOfSmek.RewardSelectionSeed);

				run.Do("send ExitButton SimulateClick", "frames 100");
				Assert.Equal("MapScreen", GameRun.Shown().Name);
			}
		}
	}
}
