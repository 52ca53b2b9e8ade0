/*
 * Card rarities from Common (0) to Titan (4); MAX is 5.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public enum Rarity
    {
        Common,
        Uncommon,
        Rare,
        Heroic,
        Titan,
        MAX
    }
}
