/*
 * Sends the reason for leaving a session as a one-byte body of the leave-session message. The type
 * byte is added and checked by MultiplayerMessage.
 */
namespace Brawlout.Multiplayer
{
	public class LeaveSessionMessage : MultiplayerMessage
	{
		private SessionLeftReason _reason;

		public SessionLeftReason Reason
		{
			get
			{
				return this._reason;
			}
		}

		/// <summary>
		/// NoReason stays in place until ReadFromBuffer replaces it.
		/// </summary>
		public LeaveSessionMessage()
		{
			this._reason = SessionLeftReason.NoReason;
		}

		public LeaveSessionMessage(SessionLeftReason reason)
		{
			this._reason = reason;
		}

		public override MultiplayerMessageType GetMessageType()
		{
			return MultiplayerMessageType.LeaveSession;
		}

		protected override int ReadMessageBody(byte[] buffer, int startIndex)
		{
			int num = startIndex;
			// The enum is narrowed to a byte on write and widened back here, so only values from 0
			// to 255 round-trip.
			byte b;
			num += BinarySerializable.Read(out b, buffer, num);
			this._reason = (SessionLeftReason)b;
			return num - startIndex;
		}

		protected override int WriteMessageBody(byte[] buffer, int startIndex)
		{
			int num = startIndex;
			num += BinarySerializable.Write((byte)this._reason, buffer, num);
			return num - startIndex;
		}
	}
}
