/*
 * Defines the int-backed chest rarity enum; only None has an explicit value, so each later member
 * takes the previous member's value plus one.
 */
using UnityEngine;
using System.IO.Compression;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    /// <summary>
    /// The chest rarity.
    /// </summary>
    public enum ChestRarity : int
    {
        None = 0,
        Free,
        Silver,
        Gold,
        Magic,
        Unused1,
        Unused2,
        Unused3,
        /// <summary>
        /// Majestic is 8 because the three Unused members hold 5 to 7; removing or reordering any
        /// member renumbers every member after it.
        /// </summary>
        Majestic,
        TutorialOne,
        TutorialTwo,

        Champion1,
        Champion2,
        Champion3,
        Champion4,
        Champion5,
        Champion6,
        Champion7,

        Giant,
        Challenge,
        Prestige,

        GuardianBattle3,
        GuardianBattle2,
        GuardianBattle1,
        ConquerorBattle3,
        ConquerorBattle2,
        ConquerorBattle1,
        LegendBattle3,
        LegendBattle2,
        LegendBattle1,
        ChallengeDraft,

        /// <summary>
        /// MAX is 31, one past ChallengeDraft at 30.
        /// </summary>
        MAX
    }
}
