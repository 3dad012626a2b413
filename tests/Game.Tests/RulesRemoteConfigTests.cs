using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The Swrve user resources reach the Database pages through SwrveService and every A/B data handler.
	public class RulesRemoteConfigTests : RulesTest
	{
		void Remote(string json)
		{
			Run.SwrveData("{\"resources\": [" + json + "]}");
			Boot();
		}

		static Level Level7()
		{
			Level level = ScriptableObject.CreateInstance<Level>();
			level.name = "Level 7";
			level.StarRatingRequirements.AddRange(new[] { 10, 20, 30 });
			level.RestrictionSelected = BaseLevel.RestrictionType.LimitedMoves;
			level.LimitedMovesValue = 20;
			return level;
		}

		[Fact]
		public void LevelOverrideSortsTheStarsAndSkipsABlankField()
		{
			Remote("{\"uid\": \"Level 7\", \"item_class\": \"level\", \"stars\": \"300, 100, 200\", \"bomb_detonation_counter\": \" \"}");

			BaseLevel level = Level7().GetABTestingInstance();

			Assert.Equal(new[] { 100, 200, 300 }, level.StarRatingRequirements);
			Assert.Equal(5, level.BombDetonationCounter);
		}

		[Fact]
		public void LevelOverrideWithABadStarEntryKeepsTheLevelsOwnStars()
		{
			Remote("{\"uid\": \"Level 7\", \"item_class\": \"level\", \"stars\": \"100, x, 300\"}");

			Assert.Equal(new[] { 10, 20, 30 }, Level7().GetABTestingInstance().StarRatingRequirements);
		}

		[Fact]
		public void ALevelOverrideAppliesToTheLevelPlayed()
		{
			Run.SwrveData("{\"resources\": [{\"uid\": \"Level1\", \"item_class\": \"level\", \"restriction\": \"moves, 3\"}]}");
			Boot();
			Run.PastAgeGate();

			Assert.Contains("GameHUD/MoveCounter/CountLabel: \"3\"", Run.Do("send PlayAsGuestButton SimulateClick", "frames 500", "screen"));
		}

		[Fact]
		public void RefreshedResourcesWithoutTheOverrideGiveTheLevelBack()
		{
			Remote("{\"uid\": \"Level 7\", \"item_class\": \"level\", \"stars\": \"1, 2, 3\"}");
			Level level = Level7();
			Assert.NotSame(level, level.GetABTestingInstance());

			Run.SwrveData("{\"resources\": []}");
			Engine.Pause(false);

			Assert.Same(level, level.GetABTestingInstance());
		}

		[Fact]
		public void FeatureSwitchesTurnOnOnlyWithOneAndOffOnlyWithZero()
		{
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
			Assert.Equal(1, wheel.GetRewardById("Coins50").Weight);
			Assert.Equal(4, wheel.GetRewardById("Coins50").RespinWeight);
			Assert.Equal(1, wheel.GetRewardById("Coins100").Weight);
		}

		[Fact]
		public void SpecialOfferKeepsNoEndDateWhenTheDateIsUnreadable()
		{
			Remote("{\"uid\": \"offer_Starter\", \"item_class\": \"special_offer\", \"purchasable\": \"StarterPack\", \"end_date\": \"soon\", \"time_limit\": \"3600\"}");

			SpecialOffersData.SpecialOffer offer = Database.Instance.SpecialOffersData.GetSpecialOfferById("Starter");
			Assert.Equal("StarterPack", offer.PurchasableId);
			Assert.Equal(System.DateTime.MinValue, offer.EndDate);
			Assert.Equal(3600, offer.TimeLimit);
		}

		// A variant that changes the restriction's kind: level 1, a moves level, played as a 40-second one; its goal met
		// by three chains of five, the fanfare runs on the time left and the tally comes.
		[Fact]
		public void ALevelOverrideThatMakesTheLevelTimedReachesTheTallyWhenItsGoalIsMet()
		{
			Remote("{\"uid\": \"Level1\", \"item_class\": \"level\", \"restriction\": \"Time, 40\"}");
			Run.PastAgeGate();

			Assert.Contains("GameHUD/GameTimer/TimeLabel: \"00:40\"", Run.Do("send PlayAsGuestButton SimulateClick", "frames 500", "screen"));
			Run.Do("drag 75 979 467 979", "frames 60", "drag 75 979 467 979", "frames 60", "drag 75 979 467 979", "frames 490");
			Assert.IsType<LevelPassMenu>(GameRun.Shown());
			Assert.Equal(LevelManager.GameCompletionStates.Completed, LevelManager.Instance.CompletionState);
		}
	}
}
