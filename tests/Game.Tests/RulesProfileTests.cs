using System;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Profile pages go to PlayerPrefs as JSON and come back on the next launch.
	public class RulesProfileTests : RulesTest
	{
		[Fact]
		public void EveryKindOfValueComesBackAfterARelaunch()
		{
			DateTime unlock = new DateTime(2030, 1, 2, 3, 4, 5, DateTimeKind.Utc);
			Boot();
			HomePlayerProfile.Player.AddVirtualCurrency(52);
			HomePlayerProfile.Player.RemoveLives(2);
			HomePlayerProfile.Progression.SetLevelIsCompleted(4);
			HomePlayerProfile.Progression.SetLevelStarRating(2, 3);
			HomePlayerProfile.Progression.SetLevelBestScore(false, 2, 1234);
			HomePlayerProfile.Progression.ProgressionGateAutoUnlockTime = unlock;
			HomePlayerProfile.Progression.FirstTimeEver = false;
			HomePlayerProfile.SpecialOffers.IncrementSpecialOfferPurchaseCount("Starter");

			HomePlayerProfile.Instance.SaveAllLocally();
			Relaunch();

			Assert.Equal(77, HomePlayerProfile.Player.VirtualCurrency);
			Assert.Equal(3, HomePlayerProfile.Player.Lives);
			Assert.Equal(5, HomePlayerProfile.Progression.LevelReached);
			Assert.Equal(3, HomePlayerProfile.Progression.GetLevelStarRating(2));
			Assert.Equal(1234, HomePlayerProfile.Progression.GetLevelBestScore(2));
			Assert.Equal(unlock.Ticks, HomePlayerProfile.Progression.ProgressionGateAutoUnlockTime.Ticks);
			Assert.False(HomePlayerProfile.Progression.FirstTimeEver);
			Assert.Equal(1, HomePlayerProfile.SpecialOffers.GetSpecialOfferPurchaseCount("Starter"));
		}

		[Fact]
		public void TheAgeGateWheelsReachTheirLastEntries()
		{
			Boot();
			string gate = Run.Do("frames 5", "tap 320 500", "send Days BackgroundButtonDown", "drag 320 500 320 2000", "send Days BackgroundButtonRelease",
				"send Months BackgroundButtonDown", "drag 320 2000 320 3500", "send Months BackgroundButtonRelease",
				"send Years BackgroundButtonDown", "drag 320 3500 320 9000", "send Years BackgroundButtonRelease", "frames 30", "screen");

			Assert.Contains("DayButton/Text: \"31\"", gate);
			Assert.Contains("MonthButton/Text: \"December\"", gate);
			Assert.Contains("YearButton/Text: \"" + DateTime.Now.Year + "\"", gate);
		}

		[Fact]
		public void AKeyThePageDoesNotKnowIsKeptWhenItIsSavedAgain()
		{
			Saved("Progression", "{\"lr\": 5, \"later\": \"kept\"}");
			Boot();
			HomePlayerProfile.Progression.SetLevelIsCompleted(5);

			HomePlayerProfile.Instance.SaveAllLocally();
			Relaunch();

			Assert.Equal(6, HomePlayerProfile.Progression.LevelReached);
			Assert.Contains("\"later\":\"kept\"", PlayerPrefs.GetString("PlayerProfile.LocalUser.Progression"));
		}
	}
}
