// Stand-in for Steamworks.NET's CSteamID: a 64-bit Steam id.
using System;

namespace Steamworks
{
	/// <summary>
	/// Bits from the top: universe (8), account type (4), instance (20), account number (32).
	/// </summary>
	public struct CSteamID : IEquatable<CSteamID>
	{
		public static readonly CSteamID Nil = new CSteamID();

		private const ulong UniversePublic = 1;
		private const ulong TypeIndividual = 1;
		private const ulong TypeChat = 8;
		private const ulong InstanceLobbyFlag = 0x20000;

		public ulong m_SteamID;

		public CSteamID(ulong steamId)
		{
			m_SteamID = steamId;
		}

		internal static CSteamID Lobby(uint accountNumber)
		{
			return new CSteamID(UniversePublic << 56 | TypeChat << 52 | InstanceLobbyFlag << 32 | accountNumber);
		}

		private ulong Universe { get { return m_SteamID >> 56; } }
		private ulong AccountType { get { return (m_SteamID >> 52) & 0xF; } }
		private ulong Instance { get { return (m_SteamID >> 32) & 0xFFFFF; } }
		private uint AccountNumber { get { return (uint)m_SteamID; } }

		public bool IsValid()
		{
			if (Universe == 0 || Universe > 4 || AccountType == 0 || AccountType > 10)
			{
				return false;
			}
			if (AccountType == TypeIndividual)
			{
				return AccountNumber != 0 && Instance <= 4;
			}
			if (AccountType == TypeChat)
			{
				return AccountNumber != 0;
			}
			// Here other account types pass on universe and type alone; Steamworks.NET also
			// rejects clan ids with a zero account number or a nonzero instance, and game server
			// ids with a zero account number.
			return true;
		}

		public bool IsLobby()
		{
			return AccountType == TypeChat && (Instance & InstanceLobbyFlag) != 0;
		}

		public void Clear()
		{
			m_SteamID = 0;
		}

		public static bool operator ==(CSteamID a, CSteamID b)
		{
			return a.m_SteamID == b.m_SteamID;
		}

		public static bool operator !=(CSteamID a, CSteamID b)
		{
			return a.m_SteamID != b.m_SteamID;
		}

		public bool Equals(CSteamID other)
		{
			return m_SteamID == other.m_SteamID;
		}

		public override bool Equals(object obj)
		{
			return obj is CSteamID && Equals((CSteamID)obj);
		}

		public override int GetHashCode()
		{
			return m_SteamID.GetHashCode();
		}

		public override string ToString()
		{
			return m_SteamID.ToString();
		}
	}
}
