using System.Collections.Generic;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    /// <summary>
    /// The rules a battle runs on: Ruleset's cards, units and match rules plus the runes. Its
    /// lookups take the plain ids the battle code holds and, unlike Ruleset's, add nothing for an
    /// unknown id but return null.
    /// </summary>
    public class BattleRuleset : Ruleset
    {
        public BattleRuleset()
        {
            Runes = new List<RuneRule>();
        }

        public List<RuneRule> Runes { get; set; }

        public CardRule GetCardRule(int cardId)
        {
            return Cards.Find(rule => (int)rule.CardId == cardId);
        }

        public UnitRule GetUnitRule(int unitId)
        {
            return Units.Find(rule => (int)rule.UnitId == unitId);
        }

        public RuneRule GetRuneRule(int runeId)
        {
            return Runes.Find(rule => rule.RuneId == runeId);
        }
    }

    /// <summary>
    /// Match-wide battle settings. Times and speeds are stored times 1000 (GameSpeedMultiplier 1000
    /// is normal speed); positions are in the simulation's fixed-point units.
    /// </summary>
    public class MatchRuleset
    {
        public MatchRuleset() { }

        public int GameSpeedMultiplier { get; set; }
        /// <summary>
        /// Length of a battle in milliseconds of battle time.
        /// </summary>
        public long MatchDuration { get; set; }
        /// <summary>
        /// Number of levels a rune can have.
        /// </summary>
        public int RuneLevels { get; set; }
        /// <summary>
        /// Match time in milliseconds between which a rune may be played, both inclusive.
        /// </summary>
        public long StartRunePlayableTime { get; set; }
        public long EndRunePlayableTime { get; set; }
        public int CastleUnit { get; set; }
        public int TowerUnit { get; set; }
        public int FieldSpawnMaximumX { get; set; }
        /// <summary>
        /// How far forward a player may spawn, indexed by the number of towers the player has left.
        /// </summary>
        public List<int> FieldSpawnMaximumZByTowerCount { get; set; }
    }
}
