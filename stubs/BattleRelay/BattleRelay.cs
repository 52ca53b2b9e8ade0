// Stand-in for the battle relay server, which can't be had: a plain TCP server on loopback
// (System.Net.Sockets) that the example and the tests start in-process beside the game server
// stand-in, speaking the game's own relay messages (BattleRelayBinarySerializer). It pairs the two
// players who joined one battle token at the game server, sends each its index, both players' ids,
// one seed and the boosted card the game server names, opens the gates and then the battle once
// both sides are ready, passes each turn's commands, confirmations and emotes on, tells a player
// when the other drops (playing empty commands for the dropped side from then on), takes a dropped
// player back into the running battle and catches them up, and when the battle ends hands the game
// server the winner, the recorded battle log and both sides' completion reports. It sends KeepAlive
// to every connection while it waits and closes one that stays silent past the client's silence
// limit, as if it had dropped.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Server
{
	public class BattleRelay
	{
		// One player's connection to a battle.
		class Seat
		{
			public TcpClient Tcp;
			public int Index;
			public bool Gone, Prepared, GatesOpen;
			public NetworkMessage End;
			public ulong Hash;
		}

		// A battle from its first player's arrival to its end. Stage: 0 waiting, 1 paired, 2 gates
		// opening, 3 battle running, 4 ended.
		class Match
		{
			public string Token;
			public Seat[] Seats = new Seat[2];
			public int Stage, BoostedCard, LastTurn;
			public BattleLog Log;
			// Each turn's commands by player index; a player taken back into the battle is sent them.
			public Dictionary<int, ComboCommand[]> Turns = new Dictionary<int, ComboCommand[]>();
		}

		readonly GameServer server;
		readonly Dictionary<string, Match> matches = new Dictionary<string, Match>();
		// Each connection with the time it last sent something.
		readonly Dictionary<TcpClient, DateTime> connections = new Dictionary<TcpClient, DateTime>();
		readonly Random random = new Random();
		TcpListener listener;
		volatile bool stopped;

		/// <summary>
		/// Seconds a connection may stay silent: the client's limit, shorter in a test that waits on it.
		/// </summary>
		public float SilenceSeconds = BattleRelayClient.SilenceSeconds;

		public BattleRelay(GameServer server)
		{
			this.server = server;
		}

		/// <summary>
		/// Starts listening on 127.0.0.1 at the given port, or at a free one for 0; returns the port.
		/// </summary>
		public int Start(int port = 0)
		{
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			new Thread(Listen) { IsBackground = true, Name = "BattleRelay" }.Start();
			new Thread(KeepAlive) { IsBackground = true, Name = "BattleRelay keep-alive" }.Start();
			return ((IPEndPoint)listener.LocalEndpoint).Port;
		}

		public void Stop()
		{
			stopped = true;
			listener.Stop();
			lock (matches) {
				connections.Keys.ToList().ForEach(tcp => tcp.Close());
			}
		}

		// Four times in the silence limit, every connection hears the relay is there; one that has
		// sent nothing for the whole limit is closed, which drops its seat.
		void KeepAlive()
		{
			while (!stopped) {
				Thread.Sleep((int)(SilenceSeconds * 250));
				lock (matches) {
					foreach (var connection in connections.ToList()) {
						if ((DateTime.UtcNow - connection.Value).TotalSeconds > SilenceSeconds) connection.Key.Close();
						else Send(connection.Key, new NetworkMessage() { messageType = NetworkMessage.MessageType.KeepAlive });
					}
				}
			}
		}

		void Listen()
		{
			while (true) {
				TcpClient tcp;
				try {
					tcp = listener.AcceptTcpClient();
					tcp.NoDelay = true;
				}
				catch (Exception) {
					return;
				}
				lock (matches) connections[tcp] = DateTime.UtcNow;
				new Thread(() => Serve(tcp)) { IsBackground = true, Name = "BattleRelay seat" }.Start();
			}
		}

		void Serve(TcpClient tcp)
		{
			var serializer = new BattleRelayBinarySerializer();
			Match match = null;
			Seat seat = null;
			try {
				NetworkMessage message;
				while ((message = BattleRelayClient.ReadMessage(tcp.GetStream(), serializer)) != null) {
					lock (matches) {
						connections[tcp] = DateTime.UtcNow;
						if (seat == null) {
							seat = Join(tcp, message, out match);
							if (seat == null) break;
						} else if (match.Stage > 0) {
							Handle(match, seat, message);
						}
					}
				}
			}
			catch (Exception) {
			}
			lock (matches) {
				if (seat != null) Drop(match, seat);
				connections.Remove(tcp);
			}
			tcp.Close();
		}

		// The first message names the battle token and the player. A token the game server holds no
		// open battle for, a player not in it, or a battle already under way is refused, unless the
		// player dropped out of it while it runs: the battle then starts over on their side and they
		// are caught up once it is loaded (CatchUp).
		Seat Join(TcpClient tcp, NetworkMessage message, out Match match)
		{
			int boostedCard = 0;
			string token = message.player0Identification ?? "";
			string[] ids = message.messageType == NetworkMessage.MessageType.Identification ? server.BattlePlayers(token, out boostedCard) : null;
			int index = ids == null ? -1 : Array.IndexOf(ids, message.player1Identification);
			if (!matches.TryGetValue(token, out match) && index >= 0) {
				matches[token] = match = new Match() { Token = token };
			}
			if (index < 0 || match.Stage > 0 && !(match.Stage == 3 && match.Seats[index].Gone)) {
				match = null;
				Send(tcp, new NetworkMessage() { messageType = NetworkMessage.MessageType.InvalidMatch });
				return null;
			}
			if (match.Stage == 3) {
				Send(tcp, StartGame(match, index, ids));
				return match.Seats[index] = new Seat() { Tcp = tcp, Index = index, Gone = true };
			}
			var seat = match.Seats[index] = new Seat() { Tcp = tcp, Index = index };
			if (ids.Length == 2 && match.Seats.All(s => s != null)) {
				Pair(match, ids, boostedCard);
			}
			return seat;
		}

		void Pair(Match match, string[] ids, int boostedCard)
		{
			uint seed = (uint)random.Next() ^ ((uint)random.Next() << 16);
			match.Stage = 1;
			match.BoostedCard = boostedCard;
			match.Log = new BattleLog() {
				rulesetId = server.BattleRuleset.RulesetVersion,
				gameSeed = seed,
				lockstepFrameActions = new List<BattleLog.LockstepFrameActions>(),
				playerConnectionEvents = new List<BattleLog.PlayerConnectionEvent>(),
				playerEmoteEvents = new List<BattleLog.PlayerEmoteEvent>()
			};
			foreach (var seat in match.Seats) {
				Send(seat, new NetworkMessage() { messageType = NetworkMessage.MessageType.PlayerJoined, playerIndex = 1 - seat.Index });
				Send(seat, StartGame(match, seat.Index, ids));
			}
		}

		static NetworkMessage StartGame(Match match, int index, string[] ids)
		{
			return new NetworkMessage() {
				messageType = NetworkMessage.MessageType.StartGame, playerIndex = index, gameSeed = match.Log.gameSeed,
				player0Identification = ids[0], player1Identification = ids[1],
				playerAction = new GameAction() { playerId = index, actionType = ActionType.SetBoostedCard, actionId = match.BoostedCard }
			};
		}

		// A side taken back into the running battle gets every command played so far, both sides',
		// runs up to the first turn its own command is missing, and plays on from there; the other
		// side hears it is back.
		void CatchUp(Match match, Seat seat)
		{
			seat.Gone = false;
			int next = 0;
			foreach (var turn in match.Turns.OrderBy(pair => pair.Key)) {
				for (int index = 0; index < 2; index++) {
					if (turn.Value[index] != null) Send(seat, new NetworkMessage() { messageType = NetworkMessage.MessageType.RequestConfirmCommand, playerIndex = index, lockStepTurnID = turn.Key, command = turn.Value[index] });
				}
				if (turn.Value[seat.Index] != null) next = turn.Key + 1;
			}
			Send(seat, new NetworkMessage() { messageType = NetworkMessage.MessageType.CatchUpQuickly, lockStepTurnID = next });
			Send(seat, new NetworkMessage() { messageType = NetworkMessage.MessageType.StartBattle, playerIndex = seat.Index });
			match.Log.playerConnectionEvents.Add(new BattleLog.PlayerConnectionEvent() { lockstepFrameNumber = match.LastTurn, playerIndex = seat.Index, disconnect = false });
			Send(match.Seats[1 - seat.Index], new NetworkMessage() { messageType = NetworkMessage.MessageType.PlayerJoined, playerIndex = seat.Index });
		}

		void Handle(Match match, Seat seat, NetworkMessage message)
		{
			var other = match.Seats[1 - seat.Index];
			int turn = message.lockStepTurnID;
			switch (message.messageType) {
				case NetworkMessage.MessageType.StartGates:
					// This side has loaded the battle.
					seat.Prepared = true;
					if (match.Stage == 3) CatchUp(match, seat);
					Advance(match);
					break;
				case NetworkMessage.MessageType.StartBattle:
					// This side's gates are open.
					seat.GatesOpen = true;
					Advance(match);
					break;
				case NetworkMessage.MessageType.RequestConfirmCommand:
					Command(match, seat.Index, turn, message.command);
					// A command the dropped side sent before it went stays its own.
					if (other.Gone && match.Turns[turn][other.Index] == null) {
						Command(match, other.Index, turn, new ComboCommand());
						Send(seat, EmptyCommand(other.Index, turn));
					} else {
						Send(other, message);
					}
					break;
				case NetworkMessage.MessageType.NotifyConfirmCommand:
					Send(other, message);
					break;
				case NetworkMessage.MessageType.Emote:
					match.Log.playerEmoteEvents.Add(new BattleLog.PlayerEmoteEvent() { lockstepFrameNumber = turn, playerIndex = seat.Index, emoteIndex = (int)message.gameSeed });
					foreach (var each in match.Seats) Send(each, message);
					break;
				case NetworkMessage.MessageType.HashValueCommand:
					seat.Hash = message.simulationHashValue;
					break;
				case NetworkMessage.MessageType.EndBattle:
					seat.End = message;
					Finish(match);
					break;
			}
		}

		// The gates open once both sides have loaded, the battle once both sides' gates are open; a
		// side that dropped holds nothing up.
		void Advance(Match match)
		{
			if (match.Stage == 1 && match.Seats.All(s => s.Prepared || s.Gone)) {
				match.Stage = 2;
				foreach (var seat in match.Seats) Send(seat, new NetworkMessage() { messageType = NetworkMessage.MessageType.StartGates });
			}
			if (match.Stage == 2 && match.Seats.All(s => s.GatesOpen || s.Gone)) {
				match.Stage = 3;
				foreach (var seat in match.Seats) Send(seat, new NetworkMessage() { messageType = NetworkMessage.MessageType.StartBattle, playerIndex = seat.Index });
			}
		}

		// Once both of a turn's commands are in, its actions go into the log.
		void Command(Match match, int index, int turn, ComboCommand command)
		{
			ComboCommand[] commands;
			if (!match.Turns.TryGetValue(turn, out commands)) match.Turns[turn] = commands = new ComboCommand[2];
			commands[index] = command;
			match.LastTurn = Math.Max(match.LastTurn, turn);
			if (commands.Any(c => c == null)) return;
			var actions = commands.SelectMany(c => c.gameActions).ToList();
			if (actions.Count > 0) match.Log.lockstepFrameActions.Add(new BattleLog.LockstepFrameActions() { lockstepFrameNumber = turn, frameActions = actions });
		}

		static NetworkMessage EmptyCommand(int index, int turn)
		{
			return new NetworkMessage() { messageType = NetworkMessage.MessageType.RequestConfirmCommand, playerIndex = index, lockStepTurnID = turn, command = new ComboCommand() };
		}

		// Once every side still there has reported the end, the game server gets the winner the
		// reports agree on (a draw when they or the sides' final hashes differ), the log and the
		// reports, and each side hears that its rewards are ready.
		void Finish(Match match)
		{
			var ends = match.Seats.Where(s => s.End != null).ToList();
			if (match.Stage == 4 || ends.Count == 0 || match.Seats.Any(s => s.End == null && !s.Gone)) return;
			match.Stage = 4;
			var end = ends[0].End;
			bool agreed = ends.All(s => s.End.gameCompletionInfo.winner == end.gameCompletionInfo.winner && s.Hash == ends[0].Hash);
			match.Log.lastSimulationFrame = ends.Max(s => s.End.lockStepTurnID);
			server.EndBattle(match.Token, agreed ? end.gameCompletionInfo.winner : WinningPlayer.Draw, match.Log, end.gameCompletionInfo.playerDestructionPoints, ends.Select(s => s.End.gameCompletionInfo).ToArray());
			match.Log.header.boostedCard = match.BoostedCard;
			foreach (var seat in match.Seats) Send(seat, end);
			matches.Remove(match.Token);
		}

		// A side that drops before the pairing leaves its seat free; after it, the other side is told
		// and the dropped side's turns are played empty from then on.
		void Drop(Match match, Seat seat)
		{
			if (match.Seats[seat.Index] != seat || match.Stage == 4) return;
			if (match.Stage == 0) {
				match.Seats[seat.Index] = null;
				return;
			}
			seat.Gone = true;
			var other = match.Seats[1 - seat.Index];
			match.Log.playerConnectionEvents.Add(new BattleLog.PlayerConnectionEvent() { lockstepFrameNumber = match.LastTurn, playerIndex = seat.Index, disconnect = true });
			if (match.Seats.All(s => s.Gone && s.End == null)) {
				// Both sides left before either reported the end: the battle ends at the game server
				// as lost to the connection, so neither is handed it again.
				match.Stage = 4;
				match.Log.lastSimulationFrame = match.LastTurn;
				server.EndBattle(match.Token, WinningPlayer.Draw, match.Log, null, new NetworkMessage.CompletionInfo() { completedReason = BattleCompletedReason.LostConnection, playerUsedRune = new bool[2] });
				matches.Remove(match.Token);
				return;
			}
			Send(other, new NetworkMessage() { messageType = NetworkMessage.MessageType.PlayerDisconnected, playerIndex = seat.Index });
			foreach (int turn in match.Turns.Where(pair => pair.Value[seat.Index] == null).Select(pair => pair.Key).ToList()) {
				Command(match, seat.Index, turn, new ComboCommand());
				Send(other, EmptyCommand(seat.Index, turn));
			}
			Advance(match);
			Finish(match);
		}

		void Send(Seat seat, NetworkMessage message)
		{
			if (!seat.Gone) Send(seat.Tcp, message);
		}

		static void Send(TcpClient tcp, NetworkMessage message)
		{
			byte[] bytes = BattleRelayBinarySerializer.SerializeWithLengthPrefix(message);
			try {
				tcp.GetStream().Write(bytes, 0, bytes.Length);
			}
			catch (Exception) {
				// A dropped side is seen by its own reader.
			}
		}
	}
}
