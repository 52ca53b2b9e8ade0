using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dalvodor.Siege.SharedDataDefinitions {
    /*
       The naming convention for the structs in this file reflect the actual
       API endpoint that processes it.
       For example:
       BattleRewardPayload is used on CBApp.savePlayerBattleResults
    */

    public class Achievement {
        public AchievementId AchievementId { get; set; }
        public int Progress { get; set; }
        public bool Achieved { get; set; }
        public bool Rewarded { get; set; }
    }

    //This payload is returned after a player sends payload of type AssociateSocialIDPayload.
    public class AssociateSocialIDPayload : APIPlayerPayload {
        public string ReturnCode { get; set; }
        public string OtherPlayerName { get; set; }
        public int OtherPlayerLevel { get; set; }
        public int OtherPlayerTier { get; set; }
    }

    /// Defines the fields that should be returned after getting a reward from the server,
    /// if there are any at all. This payload makes sense on a variety of endpoints which
    /// do processes server side to potentially award the player certificate stuff. Since
    /// there are a large number of payloads that could return a reward, we need a standard
    /// payload to send the client through. So if you change this make sure that the design
    /// of the payload still makes sense in a broad sense. Super specialized return rewards
    /// should have their own payload that extends this one. We just return null values in
    /// the field if they don't a particular reward type in the payload.
    public class GenericRewardPayload : APIPlayerPayload {
        /// <summary>
        /// Amounts are plain ints and default to zero when no reward of that kind was given.
        /// </summary>
        public int GoldAwarded { get; set; }
        public int GemsAwarded { get; set; }
        public int DustAwarded { get; set; }
        /// <summary>
        /// Reward lists may be left null when that reward type was not granted, so readers must
        /// treat null like an empty list.
        /// </summary>
        public List<ChestOpenPayload> ChestPayloads { get; set; }
        public List<CardRewardObject> CardPayloads { get; set; }
        public List<AchievementReportPayload> AchievementPayloads { get; set; }
    }
    
    /// <summary>
    /// Holds both what was spent and, through the base class, what was awarded, so a single
    /// response describes the whole purchase.
    /// </summary>
    public class PurchaseOfferPayload : GenericRewardPayload {
        public bool Succeeded { get; set; }
        public string ErrorMessage { get; set; }
        public double LocalPrice { get; set; }
        public int GemsSpent { get; set; }
        public int GoldSpent { get; set; }
    }
    
    /// <summary>
    /// The class adds nothing, but its own type name keeps this payload distinct from
    /// GenericRewardPayload for any check keyed on the type.
    /// </summary>
    public class ChallengeOneTimeOfferPayload : GenericRewardPayload {
        //empty definition, but don't remove class, otherwise piggybacking off
        //the generic is impossible without a client side version hash failure.
    }
    
    public class JoinChallengePayload : APIPlayerPayload {
        public bool Succeeded { get; set; }

        //Because gem discounts are a thing this will be used to notify the client how much will be spent
        //for an entry fee after everything is said and done.
        public int EntryFee { get; set; }
        
        public string ErrorMessage { get; set; }
    }

    public class RefreshDealsPayload : APIPlayerPayload {
        public bool Succeeded { get; set; }
        public int GoldAward { get; set; }
    }
    
    public class PurchaseDailyDealPayload : GenericRewardPayload {
        public bool Succeeded { get; set; }
        public bool NewStoreContent { get; set; }
        /// <summary>
        /// These two use lower-case names, unlike GemsSpent and GoldSpent on PurchaseOfferPayload,
        /// so the JSON keys differ between the two purchase payloads.
        /// </summary>
        public int gemsSpent { get; set; }
        public int goldSpent { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class UpgradeRunePayload : APIPlayerPayload {
        public bool Succeeded { get; set; }
        public int runePointsSpent { get; set; }
    }
    
    public class BoostRuneCooldownPayload : APIPlayerPayload {
        public bool Succeeded { get; set; }
        public int gemsSpent { get; set; }
    }

    //This payload is returned after a player initially logsIn.
    public class LoginPayload : APIPlayerPayload {
        public string sessionToken { get; set; }
        public string activeBattleToken { get; set; }
        public string LoginResult { get; set; }
        public int banDays { get; set; } //So the client can display the ban in some way. 
        public string currentEmoteSet { get; set; } //So the client can display the correct emotes to the player.
        public Clan playerClan { get; set; }
        public List<ProcessedAction> processedActions { get; set; } //This should have the new reward amounts on it.
    }

    public class SetNamePayload : APIPlayerPayload {
        public bool Succeeded { get; set; }
        public string errorCode { get; set; }
    }

    public class InfoFriendForRequest {
        public string socialID { get; set; }
        public SocialSource source { get; set; }
    }

    public class FriendInfoRequestData : APIPayload {
        public List<InfoFriendForRequest> friendsInfo { get; set; }
    }
    
    public class SiegeSocialInfo {
        //the id fetched from a unity service
        public string socialID { get; set; }

        //the source that provided us with the ID
        public SocialSource source { get; set; }

        //this is the name all the siege people can see when we start looking up friend info.
        public string gameName { get; set; }
        
        //the last play id assosiated with the user
        //so when looking up profiles for friends
        //we can view their stats
        public string publicProfileId { get; set; }
    }
    
    public class SiegeSocialDataPayload : APIPayload {
        public List<SiegeSocialInfo> socialInfo { get; set; }
    }
    
    public class AchievementReportPayload : APIPlayerPayload {
        public bool Succeeded { get; set; }
        public AchievementId AchievementId { get; set; }
        public bool JustCompleted { get; set; }
        public int GoldReward { get; set; }
        public int GemReward { get; set; }
        public bool NewProgress { get; set; }
        public int Increment { get; set; }
    }

    public class CraftingPayload : APIPlayerPayload {
        public bool Succeeded { get; set; }
        public CraftingType CraftType { get; set; }
        public CardRewardObject cardAward { get; set; }
        public int CardsSalvaged { get; set; }
        public int DustGained { get; set; }
        public int DustConsumed { get; set; }
        public int GoldConsumed { get; set; }
        public int UniversalCardsConsumbed { get; set; }
        public string ErrorMessage { get; set; }
    }

    //A seemingly large payload, this is what the server stores about an iap transaction
    //before telling the client that it succeeded. This is what will be relayed back to google
    //and apple.
    public class IAPVerifyInfo {
        public string id { get; set; }
        
        public string playerId { get; set; }
        public string playerPublicId { get; set; }
        public string iapID { get; set; }
        public string googlePurchaseData { get; set; }
        public string googleSignature { get; set; }
        public string appleReceipt { get; set; }
        public string platform { get; set; }
        public bool sandbox { get; set; }
        /// <summary>
        /// DateTime carries its Kind through serialization, so the stored timestamp keeps whatever
        /// Kind it was set with.
        /// </summary>
        public DateTime ts { get; set; }
        public string transactionID { get; set; }
        public string currencyCode { get; set; }
        /// <summary>
        /// Price is a double, so it is an approximate amount and should not be compared for exact
        /// equality.
        /// </summary>
        public double localizedPrice { get; set; }
        public string build { get; set; }
        public string payload { get; set; }
    }

    /// <summary>
    /// Return the battle token we're going to use to verify battle results if
    /// the lobby says that result of lobby evaluation. Return null if the lobby
    /// process falls through (no match is found).
    ///
    /// increaseRangeRequestInterval specifies how often the client should call
    /// the increase range API request. When the lobby is idle, this is 0. In
    /// the other scenarios it should be > 0.
    /// </summary>
    public class BattleTokenPayload : APIPayload {
        public string battleToken { get; set; }
        /// <summary>
        /// Zero while the lobby is idle; a positive value is the interval between increase-range
        /// calls.
        /// </summary>
        public int increaseRangeRequestInterval { get; set; }
        public bool isCancelable { get; set; }
    }

    /// <summary>
    /// This gets returned on any Server calls where an action queue is in process.
    /// The client spawns a routine to pass off calls to this server with whatever
    /// metric they're trying to update (wins, chest earnings, etc).
    ///
    /// There should never be more than 3 active donation requests for a player at
    /// any given time.
    /// </summary>
    public class ProcessActionQueuePayload : APIPlayerPayload {
        public List<ProcessedAction> ProcessedActions { get; set; }
    }

    public class RemoveInboxMessagePayload : GenericRewardPayload {
        public bool Succeeded { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class ProcessedAction {
        public int donationGoldReward { get; set; }
        public int donationXPReward { get; set; }
        public string donationRequestID { get; set; }
    }

    public class ReplayDisplayPayload {
        public string ShareMessage { get; set; }

        public string P1DisplayName { get; set; }
        public string P1ClanName { get; set; }

        public string P2DisplayName { get; set; }
        public string P2ClanName { get; set; }

        public int P1ClanBackground { get; set; }
        public int P1ClanBorder { get; set; }
        public int P1ClanIcon { get; set; }
        public int P2ClanBackground { get; set; }
        public int P2ClanBorder { get; set; }
        public int P2ClanIcon { get; set; }
    }

    public class FriendlyBattleMessagePayload {
        public string ChallengeText { get; set; }
        public int InitiatorVictoryPoints { get; set; }
        public int InitiatorTier { get; set; }
    }

    /// <summary>
    /// Defines the payload that is potentially sent with the UseChinaRoute endpoint. You basically
    /// send this to the server if you have to change the state of whether you are using the China
    /// route and the English route back and forth. If you are fine with just whatever is the
    /// current route, then don't send this payload at all to the endpoint.
    /// </summary>
    public class UseChinaRoutePayload : APIPayload {
        public bool UseChinaRoute { get; set; }
    }

    /// <summary>
    /// Defines the payload that is passed to the GetCurrentChallenges endpoint. Since this data can be heavily modified to
    /// affect the game more directly than any of the other client/server interfaces, the payload has definitions
    /// that could be used for debugging purposes.
    /// </summary>
    public class CurrentChallengesPayload : APIPayload {
        /// <summary>
        /// This defines a serverside calculated hash that can be used to see if the client and server
        /// challenge definition data differs in any way. This is so that we can quickly determine whether
        /// the current challenge data needs to be updated by the client. Determined by where they are storing
        /// this challenge data on device.
        /// </summary>
        public string challengeRulesHash { get; set; }

        /// <summary>
        /// This is just a simple field specifying the minimum level for any of the challenges in this packet
        /// to start. If this field is > 0, then there is a guarantee that the returned list of challenges
        /// will have no challenges where (minLevel < minPlayerLevel).
        /// </summary>
        public int minPlayerLevel { get; set; }

        /// <summary>
        /// A list of the active server challenges mentioned above. Sometimes contains no members. Handle null pointer elsewhere.
        /// </summary>
        public List<ChallengeRule> Challenges { get; set; }

        /// Returns the challenge rule with the specified ID. This is the same ID field defined in the challenge
        /// structure.
        /// This function does not modify the state of the this data structure, as there is no use in us
        /// modifying these variables.
        public ChallengeRule FindChallenge(string challengeID) {
            // Challenges is iterated without a null check, so a payload whose list was never set
            // or deserialized as null throws here instead of returning null.
            foreach (ChallengeRule challenge in Challenges) {
                // Ids are compared with ordinal string equality, so the match is case-sensitive
                // and the first rule with an equal Id wins when the list has duplicates.
                if (challenge.Id == challengeID) {
                    return challenge;
                }
            }

            // Null means no rule carries this Id, including when the list is empty; callers must
            // check before using the result.
            return null;
        }
    }

    /// <summary>
    /// Defines a payload that defines if a server function succeeded or not for calls that
    /// barely return any data or are generic enough to not justify a customized response.
    /// </summary>
    public class GenericResultPayload : APIPayload
    {
        /// Defines a simple boolean denoting whether the request succeeded.
        public bool Succeeded { get; set; }

        /// Defines our error code that is meant to be read be code, and displayed on screen.
        /// Should not be used for rendering details on screen.
        public string ErrorMessage { get; set; }
    }
    
    /// <summary>
    /// Defines the payload that is returned with CBApp.CardOfTheDay(APIPayloadType.CardOfTheDay)!
    /// </summary>
    public class CardOfTheDayPayload : APIPayload
    {
        /// <summary>
        /// These are public fields rather than properties, which Newtonsoft.Json serializes the
        /// same way, so the JSON keys are these exact names.
        /// </summary>
        public int         CardOfTheDay                       ;
        /// <summary>
        /// The array always starts with three zeroed slots; a deserialized payload replaces it with
        /// whatever length the JSON array holds.
        /// </summary>
        public int[]       CardsToVoteForTomorrow    = new int[3];
        /// <summary>
        /// A DateTime's Kind travels with it through Json.NET, so a value not created as UTC will
        /// not round-trip as UTC.
        /// </summary>
        public DateTime    TimeStamp                 ; //Defines the UTC time for when the payload was serialized.
    }
}
