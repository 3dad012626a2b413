using Xunit;

namespace Game.Tests
{
	// The analytics adapter's buckets for the coins and hours it reports.
	public class RulesConversionTests : RulesTest
	{
		[Fact]
		public void StepBucketsAreHalfOpenAndTheLastEndsOnTheMaximum()
		{
			AnalyticsRangeClassificator hours = AnalyticsRangeClassificator.FromStep(0, 10, 25);

			Assert.Equal("]-inf, 0[", hours.GetClassification(-1));
			Assert.Equal("[10, 20[", hours.GetClassification(10));
			Assert.Equal("[20, 25[", hours.GetClassification(24.5));
			Assert.Equal("[25, +inf[", hours.GetClassification(25));
		}
	}
}
