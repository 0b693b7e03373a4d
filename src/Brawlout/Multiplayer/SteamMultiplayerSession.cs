/*
 * Runs multiplayer sessions on Steam lobbies. Create, join, leave and list requests go through
 * SteamMatchmaking, and their results arrive later in the callbacks that Initialize registers,
 * which then move the base session's state forward. While joined, Update pings each remote station
 * about once per second to keep its Rtt current, and it ends the session if the Steam logon is
 * lost. Lobby members who arrive become waiting stations, and they are admitted or rejected once
 * their Steam auth tickets are checked. Session attributes are stored as lobby data strings and
 * compared as integers.
 */
using System;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;

	namespace Brawlout.Multiplayer
{
	public class SteamMultiplayerSession : MultiplayerSession
	{
		/// <summary>
		/// Seconds between a station's last ping answer (or failed send) and its next ping.
		/// </summary>
		protected const float PING_INTERVAL = 1f;

		private CSteamID _currentLobbyId;
		private Callback<LobbyCreated_t> _lobbyCreatedCallback;
		private Callback<LobbyEnter_t> _lobbyEnteredCallback;
		private Callback<LobbyChatUpdate_t> _lobbyChatUpdateCallback;
		private Callback<ValidateAuthTicketResponse_t> _validateAuthTicketCallback;
		private Callback<LobbyMatchList_t> _requestLobbyListCallback;

		/// <summary>
		/// Set when a create or join request is sent, and cleared when the lobby-entered callback
		/// arrives or creation fails.
		/// </summary>
		private bool _createOrJoinRequestInProgress;

		public override void Initialize()
		{
			base.Initialize();
			// Callbacks are registered only when Steam is initialized; without them, no lobby
			// result ever reaches this session.
			if (SteamManager.Initialized)
			{
				_lobbyCreatedCallback = Callback<LobbyCreated_t>.Create(OnLobbyCreated);
				_lobbyEnteredCallback = Callback<LobbyEnter_t>.Create(OnLobbyEntered);
				_lobbyChatUpdateCallback = Callback<LobbyChatUpdate_t>.Create(OnLobbyChatUpdate);
				_validateAuthTicketCallback = Callback<ValidateAuthTicketResponse_t>.Create(OnValidateAuthTicket);
				_requestLobbyListCallback = Callback<LobbyMatchList_t>.Create(OnLobbyListComplete);
			}
			else
			{
				LOG_ERR("Steam manager not initialized!");
			}
		}

		protected override bool OnApplicationQuit()
		{
			// Only the registered, initialized instance leaves its lobby and unregisters callbacks
			// on quit.
			if (base.OnApplicationQuit())
			{				
				if (_currentLobbyId.IsValid())
				{
					SteamMatchmaking.LeaveLobby(_currentLobbyId);
				}
				if (_lobbyCreatedCallback != null)
				{
					_lobbyCreatedCallback.Unregister();
					_lobbyCreatedCallback = null;
				}
				if (_lobbyEnteredCallback != null)
				{
					_lobbyEnteredCallback.Unregister();
					_lobbyEnteredCallback = null;
				}
				if (_lobbyChatUpdateCallback != null)
				{
					_lobbyChatUpdateCallback.Unregister();
					_lobbyChatUpdateCallback = null;
				}
				if (_validateAuthTicketCallback != null)
				{
					_validateAuthTicketCallback.Unregister();
					_validateAuthTicketCallback = null;
				}
				
				return true;
			}
			return false;
		}

		protected override void Update()
		{
			base.Update();
			if (State == SessionState.SessionJoined)
			{
				// Losing the Steam logon ends the session with the LOBBY_NO_CONNECTION error.
				if (!SteamUser.BLoggedOn())
				{
					Reinitialize(SessionLeftReason.Error, "LOBBY_NO_CONNECTION", true);
				}
				for (int i = 0, count = _stations.Count; i < count; i++)
				{
					MultiplayerStation station = _stations[i];
					// Skips a station while its ping is outstanding (lastPingTime > 0), and always
					// skips the local player.
					if (station.lastPingTime > 0 || station == _localStation)
					{
						continue;
					}

					// Example: last response at 20.0 s and now 21.2 s gives 1.2, which is more
					// than 1, so a Ping is sent and its send time is stored. Setting
					// lastPingResponseTime later computes Rtt and clears lastPingTime.
					if (Time.realtimeSinceStartup - station.lastPingResponseTime > PING_INTERVAL)
					{
						if (MultiplayerTransport.Instance.SendMessageReliable(station.Id, MultiplayerMessageType.Ping))
						{
							station.lastPingTime = Time.realtimeSinceStartup;
						}
						else
						{
							// A failed send stamps the response time instead. Because no ping is
							// pending, Rtt stays unchanged and the next try waits another
							// interval.
							station.lastPingResponseTime = Time.realtimeSinceStartup;
						}
					}
				}
			}
		}

		public override bool CreateSession(SessionVisibility visibility, int maxMembers, SessionAttribute[] attributes)
		{
			if (base.CreateSession(visibility, maxMembers, attributes))
			{
				// Each visibility maps to the matching lobby type. The result arrives later in
				// OnLobbyCreated and OnLobbyEntered.
				switch (visibility)
				{
					case SessionVisibility.Private:
						SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypePrivate, maxMembers);
						_createOrJoinRequestInProgress = true;
						break;
					case SessionVisibility.Friends:
						SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypeFriendsOnly, maxMembers);
						_createOrJoinRequestInProgress = true;
						break;
					case SessionVisibility.Public:
						SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypePublic, maxMembers);
						_createOrJoinRequestInProgress = true;
						break;
				}
				return true;
			}
			return false;
		}

		public override bool JoinSession(string sessionId, SessionAttribute[] attributes)
		{
			if (base.JoinSession(sessionId, attributes) && State == SessionState.JoiningSession)
			{
				ulong steamId;
				// The session id is the lobby's Steam ID in decimal. An unparsable string gives 0,
				// which is not a valid ID, so the method returns false without joining.
				ulong.TryParse(sessionId, out steamId);
				CSteamID cSteamId = new CSteamID(steamId);
				if (cSteamId.IsValid())
				{
					SteamMatchmaking.JoinLobby(cSteamId);
					_createOrJoinRequestInProgress = true;
					return true;
				}
			}
			return false;
		}

		protected override bool LeaveSession()
		{
			// Captured before the base call changes State, so that leaving during a create or join
			// with no lobby yet skips OnSessionLeft.
			bool leavingWhehnCreatingOrJoining = State == SessionState.CreatingSession || State == SessionState.JoiningSession;
			if (base.LeaveSession())
			{
				if (_currentLobbyId.IsValid())
				{
					if (SteamManager.Initialized)
					{
						SteamMatchmaking.LeaveLobby(_currentLobbyId);
					}
					_currentLobbyId = CSteamID.Nil;
					OnSessionLeft();
				}
				else if (!leavingWhehnCreatingOrJoining)
				{
					OnSessionLeft();
				}
			}
			return false;
		}

		public override bool SetSessionVisibility(SessionVisibility visibility)
		{
			if (base.SetSessionVisibility(visibility))
			{
				// The lobby type is changed only while a lobby is held, but the base result alone
				// decides the return value.
				if (_currentLobbyId.IsValid() && _currentLobbyId.IsLobby())
				{
					ELobbyType lobbyType;
					switch (visibility)
					{
						case SessionVisibility.Public:
							lobbyType = ELobbyType.k_ELobbyTypePublic;
							break;
						case SessionVisibility.Friends:
							lobbyType = ELobbyType.k_ELobbyTypeFriendsOnly;
							break;
						default:
							lobbyType = ELobbyType.k_ELobbyTypePrivate;
							break;
					}
					SteamMatchmaking.SetLobbyType(_currentLobbyId, lobbyType);
				}
				return true;
			}
			return false;
		}

		public override bool SetSessionJoinability(bool joinable)
		{
			if (base.SetSessionJoinability(joinable))
			{
				// Returns true only when the base accepts and there is a lobby to update.
				if (_currentLobbyId.IsValid() && _currentLobbyId.IsLobby())
				{
					SteamMatchmaking.SetLobbyJoinable(_currentLobbyId, joinable);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Each attribute must exist in the lobby data as an integer equal to its value. For
		/// example, the data "3" passes for value 3, while missing data fails to parse. The first
		/// failure returns false with its index. With no attributes or no lobby, the check passes
		/// with index -1.
		/// </summary>
		protected override bool CheckSessionAttributes(SessionAttribute[] attributes, out int failedAttributeIdx)
		{
			if (attributes != null && _currentLobbyId.IsValid() && _currentLobbyId.IsLobby())
			{
				for (int i = 0, count = attributes.Length; i < count; i++)
				{
					SessionAttribute attribute = attributes[i];
					bool attributeOk = true;
					string value = SteamMatchmaking.GetLobbyData(_currentLobbyId, attribute.name);
					int valueNum;
					if (int.TryParse(value, out valueNum))
					{
						if (valueNum != attribute.value)
						{
							attributeOk = false;
						}
					}
					else
					{
						attributeOk = false;
					}

					if (!attributeOk)
					{
						failedAttributeIdx = i;
						return false;
					}
				}
			}
			failedAttributeIdx = -1;
			return true;
		}

		public override bool ShowInviteFriends()
		{
			if (base.ShowInviteFriends())
			{
				Singleton<OnlineHelper>.Instance.SteamOpenInviteFriends(_currentLobbyId);
				return true;
			}
			return false;
		}

		public override void AuthenticateWaitingStation(MultiplayerStation station, byte[] buffer, int size)
		{
			// The buffer holds a type byte followed by the auth ticket, so a size of 5 gives a
			// 4-byte ticket. A duplicate request counts as authenticated, and an expired,
			// mismatched or invalid ticket as rejected. Any other result leaves the station
			// waiting for OnValidateAuthTicket.
			byte[] token = new byte[size - 1];
			Array.Copy(buffer, 1, token, 0, token.Length);

			EBeginAuthSessionResult result = SteamUser.BeginAuthSession(token, token.Length, new CSteamID(station.Id));

			switch (result)
			{
				case EBeginAuthSessionResult.k_EBeginAuthSessionResultDuplicateRequest:
					OnStationAuthenticated(station, true);
					break;

				case EBeginAuthSessionResult.k_EBeginAuthSessionResultExpiredTicket:
					OnStationAuthenticated(station, false);
					break;
			}
			if (result == EBeginAuthSessionResult.k_EBeginAuthSessionResultGameMismatch
				|| result == EBeginAuthSessionResult.k_EBeginAuthSessionResultInvalidTicket
				|| result == EBeginAuthSessionResult.k_EBeginAuthSessionResultInvalidVersion)
			{
				OnStationAuthenticated(station, false);
			}
		}

		public override bool ListSessions(SessionSearchFilter[] filters, Action<ListSessionInfo[]> callback)
		{
			if (base.ListSessions(filters, callback))
			{
				if (SteamUser.BLoggedOn())
				{
					// Each filter is added as a numeric lobby filter before the request is sent,
					// and an unrecognized comparison falls back to equality. The results arrive in
					// OnLobbyListComplete.
					for (int i = 0, count = filters.Length; i < count; i++)
					{
						SessionSearchFilter filter = filters[i];
						ELobbyComparison comparison;
						switch (filter.filterType)
						{
							case SessionComparison.NotEqual:
								comparison = ELobbyComparison.k_ELobbyComparisonNotEqual;
								break;
							case SessionComparison.GreaterThan:
								comparison = ELobbyComparison.k_ELobbyComparisonGreaterThan;
								break;
							case SessionComparison.GreaterEqualThan:
								comparison = ELobbyComparison.k_ELobbyComparisonEqualToOrGreaterThan;
								break;
							case SessionComparison.LessThan:
								comparison = ELobbyComparison.k_ELobbyComparisonLessThan;
								break;
							case SessionComparison.LessEqualThan:
								comparison = ELobbyComparison.k_ELobbyComparisonEqualToOrLessThan;
								break;
							default:
								comparison = ELobbyComparison.k_ELobbyComparisonEqual;
								break;
						}
						SteamMatchmaking.AddRequestLobbyListNumericalFilter(filter.attribute.name, (int)filter.attribute.value, comparison);
					}
					SteamMatchmaking.RequestLobbyList();
					return true;
				}
				else
				{
					// Without a Steam logon, the search is stopped with a connection error and the
					// method returns false.
					StopFindSession(true, SessionLeftReason.Error, "LOBBY_NO_CONNECTION");
				}
			}
			return false;
		}

		#region private methods
		/// <summary>
		/// Values are written as decimal strings, which CheckSessionAttributes parses back.
		/// </summary>
		private void SetAttributes(SessionAttribute[] attributes)
		{
			if (attributes != null && _currentLobbyId.IsValid() && _currentLobbyId.IsLobby())
			{
				for (int i = 0, count = attributes.Length; i < count; i++)
				{
					SessionAttribute attribute = attributes[i];
					SteamMatchmaking.SetLobbyData(_currentLobbyId, attribute.name, attribute.value.ToString());
				}
			}
		}
		#endregion

		#region callbacks
		private void OnLobbyCreated(LobbyCreated_t response)
		{
			// Only a failure is handled here. A successful creation continues in OnLobbyEntered,
			// which handles the CreatingSession state.
			if (CheckStates(SessionState.CreatingSession, SessionState.LeavingSession))
			{
				if (response.m_eResult != EResult.k_EResultOK)
				{
					_createOrJoinRequestInProgress = false;
					LOG_ERR("Error creating lobby " + response.m_eResult);
					string errMessage;
					// Connection and timeout failures map to LOBBY_NO_CONNECTION; other results
					// leave the message empty.
					switch (response.m_eResult)
					{
						case EResult.k_EResultNoConnection:
						case EResult.k_EResultTimeout:
							errMessage = "LOBBY_NO_CONNECTION";
							break;
						default:
							errMessage = string.Empty;
							break;
					}
					Reinitialize(SessionLeftReason.Error, errMessage, true);
				}
			}
		}

		private void OnLobbyEntered(LobbyEnter_t response)
		{
			// Cleared before any state check, so a finished request never stays marked as in
			// progress.
			_createOrJoinRequestInProgress = false;
			if (CheckStates(SessionState.CreatingSession, SessionState.JoiningSession, SessionState.LeavingSession))
			{
				_currentLobbyId = new CSteamID(response.m_ulSteamIDLobby);

				// Entering while stations already exist is logged as an error, and the lobby is
				// left again.
				if (_stations.Count > 0)
				{
					LOG_ERR("Something went wrong!");
					SteamMatchmaking.LeaveLobby(_currentLobbyId);
					return;
				}

				var status = (EChatRoomEnterResponse)response.m_EChatRoomEnterResponse;
				if (status == EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess)
				{
					// A lobby entered in the LeavingSession state is left right away.
					if (State == SessionState.CreatingSession || State == SessionState.JoiningSession)
					{
						// Only the creator writes the requested attributes into the lobby data.
						if (State == SessionState.CreatingSession && _createOrJoinAttributes != null)
						{
							SetAttributes(_createOrJoinAttributes);
						}
						CSteamID lobbyOwner = SteamMatchmaking.GetLobbyOwner(_currentLobbyId);

						int memberCount = SteamMatchmaking.GetNumLobbyMembers(_currentLobbyId);
						var stations = new List<MultiplayerStation>(memberCount);
						for (int i = 0; i < memberCount; i++)
						{
							CSteamID memberId = SteamMatchmaking.GetLobbyMemberByIndex(_currentLobbyId, i);
							if (memberId.IsValid())
							{
								// The local player reuses the existing local station. Every other
								// member gets a new station named after their Steam persona.
								stations.Add(memberId.m_SteamID == _localStation.Id ? _localStation : new MultiplayerStation(memberId.m_SteamID, SteamFriends.GetFriendPersonaName(memberId)));
							}
						}
						// The lobby ID string becomes the session id, in the same form JoinSession
						// parses. An invalid owner is passed as 0.
						OnSessionEntered(_currentLobbyId.ToString(), lobbyOwner.IsValid() ? lobbyOwner.m_SteamID : 0, stations);
					}
					else
					{
						LeaveSession();
					}
				}
				else
				{
					string errorMessage = string.Empty;
					// A missing lobby and a full lobby get their own message keys; any other
					// failure gets an empty one.
					switch (status)
					{
						case EChatRoomEnterResponse.k_EChatRoomEnterResponseDoesntExist:
							errorMessage = "LOBBY_NOT_AVAILABLE";
							break;
						case EChatRoomEnterResponse.k_EChatRoomEnterResponseFull:
							errorMessage = "LOBBY_FULL";
							break;
					}
					ResetState(SessionLeftReason.Error, errorMessage);
				}
			}
			else
			{
				// An entered lobby that arrives in any other state is left at once.
				SteamMatchmaking.LeaveLobby(new CSteamID(response.m_ulSteamIDLobby));
			}
		}

		private void OnLobbyChatUpdate(LobbyChatUpdate_t response)
		{
			if (State == SessionState.JoiningSession || State == SessionState.SessionJoined)
			{
				// Only updates for the current lobby, while joining or joined, are handled.
				if (_currentLobbyId.m_SteamID == response.m_ulSteamIDLobby)
				{
					EChatMemberStateChange changeType = (EChatMemberStateChange)response.m_rgfChatMemberStateChange;

					// A new member starts as a waiting station. Any other change is treated as the
					// member leaving.
					if (changeType == EChatMemberStateChange.k_EChatMemberStateChangeEntered)
					{
						MultiplayerStation station = new MultiplayerStation(response.m_ulSteamIDUserChanged,
							SteamFriends.GetFriendPersonaName(new CSteamID(response.m_ulSteamIDUserChanged)));
						AddWaitingStation(station, true);
					}
					else
					{
						// When the host leaves, the lobby's new owner becomes host, but only if
						// that owner is already a known station.
						if (_hostStation.Id == response.m_ulSteamIDUserChanged)
						{
							var curHostId = SteamMatchmaking.GetLobbyOwner(_currentLobbyId);
							MultiplayerStation curHost = GetStation(curHostId.m_SteamID);
							if (curHost != null)
							{
								HostStation = curHost;
							}
						}

						// The member is removed from the joined stations or, failing that, from
						// the waiting ones.
						MultiplayerStation station = GetStation(response.m_ulSteamIDUserChanged);

						if (station != null)
						{
							RemoveStation(station);
						}
						else
						{
							station = GetWaitingStation(response.m_ulSteamIDUserChanged);
							if (station != null)
							{
								RemoveWaitingStation(station);
							}
						}
					}
				}
			}
		}

		private void OnValidateAuthTicket(ValidateAuthTicketResponse_t response)
		{
			// Ticket results count only while joined, and only for a station that is still
			// waiting.
			if (CheckState(SessionState.SessionJoined))
			{
				MultiplayerStation station = GetWaitingStation(response.m_SteamID.m_SteamID);
				if (station != null)
				{
					// An OK response and a VAC check timeout both count as authenticated; any
					// other response rejects the station.
					bool auth = response.m_eAuthSessionResponse == EAuthSessionResponse.k_EAuthSessionResponseOK
					|| response.m_eAuthSessionResponse == EAuthSessionResponse.k_EAuthSessionResponseVACCheckTimedOut;
					OnStationAuthenticated(station, auth);
				}
				else
				{
					LOG_ERR("OnValidateAuthTicket but station " + response.m_SteamID + " not found!");
				}
			}
		}

		private void OnLobbyListComplete(LobbyMatchList_t resposne)
		{
			// One entry is made per matching lobby index, and an invalid ID leaves a default entry
			// at its slot. Listed entries carry no attributes, and joinHandle repeats the id, so
			// it can be passed to JoinSession.
			ListSessionInfo[] list = new ListSessionInfo[resposne.m_nLobbiesMatching];
			for (int i = 0; i < resposne.m_nLobbiesMatching; i++)
			{
				CSteamID lobbyId = SteamMatchmaking.GetLobbyByIndex(i);
				if (lobbyId.IsValid() && lobbyId.IsLobby())
				{
					CSteamID ownerId = SteamMatchmaking.GetLobbyOwner(lobbyId);
					string idStr = lobbyId.ToString();
					list[i] = new ListSessionInfo
					{
						id = idStr,
						joinHandle = idStr,
						ownerId = ownerId.m_SteamID,
						ownerName = SteamFriends.GetFriendPersonaName(ownerId),
						members = (uint)SteamMatchmaking.GetNumLobbyMembers(lobbyId),
						maxMembers = (uint)SteamMatchmaking.GetLobbyMemberLimit(lobbyId)
					};
				}
			}

			OnListSessionsComplete(list);
		}
		#endregion
	}
}
