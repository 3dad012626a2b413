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

		// The gate opened by its two challenge levels (as level-challenges.txt plays them), for a later launch's save that
		// has reached level 4: the gate popup's challenge button opens the popup of the open challenge, which plays it; a
		// slush delivered wins it. The first won, the next waits twelve hours (the debug menu's
		// UnlockNextSlushiousChallenge stands in for them); the second won opens the gate and the new world's popup, whose
		// OK lets level 4 grow in.
		[Fact]
		public void TheGatesTwoChallengeLevelsWonOneAfterTheOthersWaitOpenIt()
		{
			Boot();
			Run.DoFile("main-boot.txt");
			Relaunch();
			JobsEconomyTests.Saved("Progression", "lr", 4);
			Run.Do("frames 30", "send PlayAsGuestButton SimulateClick", "frames 90");
			foreach (string challenge in new[] { "Grape Escape", "Tangerine Twist" })
			{
				Assert.Contains("SlushiousTitle: \"" + challenge + "\"", Run.Do("send Gate1 SimulateClick", "frames 30", "send PlayNextChallengeButton SimulateClick", "frames 30", "screen"));
				Run.Do("send SlushiousChallengePopup(Clone)/PlayButton SimulateClick", "frames 360", "drag 271 881 271 1077", "frames 690");
				Assert.Equal("LevelPassSlushiousMenu", GameRun.Shown().Name);
				Run.Do("send LevelPassSlushiousMenu(Clone)/NextButton SimulateClick", "frames 300");
				if (challenge == "Grape Escape")
				{
					Assert.True(HomePlayerProfile.Progression.IsSlushiousChallengeCompleted(0));
					Run.Do("send NotificationConfirmationPopup(Clone)/YesButton SimulateClick", "frames 60");
					Assert.Matches("PlayNextChallengeTextMesh: \"Next challenge in 11:59:5\\d\"", Run.Do("send Gate1 SimulateClick", "frames 30", "screen"));
					Run.Do("send ProgressionGatePopup(Clone)/CloseButton SimulateClick", "frames 30", "send DebugMenu SimulateClick", "frames 2",
						"send GameFlowManager/DebugMenu/GeneratedMenu/Header(Clone)[6]/FieldsParent/Button(Clone)[5] SimulateClick", "send DebugMenu SimulateClick", "frames 2");
				}
			}
			Assert.False(HomePlayerProfile.Progression.ProgressionGate);
			Run.Do("send NewWorldUnlockedPopup(Clone)/OkButton SimulateClick", "frames 90");
			Assert.Equal(Vector3.one, MapScreen.Instance.LevelMapElements[3].CachedTransform.localScale);
		}
	}
}
