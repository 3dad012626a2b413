using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Game.Tests
{
	// Scoring on level 1 as the start builds it (one colour, the fixed grid, chains of 6, 8, 10 and 12 leaving a lane, a
	// bomb, a rainbow and an omni piece; the level's table scores 50 to 500 by place in the chain).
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
	}
}
