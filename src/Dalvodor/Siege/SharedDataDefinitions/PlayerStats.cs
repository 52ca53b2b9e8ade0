using System;

namespace Dalvodor.Siege.SharedDataDefinitions
{
	/// <summary>
	/// Plain record exchanged between client and server; the parameterless constructor lets
	/// Newtonsoft.Json create it before filling properties.
	/// </summary>
	public class PlayerStats
	{
		public PlayerStats() { }

		public int LoginCount { get; set; }
		public int ConsecutiveDaysLoggedIn { get; set; }
		/// <summary>
		/// DateTime defaults to DateTime.MinValue, so an unset login date reads as MinValue rather
		/// than null.
		/// </summary>
		public DateTime LastLogin { get; set; }
		public DateTime NextToLastLogin { get; set; }
		public DateTime FirstLogin { get; set; }
		public string LastClientVersion { get; set; }
        public int Wins { get; set; }                               // Number of times won attacking or defending
        public int Losses { get; set; }                             // Number of times lost attacking or defending
        public int Draws { get; set; }                              // Number of times player has timed out on attacks and defenses
        /// <summary>
        /// Kept separately from the three counters, so it only matches their sum if every update
        /// changes both.
        /// </summary>
        public int TotalGames { get; set; }                         // Wins + Losses + Draws
        public DateTime NextDailyChallenge { get; set; }
        public int GemsBought { get; set; }                         // Tracked but does not issue gems.  Gems issued from server only.
        public int GoldBought { get; set; }                         // Tracked but does not issue gold.  Gold issued from server only.
        public int DustBought { get; set; }                         // Tracked but does not issue dust.  Dust issued from server only.
        public int ThreeStarWins { get; set; }                      // Count of 3 star wins for ladder battles.
		public int HighestVictoryPoints { get; set; }				// Highest tier player has reached.
		public int ChestsBought { get; set; }						// Tracked but does not issue chests.
		public int ChestsWon { get; set; }							//  Battle awarded chests
        public int FreeChestsOpened { get; set; }					// Player opened a chest.
        public int ChampionChestsOpened { get; set; }				// Player opened a chest.
        public int TotalDonationsRecieved { get; set; }
        public int WeeklyDonated { get; set; }                      // Reset weekly
        public int TotalDonated { get; set; }
        public int TotalRuneContribution { get; set; }              // "point" contributed to season runes
        public int WeeklyWins { get; set; }

        //While these are ultimately,  redundant,  they would allow us to track the player stats without having to
        // dig into every battle.
        public int AlltimeBattles { get; set; }
        public int CurrentWinStreak { get; set; }
        public int CurrentLossStreak { get; set; }
        public int CurrentDrawStreak { get; set; }
        /// <summary>
        /// Separate from the loss and draw streaks, since a draw after a loss keeps this running
        /// while resetting the loss streak.
        /// </summary>
        public int CurrentNonWinStreak { get; set; }
        public int BestTier { get; set; }
        public DateTime LastBattle { get; set; }
		public DateTime LastWin { get; set; }

		public DateTime    LastRatedGame { get; set; }
		public string	   LastRatedVersion { get; set; }

        /// <summary>
        /// A DateTime rather than a flag, so the reset time is compared against the clock on each
        /// check.
        /// </summary>
        public DateTime NextWeeklyStatReset { get; set; }
		public DateTime NextClanChestReset { get; set; }
        // tracked by stat reset
        
		public int CardsDonatedToday { get; set; }
		public int DonationGoldEarnedToday { get; set; }
		public int GoldRewardedBattlesToday { get; set; }

		public DateTime LastNewCardDate { get; set; }
		// new card(s) was last added to this player's collection
	}
}
