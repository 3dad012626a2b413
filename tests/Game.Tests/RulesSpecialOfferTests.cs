using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class RulesSpecialOfferTests : RulesTest
	{
		SpecialOffersManager Offers(string offers)
		{
			Asset("PurchasablesData", "{\"VirtualCurrencyPurchasables\": [{\"Id\": \"Pack\", \"Items\": [{\"Type\": \"Coin\", \"Quantity\": 100}]}," +
				"{\"Id\": \"Extension\", \"Items\": [{\"Type\": \"LifeExtension\", \"Quantity\": 1}]}]}");
			Asset("SpecialOffersData", "{\"SpecialOffers\": [" + offers + "]}");
			GameObject main = Managers();
			Database.Instance.ABTestingData.AddEnabledABTestedFeature(ABTestingData.ABTestedFeatures.SpecialOffers);
			return main.AddComponent<SpecialOffersManager>();
		}

		static string[] Ids(SpecialOffersManager manager)
		{
			return manager.AvailableOffers.Select(o => o.Id).ToArray();
		}

		[Fact]
		public void OffersInTheirDateWindowShowByWeightAndStartTheirCountdown()
		{
			SpecialOffersManager manager = Offers(
				"{\"Id\": \"Timed\", \"PurchasableId\": \"Pack\", \"TimeLimit\": 3600}," +
				"{\"Id\": \"Later\", \"PurchasableId\": \"Pack\", \"StartDateString\": \"" + DateTime.Now.AddDays(1).ToString("s") + "\"}," +
				"{\"Id\": \"Over\", \"PurchasableId\": \"Pack\", \"EndDateString\": \"" + DateTime.Now.AddDays(-1).ToString("s") + "\"}," +
				"{\"Id\": \"Big\", \"PurchasableId\": \"Pack\", \"Weight\": 5}");

			Assert.Equal(new[] { "Big", "Timed" }, Ids(manager));
			SpecialOffersData.SpecialOffer timed = manager.AvailableOffers[1];
			Assert.InRange(SpecialOffersHelper.GetOfferRemainingTime(timed).TotalMinutes, 59.9, 60.0);
			Assert.Equal(TimeSpan.MaxValue, SpecialOffersHelper.GetOfferRemainingTime(manager.AvailableOffers[0]));
		}

		[Fact]
		public void ATimedOfferExpiresForThePlayerFromWhenItWasAdded()
		{
			Saved("SpecialOffers", "{\"s\": {\"Timed\": {\"t\": " + DateTime.UtcNow.AddHours(-2).Ticks + "}}}");
			SpecialOffersManager manager = Offers("{\"Id\": \"Timed\", \"PurchasableId\": \"Pack\", \"TimeLimit\": 3600}");

			Assert.Empty(manager.AvailableOffers);
			Assert.Equal(TimeSpan.Zero, SpecialOffersHelper.GetOfferRemainingTime(Database.Instance.SpecialOffersData.GetSpecialOfferById("Timed")));
		}

		[Fact]
		public void OffersBoughtOutOrAboveThePlayersLevelAreHidden()
		{
			Saved("SpecialOffers", "{\"s\": {\"Once\": {\"c\": 1}}}");
			SpecialOffersManager manager = Offers(
				"{\"Id\": \"Once\", \"PurchasableId\": \"Pack\", \"PurchaseLimit\": 1}," +
				"{\"Id\": \"Twice\", \"PurchasableId\": \"Pack\", \"PurchaseLimit\": 2}," +
				"{\"Id\": \"Expert\", \"PurchasableId\": \"Pack\", \"MinimumLevel\": 10}");

			Assert.Equal(new[] { "Twice" }, Ids(manager));
		}

		[Fact]
		public void OffersThatCannotBeDeliveredAreHidden()
		{
			SpecialOffersManager manager = Offers(
				"{\"Id\": \"Blank\", \"PurchasableId\": \"\"}," +
				"{\"Id\": \"Missing\", \"PurchasableId\": \"Nothing\"}," +
				"{\"Id\": \"Extension\", \"PurchasableId\": \"Extension\"}");
			Assert.Equal(new[] { "Extension" }, Ids(manager));

			HomePlayerProfile.Player.ExtendMaxLives();

			Assert.Empty(manager.gameObject.AddComponent<SpecialOffersManager>().AvailableOffers);
		}
	}
}
