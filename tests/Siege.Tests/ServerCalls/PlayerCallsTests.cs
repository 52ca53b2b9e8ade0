/*
 * Covers the calls that change the player: deck swaps, card upgrades, names, kingdoms and tutorial
 * awards. Each test sets up the server's player, makes a call, and waits for the client's player
 * or UI to show the result. For a refused repeat call, the test waits on
 * ButtonLimiter.ServerButtonsEnabled to know the call has finished before it checks that nothing
 * changed.
 */
using System.Linq;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Xunit;

namespace Siege.Tests.ServerCalls
{
	public class PlayerCallsTests
	{
		[Fact]
		public void DeckCallsChangeTheDeckAndTheTutorialStepIsSaved()
		{
			using (var run = Scene.LoggedIn())
			{
				var api = WebServiceAPI.instance;
				// Cards 31 and 4 are given on the server, so the swaps below are to cards the
				// player owns.
				run.Stored().PlayerProgress.AddCard(31);
				run.Stored().PlayerProgress.AddCard(4);
				// With this tutorial active, the swap below counts as one of its steps.
				run.Stored().currentActiveTutorial = Tutorial.TutorialFirstMetagame;
				api.SwapSpellCard(run.Pmc, 0, CardId.Fireball, (CardId)31);
				run.Until(() => run.Pmc.player.Decks[0].SpellCards.Contains(31));
				Assert.DoesNotContain((int)CardId.Fireball, run.Pmc.player.Decks[0].SpellCards);
				// The swap was a step of the active tutorial.
				run.Until(() => run.Pmc.player.completedTutorialActions == 1);
				// Card 4 goes into troop slot 2 of deck 0.
				api.SwapTroopCard(run.Pmc, 0, (CardId)4, 2);
				run.Until(() => run.Pmc.player.Decks[0].TroopCards[2] == 4);
				api.SwitchDeck(run.Pmc, 2);
				run.Until(() => run.Pmc.player.CurrentDeck == 2);
			}
		}

		[Fact]
		public void LevelUpCardTakesTheGoldShowsTheUpgradeAndCountsTheAchievements()
		{
			using (var run = Scene.LoggedIn())
			{
				var card = run.Stored().GetCardById(1, false);
				// 20 copies, which is more than the first upgrades need.
				card.Quantity = 20;
				int gold = run.Stored().PlayerProgress.Gold;
				WebServiceAPI.instance.LevelUpCard(run.Pmc, CardId.Swordsman, false);
				// The flag is raised by the call itself, before any reply, and the reply clears
				// it.
				Assert.True(run.Pmc.mainMenu.cardLevelUpPending);
				run.Until(() => !run.Pmc.mainMenu.cardLevelUpPending);
				Assert.Equal(1, run.Pmc.player.GetCardById(1, false).Level);
				Assert.True(run.Pmc.mainMenu.infoPanel.upgradeEffect.activeSelf);
				// UpgradeA needs one upgrade: its completion credits its 50 gold to the player.
				run.Until(() => run.Pmc.mainMenu.floatingText.gameObject.activeSelf);
				// Gold falls by the 5 the upgrade costs and rises by UpgradeA's 50; starting from
				// 100, for example, it ends at 145.
				Assert.Equal(gold - 5 + 50, run.Pmc.player.PlayerProgress.Gold);
				Assert.Equal((gold - 5 + 50).ToString(), run.Pmc.mainMenu.goldText.text);
				// The server counts each upgrade once: three of the five UpgradeB needs.
				for (int level = 2; level <= 3; level++)
				{
					WebServiceAPI.instance.LevelUpCard(run.Pmc, CardId.Swordsman, false);
					run.Until(() => run.Pmc.player.GetCardById(1, false).Level == level);
				}
				// Running frames lets any late achievement reply land before the server's count is
				// read.
				run.RunFrames(30);
				Assert.Equal(3, run.Stored().PlayerProgress.Achievements.Find(a => a.AchievementId == AchievementId.UpgradeB).Progress);
			}
		}

		[Fact]
		public void SetNameAndKingdomChangeThePlayerAndARejectedNameShowsTheReason()
		{
			using (var run = Scene.LoggedIn())
			{
				WebServiceAPI.instance.SetPlayerName(run.Pmc, "Sir Tester");
				run.Until(() => run.Pmc.player.DisplayName == "Sir Tester");
				// "x" has one letter, below the minimum of 3, so the server refuses it and the
				// stored name stays as it was.
				WebServiceAPI.instance.SetPlayerName(run.Pmc, "x");
				run.Until(() => InfoPopupUI.instance.popupRoot.activeSelf);
				Assert.Equal("A name needs 3 to 16 letters.", InfoPopupUI.instance.infoText.text);
				Assert.Equal("Sir Tester", run.Stored().DisplayName);
				// An empty name gets the same answer.
				InfoPopupUI.instance.CloseInfo();
				Scene.Alert = null;
				WebServiceAPI.instance.SetPlayerName(run.Pmc, "");
				run.Until(() => InfoPopupUI.instance.popupRoot.activeSelf);
				// The refusal comes as an info popup, not as a failed call, so no restart alert is
				// raised.
				Assert.Null(Scene.Alert);

				// Any awarded kingdom with a positive id other than the current one. Adding it to
				// the stored awards lets the server accept the switch.
				var kingdom = run.Game.MetaRuleset.KingdomAwards.First(k => (int)k > 0 && k != run.Pmc.player.CurrentKingdom);
				run.Stored().PlayerProgress.AwardedKingdoms.Add(kingdom);
				WebServiceAPI.instance.SetKingdom(run.Pmc, kingdom);
				run.Until(() => run.Pmc.player.CurrentKingdom == kingdom);
			}
		}

		[Fact]
		public void TutorialCallsSaveTheStateAndAwardGemsAndChestsOnce()
		{
			using (var run = Scene.LoggedIn())
			{
				var api = WebServiceAPI.instance;
				int gems = run.Pmc.player.PlayerProgress.Gems;
				// Set on both copies so that client and server agree on which tutorial the award
				// belongs to.
				run.Stored().currentActiveTutorial = run.Pmc.player.currentActiveTutorial = Tutorial.TutorialSecondMetagame;
				api.AwardTutorialGems();
				// The gems count up in the header, and the award is a step of the tutorial.
				run.Until(() => HeaderStatAnimationUI.instance.gemText.text == (gems + 30).ToString());
				run.Until(() => run.Pmc.player.completedTutorialActions == 1);
				// A second award is refused, so the gem count stays at plus 30.
				api.AwardTutorialGems();
				run.Until(() => ButtonLimiter.ServerButtonsEnabled);
				Assert.Equal(gems + 30, run.Pmc.player.PlayerProgress.Gems);
				api.SaveTutorialState(Tutorial.None, 0);
				run.Until(() => run.Pmc.player.currentActiveTutorial == Tutorial.None);
				// The old array; the reply brings a new one, so the wait compares references.
				var chests = run.Pmc.player.PlayerProgress.CurrentChests;
				api.AwardTutorialOneChest(run.Pmc);
				run.Until(() => run.Pmc.player.PlayerProgress.CurrentChests != chests);
				api.AwardTutorialTwoChest(run.Pmc);
				run.Until(() => run.Pmc.player.PlayerProgress.CurrentChests.Count(c => c != null) == 2);
				// A repeat award adds nothing: the player still has two chests, rarities 9 and
				// then 10, one from each award.
				api.AwardTutorialTwoChest(run.Pmc);
				run.Until(() => ButtonLimiter.ServerButtonsEnabled);
				Assert.Equal(new[] { 9, 10 }, run.Pmc.player.PlayerProgress.CurrentChests.Where(c => c != null).Select(c => c.Rarity));
			}
		}
	}
}
