/*
 * Tests the ranking row that shows a player's rank, victory points and rank change on the
 * leaderboards. Init stores each rank under the key it is given and compares it with the rank
 * stored before. OnScrollCentered starts the points count-up, which runs over engine frames.
 */
using Dalvodor.Siege.Game;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Siege.Tests.Rewards
{
	public class RankingProgressUITests
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so each test starts with a fresh engine loop.
		/// </summary>
		public RankingProgressUITests() { EngineLoop.Reset(); }

		static RankingProgressUI Row()
		{
			var row = new GameObject("Ranking").AddComponent<RankingProgressUI>();
			// The arrows get coloured images so the test can check that the change label takes its
			// arrow's colour.
			row.upArrow.AddComponent<Image>().color = Color.green;
			row.downArrow.AddComponent<Image>().color = Color.red;
			return row;
		}

		/// <summary>
		/// Builds a top list of players with only their ids, in the order given.
		/// </summary>
		static JArray Board(params string[] ids)
		{
			var board = new JArray();
			foreach (var id in ids) board.Add(new JObject() { ["PublicProfileID"] = id });
			return board;
		}

		[Fact]
		public void RowShowsRankAndCountsTheVictoryPointsUpWhenFirstCentred()
		{
			var row = Row();
			row.Init("Ann", 3, 1200, "PreviousGlobalRank", false, null);
			Assert.Equal("Ann", row.nameLabel.text);
			// Rank 3 is zero-based and is shown as 4.
			Assert.Equal("4", row.rankLabel.text);
			Assert.False(row.firstPlaceIcon.activeSelf);
			Assert.Equal("0", row.vpLabel.text);
			// Nothing stored before: no change shown.
			Assert.False(row.diffContainer.activeSelf);

			row.OnScrollCentered();
			EngineLoop.Run(20);
			// After 20 frames the count is partway between 0 and 1200; after 60 more it has
			// reached 1200.
			Assert.InRange(int.Parse(row.vpLabel.text), 1, 1199);
			EngineLoop.Run(60);
			Assert.Equal("1200", row.vpLabel.text);

			// Filled again, the row counts up its new points at its next centring.
			row.Init("Ann", 3, 900, "PreviousGlobalRank", false, null);
			row.OnScrollCentered();
			EngineLoop.Run(80);
			Assert.Equal("900", row.vpLabel.text);
		}

		[Fact]
		public void RankChangeSinceLastViewShowsUnlessTheSeasonChanged()
		{
			var row = Row();
			row.Init("Ann", 5, 10, "PreviousFriendRank", false, null);
			row.Init("Ann", 2, 10, "PreviousFriendRank", false, null);
			Assert.True(row.diffContainer.activeSelf);
			// The rank went from 5 to 2 under the same key, which is a rise of 3, shown as +3 in
			// the up arrow's green.
			Assert.Equal("+3", row.diffLabel.text);
			Assert.True(row.upArrow.activeSelf);
			Assert.Equal(Color.green, row.diffLabel.color);

			row.Init("Ann", 4, 10, "PreviousFriendRank", true, null);
			// When the season has changed, no change is shown, although the arrow still follows
			// the rank's direction, here down from 2 to 4.
			Assert.False(row.diffContainer.activeSelf);
			Assert.True(row.downArrow.activeSelf);

			// The top list is matched by id: the leader "b" was second last time.
			row.Init("Bo", 1, 10, "PreviousTopRanking", false, Board("a", "b"));
			row.Init("Bo", 0, 10, "PreviousTopRanking", false, Board("b", "a"));
			Assert.True(row.firstPlaceIcon.activeSelf);
			// Rank 0 shows the first-place icon in place of the number.
			Assert.False(row.rankLabel.gameObject.activeSelf);
			Assert.Equal("+1", row.diffLabel.text);
		}
	}
}
