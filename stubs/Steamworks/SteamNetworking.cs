// Stand-in for Steamworks.NET's SteamNetworking: P2P packets relayed by the loopback broker, reliable and in order.
using System;
using System.Collections.Generic;
using System.IO;

namespace Steamworks
{
	/// <summary>
	/// Every send type is delivered reliably and in order (TCP through the broker). The first packet
	/// from a user without a session raises P2PSessionRequest_t; packets from that user wait until
	/// the session is accepted, by AcceptP2PSessionWithUser or by sending to the user.
	/// </summary>
	public static class SteamNetworking
	{
		private sealed class Packet
		{
			public ulong From;
			public int Channel;
			public byte[] Data;
		}

		private sealed class Session
		{
			public bool Accepted;
			public readonly List<Packet> Waiting = new List<Packet>();
		}

		private static readonly Dictionary<ulong, Session> _sessions = new Dictionary<ulong, Session>();
		private static readonly List<Packet> _available = new List<Packet>();

		public static bool SendP2PPacket(CSteamID steamIDRemote, byte[] pubData, uint cubData, EP2PSend eP2PSendType, int nChannel)
		{
			if (!steamIDRemote.IsValid() || steamIDRemote.IsLobby() || pubData == null || cubData > pubData.Length || !SteamBrokerClient.Connected)
			{
				return false;
			}
			Accept(steamIDRemote.m_SteamID);
			BinaryWriter message = SteamBrokerConnection.Begin(SteamBrokerMessage.P2P);
			message.Write(steamIDRemote.m_SteamID);
			message.Write(nChannel);
			message.Write((int)cubData);
			message.Write(pubData, 0, (int)cubData);
			return SteamBrokerClient.Send(message);
		}

		public static bool IsP2PPacketAvailable(out uint pcubMsgSize, int nChannel)
		{
			Packet packet = Next(nChannel);
			pcubMsgSize = packet != null ? (uint)packet.Data.Length : 0;
			return packet != null;
		}

		/// <summary>
		/// A packet longer than cubDest is cut to fit.
		/// </summary>
		public static bool ReadP2PPacket(byte[] pubDest, uint cubDest, out uint pcubMsgSize, out CSteamID psteamIDRemote, int nChannel)
		{
			Packet packet = Next(nChannel);
			if (packet == null || pubDest == null)
			{
				pcubMsgSize = 0;
				psteamIDRemote = CSteamID.Nil;
				return false;
			}
			_available.Remove(packet);
			int size = (int)Math.Min(Math.Min(cubDest, (uint)pubDest.Length), (uint)packet.Data.Length);
			Buffer.BlockCopy(packet.Data, 0, pubDest, 0, size);
			pcubMsgSize = (uint)size;
			psteamIDRemote = new CSteamID(packet.From);
			return true;
		}

		public static bool AcceptP2PSessionWithUser(CSteamID steamIDRemote)
		{
			Accept(steamIDRemote.m_SteamID);
			return true;
		}

		/// <summary>
		/// Drops the session and the user's unread packets.
		/// </summary>
		public static bool CloseP2PSessionWithUser(CSteamID steamIDRemote)
		{
			ulong user = steamIDRemote.m_SteamID;
			_available.RemoveAll(delegate (Packet packet) { return packet.From == user; });
			return _sessions.Remove(user);
		}

		private static Packet Next(int channel)
		{
			return _available.Find(delegate (Packet packet) { return packet.Channel == channel; });
		}

		private static void Accept(ulong user)
		{
			Session session;
			if (!_sessions.TryGetValue(user, out session))
			{
				session = new Session();
				_sessions.Add(user, session);
			}
			session.Accepted = true;
			_available.AddRange(session.Waiting);
			session.Waiting.Clear();
		}

		internal static void OnPacket(ulong from, int channel, byte[] data)
		{
			Packet packet = new Packet();
			packet.From = from;
			packet.Channel = channel;
			packet.Data = data;

			Session session;
			if (_sessions.TryGetValue(from, out session))
			{
				if (session.Accepted)
				{
					_available.Add(packet);
				}
				else
				{
					session.Waiting.Add(packet);
				}
				return;
			}
			session = new Session();
			session.Waiting.Add(packet);
			_sessions.Add(from, session);
			P2PSessionRequest_t request = new P2PSessionRequest_t();
			request.m_steamIDRemote = new CSteamID(from);
			CallbackDispatcher.Dispatch(request);
		}

		/// <summary>
		/// The broker could not reach the user, or the user left it.
		/// </summary>
		internal static void OnConnectFail(ulong user)
		{
			if (_sessions.Remove(user))
			{
				P2PSessionConnectFail_t fail = new P2PSessionConnectFail_t();
				fail.m_steamIDRemote = new CSteamID(user);
				CallbackDispatcher.Dispatch(fail);
			}
		}
	}
}
