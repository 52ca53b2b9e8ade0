/*
 * Kingdom ids: None is -1, so AncientRuins is 0 and MAX is 5, the kingdom count.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public enum KingdomId
    {
        None = -1,
        AncientRuins,
        Desert,
        Necropolis,
        Woodlands,
        Volcano,
        MAX
    }
}
