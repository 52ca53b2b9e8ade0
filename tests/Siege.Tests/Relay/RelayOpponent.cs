using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
using Siege.Tests.Game;
using UnityEngine;

namespace Siege.Tests.Relay
{
	/// <summary>
	/// The other side of a relayed battle, in the test's process: a player of its own at the server
	/// stand-in who joins a battle (through the given routes in turn, a ladder battle by default),
	/// and the game's relay client with a headless simulation that sends its command each turn as
	/// the coordinator does, as fast as the relay lets it. Its units have no look (the
	/// coordinator's team colours are the game's side's).
	/// </summary>
	sealed class RelayOpponent : IRelayConnectionEventHandler, IUnitVisualizerFactory
	{
		readonly HttpClient http = new HttpClient();
		readonly string api;
		public readonly BattleRelayClient Client;
		public readonly Player Player;
		public readonly string BattleToken;
		public GameSimulationContext Context;
		INetworkMessenger messenger;
		string[] playerIds;
		int nextTurn;

		public RelayOpponent(GameRun run, params string[] joins)
		{
			api = run.Server.ApiUrl;
			var login = JsonConvert.DeserializeObject<LoginPayload>(http.PostAsync(api + "authenticate", new FormUrlEncodedContent(new Dictionary<string, string>() { ["deviceID"] = "relay-opponent" })).Result.Content.ReadAsStringAsync().Result);
			Player = login.Player;
			foreach (string join in joins.Length == 0 ? new[] { "joinbattle" } : joins) {
				BattleToken = Get<BattleTokenPayload>("player/" + login.sessionToken + "/" + join).battleToken;
			}
			Client = new BattleRelayClient(this);
			Client.Connect(WebServiceAPI.instance.relayAddress, BattleToken, Player.PublicProfileID);
		}

		T Get<T>(string route)
		{
			return JsonConvert.DeserializeObject<T>(http.GetStringAsync(api + route).Result);
		}

		/// <summary>
		/// Hands on what the relay sent, then runs every turn whose commands are in.
		/// </summary>
		public void Pump()
		{
			Thread.Sleep(1);
			Client.Update();
			while (Context != null && Context.gameRunning) {
				var manager = Context.simulationManager;
				if (nextTurn == manager.LockStepTurnID) {
					var command = (ComboCommand)Context.commandQueue.GetCommandForFrame(Context.lockstepSimulation);
					command.simulationHashValue = manager.SimulationHash;
					messenger.AskPlayersToConfirmCommand(nextTurn, command);
					manager.OtherPlayerSentCommand(command, messenger.localPlayerIndex, nextTurn++);
				}
				if (!manager.AdvanceFrame()) {
					break;
				}
			}
		}

		/// <summary>
		/// Plays a card in the middle of this side's half of the field.
		/// </summary>
		public void Play(CardId card)
		{
			new CommandForwarder(Context, messenger.localPlayerIndex).PlayCard((int)card, new Vector2Fixed(0, GameConstants.FieldHalfLength / 3));
		}

		public ILog log { get { return null; } }

		public void SetPlayerIds(string[] playerIds)
		{
			this.playerIds = playerIds;
		}

		public void InitializeGame(INetworkMessenger networkMessenger, uint gameSeed, int boostedCard)
		{
			messenger = networkMessenger;
			Context = new GameSimulationContext() { ruleset = GameMaster.instance.BattleRuleset, boostedCard = boostedCard };
			for (int i = 0; i < 2; i++) {
				Context.playerProfiles[i] = Get<PlayerProfile>("getbattleprofile/" + playerIds[i]);
			}
			Context.unitVisualizerFactory = this;
			Context.InitializeSimulationContext(networkMessenger, 2, 0, gameSeed, () => Client.SendBattleEnd(Context.simulationManager.LockStepTurnID, Context.simulationManager.SimulationHash, new NetworkMessage.CompletionInfo() {
				completedReason = Context.completedReason, winner = Context.winner, playerDestructionPoints = Context.playerDestructionPoints, playerUsedRune = Context.runeFactory.runePlayed
			}), null);
			Context.commandQueue = new MergedCommandQueue();
			networkMessenger.SendGamePreparedMessage();
		}

		public void StartOpeningGates() { Client.SendGatesOpened(); }
		public void ReallyStartBattle() { Context.gameRunning = true; }

		public void CommandReceived(ComboCommand command, int playerIndex, int lockStepTurnID, bool udp)
		{
			Context.simulationManager.OtherPlayerSentCommand(command, playerIndex, lockStepTurnID);
			messenger.NotifyPlayersOfConfirmation(lockStepTurnID);
		}

		public void RelayConnectionFailed() { }
		public void NotifyConfirmCommand(int playerIndex, int lockStepTurnID) { }
		public void CatchUpToLockstepTurn(int lockStepTurnID) { }
		public void MarkWaitForBattleStartTime() { }
		public void MarkMessageReceivedTime() { }
		public void NotifyOpponentJoinedGame() { }
		public void EmoteReceived(int playerIndex, int lockStepTurnID, int emoteIndex) { }
		public void UdpException() { }
		public void InvalidMatch() { }
		public void NotifyOpponentLeftGame() { }
		public void AwardsAvailable() { }

		public IUnitVisualizer CreateVisualizer(int unitIdentifier, Unit unit, int playerIndex) { return null; }
		public IUnitEffectVisualizer CreateEffectVisualizer(GameConstants.UnitEffectId effectIdentifier, Unit unit) { return null; }
		public void LoadUnitResources(int unitIdentifier) { }
	}
}
