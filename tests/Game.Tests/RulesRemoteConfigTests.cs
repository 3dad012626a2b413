/*
 * Each test hands Swrve user resources to the game before it boots, then checks what the Database
 * pages, levels, lives or HUD took from them. GetABTestingInstance answers the overridden level
 * whenever an override applies.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The Swrve user resources reach the Database pages through SwrveService and every A/B data handler.
	public class RulesRemoteConfigTests : RulesTest
	{
		/// <summary>
		/// Wraps one or more comma-separated resource objects in the resources array, then boots
		/// with them.
		/// </summary>
		void Remote(string json)
		{
			Run.SwrveData("{\"resources\": [" + json + "]}");
			Boot();
		}

		// The shipped level 3: stars at 4,000, 6,000 and 8,000 points, bombs that go off after 10 moves.
		static Level Level3()
		{
			return WorldMap.Instance.GetLevelByNumber(3);
		}

		[Fact]
		public void LevelOverrideSortsTheStarsAndSkipsABlankField()
		{
			// The stars come back sorted, so "300, 100, 200" gives 100, 200, 300. The blank bomb
			// field is skipped, so the shipped 10 stays.
			Remote("{\"uid\": \"Level3\", \"item_class\": \"level\", \"stars\": \"300, 100, 200\", \"bomb_detonation_counter\": \" \"}");

			BaseLevel level = Level3().GetABTestingInstance();

			Assert.Equal(new[] { 100, 200, 300 }, level.StarRatingRequirements);
			Assert.Equal(10, level.BombDetonationCounter);
		}

		[Fact]
		public void LevelOverrideWithABadStarEntryKeepsTheLevelsOwnStars()
		{
			// One unreadable entry, "x", drops the whole star list, so the shipped 4,000, 6,000
			// and 8,000 remain.
			Remote("{\"uid\": \"Level3\", \"item_class\": \"level\", \"stars\": \"100, x, 300\"}");

			Assert.Equal(new[] { 4000, 6000, 8000 }, Level3().GetABTestingInstance().StarRatingRequirements);
		}

		[Fact]
		public void ALevelOverrideAppliesToTheLevelPlayed()
		{
			Run.SwrveData("{\"resources\": [{\"uid\": \"Level1\", \"item_class\": \"level\", \"restriction\": \"moves, 3\"}]}");
			Boot();
			Run.PastAgeGate();

			// The moves restriction of 3 shows on the HUD's move counter once the first guest play
			// enters level 1.
			Assert.Contains("GameHUD/MoveCounter/CountLabel: \"3\"", Run.Do("send PlayAsGuestButton SimulateClick", "frames 500", "screen"));
		}

		[Fact]
		public void RefreshedResourcesWithoutTheOverrideGiveTheLevelBack()
		{
			Remote("{\"uid\": \"Level3\", \"item_class\": \"level\", \"stars\": \"1, 2, 3\"}");
			Level level = Level3();
			Assert.NotSame(level, level.GetABTestingInstance());

			Run.SwrveData("{\"resources\": []}");
			// The resume picks up the emptied resources, after which the level answers itself
			// again.
			Engine.Pause(false);

			Assert.Same(level, level.GetABTestingInstance());
		}

		[Fact]
		public void FeatureSwitchesTurnOnOnlyWithOneAndOffOnlyWithZero()
		{
			// Only "1" turns a switch on and only "0" turns it off. "2", an empty value and
			// #DEFAULT# change nothing, and Helpshift's "1" adds nothing to the A/B tested list.
			Remote("{\"uid\": \"features\", \"item_class\": \"features\", \"SpecialOffers\": \"1\", \"UnlimitedLives\": \"2\", \"WheelOfSmek\": \"\"," +
				" \"LifeGifting\": \"0\", \"Helpshift\": \"1\", \"Narration\": \"#DEFAULT#\"}");

			ABTestingData data = Database.Instance.ABTestingData;
			Assert.Equal(new[] { ABTestingData.ABTestedFeatures.SpecialOffers }, data.EnabledABTestedFeatures);
			Assert.Equal(new[] { ABTestingData.Features.LifeGifting }, data.DisabledFeatures);
		}

		[Fact]
		public void LifeSystemOverrideTakesAValueAndLeavesADefaultMarker()
		{
			Remote("{\"uid\": \"lives\", \"item_class\": \"life_system\", \"max_lives\": \"#DEFAULT#\", \"max_lives_extended\": \"10\"}");

			// #DEFAULT# leaves the maximum at 5, and the extended value of 10 applies once lives
			// are extended.
			Assert.Equal(5, HomePlayerProfile.Player.MaxLives);
			HomePlayerProfile.Player.ExtendMaxLives();
			Assert.Equal(10, HomePlayerProfile.Player.MaxLives);
		}

		[Fact]
		public void WheelRewardsTakeTheirWeightsAndSkipForeignIds()
		{
			Remote("{\"uid\": \"wheel\", \"item_class\": \"wheel_of_smek_config\", \"cooldown\": \"3600\"}," +
				"{\"uid\": \"wosreward_Coins50\", \"item_class\": \"wheel_of_smek_reward\", \"weight\": \"\", \"respin_weight\": \"4\"}," +
				"{\"uid\": \"Coins100\", \"item_class\": \"wheel_of_smek_reward\", \"weight\": \"9\"}");

			WheelOfSmekData wheel = Database.Instance.WheelOfSmekData;
			Assert.Equal(3600, wheel.Cooldown);
			// The "wosreward_" prefix is dropped from the uid, so the reward is found as Coins50.
			// Its blank weight falls back to 1, while its respin weight takes 4.
			Assert.Equal(1, wheel.GetRewardById("Coins50").Weight);
			Assert.Equal(4, wheel.GetRewardById("Coins50").RespinWeight);
			// Coins100 lacks the prefix, so its 9 is not taken and its weight stays 1.
			Assert.Equal(1, wheel.GetRewardById("Coins100").Weight);
		}

		[Fact]
		public void SpecialOfferKeepsNoEndDateWhenTheDateIsUnreadable()
		{
			Remote("{\"uid\": \"offer_Starter\", \"item_class\": \"special_offer\", \"purchasable\": \"StarterPack\", \"end_date\": \"soon\", \"time_limit\": \"3600\"}");

			SpecialOffersData.SpecialOffer offer = Database.Instance.SpecialOffersData.GetSpecialOfferById("Starter");
			// The unreadable "soon" leaves the end date at DateTime.MinValue.
			Assert.Equal(System.DateTime.MinValue, offer.EndDate);
		}

		// A variant that changes the restriction's kind: level 1, a moves level, played as a 40-second one; its goal met
		// by three chains of five, the fanfare runs on the time left and the tally comes.
		[Fact]
		public void ALevelOverrideThatMakesTheLevelTimedReachesTheTallyWhenItsGoalIsMet()
		{
			// "Time" is written with a capital letter and still makes level 1 a 40-second level.
			Remote("{\"uid\": \"Level1\", \"item_class\": \"level\", \"restriction\": \"Time, 40\"}");
			Run.PastAgeGate();

			Assert.Contains("GameHUD/GameTimer/TimeLabel: \"00:40\"", Run.Do("send PlayAsGuestButton SimulateClick", "frames 500", "screen"));
			Run.Do("drag 75 979 467 979", "frames 60", "drag 75 979 467 979", "frames 60", "drag 75 979 467 979", "frames 490");
			Assert.IsType<LevelPassMenu>(GameRun.Shown());
			Assert.Equal(LevelManager.GameCompletionStates.Completed, LevelManager.Instance.CompletionState);
		}
	}
}
