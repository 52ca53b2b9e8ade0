/*
 * Runs the game's request classes against the test server from a logged-in run, sending each
 * request and then driving frames with Until until the player model, a popup, a native alert or
 * the server's stored reports show the answer. The tests cover a challenge joined, played, left
 * and its chest opened; refused challenge calls; offers, personal information and cached challenge
 * rules; and device events and battle experiences reported to the server.
 */
using System.Collections.Generic;
using System.Linq;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using DalvodorLogging;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

namespace Siege.Tests.ServerCalls
{
	public class RequestClassTests
	{
		[Fact]
		public void AChallengeIsJoinedPlayedLeftAndItsChestOpened()
		{
			using (var run = Scene.LoggedIn())
			{
				new JoinChallengeWebRequest().Send("weekend1");
				run.Until(() => run.Pmc.player.ChallengeState.id == "weekend1");
				// The token stays null until the callback runs, so the wait below can tell when
				// the answer has come.
				BattleTokenPayload token = null;
				new JoinChallengeBattleWebRequest().Send(payload => token = payload, 0);
				run.Until(() => token != null);
				Assert.False(string.IsNullOrEmpty(token.battleToken));
				new LeaveChallengeWebRequest().Send();
				// Leaving only marks the challenge complete; its id is cleared later, once the
				// chest is opened.
				run.Until(() => run.Pmc.player.ChallengeState.Complete);

				var popup = run.Pmc.mainMenu.chestPopupUI;
				new OpenChallengeChestWebRequest().Send(false);
				// The popup opens on the chest before the server answers.
				Assert.True(popup.openingIndicator.activeSelf);
				Assert.Equal("Challenge Chest", popup.chestNameText.text);
				run.Until(() => !popup.openingIndicator.activeSelf);
				// The gold label shows the reward the popup took from the server's answer.
				Assert.Equal(popup.reward.Gold.ToString(), popup.goldText.text);
				run.Until(() => run.Pmc.player.ChallengeState.id == null);
				Assert.True(run.Pmc.mainMenu.challengeUI.selectionScreen.activeSelf);

				// No finished challenge: no chest, and the popup closes.
				new OpenChallengeChestWebRequest().Send(false);
				// The id is already null here, so this second chest request finds no finished
				// challenge.
				run.Until(() => !popup.popupRoot.activeSelf);
			}
		}

		[Fact]
		public void RefusedChallengeCallsShowWhyOrOfferARestart()
		{
			using (var run = Scene.LoggedIn())
			{
				// With one entry already counted, this join costs gems, and 5 gems are too few, so
				// the server refuses it.
				run.Stored().ChallengeHistory.ChallengeEntryCount["weekend1"] = 1;
				run.Stored().PlayerProgress.Gems = 5;
				new JoinChallengeWebRequest().Send("weekend1");
				run.Until(() => NotEnoughGemsPopup.instance.popupRoot.activeSelf);
				new JoinChallengeWebRequest().Send("nosuchchallenge");
				run.Until(() => InfoPopupUI.instance.infoText.text == "This challenge is not running now.");
				// Neither refused join leaves the player in a challenge.
				Assert.Null(run.Pmc.player.ChallengeState.id);
				// Not in a challenge, no battle: a failed status offers a restart, and the caller
				// still gets its one answer, an empty cancelable token.
				Scene.Alert = null;
				BattleTokenPayload token = null;
				new JoinChallengeBattleWebRequest().Send(payload => token = payload, 0);
				run.Until(() => Scene.Alert != null && token != null);
				// The empty token shows the failed status still answers the caller, with no battle
				// behind it.
				Assert.Equal("", token.battleToken);
				Assert.True(token.isCancelable);
			}
		}

		[Fact]
		public void OffersPersonalInfoAndChallengeRulesRequestsAnswerTheGame()
		{
			using (var run = Scene.LoggedIn())
			{
				// A new player is offered the rules' starter offer; asked again, nothing is new and
				// the reply is empty, so the player stays as it is.
				new CheckNewOffersRequest().Send();
				// OfferInRoute is already set when Send returns, before any frame has run.
				Assert.True(CheckNewOffersRequest.OfferInRoute);
				run.Until(() => run.Pmc.player.OfferState.GetCurrentOffer() != null);
				var offer = run.Pmc.player.OfferState.GetCurrentOffer();
				Assert.Equal(("starter", CurrentOffer.OfferPurchaseType.IAP, "offer_starter"), (offer.Offer, offer.Type, offer.IAPSKU));
				var before = run.Pmc.player;
				// This second offer check is not awaited on its own; the wait on the personal
				// information request below gives it frames too.
				new CheckNewOffersRequest().Send();
				run.Stored().Identities.FacebookHash = "fb1";
				new ClearPersonalInformationWebRequest().Send("a@b.c", "A", "B", "None", 30);
				run.Until(() => run.Stored().Identities.FacebookHash == null);
				// The same player object shows that neither the empty offer reply nor the cleared
				// personal information replaced the player.
				Assert.Same(before, run.Pmc.player);

				// The rules are cached: asked with their hash, the server sends no list and the
				// cached one is kept.
				var cached = JsonConvert.DeserializeObject<CurrentChallengesPayload>(PlayerPrefs.GetString("CachedChallengeRules"));
				Assert.Equal("weekend1", cached.Challenges.Single().Id);
				// Clearing the rules lets the wait below see when the request has set them again.
				run.Game.CurrentChallenges = null;
				new CurrentChallengeRulesWebRequest(null).Send(false);
				run.Until(() => run.Game.CurrentChallenges != null);
				Assert.Equal("weekend1", run.Game.CurrentChallenges.Challenges.Single().Id);
			}
		}

		[Fact]
		public void DeviceEventsAndBattleExperiencesAreReported()
		{
			using (var run = Scene.LoggedIn())
			{
				new SendDeviceEvent().Send("launch", new UserData() { Device = new Dictionary<string, string>() { ["model"] = "test" } });
				new ReportBattleExperience().Send(new BattleExperience() { matchGUID = "m1", disconnectCount = 2 });
				// The game sets this flag once the device event has been sent.
				run.Until(() => PlayerPrefs.GetInt("SentDeviceDetailMetric") == 1);
				var deviceEvent = JsonConvert.DeserializeObject<DeviceEvent>(run.Server.Reports.Single(r => r.Key == "deviceevent").Value);
				Assert.Equal("launch", deviceEvent.EventName);
				Assert.Equal(GameMaster.DeviceIdentifier(), deviceEvent.DeviceIDHash);
				// The battle experience report is awaited on its own rather than taken to have
				// arrived with the device event.
				run.Until(() => run.Server.Reports.Any(r => r.Key == "battleexperience"));
				Assert.Equal(2, JsonConvert.DeserializeObject<BattleExperience>(run.Server.Reports.Single(r => r.Key == "battleexperience").Value).disconnectCount);
			}
		}
	}
}
