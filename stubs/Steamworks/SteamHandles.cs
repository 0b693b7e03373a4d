// Stand-in for Steamworks.NET's handle types: auth tickets, API calls, leaderboards, app and game ids.
namespace Steamworks
{
	public struct HAuthTicket
	{
		public static readonly HAuthTicket Invalid = new HAuthTicket(0);

		public uint m_HAuthTicket;

		public HAuthTicket(uint value)
		{
			m_HAuthTicket = value;
		}

		public static bool operator ==(HAuthTicket a, HAuthTicket b)
		{
			return a.m_HAuthTicket == b.m_HAuthTicket;
		}

		public static bool operator !=(HAuthTicket a, HAuthTicket b)
		{
			return a.m_HAuthTicket != b.m_HAuthTicket;
		}

		public override bool Equals(object obj)
		{
			return obj is HAuthTicket && ((HAuthTicket)obj).m_HAuthTicket == m_HAuthTicket;
		}

		public override int GetHashCode()
		{
			return m_HAuthTicket.GetHashCode();
		}

		public override string ToString()
		{
			return m_HAuthTicket.ToString();
		}
	}

	public struct SteamAPICall_t
	{
		public static readonly SteamAPICall_t Invalid = new SteamAPICall_t(0);

		public ulong m_SteamAPICall;

		public SteamAPICall_t(ulong value)
		{
			m_SteamAPICall = value;
		}

		public static bool operator ==(SteamAPICall_t a, SteamAPICall_t b)
		{
			return a.m_SteamAPICall == b.m_SteamAPICall;
		}

		public static bool operator !=(SteamAPICall_t a, SteamAPICall_t b)
		{
			return a.m_SteamAPICall != b.m_SteamAPICall;
		}

		public override bool Equals(object obj)
		{
			return obj is SteamAPICall_t && ((SteamAPICall_t)obj).m_SteamAPICall == m_SteamAPICall;
		}

		public override int GetHashCode()
		{
			return m_SteamAPICall.GetHashCode();
		}

		public override string ToString()
		{
			return m_SteamAPICall.ToString();
		}
	}

	public struct SteamLeaderboard_t
	{
		public ulong m_SteamLeaderboard;

		public SteamLeaderboard_t(ulong value)
		{
			m_SteamLeaderboard = value;
		}
	}

	public struct SteamLeaderboardEntries_t
	{
		public ulong m_SteamLeaderboardEntries;

		public SteamLeaderboardEntries_t(ulong value)
		{
			m_SteamLeaderboardEntries = value;
		}
	}

	public struct AppId_t
	{
		public uint m_AppId;

		public AppId_t(uint value)
		{
			m_AppId = value;
		}
	}

	/// <summary>
	/// A game id; for a plain app it is the app id in the low 24 bits.
	/// </summary>
	public struct CGameID
	{
		public ulong m_GameID;

		public CGameID(AppId_t appId)
		{
			m_GameID = appId.m_AppId & 0xFFFFFFu;
		}

		public AppId_t AppID()
		{
			return new AppId_t((uint)(m_GameID & 0xFFFFFF));
		}
	}
}
