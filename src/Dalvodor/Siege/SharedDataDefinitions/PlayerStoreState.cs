/*
 * Holds a player's store data: cards shown per rarity for a store day, deal-refresh allowance,
 * seen and bought counters for each offer, and the live offers for each named track. OfferState
 * ties these together. It keeps current and previous CurrentOffer entries keyed by track name,
 * plus a list of OfferHistory records. Its constructor creates all three collections, so they are
 * non-null right after construction. GetCurrentOffer looks up one track and returns null when that
 * track has no offer.
 */
using System;
using System.Collections.Generic;

namespace Dalvodor.Siege.SharedDataDefinitions
{

	public class PlayerStoreHistory
	{
		public PlayerStoreHistory() { }
				
		public int HistoricalStoreDay { get; set; }
		/// <summary>
		/// Maps each Rarity to a list of ints. It starts null because the constructor creates
		/// nothing.
		/// </summary>
		public Dictionary<Rarity, List<int>> ShownCards { get; set; }		
	}

	public class PlayerStoreDealState
	{
		public PlayerStoreDealState() { }
				
		public bool CanRefreshDeals { get; set; }
		public DateTime LastTimePlayerRefreshedDeals { get; set; }
		public int NumberOfDealRefreshesLeftToday { get; set; }
		public int GemCostToRefreshDeals { get; set; }
		public int TierToUnlockFeature { get; set; }
	}
	
	public class OfferHistory
    {
        public OfferHistory() { }

		public string			Offer {get; set;}
		public int				Seen {get; set;}
		public int				Bought {get; set;}
		public DateTime			FirstSeen {get; set;}
		public DateTime			LastSeen {get; set;}
		public DateTime			LastBought {get; set;}


		public int				SeenSameDay{ get; set; }
		public int				BoughtSameDay{ get; set; }
		public int				BoughtSameRun{ get; set; }

		public int				SeenSameSession { get; set; }
		public int				BoughtSameSession { get; set; }
	}

	public class CurrentOffer
	{
		public enum OfferPurchaseType
		{
			Free,
			IAP,
			Gem,
			Coin,
            /// <summary>
            /// Clear assigns this value. As the fifth member its underlying value is 4, so a
            /// default-initialized Type is Free (0), not NONE.
            /// </summary>
            NONE
		}
		
		public enum OfferTimerMode
		{
			/// <summary>
			/// Off is both the default value (0) and the value Clear assigns.
			/// </summary>
			Off,
			End,
			Maximum,
			Minimum,
		}

        public enum PromoMode
        {
            None,
            Tab,
            GoStore,
            PopUp
        }

        /// <summary>
        /// Resets the fields in place rather than creating a new object. Promo is left as it was.
        /// StartRun becomes DateTime.MinValue because it is not nullable, while End, KeepUntil and
        /// DropAfter become null.
        /// </summary>
        public void Clear()
        {
            Offer = null;
            End = new DateTime?();
            ImageURL = null;
            ButtonText = null;
            Track = null;
            Type =OfferPurchaseType.NONE;
            IAPSKU = null;
            quantity = 0;
            StartRun = DateTime.MinValue;
            KeepUntil = new DateTime?();
            DropAfter = new DateTime?();
		    TimerMode = OfferTimerMode.Off;
            Debug = null;
        }
        public string			Offer {get; set;}
		public string			Track {get; set;}
		public DateTime?		End {get; set;}
		public string			ImageURL {get; set;}
		public string			ButtonText {get; set;}

		public PromoMode		Promo { get; set;}
		public OfferTimerMode	TimerMode { get; set;}
		public OfferPurchaseType	Type {get; set;}
		public string			IAPSKU {get; set;}
		public int				quantity {get; set;}
		public DateTime			StartRun {get; set;}
		public DateTime?		KeepUntil {get; set;}
		public DateTime?		DropAfter {get; set;}

        public string           Debug { get; set; }
	}

    public class OfferState
    {
        public OfferState() {
            if (CurrentOffers == null)
                CurrentOffers = new Dictionary<string, CurrentOffer>();
            if (PreviousOffers == null)
                PreviousOffers = new Dictionary<string, CurrentOffer>();
            if (OfferHistory == null)
                OfferHistory = new List<OfferHistory>();
        }

        /// <summary>
        /// Static and not readonly, so one value is shared by every OfferState.
        /// </summary>
        public static int OfferTracks = 3;

        public Dictionary<string, CurrentOffer> CurrentOffers { get; set; }
        public Dictionary<string, CurrentOffer> PreviousOffers { get; set; }
        public List<OfferHistory> OfferHistory { get; set; }

        /// <summary>
        /// Re-creates CurrentOffers if it was set to null after construction, then returns the
        /// offer for the track, or null. With no argument it looks up "shopa1". Keys match with the
        /// default case-sensitive string comparison.
        /// </summary>
        public CurrentOffer GetCurrentOffer(string track = "shopa1")
        {
            if (CurrentOffers == null)
                CurrentOffers = new Dictionary<string, CurrentOffer>();

            if (CurrentOffers.ContainsKey(track))
                return CurrentOffers[track];
            else
                return null;
        }
    }
}
