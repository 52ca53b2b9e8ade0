using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Siege.Tests.Game;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Siege.Tests.Rewards
{
	public class DailyRewardUITests
	{
		// The popup as the menu scene lays it out: the ranking rows are the pages of the callout
		// scroll, and each is its own container.
		static DailyRewardUI Popup()
		{
			// Built after login, it shows only what a test hands it: today's reward is collected.
			if (GameMaster.instance.pmc.player != null)
			{
				GameMaster.instance.pmc.player.Inbox.Entries.Clear();
			}
			RewardScene.Build();
			SpriteManager.instance.goldPackageSprites = new[] { new Sprite() };
			SpriteManager.instance.gemPackageSprites = new[] { new Sprite(), new Sprite() };
			// Built inactive so the reward cards wake up with their buttons on them.
			var root = new GameObject("DailyReward");
			root.SetActive(false);
			var ui = root.AddComponent<DailyRewardUI>();
			ui.singleRewardUI.gameObject.AddComponent<Button>();
			ui.nextSingleRewardUI.gameObject.AddComponent<Button>();
			ui.leftContainer.gameObject.AddComponent<LayoutElement>();
			ui.rightContainer.gameObject.AddComponent<LayoutElement>();
			ui.leaderboardCalloutRect.gameObject.AddComponent<CanvasGroup>();
			var rows = new[] { ui.topPlayer, ui.globalRanking, ui.friendRanking, ui.topClan, ui.clanRanking };
			foreach (var row in rows) {
				row.upArrow.AddComponent<Image>();
				row.downArrow.AddComponent<Image>();
				row.transform.SetParent(ui.lbCalloutScroll.transform, false);
			}
			ui.topPlayerContainer = (RectTransform)ui.topPlayer.transform;
			ui.globalRankingContainer = (RectTransform)ui.globalRanking.transform;
			ui.friendRankingContainer = (RectTransform)ui.friendRanking.transform;
			ui.clanRankingContainer = (RectTransform)ui.clanRanking.transform;
			root.SetActive(true);
			return ui;
		}

		static Player ServerPlayer(GameRun run) { return run.Server.Players[run.Pmc.sessionToken]; }

		// Another player logging in on another device.
		static Player OtherPlayer(GameRun run, string device)
		{
			using (var http = new HttpClient())
			{
				http.PostAsync(run.Server.ApiUrl + "authenticate", new FormUrlEncodedContent(new Dictionary<string, string>() { ["deviceID"] = device })).Result.EnsureSuccessStatusCode();
			}
			return run.Server.Players.Single(session => session.Key != run.Pmc.sessionToken).Value;
		}

		[Fact]
		public void AtLoginTodaysRewardShowsAsACardAndCollectingPaysItAndTurnsToTheDailyDeal()
		{
			using (var run = new GameRun())
			{
				// The popup is in the menu scene; the logged-in player brings today's reward.
				var ui = Popup();
				run.Login();
				int gold = ServerPlayer(run).PlayerProgress.Gold;
				Assert.True(run.RunUntil(() => ui.disabler.IsDisplayed));
				Assert.Equal("Day 1 Reward", ui.title.text);
				// Day one gives 50 gold, day two 5 gems: one card each, not the stacked rows.
				Assert.True(ui.singleRewardUI.gameObject.activeSelf);
				Assert.False(ui.multiRewardContainer.activeSelf);
				Assert.Equal("x50", ui.singleRewardUI.cardQuantityText.text);
				Assert.True(ui.nextSingleRewardUI.gameObject.activeSelf);
				Assert.Equal("x5", ui.nextSingleRewardUI.cardQuantityText.text);

				// The callout opens once all three boards answered; the player leads the global one.
				Assert.True(run.RunUntil(() => ui.lbCalloutScroll.gameObject.activeSelf));
				Assert.Equal(run.Pmc.player.DisplayName, ui.topPlayer.nameLabel.text);
				Assert.True(ui.globalRanking.firstPlaceIcon.activeSelf);
				Assert.False(ui.friendRanking.gameObject.activeSelf);
				Assert.False(ui.topClan.gameObject.activeSelf);
				Assert.NotEqual("", ui.countdownLabel.text);

				// Tapped twice, the second collect finds the message gone: it pays nothing, and a
				// request queued behind it still goes.
				ui.OnCollectPress();
				ui.OnCollectPress();
				new CheckNewOffersRequest().Send();
				Assert.True(ui.closeButton.activeSelf);
				Assert.True(run.RunUntil(() => run.Pmc.player.OfferState.GetCurrentOffer() != null));
				Assert.True(run.RunUntil(() => ui.shopButton.activeSelf));
				Assert.False(ui.collectButton.activeSelf);
				Assert.Equal("Daily Deal Available", ui.leftHeaderText.text);
				Assert.Equal(gold + 50, ServerPlayer(run).PlayerProgress.Gold);
				Assert.Equal(gold + 50, run.Pmc.player.PlayerProgress.Gold);
				Assert.Empty(ServerPlayer(run).Inbox.Entries);

				ui.GoToShop();
				Assert.False(ui.disabler.IsDisplayed);
				Assert.True(run.Pmc.mainMenu.scrollToDeals);
				Assert.Equal(MainMenuUI.MainMenuTiers.SHOP, run.Pmc.mainMenu.currentTierPage);
			}
		}

		[Fact]
		public void SeveralRewardsStackAndTheChestOpensItsPreview()
		{
			using (var run = new GameRun())
			{
				run.Login();
				var ui = Popup();
				var stored = ServerPlayer(run);
				var entry = new PlayerInboxEntry() { id = "streak", Type = InboxEntryType.DailyLoginBonus, Date = DateTime.UtcNow, DayAward = 4, GoldAward = 200, RuneAward = 50,
					ChestAwards = new[] { 3 }, ChestAwardTiers = new[] { 0 }, CardAwards = new int[0], CardAwardQuantites = new int[0] };
				stored.Inbox.Entries.Clear();
				stored.Inbox.Entries.Add(entry);
				int gold = stored.PlayerProgress.Gold, runePoints = stored.Season.RunePoints;

				var goldChestArt = new GameObject("GoldChest").AddComponent<ChestUI>();
				goldChestArt.chestId = 3;
				SpriteManager.instance.chestPrefabs.Add(goldChestArt);

				// Shown twice (as each new day does), the chest art stays swapped in.
				ui.DisplayDailyLoginBonusMessage(entry);
				run.RunFrames(2);
				ui.DisplayDailyLoginBonusMessage(entry);
				Assert.Equal(3, ui.multiRewardChestUI.chestId);
				Assert.True(ui.multiRewardContainer.activeSelf);
				Assert.False(ui.singleRewardUI.gameObject.activeSelf);
				Assert.Equal(new[] { "x200", "x50", "x1" }, new[] { ui.multiGoldAmt.text, ui.multiRuneAmt.text, ui.multiChestAmt.text });
				Assert.False(ui.multiRewardGems.activeSelf);
				// The last day of the table repeats tomorrow: gold and runes, no chest.
				Assert.True(ui.nextMultiRewardContainer.activeSelf);
				Assert.True(ui.nextMultiRewardRune.activeSelf);
				Assert.False(ui.nextMultiRewardChest.activeSelf);

				ui.OnTodayChestInfoPress();
				var preview = run.Pmc.mainMenu.unlockChestPopup;
				Assert.True(preview.popupHandler.IsDisplayed);
				Assert.Equal("Gold Chest", preview.chestNameText.text);
				Assert.Equal(new[] { "150", "x30", "8h" }, new[] { preview.goldText.text, preview.cardCountText.text, preview.unlockTimeText.text });
				Assert.False(preview.draftContainer.activeSelf);

				// Without daily deals collecting just closes the popup.
				stored.StoreContents.DailyDeals = new DailyDeal[0];
				ui.OnCollectPress();
				Assert.True(run.RunUntil(() => !ui.disabler.IsDisplayed));
				Assert.False(ui.shopButton.activeSelf);
				Assert.Equal(gold + 200 + 150, stored.PlayerProgress.Gold);
				Assert.Equal(runePoints + 50, stored.Season.RunePoints);
				// The chest opens in the reward popup once the header has counted the gold.
				var chestPopup = run.Pmc.mainMenu.chestPopupUI;
				Assert.True(run.RunUntil(() => chestPopup.popupRoot.activeSelf));
				Assert.Equal("150", chestPopup.goldText.text);
			}
		}

		[Fact]
		public void LeaderAndClanRowsOpenTheProfileAndClanScreens()
		{
			using (var run = new GameRun())
			{
				run.Login();
				var leader = OtherPlayer(run, "other-device");
				leader.DisplayName = "Leader";
				leader.PlayerProgress.VictoryPoints = 900;
				leader.ClanID = ServerPlayer(run).ClanID = run.Pmc.player.ClanID = "clan1";
				leader.ClanName = ServerPlayer(run).ClanName = run.Pmc.player.ClanName = "Knights";
				var today = run.Pmc.player.Inbox.GetLoginEntryToday(run.Game.ClientTimeUTC());
				var ui = Popup();

				ui.DisplayDailyLoginBonusMessage(today);
				Assert.True(run.RunUntil(() => ui.lbCalloutScroll.gameObject.activeSelf));
				Assert.Equal("Leader", ui.topPlayer.nameLabel.text);
				Assert.Equal("2", ui.globalRanking.rankLabel.text);
				Assert.Equal("Knights", ui.topClan.nameLabel.text);
				Assert.True(ui.clanRanking.gameObject.activeSelf);
				// The callout moves on to the next row after five seconds.
				Assert.True(run.RunUntil(() => ui.lbCalloutScroll.currentPage == 1));

				var menu = run.Pmc.mainMenu;
				ui.OnTopLeaderPress();
				Assert.True(run.RunUntil(() => menu.playerProfileUI.popupHandler.IsDisplayed));
				Assert.Equal("Leader", menu.playerProfileUI.nameText.text);
				ui.OnMyRankingPress();
				Assert.Equal(run.Pmc.player.DisplayName, menu.playerProfileUI.nameText.text);

				ui.OnTopClanPress();
				Assert.True(run.RunUntil(() => menu.clanScreen.clanInfoPopup.IsDisplayed));
				Assert.Equal("2", menu.clanScreen.memberCountText.text);
				Assert.Contains("Leader", menu.clanScreen.memberNamesText.text);
			}
		}

		[Fact]
		public void AtMidnightTheCountdownShowsTheNewDaysReward()
		{
			using (var run = new GameRun())
			{
				run.Login();
				// The server's clock says it is a second and a half to midnight.
				var midnight = DateTime.UtcNow.Date.AddDays(1);
				run.Game.GotServerPing(new ServerPingPayload() { ServerTimeUTC = midnight.AddSeconds(-1.5) });
				var ui = Popup();
				Assert.Equal("1s", ui.countdownLabel.text);

				run.Pmc.player.Inbox.Entries.Add(new PlayerInboxEntry() { id = "tomorrow", Type = InboxEntryType.DailyLoginBonus, Date = midnight, DayAward = 1, GemAward = 5,
					ChestAwards = new int[0], CardAwards = new int[0], CardAwardQuantites = new int[0] });
				Assert.True(run.RunUntil(() => ui.title.text == "Day 2 Reward", 5000));
				Assert.Equal("x5", ui.singleRewardUI.cardQuantityText.text);
			}
		}
	}
}
