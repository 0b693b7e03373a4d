// Stand-in for the Steamworks.NET callback and call-result structs that the game reads.
namespace Steamworks
{
	public struct LobbyCreated_t
	{
		public EResult m_eResult;
	}

	public struct LobbyEnter_t
	{
		public ulong m_ulSteamIDLobby;
		public uint m_EChatRoomEnterResponse;
	}

	public struct LobbyChatUpdate_t
	{
		public ulong m_ulSteamIDLobby;
		public ulong m_ulSteamIDUserChanged;
		public uint m_rgfChatMemberStateChange;
	}

	public struct LobbyMatchList_t
	{
		public uint m_nLobbiesMatching;
	}

	public struct LobbyInvite_t
	{
		public ulong m_ulSteamIDUser;
		public ulong m_ulSteamIDLobby;
		public ulong m_ulGameID;
	}

	/// <summary>
	/// Raised when the user accepts an invite in the Steam overlay, which this stand-in has not.
	/// </summary>
	public struct GameLobbyJoinRequested_t
	{
		public CSteamID m_steamIDLobby;
		public CSteamID m_steamIDFriend;
	}

	public struct PersonaStateChange_t
	{
		public ulong m_ulSteamID;
	}

	public struct AvatarImageLoaded_t
	{
		public CSteamID m_steamID;
		public int m_iImage;
	}

	public struct FriendGameInfo_t
	{
		public CGameID m_gameID;
	}

	public struct P2PSessionRequest_t
	{
		public CSteamID m_steamIDRemote;
	}

	public struct P2PSessionConnectFail_t
	{
		public CSteamID m_steamIDRemote;
	}

	public struct GetAuthSessionTicketResponse_t
	{
		public HAuthTicket m_hAuthTicket;
		public EResult m_eResult;
	}

	public struct ValidateAuthTicketResponse_t
	{
		public CSteamID m_SteamID;
		public EAuthSessionResponse m_eAuthSessionResponse;
	}

	public struct LeaderboardFindResult_t
	{
		public SteamLeaderboard_t m_hSteamLeaderboard;
		public byte m_bLeaderboardFound;
	}

	public struct LeaderboardScoresDownloaded_t
	{
		public SteamLeaderboardEntries_t m_hSteamLeaderboardEntries;
		public int m_cEntryCount;
	}

	public struct LeaderboardEntry_t
	{
		public CSteamID m_steamIDUser;
		public int m_nGlobalRank;
		public int m_nScore;
		public int m_cDetails;
	}
}
