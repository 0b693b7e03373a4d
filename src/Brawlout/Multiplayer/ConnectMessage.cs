/*
 * Carries a station id, a leave flag and a session-left reason as the body of the connect-for-auth
 * message. ReadMessageBody and WriteMessageBody must handle the fields in the same order: id,
 * flag, then reason. MultiplayerMessage adds and checks the type byte around this body.
 */
namespace Brawlout.Multiplayer
{
	public class ConnectMessage : MultiplayerMessage
	{
		private ulong _stationId;

		private bool _shouldLeave;

		private SessionLeftReason _reason;

		public ulong StationId
		{
			get
			{
				return this._stationId;
			}
		}

		public bool ShouldLeave
		{
			get
			{
				return this._shouldLeave;
			}
		}

		public SessionLeftReason Reason
		{
			get
			{
				return this._reason;
			}
		}

		/// <summary>
		/// Fields are filled in by ReadFromBuffer after this constructor runs.
		/// </summary>
		public ConnectMessage()
		{
			this._stationId = 0uL;
		}

		public ConnectMessage(ulong localStationId, bool shouldLeave, SessionLeftReason reason)
		{
			this._stationId = localStationId;
			this._shouldLeave = shouldLeave;
			this._reason = reason;
		}

		public override MultiplayerMessageType GetMessageType()
		{
			return MultiplayerMessageType.ConnectForAuth;
		}

		protected override int ReadMessageBody(byte[] buffer, int startIndex)
		{
			int num = startIndex;
			num += BinarySerializable.Read(out this._stationId, buffer, num);
			num += BinarySerializable.Read(out this._shouldLeave, buffer, num);
			// The reason travels as a single byte, so a SessionLeftReason value survives the round
			// trip only if it fits in 0 to 255.
			byte b;
			num += BinarySerializable.Read(out b, buffer, num);
			this._reason = (SessionLeftReason)b;
			return num - startIndex;
		}

		protected override int WriteMessageBody(byte[] buffer, int startIndex)
		{
			int num = startIndex;
			num += BinarySerializable.Write(this._stationId, buffer, num);
			num += BinarySerializable.Write(this._shouldLeave, buffer, num);
			num += BinarySerializable.Write((byte)this._reason, buffer, num);
			return num - startIndex;
		}
	}
}
