/*
 * Message kinds, covering chat, clan management, friendly battles, heartbeats and authentication.
 * Members take implicit values from 0 in declared order, so reordering or inserting changes their
 * numbers.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public enum SiegeMessageType
    {
        Chat,
        ShareReplay,
        DonationRequest,
        SystemNotification,
        ConnectionAccepted,
        PlayerUpdated,
        ClanUpdated,
        DisplayClientMessage,
        RequestAuthentication,
        LeaveClan,
        KickPlayer,
        PromotePlayer,
        DemotePlayer,
        JoinFriendlyBattle,
        HeartBeat,
        InvitePlayer,
        DonateCardToRequest,
        ChangeClanOptions,
        SendClanMessage,
        LoadMoreChatHistory,
        UpdateClanScore
    }
}
