/*
 * Checks the chest calls from end to end: unlocking a slot chest and speeding it up, opening free,
 * champion and bought chests, and picking cards from a draft chest. Each test places a chest on
 * the server's player and calls WebServiceAPI. It then waits on the chest popup, or on a refreshed
 * client player, to see the answer.
 */
using System.Linq;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;
using Xunit;

namespace Siege.Tests.ServerCalls
{
	public class ChestCallsTests
	{
		[Fact]
		public void ASlotChestUnlocksThenOpensForGemsIntoThePopup()
		{
			using (var run = Scene.LoggedIn())
			{
				var api = WebServiceAPI.instance;
				var popup = run.Pmc.mainMenu.chestPopupUI;
				run.Stored().PlayerProgress.CurrentChests[1] = new ChestSlot() { Rarity = (int)ChestRarity.Silver };
				var before = run.Pmc.player;
				api.RequestStartOpenChest(run.Pmc, 1);
				// UntilRefreshed waits until a new player object has taken the place of before,
				// which means the reply has landed.
				run.UntilRefreshed(before);
				Assert.True(run.Pmc.player.PlayerProgress.CurrentChests[1].IsUnlocking);

				int gems = run.Pmc.player.PlayerProgress.Gems;
				api.RequestOpenChest(run.Pmc, 1, true);
				run.Until(() => popup.popupRoot.activeSelf);
				Assert.Equal("Silver Chest", popup.chestNameText.text);
				// The gold text must match the popup's own reward, so text and reward come from
				// the same reply.
				Assert.Equal(popup.reward.Gold.ToString(), popup.goldText.text);
				// An opened chest empties its slot on the server, and the client copy shows it.
				Assert.Null(run.Pmc.player.PlayerProgress.CurrentChests[1]);
				// Three hours left at ten minutes a gem.
				Assert.Equal(gems - 18, run.Pmc.player.PlayerProgress.Gems);

				// Too few gems to speed one up: the not-enough-gems popup, and the chest stays.
				run.Stored().PlayerProgress.CurrentChests[1] = new ChestSlot() { Rarity = (int)ChestRarity.Silver };
				run.Stored().PlayerProgress.Gems = 0;
				api.RequestOpenChest(run.Pmc, 1, true);
				run.Until(() => NotEnoughGemsPopup.instance.popupRoot.activeSelf);
				Assert.NotNull(run.Pmc.player.PlayerProgress.CurrentChests[1]);
			}
		}

		[Fact]
		public void FreeChampionAndBoughtChestsOpenIntoThePopupAndNoChestLeavesItClosed()
		{
			using (var run = Scene.LoggedIn())
			{
				var api = WebServiceAPI.instance;
				var popup = run.Pmc.mainMenu.chestPopupUI;
				// One free chest and one champion chest on the server, for the two opens below.
				run.Stored().FreeChestCount = 1;
				run.Stored().ChampionChestCount = 1;
				api.OpenFreeChest(run.Pmc);
				run.Until(() => popup.popupRoot.activeSelf);
				Assert.Equal("Free Chest", popup.chestNameText.text);
				// Closing between opens lets each wait see the popup open afresh, and not stay
				// active from the last chest.
				popup.CloseUI();
				api.OpenChampionChest(run.Pmc);
				run.Until(() => popup.popupRoot.activeSelf);
				Assert.Equal("Champion Chest", popup.chestNameText.text);
				Assert.Equal(0, run.Pmc.player.ChampionChestCount);
				popup.CloseUI();
				int gems = run.Stored().PlayerProgress.Gems;
				api.PurchaseChest(run.Pmc, ChestRarity.Silver);
				run.Until(() => popup.popupRoot.activeSelf);
				// Buying a Silver chest costs 30 gems.
				Assert.Equal(gems - 30, run.Pmc.player.PlayerProgress.Gems);
				popup.CloseUI();

				// Nothing left to open: the reply has no reward and the popup stays closed.
				var before = run.Pmc.player;
				api.OpenChampionChest(run.Pmc);
				// No popup follows, so the refreshed player is the only sign that the reply came.
				run.UntilRefreshed(before);
				Assert.False(popup.popupRoot.activeSelf);
			}
		}

		[Fact]
		public void ADraftChestOffersThreeCardsARoundAndThePicksAreGiven()
		{
			using (var run = Scene.LoggedIn())
			{
				var popup = run.Pmc.mainMenu.chestPopupUI;
				// Three DraftChoiceUI buttons for the popup to fill with each round's offer.
				popup.draftChoices = Enumerable.Range(0, 3).Select(i => new GameObject("choice" + i).AddComponent<DraftChoiceUI>()).ToArray();
				run.Stored().PlayerProgress.CurrentChests[0] = new ChestSlot() { Rarity = (int)ChestRarity.ChallengeDraft };
				WebServiceAPI.instance.RequestOpenChest(run.Pmc, 0, true);
				// A first chest also completes an achievement, whose reply brings the player from
				// before the picks: they wait for it, as no player picks that fast.
				run.Until(() => popup.draftPanel.activeSelf && run.Pmc.mainMenu.floatingText.text == "Achievement complete: First Chest");
				var draft = run.Pmc.player.PendingDraftRewards.Single();
				int received = run.Pmc.player.PlayerProgress.Cards.Sum(card => card.TotalReceived);
				// With three cards a round, round one offers cards 0 to 2, round two 3 to 5 and
				// round three 6 to 8. Pressing button 1, then 0, then 2 picks cards 1, 3 and 8.
				int picked = draft.Cards[1].Quantity + draft.Cards[3].Quantity + draft.Cards[8].Quantity;
				popup.draftChoices[1].OnPress();
				popup.draftChoices[0].OnPress();
				// After two of the three rounds, the panel is still open.
				Assert.True(popup.draftPanel.activeSelf);
				popup.draftChoices[2].OnPress();
				// The third pick closes the panel at once, before the server replies.
				Assert.False(popup.draftPanel.activeSelf);
				// The pending draft is cleared only when the reply arrives, and the card totals
				// are compared after that.
				run.Until(() => run.Pmc.player.PendingDraftRewards.Count == 0);
				Assert.Equal(received + picked, run.Pmc.player.PlayerProgress.Cards.Sum(card => card.TotalReceived));
			}
		}
	}
}
