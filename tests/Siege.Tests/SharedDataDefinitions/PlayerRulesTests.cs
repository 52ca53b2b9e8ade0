/*
 * Exercises the player rules on a fresh player for each test: reading one rules JSON as each
 * ruleset type, card upgrades, experience and tiers, chest unlocking, the daily login entry, and
 * runes. The asserted costs, thresholds and rewards come from the rules that Rules supplies.
 * Changing those rules therefore changes these numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
using Xunit;

namespace Siege.Tests.SharedDataDefinitions
{
	public class PlayerRulesTests
	{
		readonly MetaRuleset rules = Rules.Meta();
		readonly Player player;

		public PlayerRulesTests() { player = Rules.NewPlayer(rules); }

		[Fact]
		public void OneRulesFileReadsAsEveryRuleset() {
			// The same JSON is read as a plain Ruleset, and its card count matches the
			// MetaRuleset's.
			var ruleset = JsonConvert.DeserializeObject<Ruleset>(Rules.Json);
			var battle = Rules.Battle();
			Assert.Equal(rules.Cards.Count, ruleset.Cards.Count);
			Assert.Equal(CardType.Spell, rules.GetCardRule((int)CardId.Fireball).CardType);
			Assert.Equal(UnitId.Swordsman, (UnitId)battle.GetCardRule((int)CardId.Swordsman).SpawnsUnit);
			// MAX has no card rule, so the lookup gives null.
			Assert.Null(battle.GetCardRule((int)CardId.MAX));
			battle.FillOutRuleStats();
			// The stats are read after FillOutRuleStats, and at that point the castle's maxHealth
			// has 15 values.
			Assert.Equal(15, battle.GetUnitRule(battle.MatchRuleset.CastleUnit).Stats["maxHealth"].Count);
			Assert.Equal((int)ChestRarity.Champion1, rules.GetChestIDByName("Champion1"));
			var challenge = JsonConvert.DeserializeObject<CurrentChallengesPayload>(Rules.Json).FindChallenge("weekend1");
			Assert.Equal(550, challenge.MaxGoldAward());
			// Asking for "de" gives the display name shown.
			Assert.Equal("Weekend Challenge", challenge.GetDisplayName("de"));
		}

		[Fact]
		public void UpgradingACardSpendsCopiesAndGoldAndGivesExperience() {
			var card = player.GetCardById((int)CardId.Swordsman, false);
			card.Quantity = 5;
			player.PlayerProgress.Gold = 100;

			// Starting from 5 copies and 100 gold, the upgrade uses 2 copies and 5 gold, leaving 3
			// copies and 95 gold, and gives 4 experience. UpgradeA's 50 then brings the gold to
			// 145.
			var payload = player.LevelUpCard(rules, card.CardId, false);

			Assert.True(payload.Succeeded);
			Assert.Equal(1, card.Level);
			Assert.Equal(3, card.Quantity);
			Assert.Equal(5, payload.goldSpent);
			Assert.Equal(4, player.PlayerProgress.Experience);
			// The first upgrade also completes UpgradeA, whose 50 gold is paid at once.
			Assert.Contains(payload.achievementPayloads, a => a.AchievementId == AchievementId.UpgradeA && a.JustCompleted);
			Assert.Equal(145, player.PlayerProgress.Gold);
		}

		[Fact]
		public void GemsCoverMissingGoldOnlyWhenAllowed() {
			var card = player.GetCardById((int)CardId.Swordsman, false);
			card.Quantity = 2;
			player.PlayerProgress.Gems = 10;

			// The player's gold is short, and with gems not allowed the upgrade is refused.
			Assert.False(player.LevelUpCard(rules, card.CardId, false).Succeeded);
			// With gems allowed, 1 gem covers the missing gold, and 10 gems become 9.
			var payload = player.LevelUpCard(rules, card.CardId, true);

			Assert.True(payload.Succeeded);
			Assert.Equal(1, payload.gemsSpent);
			Assert.Equal(9, player.PlayerProgress.Gems);
		}

		[Fact]
		public void UpgradeRefusesUnknownCardsAndTooFewCopies() {
			player.PlayerProgress.Gold = 1000;
			// Ninja is not owned; Archer has only 1 copy. Neither refusal takes any gold.
			Assert.False(player.LevelUpCard(rules, (int)CardId.Ninja, false).Succeeded);
			player.GetCardById((int)CardId.Archer, false).Quantity = 1;
			Assert.False(player.LevelUpCard(rules, (int)CardId.Archer, false).Succeeded);
			Assert.Equal(1000, player.PlayerProgress.Gold);
		}

		[Fact]
		public void CardProgressCountsCopiesTowardsTheNextLevel() {
			var card = player.GetCardById((int)CardId.Archer, false);
			card.Quantity = 1;
			// 1 copy of the 2 needed gives 0.5.
			Assert.Equal(0.5f, card.ProgressBarValue(rules));
			Assert.Equal("2/2", card.ProgressBarDisplayText(rules, 1));
			Assert.False(card.CanUpgrade(rules));
			// At level 19 the upgrade is refused too.
			card.Level = 19;
			Assert.False(card.CanUpgrade(rules));
		}

		[Fact]
		public void ExperienceRaisesLevelsAndAwardsKingdoms() {
			// 25 experience passes a first threshold of 20 and keeps the 5 beyond it.
			Assert.True(player.AddExperience(rules, 25));
			Assert.Equal(1, player.PlayerProgress.Level);
			Assert.Equal(5, player.PlayerProgress.Experience);
			// The total of 15 stays below the next level, so false is returned.
			Assert.False(player.AddExperience(rules, 10));
			// Reaching level 2 awards the Desert kingdom.
			Assert.True(player.AddExperience(rules, 40));
			Assert.Equal(new[] { KingdomId.Desert }, player.PlayerProgress.AwardedKingdoms);
		}

		[Fact]
		public void ExperiencePassingTwoLevelsKeepsOnlyWhatIsPastTheSecond() {
			Assert.True(player.AddExperience(rules, 100));
			Assert.Equal(2, player.PlayerProgress.Level);
			Assert.Equal(100 - rules.CumulativeProgressionRules[1], player.PlayerProgress.Experience);
		}

		[Fact]
		public void VictoryPointsMoveTheTierBothWays() {
			// 250 points reach tier 2 and raise JustReachedTier.
			Assert.True(player.AddVictoryPoints(rules, null, 250));
			Assert.Equal(2, player.PlayerProgress.Tier);
			Assert.True(player.PlayerProgress.JustReachedTier);
			// Taking 200 leaves 50 points at tier 0, while HighestTier and BestTier stay at 2.
			Assert.True(player.AddVictoryPoints(rules, null, -200));
			Assert.Equal(0, player.PlayerProgress.Tier);
			Assert.Equal(2, player.PlayerProgress.HighestTier);
			// Taking 100 from 50 stops at 0. The tier stays 0, so false is returned.
			Assert.False(player.AddVictoryPoints(rules, null, -100));
			Assert.Equal(0, player.PlayerProgress.VictoryPoints);
			Assert.Equal(2, player.Stats.BestTier);
		}

		[Fact]
		public void ChestsUnlockOneAtATimeWithTime() {
			var chests = player.PlayerProgress.CurrentChests;
			chests[0] = new ChestSlot() { Rarity = (int)ChestRarity.Silver };
			chests[1] = new ChestSlot() { Rarity = (int)ChestRarity.Gold };

			// Slot 2 is empty, so there is nothing to unlock.
			Assert.False(player.StartUnlockChest(2, rules));
			Assert.True(player.StartUnlockChest(0, rules));
			// Slot 0 is already unlocking, so slot 1 must wait.
			Assert.False(player.StartUnlockChest(1, rules));

			var now = DateTime.UtcNow;
			Assert.False(chests[0].IsUnlocked(rules, player, now));
			// Silver takes 3 hours from the start of the unlock.
			Assert.True(chests[0].IsUnlocked(rules, player, now.AddHours(3).AddSeconds(1)));
			Assert.True(chests[0].TimeToOpen(rules, player, now) <= TimeSpan.FromHours(3));
			// Gold has not started, so its full 8 hours remain.
			Assert.Equal(TimeSpan.FromHours(8), chests[1].TimeToOpen(rules, player, now));
			Assert.True(new ChestSlot() { Rarity = (int)ChestRarity.Free }.IsUnlocked(rules, player, now));
			// Slots 0 and 1 hold chests, and the other two are empty.
			Assert.Equal(2, player.EmptyChestSlots());
		}

		[Fact]
		public void TodaysLoginEntryIsTheDailyBonusDatedToday() {
			var now = new DateTime(2024, 5, 2, 10, 0, 0, DateTimeKind.Utc);
			player.Inbox.Entries.Add(new PlayerInboxEntry() { id = "yesterday", Type = InboxEntryType.DailyLoginBonus, Date = now.AddDays(-1) });
			player.Inbox.Entries.Add(new PlayerInboxEntry() { id = "message", Type = InboxEntryType.ClanMessage, Date = now });
			// Neither counts: one is yesterday's bonus, and the other is not a bonus.
			Assert.Null(player.Inbox.GetLoginEntryToday(now));

			// An entry dated at midnight today counts for a time of 10:00 on the same day.
			player.Inbox.Entries.Add(new PlayerInboxEntry() { id = "today", Type = InboxEntryType.DailyLoginBonus, Date = now.Date });
			Assert.Equal("today", player.Inbox.GetLoginEntryToday(now).id);
		}

		[Fact]
		public void RunesUnlockAndLevelWithRunePointsOnceTheirRankIsOpen() {
			var battle = Rules.Battle();
			player.Season.RunePoints = 400;
			// 400 points are not enough while HighestTier 0 keeps the rank locked.
			Assert.False(player.UpgradeRune(rules, battle, 2).Succeeded);

			player.PlayerProgress.HighestTier = 1;
			// The first upgrade unlocks the rune at level 0.
			Assert.True(player.UpgradeRune(rules, battle, 2).Succeeded);
			Assert.Equal(0, player.GetRuneLevel(2));
			Assert.True(player.UpgradeRune(rules, battle, 2).Succeeded);
			Assert.True(player.UpgradeRune(rules, battle, 2).Succeeded);
			Assert.Equal(2, player.GetRuneLevel(2));
			// Three upgrades cost 350 points in all, since 400 becomes 50.
			Assert.Equal(50, player.Season.RunePoints);
			// Level 2 is the top, so no further upgrade is offered.
			Assert.False(player.IsRuneUpgradeable(rules, battle, 2));

			// Clan runes grow through the clan, never through the player's own points.
			player.ClanID = "clan";
			Assert.False(player.UpgradeRune(rules, battle, 1).Succeeded);
			// -1 means the rune is not unlocked.
			Assert.Equal(-1, player.GetRuneLevel(1));
		}

		[Fact]
		public void RankAwardWaitsForEveryRuneOfTheRankAtTopLevel() {
			player.Season.Runes.Add(new RuneStat() { RuneId = 2, Level = 2 });
			player.Season.Runes.Add(new RuneStat() { RuneId = 3, Level = 1 });
			// Rune 3 is at level 1, one below the top, so the award waits.
			Assert.False(player.IsRuneRankAwardAvailable(rules, RuneRank.RankOne));
			player.Season.Runes[1].Level = 2;
			Assert.True(player.IsRuneRankAwardAvailable(rules, RuneRank.RankOne));
			player.Season.RankCompleteAwardCollected.Add(RuneRank.RankOne);
			// Once collected, the award is not offered again.
			Assert.False(player.IsRuneRankAwardAvailable(rules, RuneRank.RankOne));
		}

		[Fact]
		public void GemsHalveARuneCooldown() {
			var now = DateTime.UtcNow;
			player.PlayerProgress.Gems = 5;
			// Used 10 minutes ago, so rune 2 is still cooling down.
			player.Season.Runes.Add(new RuneStat() { RuneId = 2, LastUsed = now.AddMinutes(-10) });

			Assert.False(player.IsRuneReady(rules.GetRuneRule(2), 2, now));
			Assert.Equal(2, player.GetGemCostToBoostRuneCooldown(rules, 2, now));
			Assert.True(player.BoostRuneCooldown(rules, 2, now).Succeeded);
			// The 2 gems are taken: 5 becomes 3.
			Assert.Equal(3, player.PlayerProgress.Gems);
			Assert.Equal(TimeSpan.FromMinutes(5), player.GetRuneCooldownRemaining(rules.GetRuneRule(2), 2, now));
			// A second boost on the same cooldown is refused.
			Assert.False(player.BoostRuneCooldown(rules, 2, now).Succeeded);
		}
	}
}
