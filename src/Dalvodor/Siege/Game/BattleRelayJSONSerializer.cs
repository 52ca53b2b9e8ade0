/*
 * Frames JSON messages on a stream with a 4-byte little-endian length prefix.
 * SerializeWithLengthPrefix turns the message into UTF-8 JSON and writes the byte count, then the
 * bytes. DeserializeWithLengthPrefix reads the count, checks it, reads that many bytes and parses
 * them. TryReadLengthPrefix reads only the prefix. All three share lengthBuffer, so calls on one
 * instance must not overlap.
 */
using System.IO;
using UnityEngine;

using Newtonsoft.Json;

using Dalvodor.Json;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Battle relay JSON serializer.
	/// </summary>
	public class BattleRelayJSONSerializer<T> : ISerializer<T>
	{
		private byte[] lengthBuffer = new byte[4];
		
		public BattleRelayJSONSerializer() { }
		
		public T DeserializeWithLengthPrefix(Stream dataStream)
		{
			dataStream.ReadExactly(lengthBuffer, 0, 4);
			// Little-endian: bytes 0x10, 0x01, 0, 0 give 16 + 256 = 272. A top byte of 0x80 or
			// more makes the sum negative, and the next check rejects that.
			int length = lengthBuffer[0] + (lengthBuffer[1] << 8) + (lengthBuffer[2] << 16) + (lengthBuffer[3] << 24);
			
			// The bound against the remaining bytes applies only when the stream can seek; on
			// other streams only the sign of the prefix is checked.
			if(length < 0 || (dataStream.CanSeek && length > dataStream.Length - dataStream.Position))
			{
				throw new InvalidDataException("Message length prefix " + length + " is out of range.");
			}
			
			byte[] readBuffer = new byte[length];
			dataStream.ReadExactly(readBuffer, 0, length);
			string jsonString = System.Text.Encoding.UTF8.GetString(readBuffer);
			
			return JsonConvert.DeserializeObject<T>(jsonString);
		}
		
		public void SerializeWithLengthPrefix(Stream dataStream, T message)
		{
			string jsonString = JsonConvert.SerializeObject(message);
			
			byte[] writeBuffer = System.Text.Encoding.UTF8.GetBytes(jsonString);
			// The cast keeps the low 8 bits, and the lines below write the higher bytes in the
			// same little-endian order the reader expects.
			lengthBuffer[0] = (byte)writeBuffer.Length; // byte 0
			lengthBuffer[1] = (byte)((writeBuffer.Length >> 8) & 0xFF); // byte 1
			lengthBuffer[2] = (byte)((writeBuffer.Length >> 16) & 0xFF); // byte 2
			lengthBuffer[3] = (byte)((writeBuffer.Length >> 24) & 0xFF); // byte 3
			dataStream.Write(lengthBuffer, 0, 4);
			dataStream.Write(writeBuffer, 0, writeBuffer.Length);
		}
		
		public bool TryReadLengthPrefix(Stream dataStream, out int messageLength)
		{
			// Needs a stream with a known Length. If fewer than four bytes remain, the position is
			// left untouched. After a true result the prefix is consumed and not range-checked, so
			// the caller reads the body itself rather than calling DeserializeWithLengthPrefix,
			// which would read another prefix.
			if(dataStream.Length - dataStream.Position < 4)
			{
				messageLength = 0;
				return false;
			}
			
			dataStream.ReadExactly(lengthBuffer, 0, 4);
			messageLength = lengthBuffer[0] + (lengthBuffer[1] << 8) + (lengthBuffer[2] << 16) + (lengthBuffer[3] << 24);
			return true;
		}
	}
}
