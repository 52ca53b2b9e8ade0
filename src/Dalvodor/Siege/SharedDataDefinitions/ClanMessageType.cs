namespace Dalvodor.Siege.SharedDataDefinitions
{
    /// <summary>
    /// These enums are serialized into bytes when being sent
    /// so it's important that we never arbitrarily reorder
    /// any of these.
    /// </summary>
    public enum ClanMessageType
    {
        Chat,
        ShareReplay,            // sends ComboGameSummary
        DonationRequest,
        SystemNotification,
        ConnectionAccepted,
        PlayerUpdated,
        ClanUpdated,
        DisplayClientMessage,
        RequestAuthentication,  // from connection => client
        LeaveClan,              // from client => connection
        KickPlayer,             // from client => connection
        PromotePlayer,          // from client => connection
        DemotePlayer,           // from client => connection
        JoinFriendlyBattle,
        HeartBeat,
        InvitePlayer,
        DonateCardToRequest,
        ChangeClanOptions,
        SendClanMessage,
        LoadMoreChatHistory,
        UpdateClanScore,
        SpendRunePoints,
        /// <summary>
        /// Byte value 22; the 23 types fit well within one byte. Add new types after this line,
        /// never between, since the byte sent is the position.
        /// </summary>
        RuneUpgraded
    }
}
