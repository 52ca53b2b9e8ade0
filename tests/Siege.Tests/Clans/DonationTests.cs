/*
 * Tests clan donations against the game run's server, and the clan message history. The first test
 * logs in and has both the server's stored player and the client own five of card 1. It builds a
 * request row with a donate button and drives the button's pointer events across frames until the
 * request is full. It then checks the server's request count, gold and cards. The second test
 * feeds the history more messages than it keeps and checks which remain.
 */
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
using Siege.Tests.Game;
using UnityEngine;
using Xunit;

namespace Siege.Tests.Clans
{
	public class DonationTests
	{
		[Fact]
		public void PressingAndHoldingDonateGivesCardsUntilTheRequestIsFull()
		{
			using (var run = new GameRun())
			{
				run.Login();
				// Server and client copies both get five of card 1, so either side has cards to
				// give.
				var stored = run.Server.Players[run.Pmc.sessionToken];
				stored.ClanID = "wolves";
				stored.GetCardById(1, false).Quantity = 5;
				run.Pmc.player.GetCardById(1, false).Quantity = 5;
				int gold = stored.PlayerProgress.Gold;
				var request = new ClanMessage() { id = "req-1", messageType = ClanMessageType.DonationRequest, ClanId = "wolves", InitiatingPlayer = "mate", CardRequest = 1, TotalAllowed = 3, TotalDonated = 1 };
				run.Server.DonationRequests[request.id] = request;

				var row = new GameObject("Request").AddComponent<DonationRequestMessageUI>();
				// The JSON round trip gives the row its own copy; the final checks read the
				// server's request object.
				row.Initialize(JsonConvert.DeserializeObject<ClanMessage>(JsonConvert.SerializeObject(request)));
				var button = row.donateButton.AddComponent<DonateButtonUI>();
				button.donationUI = row;
				Assert.Equal("Swordsman", row.cardNameLabel.text);
				Assert.Equal("1/3", row.donatedLabel.text);

				// A press gives one card and earns the common card's gold.
				button.OnPointerDown(null);
				button.OnPointerUp(null);
				Assert.True(run.RunUntil(() => row.donatedLabel.text == "2/3"));
				// One press and release gives one card, and a common card earns 5 gold.
				Assert.Equal(gold + 5, run.Pmc.player.PlayerProgress.Gold);

				// Held past a second, it gives on until the request is full, and no more.
				button.OnPointerDown(null);
				Assert.True(run.RunUntil(() => row.donatedLabel.text == "3/3"));
				Assert.False(row.donateButton.activeSelf);
				run.RunFrames(60);
				button.OnPointerUp(null);
				run.RunFrames(30);
				Assert.Equal(3, request.TotalDonated);
				// Two donations of 5 gold each; five cards less the two given leaves three.
				Assert.Equal(gold + 10, stored.PlayerProgress.Gold);
				Assert.Equal(3, run.Pmc.player.GetCardById(1, false).Quantity);
			}
		}

		[Fact]
		public void HistoryKeepsPersistentMessagesOnceByIdAndTheLast75()
		{
			var history = new ClanMessageHistory();
			// Then 80 chats, and m79 again as a donation request with two donated.
			history.AddMessage(new ClanMessage() { id = "kick", messageType = ClanMessageType.KickPlayer });
			for (int i = 0; i < 80; i++)
			{
				history.AddMessage(new ClanMessage() { id = "m" + i, messageType = ClanMessageType.Chat, MessageText = "hi" });
			}
			history.AddMessage(new ClanMessage() { id = "m79", messageType = ClanMessageType.DonationRequest, TotalDonated = 2 });

			var kept = new System.Collections.Generic.List<ClanMessage>(history.GetMessageHistory());
			// Of the distinct ids, only the last 75, m5 to m79, remain, and m79 holds the update
			// at the end instead of appearing twice.
			Assert.Equal(75, kept.Count);
			Assert.Equal("m5", kept[0].id);
			Assert.Equal(2, kept[74].TotalDonated);
		}
	}
}
