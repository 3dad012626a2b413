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
		public void PurchaseOfAnUnknownIdFailsAndSpendsNothing()
		{
			PurchasesManager shop = Shop(9);

			Assert.False(shop.Purchase("Nothing"));
			Assert.Equal(9, HomePlayerProfile.Player.VirtualCurrency);
			Assert.Equal(0, HomePlayerProfile.Player.Lives);
		}
	}
}
