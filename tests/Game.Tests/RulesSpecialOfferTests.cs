/*
 * Each test builds a remote config of special offers, may seed the saved offers page, then boots
 * to the map as a guest and reads which offers the manager keeps, in order. An offer's uid
 * "offer_X" comes out as Id "X", and any saved page must be written before Offers() boots.
 */
using System;
using System.Linq;
using Xunit;

namespace Game.Tests
{
	public class RulesSpecialOfferTests : RulesTest
	{
		// The map's offers (its own SpecialOffersManager) with the feature on and these offers in the remote config
		// ("RefillLife" sells a life), for a guest who has just reached the map.
		SpecialOffersManager Offers(params string[] offers)
		{
			// The features resource switches the offers on, and each given fragment is wrapped as
			// one special_offer item after it.
			Run.SwrveData("{\"resources\": [{\"uid\": \"features\", \"item_class\": \"features\", \"SpecialOffers\": \"1\"}, " +
				string.Join(", ", offers.Select(o => "{\"item_class\": \"special_offer\", " + o + "}")) + "]}");
			Boot();
			Run.PastAgeGate();
			Run.Do("send PlayAsGuestButton SimulateClick", "frames 90");
			return SpecialOffersManager.Instance;
		}

		static string[] Ids(SpecialOffersManager manager)
		{
			// Ids keep the order of AvailableOffers, so equality checks also check the ranking.
			return manager.AvailableOffers.Select(o => o.Id).ToArray();
		}

		[Fact]
		public void OffersInTheirDateWindowShowByWeightAndStartTheirCountdown()
		{
			SpecialOffersManager manager = Offers(
				"\"uid\": \"offer_Timed\", \"purchasable\": \"RefillLife\", \"time_limit\": \"3600\"",
				"\"uid\": \"offer_Later\", \"purchasable\": \"RefillLife\", \"start_date\": \"" + DateTime.Now.AddDays(1).ToString("s") + "\"",
				"\"uid\": \"offer_Over\", \"purchasable\": \"RefillLife\", \"end_date\": \"" + DateTime.Now.AddDays(-1).ToString("s") + "\"",
				"\"uid\": \"offer_Big\", \"purchasable\": \"RefillLife\", \"weight\": \"5\"");

			// Later starts tomorrow and Over ended yesterday, so both are dropped, and Big's
			// weight of 5 ranks it ahead of Timed.
			Assert.Equal(new[] { "Big", "Timed" }, Ids(manager));
			SpecialOffersData.SpecialOffer timed = manager.AvailableOffers[1];
			// A 3600-second limit leaves about an hour, and the low bound allows for the seconds
			// spent booting.
			Assert.InRange(SpecialOffersHelper.GetOfferRemainingTime(timed).TotalMinutes, 59.9, 60.0);
			Assert.Equal(TimeSpan.MaxValue, SpecialOffersHelper.GetOfferRemainingTime(manager.AvailableOffers[0]));
		}

		[Fact]
		public void ATimedOfferExpiresForThePlayerFromWhenItWasAdded()
		{
			// Timed was added two hours ago with a one-hour limit, so it ran out an hour ago, and
			// the remaining time stops at zero.
			Saved("SpecialOffers", "{\"s\": {\"Timed\": {\"t\": " + DateTime.UtcNow.AddHours(-2).Ticks + "}}}");
			SpecialOffersManager manager = Offers("\"uid\": \"offer_Timed\", \"purchasable\": \"RefillLife\", \"time_limit\": \"3600\"");

			Assert.Empty(manager.AvailableOffers);
			Assert.Equal(TimeSpan.Zero, SpecialOffersHelper.GetOfferRemainingTime(Database.Instance.SpecialOffersData.GetSpecialOfferById("Timed")));
		}

		[Fact]
		public void OffersBoughtOutOrAboveThePlayersLevelAreHidden()
		{
			// The one recorded purchase reaches Once's limit of one but not Twice's limit of two,
			// and Expert needs level 10, above a new guest's level.
			Saved("SpecialOffers", "{\"s\": {\"Once\": {\"c\": 1}}}");
			SpecialOffersManager manager = Offers(
				"\"uid\": \"offer_Once\", \"purchasable\": \"RefillLife\", \"purchase_limit\": \"1\"",
				"\"uid\": \"offer_Twice\", \"purchasable\": \"RefillLife\", \"purchase_limit\": \"2\"",
				"\"uid\": \"offer_Expert\", \"purchasable\": \"RefillLife\", \"minimum_level\": \"10\"");

			Assert.Equal(new[] { "Twice" }, Ids(manager));
		}

		[Fact]
		public void OffersThatCannotBeDeliveredAreHidden()
		{
			SpecialOffersManager manager = Offers(
				"\"uid\": \"offer_Blank\", \"purchasable\": \"\"",
				"\"uid\": \"offer_Missing\", \"purchasable\": \"Nothing\"",
				"\"uid\": \"offer_Extension\", \"purchasable\": \"LifeExtension\"");
			Assert.Equal(new[] { "Extension" }, Ids(manager));

			// With the extra lives now owned, running the filter again drops the extension as
			// well.
			HomePlayerProfile.Player.ExtendMaxLives();

			manager.UpdateSpecialOffers();
			Assert.Empty(manager.AvailableOffers);
		}
	}
}
