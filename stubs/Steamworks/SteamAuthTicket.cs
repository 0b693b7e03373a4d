// Part of the Steam stand-in: the byte layout of its auth tickets, for SteamUser and for the backend stand-in that checks them.
using System.Buffers.Binary;

namespace Steamworks
{
	/// <summary>
	/// A stand-in ticket is 20 bytes: the ASCII letters "STK1" (bytes 0-3), the owner's Steam id as
	/// a little-endian uint64 (4-11), the app id as a little-endian uint32 (12-15) and the ticket
	/// handle as a little-endian uint32 (16-19). It proves nothing; it only carries who asked for it.
	/// </summary>
	public static class SteamAuthTicket
	{
		public const int Length = 20;

		private static readonly byte[] Magic = { (byte)'S', (byte)'T', (byte)'K', (byte)'1' };

		public static byte[] Encode(ulong steamId, uint appId, uint handle)
		{
			byte[] ticket = new byte[Length];
			Magic.CopyTo(ticket, 0);
			BinaryPrimitives.WriteUInt64LittleEndian(new System.Span<byte>(ticket, 4, 8), steamId);
			BinaryPrimitives.WriteUInt32LittleEndian(new System.Span<byte>(ticket, 12, 4), appId);
			BinaryPrimitives.WriteUInt32LittleEndian(new System.Span<byte>(ticket, 16, 4), handle);
			return ticket;
		}

		/// <summary>
		/// Reads the first length bytes of ticket; false when they are not a stand-in ticket.
		/// </summary>
		public static bool TryDecode(byte[] ticket, int length, out ulong steamId, out uint appId)
		{
			steamId = 0;
			appId = 0;
			if (ticket == null || length != Length || ticket.Length < Length)
			{
				return false;
			}
			for (int i = 0; i < Magic.Length; i++)
			{
				if (ticket[i] != Magic[i])
				{
					return false;
				}
			}
			steamId = BinaryPrimitives.ReadUInt64LittleEndian(new System.ReadOnlySpan<byte>(ticket, 4, 8));
			appId = BinaryPrimitives.ReadUInt32LittleEndian(new System.ReadOnlySpan<byte>(ticket, 12, 4));
			return true;
		}
	}
}
