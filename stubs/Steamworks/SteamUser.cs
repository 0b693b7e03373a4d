// Stand-in for Steamworks.NET's SteamUser: the local user, logon state and auth tickets.
using System;
using System.Collections.Generic;

namespace Steamworks
{
	public static class SteamUser
	{
		private static uint _lastTicket;
		private static readonly HashSet<ulong> _authSessions = new HashSet<ulong>();

		public static CSteamID GetSteamID()
		{
			return SteamAPI.LocalUser;
		}

		/// <summary>
		/// Logged on while connected to the broker.
		/// </summary>
		public static bool BLoggedOn()
		{
			return SteamAPI.IsInitialized && SteamBrokerClient.Connected;
		}

		/// <summary>
		/// Writes a SteamAuthTicket into pTicket; GetAuthSessionTicketResponse_t follows on the next
		/// RunCallbacks.
		/// </summary>
		public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
		{
			pcbTicket = 0;
			if (!SteamAPI.IsInitialized || pTicket == null || Math.Min(cbMaxTicket, pTicket.Length) < SteamAuthTicket.Length)
			{
				return HAuthTicket.Invalid;
			}
			_lastTicket++;
			HAuthTicket handle = new HAuthTicket(_lastTicket);
			byte[] ticket = SteamAuthTicket.Encode(SteamAPI.LocalUser.m_SteamID, SteamAPI.AppId, _lastTicket);
			Buffer.BlockCopy(ticket, 0, pTicket, 0, ticket.Length);
			pcbTicket = (uint)ticket.Length;

			GetAuthSessionTicketResponse_t response = new GetAuthSessionTicketResponse_t();
			response.m_hAuthTicket = handle;
			response.m_eResult = BLoggedOn() ? EResult.k_EResultOK : EResult.k_EResultNoConnection;
			CallbackDispatcher.Post(response);
			return handle;
		}

		/// <summary>
		/// Checks a peer's ticket; on OK, ValidateAuthTicketResponse_t follows on the next
		/// RunCallbacks, saying whether the peer is logged on at the broker.
		/// </summary>
		public static EBeginAuthSessionResult BeginAuthSession(byte[] pAuthTicket, int cbAuthTicket, CSteamID steamID)
		{
			ulong owner;
			uint appId;
			if (!SteamAuthTicket.TryDecode(pAuthTicket, cbAuthTicket, out owner, out appId) || owner != steamID.m_SteamID)
			{
				return EBeginAuthSessionResult.k_EBeginAuthSessionResultInvalidTicket;
			}
			if (appId != SteamAPI.AppId)
			{
				return EBeginAuthSessionResult.k_EBeginAuthSessionResultGameMismatch;
			}
			if (!_authSessions.Add(owner))
			{
				return EBeginAuthSessionResult.k_EBeginAuthSessionResultDuplicateRequest;
			}
			ValidateAuthTicketResponse_t response = new ValidateAuthTicketResponse_t();
			response.m_SteamID = steamID;
			response.m_eAuthSessionResponse = SteamFriends.IsOnline(owner)
				? EAuthSessionResponse.k_EAuthSessionResponseOK
				: EAuthSessionResponse.k_EAuthSessionResponseUserNotConnectedToSteam;
			CallbackDispatcher.Post(response);
			return EBeginAuthSessionResult.k_EBeginAuthSessionResultOK;
		}

		/// <summary>
		/// A user who leaves the broker ends the auth session with them.
		/// </summary>
		internal static void OnUserLeft(ulong user)
		{
			_authSessions.Remove(user);
		}
	}
}
