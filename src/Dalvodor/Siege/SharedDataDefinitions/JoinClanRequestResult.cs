/*
 * Outcome of a clan join request: success, or full, closed, pending or below the minimum tier.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public enum JoinClanRequestResult
    {
        Success,
        ClanFull,
        ClanClosed,
        RequestPending,
        NotMinimumTier
    }
}
