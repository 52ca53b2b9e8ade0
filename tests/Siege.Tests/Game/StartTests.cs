/*
 * Tests the game's start against the game run's server. A normal start logs the server's one
 * player in and loads the rulesets and challenges. An unreachable server keeps the network issue
 * shown and the server buttons off. A maintenance status, and then a game version below the
 * server's minimum, each stop the start with an alert whose button restarts it, until login
 * succeeds.
 */
using System.Linq;
using Dalvodor.Siege.Game;
using UnityEngine;
using Xunit;

namespace Siege.Tests.Game
{
	public class StartTests
	{
		[Fact]
		public void StartLogsInTheServersPlayerAndLoadsTheRules()
		{
			using (var run = new GameRun())
			{
				run.Login();
				// Single also asserts that the login stored exactly one player.
				var stored = run.Server.Players.Single();
				Assert.Equal(stored.Key, run.Pmc.sessionToken);
				Assert.Equal(stored.Value.PublicProfileID, run.Pmc.player.PublicProfileID);
				Assert.Equal(stored.Value.PlayerProgress.Gold, run.Pmc.player.PlayerProgress.Gold);
				Assert.NotNull(run.Game.Ruleset);
				Assert.NotNull(run.Game.BattleRuleset);
				Assert.NotNull(run.Game.CurrentChallenges);
				Assert.Equal(LoginState.LoggedIn, WebServiceAPI.instance.loginState);
			}
		}

		[Fact]
		public void UnreachableServerShowsTheNetworkIssueAndKeepsRetrying()
		{
			using (var run = new GameRun(serverUp: false))
			{
				Assert.True(run.RunUntil(() => NetworkIssueDisplay.instance.issueDisplay.activeSelf));
				// Thirty more frames of retrying still give no player.
				run.RunFrames(30);
				Assert.Null(run.Pmc.player);
				Assert.False(Dalvodor.Siege.Game.ButtonLimiter.ServerButtonsEnabled);
			}
		}

		[Fact]
		public void ServerDownForMaintenanceStopsTheStartUntilTheAlertRestartsIt()
		{
			using (var run = new GameRun())
			{
				var sdk = DravaRio.DravaRioSDK.Instance;
				run.Server.Status = new Newtonsoft.Json.Linq.JObject() { ["status"] = "maintenance", ["message"] = "Back soon" };
				// Cleared so the wait sees the new alert, not an old one.
				sdk.AlertMessage = null;
				Assert.True(run.RunUntil(() => sdk.AlertMessage == "Back soon"));
				run.RunFrames(30);
				Assert.Null(run.Pmc.player);

				run.Server.Status = new Newtonsoft.Json.Linq.JObject() { ["status"] = "up" };
				// A version older than the server's minimum stops the start with the update alert.
				string version = run.Game.GameVersion;
				run.Game.GameVersion = "1.14.9";
				// The alert's button restarts the start sequence.
				sdk.AlertButtonPressed();
				Assert.True(run.RunUntil(() => sdk.AlertMessage == "A new version of the game is out. Please update to keep playing."));
				Assert.Null(run.Pmc.player);

				run.Game.GameVersion = version;
				// With the version restored, the next restart logs in.
				sdk.AlertButtonPressed();
				run.Login();
			}
		}
	}
}
