using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Scoring on level 1 as the start builds it (one colour, the fixed grid, chains of 6, 8, 10 and 12 leaving a lane, a
	// bomb, a rainbow and an omni piece; the level's table scores 50 to 500 by place in the chain), and the moves it
	// refuses.
	public class RulesScoringTests
	{
		[Fact]
		public void AChainOfTwelveScoresPastItsTableLeavesAPieceAtEachStepAndTheFanfareMultipliesItsPointsByTheMovesLeft()
		{
			using (GameRun run = GameRun.LaterLaunch())
			{
				run.DoFile("level-win.txt", "drag");
				LevelManager level = LevelManager.Instance;
				List<int> points = new List<int>();
				level.OnNewScore += points.Add;

				// The top row left to right, then the second row back: twelve pieces, the first move.
				run.Do("drag 75 979 565 979 565 881 75 881", "frames 75");
				// Places past the table's ten keep its last score; the goal's 2,000 points come as it is met.
				Assert.Equal(new[] { 50, 100, 150, 200, 250, 300, 350, 400, 2000, 450, 500, 500, 500 }, points);
				Assert.Equal(LevelManager.GameLogicStates.Ended, level.CurrentState);
				// The omni piece of the twelfth place is a lane until level 4 is done.
				Assert.Equal(new[] { Boov.Powers.Bomb, Boov.Powers.VerticalLane, Boov.Powers.VerticalLane },
					level.Objects.OfType<Boov>().Select(b => b.Power).Where(p => p != Boov.Powers.None).OrderBy(p => p.ToString()));
				Assert.Single(level.Objects.OfType<Boov>(), b => b.Color == Boov.Colors.Rainbow);

				// The fanfare sets the power pieces off; with four of five moves left its points count (4 + 1) * 3 / 5 = 3 times more.
				int beforeFanfare = level.CurrentScore;
				points.Clear();
				run.Do("frames 400");
				Assert.IsType<LevelPassMenu>(GameRun.Shown());
				Assert.NotEmpty(points);
				Assert.Equal(beforeFanfare + 4 * points.Sum(), level.CurrentScore);
			}
		}

		// A move refused: released, a chain of two pops nothing and spends no move.
		[Fact]
		public void AChainShorterThanThreeIsRefusedAndSpendsNoMove()
		{
			using (GameRun run = GameRun.LaterLaunch())
			{
				run.DoFile("level-win.txt", "drag");
				string refused = run.Do("drag 75 979 173 979", "frames 60", "screen");

				Assert.Contains("GameHUD/MoveCounter/CountLabel: \"5\"", refused);
				Assert.Contains("GameHUD/ScoreMeter/ScoreLabel: \"0 pts\"", refused);
			}
		}

		// On level 3 (three colours) a drag over two pieces of one colour goes on to a piece of another, in a line: that
		// piece does not join the chain, and the release spends no move (the bomb, which counts down at each move, keeps
		// its 10).
		[Fact]
		public void AChainRunningOntoAnotherColourLeavesThatPieceOutAndSpendsNoMove()
		{
			using (GameRun run = GameRun.OnTheMapAfter(() =>
			{
				HomePlayerProfile.Progression.SetLevelIsCompleted(1);
				HomePlayerProfile.Progression.SetLevelIsCompleted(2);
			}))
			{
				Random.InitState(3);
				run.Do("send Level3 SimulateClick", "frames 30", "send NextButton SimulateClick", "frames 100", "tap 320 300", "frames 300");
				LevelManager level = LevelManager.Instance;
				Dictionary<(int, int), Boov> board = level.Objects.OfType<Boov>().Where(b => b.GetType() == typeof(Boov) && b.IsSelectable)
					.ToDictionary(b => { Vector3 p = level.GameCamera.WorldToScreenPoint(b.CachedTransform.position); return (Mathf.RoundToInt(p.x), Mathf.RoundToInt(p.y)); });
				string drag = (from a in board from d in new[] { (98, 0), (0, -98) }
					let b = (a.Key.Item1 + d.Item1, a.Key.Item2 + d.Item2) let c = (b.Item1 + d.Item1, b.Item2 + d.Item2)
					where board.ContainsKey(b) && board.ContainsKey(c) && board[b].Color == a.Value.Color && board[c].Color != a.Value.Color
					select $"drag {a.Key.Item1} {a.Key.Item2} {b.Item1} {b.Item2} {c.Item1} {c.Item2}").First();

				string refused = run.Do(drag, "frames 60", "screen");
				Assert.Equal(0, level.MoveCounter);
				Assert.Contains("GameHUD/ScoreMeter/ScoreLabel: \"0 pts\"", refused);
				Assert.Equal(10, Assert.Single(level.Objects.OfType<Bomb>(), b => b.IsBomb()).DetonationCounter);
			}
		}
	}
}
