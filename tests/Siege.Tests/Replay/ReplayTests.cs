/*
 * Plays a full ladder battle on one device, records it, stores it on the test server, and then
 * replays the fetched log. The replay must reach the same frame, winner, destruction points and
 * hash while the viewpoint is switched partway through. RecordingQueue sits between the game and
 * its merged command queue and keeps each turn's actions, the way the relay builds a battle log.
 * ReplayScene sets up the replay before the scene is created. A second test checks that a log on
 * rules the server does not have sends the player back to the main menu with a message.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Siege.Tests.Battle;
using Siege.Tests.Game;
using UnityEngine;
using Xunit;

namespace Siege.Tests.Replay
{
	public class ReplayTests
	{
		/// <summary>
		/// Records each turn's merged actions, as the relay records a battle's log.
		/// </summary>
		sealed class RecordingQueue : ICommandQueue
		{
			/// <summary>
			/// All actions still go through the merged queue; this class only records what the
			/// queue returns.
			/// </summary>
			readonly MergedCommandQueue queue = new MergedCommandQueue();
			readonly GameSimulationContext context;
			public readonly List<BattleLog.LockstepFrameActions> Frames = new List<BattleLog.LockstepFrameActions>();

			public RecordingQueue(GameSimulationContext context) { this.context = context; }

			public void AddPlayerCommand(GameAction action) { queue.AddPlayerCommand(action); }

			public LockstepCommand GetCommandForFrame(ILockstepSimulation simulation)
			{
				var command = (ComboCommand)queue.GetCommandForFrame(simulation);
				// Turns with no actions are left out, so the log holds only the frames where
				// something was played.
				if (command.gameActions.Count > 0) {
					Frames.Add(new BattleLog.LockstepFrameActions() { lockstepFrameNumber = context.simulationManager.LockStepTurnID, frameActions = command.gameActions });
				}
				return command;
			}
		}

		static ReplayGameCoordinator ReplayScene(BattleLog log)
		{
			// The log is handed over before the coordinator is created, so the scene starts from
			// it.
			ReplayGameCoordinator.SetupReplay(log, 0);
			return BattleScene.Create<ReplayGameCoordinator>((replay, cameras) => {
				replay.sceneCameraControls = cameras;
				// The second camera is turned off, leaving one view, as in replay mode.
				cameras[1].gameObject.SetActive(false);
				replay.gameObject.AddComponent<ReplayControlUI>();
			});
		}

		[Fact]
		public void ARecordedLocalBattleFetchedFromTheServerReplaysToTheSameEndWhileTheViewpointSwitches()
		{
			using (var run = new GameRun())
			{
				run.Login();
				// The game's player and another device's player join one ladder battle.
				BattleTokenPayload token = null;
				WebServiceAPI.instance.JoinBattle(payload => token = payload);
				Assert.True(run.RunUntil(() => token != null));
				using (var http = new HttpClient())
				{
					// A second device authenticates over plain HTTP, adding a second session to
					// the server.
					http.PostAsync(run.Server.ApiUrl + "authenticate", new FormUrlEncodedContent(new Dictionary<string, string>() { ["deviceID"] = "other" })).Result.EnsureSuccessStatusCode();
					// Two sessions exist now, so the one that is not the game's own belongs to the
					// other device.
					string other = run.Server.Players.Keys.Single(key => key != run.Pmc.sessionToken);
					http.GetAsync(run.Server.ApiUrl + "player/" + other + "/joinbattle").Result.EnsureSuccessStatusCode();
				}
				// false sorts before true, so the game's own player comes first and becomes player
				// 0.
				var players = run.Server.Players.OrderBy(session => session.Key != run.Pmc.sessionToken).Select(session => session.Value).ToArray();

				// They play it on one device.
				var local = BattleScene.Create<LocalGameCoordinator>((battle, cameras) => {
					battle.sceneCameraControls = cameras;
					battle.playerModelProvider.SavePlayer(0, players[0]);
					battle.playerModelProvider.SavePlayer(1, players[1]);
				});
				BattleScene.Until(() => local.gameSimulationContext != null);
				var played = local.gameSimulationContext;
				var recording = new RecordingQueue(played);
				// The queue is swapped before the game starts running, so no turn's actions are
				// played before recording begins.
				played.commandQueue = recording;
				BattleScene.Until(() => played.gameRunning);
				BattleScene.PlayToTheEnd(local);
				run.Server.EndBattle(token.battleToken, played.winner, new BattleLog() {
					rulesetId = run.Game.BattleRuleset.RulesetVersion,
					gameSeed = local.gameSeed,
					lockstepFrameActions = recording.Frames,
					lastSimulationFrame = played.lockstepSimulation.SimulationFrame
				});
				run.Pmc.gameplayUI.LeaveButtonClick();
				BattleScene.Until(() => GameCoordinator.instance == null);

				// Found in the player's battles and fetched; the game has moved on to other rules
				// since, so the replay fetches the battle's own.
				BattleLog log = null;
				WebServiceAPI.instance.GetPlayerBattleHeaders(run.Pmc.player.PublicProfileID, headers => WebServiceAPI.instance.GetBattleLog(headers.Single().matchGUID, fetched => log = fetched));
				Assert.True(run.RunUntil(() => log != null));
				string playedVersion = run.Game.BattleRuleset.RulesetVersion;
				// The client's ruleset version is changed after play, so the replay can only match
				// if it loads the ruleset named in the log.
				run.Game.BattleRuleset.RulesetVersion = "0";
				var replay = ReplayScene(log);
				Assert.True(run.RunUntil(() => replay.gameSimulationContext != null));
				var replayed = replay.gameSimulationContext;
				Assert.Equal(playedVersion, replayed.ruleset.RulesetVersion);
				// The viewpoint is switched mid-battle, at frame 300, to check that switching does
				// not change the simulation.
				BattleScene.Until(() => replayed.lockstepSimulation.SimulationFrame >= 300);
				ReplayControlUI.instance.SwitchViewpointButtonClick();
				// 3000 is the limit passed to Until for the replay to finish.
				BattleScene.Until(() => replayed.gameComplete, 3000);

				Assert.Equal(played.lockstepSimulation.SimulationFrame, replayed.lockstepSimulation.SimulationFrame);
				Assert.Equal(played.winner, replayed.winner);
				Assert.Equal(played.playerDestructionPoints, replayed.playerDestructionPoints);
				// The replay's hash also carries the match's bracket and GUID.
				Assert.Equal(replay.ContributeToHash(played.simulationManager.SimulationHash), replayed.simulationManager.SimulationHash);
				// Seen from player 1's side now, whom player 0 beat.
				Assert.Equal(WinningPlayer.Player0, replayed.winner);
				Assert.Equal("Defeat", run.Pmc.gameplayUI.resultText.text);
			}
		}

		[Fact]
		public void ALogOnRulesTheServerDoesNotHaveLeavesWithTheMessage()
		{
			using (var run = new GameRun())
			{
				run.Login();
				ReplayScene(new BattleLog() { rulesetId = "unknown", header = new BattleHeader() });
				Assert.True(run.RunUntil(() => GameCoordinator.instance == null));
				Assert.True(run.Pmc.mainMenu.gameObject.activeSelf);
				Assert.Equal("This replay is no longer available.", run.Pmc.mainMenu.floatingText.text);
			}
		}
	}
}
