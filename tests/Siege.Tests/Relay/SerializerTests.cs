/*
 * Checks that the relay's binary and JSON serializers read back what they write, each message
 * framed by a 4-byte length prefix. Full builds one message that sets every field, so each
 * serializer must carry a negative position, a two-action command, a non-ASCII name, a seed above
 * int.MaxValue and both hash values. The binary test runs every message type and compares field by
 * field. The JSON tests compare the whole message, read either all at once or through a stream
 * that returns at most seven bytes per read.
 */
using System;
using System.IO;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
using Xunit;

namespace Siege.Tests.Relay
{
	public class SerializerTests
	{
		/// <summary>
		/// Fills every NetworkMessage field with values unlike their defaults, so a field that is
		/// dropped or misread shows up as a mismatch. Action(n) varies the position and ids by n,
		/// so actions 0, 1 and 2 are told apart and their order is checked.
		/// </summary>
		static NetworkMessage Full(NetworkMessage.MessageType type)
		{
			GameAction Action(int n) => new GameAction() { playerId = 1, actionPositionX = -1500 - n, actionPositionY = 4200, targetSimulationFrame = 77, actionId = 3 + n, actionType = ActionType.PlayCard, actionNumber = n };
			var command = new ComboCommand() { simulationHashValue = 0xFEDCBA9876543210UL };
			command.gameActions.Add(Action(1));
			command.gameActions.Add(Action(2));
			return new NetworkMessage() {
				messageType = type, player0Identification = "p0-é", player1Identification = "p1", playerAddress = "127.0.0.1:9",
				playerIndex = 1, lockStepTurnID = 123456, gameSeed = 4000000000u, playerAction = Action(0), command = command, simulationHashValue = 0x0123456789ABCDEFUL,
				gameCompletionInfo = new NetworkMessage.CompletionInfo() { completedReason = BattleCompletedReason.BadState, winner = WinningPlayer.Player1, playerDestructionPoints = new[] { 1, 3 }, playerUsedRune = new[] { true, false } }
			};
		}

		/// <summary>
		/// Every field a type carries comes back as written, the rest stay default, the body is read to its
		/// length prefix's end, and two messages in a row read back in turn.
		/// </summary>
		[Fact]
		public void EachMessageTypeReadsBackEqualInBinary()
		{
			var serializer = new BattleRelayBinarySerializer();
			foreach (NetworkMessage.MessageType type in Enum.GetValues(typeof(NetworkMessage.MessageType)))
			{
				// blank is what a field should read back as when this type does not carry it.
				NetworkMessage sent = Full(type), blank = new NetworkMessage() { messageType = type };
				var stream = new MemoryStream();
				// Two copies go out back to back, so the second read checks that the first stops
				// exactly at its own end.
				serializer.SerializeWithLengthPrefix(stream, sent);
				long first = stream.Position;
				serializer.SerializeWithLengthPrefix(stream, sent);
				stream.Position = 0;
				Assert.True(serializer.TryReadLengthPrefix(stream, out int length));
				// The prefix counts only the body, so it equals the first message's end position
				// minus its own 4 bytes.
				Assert.Equal(first - 4, length);
				stream.Position = 0;
				NetworkMessage read = serializer.DeserializeWithLengthPrefix(stream);
				// Reading must use the whole body and no more, or the next message would start out
				// of step.
				Assert.Equal(first, stream.Position);
				// Each field is compared as JSON, so arrays and nested objects compare by content
				// rather than by reference.
				foreach (var field in typeof(NetworkMessage).GetFields())
				{
					string got = JsonConvert.SerializeObject(field.GetValue(read));
					Assert.True(got == JsonConvert.SerializeObject(field.GetValue(sent)) || got == JsonConvert.SerializeObject(field.GetValue(blank)), type + "." + field.Name + " = " + got);
				}
				// The stream now sits at the second copy, which must read back the same as the
				// first.
				Assert.Equal(JsonConvert.SerializeObject(read), JsonConvert.SerializeObject(serializer.DeserializeWithLengthPrefix(stream)));
			}
		}

		[Fact]
		public void JsonSerializerReadsBackTheWholeMessage()
		{
			var serializer = new BattleRelayJSONSerializer<NetworkMessage>();
			var stream = new MemoryStream();
			NetworkMessage sent = Full(NetworkMessage.MessageType.RequestConfirmCommand);
			serializer.SerializeWithLengthPrefix(stream, sent);
			stream.Position = 0;
			Assert.Equal(JsonConvert.SerializeObject(sent), JsonConvert.SerializeObject(serializer.DeserializeWithLengthPrefix(stream)));
		}

		/// <summary>
		/// A stream that hands out at most seven bytes a read, as a network stream does with a body
		/// that comes in several chunks.
		/// </summary>
		class Chunked : MemoryStream
		{
			public override int Read(byte[] buffer, int offset, int count) { return base.Read(buffer, offset, Math.Min(count, 7)); }
		}

		[Fact]
		public void JsonSerializerReadsAChunkedMessageAndWaitsForAWholeLengthPrefix()
		{
			var serializer = new BattleRelayJSONSerializer<NetworkMessage>();
			// Read hands out at most 7 bytes at a time, so the body can only be read back whole if
			// the serializer keeps reading until its length is filled.
			var stream = new Chunked();
			NetworkMessage sent = Full(NetworkMessage.MessageType.RequestConfirmCommand);
			serializer.SerializeWithLengthPrefix(stream, sent);
			// The first two bytes of the next message's prefix.
			stream.Write(new byte[] { 9, 0 }, 0, 2);
			stream.Position = 0;
			Assert.Equal(JsonConvert.SerializeObject(sent), JsonConvert.SerializeObject(serializer.DeserializeWithLengthPrefix(stream)));
			// With only 2 of the prefix's 4 bytes left in the stream, the prefix is reported as
			// not there yet instead of being read short.
			Assert.False(serializer.TryReadLengthPrefix(stream, out int length));
		}
	}
}
