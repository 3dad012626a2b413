using Xunit;

namespace Game.Tests
{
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

		[Fact]
		public void SpecificLimitsAreSortedFirst()
		{
			AnalyticsRangeClassificator buckets = AnalyticsRangeClassificator.FromSpecificLimits(50, 10, 30);

			Assert.Equal("[10, 30[", buckets.GetClassification(20));
			Assert.Equal("[50, +inf[", buckets.GetClassification(60f));
		}

		[Fact]
		public void DeviceTokenRoundTripsThroughUppercaseHex()
		{
			DeviceTokenConverter converter = new DeviceTokenConverter();
			byte[] token = { 0x00, 0x3F, 0xA0, 0xFF };

			Assert.Equal("003FA0FF", converter.Convert(token));
			Assert.Equal(token, converter.Convert("003FA0FF"));
		}

		[Fact]
		public void ABadDeviceTokenReadsOddEndsAndStrayCharactersAsZero()
		{
			DeviceTokenConverter converter = new DeviceTokenConverter();

			Assert.Equal(new byte[] { 0xAB, 0xC0 }, converter.Convert("ABC"));
			Assert.Equal(new byte[] { 0x00, 0x10 }, converter.Convert("zz1G"));
		}
	}
}
