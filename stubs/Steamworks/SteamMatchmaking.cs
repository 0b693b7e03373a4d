// Stand-in for Steamworks.NET's SteamMatchmaking: lobbies kept by the loopback broker.
using System.Collections.Generic;
using System.IO;

namespace Steamworks
{
	/// <summary>
	/// Requests go to the broker and answer through callbacks. Reads answer from this process's copy
	/// of each lobby it is in or has listed, which the broker updates on every change.
	/// </summary>
	public static class SteamMatchmaking
	{
		private struct Filter
		{
			public string Key;
			public ELobbyComparison Comparison;
			public int Number;
		}

		private static readonly Dictionary<ulong, SteamLobby> _lobbies = new Dictionary<ulong, SteamLobby>();
		private static readonly List<ulong> _lobbyList = new List<ulong>();
		private static readonly List<Filter> _filters = new List<Filter>();

		/// <summary>
		/// LobbyCreated_t, then LobbyEnter_t.
		/// </summary>
		public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers)
		{
			SteamAPICall_t call = CallbackDispatcher.NewCall();
			BinaryWriter message = SteamBrokerConnection.Begin(SteamBrokerMessage.CreateLobby);
			message.Write(call.m_SteamAPICall);
			message.Write((int)eLobbyType);
			message.Write(cMaxMembers);
			if (!SteamBrokerClient.Send(message))
			{
				LobbyCreated_t created = new LobbyCreated_t();
				created.m_eResult = EResult.k_EResultNoConnection;
				CallbackDispatcher.Post(created);
				CallbackDispatcher.PostResult(call, created, false);
			}
			return call;
		}

		/// <summary>
		/// LobbyEnter_t for this user, then LobbyChatUpdate_t (entered) for the other members.
		/// </summary>
		public static SteamAPICall_t JoinLobby(CSteamID steamIDLobby)
		{
			SteamAPICall_t call = CallbackDispatcher.NewCall();
			BinaryWriter message = SteamBrokerConnection.Begin(SteamBrokerMessage.JoinLobby);
			message.Write(call.m_SteamAPICall);
			message.Write(steamIDLobby.m_SteamID);
			if (!SteamBrokerClient.Send(message))
			{
				LobbyEnter_t enter = new LobbyEnter_t();
				enter.m_ulSteamIDLobby = steamIDLobby.m_SteamID;
				enter.m_EChatRoomEnterResponse = (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseError;
				CallbackDispatcher.Post(enter);
				CallbackDispatcher.PostResult(call, enter, false);
			}
			return call;
		}

		public static void LeaveLobby(CSteamID steamIDLobby)
		{
			_lobbies.Remove(steamIDLobby.m_SteamID);
			BinaryWriter message = SteamBrokerConnection.Begin(SteamBrokerMessage.LeaveLobby);
			message.Write(steamIDLobby.m_SteamID);
			SteamBrokerClient.Send(message);
		}

		public static bool InviteUserToLobby(CSteamID steamIDLobby, CSteamID steamIDInvitee)
		{
			BinaryWriter message = SteamBrokerConnection.Begin(SteamBrokerMessage.Invite);
			message.Write(steamIDLobby.m_SteamID);
			message.Write(steamIDInvitee.m_SteamID);
			return SteamBrokerClient.Send(message);
		}

		public static string GetLobbyData(CSteamID steamIDLobby, string pchKey)
		{
			SteamLobby lobby;
			string value;
			return _lobbies.TryGetValue(steamIDLobby.m_SteamID, out lobby) && lobby.Data.TryGetValue(pchKey, out value) ? value : string.Empty;
		}

		/// <summary>
		/// Only the owner sets lobby data; an empty value removes the key.
		/// </summary>
		public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue)
		{
			SteamLobby lobby = OwnedLobby(steamIDLobby);
			if (lobby == null || pchKey == null)
			{
				return false;
			}
			pchValue = pchValue ?? string.Empty;
			if (pchValue.Length > 0)
			{
				lobby.Data[pchKey] = pchValue;
			}
			else
			{
				lobby.Data.Remove(pchKey);
			}
			BinaryWriter message = SteamBrokerConnection.Begin(SteamBrokerMessage.SetLobbyData);
			message.Write(steamIDLobby.m_SteamID);
			message.Write(pchKey);
			message.Write(pchValue);
			return SteamBrokerClient.Send(message);
		}

		public static bool SetLobbyType(CSteamID steamIDLobby, ELobbyType eLobbyType)
		{
			SteamLobby lobby = OwnedLobby(steamIDLobby);
			if (lobby == null)
			{
				return false;
			}
			lobby.Type = eLobbyType;
			BinaryWriter message = SteamBrokerConnection.Begin(SteamBrokerMessage.SetLobbyType);
			message.Write(steamIDLobby.m_SteamID);
			message.Write((int)eLobbyType);
			return SteamBrokerClient.Send(message);
		}

		public static bool SetLobbyJoinable(CSteamID steamIDLobby, bool bLobbyJoinable)
		{
			SteamLobby lobby = OwnedLobby(steamIDLobby);
			if (lobby == null)
			{
				return false;
			}
			lobby.Joinable = bLobbyJoinable;
			BinaryWriter message = SteamBrokerConnection.Begin(SteamBrokerMessage.SetLobbyJoinable);
			message.Write(steamIDLobby.m_SteamID);
			message.Write(bLobbyJoinable);
			return SteamBrokerClient.Send(message);
		}

		/// <summary>
		/// Filters hold for the next RequestLobbyList only; a lobby matches when its value for the key
		/// compares to nValueToMatch as asked.
		/// </summary>
		public static void AddRequestLobbyListNumericalFilter(string pchKeyToMatch, int nValueToMatch, ELobbyComparison eComparisonType)
		{
			Filter filter = new Filter();
			filter.Key = pchKeyToMatch;
			filter.Comparison = eComparisonType;
			filter.Number = nValueToMatch;
			_filters.Add(filter);
		}

		/// <summary>
		/// Lists the public, joinable, not full lobbies of this app that pass the filters;
		/// LobbyMatchList_t follows.
		/// </summary>
		public static SteamAPICall_t RequestLobbyList()
		{
			SteamAPICall_t call = CallbackDispatcher.NewCall();
			BinaryWriter message = SteamBrokerConnection.Begin(SteamBrokerMessage.RequestLobbyList);
			message.Write(call.m_SteamAPICall);
			message.Write(_filters.Count);
			foreach (Filter filter in _filters)
			{
				message.Write(filter.Key);
				message.Write((int)filter.Comparison);
				message.Write(filter.Number);
			}
			_filters.Clear();
			if (!SteamBrokerClient.Send(message))
			{
				_lobbyList.Clear();
				LobbyMatchList_t list = new LobbyMatchList_t();
				CallbackDispatcher.Post(list);
				CallbackDispatcher.PostResult(call, list, true);
			}
			return call;
		}

		public static CSteamID GetLobbyByIndex(int iLobby)
		{
			return iLobby >= 0 && iLobby < _lobbyList.Count ? new CSteamID(_lobbyList[iLobby]) : CSteamID.Nil;
		}

		public static CSteamID GetLobbyOwner(CSteamID steamIDLobby)
		{
			SteamLobby lobby;
			return _lobbies.TryGetValue(steamIDLobby.m_SteamID, out lobby) ? new CSteamID(lobby.Owner) : CSteamID.Nil;
		}

		public static int GetNumLobbyMembers(CSteamID steamIDLobby)
		{
			SteamLobby lobby;
			return _lobbies.TryGetValue(steamIDLobby.m_SteamID, out lobby) ? lobby.Members.Count : 0;
		}

		public static CSteamID GetLobbyMemberByIndex(CSteamID steamIDLobby, int iMember)
		{
			SteamLobby lobby;
			if (_lobbies.TryGetValue(steamIDLobby.m_SteamID, out lobby) && iMember >= 0 && iMember < lobby.Members.Count)
			{
				return new CSteamID(lobby.Members[iMember]);
			}
			return CSteamID.Nil;
		}

		public static int GetLobbyMemberLimit(CSteamID steamIDLobby)
		{
			SteamLobby lobby;
			return _lobbies.TryGetValue(steamIDLobby.m_SteamID, out lobby) ? lobby.MemberLimit : 0;
		}

		private static SteamLobby OwnedLobby(CSteamID steamIDLobby)
		{
			SteamLobby lobby;
			if (_lobbies.TryGetValue(steamIDLobby.m_SteamID, out lobby) && lobby.Owner == SteamAPI.LocalUser.m_SteamID)
			{
				return lobby;
			}
			return null;
		}

		internal static void OnLobbyState(SteamLobby lobby)
		{
			_lobbies[lobby.Id] = lobby;
		}

		internal static void OnLobbyList(BinaryReader message)
		{
			SteamAPICall_t call = new SteamAPICall_t(message.ReadUInt64());
			int count = message.ReadInt32();
			_lobbyList.Clear();
			for (int i = 0; i < count; i++)
			{
				_lobbyList.Add(message.ReadUInt64());
			}
			LobbyMatchList_t list = new LobbyMatchList_t();
			list.m_nLobbiesMatching = (uint)count;
			CallbackDispatcher.Dispatch(list);
			CallbackDispatcher.DispatchResult(call, list, false);
		}
	}
}
