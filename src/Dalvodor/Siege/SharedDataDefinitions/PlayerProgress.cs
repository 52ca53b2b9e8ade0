using System;
using System.Collections.Generic;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    /// <summary>
    /// The player's advancement and wallet. Level and Tier are 0-based; screens show them + 1.
    /// </summary>
    public class PlayerProgress
    {
        public PlayerProgress()
        {
            Cards = new List<Card>();
            AwardedKingdoms = new List<KingdomId>();
            Achievements = new List<Achievement>();
            CurrentChests = new ChestSlot[4];
        }

        public int Level { get; set; }
        public int Experience { get; set; }
        public int CumulativeExperience { get; set; }
        public int Tier { get; set; }
        public int HighestTier { get; set; }
        public int CurrentSeasonBestTier { get; set; }
        public bool JustReachedTier { get; set; }
        public int VictoryPoints { get; set; }
        public int Gold { get; set; }
        public int Gems { get; set; }
        public int CraftingDust { get; set; }
        public List<Card> Cards { get; set; }
        public List<KingdomId> AwardedKingdoms { get; set; }
        public List<Achievement> Achievements { get; set; }
        /// <summary>
        /// One entry per chest slot; null is an empty slot.
        /// </summary>
        public ChestSlot[] CurrentChests { get; set; }

        public Card GetCardById(int cardId, bool createIfMissing)
        {
            var card = Cards.Find(check => check.CardId == cardId);
            if (card == null && createIfMissing)
            {
                card = AddCard(cardId);
            }
            return card;
        }

        public bool HasCard(int cardId)
        {
            return GetCardById(cardId, false) != null;
        }

        public Card AddCard(int cardId)
        {
            var card = new Card() { CardId = cardId };
            Cards.Add(card);
            return card;
        }

        /// <summary>
        /// The highest tier whose victory points are reached, so tiers are lost as well as won.
        /// </summary>
        public int CalculateNewTier(MetaRuleset rules)
        {
            int tier = 0;
            for (int i = 0; i < rules.TierRules.Count; i++)
            {
                if (VictoryPoints >= rules.TierRules[i])
                {
                    tier = i;
                }
            }
            return tier;
        }

        /// <summary>
        /// Adds progress to an achievement; reaching its goal pays the reward once. An achievement
        /// with no rule fails; one already achieved takes no more progress.
        /// </summary>
        public AchievementReportPayload AddProgressToAchievement(Player player, MetaRuleset rules, AchievementId id, int increment)
        {
            var payload = new AchievementReportPayload() { Player = player, AchievementId = id, Increment = increment };
            var rule = rules.GetAchievementRule(id);
            if (rule == null)
            {
                return payload;
            }

            var achievement = Achievements.Find(check => check.AchievementId == id);
            if (achievement == null)
            {
                achievement = new Achievement() { AchievementId = id };
                Achievements.Add(achievement);
            }

            payload.Succeeded = true;
            if (achievement.Achieved)
            {
                return payload;
            }

            achievement.Progress += increment;
            payload.NewProgress = true;
            if (achievement.Progress >= rule.ProgressRequired)
            {
                achievement.Achieved = true;
                achievement.Rewarded = true;
                Gold += rule.GoldReward;
                Gems += rule.GemReward;
                payload.JustCompleted = true;
                payload.GoldReward = rule.GoldReward;
                payload.GemReward = rule.GemReward;
            }
            return payload;
        }
    }

    /// <summary>
    /// The player's copy of one card: Level is 0-based and Quantity the copies held towards the
    /// next level.
    /// </summary>
    public class Card
    {
        public Card() { }

        public int CardId { get; set; }
        public int Level { get; set; }
        public int Quantity { get; set; }
        public int TotalReceived { get; set; }

        public int DisplayLevel()
        {
            return Level + 1;
        }

        /// <summary>
        /// Share of the copies the next level needs, counting extraQuantity copies about to be
        /// added; 1 at the top level.
        /// </summary>
        public float ProgressBarValue(MetaRuleset rules, int extraQuantity = 0)
        {
            int required = CopiesForNextLevel(rules);
            if (required <= 0)
            {
                return 1f;
            }
            return Math.Min(1f, (Quantity + extraQuantity) / (float)required);
        }

        /// <summary>
        /// "held/needed", or only the copies held at the top level.
        /// </summary>
        public string ProgressBarDisplayText(MetaRuleset rules, int extraQuantity = 0)
        {
            int required = CopiesForNextLevel(rules);
            if (required < 0)
            {
                return (Quantity + extraQuantity).ToString();
            }
            return string.Format("{0}/{1}", Quantity + extraQuantity, required);
        }

        /// <summary>
        /// Enough copies for the next level; the gold is checked when upgrading.
        /// </summary>
        public bool CanUpgrade(MetaRuleset rules)
        {
            int required = CopiesForNextLevel(rules);
            return required >= 0 && Quantity >= required;
        }

        /// <summary>
        /// CardLevelCounts is indexed by the display level the card goes to; -1 past its end.
        /// </summary>
        private int CopiesForNextLevel(MetaRuleset rules)
        {
            var cardRule = rules.GetCardRule(CardId);
            var counts = rules.CardLevelCounts[cardRule.Rarity];
            int nextLevel = DisplayLevel() + 1;
            if (nextLevel >= counts.Count)
            {
                return -1;
            }
            return counts[nextLevel];
        }
    }

    /// <summary>
    /// Where the player plays from, for the regional and country leaderboards.
    /// </summary>
    public class PlayerInformation
    {
        public PlayerInformation() { }

        public string CountryCode { get; set; }
        public string ContinentCode { get; set; }
    }
}
