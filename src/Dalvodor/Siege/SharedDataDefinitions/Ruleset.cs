/*
 * Holds the game's rule data (cards, units, kingdoms, chests, progression, card levels, profiles
 * and achievements), serialized to JSON with Newtonsoft. The card, unit and kingdom lookups create
 * and store a blank rule when none matches, so the lists grow on lookup. FillOutRuleStats and
 * CollapseRuleStats convert stat lists between a single shared value and fifteen per-level copies;
 * collapsing after filling restores the single-value form.
 */
using System.Collections.Generic;
using Dalvodor.Siege.Game;
using Newtonsoft.Json;
using System;


namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class Ruleset
    {
        /// <summary>
        /// Only the listed collections and the chest rotation and rewards are created here; other
        /// lists such as ProgressionRules and CardLevelsRule stay null until assigned.
        /// </summary>
        public Ruleset()
        {
            Cards = new List<CardRule>();
            Units = new List<UnitRule>();
            Kingdoms = new List<KingdomRule>();
            MatchRuleset = new MatchRuleset();
            ChestRewardRuleset = new ChestRewardRuleset();
            ChestRewardRuleset.ChestRotation = new List<ChestRarity>();
            ChestRewardRuleset.ChestRewards = new Dictionary<ChestRarity, ChestContentsRarityRule>();
            TrainerProfiles = new List<PlayerProfile>();
            TutorialProfiles = new List<PlayerProfile>();
            AchievementRules = new List<AchievementRule>();
        }

        public string id { get; set; }
        

        public List<int> ProgressionRules { get; set; }
        public List<KingdomId> KingdomAwards { get; set; }
        public List<int> TierRules { get; set; }
        public List<int> WonMatchGoldRewardByTier { get; set; }
        public int TierLossThreshold { get; set; }
        public string RulesetVersion { get; set; }

        public GameConfiguration RulesetConfiguration { get; set; }
        public List<CardRule> Cards { get; set; }
        public List<UnitRule> Units { get; set; }
        public List<KingdomRule> Kingdoms { get; set; }

        public MatchRuleset MatchRuleset { get; set; }

        public StoreRule StoreRules { get; set; }
        public ChestRewardRuleset ChestRewardRuleset { get; set; }

        public Dictionary<Rarity, List<int>> CardLevelCounts { get; set; }
        public List<CardLevelRule> CardLevelsRule { get; set; }

        public StartingDeckRules StartingHand { get; set; }
        public StartingDeckRules StartingTutorialHand { get; set; }
        public List<PlayerProfile> TrainerProfiles { get; set; }
        public List<PlayerProfile> TutorialProfiles { get; set; }
        public List<AchievementRule> AchievementRules { get; set; }

        /// <summary>
        /// The id is simply a copy of RulesetVersion, so it must be called after the version is
        /// set.
        /// </summary>
        public void SetId()
        {
            id = RulesetVersion;
        }

        /// <summary>
        /// Returns null for the sentinel ids MAX and None. Any other id without a rule gets a new
        /// rule with empty stats, appended to Cards so later calls return the same instance.
        /// </summary>
        public CardRule GetCardRule(CardId cardId)
        {
            if (cardId == CardId.MAX || cardId == CardId.None)
            {
                return null;
            }
            for (int i = 0; i < Cards.Count; i++)
            {
                if (Cards[i].CardId == cardId)
                {
                    return Cards[i];
                }
            }

            CardRule cardRule = new CardRule();
            cardRule.CardId = cardId;
            cardRule.Stats = new Dictionary<string, List<int>>();

            Cards.Add(cardRule);

            return cardRule;
        }

        /// <summary>
        /// Same find-or-create pattern as GetCardRule, over Units.
        /// </summary>
        public UnitRule GetUnitRule(UnitId unitId)
        {
            if (unitId == UnitId.MAX || unitId == UnitId.None)
            {
                return null;
            }
            for (int i = 0; i < Units.Count; i++)
            {
                if (Units[i].UnitId == unitId)
                {
                    return Units[i];
                }
            }

            UnitRule unitRule = new UnitRule();
            unitRule.UnitId = unitId;
            unitRule.Stats = new Dictionary<string, List<int>>();

            Units.Add(unitRule);

            return unitRule;
        }

        /// <summary>
        /// Only MAX is rejected here; KingdomId.None, if it exists, would get a created rule like
        /// any other id.
        /// </summary>
        public KingdomRule GetKingdomRule(KingdomId kingdomId)
        {
            if (kingdomId == KingdomId.MAX)
            {
                return null;
            }
            for (int i = 0; i < Kingdoms.Count; i++)
            {
                if (Kingdoms[i].KingdomId == kingdomId)
                {
                    return Kingdoms[i];
                }
            }

            KingdomRule kingdomRule = new KingdomRule();
            kingdomRule.KingdomId = kingdomId;
            kingdomRule.Stats = new Dictionary<string, int>();

            Kingdoms.Add(kingdomRule);

            return kingdomRule;
        }

        /// <summary>
        /// Unlike the other lookups this never creates a rule and returns null when the id is
        /// missing.
        /// </summary>
        public AchievementRule GetAchievementRule(AchievementId id)
        {
            foreach (var rule in AchievementRules) {
                if (rule.Id == id) {
                    return rule;
                }
            }
            return null;
        }

        /// <summary>
        /// The cost comes only from CardLevelsRule indexed by nextCardLevel; with 14 entries, level
        /// 14 or above returns -1 to signal no further upgrade.
        /// </summary>
        public int GetNextCardUpgradeCost(CardId cardId, int nextCardLevel) {
            if (nextCardLevel < CardLevelsRule.Count) {
                return CardLevelsRule[nextCardLevel].UpgradeGoldCost;
            }
            return -1;
        }

        /// <summary>
        /// Expands each card and unit stat list holding one value into fifteen copies, e.g. [7]
        /// becomes fifteen 7s. Lists with zero or several entries are left unchanged, and kingdom
        /// stats are not touched.
        /// </summary>
        public void FillOutRuleStats()
        {
            foreach (var card in Cards)
            {
                foreach (List<int> statValues in card.Stats.Values)
                {
                    if (statValues.Count == 1)
                    {
                        int singleValue = statValues[0];
                        for (int i = 1; i < 15; i++)
                        {
                            statValues.Add(singleValue);
                        }
                    }
                }
            }

            foreach (var unit in Units)
            {
                foreach (List<int> statValues in unit.Stats.Values)
                {
                    if (statValues.Count == 1)
                    {
                        int singleValue = statValues[0];
                        for (int i = 1; i < 15; i++)
                        {
                            statValues.Add(singleValue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reverses FillOutRuleStats by cutting any list whose entries all equal the first down to
        /// that one value. Lists with differing entries stay whole, and an empty list throws at
        /// statValues[0].
        /// </summary>
        public void CollapseRuleStats()
        {
            foreach (var card in Cards)
            {
                foreach (List<int> statValues in card.Stats.Values)
                {
                    bool shouldCollaps = true;
                    int singleValue = statValues[0];
                    for (int i = 1; i < statValues.Count; i++)
                    {
                        if (statValues[i] != singleValue)
                        {
                            shouldCollaps = false;
                        }
                    }
                    if (shouldCollaps)
                    {
                        statValues.RemoveRange(1, statValues.Count - 1);
                    }
                }
            }

            foreach (var unit in Units)
            {
                foreach (List<int> statValues in unit.Stats.Values)
                {
                    bool shouldCollaps = true;
                    int singleValue = statValues[0];
                    for (int i = 1; i < statValues.Count; i++)
                    {
                        if (statValues[i] != singleValue)
                        {
                            shouldCollaps = false;
                        }
                    }
                    if (shouldCollaps)
                    {
                        statValues.RemoveRange(1, statValues.Count - 1);
                    }
                }
            }
        }

        /// <summary>
        /// Serializes the whole ruleset, every public property included, with default JsonConvert
        /// settings.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
