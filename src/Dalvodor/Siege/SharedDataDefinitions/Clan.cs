using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using Newtonsoft.Json;

namespace Dalvodor.Siege.SharedDataDefinitions
{
	//one message from the clan infobox
	public class ClanMessage
	{
		public ClanMessage() { }
        public string id { get; set; }
		public ClanMessageType messageType { get; set; }

		//fields that every message has
		public string ClanId { get; set; }                         //the id of the clan that this applies to.
		public string InitiatingPlayer { get; set; }
		public ClanRank InitiatingPlayerRank { get; set; }
		public DateTime Date { get; set; }

		// field specific to messages with message type of Message
		public string MessageHeader { get; set; }
		public string MessageText { get; set; }

		//field specific to messages with message type of JoinRequest and KickPlayer
		public string PlayerName { get; set; }

		//field specific to messages with message type of ShareReplay
		public string ReplayID { get; set; }

		//field specific to message type DonationRequest
		public int CardRequest { get; set; }
		public int TotalAllowed {get; set;}
		public int TotalDonated {get; set;}

		//field specific to all player target updates
		public string TargetPlayerId { get; set; }

		//fields specifc to chat messages
		public string chatGUID { get; set; }
		public string sessionToken { get; set; }

		//field specific to kick/promote/demote
		public string affectedPlayerId { get; set; }
		public string affectedPlayerName { get; set; }

		//field specific to kick/promote/demote
		public ClanRank affectedPlayerRank { get; set; }

		//field specific to message type OptionUpdate
		public string targetClanMessageId { get; set; }
		public ClanOptions newClanOptions { get; set; }

		//server side flag used to tell client that this is part of historical refresh
		public bool isHistoricalMessage { get; set; }

        //rune fields
        public int RuneId { get; set; }
        public int RunePoints { get; set; }
        public int RuneLevel { get; set; }

		public override string ToString()
		{
			// Serializes every public property, including the chat session token, so the output
			// should be treated like the message itself.
			return JsonConvert.SerializeObject(this);
		}

		/// <summary>
		/// Only these five message types report as persistent; every other type, including any type
		/// added later, falls to false unless it is listed here.
		/// </summary>
		public static bool IsPersistentMessage(ClanMessage message)
		{
			switch (message.messageType) {
            case ClanMessageType.Chat:
            case ClanMessageType.ShareReplay:
            case ClanMessageType.DonationRequest:
            case ClanMessageType.SystemNotification:
            case ClanMessageType.RuneUpgraded:
                return true;
            default:
                return false;
            }
		}
	}

	public class MemberDonationTracker
	{
		public MemberDonationTracker() { }

		public string MemberId { get; set; }
		public int DonationCount { get; set; }
	}

    public class ClanRuneStat
    {
        public ClanRuneStat() { }
        public int RuneId { get; set; }
        public int RunePointsSpent { get; set; }
        public int Level { get; set; }
        public bool Unlocked { get; set; }
        public Dictionary<string, int> RuneContributions { get; set; }
    }

    public class ClanSeasonStats
    {
        public ClanSeasonStats() 
        {
            Runes = new List<ClanRuneStat>();
        }
        public int SeasonId { get; set; }
        public List<ClanRuneStat> Runes { get; set; }
    }

	//a clan holds all info needed for server side clan tracking
	public class Clan
	{
		public Clan() 
		{ 
			Members = new Dictionary<string,ClanRank>();
			InvitedPlayers = new HashSet<string>();
			ClanChestProgress = new Dictionary<string, int>();
            Season = new ClanSeasonStats();
		}

        //server side Id stuff
        public string id { get; set; }
        /// <summary>
        /// Updates are accepted only when this matches the stored version exactly.
        /// </summary>
        public int Version { get; set; }                    //keeps track of the client/server synchronization.  has to match exactly to allow for update

        //client facing details
		public ClanLocationType LocationType { get; set; }
		public string Location { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public int Icon { get; set; }
		public int Background { get; set; }
		public int Border { get; set; }
		public int MinimumTier { get; set; }
		public ClanRecruitmentType Recruitment { get; set; }
		public int Score { get; set; }
		public DateTime CreationDate { get; set; }

		public Dictionary<string, ClanRank> Members { get; set; }
		public Dictionary<string, int> ClanChestProgress { get; set; }
		public HashSet<string> InvitedPlayers { get; set; }
		/// <summary>
		/// Derived from Members on every read, so it is never stored separately and cannot disagree
		/// with the dictionary.
		/// </summary>
		public int MemberCount { get { return Members.Count; } }
        public DateTime ChestNextResetTime { get; set; }
        public DateTime ChestEndTime { get; set; }

        public string ClanTag { get; set; }

        public int RandomizationNumber { get; set; }        //random number they can sort/shuffle the clans list on

        public ClanSeasonStats Season { get; set; }

		/// <summary>
		/// Sums every member's chest progress into one shield total and lets the ruleset map that
		/// total to a level; with no members the total is zero.
		/// </summary>
		public int ClanChestLevel(ClanRuleset rules)
		{
			int shieldCount = 0;
			foreach (KeyValuePair<string,int> pair in ClanChestProgress) {
				shieldCount += pair.Value;
			}

			return rules.GetClanChestLevel(shieldCount);
        }

        /// <summary>
        /// After ChestEndTime the chest is ready at any level the ruleset recognises (anything but
        /// -1); before then only a full chest counts, that is, shields at or above the ruleset
        /// maximum.
        /// </summary>
        public bool IsClanChestReady(ClanRuleset rules, DateTime now)
        {
            int shieldCount = 0;
            foreach (KeyValuePair<string, int> pair in ClanChestProgress) {
                shieldCount += pair.Value;
            }
            // Strictly later than the end time; at exactly ChestEndTime the full-shield rule still
            // applies.
            if (now > ChestEndTime) {
                return rules.GetClanChestLevel(shieldCount) != -1;
            }
            else {
                return shieldCount >= rules.GetMaxShields();
            }
        }
		
		
		//helper functions to generate easy messages
		public static ClanMessage GeneratePlayerUpdateMessage(Player player)
		{
			// Only the message type and target are set; ClanId, Date and the initiating player are
			// left to the caller.
			ClanMessage message = new ClanMessage();
			message.messageType = ClanMessageType.PlayerUpdated;
			message.TargetPlayerId = player.PublicProfileID;

			return message;
		}

		public static ClanMessage GenerateClanUpdateMessage()
		{
			ClanMessage message = new ClanMessage();
			message.messageType = ClanMessageType.ClanUpdated;

			return message;
		}

		/// <summary>
		/// The leaving player is not recorded on the message; only the type is set.
		/// </summary>
		public ClanMessage GenerateLeaveClanMessage(Player leavingPlayer)
		{
			ClanMessage message = new ClanMessage();
			message.messageType = ClanMessageType.LeaveClan;
			return message;
		}

		/// <summary>
		/// Only the affected player id is recorded; the kicking player argument is not stored. The
		/// promote, demote and invite helpers below follow the same pattern.
		/// </summary>
		public ClanMessage GenerateKickPlayerMessage(Player kickingPlayer, string kickeeID)
		{
			ClanMessage message = new ClanMessage();
			message.messageType = ClanMessageType.KickPlayer;
			message.affectedPlayerId = kickeeID;
			return message;
		}

		public ClanMessage GeneratePromotePlayerMessage(Player promotingPlayer, string promoted)
		{
			ClanMessage message = new ClanMessage();
			message.messageType = ClanMessageType.PromotePlayer;
			message.affectedPlayerId = promoted;
			return message;
		}

		public ClanMessage GenerateDemotePlayerMessage(Player demotingPlayer, string demoted)
		{
			ClanMessage message = new ClanMessage();
			message.messageType = ClanMessageType.DemotePlayer;
			message.affectedPlayerId = demoted;
			return message;
		}

		public ClanMessage GenerateInvitePlayerMessage(Player invitingPlayer, string invited)
		{
			ClanMessage message = new ClanMessage();
			message.messageType = ClanMessageType.InvitePlayer;
			message.affectedPlayerId = invited;
			return message;
		}

		public ClanMessage GenerateUpdateScoreMessage()
		{
			ClanMessage message = new ClanMessage();
			message.messageType = ClanMessageType.UpdateClanScore;
			return message;
		}

        public ClanMessage GenerateSpendRunePointsMessage(int runeId, int points)
        {
            ClanMessage message = new ClanMessage();
            message.messageType = ClanMessageType.SpendRunePoints;
            message.RuneId = runeId;
            message.RunePoints = points;
            return message;
        }

		//get the time of the beginning of the chest period.
		public DateTime CurrentChestPeriodStartTime()
		{
			// A reset time within seven days of DateTime.MinValue means it was never set, and
			// AddDays(-7) there would throw because it goes below MinValue; such a clan's period
			// starts at MinValue.
			if (ChestNextResetTime <= DateTime.MinValue + TimeSpan.FromDays(7))
				return DateTime.MinValue;
			else
				return ChestNextResetTime.AddDays(-7);
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
