using Xunit;

namespace Game.Tests
{
	// How a level ends when its restriction is spent, and the continue offer of the fail popup. Level 1 for a guest,
	// entered from the map's first-time reveal, with no coin on its pieces (the remote config's odds) so that the coins
	// are the save's alone.
	public class RulesLevelEndTests : RulesTest
	{
		void InLevel1(string restriction, int coins)
		{
			Run.SwrveData("{\"resources\": [{\"uid\": \"pieces\", \"item_class\": \"level_manager\", \"coin_odd\": \"0\", \"spawn_coins_at_boov_number\": \"99\"}" +
				(restriction != null ? ", {\"uid\": \"Level1\", \"item_class\": \"level\", \"restriction\": \"" + restriction + "\"}" : "") + "]}");
			Boot();
			Run.PastAgeGate();
			Run.Do("send PlayAsGuestButton SimulateClick", "frames 90");
			HomePlayerProfile.Player.UseVirtualCurrency(HomePlayerProfile.Player.VirtualCurrency);
			HomePlayerProfile.Player.AddVirtualCurrency(coins);
			Run.Do("frames 410");
		}

		// Level 1 cut to one move by the remote config: a move of three pieces falls short of the goal and loses the level
		// (Job08 checks the loss). With 50 coins, Continue buys five moves for 30 and the level goes on, its life given back.
		[Fact]
		public void AMovesLevelLostOnItsLastMoveContinuesWithFiveMoreMoves()
		{
			InLevel1("moves, 1", 50);
			Run.Do("drag 75 979 271 979", "frames 90", "send ContinueButton SimulateClick", "frames 30");
			Assert.Null(GameRun.Shown());
			Assert.Equal(20, HomePlayerProfile.Player.VirtualCurrency);
			Assert.Equal(5, HomePlayerProfile.Player.Lives);
			Assert.Equal(5, ((LimitedMoves)LevelManager.Instance.Level.Restriction).MovesLeft);
			Assert.Equal(LevelManager.GameLogicStates.Playing, LevelManager.Instance.CurrentState);
		}

		// Level 1 timed at ten seconds by the remote config: the clock starts at the first move and, run out, loses the
		// level; Continue buys the time booster's 30 seconds for 30 coins; lost again with 20 coins left, Continue opens
		// the coin store instead.
		[Fact]
		public void ATimedLevelIsLostWhenItsClockRunsOutAndContinuesWithThirtySecondsWhileTheCoinsLast()
		{
			InLevel1("time, 10", 50);
			Run.Do("drag 75 979 271 979", "frames 330");
			Assert.Equal("LevelFailContinue", GameRun.Shown().Name);
			Assert.Equal(LevelManager.GameCompletionStates.Failed, LevelManager.Instance.CompletionState);

			Run.Do("send ContinueButton SimulateClick", "frames 30");
			Assert.Null(GameRun.Shown());
			Assert.Contains("GameHUD/GameTimer/TimeLabel: \"00:29\"", Run.Do("screen"));
			Assert.Equal(LevelManager.GameLogicStates.Playing, LevelManager.Instance.CurrentState);

			Run.Do("frames 900", "send ContinueButton SimulateClick", "frames 30");
			Assert.Equal("GetCoinsMenu", GameRun.Shown().Name);
			Assert.Equal(20, HomePlayerProfile.Player.VirtualCurrency);
		}
	}
}
