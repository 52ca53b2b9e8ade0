using System;
using System.Collections.Generic;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    /// <summary>
    /// Base of every JSON reply of the game server.
    /// </summary>
    public class APIPayload
    {
        public APIPayload() { }
    }

    /// <summary>
    /// A reply that carries the whole player as the server now holds it.
    /// </summary>
    public class APIPlayerPayload : APIPayload
    {
        public APIPlayerPayload() { }

        public Player Player { get; set; }
    }

    /// <summary>
    /// Reply to opening or buying a chest; Reward is null when nothing was given.
    /// </summary>
    public class ChestOpenPayload : APIPlayerPayload
    {
        public bool Succeeded { get; set; }
        public ChestRarity Rarity { get; set; }
        public int ChestId { get; set; }
        public int Tier { get; set; }
        public ChestReward Reward { get; set; }
        public int gemsSpent { get; set; }
        public List<AchievementReportPayload> achievementPayloads { get; set; }
    }

    public class UpgradeCardPayload : APIPlayerPayload
    {
        public bool Succeeded { get; set; }
        public bool PlayerLeveledUp { get; set; }
        public int gemsSpent { get; set; }
        public int goldSpent { get; set; }
        public List<AchievementReportPayload> achievementPayloads { get; set; }
    }

    public class PurchaseCardPayload : APIPlayerPayload
    {
        public bool Succeeded { get; set; }
        public int gemsSpent { get; set; }
        public int goldSpent { get; set; }
    }

    public class PurchaseGoldPayload : APIPlayerPayload
    {
        public bool Succeeded { get; set; }
        public int GoldAmount { get; set; }
        public int gemsSpent { get; set; }
    }

    public class PurchaseGemsPayload : APIPlayerPayload
    {
        public bool Succeeded { get; set; }
        public int GemAmount { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class TutorialGemsPayload : APIPlayerPayload
    {
        public bool Succeeded { get; set; }
        public int GemsAmount { get; set; }
    }

    public class TutorialUpdatePayload : APIPlayerPayload
    {
    }

    public class LeaveChallengePayload : APIPlayerPayload
    {
        public bool Succeeded { get; set; }
    }

    /// <summary>
    /// Reply to the periodic ping; Player is null when nothing changed. ServerTimeUTC lets the
    /// client set its clock by the server's.
    /// </summary>
    public class ServerPingPayload : APIPlayerPayload
    {
        public DateTime ServerTimeUTC { get; set; }
    }

    public class PlayerBattleRewardPayload : APIPlayerPayload
    {
        public bool TierChanged { get; set; }
        public int DestructionPoints { get; set; }
    }

    public class ClanInfoPayload : APIPayload
    {
        public List<ClanMemberInfo> members { get; set; }
        public Clan clan { get; set; }
    }

    public class ClanMemberInfo
    {
        public ClanMemberInfo() { }

        public string PlayerProfileID { get; set; }
        public string DisplayName { get; set; }
    }
}
