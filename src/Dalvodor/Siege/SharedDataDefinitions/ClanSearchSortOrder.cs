/*
 * Clan search sort orders; MAX equals the number of real orders, four.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public enum ClanSearchSortOrder
    {
        NameAZ,
        NameZA,
        Members,
        Score,
        MAX
    }
}
