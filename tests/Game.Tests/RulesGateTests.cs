using System;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class RulesGateTests : RulesTest
	{
		// The shipped world map: its gate "Gate1" closes world 2, after level 3.
		static void Session()
		{
			Boot();
			GameFlowManager.Instance.StartGameSession();
		}

		static void PendingGate(DateTime autoUnlock)
		{
			Saved("Progression", "{\"lr\": 3, \"p\": 1, \"pi\": \"Gate1\", \"pt\": " + autoUnlock.Ticks + ", \"ptr\": [\"Gate1\"]}");
		}

		[Fact]
		public void ARemoteOverrideSetsTheAutoUnlockWait()
		{
			Saved("Progression", "{\"lr\": 2}");
			Run.SwrveData("{\"resources\": [{\"uid\": \"config\", \"item_class\": \"configuration\", \"slushious_autounlock_time_in_days\": \"2\"}]}");
			Session();

			ProgressionGateManager.Instance.TriggerProgressionGate("Gate1");

			Assert.InRange((HomePlayerProfile.Progression.ProgressionGateAutoUnlockTime - DateTime.UtcNow).TotalDays, 1.99, 2.0);
		}

		[Fact]
		public void AGateStillWaitingStaysClosedUntilItsTimeOnResume()
		{
			PendingGate(DateTime.UtcNow.AddHours(1));
			Session();
			Engine.Pause(false);
			Assert.True(HomePlayerProfile.Progression.ProgressionGate);

			HomePlayerProfile.Progression.ProgressionGateAutoUnlockTime = DateTime.UtcNow.AddMinutes(-1);
			Engine.Pause(false);

			Assert.False(HomePlayerProfile.Progression.ProgressionGate);
			Assert.Equal(string.Empty, HomePlayerProfile.Progression.ProgressionGateId);
			Assert.Equal("Gate1", GameFlowManager.Instance.LastCompletedProgressionGateIdThisSession);
		}
	}
}
