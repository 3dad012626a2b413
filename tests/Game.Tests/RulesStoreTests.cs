using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class RulesStoreTests
	{
		// The map store's second pack bought and paid (the billing stand-in answers paid only when a test asks): what the
		// result popup says, and the coins and purchases the profile counts since the last purchase.
		static PurchasesManager.IAPPurchaseResult BuyPaidPack(GameRun run, out int coins, out int purchases)
		{
			coins = HomePlayerProfile.Player.VirtualCurrency;
			purchases = HomePlayerProfile.Stats.PurchaseCount;
			InAppPurchasesManager.TestSetNextPurchasePaid(true);
			run.Do("send CoinsBox/AddButton SimulateClick", "frames 30", "send Pack2/BuyButton SimulateClick", "frames 30");
			IAPResultPopup result = Assert.IsType<IAPResultPopup>(GameRun.Shown());
			run.Do("send IAPResultPopup(Clone)/CloseButton SimulateClick", "frames 30", "send GetCoinsMenu(Clone)/CloseButton SimulateClick", "frames 30");
			coins = HomePlayerProfile.Player.VirtualCurrency - coins;
			purchases = HomePlayerProfile.Stats.PurchaseCount - purchases;
			return result.Result;
		}

		// The backend validates receipts only for a signed-in player (a guest's request never reaches it) and refuses
		// every one; the game withholds the coins only for a refusal while the remote config applies validation.
		[Fact]
		public void APaidPackIsWithheldOnlyWhenTheBackendRefusesItsReceiptWhileValidationIsApplied()
		{
			using (GameRun run = GameRun.LaterLaunch())
			{
				run.SwrveData("{\"resources\": [{\"uid\": \"config\", \"item_class\": \"configuration\", \"apply_iap_validation\": \"1\"}]}");
				run.Accounts("{\"facebook\": {\"id\": \"ann\", \"name\": \"Ann Example\"}}");
				run.Do("frames 30", "send PlayAsGuestButton SimulateClick", "frames 90");
				Assert.Equal(PurchasesManager.IAPPurchaseResult.SuccessfulDelivery, BuyPaidPack(run, out int coins, out int purchases));
				Assert.Equal((250, 1), (coins, purchases));

				run.Do("send NavigationMenu/MenuButton SimulateClick", "frames 20", "send NavigationMenu/OptionsButton SimulateClick", "frames 30",
					"send LogInButton SimulateClick", "frames 60", "send Settings(Clone)/CloseButton SimulateClick", "frames 30");
				Assert.True(ServerCommandManager.Instance.IsLoggedInFacebook());
				Assert.Equal(PurchasesManager.IAPPurchaseResult.Failure, BuyPaidPack(run, out coins, out purchases));
				Assert.Equal((0, 0), (coins, purchases));

				// Back in the app, the refreshed remote config no longer applies validation.
				run.SwrveData("{\"resources\": []}");
				run.Do("pause", "resume");
				Assert.Equal(PurchasesManager.IAPPurchaseResult.SuccessfulDelivery, BuyPaidPack(run, out coins, out purchases));
				Assert.Equal((250, 1), (coins, purchases));
			}
		}

		// A campaign's button buys a pack the game does not sell (phone-purchase.txt, with swrve-purchase.json): the result
		// popup shows the failure, whose contact button writes to support, a mail with the player's id.
		[Fact]
		public void AFailedPurchasesResultOffersAMailToSupportWithThePlayersId()
		{
			using (GameRun run = new GameRun())
			{
				run.Copy("swrve-purchase.json", SwrveSDK.DataFile);
				run.DoFile("phone-purchase.txt", "send IAPResultPopup");
				Assert.Equal(PurchasesManager.IAPPurchaseResult.Failure, Assert.IsType<IAPResultPopup>(GameRun.Shown()).Result);
				run.Do("send IAPResultPopup(Clone)/FailurePanel/ContactButton SimulateClick");
				Assert.StartsWith("mailto:support@example.com?", Assert.Single(Engine.OpenedUrls));
				Assert.Contains("Player%3A%20" + HomePlayerProfile.kLocalUserId, Engine.OpenedUrls[0]);
			}
		}
	}
}
