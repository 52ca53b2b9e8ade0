/*
 * Drives the client's web service calls for battles, leaderboards, social account links, card
 * donations, achievements, pings and traces against the server behind run.Server. Each call goes
 * through WebServiceAPI.instance, and the test then polls with run.Until, because replies land
 * over later frames rather than at once. run.Stored() is the server's record of the player, which
 * the test edits before a call. run.Pmc.player is the client's copy, which changes only when a
 * reply arrives.
 */
using System.Collections.Generic;
using System.Linq;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;
using Xunit;

namespace Siege.Tests.ServerCalls
{
	public class BattleAndSocialCallsTests
	{
		[Fact]
		public void MatchmakingAndTheMatchResultAnswerTheBattleAndItsHeaderLogAndProfileAreServed()
		{
			using (var run = Scene.LoggedIn())
			{
				var api = WebServiceAPI.instance;
				// The test makes the coordinator's calls itself: inactive, it joins no battle of its own.
				var holder = new GameObject("Battle");
				holder.SetActive(false);
				var coordinator = holder.AddComponent<BattleRelayGameCoordinator>();
				// Replies to RequestMatchResults below reach the coordinator through this global,
				// since that call is not handed the coordinator.
				GameCoordinator.instance = coordinator;
				BattleTokenPayload token = null;
				api.JoinBattle(payload => token = payload);
				// Widening and cancelling below both need an open search, so the test waits until
				// the reply says the search may still be cancelled.
				run.Until(() => token != null && token.isCancelable);
				// Widening to step 1 succeeds, and its reply writes battleToken onto the
				// coordinator passed in, which the next wait sees.
				api.IncreaseMatchMaking(coordinator, token.battleToken, 1);
				run.Until(() => coordinator.battleToken == token.battleToken);
				bool cancelled = false;
				api.CancelBattle(token.battleToken, () => cancelled = true);
				run.Until(() => cancelled);
				// A cancelled search is gone: widening it fails, and a restart is offered.
				coordinator.battleToken = null;
				Scene.Alert = null;
				api.IncreaseMatchMaking(coordinator, token.battleToken, 2);
				run.Until(() => Scene.Alert != null);
				Assert.Null(coordinator.battleToken);

				// Set to false first, so the later True shows that the match result switched it
				// on.
				TierUI.DoTierChangeAnimation = false;
				// 90 points before the win, and 120 after it, means this win adds 30 and moves the
				// player from tier 0 into tier 1.
				run.Stored().PlayerProgress.VictoryPoints = 90;
				token = null;
				api.JoinBattle(payload => token = payload);
				run.Until(() => token != null);
				// The battle is ended on the server before the client asks for the result. The
				// rise in points below shows the logged-in player is Player0.
				run.Server.EndBattle(token.battleToken, WinningPlayer.Player0, new BattleLog());
				api.RequestMatchResults(run.Pmc, "ladder", token.battleToken);
				run.Until(() => coordinator.battleRewards != null);
				Assert.Equal(120, run.Pmc.player.PlayerProgress.VictoryPoints);
				Assert.Equal(1, run.Pmc.player.PlayerProgress.Tier);
				Assert.True(TierUI.DoTierChangeAnimation);
				Assert.Equal(0, TierUI.PreviousTier);

				List<BattleHeader> headers = null;
				BattleLog log = null;
				PlayerProfile profile = null;
				api.GetPlayerBattleHeaders(run.Pmc.player.PublicProfileID, list => headers = list);
				api.GetBattleLog(token.battleToken, battleLog => log = battleLog);
				api.GetPublicPlayerProfile(run.Pmc.player.PublicProfileID, publicProfile => profile = publicProfile);
				run.Until(() => headers != null && log != null && profile != null);
				// Single needs exactly one header, so the cancelled search left no header of its
				// own.
				Assert.Equal(token.battleToken, headers.Single().matchGUID);
				Assert.Equal(token.battleToken, log.header.matchGUID);
				Assert.Equal(run.Pmc.player.DisplayName, profile.DisplayName);
				// No such player: the failed status offers a restart, and no profile is handed on.
				Scene.Alert = null;
				api.GetPublicPlayerProfile("nobody", publicProfile => profile = publicProfile);
				run.Until(() => Scene.Alert != null && profile == null);
			}
		}

		[Fact]
		public void LeaderboardsFillTheLeaderboardPage()
		{
			using (var run = Scene.LoggedIn())
			{
				var api = WebServiceAPI.instance;
				var board = LeaderboardUI.instance;
				// Region and country are set on both copies, so every filter below matches the
				// player, and Single expects that player to be the only entry.
				run.Stored().Info.ContinentCode = run.Pmc.player.Info.ContinentCode = "EU";
				run.Stored().Info.CountryCode = run.Pmc.player.Info.CountryCode = "DE";
				foreach (var filter in new[] { LeaderboardFilter.Global, LeaderboardFilter.Regional, LeaderboardFilter.Country })
				{
					// Nulled so the wait sees this filter's reply, not the previous one.
					board.entries = null;
					api.QueryPlayerLeaderboard(filter, run.Pmc.player);
					run.Until(() => board.entries != null);
					Assert.Equal(run.Pmc.player.PublicProfileID, (string)board.entries.Single()["PublicProfileID"]);
				}
				// The friend board raises showingFriends instead, and again holds only the
				// player's own entry.
				api.QueryFriendLeaderboard(run.Pmc.player);
				run.Until(() => board.showingFriends);
				Assert.Single(board.entries);
			}
		}

		[Fact]
		public void AnotherDeviceTakesThePlayerBySocialAccountAndRestarts()
		{
			using (var run = Scene.LoggedIn())
			{
				var api = WebServiceAPI.instance;
				string id = run.Pmc.player.id;
				// The stored identity hash shows that the link reached the server's player.
				api.AsscoiateSocialID("fb1", "Facebook");
				run.Until(() => run.Stored().Identities.FacebookHash == "fb1");
				// Moves a second social id onto this player, and the client copy shows it after
				// the reply.
				new MoveSocialIDToPlayerWebRequest().Send("GameCenter", "gc1");
				run.Until(() => run.Pmc.player.Identities.GameCenterHash == "gc1");
				// A new device has a player of its own until it is linked.
				SystemInfo.deviceUniqueIdentifier = System.Guid.NewGuid().ToString();
				// After the restart and login, the new device id gets a different player, as the
				// NotEqual below shows.
				run.Game.TryARestart();
				run.Login();
				Assert.NotEqual(id, run.Pmc.player.id);
				// Linking the device to the old social account drops the client's player, and it
				// stays null until the next login.
				api.LinkDeviceToPlayerSocial("Facebook", "fb1");
				run.Until(() => run.Pmc.player == null);
				run.Login();
				Assert.Equal(id, run.Pmc.player.id);
				// The new device is added to the old player's device hashes, so the login above
				// found that player.
				Assert.Contains(SystemInfo.deviceUniqueIdentifier, run.Pmc.player.AssociatedDeviceHashes);
			}
		}

		[Fact]
		public void ADonorAtTheDailyLimitMayDonateAgainOnANewDay()
		{
			using (var run = Scene.LoggedIn())
			{
				var donor = run.Stored();
				donor.ClanID = "wolves";
				donor.GetCardById(1, false).Quantity = 1;
				// The earned count is already at the day's limit, so only the day change below can
				// let this donation through.
				donor.Stats.DonationGoldEarnedToday = 20;
				// Last seen yesterday.
				donor.StoreHistory.HistoricalStoreDay--;
				// A request in the donor's clan for card 1, allowing up to 3 copies; the donor
				// holds one copy of card 1.
				run.Server.DonationRequests["req-1"] = new ClanMessage() { id = "req-1", ClanId = "wolves", InitiatingPlayer = "mate", CardRequest = 1, TotalAllowed = 3 };
				ProcessActionQueuePayload answer = null;
				new DonateCardWebRequest().Send("req-1", payload => answer = payload);
				run.Until(() => answer != null);
				// The one processed action pays 5 gold, so the donation went through despite the
				// 20 already earned.
				Assert.Equal(5, answer.ProcessedActions.Single().donationGoldReward);
			}
		}

		[Fact]
		public void AchievementPingAndTraceCallsReachTheServer()
		{
			using (var run = Scene.LoggedIn())
			{
				var api = WebServiceAPI.instance;
				int gems = run.Pmc.player.PlayerProgress.Gems;
				// LevelA is done in one step and gives 10 gems.
				api.AddProgToAchievement(AchievementId.LevelA, 1, run.Pmc);
				run.Until(() => run.Pmc.player.PlayerProgress.Gems == gems + 10);
				Assert.Equal("Achievement complete: Rising Star", run.Pmc.mainMenu.floatingText.text);

				// The champion chest timer ran out while the player waited: the ping brings it.
				run.Stored().NextChampionChest = System.DateTime.UtcNow.AddMinutes(-1);
				run.Stored().ChampionChestCount = 0;
				// The ping reply carries the chest count the server worked out from the expired
				// timer.
				api.ServerPing(run.Pmc);
				run.Until(() => run.Pmc.player.ChampionChestCount == 1);

				api.DoWebTraceMessage("crash", "stack");
				// The server files a trace under "trace/" plus its name, with the body as the
				// value.
				run.Until(() => run.Server.Reports.Any(r => r.Key == "trace/crash" && r.Value == "stack"));
			}
		}
	}
}
