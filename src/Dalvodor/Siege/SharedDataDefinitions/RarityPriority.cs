/*
 * Rarities reordered so Titan sits between Uncommon and Rare, unlike Rarity.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public enum RarityPriority
    {
        Common,
        Uncommon,
        Titan,
        Rare,
        Heroic,
        MAX
    }
}
