using System;
using System.Collections.Generic;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class ChestRewardRuleset
    {
        public ChestRewardRuleset() { }

        /// <summary>
        /// The order in which battle wins hand out chests.
        /// </summary>
        public List<ChestRarity> ChestRotation { get; set; }
        public Dictionary<ChestRarity, ChestContentsRarityRule> ChestRewards { get; set; }
        public int FreeChestMinutes { get; set; }
        public int ChampionChestMinutes { get; set; }
        /// <summary>
        /// Points that raise a banked champion chest one rarity step, one entry per step.
        /// </summary>
        public List<int> ChampionUpgradePointsRequired { get; set; }
    }

    /// <summary>
    /// What one kind of chest holds. ChestId is the chest's ChestRarity value and ChestName its
    /// name, which also prefixes its localization keys. Contents grow with the chest's tier:
    /// base + per-tier amount times the tier.
    /// </summary>
    public class ChestContentsRarityRule
    {
        public ChestContentsRarityRule() { }

        public int ChestId { get; set; }
        public string ChestName { get; set; }
        public int SecondsToOpen { get; set; }
        /// <summary>
        /// Number of draft picks the chest offers.
        /// </summary>
        public int Drafts { get; set; }
        public int GoldMinBase { get; set; }
        public int GoldPerTier { get; set; }
        public int CardCountBase { get; set; }
        public int CardCountPerTier { get; set; }
    }

    /// <summary>
    /// A won chest waiting in one of the player's slots. Rarity holds the chest's id.
    /// </summary>
    public class ChestSlot
    {
        public ChestSlot() { }

        public int Rarity { get; set; }
        public bool IsUnlocking { get; set; }
        public DateTime OpenTargetTime { get; set; }

        /// <summary>
        /// A chest that takes no time opens at once; any other must have been started and reached
        /// its target time.
        /// </summary>
        public bool IsUnlocked(MetaRuleset rules, Player player, DateTime now)
        {
            if (rules.GetChestById(Rarity).SecondsToOpen <= 0)
            {
                return true;
            }
            return IsUnlocking && now >= OpenTargetTime;
        }

        /// <summary>
        /// The time left while unlocking (never below zero), else the chest's whole opening time.
        /// </summary>
        public TimeSpan TimeToOpen(MetaRuleset rules, Player player, DateTime now)
        {
            if (!IsUnlocking)
            {
                return TimeSpan.FromSeconds(rules.GetChestById(Rarity).SecondsToOpen);
            }
            if (IsUnlocked(rules, player, now))
            {
                return TimeSpan.Zero;
            }
            return OpenTargetTime - now;
        }
    }

    /// <summary>
    /// What an opened chest gave.
    /// </summary>
    public class ChestReward
    {
        public ChestReward() { }

        public int Gold { get; set; }
        public int Gems { get; set; }
        public List<CardRewardObject> Cards { get; set; }
    }

    /// <summary>
    /// Cards of one kind given by a chest, craft or reward.
    /// </summary>
    public class CardRewardObject
    {
        public CardRewardObject() { }

        public int CardId { get; set; }
        public Rarity Rarity { get; set; }
        public int Quantity { get; set; }
        /// <summary>
        /// True when the player did not own the card before.
        /// </summary>
        public bool NewCard { get; set; }
    }
}
