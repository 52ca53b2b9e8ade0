/*
 * Holds one player's saved state and the game rules applied to it. Methods read a MetaRuleset, or
 * the battle and server rulesets, to check and change that state: deck editing, free and champion
 * chest timers, card and rune upgrades, experience and tier progress, clan donation and invite
 * limits. Most changes go through the PlayerProgress and Season objects, so those must be set
 * before most methods are called. Upgrade methods return payloads that report success and what was
 * spent. When nothing changes they return the payload with Succeeded false. ToString serializes
 * the whole object to JSON with Json.NET.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Dalvodor.Siege.SharedDataDefinitions
{
	public class Player
	{
		public string id { get; set; }
		public string PublicProfileID { get; set; }
		public string ClanID { get; set; }
		public string ClanName { get; set; }
		public List<string> AssociatedDeviceHashes { get; set; }
		public Dictionary<string, DeviceAssociation> AssociatedDevices { get; set; }
		public string DisplayName { get; set; }
		public PlayerProgress PlayerProgress { get; set; }
		public PlayerStats Stats { get; set; }
		public PlayerInformation Info { get; set; }

		public PlayerStoreDealState StoreDealState { get; set; }
		public PlayerStoreHistory StoreHistory { get; set; }
		public OfferState OfferState { get; set; }

		public PlayerIdentities Identities { get; set; }
		public KingdomId CurrentKingdom { get; set; }

		/// <summary>
		/// Index into Decks of the deck in use; SwitchDeck keeps it in range.
		/// </summary>
		public int CurrentDeck { get; set; }
		public List<Deck> Decks { get; set; }
		public StoreContents StoreContents { get; set; }
		/// <summary>
		/// DateTime.MinValue means the free chest timer has never been started; ProcessFreeChests
		/// starts it on first use.
		/// </summary>
		public DateTime NextFreeChest { get; set; }
		/// <summary>
		/// Number of free chests waiting; the chest methods stop adding at 2.
		/// </summary>
		public int FreeChestCount { get; set; }
		public DateTime NextChampionChest { get; set; }
		public int ChampionChestCount { get; set; }
		/// <summary>
		/// Added to the base champion chest ID to get the chest's current rarity;
		/// UpgradeChampionChest raises it.
		/// </summary>
		public int ChampionChestRarityBump { get; set; }
		public int ChampionChestPoints { get; set; }

		public Tutorial currentActiveTutorial { get; set; }
		public int completedTutorialActions { get; set; }

		public DateTime banStartDate { get; set; }
		public int banDays { get; set; }

		public string PlayerIDHash { get; set; }
		public string dwtfi { get; set; }

		public PlayerInbox Inbox { get; set; }
		public DateTime NextDonationRequestTime { get; set; }
		public DateTime LastActionQueueCheckTime { get; set; }
		public DateTime LastClanChestOpenPeriod { get; set; }
		public DateTime ClanJoinDate { get; set; }

		public ChallengeState ChallengeState { get; set; }
		public ChallengeHistory ChallengeHistory { get; set; }

		public List<ChestReward> PendingDraftRewards { get; set; }

		public string iOSPushToken { get; set; }
		public string GcmRegistrationID { get; set; }

		public SeasonStats Season { get; set; }

		/// <summary>
		/// Json.NET runs this constructor before it assigns members, so these defaults remain only
		/// when the serialized data leaves the members out. A freshly constructed Player always
		/// gets them, because auto-properties start as null.
		/// </summary>
		public Player()
		{
			if(StoreContents == null)
			{
				StoreContents = new StoreContents();
			}
			if(Inbox == null)
			{
				Inbox = new PlayerInbox();
			}
			if(StoreDealState == null)
			{
				StoreDealState = new PlayerStoreDealState();
			}
			if(OfferState == null)
			{
				OfferState = new OfferState();
			}
			if(ChallengeState == null)
			{
				ChallengeState = new ChallengeState();
			}
			if(ChallengeHistory == null)
			{
				// The history's inner collections are created too, so entry counts and claimed
				// rewards can be used at once without null checks.
				ChallengeHistory = new ChallengeHistory()
				{
					ChallengeEntryCount = new Dictionary<string,int>(),
					ClaimedChallengeRewards = new List<string>(),
				};
			}
		}

		public bool SetPlayerName(string newName, out string errorText)
		{
			errorText = string.Empty;
			// The name is trimmed before it is checked, so " Bob " is stored as "Bob". A name made
			// only of spaces trims to empty and is rejected.
			string cleanName = newName.Trim();
			if(!IsNameValid(cleanName))
			{
				// The same error key is returned for a bad length and for a reserved name.
				errorText = "NameLengthIssue";
				return false;
			}
			DisplayName = cleanName;
			return true;
		}

		public static bool IsNameValid(string name)
		{
			// Valid names are 3 to 16 characters long. Both values that GetDisplayName and other
			// code treat as placeholders are refused.
			if(string.IsNullOrEmpty(name) || name.Length < 3 || name.Length > 16 || name == "NewPlayer" || name == "You")
			{
				return false;
			}
			return true;
		}

		public bool SwitchDeck(int newDeckIndex)
		{
			// The index must fall in 0..Decks.Count-1. Choosing the deck already in use also
			// returns false, so true means the selection changed.
			if(newDeckIndex < 0 || newDeckIndex > Decks.Count - 1)
			{
				return false;
			}

			if(newDeckIndex == CurrentDeck)
			{
				return false;
			}

			CurrentDeck = newDeckIndex;
			return true;
		}

		public bool CanCopyDeck(MetaRuleset metaRules, List<int> troopChoices, List<int> spellChoices)
		{
			// A deck needs exactly 4 troop cards and 8 spell cards.
			if(troopChoices.Count != 4 || spellChoices.Count != 8)
			{
				return false;
			}

			// Sorted copies put duplicates next to each other, so one comparison with the previous
			// entry finds them. For example, troops {5,2,5,9} sort to {2,5,5,9} and fail at index
			// 2.
			List<int> cleanTroops = troopChoices.OrderBy(x => x).ToList();
			List<int> cleanSpells = spellChoices.OrderBy(x => x).ToList();

			// Every troop must be playable under the current rules, owned by the player, and
			// unique.
			for(int i = 0; i < cleanTroops.Count; i++)
			{
				if(!metaRules.IsCardPlayable(cleanTroops[i]))
				{
					return false;
				}

				if(!HasCard(cleanTroops[i]))
				{
					return false;
				}

				if(i > 0 && cleanTroops[i - 1] == cleanTroops[i])
				{
					return false;
				}
			}

			for(int i = 0; i < cleanSpells.Count; i++)
			{
				if(!metaRules.IsCardPlayable(cleanSpells[i]))
				{
					return false;
				}

				if(!HasCard(cleanSpells[i]))
				{
					return false;
				}

				if(i > 0 && cleanSpells[i - 1] == cleanSpells[i])
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// The target slot is checked first, then the card lists. The deck keeps the caller's
		/// original order, not the sorted copies used for checking.
		/// </summary>
		public bool CopyDeck(MetaRuleset metaRules, int copyDeckIndex, List<int> troopChoices, List<int> spellChoices)
		{
			if(copyDeckIndex < 0 || copyDeckIndex > Decks.Count - 1)
			{
				return false;
			}

			if(!CanCopyDeck(metaRules, troopChoices, spellChoices))
			{
				return false;
			}

			Decks[copyDeckIndex].SpellCards = spellChoices.ToArray();
			Decks[copyDeckIndex].TroopCards = troopChoices.ToArray();
			return true;
		}

		/// <summary>
		/// Each unlock rule listed for the rank must pass, so the rules combine as AND. A rank with
		/// no rules passes unless it is the clan rank.
		/// </summary>
		public bool IsRuneRankUnlocked(MetaRuleset metaRules, RuneRank runeRank)
		{
			for(int i = 0; i < metaRules.SeasonRule.RuneRankUnlocks.Count; i++)
			{
				if(metaRules.SeasonRule.RuneRankUnlocks[i].Rank == runeRank)
				{
					switch(metaRules.SeasonRule.RuneRankUnlocks[i].Method)
					{
						case "Tier":
						// HighestTier is zero-based and Value is a displayed tier. A Value of 3
						// needs HighestTier of at least 2.
						if(PlayerProgress.HighestTier + 1 < metaRules.SeasonRule.RuneRankUnlocks[i].Value)
						{
							return false;
						}
						break;
						case "SpendRP":
						// RunePointsSpent grows only in UpgradeRune, so this rule tracks total
						// rune spending over the season.
						if(Season.RunePointsSpent < metaRules.SeasonRule.RuneRankUnlocks[i].Value)
						{
							return false;
						}
						break;
						case "DonateCard":
						if(Season.CardsDonated < metaRules.SeasonRule.RuneRankUnlocks[i].Value)
						{
							return false;
						}
						break;
						case "UnlockRank":
						// Value holds the required rank here. Every rune of that rank must be
						// unlocked, meaning it has a record with a level of 0 or more.
						RuneRank requiredRank = (RuneRank)metaRules.SeasonRule.RuneRankUnlocks[i].Value;
						for(int j = 0; j < metaRules.SeasonRule.RuneInfo.Length; j++)
						{
							if(metaRules.SeasonRule.RuneInfo[j].Rank == requiredRank)
							{
								if(!IsRuneUnlocked(metaRules.SeasonRule.RuneInfo[j].RuneId))
								{
									return false;
								}
							}
						}
						break;
						case "UpgradePreviousRankToLevel":
						// Checks the rank just below the one asked for. Each rune there must be
						// unlocked and at display level Value or higher, because the stored level
						// is Value-1 at that point.
						RuneRank checkRank = (RuneRank)((int)runeRank - 1);
						for(int j = 0; j < metaRules.SeasonRule.RuneInfo.Length; j++)
						{
							if(metaRules.SeasonRule.RuneInfo[j].Rank == checkRank)
							{
								if(!IsRuneUnlocked(metaRules.SeasonRule.RuneInfo[j].RuneId) ||
									GetRuneLevel(metaRules.SeasonRule.RuneInfo[j].RuneId) < metaRules.SeasonRule.RuneRankUnlocks[i].Value - 1)
								{
									return false;
								}
							}
						}
						break;
					}
				}
			}

			// Extra forcing for clans
			if(runeRank == RuneRank.Clan)
			{
				if(string.IsNullOrEmpty(ClanID))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Builds three decks, each a copy of the ruleset's starting hand. ToArray gives each deck
		/// its own arrays, so editing one deck leaves the others alone.
		/// </summary>
		private static List<Deck> StartingDeck(MetaRuleset rules)
		{
			var list = new List<Deck>();
			for(int i = 0; i < 3; i++)		// Just copying the Starting Deck for now
			{
				var deck = new Deck()
				{
					SpellCards = rules.StartingHand.SpellCards.ToArray(),
					TroopCards = rules.StartingHand.TroopCards.ToArray()
				};
				list.Add(deck);
			}
			return list;
		}

		/// <summary>
		/// Creates one progress entry for each starting card ID, at level 0 with quantity 0.
		/// </summary>
		private static List<Card> StartingCards(MetaRuleset rules)
		{
			var list = new List<Card>();
			for(int i = 0; i < rules.StartingHand.Cards.Count; i++)
			{
				var card = new Card()
				{
					CardId = rules.StartingHand.Cards[i],
					Level = 0,
					Quantity = 0
				};
				list.Add(card);
			}
			return list;
		}

		public int DisplayLevel()
		{
			// Levels and tiers are stored zero-based and shown one-based.
			return PlayerProgress.Level + 1;
		}

		public int CappedDisplayTier()
		{
			// Any stored tier above 8 is shown as 9.
			return Math.Min(PlayerProgress.Tier, 8) + 1;
		}

		public int DisplayTier()
		{
			return PlayerProgress.Tier + 1;
		}

		public void SetKingdom(KingdomId kingdomID)
		{
			CurrentKingdom = kingdomID;
		}

		public bool CheckFreeChests(MetaRuleset ruleset)
		{
			// Checks without changing anything. If two chests are already waiting it returns
			// false, and an unstarted timer counts as ready.
			if(FreeChestCount == 2)
			{
				return false;
			}
			if(NextFreeChest == DateTime.MinValue)
			{
				return true;
			}
			return DateTime.UtcNow > NextFreeChest;
		}

		/// <summary>
		/// Advances the free chest timer. The first call only starts the timer, one
		/// FreeChestMinutes period from now, and reports true.
		/// </summary>
		public bool ProcessFreeChests(MetaRuleset ruleset)
		{
			if(NextFreeChest == DateTime.MinValue)
			{
				NextFreeChest = DateTime.UtcNow + TimeSpan.FromMinutes(ruleset.ChestRewardRuleset.FreeChestMinutes);
				return true;
			}
			
			if(FreeChestCount == 2)
			{
				return false;
			}
			if(DateTime.UtcNow > NextFreeChest)
			{
				// A due timer adds one chest. When this makes the first waiting chest, the time
				// overrun since the due moment decides whether a second chest has also built up.
				FreeChestCount++;
				if(FreeChestCount == 1)
				{
					var offset = DateTime.UtcNow - NextFreeChest;
					if(offset > TimeSpan.FromMinutes(ruleset.ChestRewardRuleset.FreeChestMinutes))
					{
						FreeChestCount++;
					}
					else
					{
						// The overrun is carried into the next period. With 240-minute chests, due
						// at 10:00 and claimed at 11:00, the next is due at 14:00, four hours
						// after the first was due. When the count reaches 2, the timer is not
						// moved.
						NextFreeChest = DateTime.UtcNow + (TimeSpan.FromMinutes(ruleset.ChestRewardRuleset.FreeChestMinutes) - offset);
					}
				}
				return true;
			}
			return false;
		}

		public int CurrentChampionChestRarity(MetaRuleset rules)
		{
			// The ruleset's base champion chest ID, moved up by the number of rarity bumps earned.
			return rules.GetChestIDByName("Champion1") + ChampionChestRarityBump;
		}

		public bool StartUnlockChest(int chestSlot, MetaRuleset rules)
		{
			// A slot can start unlocking only if it holds a chest and no other chest is partway
			// through an unlock. A chest marked unlocking whose time has passed does not block.
			if(PlayerProgress.CurrentChests[chestSlot] == null)
			{
				return false;
			}

			for(int i = 0; i < PlayerProgress.CurrentChests.Length; i++)
			{
				if(i == chestSlot)
				{
					continue;
				}

				var chest = PlayerProgress.CurrentChests[i];
				if(chest != null && chest.IsUnlocking)
				{
					if(!chest.IsUnlocked(rules, this, DateTime.UtcNow))
					{
						return false;
					}
				}
			}

			var targetChest = PlayerProgress.CurrentChests[chestSlot];
            targetChest.IsUnlocking = true;
			// The open time is fixed now, from the chest definition that matches the chest's
			// Rarity value.
			PlayerProgress.CurrentChests[chestSlot].OpenTargetTime = DateTime.UtcNow + TimeSpan.FromSeconds(rules.GetChestById(targetChest.Rarity).SecondsToOpen);
			return true;
		}

		public override string ToString() {
			return JsonConvert.SerializeObject(this);
		}

		public Card GetCardById(int cardId, bool createNewProgress)
		{
			return PlayerProgress.GetCardById(cardId, createNewProgress);
		}

		public bool HasCard(int cardId)
		{
			return PlayerProgress.HasCard(cardId);
		}

		public int GetUniversalCardCount(Rarity rarity)
		{
			// Returns -1 for rarities that have no universal card. Otherwise it returns the stored
			// quantity, and the lookup creates the progress entry if it is missing.
			var progress = GetUniversalCardProgress(rarity);
			if(progress == null)
			{
				return -1;
			}

			return progress.Quantity;
		}

		public Card GetUniversalCardProgress(Rarity rarity)
		{
			// Each rarity maps to its own universal card ID. The true flag asks the lookup to
			// create an entry when the player has none.
			switch(rarity)
			{
				case Rarity.Common:
				return GetCardById((int)CardId.UniversalCommon, true);
				
				case Rarity.Uncommon:
				return GetCardById((int)CardId.UniversalUncommon, true);
				
				case Rarity.Titan:
				return GetCardById((int)CardId.UniversalTitan, true);
				
				case Rarity.Rare:
				return GetCardById((int)CardId.UniversalRare, true);
				
				case Rarity.Heroic:
				return GetCardById((int)CardId.UniversalHeroic, true);
			}
			return null;
		}

		public PlayerProfile GetPlayerProfile(MetaRuleset metaRules)
		{
			return new PlayerProfile(metaRules, this);
		}

		/// <summary>
		/// Grants 9999 copies of every playable card, adding any the player lacks. It then removes
		/// the player's cards that are no longer playable.
		/// </summary>
		public void AddAllMissingCards(MetaRuleset metaRules)
		{
			foreach(var cardRule in metaRules.Cards)
			{
				if(metaRules.IsCardPlayable(cardRule.CardId))
				{
					if(!PlayerProgress.HasCard(cardRule.CardId))
					{
						PlayerProgress.AddCard(cardRule.CardId);
					}
					var card = PlayerProgress.GetCardById(cardRule.CardId, false);
					card.Quantity += 9999;
					card.TotalReceived += 9999;
				}
			}

			// The loop runs backwards so that RemoveAt does not shift an unvisited card into an
			// index already passed.
			for(int i = PlayerProgress.Cards.Count - 1; i >= 0; i--)
			{
				if(!metaRules.IsCardPlayable(PlayerProgress.Cards[i].CardId))
				{
					PlayerProgress.Cards.RemoveAt(i);
				}
			}
		}

		public UpgradeCardPayload LevelUpCard(MetaRuleset ruleset, int cardId, bool useGems)
		{
			var payload = new UpgradeCardPayload()
			{
				Player = this,
				Succeeded = false,
				achievementPayloads = new List<AchievementReportPayload>()
			};

			if(!PlayerProgress.HasCard(cardId))
			{
				return payload;
			}

			var card = GetCardById(cardId, false);
			var currentLevel = card.DisplayLevel();

			// Display level 20 is the maximum, so a card there cannot be upgraded.
			if(currentLevel == 20)
			{
				return payload;
			}
			// newLevel is one above the card's display level. It indexes the level rules, the
			// per-rarity copy counts and the gold cost.
			var newLevel = currentLevel + 1;

			var cardRule = ruleset.GetCardRule(cardId);
			var levelRule = ruleset.CardLevelsRule[newLevel];
			var amountRequired = ruleset.CardLevelCounts[cardRule.Rarity][newLevel];
			var goldRequired = ruleset.GetNextCardUpgradeCost(cardId, newLevel);
			// Enough copies are required first. Gold is then used if there is enough; otherwise
			// gems are used only when the caller allows them.
			if(card.Quantity >= amountRequired)
			{
				if(PlayerProgress.Gold >= goldRequired)
				{
					PlayerProgress.Gold -= goldRequired;
					payload.goldSpent = goldRequired;
					payload.Succeeded = true;
				}
				else if(useGems)
				{
					// The gem price covers the upgrade. All current gold is also taken, and
					// goldSpent records the amount the player held.
					if(PlayerProgress.Gems >= ruleset.StoreRules.GemsRequiredForGoldBalance(goldRequired, PlayerProgress))
					{
						var gems = ruleset.StoreRules.GemsRequiredForGoldBalance(goldRequired, PlayerProgress);
						payload.gemsSpent = gems;
						payload.goldSpent = PlayerProgress.Gold;
						PlayerProgress.Gems -= ruleset.StoreRules.GemsRequiredForGoldBalance(goldRequired, PlayerProgress);
						PlayerProgress.Gold = 0;
						payload.Succeeded = true;
					}
				}

				if(payload.Succeeded)
				{
					// Copies, the card level and the season count change only after payment
					// succeeded.
					card.Quantity -= amountRequired;
					card.Level++;
					Season.CardsUpgraded++;
                    payload.PlayerLeveledUp = AddExperience(ruleset, levelRule.XPForUpgrade);
                    if (payload.PlayerLeveledUp)
                    {
                        // Only the level reached at the end of this experience gain is checked
                        // against the three level achievements.
                        switch (payload.Player.DisplayLevel())
                        {
                            case 4:
                                payload.achievementPayloads.Add(PlayerProgress.AddProgressToAchievement(this, ruleset, AchievementId.LevelA, 1));
                                break;
                            case 7:
                                payload.achievementPayloads.Add(PlayerProgress.AddProgressToAchievement(this, ruleset, AchievementId.LevelB, 1));
                                break;
                            case 10:
                                payload.achievementPayloads.Add(PlayerProgress.AddProgressToAchievement(this, ruleset, AchievementId.LevelC, 1));
                                break;
                        }
                    }

					payload.achievementPayloads.Add(PlayerProgress.AddProgressToAchievement(this, ruleset, AchievementId.UpgradeA, 1));
					payload.achievementPayloads.Add(PlayerProgress.AddProgressToAchievement(this, ruleset, AchievementId.UpgradeB, 1));
					payload.achievementPayloads.Add(PlayerProgress.AddProgressToAchievement(this, ruleset, AchievementId.UpgradeC, 1));
				}
			}
			return payload;
		}

		public bool AddExperience(MetaRuleset ruleset, int experience)
		{
			// No experience is added once the player reaches display level 20, stored as 19.
			if(DisplayLevel() >= 20)
			{
				return false;
			}

			var levelReached = PlayerProgress.Level;
			// Experience counts progress within the current level; CumulativeExperience counts all
			// experience earned.
			PlayerProgress.Experience += experience;
			PlayerProgress.CumulativeExperience += experience;

			while(PlayerProgress.Level < ruleset.CumulativeProgressionRules.Count)
			{
				// A level is gained only while the total is strictly above the current level's
				// threshold. With thresholds [100,250], requirements [100,150], Level 0 and 90
				// total experience, adding 50 gives 140: the player reaches Level 1 with 40 left,
				// and 140 does not pass 250.
				if(PlayerProgress.CumulativeExperience > ruleset.CumulativeProgressionRules[PlayerProgress.Level])
				{
					// Each level gained subtracts the requirement of the level it leaves.
					var xpRequired = ruleset.ProgressionRules[PlayerProgress.Level];
					PlayerProgress.Level++;
					PlayerProgress.Experience -= xpRequired;

					// The kingdom tied to the new level is recorded once, even if the same kingdom
					// is awarded at several levels.
					if(ruleset.KingdomAwards[PlayerProgress.Level] != KingdomId.None)
					{
						if(!PlayerProgress.AwardedKingdoms.Contains(ruleset.KingdomAwards[PlayerProgress.Level]))
						{
							PlayerProgress.AwardedKingdoms.Add(ruleset.KingdomAwards[PlayerProgress.Level]);
						}
					}
				}
				else
				{
					break;
				}
			}
			if(levelReached == PlayerProgress.Level)
			{
				return false;
			}

			return true;
		}

		public bool RemapExperience(MetaRuleset rules)
		{
			// Runs only for players whose cumulative total is still 0. Once a player has a
			// cumulative total, later calls do nothing.
			if(PlayerProgress.CumulativeExperience > 0)
			{
				return false;
			}

			// The total is rebuilt from the old per-level requirements plus progress in the
			// current level. With old rules [100,200], Level 2 and Experience 30, the total is
			// 330.
			for(var i = 0; i < PlayerProgress.Level; i++)
			{
				PlayerProgress.CumulativeExperience += rules.OldProgressionRules[i];
			}
			PlayerProgress.CumulativeExperience += PlayerProgress.Experience;

			PlayerProgress.Level = 0;
			// The level is then recounted from the new cumulative thresholds. With [100,250,450],
			// a total of 330 passes two thresholds, giving Level 2.
			for(var i = 0; i < rules.CumulativeProgressionRules.Count; i++)
			{
				if(PlayerProgress.CumulativeExperience > rules.CumulativeProgressionRules[i])
				{
					PlayerProgress.Level++;
				}
				else
				{
					break;
				}
			}

			// A count of 20 or more levels is cut back to 19, the highest stored level.
			if(PlayerProgress.Level > 19)
			{
				PlayerProgress.Level--;
			}
			// Remaining experience is the amount above the threshold of the level below. In the
			// example, 330-250 leaves 80.
			PlayerProgress.Experience = PlayerProgress.CumulativeExperience - rules.CumulativeProgressionRules[PlayerProgress.Level - 1];
			return true;
		}

		public bool IsRuneUpgradeable(MetaRuleset ruleset, BattleRuleset battleRules, int runeId)
		{
			// A rune with no record would be bought at level 0. A recorded rune would move to its
			// level plus one, which is also 0 for a locked record at -1.
			var newLevel = 0;
			var foundRune = Season.Runes.Find(check => check.RuneId == runeId);
			if(foundRune != null)
			{
				newLevel = foundRune.Level + 1;
			}

			if(newLevel >= battleRules.MatchRuleset.RuneLevels)
			{
				return false;
			}

			SeasonRuneInfo runeInfo = null;
			for(int i = 0; i < ruleset.SeasonRule.RuneInfo.Length; i++)
			{
				if(ruleset.SeasonRule.RuneInfo[i].RuneId == runeId)
				{
					runeInfo = ruleset.SeasonRule.RuneInfo[i];
					break;
				}
			}

			if(runeInfo == null)
			{
				return false;
			}

			// Clan runes are refused here whatever the points balance.
			if(runeInfo.Rank == RuneRank.Clan)
			{
				return false;
			}

			// Cost is indexed by the target level, so Cost[0] is the purchase price.
			if(Season.RunePoints < runeInfo.Cost[newLevel])
			{
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Checks the same conditions as IsRuneUpgradeable and also requires the rune's rank to be
		/// unlocked. It then spends the points.
		/// </summary>
		public UpgradeRunePayload UpgradeRune(MetaRuleset ruleset, BattleRuleset battleRules, int runeId)
		{
			var payload = new UpgradeRunePayload()
			{
				Player = this
			};

			var newLevel = 0;
			var foundRune = Season.Runes.Find(check => check.RuneId == runeId);
			if(foundRune != null)
			{
				newLevel = foundRune.Level + 1;
			}

			if(newLevel >= battleRules.MatchRuleset.RuneLevels)
			{
				return payload;
			}

			SeasonRuneInfo runeInfo = null;
			for(int i = 0; i < ruleset.SeasonRule.RuneInfo.Length; i++)
			{
				if(ruleset.SeasonRule.RuneInfo[i].RuneId == runeId)
				{
					runeInfo = ruleset.SeasonRule.RuneInfo[i];
					break;
				}
			}

			if(runeInfo == null)
			{
				return payload;
			}

			if(!IsRuneRankUnlocked(ruleset, runeInfo.Rank))
			{
				return payload;
			}

			// Clan runes can never be bought or upgraded here. This check comes after the
			// rank-unlock check, so either failure returns the same unsucceeded payload.
			if(runeInfo.Rank == RuneRank.Clan)
			{
				return payload;
			}

			if(Season.RunePoints < runeInfo.Cost[newLevel])
			{
				return payload;
			}

			Season.RunePoints -= runeInfo.Cost[newLevel];
			payload.runePointsSpent = runeInfo.Cost[newLevel];
			// Total spending is tracked separately because the SpendRP unlock rule in
			// IsRuneRankUnlocked reads it.
			Season.RunePointsSpent += runeInfo.Cost[newLevel];
			if(foundRune == null)
			{
				// A first purchase adds a record at level 0. An existing record, including one at
				// -1, is moved to the new level.
				Season.Runes.Add(new RuneStat(){RuneId = runeId, Level = 0});
			}
			else
			{
				foundRune.Level = newLevel;
			}
			
			payload.Succeeded = true;
			return payload;
		}

		/// <summary>
		/// A boost is allowed once per rune record, only for unlocked runes. It takes the gem price
		/// at the moment given by now; if the cooldown has already run out, that price is 0 gems.
		/// </summary>
		public BoostRuneCooldownPayload BoostRuneCooldown(MetaRuleset ruleset, int runeId, DateTime now)
		{
			var payload = new BoostRuneCooldownPayload()
			{
				Player = this
			};

			var runeStat = Season.Runes.Find(check => check.RuneId == runeId);
			if(runeStat == null)
			{
				return payload;
			}

			if(runeStat.CooldownBoosted)
			{
				return payload;
			}

			if(runeStat.Level < 0)
			{
				return payload;
			}
			var gemCost = GetGemCostToBoostRuneCooldown(ruleset, runeId, now);

			if(PlayerProgress.Gems < gemCost)
			{
				return payload;
			}
			PlayerProgress.Gems -= gemCost;
			payload.gemsSpent = gemCost;
			runeStat.CooldownBoosted = true;

			payload.Succeeded = true;
			return payload;
		}

		public int GetGemCostToBoostRuneCooldown(MetaRuleset ruleset, int runeId, DateTime now)
		{
			// -1 means no price exists: no record, already boosted, or still locked.
			var runeStat = Season.Runes.Find(check => check.RuneId == runeId);
			if(runeStat == null)
			{
				return -1;
			}

			if(runeStat.CooldownBoosted)
			{
				return -1;
			}

			if(runeStat.Level < 0)
			{
				return -1;
			}

			var timeRemaining = GetRuneCooldownRemaining(ruleset.GetRuneRule(runeId), runeId, now);
			// Each started block of RuneCooldownMinutesPerGem minutes costs one gem. With 25
			// minutes left and 10 minutes per gem, 2.5 rounds up to 3 gems.
			var gemCost = Math.Ceiling(timeRemaining.TotalMinutes / ruleset.RuneCooldownMinutesPerGem);
			return (int)gemCost;
		}

		public bool IsRuneUnlocked(int runeId)
		{
			// The first record with the ID decides; a level below 0 means the rune is still
			// locked.
			for(int i = 0; i < Season.Runes.Count; i++)
			{
				if(Season.Runes[i].RuneId == runeId)
				{
					if(Season.Runes[i].Level >= 0)
					{
						return true;
					}
					return false;
				}
			}
			return false;
		}

		public bool IsRuneReady(MetaRuneRule runeRule, int runeId, DateTime now)
		{
			if(!IsRuneUnlocked(runeId))
			{
				return false;
			}

			if(GetRuneCooldownRemaining(runeRule, runeId, now) > TimeSpan.Zero)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// -1 when the player has no record, so GetRuneDisplayLevel returns 0 for that rune.
		/// </summary>
		public int GetRuneLevel(int runeId)
		{
			for(int i = 0; i < Season.Runes.Count; i++)
			{
				if(Season.Runes[i].RuneId == runeId)
				{
					return Season.Runes[i].Level;
				}
			}
			return -1;
		}

		public int GetRuneDisplayLevel(int runeId)
		{
			return GetRuneLevel(runeId) + 1;
		}

		public TimeSpan GetRuneCooldownRemaining(MetaRuneRule runeRule, int runeId, DateTime now)
		{
			for(int i = 0; i < Season.Runes.Count; i++)
			{
				if(Season.Runes[i].RuneId == runeId)
				{
					// Time since the rune was last used, measured against the caller's clock
					// rather than the system clock.
					var offset = now - Season.Runes[i].LastUsed;
					var runeCool = runeRule.CooldownMinutes;
					if(Season.Runes[i].CooldownBoosted)
					{
						// A boosted rune uses half the rule's cooldown. With 60 minutes boosted to
						// 30 and used 10 minutes ago, 20 minutes remain.
						runeCool /= 2;
					}
					if(offset.TotalMinutes > runeCool)
					{
						return TimeSpan.Zero;
					}
					return TimeSpan.FromMinutes(runeCool) - offset;
				}
			}
			// A rune with no record has no cooldown.
			return TimeSpan.Zero;
		}

		public bool IsRuneRankAwardAvailable(MetaRuleset ruleset, RuneRank runeRank)
		{
			// Each rank's completion award can be collected only once a season.
			var awardAlreadyCollected = Season.RankCompleteAwardCollected.Contains(runeRank);
			if(awardAlreadyCollected)
			{
				return false;
			}

			for(int i = 0; i < ruleset.SeasonRule.RuneInfo.Length; i++)
			{
				var runeInfo = ruleset.SeasonRule.RuneInfo[i];
				if(runeInfo.Rank == runeRank)
				{
					var runeDisplayLevel = GetRuneDisplayLevel(runeInfo.RuneId);
					// Every rune of the rank must be at the display level equal to its cost count,
					// which means all upgrade steps are bought. A rank with no runes counts as
					// complete.
					if(runeDisplayLevel != runeInfo.Cost.Length)
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Lists, for each card this player owns, how much the other player's quantity differs when
		/// it is not equal. Going from 3 to 7 gives +4. Cards held only by the other player are not
		/// listed.
		/// </summary>
		public List<Card> GetCardDiff(Player newPlayer)
		{
			var diffCards = new List<Card>();

			foreach(var card in PlayerProgress.Cards)
			{
				var newCard = new Card();
				var oldCard = newPlayer.GetCardById(card.CardId, false);
				if(oldCard.Quantity != card.Quantity)
				{
					newCard.CardId = card.CardId;
					newCard.Quantity = oldCard.Quantity - card.Quantity;
					diffCards.Add(newCard);
				}
			}

			return diffCards;
		}

		public bool AddVictoryPoints(MetaRuleset ruleset, ServerRuleset sRules, int points)
		{
			// Victory points never go below 0. The tier is then recalculated from the new total.
			PlayerProgress.VictoryPoints += points;
			if(PlayerProgress.VictoryPoints < 0)
			{
				PlayerProgress.VictoryPoints = 0;
			}

			var previousTier = PlayerProgress.Tier;
			PlayerProgress.Tier = PlayerProgress.CalculateNewTier(ruleset);
			if(PlayerProgress.Tier > PlayerProgress.HighestTier)
			{
				PlayerProgress.HighestTier = PlayerProgress.Tier;
				// JustReachedTier is only set here, when a new all-time high tier is reached.
				PlayerProgress.JustReachedTier = true;
			}
			if(Stats.HighestVictoryPoints < PlayerProgress.VictoryPoints)
			{
				Stats.HighestVictoryPoints = PlayerProgress.VictoryPoints;
			}

			// True whenever the tier changed, whether up or down.
			var tierIncreased = previousTier != PlayerProgress.Tier;

			if(PlayerProgress.CurrentSeasonBestTier < PlayerProgress.Tier)
			{
				PlayerProgress.CurrentSeasonBestTier = PlayerProgress.Tier;
			}

			if(Stats.BestTier < PlayerProgress.Tier)
			{
				Stats.BestTier = PlayerProgress.Tier;
			}
			return tierIncreased;
		}

		public void UpgradeChampionChest(MetaRuleset rules)
		{
			// If a champion chest is already waiting, its rarity is raised while
			// ChampionUpgradePointsRequired still has an entry for the current bump, and the
			// points are reset.
			if(ChampionChestCount > 0)
			{
				if(rules.ChestRewardRuleset.ChampionUpgradePointsRequired.Count > ChampionChestRarityBump)
				{
					ChampionChestPoints = 0;
					ChampionChestRarityBump++;
				}
			}
			else
			{
				// With no chest waiting, one is granted. The timer overrun either adds a second
				// chest or is carried into the next due time, as in ProcessFreeChests.
				ChampionChestCount++;
				var offset = DateTime.UtcNow - NextChampionChest;
				if(offset > TimeSpan.FromMinutes(rules.ChestRewardRuleset.ChampionChestMinutes))
				{
					ChampionChestCount++;
				}
				else
				{
					NextChampionChest = DateTime.UtcNow + (TimeSpan.FromMinutes(rules.ChestRewardRuleset.ChampionChestMinutes) - offset);
				}
			}
		}

		/// <summary>
		/// Removes the player's cards whose tier is above the player's current tier. It creates any
		/// missing cards at or below that tier, then sets them to the player's level, capped at 19,
		/// with no copies.
		/// </summary>
		private void AdjustCardsForLevel(MetaRuleset rules)
		{
			foreach(var card in rules.Cards)
			{
				if(card.AvailableTier > PlayerProgress.Tier)
				{
					var playerCard = PlayerProgress.GetCardById(card.CardId, false);
					if(playerCard == null)
					{
						continue;
					}
					PlayerProgress.Cards.Remove(playerCard);
				}
				else
				{
					var playerCard = PlayerProgress.GetCardById(card.CardId, true);
					playerCard.Level = Math.Min(PlayerProgress.Level, 19);
					playerCard.Quantity = 0;
				}
			}
		}

		private int GetExpForLevel(MetaRuleset rules, int level)
		{
			// Gives 20 experience less than the requirement for the given level.
			return rules.ProgressionRules[level] - 20;
		}

		private int GetDebugVPsForTier(int tier)
		{
			// A fixed table of victory points for tiers 1 to 18; any other tier gives 1.
			switch(tier)
			{
				case 1:
				return 0;
				case 2:
				return 199;
				case 3:
				return 299;
				case 4:
				return 399;
				case 5:
				return 499;
				case 6:
				return 599;
				case 7:
				return 699;
				case 8:
				return 799;
				case 9:
				return 999;
				case 10:
				return 1099;
				case 11:
				return 1199;
				case 12:
				return 1499;
				case 13:
				return 1999;
				case 14:
				return 2499;
				case 15:
				return 2999;
				case 16:
				return 3999;
				case 17:
				return 4999;
				case 18:
				return 5000;
			}
			return 1;
		}

		public int EmptyChestSlots()
		{
			int count = 0;
			// An empty chest slot is stored as null.
			foreach(var chestSlot in PlayerProgress.CurrentChests)
			{
				if(chestSlot == null)
				{
					count++;
				}
			}
			return count;
		}

		public bool CanDonateCard(MetaRuleset rules, Rarity cardRarity)
		{
			int reward = 0;

			// Each rarity has its own gold reward for donating. Rarities not listed cannot be
			// donated.
			switch (cardRarity)
			{
				case Rarity.Common:
				reward = rules.clanRuleset.commonCardDonationGoldReward;
				break;
				case Rarity.Uncommon:
				reward = rules.clanRuleset.uncommonCardDonationGoldReward;
				break;
				case Rarity.Titan:
				reward = rules.clanRuleset.titanCardDonationGoldReward;
				break;
				case Rarity.Rare:
				reward = rules.clanRuleset.rareCardDonationGoldReward;
				break;
				case Rarity.Heroic:
				reward = rules.clanRuleset.heroicCardDonationGoldReward;
				break;
				default:
				return false;
			}

			// The donation is allowed only if today's donation gold plus this reward stays within
			// the limit for the player's zero-based tier.
			return Stats.DonationGoldEarnedToday + reward <= rules.clanRuleset.donationLimitByTier[PlayerProgress.Tier];
		}

		public int GetMaximumCraftableCardCount(MetaRuleset rules, int cardId)
		{
			var cardRule = rules.GetCardRule(cardId);
			var card = GetCardById(cardId, false);
			// A card the player does not have counts as level 0 with no copies.
			int cardLevel = card == null ? 0 : card.Level;
			int currentPossessed = card == null ? 0 : card.Quantity;

			int levelUpMax = PlayerProgress.Level;
			int maxCardsRequrired = 0;
			// Adds the copy counts for each upgrade from the card's level up to the player's
			// level. With card Level 2 and player Level 4, it adds counts[5] and counts[4];
			// indexes past the table are skipped.
			for(int i = levelUpMax; i > cardLevel; i--)
			{
				if(i + 1 < rules.CardLevelCounts[cardRule.Rarity].Count)
				{
					maxCardsRequrired += rules.CardLevelCounts[cardRule.Rarity][i + 1];
				}
			}
			// Copies already held are subtracted, and the result is never below 0.
			maxCardsRequrired -= currentPossessed;
			if(maxCardsRequrired < 0)
			{
				return 0;
			}
			return maxCardsRequrired;
		}

		public string GetDisplayName()
		{
			// The placeholder name is replaced by the localized "YOU" string.
			if(DisplayName == "NewPlayer")
			{
				return I2.Loc.ScriptLocalization.Get("YOU");
			}
			return DisplayName;
		}

		public bool CanInviteToClan(string inviteeID, Clan clan, MetaRuleset rules)
		{
			if(clan == null)
			{
				return false;
			}

			// The inviter must be a member, the clan must have room, and the invitee must be
			// neither a member nor already invited. The inviter must also hold one of the three
			// ranks listed.
			if(!clan.Members.ContainsKey(PublicProfileID))
			{
				return false;
			}

			if(clan.MemberCount >= rules.clanRuleset.maxMembers)
			{
				return false;
			}

			if(clan.Members.ContainsKey(inviteeID))
			{
				return false;
			}

			if(clan.InvitedPlayers.Contains(inviteeID))
			{
				return false;
			}

			var rank = clan.Members[PublicProfileID];
			if(rank != ClanRank.Leader && rank != ClanRank.Moderator && rank != ClanRank.Veteran)
			{
				return false;
			}

			return true;
		}
	}
}
