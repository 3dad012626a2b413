using System;
using System.Linq;
using Xunit;

namespace Game.Tests
{
	public class RulesMessageCenterTests : RulesTest
	{
		// The map's inbox over the messages kept in a guest's save: a campaign message past its end and a gate key with no
		// gate waiting are dropped; a kept life waits while the lives are full and a kept wheel spin while the wheel is
		// ready; a kept life, a move refill and a campaign gift are claimed by a tap (the gift through its action).
		[Fact]
		public void TheInboxDropsWhatRanOutAndClaimsOnlyWhatCanBeUsed()
		{
			Boot();
			Run.PastAgeGate();
			Run.Do("send PlayAsGuestButton SimulateClick", "frames 90");
			PageMessages messages = HomePlayerProfile.Messages;
			messages.AddNewMessage(MessageData.MessageType.FromSwrve, shortText: "Over", endDateTick: DateTime.UtcNow.AddDays(-1).Ticks);
			messages.AddNewMessage(MessageData.MessageType.SlushReceived, shortText: "Bob");
			messages.AddNewMessage(MessageData.MessageType.ExtraLifeReceived);
			messages.AddNewMessage(MessageData.MessageType.ExtraWheelSpinReceived);
			messages.AddNewMessage(MessageData.MessageType.ExtraOhRefillReceived);
			messages.AddNewMessage(MessageData.MessageType.FromSwrve, shortText: "Coins", actionType: "give_item", actionParams: "Coins100");
			HomePlayerProfile.BoovMoves.SetBoovMoveRatio("GravityGizmo", 0.5f);
			int coins = HomePlayerProfile.Player.VirtualCurrency;

			Run.Do("send MessageCenter SimulateClick", "frames 30", "send ExtraLifeMessageButton(Clone) SimulateClick",
				"send ExtraWheelSpinMessageButton(Clone) SimulateClick", "frames 5");
			Assert.Equal(4, messages.GetMessages().Count);

			HomePlayerProfile.Player.RemoveLives(1);
			Run.Do("send ExtraLifeMessageButton(Clone) SimulateClick", "send ExtraAbilityRefillMessageButton(Clone) SimulateClick",
				"send SwrveInAppMessageButton(Clone) SimulateClick", "frames 30");

			Assert.Equal(5, HomePlayerProfile.Player.Lives);
			Assert.Equal(1f, HomePlayerProfile.BoovMoves.GetBoovMoveRatio("GravityGizmo"));
			Assert.Equal(coins + 100, HomePlayerProfile.Player.VirtualCurrency);
			Assert.Equal(new[] { MessageData.MessageType.ExtraWheelSpinReceived }, messages.GetMessages().Select(m => (MessageData.MessageType)m.Type));
		}
	}
}
