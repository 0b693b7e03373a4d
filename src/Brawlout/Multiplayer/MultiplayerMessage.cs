/*
 * Frames every multiplayer message as a one-byte type code followed by the body that the subclass
 * writes. Both methods return the number of bytes they used, type byte included, so callers can
 * advance through a buffer.
 */
using System;

namespace Brawlout.Multiplayer
{
	public abstract class MultiplayerMessage : BinarySerializable
	{
		public abstract MultiplayerMessageType GetMessageType();

		protected abstract int WriteMessageBody(byte[] buffer, int startIndex);

		protected abstract int ReadMessageBody(byte[] buffer, int startIndex);

		public override int WriteToBuffer(byte[] buffer, int startIndex = 0)
		{
			int num = startIndex;
			num += BinarySerializable.Write((byte)this.GetMessageType(), buffer, num);
			num += this.WriteMessageBody(buffer, num);
			return num - startIndex;
		}

		public override int ReadFromBuffer(byte[] buffer, int startIndex = 0)
		{
			int num = startIndex;
			byte b;
			num += BinarySerializable.Read(out b, buffer, num);
			// The caller must already have chosen the subclass that matches the leading byte. A
			// buffer that holds another message type throws here before any body bytes are read.
			if (b != (byte)this.GetMessageType())
			{
				throw new InvalidOperationException("Invalid message type!");
			}
			num += this.ReadMessageBody(buffer, num);
			return num - startIndex;
		}
	}
}
