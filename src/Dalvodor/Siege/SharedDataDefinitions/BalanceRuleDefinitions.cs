/*
 * Plain data shapes for game balance settings: rune costs and per-stat values, stat display
 * formats, season timing and rune rank unlocks, login rewards, crafting and salvage dust, and
 * bonus card chances. Each type has only a public parameterless constructor and public get/set
 * auto-properties with no logic, so a serializer such as Json.NET can create and fill them.
 * String, list, array and dictionary properties are not initialized and stay null until assigned.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class RuneRule
    {
        public RuneRule() { }

        public int RuneId { get; set; }
        public int ManaCost { get; set; }
        /// <summary>
        /// Each stat key maps to a list of ints; nothing here fixes the list length, and the
        /// dictionary is null unless set.
        /// </summary>
        public Dictionary<string, List<int>> Stats { get; set; }
    }

    public class StatDisplayRule
    {
        public StatDisplayRule() { }

        public string Stat { get; set; }
        public string Format { get; set; }
    }

    public class MetaRuneRule
    {
        public MetaRuneRule() { }

        public int RuneId { get; set; }
        public int CooldownMinutes { get; set; }
        public string VideoLink { get; set; }
    }

    public class SeasonRuneInfo
    {
        public SeasonRuneInfo() { }
        public int RuneId { get; set; }
        public RuneRank Rank { get; set; }
        /// <summary>
        /// Cost is an array, while most collections here are Lists; it is null until assigned.
        /// </summary>
        public int[] Cost { get; set; }
    }

    public class RuneRankUnlockRequirement
    {
        public RuneRankUnlockRequirement() { }
        public RuneRank Rank { get; set; }
        public string Method { get; set; }
        public int Value { get; set; }
    }

    public class SeasonRule
    {
        public SeasonRule() { }
        public int SeasonId { get; set; }
        /// <summary>
        /// Nothing here checks that the previous end date falls before the active one.
        /// </summary>
        public System.DateTime ActiveSeasonEndDate { get; set; }
        public System.DateTime PreviousSeasonEndDate { get; set; }
        /// <summary>
        /// Lists read by tier or rarity have no bounds check here, so reading a position past the
        /// end of the list throws.
        /// </summary>
        public List<int> StartingRunePointsByTier { get; set; }
        public List<RuneRankUnlockRequirement> RuneRankUnlocks { get; set; }
        public SeasonRuneInfo[] RuneInfo { get; set; }
        public List<Award> RuneRankCompleteAwards { get; set; }
        public List<int> PrestigeCards { get; set; }
        public List<int> PrestigeBonusCardCountsByRarity { get; set; }
    }

    public class LoginDayReward 
    {
        public LoginDayReward() { }

        public int GoldAward { get; set; }
        public int GemAward { get; set; }
        public int DustAward { get; set; }
        public int RuneAward { get; set; }
        public int CardAward { get; set; }
        public int CardQuantity { get; set; }
        public int ChestAward { get; set; }
    }

    public class CraftingRarityRule 
    {
        public CraftingRarityRule() { }

        /// <summary>
        /// Nothing keeps MinDustFromSalvage at or below MaxDustFromSalvage.
        /// </summary>
        public int MinDustFromSalvage { get; set; }
        public int MaxDustFromSalvage { get; set; }
        public int DustToCraft { get; set; }
        public int GoldToCraft { get; set; }
    }

    public class CraftingRules 
    {
        public CraftingRules() { }

        /// <summary>
        /// This property name starts in lowercase, unlike the others, and a serializer writes it
        /// under that spelling.
        /// </summary>
        public CraftingRarityRule[] craftingRarityRules { get; set; }
        public int UnlockLevel { get; set; }

    }

    public class BonusCardAward 
    {
        public BonusCardAward() { }
        public int CardId { get; set; }
        /// <summary>
        /// The chance is stored as an int, and its scale is not set here.
        /// </summary>
        public int IntChance { get; set; }
        public int CardQuantity { get; set; }
    }


}
