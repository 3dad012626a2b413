using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Jobs 1-5: the start and navigation, run from the start as a player does.
	public class JobsStartTests
	{
		[Fact]
		public void Job01_BootAnswersTheAgeGateOnceThenShowsTheMainMenu()
		{
			using (GameRun run = new GameRun())
			{
				Assert.Contains("[IAPDisclaimer]", run.Do("frames 5", "screen"));
				run.PastAgeGate();
				Assert.Equal("MainMenu", GameRun.Shown().Name);
				Assert.True(AppPersistentData.General.IAPDisclaimerHasBeenSeen);
				Assert.False(AppPersistentData.General.IsAgeMinor);
				run.Do("quit");
				using (GameRun again = new GameRun(run.Data))
				{
					Assert.DoesNotContain("[IAPDisclaimer]", again.Do("frames 30", "screen"));
				}
			}
		}
	}
}
