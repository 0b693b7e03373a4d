/*
 * Holds a single success flag as the body of the authentication-response message.
 * MultiplayerMessage writes the type byte in front of this body and checks that byte again on
 * read.
 */
namespace Brawlout.Multiplayer
{
	public class AuthenticationResponseMessage : MultiplayerMessage
	{
		private bool _success;

		public bool Success
		{
			get
			{
				return this._success;
			}
		}

		/// <summary>
		/// Success stays false until ReadFromBuffer fills it in.
		/// </summary>
		public AuthenticationResponseMessage()
		{
		}

		public AuthenticationResponseMessage(bool success)
		{
			this._success = success;
		}

		protected override int ReadMessageBody(byte[] buffer, int startIndex)
		{
			int num = startIndex;
			num += BinarySerializable.Read(out this._success, buffer, num);
			// Returns only the body's byte count, which is whatever BinarySerializable.Read
			// reports for one bool.
			return num - startIndex;
		}

		protected override int WriteMessageBody(byte[] buffer, int startIndex)
		{
			int num = startIndex;
			num += BinarySerializable.Write(this.Success, buffer, num);
			return num - startIndex;
		}

		public override MultiplayerMessageType GetMessageType()
		{
			return MultiplayerMessageType.AuthenticateResponse;
		}
	}
}
