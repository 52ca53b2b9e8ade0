/*
 * Recruitment filters for clan search; MAX follows the last real value, so it equals their count,
 * four.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public enum ClanRecruitmentSearch
    {
        All,
        OnlyPublic,
        OnlyClosed,
        OnlyPrivate,
        MAX
    }
}
