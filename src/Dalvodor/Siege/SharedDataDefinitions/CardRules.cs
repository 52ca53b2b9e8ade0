using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    /// <summary>
    /// A card as the battle sees it. Stats are keyed by stat name, one value per card level, stored
    /// times 1000 where fractional.
    /// </summary>
    public class CardRule
    {
        public CardRule() { }

        public CardId CardId { get; set; }
        public int ManaCost { get; set; }
        /// <summary>
        /// The unit the card puts on the field; 0 for none.
        /// </summary>
        public int SpawnsUnit { get; set; }
        public Dictionary<string, List<int>> Stats { get; set; }
    }

    /// <summary>
    /// A card as the collection sees it. It shares its JSON entry with CardRule, so the display
    /// stats go under their own key.
    /// </summary>
    public class MetaCardRule
    {
        public MetaCardRule() { }

        public int CardId { get; set; }
        public Rarity Rarity { get; set; }
        public CardType CardType { get; set; }
        /// <summary>
        /// The 0-based tier at which the card can be found.
        /// </summary>
        public int AvailableTier { get; set; }
        [JsonProperty("DisplayStats")]
        public StatDisplayRule[] Stats { get; set; }
    }

    public class UnitRule
    {
        public UnitRule() { }

        public UnitId UnitId { get; set; }
        /// <summary>
        /// A unit this unit spawns in turn; 0 for none.
        /// </summary>
        public int SpawnsUnit { get; set; }
        /// <summary>
        /// The name of each behaviour part the unit is built from (UnitBuilder).
        /// </summary>
        public UnitComponents UnitComponents { get; set; }
        public Dictionary<string, List<int>> Stats { get; set; }
    }

    public class KingdomRule
    {
        public KingdomRule() { }

        public KingdomId KingdomId { get; set; }
        public Dictionary<string, int> Stats { get; set; }
    }

    /// <summary>
    /// One entry per display level the card is raised to.
    /// </summary>
    public class CardLevelRule
    {
        public CardLevelRule() { }

        public int UpgradeGoldCost { get; set; }
        public int XPForUpgrade { get; set; }
    }

    public class AchievementRule
    {
        public AchievementRule() { }

        public AchievementId Id { get; set; }
        public int ProgressRequired { get; set; }
        public int GoldReward { get; set; }
        public int GemReward { get; set; }
    }

    /// <summary>
    /// Cards holds every card a new player owns; TroopCards and SpellCards make up each of the new
    /// player's decks.
    /// </summary>
    public class StartingDeckRules
    {
        public StartingDeckRules() { }

        public List<int> Cards { get; set; }
        public List<int> TroopCards { get; set; }
        public List<int> SpellCards { get; set; }
    }
}
