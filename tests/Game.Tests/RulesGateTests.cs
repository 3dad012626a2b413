using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class RulesGateTests : RulesTest
	{
		// Two worlds of two levels, the first closed by "Gate1"; the session starts once the gate manager listens.
		static void Session()
		{
			GameObject main = Managers();
			main.AddComponent<HomeLocalNotificationManager>();
			GameObject map = new GameObject("WorldMap");
			map.SetActive(false);
			ProgressionGate gate = ScriptableObject.CreateInstance<ProgressionGate>();
			gate.Id = "Gate1";
			map.AddComponent<WorldMap>().Worlds = new List<WorldMap.World>
			{
				new WorldMap.World { Levels = new List<Level> { ScriptableObject.CreateInstance<Level>(), ScriptableObject.CreateInstance<Level>() }, Gate = gate },
				new WorldMap.World { Levels = new List<Level> { ScriptableObject.CreateInstance<Level>(), ScriptableObject.CreateInstance<Level>() } },
			};
			map.SetActive(true);
			main.AddComponent<ProgressionGateManager>();
			Engine.Frame();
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
			Session();
			Database.Instance.ABTestingData.SlushiousAutoUnlockTimeInDaysOverride = 2;

			ProgressionGateManager.Instance.TriggerProgressionGate("Gate1");

			Assert.InRange((HomePlayerProfile.Progression.ProgressionGateAutoUnlockTime - DateTime.UtcNow).TotalDays, 1.99, 2.0);
		}

		[Fact]
		public void AGatePastItsTimeOpensAtTheNextSession()
		{
			PendingGate(DateTime.UtcNow.AddMinutes(-1));
			Session();

			Assert.False(HomePlayerProfile.Progression.ProgressionGate);
			Assert.Equal(string.Empty, HomePlayerProfile.Progression.ProgressionGateId);
			Assert.Equal("Gate1", GameFlowManager.Instance.LastCompletedProgressionGateIdThisSession);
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
		}
	}
}
