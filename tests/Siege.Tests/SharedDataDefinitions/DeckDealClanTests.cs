/*
 * Unit tests of the shared rules, run with no server: deck swaps and copies, the order and choice
 * of daily deals, donation limits, clan invites, and the clan chest level. xUnit makes a new
 * instance for each test, so every test gets a fresh MetaRuleset from Rules.Meta and a new player
 * built from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalvodor.Siege.SharedDataDefinitions;
using Xunit;

namespace Siege.Tests.SharedDataDefinitions
{
	public class DeckDealClanTests
	{
		readonly MetaRuleset rules = Rules.Meta();
		readonly Player player;

		public DeckDealClanTests() { player = Rules.NewPlayer(rules); }

		[Fact]
		public void DeckSwapsRefuseCardsAlreadyInTheDeck() {
			var deck = player.Decks[0];
			// The starting deck averages 3 mana under the battle rules.
			Assert.Equal(3f, deck.AverageMana(Rules.Battle()));

			// ArcaneAegis is already in the deck, so swapping it in fails. Enrage fails at index
			// 8, past the eight spell slots, and succeeds at index 0.
			Assert.False(deck.SwapCardForCard((int)CardId.ArcaneAegis, 0));
			Assert.False(deck.SwapCardForCard((int)CardId.Enrage, 8));
			Assert.True(deck.SwapCardForCard((int)CardId.Enrage, 0));
			Assert.True(deck.ContainsCard((int)CardId.Enrage, CardType.Spell));
			// Archer is already a troop in the deck, while Ninja is not.
			Assert.False(deck.SwapTroop((int)CardId.Archer, 0));
			Assert.True(deck.SwapTroop((int)CardId.Ninja, 0));
			// ContainsCard checks by card type, so a troop swap never shows up as a spell.
			Assert.False(deck.ContainsCard((int)CardId.Ninja, CardType.Spell));
		}

		[Fact]
		public void ACopiedDeckNeedsFourOwnedTroopsAndEightOwnedSpellsWithoutRepeats() {
			var troops = rules.StartingHand.TroopCards;
			var spells = rules.StartingHand.SpellCards;
			Assert.True(player.CopyDeck(rules, 1, troops, spells));

			// Each of these is refused: only three troops, a repeated card 1, Ninja that is not
			// owned, and UniversalCommon even once owned.
			Assert.False(player.CanCopyDeck(rules, troops.Take(3).ToList(), spells));
			Assert.False(player.CanCopyDeck(rules, new List<int> { 1, 1, 3, 7 }, spells));
			Assert.False(player.CanCopyDeck(rules, new List<int> { 1, 3, 7, (int)CardId.Ninja }, spells));
			player.PlayerProgress.AddCard((int)CardId.UniversalCommon);
			Assert.False(player.CanCopyDeck(rules, new List<int> { 1, 3, 7, (int)CardId.UniversalCommon }, spells));
			// Deck index 3 is refused even with the starting hand.
			Assert.False(player.CopyDeck(rules, 3, troops, spells));
			Assert.True(player.SwitchDeck(1));
			// Switching to the deck that is already current returns false.
			Assert.False(player.SwitchDeck(1));
		}

		[Fact]
		public void DealsSortByWeightAndASpecialDealSortsLast() {
			var deals = new List<DailyDealRule> { new DailyDealRule() { Weight = 10 }, new DailyDealRule() { Weight = 50 }, new DailyDealRule() { Weight = 30 } };
			// Sort puts the highest weight first.
			deals.Sort();
			Assert.Equal(new[] { 50, 30, 10 }, deals.Select(d => d.Weight));

			var special = new DailyDealRule() { Weight = 100, SpecialDeal = true };
			// A special deal compares as greater than any normal deal whatever its weight, and any
			// deal compares as greater than null.
			Assert.Equal(1, special.CompareTo(deals[2]));
			Assert.Equal(1, deals[0].CompareTo(null));
			deals.Insert(0, special);
			deals.Add(new DailyDealRule() { Weight = 5, SpecialDeal = true });
			deals.Sort();
			// Normal deals come first by weight, then the special deals, also by weight: 100
			// before 5.
			Assert.Equal(new[] { 50, 30, 10, 100, 5 }, deals.Select(d => d.Weight));
			Assert.Equal(0, special.CompareTo(special));
		}

		[Fact]
		public void ASlotOnlyOffersDealsForThePlayersLevel() {
			var young = new DailyDealRule() { Type = DailyDealType.Gold, MinLevel = 0, MaxLevel = 2, Weight = 50 };
			var old = new DailyDealRule() { Type = DailyDealType.Gems, MinLevel = 3, MaxLevel = 10, Weight = 50 };
			var cardOfDay = new DailyDealRule() { Type = DailyDealType.CardOfTheDay, DealCardRarity = Rarity.Rare, MinLevel = 20, MaxLevel = 20 };
			var slot = new DailyDealSlotRule() { PossibleDailyDeals = new List<DailyDealRule> { young, old, cardOfDay } };

			// Level 5 fits only old, whose range is 3 to 10. young ends at 2, and cardOfDay needs
			// 20.
			player.PlayerProgress.Level = 5;
			// Repeated twenty times, so a choice that varied between calls would show up.
			for (int i = 0; i < 20; i++) {
				Assert.Same(old, slot.GetDailyDeal(player));
			}
			Assert.Same(cardOfDay, slot.GetCardOfTheDayDeal(new MetaCardRule() { Rarity = Rarity.Rare }));
			// Swordsman's rarity does not match the Rare card-of-the-day deal, so no deal is
			// returned.
			Assert.Null(slot.GetCardOfTheDayDeal(rules.GetCardRule((int)CardId.Swordsman)));
		}

		[Fact]
		public void DonationsStayWithinTheTiersDailyGoldLimit() {
			Assert.True(player.CanDonateCard(rules, Rarity.Common));
			Assert.False(player.CanDonateCard(rules, Rarity.Heroic));
			Assert.False(player.CanDonateCard(rules, Rarity.MAX));
			// 16 gold earned today blocks a Common donation at the starting tier, yet at tier 3 a
			// Rare donation is allowed.
			player.Stats.DonationGoldEarnedToday = 16;
			Assert.False(player.CanDonateCard(rules, Rarity.Common));
			player.PlayerProgress.Tier = 3;
			Assert.True(player.CanDonateCard(rules, Rarity.Rare));
		}

		[Fact]
		public void OnlyLeadersModeratorsAndVeteransInvite() {
			player.PublicProfileID = "me";
			var clan = new Clan();
			clan.Members["me"] = ClanRank.Leader;
			clan.Members["friend"] = ClanRank.Member;

			// A leader may invite a stranger, but not a member or a player already invited. After
			// dropping to Member, the player may invite no one.
			Assert.True(player.CanInviteToClan("new", clan, rules));
			Assert.False(player.CanInviteToClan("friend", clan, rules));
			clan.InvitedPlayers.Add("new");
			Assert.False(player.CanInviteToClan("new", clan, rules));
			clan.Members["me"] = ClanRank.Member;
			Assert.False(player.CanInviteToClan("other", clan, rules));
		}

		[Fact]
		public void ClanChestLevelFollowsTheMembersShields() {
			var clan = new Clan() { ChestEndTime = new DateTime(2024, 1, 8) };
			clan.ClanChestProgress["a"] = 20;
			clan.ClanChestProgress["b"] = 15;

			// 20 plus 15 gives 35 shields, which is level 1.
			Assert.Equal(1, clan.ClanChestLevel(rules.clanRuleset));
			// At level 1 the chest is ready only after ChestEndTime, one day later here.
			Assert.False(clan.IsClanChestReady(rules.clanRuleset, new DateTime(2024, 1, 7)));
			Assert.True(clan.IsClanChestReady(rules.clanRuleset, new DateTime(2024, 1, 9)));
			clan.ClanChestProgress["b"] = 80;
			// With 100 shields in all, the chest is ready even before the end time.
			Assert.True(clan.IsClanChestReady(rules.clanRuleset, new DateTime(2024, 1, 7)));
			clan.ClanChestProgress.Clear();
			// With no progress at all, the level is -1 and the chest is never ready, even after
			// the end time.
			Assert.Equal(-1, clan.ClanChestLevel(rules.clanRuleset));
			Assert.False(clan.IsClanChestReady(rules.clanRuleset, new DateTime(2024, 1, 9)));
		}
	}
}
