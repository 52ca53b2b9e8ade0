using System.IO;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Writes and reads messages on a stream, each behind a 4-byte length.
	/// </summary>
	public interface ISerializer<T>
	{
		T DeserializeWithLengthPrefix(Stream dataStream);
		void SerializeWithLengthPrefix(Stream dataStream, T message);
		bool TryReadLengthPrefix(Stream dataStream, out int messageLength);
	}
}
