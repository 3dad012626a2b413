using Xunit;

namespace Game.Tests
{
	// The shipped levels of the map (Resources/Levels): which are open, and their stars.
	public class RulesLevelTests : RulesTest
	{
		[Fact]
		public void TheFirstLevelIsOpenAndALevelBehindAPendingGateStaysLocked()
		{
			Boot();
			Assert.True(WorldMap.Instance.GetLevelByNumber(1).AreRequirementsMet());
			Assert.False(WorldMap.Instance.GetLevelByNumber(2).AreRequirementsMet());

			// Level 3 closes world 2, whose gate is pending.
			HomePlayerProfile.Progression.SetLevelIsCompleted(3);
			HomePlayerProfile.Progression.ProgressionGate = true;
			Assert.False(WorldMap.Instance.GetLevelByNumber(4).AreRequirementsMet());
			Assert.True(WorldMap.Instance.GetLevelByNumber(3).AreRequirementsMet());
		}

		[Fact]
		public void AMiniMapLevelFollowsTheMiniMapProgressNotTheMainOne()
		{
			Boot();
			HomePlayerProfile.Progression.SetLevelIsCompleted(5);
			HomePlayerProfile.Progression.SetMiniLevelIsCompleted(1);
			HomePlayerProfile.Progression.ProgressionGate = true;
			// The mini levels numbered as the map numbers them.
			WorldMap.Instance.MiniLevelSelector();

			Assert.True(WorldMap.Instance.GetMiniLevelByNumber(2).AreRequirementsMet());
			Assert.False(WorldMap.Instance.GetMiniLevelByNumber(3).AreRequirementsMet());
		}

		// Level 1's thresholds: 3,500, 4,500 and 5,500 points.
		[Fact]
		public void StarRatingCountsTheThresholdsReached()
		{
			Boot();
			Level level = WorldMap.Instance.GetLevelByNumber(1);

			Assert.Equal(0, level.GetStarRatingForScore(3499));
			Assert.Equal(1, level.GetStarRatingForScore(3500));
			Assert.Equal(2, level.GetStarRatingForScore(5499));
			Assert.Equal(3, level.GetStarRatingForScore(80000));
		}
	}
}
