/*
 * Converts NetworkMessage values to and from a little-endian binary layout for the battle relay,
 * and frames them for streams and for UDP packets. Every frame is a 4-byte length followed by a
 * body that starts with the Int32 message type and then the fields for that type. SerializeMessage
 * and DeserializeMessage must list those fields in the same order. A UDP packet first carries a
 * starter of three length-prefixed UTF-8 strings (the "sitw" marker, the match GUID and the client
 * secret), followed by one framed message. Instance methods wrap the static framing and keep
 * running packet and byte totals; everything else is static and keeps no state.
 */
using System;
using System.IO;
using System.Text;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Serializer for NetworkMessage. The counters on one instance add up across every call made on
	/// that instance.
	/// </summary>
	public class BattleRelayBinarySerializer : ISerializer<NetworkMessage>
	{
		/// <summary>
		/// A counter rises only when a call moved the stream forward. Byte totals include the
		/// 4-byte prefix of each frame.
		/// </summary>
		public int packetsSent { get; private set; }
		public long bytesSent { get; private set; }
		public int packetsReceived { get; private set; }
		public long bytesReceived { get; private set; }

		/// <summary>
		/// Reads one whole frame starting at the current position and returns the parsed message.
		/// </summary>
		public NetworkMessage DeserializeWithLengthPrefix(Stream dataStream)
		{
			long posBegin = dataStream.Position;
			byte[] lengthBytes = new byte[4];
			// The 4 prefix bytes are skipped, not parsed. The body is read by its type tag alone,
			// so the stream must already sit at the start of a frame.
			dataStream.Read(lengthBytes, 0, 4);
			NetworkMessage readMessage = DeserializeMessage(dataStream);
			// If DeserializeMessage throws, this line is never reached, so a failed read leaves
			// the counters unchanged.
			if (dataStream.Position > posBegin)
			{
				this.packetsReceived++;
				this.bytesReceived += dataStream.Position - posBegin;
			}
			return readMessage;
		}

		/// <summary>
		/// Writes one full frame at the current position. The stream must support Seek because the
		/// prefix is filled in after the body is written.
		/// </summary>
		public void SerializeWithLengthPrefix(Stream dataStream, NetworkMessage message)
		{
			long posBegin = dataStream.Position;
			StaticSerializeWithLengthPrefix(dataStream, message);
			if (dataStream.Position > posBegin)
			{
				// Counted only when the write advanced the stream; the byte total covers the
				// prefix and the body together.
				this.packetsSent++;
				this.bytesSent += dataStream.Position - posBegin;
			}
		}

		/// <summary>
		/// Consumes the 4 prefix bytes only when at least 4 remain. Otherwise it leaves the
		/// position unchanged and reports 0. The stream must report a Length.
		/// </summary>
		public bool TryReadLengthPrefix(Stream dataStream, out int messageLength)
		{
			if (dataStream.Length - dataStream.Position < 4)
			{
				messageLength = 0;
				return false;
			}
			byte[] lengthBytes = new byte[4];
			dataStream.Read(lengthBytes, 0, 4);

			// Little-endian: the bytes 0x10, 0x01, 0, 0 give 16 + 1*256 = 272.
			messageLength = (lengthBytes[0]) + (lengthBytes[1] * 256) + (lengthBytes[2] * 256 * 256) + (lengthBytes[3] * 256 * 256 * 256);
			return true;
		}

		/// <summary>
		/// Reads the prefix at messageOffset without moving anything. The caller still has to step
		/// over the 4 prefix bytes itself.
		/// </summary>
		public static bool TryReadLengthPrefix(byte[] dataArray, int messageOffset, out int messageLength)
		{
			if (dataArray.Length - messageOffset < 4)
			{
				messageLength = 0;
				return false;
			}
			messageLength = (dataArray[messageOffset + 0]) + (dataArray[messageOffset + 1] * 256) + (dataArray[messageOffset + 2] * 256 * 256) + (dataArray[messageOffset + 3] * 256 * 256 * 256);
			return true;
		}


		/// <summary>
		/// Reserves 4 zero bytes, writes the body, seeks back to fill in the body length (not
		/// counting the prefix), then returns to the end so later writes append.
		/// </summary>
		private static void StaticSerializeWithLengthPrefix(Stream dataStream, NetworkMessage message)
		{
			long originalPosition = dataStream.Position;
			// space for length
			dataStream.WriteByte(0);
			dataStream.WriteByte(0);
			dataStream.WriteByte(0);
			dataStream.WriteByte(0);

			SerializeMessage(dataStream, message);
			long beforePos = dataStream.Position;
			dataStream.Seek(originalPosition, SeekOrigin.Begin);
			// Example: a KeepAlive body is only its 4-byte type tag, so the stream advances 8
			// bytes and the prefix holds 4.
			int serializedMessageLength = (int)(beforePos - originalPosition - 4);
			WriteInt32(dataStream, serializedMessageLength);
			// Without this seek, the next write would land right after the prefix and overwrite
			// the body.
			dataStream.Seek(beforePos, SeekOrigin.Begin);
		}


		/// <summary>
		/// Builds a standalone frame in a new MemoryStream. This path changes no instance counters.
		/// </summary>
		public static byte[] SerializeWithLengthPrefix(NetworkMessage message)
		{
			MemoryStream messageStream = new MemoryStream();
			StaticSerializeWithLengthPrefix(messageStream, message);
			return messageStream.ToArray();
		}

		/// <summary>
		/// Starter layout. WriteString turns a null or empty argument into length 0, and ReadString
		/// returns that as string.Empty, so a null that is sent never reads back as null.
		/// </summary>
		public static void WriteUDPStarter(Stream outStream, string matchGUID, string clientSecret)
		{
			BattleRelayBinarySerializer.WriteString(outStream, "sitw");
			BattleRelayBinarySerializer.WriteString(outStream, matchGUID);
			BattleRelayBinarySerializer.WriteString(outStream, clientSecret);
		}
		/// <summary>
		/// On a marker mismatch both outputs are null, and the stream has already moved past the
		/// marker string.
		/// </summary>
		public static bool ReadUDPStarter(Stream readStream, out string matchGUID, out string clientSecret)
		{
			string magicWord = BattleRelayBinarySerializer.ReadString(readStream);
			if (magicWord != "sitw")
			{
				matchGUID = null;
				clientSecret = null;
				return false; // must not be a "sitw" battle relay udp packet.
			}
			matchGUID = BattleRelayBinarySerializer.ReadString(readStream);
			clientSecret = BattleRelayBinarySerializer.ReadString(readStream);
			return true;
		}
		/// <summary>
		/// The message after the starter is framed exactly like a stream message.
		/// </summary>
		public static void WriteUDPMessage(Stream outStream, NetworkMessage message)
		{
			BattleRelayBinarySerializer.StaticSerializeWithLengthPrefix(outStream, message);
		}

		/// <summary>
		/// Stops at the first field that differs, which leaves the stream partway through the
		/// starter. The comparison is ordinal string equality, so a null expected value never
		/// matches, because ReadString yields an empty string, not null.
		/// </summary>
		public static bool VerifyUDPStarter(Stream readStream, string matchGUID, string clientSecret)
		{
			// verify "sitw" string is first thing in message
			string magicWord = BattleRelayBinarySerializer.ReadString(readStream);
			if (magicWord != "sitw")
			{
				return false;
			}
			string receivedMatchGUID = BattleRelayBinarySerializer.ReadString(readStream);
			if (receivedMatchGUID != matchGUID)
			{
				return false;
			}
			string receivedSecret = BattleRelayBinarySerializer.ReadString(readStream);
			if (receivedSecret != clientSecret)
			{
				return false;
			}
			return true;
		}

		public static NetworkMessage ReadUDPMessage(Stream dataStream)
		{
			// The length is read only to move past the prefix. The body is then parsed by its type
			// tag, as in DeserializeWithLengthPrefix.
			UInt32 messageLength = BattleRelayBinarySerializer.ReadUInt32(dataStream);
			return DeserializeMessage(dataStream);
		}

		// UDP packet looks like:
		// starts with string "sitw"
		// then UTF8 string that is the matchGUID the player is connected to
		// then UTF8 string that is the clientSecret that was negotiated back and forth in StartGame message

		// everything after this is a TCP packet with a length in bytes to read (UInt32) and then the
		// message body, which looks like just like any of the other TCP TLV packets


		#region Serialization
		private static void SerializeMessage(Stream stream, NetworkMessage message)
		{
			// The type tag goes first so DeserializeMessage can pick the matching case. Each case
			// here has a mirror there that reads the same fields in the same order. Changing one
			// without the other shifts every field after the change.
			BattleRelayBinarySerializer.WriteInt32(stream, (int)message.messageType);
			switch (message.messageType)
			{
				// KeepAlive, StartGates and InvalidMatch carry only the type tag.
				case NetworkMessage.MessageType.KeepAlive:
					break;
				case NetworkMessage.MessageType.Identification:
					BattleRelayBinarySerializer.WriteString(stream, message.player0Identification);
					BattleRelayBinarySerializer.WriteString(stream, message.player1Identification);
					break;
				case NetworkMessage.MessageType.StartGame:
					BattleRelayBinarySerializer.WriteInt32(stream, message.playerIndex);
					BattleRelayBinarySerializer.WriteUInt32(stream, message.gameSeed);
					BattleRelayBinarySerializer.WriteInt32(stream, message.lockStepTurnID);
					BattleRelayBinarySerializer.WriteString(stream, message.player0Identification);
					BattleRelayBinarySerializer.WriteString(stream, message.player1Identification);
					BattleRelayBinarySerializer.WriteString(stream, message.playerAddress);
					// StartGame also writes one GameAction, which adds 36 bytes.
					BattleRelayBinarySerializer.SerializeAction(stream, message.playerAction);
					break;
				case NetworkMessage.MessageType.StartBattle:
					BattleRelayBinarySerializer.WriteInt32(stream, message.playerIndex);
					BattleRelayBinarySerializer.WriteString(stream, message.playerAddress);
					BattleRelayBinarySerializer.WriteInt32(stream, message.lockStepTurnID);
					break;
				case NetworkMessage.MessageType.RequestConfirmCommand:
					BattleRelayBinarySerializer.WriteInt32(stream, message.playerIndex);
					BattleRelayBinarySerializer.WriteInt32(stream, message.lockStepTurnID);
					BattleRelayBinarySerializer.SerializeCommand(stream, message.command);
					break;
				case NetworkMessage.MessageType.NotifyConfirmCommand:
					BattleRelayBinarySerializer.WriteInt32(stream, message.playerIndex);
					BattleRelayBinarySerializer.WriteInt32(stream, message.lockStepTurnID);
					break;
				case NetworkMessage.MessageType.EndBattle:
					BattleRelayBinarySerializer.WriteInt32(stream, message.playerIndex);
					BattleRelayBinarySerializer.WriteInt32(stream, message.lockStepTurnID);
					// Needs gameCompletionInfo and both of its arrays to be non-null. The enum
					// values go out as their Int32 values.
					BattleRelayBinarySerializer.WriteInt32(stream, (int)message.gameCompletionInfo.completedReason);
					BattleRelayBinarySerializer.WriteInt32(stream, (int)message.gameCompletionInfo.winner);
					// Each array is written as an Int32 count followed by one Int32 per item, and
					// bools become 1 or 0.
					BattleRelayBinarySerializer.WriteInt32(stream, message.gameCompletionInfo.playerDestructionPoints.Length);
					for (int i = 0; i < message.gameCompletionInfo.playerDestructionPoints.Length; i++)
					{
						BattleRelayBinarySerializer.WriteInt32(stream, message.gameCompletionInfo.playerDestructionPoints[i]);
					}
					BattleRelayBinarySerializer.WriteInt32(stream, message.gameCompletionInfo.playerUsedRune.Length);
					for (int i = 0; i < message.gameCompletionInfo.playerUsedRune.Length; i++)
					{
						BattleRelayBinarySerializer.WriteInt32(stream, message.gameCompletionInfo.playerUsedRune[i] ? 1 : 0);
					}
					break;
				case NetworkMessage.MessageType.HashValueCommand:
					BattleRelayBinarySerializer.WriteInt32(stream, message.playerIndex);
					BattleRelayBinarySerializer.WriteInt32(stream, message.lockStepTurnID);
					BattleRelayBinarySerializer.WriteUInt64(stream, message.simulationHashValue);
					break;
				case NetworkMessage.MessageType.PlayerActionCommand:
					BattleRelayBinarySerializer.WriteInt32(stream, message.playerIndex);
					BattleRelayBinarySerializer.SerializeAction(stream, message.playerAction);
					break;
				case NetworkMessage.MessageType.PlayerDisconnected:
					BattleRelayBinarySerializer.WriteInt32(stream, message.playerIndex);
					break;
				case NetworkMessage.MessageType.PlayerJoined:
					BattleRelayBinarySerializer.WriteInt32(stream, message.playerIndex);
					break;
				case NetworkMessage.MessageType.PlayerActionAcknowledged:
					BattleRelayBinarySerializer.WriteInt32(stream, message.playerIndex);
					BattleRelayBinarySerializer.SerializeAction(stream, message.playerAction);
					break;
				case NetworkMessage.MessageType.PlayerHashAcknowledged:
					BattleRelayBinarySerializer.WriteInt32(stream, message.playerIndex);
					BattleRelayBinarySerializer.WriteInt32(stream, message.lockStepTurnID);
					break;
				case NetworkMessage.MessageType.CatchUpQuickly:
					BattleRelayBinarySerializer.WriteInt32(stream, message.lockStepTurnID);
					break;
				case NetworkMessage.MessageType.StartGates:
					break;
				case NetworkMessage.MessageType.BattleExperience:
					BattleRelayBinarySerializer.WriteInt32(stream, message.playerIndex);
					BattleRelayBinarySerializer.WriteString(stream, message.player0Identification);
					break;
				case NetworkMessage.MessageType.Emote:
					BattleRelayBinarySerializer.WriteInt32(stream, message.playerIndex);
					BattleRelayBinarySerializer.WriteInt32(stream, message.lockStepTurnID);
					// Emote carries its third value in gameSeed as an unsigned 32-bit number.
					BattleRelayBinarySerializer.WriteUInt32(stream, message.gameSeed);
					break;
				case NetworkMessage.MessageType.InvalidMatch:
					break;
				default:
					// A type missing from this switch throws before any field is written, but its
					// 4-byte tag is already in the stream.
					throw new System.NotImplementedException("Unknown message type " + (int)message.messageType);
			}
		}

		private static NetworkMessage DeserializeMessage(Stream stream)
		{
			// Any field the received type does not use keeps its default value from the new
			// NetworkMessage.
			NetworkMessage deserializedMessage = new NetworkMessage();
			// The cast accepts any Int32; a value with no matching case ends in the default
			// branch.
			deserializedMessage.messageType = (NetworkMessage.MessageType)(BattleRelayBinarySerializer.ReadInt32(stream));
			switch (deserializedMessage.messageType)
			{
				case NetworkMessage.MessageType.KeepAlive:
					break;
				case NetworkMessage.MessageType.Identification:
					deserializedMessage.player0Identification = BattleRelayBinarySerializer.ReadString(stream);
					deserializedMessage.player1Identification = BattleRelayBinarySerializer.ReadString(stream);
					break;
				case NetworkMessage.MessageType.StartGame:
					deserializedMessage.playerIndex = BattleRelayBinarySerializer.ReadInt32(stream);
					deserializedMessage.gameSeed = BattleRelayBinarySerializer.ReadUInt32(stream);
					deserializedMessage.lockStepTurnID = BattleRelayBinarySerializer.ReadInt32(stream);
					deserializedMessage.player0Identification = BattleRelayBinarySerializer.ReadString(stream);
					deserializedMessage.player1Identification = BattleRelayBinarySerializer.ReadString(stream);
					deserializedMessage.playerAddress = BattleRelayBinarySerializer.ReadString(stream);
					deserializedMessage.playerAction = BattleRelayBinarySerializer.DeserializeAction(stream);
					break;
				case NetworkMessage.MessageType.StartBattle:
					deserializedMessage.playerIndex = BattleRelayBinarySerializer.ReadInt32(stream);
					deserializedMessage.playerAddress = BattleRelayBinarySerializer.ReadString(stream);
					deserializedMessage.lockStepTurnID = BattleRelayBinarySerializer.ReadInt32(stream);
					break;
				case NetworkMessage.MessageType.RequestConfirmCommand:
					deserializedMessage.playerIndex = BattleRelayBinarySerializer.ReadInt32(stream);
					deserializedMessage.lockStepTurnID = BattleRelayBinarySerializer.ReadInt32(stream);
					deserializedMessage.command = BattleRelayBinarySerializer.DeserializeCommand(stream);
					break;
				case NetworkMessage.MessageType.NotifyConfirmCommand:
					deserializedMessage.playerIndex = BattleRelayBinarySerializer.ReadInt32(stream);
					deserializedMessage.lockStepTurnID = BattleRelayBinarySerializer.ReadInt32(stream);
					break;
				case NetworkMessage.MessageType.EndBattle:
					deserializedMessage.playerIndex = BattleRelayBinarySerializer.ReadInt32(stream);
					deserializedMessage.lockStepTurnID = BattleRelayBinarySerializer.ReadInt32(stream);
					// A new CompletionInfo is created here so that its array fields can be filled.
					deserializedMessage.gameCompletionInfo = new NetworkMessage.CompletionInfo();
					deserializedMessage.gameCompletionInfo.completedReason = (BattleCompletedReason)BattleRelayBinarySerializer.ReadInt32(stream);
					deserializedMessage.gameCompletionInfo.winner = (WinningPlayer)BattleRelayBinarySerializer.ReadInt32(stream);
					// ReadCount rejects a count that is negative, or that could not fit in the
					// remaining bytes at 4 bytes per item, before the array is allocated.
					int destructionPointsLength = BattleRelayBinarySerializer.ReadCount(stream, 4);
					deserializedMessage.gameCompletionInfo.playerDestructionPoints = new int[destructionPointsLength];
					for (int i = 0; i < destructionPointsLength; i++)
					{
						deserializedMessage.gameCompletionInfo.playerDestructionPoints[i] = BattleRelayBinarySerializer.ReadInt32(stream);
					}
					int playerUsedRuneLength = BattleRelayBinarySerializer.ReadCount(stream, 4);
					deserializedMessage.gameCompletionInfo.playerUsedRune = new bool[playerUsedRuneLength];
					for (int i = 0; i < playerUsedRuneLength; i++)
					{
						// Any nonzero value reads as true, which reverses the 1 or 0 written by
						// SerializeMessage.
						deserializedMessage.gameCompletionInfo.playerUsedRune[i] = (BattleRelayBinarySerializer.ReadInt32(stream) != 0);
					}
					break;
				case NetworkMessage.MessageType.HashValueCommand:
					deserializedMessage.playerIndex = BattleRelayBinarySerializer.ReadInt32(stream);
					deserializedMessage.lockStepTurnID = BattleRelayBinarySerializer.ReadInt32(stream);
					deserializedMessage.simulationHashValue = BattleRelayBinarySerializer.ReadUInt64(stream);
					break;
				case NetworkMessage.MessageType.PlayerActionCommand:
					deserializedMessage.playerIndex = BattleRelayBinarySerializer.ReadInt32(stream);
					deserializedMessage.playerAction = BattleRelayBinarySerializer.DeserializeAction(stream);
					break;
				case NetworkMessage.MessageType.PlayerDisconnected:
					deserializedMessage.playerIndex = BattleRelayBinarySerializer.ReadInt32(stream);
					break;
				case NetworkMessage.MessageType.PlayerJoined:
					deserializedMessage.playerIndex = BattleRelayBinarySerializer.ReadInt32(stream);
					break;
				case NetworkMessage.MessageType.PlayerActionAcknowledged:
					deserializedMessage.playerIndex = BattleRelayBinarySerializer.ReadInt32(stream);
					deserializedMessage.playerAction = BattleRelayBinarySerializer.DeserializeAction(stream);
					break;
				case NetworkMessage.MessageType.PlayerHashAcknowledged:
					deserializedMessage.playerIndex = BattleRelayBinarySerializer.ReadInt32(stream);
					deserializedMessage.lockStepTurnID = BattleRelayBinarySerializer.ReadInt32(stream);
					break;
				case NetworkMessage.MessageType.CatchUpQuickly:
					deserializedMessage.lockStepTurnID = BattleRelayBinarySerializer.ReadInt32(stream);
					break;
				case NetworkMessage.MessageType.StartGates:
					break;
				case NetworkMessage.MessageType.BattleExperience:
					deserializedMessage.playerIndex = BattleRelayBinarySerializer.ReadInt32(stream);
					deserializedMessage.player0Identification = BattleRelayBinarySerializer.ReadString(stream);
					break;
				case NetworkMessage.MessageType.Emote:
					deserializedMessage.playerIndex = BattleRelayBinarySerializer.ReadInt32(stream);
					deserializedMessage.lockStepTurnID = BattleRelayBinarySerializer.ReadInt32(stream);
					deserializedMessage.gameSeed = BattleRelayBinarySerializer.ReadUInt32(stream);
					break;
				case NetworkMessage.MessageType.InvalidMatch:
					break;
				default:
					// Throws NotImplementedException after the 4-byte tag has already been
					// consumed.
					throw new System.NotImplementedException("Unknown message type " + (int)deserializedMessage.messageType);
			}
			return deserializedMessage;
		}

		/// <summary>
		/// Writes the hash first, then the action count, then each action; DeserializeCommand reads
		/// them in that order.
		/// </summary>
		private static void SerializeCommand(Stream stream, ComboCommand command)
		{
			BattleRelayBinarySerializer.WriteUInt64(stream, command.simulationHashValue);
			BattleRelayBinarySerializer.WriteInt32(stream, command.gameActions.Count);
			for (int i = 0; i < command.gameActions.Count; i++)
			{
				BattleRelayBinarySerializer.SerializeAction(stream, command.gameActions[i]);
			}
		}

		private static ComboCommand DeserializeCommand(Stream stream)
		{
			ComboCommand newCommand = new ComboCommand();
			newCommand.simulationHashValue = BattleRelayBinarySerializer.ReadUInt64(stream);
			// each serialized action is 4 + 8 + 8 + 4 + 4 + 4 + 4 bytes
			int commandCount = BattleRelayBinarySerializer.ReadCount(stream, 36);
			// Example: with 100 bytes left after the count, ReadCount allows at most 100 / 36 = 2
			// actions.
			for (int i = 0; i < commandCount; i++)
			{
				newCommand.gameActions.Add(BattleRelayBinarySerializer.DeserializeAction(stream));
			}
			return newCommand;
		}

		/// <summary>
		/// Fixed 36-byte layout: an Int32 playerId, two Int64 positions, then four Int32 fields.
		/// DeserializeAction reads them in the same order.
		/// </summary>
		private static void SerializeAction(Stream stream, GameAction action)
		{
			BattleRelayBinarySerializer.WriteInt32(stream, action.playerId);
			BattleRelayBinarySerializer.WriteInt64(stream, action.actionPositionX);
			BattleRelayBinarySerializer.WriteInt64(stream, action.actionPositionY);
			BattleRelayBinarySerializer.WriteInt32(stream, action.targetSimulationFrame);
			BattleRelayBinarySerializer.WriteInt32(stream, action.actionId);
			BattleRelayBinarySerializer.WriteInt32(stream, (int)action.actionType);
			BattleRelayBinarySerializer.WriteInt32(stream, action.actionNumber);
		}

		private static GameAction DeserializeAction(Stream stream)
		{
			// Object-initializer assignments run in the order they are written, so the reads
			// follow the serialized field order.
			return new GameAction()
			{
				playerId = BattleRelayBinarySerializer.ReadInt32(stream),
				actionPositionX = BattleRelayBinarySerializer.ReadInt64(stream),
				actionPositionY = BattleRelayBinarySerializer.ReadInt64(stream),
				targetSimulationFrame = BattleRelayBinarySerializer.ReadInt32(stream),
				actionId = BattleRelayBinarySerializer.ReadInt32(stream),
				actionType = (ActionType)BattleRelayBinarySerializer.ReadInt32(stream),
				actionNumber = BattleRelayBinarySerializer.ReadInt32(stream)
			};
		}

		/// <summary>
		/// Writes the two's-complement bits low byte first: -2 becomes 0xFFFFFFFE and is sent as FE
		/// FF FF FF.
		/// </summary>
		private static void WriteInt32(Stream stream, int value)
		{
			// Unity's mono does not support C# 7.0 binary constants (0b000101010101) :(
			UInt32 unsigned_32 = (UInt32)value;
			// little endian, bottom byte first
			stream.WriteByte((byte)(unsigned_32 & (UInt32)255));
			// next shift all bits left by 8, then mask off desired bits to 0.
			stream.WriteByte((byte)((unsigned_32 & (UInt32)65280) >> 8));
			// Third byte: the mask keeps bits 16 to 23, and the shift moves them down to the low
			// byte.
			stream.WriteByte((byte)((unsigned_32 & (UInt32)16711680) >> 16));
			// the most significant byte,
			stream.WriteByte((byte)((unsigned_32 & (UInt32)4278190080) >> 24));
		}
		/// <summary>
		/// Same byte layout as WriteInt32, for values that are already unsigned.
		/// </summary>
		private static void WriteUInt32(Stream stream, UInt32 value)
		{
			stream.WriteByte((byte)(value & (UInt32)255));
			stream.WriteByte((byte)((value & (UInt32)65280) >> 8));
			stream.WriteByte((byte)((value & (UInt32)16711680) >> 16));
			stream.WriteByte((byte)((value & (UInt32)4278190080) >> 24));
		}
		/// <summary>
		/// The cast keeps the bit pattern, so negative positions round-trip through ReadInt64.
		/// </summary>
		private static void WriteInt64(Stream stream, Int64 value)
		{
			WriteUInt64(stream, (UInt64)value);
		}
		/// <summary>
		/// Each mask keeps one byte and the shift moves it to the low position, which produces 8
		/// bytes, lowest first.
		/// </summary>
		private static void WriteUInt64(Stream stream, UInt64 value)
		{
			// little endian
			stream.WriteByte((byte)(value & (UInt64)255));
			stream.WriteByte((byte)((value & (UInt64)65280) >> 8));
			stream.WriteByte((byte)((value & (UInt64)16711680) >> 16));
			stream.WriteByte((byte)((value & (UInt64)4278190080) >> 24));
			stream.WriteByte((byte)((value & (UInt64)1095216660480) >> 32));
			stream.WriteByte((byte)((value & (UInt64)280375465082880) >> 40));
			stream.WriteByte((byte)((value & (UInt64)71776119061217280) >> 48));
			stream.WriteByte((byte)((value & (UInt64)18374686479671623680) >> 56));
		}
		/// <summary>
		/// Rebuilds the value from 4 bytes, lowest first: 01 02 00 00 gives 1 + 2*256 = 513. The
		/// final cast restores negative values written by WriteInt32.
		/// </summary>
		private static int ReadInt32(Stream stream)
		{
			UInt32 readData = 0;
			readData = (UInt32)stream.ReadByte();
			readData += (UInt32)(stream.ReadByte() << 8);
			readData += (UInt32)(stream.ReadByte() << 16);
			readData += (UInt32)(stream.ReadByte() << 24);
			return (int)readData;
		}
		/// <summary>
		/// Checks an array length against the remaining bytes divided by bytesPerItem, so a bad
		/// count never leads to an oversized allocation. The stream must report a Length.
		/// </summary>
		private static int ReadCount(Stream stream, int bytesPerItem)
		{
			int count = ReadInt32(stream);
			if ((count < 0) || (count > (stream.Length - stream.Position) / bytesPerItem))
			{
				throw new System.ArgumentOutOfRangeException("Stream does not contain enough bytes for encoded array");
			}
			return count;
		}
		/// <summary>
		/// Same assembly as ReadInt32, without the final signed cast.
		/// </summary>
		private static UInt32 ReadUInt32(Stream stream)
		{
			UInt32 readData = 0;
			readData = (UInt32)stream.ReadByte();
			readData += (UInt32)(stream.ReadByte() << 8);
			readData += (UInt32)(stream.ReadByte() << 16);
			readData += (UInt32)(stream.ReadByte() << 24);
			return readData;
		}
		/// <summary>
		/// Reverses WriteInt64 by reinterpreting the unsigned bits as signed.
		/// </summary>
		private static Int64 ReadInt64(Stream stream)
		{
			return (Int64)ReadUInt64(stream);
		}
		/// <summary>
		/// Each byte is widened to UInt64 before it is shifted, so the bytes for bits 32 and up are
		/// kept.
		/// </summary>
		private static UInt64 ReadUInt64(Stream stream)
		{
			UInt64 readData = 0;
			readData = (UInt64)stream.ReadByte();
			readData += (UInt64)(stream.ReadByte()) << 8;
			readData += (UInt64)(stream.ReadByte()) << 16;
			readData += (UInt64)(stream.ReadByte()) << 24;
			readData += (UInt64)(stream.ReadByte()) << 32;
			readData += (UInt64)(stream.ReadByte()) << 40;
			readData += (UInt64)(stream.ReadByte()) << 48;
			readData += (UInt64)(stream.ReadByte()) << 56;
			return readData;
		}

		/// <summary>
		/// The prefix is the UTF-8 byte count, not the character count: "é" is 1 character but 2
		/// bytes. Null and empty strings both write length 0 with no body.
		/// </summary>
		private static void WriteString(Stream stream, string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				WriteInt32(stream, 0);
				return;
			}
			byte[] encodedString = System.Text.Encoding.UTF8.GetBytes(value);

			WriteInt32(stream, encodedString.Length);
			for (int i = 0; i < encodedString.Length; i++)
			{
				stream.WriteByte(encodedString[i]);
			}
		}
		private static string ReadString(Stream stream)
		{
			int length = ReadInt32(stream);
			// A length below 1, or above the whole stream's Length, returns string.Empty after
			// consuming only the 4 length bytes.
			if ((length < 1) || (length > stream.Length))
			{
				return string.Empty;
			}
			byte[] rawBytes = new byte[length];
			// A read shorter than the stated length throws instead of returning a cut-off string.
			int readLength = stream.Read(rawBytes, 0, length);
			if (length != readLength)
			{
				throw new System.ArgumentOutOfRangeException("Stream does not contain enough bytes for encoded string");
			}
			return System.Text.Encoding.UTF8.GetString(rawBytes);
		}

		#endregion
	}
}
