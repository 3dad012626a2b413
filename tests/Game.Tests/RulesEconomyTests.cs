using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class RulesEconomyTests : RulesTest
	{
		PurchasesManager Shop(int coins)
		{
			Asset("PurchasablesData", "{\"VirtualCurrencyPurchasables\": [{\"Id\": \"Lives\", \"Currency\": \"Coin\", \"Price\": 10, \"Items\": [{\"Type\": \"Life\", \"Quantity\": 2}]}]}");
			GameObject main = Managers();
			HomePlayerProfile.Player.RemoveLives(HomePlayerProfile.Player.Lives);
			HomePlayerProfile.Player.UseVirtualCurrency(HomePlayerProfile.Player.VirtualCurrency);
			HomePlayerProfile.Player.AddVirtualCurrency(coins);
			return main.AddComponent<PurchasesManager>();
		}

		[Fact]
		public void TotalPriceAppliesTheModifiersInTurnThenTheAmount()
		{
			PurchasesManager shop = Shop(0);
			var lives = (PurchasablesData.VirtualCurrencyPurchasable)Database.Instance.PurchasablesData.GetPurchasableById("Lives");

			Assert.Equal(24, shop.GetTotalPrice(lives, 3, PriceModifier.Add(5), PriceModifier.Multiply(0.5f)));
			Assert.Equal(0, shop.GetTotalPrice(lives, 3, PriceModifier.Add(-25), PriceModifier.Clamp(0, 100)));
		}

		[Fact]
		public void PurchaseSpendsTheCoinsAndDeliversTheItems()
		{
			PurchasesManager shop = Shop(25);

			Assert.True(shop.Purchase("Lives", 2));
			Assert.Equal(5, HomePlayerProfile.Player.VirtualCurrency);
			Assert.Equal(4, HomePlayerProfile.Player.Lives);
			Assert.Equal(1, HomePlayerProfile.Stats.PurchaseCount);
		}

		[Fact]
		public void PurchaseWithoutEnoughCoinsOrOfAnUnknownIdFailsAndSpendsNothing()
		{
			PurchasesManager shop = Shop(9);

			Assert.False(shop.Purchase("Lives"));
			Assert.False(shop.Purchase("Nothing"));
			Assert.Equal(9, HomePlayerProfile.Player.VirtualCurrency);
			Assert.Equal(0, HomePlayerProfile.Player.Lives);
		}

		[Fact]
		public void PurchaseMadeFreeByAModifierNeedsNoCoins()
		{
			PurchasesManager shop = Shop(0);

			Assert.True(shop.Purchase("Lives", 1, PriceModifier.Multiply(0)));
			Assert.Equal(2, HomePlayerProfile.Player.Lives);
		}
	}
}
