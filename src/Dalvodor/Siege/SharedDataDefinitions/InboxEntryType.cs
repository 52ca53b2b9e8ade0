/*
 * Inbox entry kinds for clan traffic, support messages, kicks, prestige awards and daily login
 * bonuses.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public enum InboxEntryType
    {
        JoinClanRequest,
        ClanInvite,
        ClanMessage,
        CustomerServiceMessage,
        KickNotification,
        PrestigeAward,
        ClanMessageDirect,
        DailyLoginBonus
    }
}
