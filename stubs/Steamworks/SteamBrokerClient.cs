// Part of the Steam stand-in: this process's connection to the loopback broker; what arrives is handled in SteamAPI.RunCallbacks.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Steamworks
{
	internal static class SteamBrokerClient
	{
		private static SteamBrokerConnection _connection;
		private static volatile bool _connected;

		public static bool Connected
		{
			get { return _connected; }
		}

		public static bool Connect(int port)
		{
			TcpClient tcp = new TcpClient(AddressFamily.InterNetwork);
			try
			{
				tcp.Connect(IPAddress.Loopback, port);
			}
			catch (SocketException)
			{
				tcp.Close();
				return false;
			}
			SteamBrokerConnection connection = new SteamBrokerConnection(tcp);
			_connection = connection;
			_connected = true;
			SendUserInfo();
			Thread thread = new Thread(delegate () { ReadLoop(connection); });
			thread.IsBackground = true;
			thread.Name = "Steam broker client";
			thread.Start();
			return true;
		}

		public static void Close()
		{
			_connected = false;
			if (_connection != null)
			{
				_connection.Close();
				_connection = null;
			}
		}

		public static bool Send(BinaryWriter message)
		{
			SteamBrokerConnection connection = _connection;
			return _connected && connection != null && connection.Send(message);
		}

		/// <summary>
		/// Tells the broker (and through it the other processes) who this user is.
		/// </summary>
		public static void SendUserInfo()
		{
			BinaryWriter info = SteamBrokerConnection.Begin(SteamBrokerMessage.UserInfo);
			info.Write(SteamAPI.LocalUser.m_SteamID);
			info.Write(SteamAPI.PersonaName);
			info.Write(SteamAPI.AppId);
			SteamBrokerConnection.WriteStrings(info, SteamFriends.LocalRichPresence);
			Send(info);
		}

		private static void ReadLoop(SteamBrokerConnection connection)
		{
			SteamBrokerMessage kind;
			BinaryReader message;
			while ((message = connection.Receive(out kind)) != null)
			{
				SteamBrokerMessage k = kind;
				BinaryReader m = message;
				CallbackDispatcher.Enqueue(delegate { Handle(k, m); });
			}
			CallbackDispatcher.Enqueue(delegate
			{
				if (_connection == connection)
				{
					_connected = false;
					SteamAPI.Log("lost the connection to the Steam broker; the user is logged off");
				}
			});
		}

		private static void Handle(SteamBrokerMessage kind, BinaryReader message)
		{
			switch (kind)
			{
				case SteamBrokerMessage.UserInfo:
					SteamFriends.OnUserInfo(message);
					break;
				case SteamBrokerMessage.UserLeft:
					{
						ulong user = message.ReadUInt64();
						SteamFriends.OnUserLeft(user);
						SteamUser.OnUserLeft(user);
						SteamNetworking.OnConnectFail(user);
						break;
					}
				case SteamBrokerMessage.LobbyCreated:
					{
						SteamAPICall_t call = new SteamAPICall_t(message.ReadUInt64());
						LobbyCreated_t created = new LobbyCreated_t();
						created.m_eResult = (EResult)message.ReadInt32();
						message.ReadUInt64();
						CallbackDispatcher.Dispatch(created);
						CallbackDispatcher.DispatchResult(call, created, false);
						break;
					}
				case SteamBrokerMessage.LobbyState:
					SteamMatchmaking.OnLobbyState(SteamLobby.Read(message));
					break;
				case SteamBrokerMessage.LobbyEnter:
					{
						SteamAPICall_t call = new SteamAPICall_t(message.ReadUInt64());
						LobbyEnter_t enter = new LobbyEnter_t();
						enter.m_ulSteamIDLobby = message.ReadUInt64();
						enter.m_EChatRoomEnterResponse = (uint)message.ReadInt32();
						CallbackDispatcher.Dispatch(enter);
						CallbackDispatcher.DispatchResult(call, enter, false);
						break;
					}
				case SteamBrokerMessage.LobbyChatUpdate:
					{
						LobbyChatUpdate_t update = new LobbyChatUpdate_t();
						update.m_ulSteamIDLobby = message.ReadUInt64();
						update.m_ulSteamIDUserChanged = message.ReadUInt64();
						message.ReadUInt64();
						update.m_rgfChatMemberStateChange = (uint)message.ReadInt32();
						CallbackDispatcher.Dispatch(update);
						break;
					}
				case SteamBrokerMessage.LobbyList:
					SteamMatchmaking.OnLobbyList(message);
					break;
				case SteamBrokerMessage.LobbyInvite:
					{
						LobbyInvite_t invite = new LobbyInvite_t();
						invite.m_ulSteamIDUser = message.ReadUInt64();
						invite.m_ulSteamIDLobby = message.ReadUInt64();
						invite.m_ulGameID = message.ReadUInt64();
						CallbackDispatcher.Dispatch(invite);
						break;
					}
				case SteamBrokerMessage.P2P:
					{
						ulong from = message.ReadUInt64();
						int channel = message.ReadInt32();
						SteamNetworking.OnPacket(from, channel, message.ReadBytes(message.ReadInt32()));
						break;
					}
				case SteamBrokerMessage.P2PFail:
					SteamNetworking.OnConnectFail(message.ReadUInt64());
					break;
				case SteamBrokerMessage.LeaderboardFound:
					{
						SteamAPICall_t call = new SteamAPICall_t(message.ReadUInt64());
						LeaderboardFindResult_t found = new LeaderboardFindResult_t();
						found.m_hSteamLeaderboard = new SteamLeaderboard_t(message.ReadUInt64());
						found.m_bLeaderboardFound = (byte)(found.m_hSteamLeaderboard.m_SteamLeaderboard != 0 ? 1 : 0);
						CallbackDispatcher.DispatchResult(call, found, false);
						break;
					}
				case SteamBrokerMessage.LeaderboardEntries:
					SteamUserStats.OnLeaderboardEntries(message);
					break;
			}
		}
	}
}
