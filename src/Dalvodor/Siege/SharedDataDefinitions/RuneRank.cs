/*
 * Rune ranks: a clan rank, then ranks one to three.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public enum RuneRank
    {
        Clan,
        RankOne,
        RankTwo,
        RankThree
    }
}
