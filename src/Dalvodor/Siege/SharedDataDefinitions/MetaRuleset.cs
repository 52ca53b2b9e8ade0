using System.Collections.Generic;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    /// <summary>
    /// The rules of the game around the battles: cards to collect, levels, chests, store, season,
    /// clans. It reads the same rules JSON as Ruleset and BattleRuleset; keys it does not know are
    /// skipped.
    /// </summary>
    public class MetaRuleset
    {
        public MetaRuleset() { }

        public string RulesetVersion { get; set; }
        public List<MetaCardRule> Cards { get; set; }

        /// <summary>
        /// XP needed inside each 0-based level; CumulativeProgressionRules holds the running totals
        /// and OldProgressionRules the per-level table that RemapExperience converts from.
        /// </summary>
        public List<int> ProgressionRules { get; set; }
        public List<int> OldProgressionRules { get; set; }
        public List<int> CumulativeProgressionRules { get; set; }
        public List<KingdomId> KingdomAwards { get; set; }
        /// <summary>
        /// Victory points at which each 0-based tier starts.
        /// </summary>
        public List<int> TierRules { get; set; }

        public Dictionary<Rarity, List<int>> CardLevelCounts { get; set; }
        public List<CardLevelRule> CardLevelsRule { get; set; }
        public StoreRule StoreRules { get; set; }
        public ChestRewardRuleset ChestRewardRuleset { get; set; }
        public StartingDeckRules StartingHand { get; set; }
        public SeasonRule SeasonRule { get; set; }
        public List<MetaRuneRule> RuneRules { get; set; }
        public CraftingRules CraftingRules { get; set; }
        public ClanRuleset clanRuleset { get; set; }
        public List<AchievementRule> AchievementRules { get; set; }
        public List<LoginDayReward> ConsecutiveLoginDayRewards { get; set; }
        public double RuneCooldownMinutesPerGem { get; set; }
        public int RuneUnlockLevel { get; set; }

        /// <summary>
        /// Null when no card has this id.
        /// </summary>
        public MetaCardRule GetCardRule(int cardId)
        {
            return Cards.Find(rule => rule.CardId == cardId);
        }

        /// <summary>
        /// Only troops and spells go into decks; universal and unplayable cards, and unknown ids,
        /// do not.
        /// </summary>
        public bool IsCardPlayable(int cardId)
        {
            var rule = GetCardRule(cardId);
            return rule != null && (rule.CardType == CardType.Troop || rule.CardType == CardType.Spell);
        }

        /// <summary>
        /// nextCardLevel is the display level the card goes to; -1 when the table has no such
        /// level. The cost is the same for every card.
        /// </summary>
        public int GetNextCardUpgradeCost(int cardId, int nextCardLevel)
        {
            if (nextCardLevel < CardLevelsRule.Count)
            {
                return CardLevelsRule[nextCardLevel].UpgradeGoldCost;
            }
            return -1;
        }

        public ChestContentsRarityRule GetChestById(int chestId)
        {
            foreach (var chest in ChestRewardRuleset.ChestRewards.Values)
            {
                if (chest.ChestId == chestId)
                {
                    return chest;
                }
            }
            return null;
        }

        /// <summary>
        /// -1 when no chest has that name.
        /// </summary>
        public int GetChestIDByName(string chestName)
        {
            foreach (var chest in ChestRewardRuleset.ChestRewards.Values)
            {
                if (chest.ChestName == chestName)
                {
                    return chest.ChestId;
                }
            }
            return -1;
        }

        public MetaRuneRule GetRuneRule(int runeId)
        {
            return RuneRules.Find(rule => rule.RuneId == runeId);
        }

        public AchievementRule GetAchievementRule(AchievementId id)
        {
            return AchievementRules.Find(rule => rule.Id == id);
        }
    }

    /// <summary>
    /// The server's own rules; the client only passes them on.
    /// </summary>
    public class ServerRuleset
    {
        public ServerRuleset() { }
    }
}
