/*
 * Tests the rune screens end to end against the test server. The player is built with
 * RuneScene.LoggedIn from rune points and (id, level, minutes since used) tuples, and OpenInfo
 * opens a rune's info popup through its row. The tests cover the clan feed's rune message, card
 * stats, selection for battle, upgrades, cooldown boosts, rank awards and clan contributions.
 * Server-side effects are checked on the stored player with RunUntil, since the requests finish
 * over later frames.
 */
using System.Collections.Generic;
using System.Linq;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;
using Xunit;
using static Siege.Tests.Runes.RuneScene;

namespace Siege.Tests.Runes
{
	public class RuneScreenTests
	{
		// Rune 2 (rank one): 5, 6 and 7 seconds at its three levels, costing 50, 100 and 200 points.
		const int Warriors = 2;

		[Fact]
		public void TheClanFeedsRuneMessageOpensTheRunesAndARuneShowsItsTextsAndLevels()
		{
			using (var run = LoggedIn(0, (Warriors, 1, 999)))
			{
				var feed = new GameObject("ClanFeed").AddComponent<VirtualListScroller>();
				var rowPrefab = new GameObject("RuneMessage").AddComponent<RuneUpgradeMessageUI>();
				feed.entryPrefab = rowPrefab;
				var message = new ClanMessage() { messageType = ClanMessageType.RuneUpgraded, RuneId = Warriors, RuneLevel = 1 };
				feed.Initialize(new List<VirtualEntryData>() { new RuneUpgradeEntryData() { Message = message, EntryHeight = 50f } });
				var row = feed.content.GetComponentInChildren<RuneUpgradeMessageUI>();
				// RuneLevel 1 is zero-based and is shown as level 2.
				Assert.Equal("Empower Warriors upgraded to level 2!", row.messageLabel.text);

				// Runes open at the rules' RuneUnlockLevel (2).
				run.Pmc.player.PlayerProgress.Level = 1;
				row.OnPress();
				Assert.Equal("Runes unlock at level 3.", run.Pmc.mainMenu.floatingText.text);
				Assert.False(Screen(run).popupHandler.IsDisplayed);
				run.Pmc.player.PlayerProgress.Level = 2;
				row.OnPress();
				Assert.True(Screen(run).popupHandler.IsDisplayed);

				Entry(run, Warriors).OnRuneProgressPress();
				// One frame passes before the popup is checked as active.
				run.RunFrames(1);
				var info = Screen(run).runeInfoPopup;
				Assert.True(info.gameObject.activeSelf);
				Assert.Equal("Empower Warriors", info.runeNameLabel.text);
				Assert.Equal("Level 2", info.runeLevelLabel.text);
				Assert.Equal("Your warriors are empowered for 6 seconds.", info.runeDescriptionLabel.text);
				var rows = info.upgradeEntriesContainer.GetComponentsInChildren<RuneInfoListEntryUI>();
				Assert.Equal(new[] { "5 seconds", "6 seconds", "7 seconds" }, rows.Select(r => r.descriptorLabel.text));
				// At stored level 1 the rune has reached its first two levels, so only those rows
				// are checked.
				Assert.Equal(new[] { true, true, false }, rows.Select(r => r.checkContainer.activeSelf));
			}
		}

		/// <summary>
		/// battlePending opens the screen for choosing a rune for a battle, which shows the select
		/// tab.
		/// </summary>
		static RuneInfoUI OpenInfo(Siege.Tests.Game.GameRun run, int runeId, bool battlePending = false)
		{
			Screen(run).Show(battlePending);
			Entry(run, runeId).OnRuneProgressPress();
			return Screen(run).runeInfoPopup;
		}

		[Fact]
		public void ARunesInfoButtonShowsTheStatsOfTheCardItPlays()
		{
			// Rune 16 drops Boulders (card 69), shown at the player's level 2.
			using (var run = LoggedIn(0))
			{
				var info = OpenInfo(run, 16);
				Assert.True(info.infoButton.activeSelf);
				info.OnInfoPress();
				Assert.True(info.statPopup.activeSelf);
				Assert.Equal("Boulder", info.statsTitle.text);
				var tiles = info.statGrid.GetComponentsInChildren<InfoStatUI>();
				Assert.Equal(new[] { "Damage 242", "Radius 2.5" }, tiles.Select(t => t.titleLabel.text + " " + t.valueLabel.text));
			}
		}

		[Fact]
		public void StatsOverADenominatorDivideEachLevelByItsOwnWithoutRounding()
		{
			var battle = SharedDataDefinitions.Rules.Battle();
			var card = battle.GetCardRule(69);
			card.Stats["hits"] = new List<int> { 1000, 1000 };
			card.Stats["tries"] = new List<int> { 3000, 2000 };
			card.Stats["heal"] = new List<int> { 7000, 7000 };
			card.Stats["every"] = new List<int> { 2000, 2000 };
			// Each Format names a second stat as its denominator, which the shown stat is divided
			// by at every level.
			var meta = new MetaCardRule() { Stats = new[] { new StatDisplayRule() { Stat = "hits", Format = "percentextra;tries" }, new StatDisplayRule() { Stat = "heal", Format = "persecdivextra;every" } } };
			var stats = InfoGenerator.GetCardStats(battle, meta, card, 0).stats;
			// Level 0 gives 1000/3000 = 33%; level 1 gives 1000/2000 = 50%, so the upgrade is
			// shown as 17.
			Assert.Equal("33%", stats[0].value);
			Assert.Equal("17", stats[0].upgrade);
			// 7000/2000 = 3.5 per second.
			Assert.Equal("3.5/s", stats[1].value);
		}

		[Fact]
		public void ARuneReadyForBattleIsSelectedAndDeselectedAndALockedOrCoolingRuneIsNot()
		{
			// Rune 3 is not unlocked; rune 4 (rank two, 45 minutes) was used 5 minutes ago.
			using (var run = LoggedIn(0, (Warriors, 0, 999), (4, 0, 5)))
			{
				var info = OpenInfo(run, Warriors, true);
				Assert.True(info.selectTab.activeSelf);
				Assert.Equal("Select", info.useLabel.text);
				info.OnSelectionPress();
				Assert.Equal(Warriors, run.Pmc.selectedRuneId);
				Assert.True(Entry(run, Warriors).runeSelectedGlow.activeSelf);

				// Frames pass before the next press on the same rune.
				run.RunFrames(30);
				Entry(run, Warriors).OnRuneProgressPress();
				Assert.Equal("Deselect", info.useLabel.text);
				info.OnSelectionPress();
				Assert.Equal(0, run.Pmc.selectedRuneId);

				Entry(run, 3).OnRuneProgressPress();
				info.OnSelectionPress();
				Assert.Equal("This rune is not unlocked yet.", run.Pmc.mainMenu.floatingText.text);
				Entry(run, 4).OnRuneProgressPress();
				info.OnSelectionPress();
				Assert.Equal("This rune is cooling down.", run.Pmc.mainMenu.floatingText.text);
				// Neither refused press changes the selection, which stays cleared.
				Assert.Equal(0, run.Pmc.selectedRuneId);
			}
		}

		[Fact]
		public void UpgradingARuneSpendsItsPointsOnTheServerAndShowsTheNextLevel()
		{
			using (var run = LoggedIn(150, (Warriors, 0, 999)))
			{
				var info = OpenInfo(run, Warriors);
				Assert.Equal("Level 1", info.runeLevelLabel.text);
				// At stored level 0 the next upgrade costs 100 of the 150 points.
				Assert.Equal("100 <sprite=\"RunePoints\" index=0>", info.upgradeAmountLabel.text);
				info.OnRuneUpgradePress();
				Assert.True(run.RunUntil(() => info.runeLevelLabel.text == "Level 2"));
				Assert.Equal(1, Stored(run).GetRuneLevel(Warriors));
				// 150 - 100 = 50 points are left.
				Assert.Equal(50, Stored(run).Season.RunePoints);
				Assert.Equal("Your warriors are empowered for 6 seconds.", info.runeDescriptionLabel.text);

				// The last level costs 200; the screen refuses it without asking the server.
				run.RunFrames(30);
				// 50 points are below the 200 needed, so the refusal comes from the client-side
				// check.
				info.OnRuneUpgradePress();
				Assert.Equal("Not enough rune points.", run.Pmc.mainMenu.floatingText.text);
			}
		}

		[Fact]
		public void BoostingACoolingRunePaysGemsOnTheServerAndHalvesItsCooldown()
		{
			// 30 minutes' cooldown, used 10 minutes ago: 20 minutes left at 10 minutes a gem.
			using (var run = LoggedIn(0, (Warriors, 0, 10)))
			{
				var info = OpenInfo(run, Warriors);
				Assert.True(info.boostCooldownButton.gameObject.activeSelf);
				// 20 minutes left at 10 minutes a gem gives 2 gems.
				Assert.Equal("2 <sprite=\"Gem\" index=0>", info.boostAmountLabel.text);
				info.OnRuneBoostPress();
				Assert.True(run.RunUntil(() => !info.boostCooldownButton.gameObject.activeSelf));
				Assert.True(Stored(run).Season.Runes[0].CooldownBoosted);
				// 10 gems - 2 = 8.
				Assert.Equal(8, Stored(run).PlayerProgress.Gems);
				var left = run.Pmc.player.GetRuneCooldownRemaining(run.Game.MetaRuleset.GetRuneRule(Warriors), Warriors, System.DateTime.UtcNow);
				// A halved cooldown of 15 minutes, used 10 minutes ago, leaves 5 minutes; the time
				// the test takes can bring it just below that.
				Assert.InRange(left.TotalMinutes, 4, 5);
			}
		}

		[Fact]
		public void ACompletedRanksAwardIsCollectedFromTheServerOnce()
		{
			// Rune 1 is the clan rank's only rune; at its top level the rank's 500 gold is ready.
			using (var run = LoggedIn(0, (1, 2, 999)))
			{
				int gold = Stored(run).PlayerProgress.Gold;
				Screen(run).Show(false);
				Assert.True(Screen(run).collectButton[0].activeSelf);
				Assert.Equal("500", Screen(run).rankRewardAmount[0].text);
				// Index 0 is the clan rank, whose only rune is at its top level.
				Screen(run).OnRankAwardCollectPress(0);
				// The collected label replaces the button, so the award can be collected only
				// once.
				Assert.True(run.RunUntil(() => Screen(run).collectedLabel[0].activeSelf));
				Assert.False(Screen(run).collectButton[0].activeSelf);
				Assert.Equal(gold + 500, Stored(run).PlayerProgress.Gold);
			}
		}

		[Fact]
		public void AGiftOfRunePointsRaisesTheClanRuneOnTheServerAndTheScreenShowsTheClansProgress()
		{
			using (var run = LoggedIn(30))
			{
				// Rank one's award is chest 3: its art replaces the slot's blank once and stays.
				var chestArt = new GameObject("GoldChest").AddComponent<ChestUI>();
				chestArt.chestId = 3;
				SpriteManager.instance.chestPrefabs.Add(chestArt);
				Screen(run).chestAwards[1] = new GameObject("Chest").AddComponent<ChestUI>();
				Screen(run).chestAwards[1].transform.SetParent(new GameObject("Slot").transform);
				// The clan's rune 1 has 95 of the 100 points that unlock it; 250 in all raise it.
				Stored(run).ClanID = run.Pmc.player.ClanID = "clan";
				run.Server.Clans["clan"] = new Clan() { id = "clan" };
				run.Server.Clans["clan"].Season.Runes.Add(new ClanRuneStat() { RuneId = 1, RunePointsSpent = 95, RuneContributions = new Dictionary<string, int>() });
				var info = OpenInfo(run, 1);
				Assert.True(run.RunUntil(() => info.sliderLabel.text == "Upgrade 95/100"));
				// Gives 10 points: 30 - 10 = 20 points are left, and 95 + 10 = 105 passes the 100
				// needed, carrying 5 into the next level's 150.
				info.OnContributePress(1);
				// lastDonateButtonPressed returns to -1 once the contribution has finished.
				Assert.True(run.RunUntil(() => info.sliderLabel.text == "Upgrade 5/150" && info.lastDonateButtonPressed == -1));
				Assert.Equal("Level 1", info.runeLevelLabel.text);
				Assert.Equal(20, Stored(run).Season.RunePoints);
				info.OnContributeTogglePress();
				Assert.True(info.contributorContainer.activeSelf);
				// Slot 1 now shows the registered chest 3 art.
				Assert.Equal(3, Screen(run).chestAwards[1].chestId);
			}
		}
	}
}
