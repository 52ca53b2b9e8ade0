/*
 * Card placement bounds, from untargeted through tower-limited to everywhere.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public enum CardBounds
    {
        Untargeted,
        Anywhere,
        TowerLimited,
        Everywhere
    }
}
