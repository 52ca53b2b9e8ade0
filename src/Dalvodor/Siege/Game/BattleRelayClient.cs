using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Dalvodor.Lockstep.Simulation;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// The game's connection to the battle relay. It connects over TCP, identifies itself with the
	/// battle token and the player's id, and turns each message the relay sends into the handler
	/// call its type names; as the battle's network messenger it sends the local player's commands,
	/// confirmations and emotes. Messages are read on a background thread and handed to the handler
	/// in Update, on the game's thread.
	/// </summary>
	public class BattleRelayClient : INetworkMessenger
	{
		/// <summary>
		/// Seconds without a message after which the other end counts as gone; the relay sends
		/// KeepAlive well within it while it waits.
		/// </summary>
		public const float SilenceSeconds = 10f;

		readonly IRelayConnectionEventHandler handler;
		readonly BattleRelayBinarySerializer serializer = new BattleRelayBinarySerializer();
		readonly ConcurrentQueue<NetworkMessage> received = new ConcurrentQueue<NetworkMessage>();
		readonly TcpClient tcp = new TcpClient() { NoDelay = true };
		volatile bool connectionEnded;
		bool closed;

		public BattleRelayClient(IRelayConnectionEventHandler handler)
		{
			this.handler = handler;
		}

		/// <summary>
		/// This side's player index, as the relay's StartGame gave it.
		/// </summary>
		public int localPlayerIndex { get; private set; }

		/// <summary>
		/// Connects to the relay at "host:port" and waits there for the battle's other player.
		/// </summary>
		public void Connect(string relayAddress, string battleToken, string playerId)
		{
			handler.MarkWaitForBattleStartTime();
			int colon = relayAddress.LastIndexOf(':');
			string host = relayAddress.Substring(0, colon);
			int port = int.Parse(relayAddress.Substring(colon + 1));
			new Thread(() => {
				try {
					tcp.Connect(host, port);
					Send(new NetworkMessage() { messageType = NetworkMessage.MessageType.Identification, player0Identification = battleToken, player1Identification = playerId });
					NetworkMessage message;
					while ((message = ReadMessage(tcp.GetStream(), serializer)) != null) {
						received.Enqueue(message);
					}
				}
				catch (Exception) {
					// A relay that can't be reached or a line that breaks: Update reports the end.
				}
				connectionEnded = true;
			}) { IsBackground = true, Name = "BattleRelayClient" }.Start();
		}

		/// <summary>
		/// Hands the messages read since the last call to the handler; a connection that ended
		/// without Close is reported after them.
		/// </summary>
		public void Update()
		{
			bool ended = connectionEnded;
			NetworkMessage message;
			while (!closed && received.TryDequeue(out message)) {
				handler.MarkMessageReceivedTime();
				Dispatch(message);
			}
			if (ended && !closed) {
				closed = true;
				handler.RelayConnectionFailed();
			}
		}

		void Dispatch(NetworkMessage message)
		{
			switch (message.messageType) {
				case NetworkMessage.MessageType.KeepAlive:
					// The relay hears this side is still there.
					Send(message);
					break;
				case NetworkMessage.MessageType.StartGame:
					localPlayerIndex = message.playerIndex;
					handler.SetPlayerIds(new string[] { message.player0Identification, message.player1Identification });
					// The boosted card comes as the battle's SetBoostedCard action.
					handler.InitializeGame(this, message.gameSeed, message.playerAction.actionId);
					break;
				case NetworkMessage.MessageType.StartGates:
					handler.StartOpeningGates();
					break;
				case NetworkMessage.MessageType.StartBattle:
					handler.ReallyStartBattle();
					break;
				case NetworkMessage.MessageType.RequestConfirmCommand:
					handler.CommandReceived(message.command, message.playerIndex, message.lockStepTurnID, false);
					break;
				case NetworkMessage.MessageType.NotifyConfirmCommand:
					handler.NotifyConfirmCommand(message.playerIndex, message.lockStepTurnID);
					break;
				case NetworkMessage.MessageType.CatchUpQuickly:
					handler.CatchUpToLockstepTurn(message.lockStepTurnID);
					break;
				case NetworkMessage.MessageType.Emote:
					// The emote's index travels in the seed field.
					handler.EmoteReceived(message.playerIndex, message.lockStepTurnID, (int)message.gameSeed);
					break;
				case NetworkMessage.MessageType.PlayerJoined:
					handler.NotifyOpponentJoinedGame();
					break;
				case NetworkMessage.MessageType.PlayerDisconnected:
					handler.NotifyOpponentLeftGame();
					break;
				case NetworkMessage.MessageType.EndBattle:
					// The relay has handed the result to the server: the rewards can be fetched.
					handler.AwardsAvailable();
					break;
				case NetworkMessage.MessageType.InvalidMatch:
					handler.InvalidMatch();
					break;
			}
		}

		public void AskPlayersToConfirmCommand(int lockstepTurnID, LockstepCommand command)
		{
			Send(new NetworkMessage() { messageType = NetworkMessage.MessageType.RequestConfirmCommand, playerIndex = localPlayerIndex, lockStepTurnID = lockstepTurnID, command = (ComboCommand)command });
		}

		public void NotifyPlayersOfConfirmation(int lockStepTurnID)
		{
			Send(new NetworkMessage() { messageType = NetworkMessage.MessageType.NotifyConfirmCommand, playerIndex = localPlayerIndex, lockStepTurnID = lockStepTurnID });
		}

		/// <summary>
		/// This side has loaded the battle and is ready for the gates.
		/// </summary>
		public void SendGamePreparedMessage()
		{
			Send(new NetworkMessage() { messageType = NetworkMessage.MessageType.StartGates });
		}

		public void SendEmoteMessage(int lockStepTurnID, int emoteIndex)
		{
			Send(new NetworkMessage() { messageType = NetworkMessage.MessageType.Emote, playerIndex = localPlayerIndex, lockStepTurnID = lockStepTurnID, gameSeed = (uint)emoteIndex });
		}

		/// <summary>
		/// This side's gates are open: the battle starts once the other's are too.
		/// </summary>
		public void SendGatesOpened()
		{
			Send(new NetworkMessage() { messageType = NetworkMessage.MessageType.StartBattle, playerIndex = localPlayerIndex });
		}

		/// <summary>
		/// How this side's battle ended, with the simulation's hash at that turn.
		/// </summary>
		public void SendBattleEnd(int lockStepTurnID, ulong simulationHash, NetworkMessage.CompletionInfo completion)
		{
			Send(new NetworkMessage() { messageType = NetworkMessage.MessageType.HashValueCommand, playerIndex = localPlayerIndex, lockStepTurnID = lockStepTurnID, simulationHashValue = simulationHash });
			Send(new NetworkMessage() { messageType = NetworkMessage.MessageType.EndBattle, playerIndex = localPlayerIndex, lockStepTurnID = lockStepTurnID, gameCompletionInfo = completion });
		}

		/// <summary>
		/// Leaves the relay; nothing more reaches the handler.
		/// </summary>
		public void Close()
		{
			closed = true;
			tcp.Close();
		}

		void Send(NetworkMessage message)
		{
			var buffer = new MemoryStream();
			lock (serializer) {
				serializer.SerializeWithLengthPrefix(buffer, message);
			}
			try {
				lock (tcp) {
					tcp.GetStream().Write(buffer.GetBuffer(), 0, (int)buffer.Length);
				}
			}
			catch (Exception) {
				// A lost connection is reported by the reading side.
			}
		}

		/// <summary>
		/// Reads one whole message from a connection; null once it has closed.
		/// </summary>
		public static NetworkMessage ReadMessage(Stream stream, BattleRelayBinarySerializer serializer)
		{
			var prefix = new byte[4];
			int length;
			if (!ReadAll(stream, prefix) || !BattleRelayBinarySerializer.TryReadLengthPrefix(prefix, 0, out length)) {
				return null;
			}
			var message = new byte[4 + length];
			prefix.CopyTo(message, 0);
			if (!ReadAll(stream, new ArraySegment<byte>(message, 4, length))) {
				return null;
			}
			return serializer.DeserializeWithLengthPrefix(new MemoryStream(message));
		}

		static bool ReadAll(Stream stream, ArraySegment<byte> into)
		{
			for (int read = 0, got; read < into.Count; read += got) {
				got = stream.Read(into.Array, into.Offset + read, into.Count - read);
				if (got == 0) {
					return false;
				}
			}
			return true;
		}
	}
}
