/*
 * Tracks rune progress for one season: rune points earned and spent, cards upgraded and donated, a
 * RuneStat with level and last-use time for each rune, and the rank awards collected.
 */
using System;
using System.Collections.Generic;

namespace Dalvodor.Siege.SharedDataDefinitions
{
	public class RuneStat
	{
		public RuneStat()
		{ }

		public int     RuneId { get; set; }
		public int     Level { get; set; }
		public DateTime LastUsed { get; set; }
		public bool     CooldownBoosted { get; set; }
	}

	public class SeasonStats
	{
		/// <summary>
		/// Creates both lists here, so a new instance starts with empty lists rather than null.
		/// </summary>
		public SeasonStats()
		{
			Runes = new List<RuneStat>();
			RankCompleteAwardCollected = new List<RuneRank>();
		}

		public int               SeasonId { get; set; }
		public int               RunePoints { get; set; }
		public List<RuneStat>    Runes { get; set; }
		public int               RunePointsSpent { get; set; }
		public int               CardsUpgraded { get; set; }
		public int               CardsDonated { get; set; }
		public List<RuneRank>	RankCompleteAwardCollected { get; set; }
	}
}
