using System;
using System.Linq;
using System.Net.Http;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
using Siege.Tests.Game;
using UnityEngine;
using Xunit;

namespace Siege.Tests.Rewards
{
	public class CardOfDayVotingUITests
	{
		static CardOfDayVotingUI Screen()
		{
			var ui = new GameObject("CardOfDayVoting").AddComponent<CardOfDayVotingUI>();
			ui.votingOptions = Enumerable.Range(0, 3).Select(i => {
				var card = new GameObject("Card" + i).AddComponent<DeckBuildingCardUI>();
				card.gameObject.AddComponent<CanvasGroup>();
				return new CardVotingOpions() { cardUI = card, voteButton = new GameObject("Vote"), checkmark = new GameObject("Check"),
					scaleRect = card.GetComponent<RectTransform>(), voteControls = new GameObject("Controls").AddComponent<CanvasGroup>().GetComponent<RectTransform>() };
			}).ToArray();
			ui.cardMoveDuration = ui.controlsMoveDuration = 0.2f;
			return ui;
		}

		// The card of the day and the three cards the server offers for tomorrow, in its order.
		static CardOfTheDayPayload ServerCards(GameRun run)
		{
			using (var http = new HttpClient())
			{
				return JsonConvert.DeserializeObject<CardOfTheDayPayload>(http.GetStringAsync(run.Server.ApiUrl + "cardoftheday").Result);
			}
		}

		// The vote is in the menu scene; the start of the session opens it.
		static CardOfDayVotingUI OpenedAtLogin(GameRun run)
		{
			RewardScene.Build();
			var ui = Screen();
			UnityEngine.Random.InitState(1);
			run.Login();
			Assert.True(run.RunUntil(() => ui.popupHandler.IsDisplayed));
			Assert.True(run.RunUntil(() => ui.noVoteButton.activeSelf));
			return ui;
		}

		[Fact]
		public void TheSessionOpensTheVoteWhichSendsTheCardsPlaceInTheServersOrderAndHidesForTheDay()
		{
			using (var run = new GameRun())
			{
				var ui = OpenedAtLogin(run);
				var cards = ServerCards(run);
				var options = cards.CardsToVoteForTomorrow;
				Assert.All(ui.votingOptions, option => Assert.True(option.voteButton.activeSelf));
				// Today's card is marked wherever a card view shows it.
				var card = new GameObject("Card").AddComponent<DeckBuildingCardUI>();
				card.RefreshUI(cards.CardOfTheDay, true);
				Assert.True(card.cardOfTheDayBorder.gameObject.activeSelf);

				// The slots show the offered cards shuffled; vote for one that moved.
				var shown = ui.votingOptions.Select(option => Array.IndexOf(SpriteManager.instance.cardSprites, option.cardUI.icon.sprite)).ToArray();
				Assert.Equal(options.OrderBy(id => id), shown.OrderBy(id => id));
				int slot = Enumerable.Range(0, 3).First(i => shown[i] != options[i]);
				ui.Vote(slot);
				Assert.Equal(Enumerable.Range(0, 3).Select(i => i == slot), ui.votingOptions.Select(option => option.checkmark.activeSelf));
				Assert.False(ui.noVoteButton.activeSelf);

				Assert.True(run.RunUntil(() => !ui.popupHandler.IsDisplayed));
				var votes = run.Server.VotesFor(DateTime.UtcNow.Date);
				Assert.Equal(1, votes[Array.IndexOf(options, shown[slot])]);
				Assert.Equal(1, votes.Sum());
				Assert.True(ui.VotedToday());
			}
		}

		[Fact]
		public void SkippingOrAnUnansweredVoteDecideWhetherThePopupComesBackToday()
		{
			using (var run = new GameRun())
			{
				var ui = OpenedAtLogin(run);
				var options = ServerCards(run).CardsToVoteForTomorrow;

				// No answer: the day is not marked, so the popup may show again.
				run.Server.Stop();
				ui.Vote(0);
				run.RunFrames(120);
				Assert.False(ui.VotedToday());

				// Skipping marks the day without asking the server.
				ui.NoVote();
				Assert.True(ui.VotedToday());
				Assert.True(run.RunUntil(() => !ui.popupHandler.IsDisplayed));
				Assert.Equal(0, run.Server.VotesFor(DateTime.UtcNow.Date).Sum());

				// Shown again the same day, it hides at once and sets nothing up.
				ui.votingOptions[0].voteButton.SetActive(true);
				ui.ShowVotingUI(options);
				Assert.False(ui.popupHandler.IsDisplayed);
				Assert.True(ui.votingOptions[0].voteButton.activeSelf);
			}
		}
	}
}
