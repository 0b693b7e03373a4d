// Part of the Steam stand-in: the loopback broker that keeps users, lobbies and leaderboards and relays P2P packets between game processes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Steamworks
{
	/// <summary>
	/// Runs in the first game process that finds its port free; every process, that one included,
	/// talks to it as a client. All state lives here and is changed under one lock.
	/// </summary>
	internal sealed class SteamBroker
	{
		private sealed class Peer
		{
			public SteamBrokerConnection Connection;
			public ulong User;
			public uint AppId;
			public BinaryWriter Info;
		}

		private sealed class Score
		{
			public ulong User;
			public int Value;
			public int[] Details;
		}

		private readonly TcpListener _listener;
		private readonly object _lock = new object();
		private readonly List<Peer> _peers = new List<Peer>();
		private readonly List<SteamLobby> _lobbies = new List<SteamLobby>();
		private uint _lastLobby;
		private readonly Dictionary<ulong, string> _names = new Dictionary<ulong, string>();
		private readonly Dictionary<string, ulong> _leaderboardIds = new Dictionary<string, ulong>();
		private readonly List<List<Score>> _leaderboards = new List<List<Score>>();

		private SteamBroker(TcpListener listener)
		{
			_listener = listener;
		}

		/// <summary>
		/// Starts a broker on 127.0.0.1:port, or returns null when the port is taken (by a running broker).
		/// </summary>
		public static SteamBroker TryStart(int port)
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			try
			{
				listener.Start();
			}
			catch (SocketException)
			{
				return null;
			}
			SteamBroker broker = new SteamBroker(listener);
			Thread thread = new Thread(broker.AcceptLoop);
			thread.IsBackground = true;
			thread.Name = "Steam broker";
			thread.Start();
			return broker;
		}

		public void Stop()
		{
			_listener.Stop();
			lock (_lock)
			{
				foreach (Peer peer in _peers)
				{
					peer.Connection.Close();
				}
			}
		}

		private void AcceptLoop()
		{
			while (true)
			{
				TcpClient tcp;
				try
				{
					tcp = _listener.AcceptTcpClient();
				}
				catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
				{
					return;
				}
				Peer peer = new Peer();
				peer.Connection = new SteamBrokerConnection(tcp);
				Thread thread = new Thread(delegate () { Serve(peer); });
				thread.IsBackground = true;
				thread.Name = "Steam broker peer";
				thread.Start();
			}
		}

		private void Serve(Peer peer)
		{
			SteamBrokerMessage kind;
			BinaryReader message;
			while ((message = peer.Connection.Receive(out kind)) != null)
			{
				lock (_lock)
				{
					Handle(peer, kind, message);
				}
			}
			lock (_lock)
			{
				Drop(peer);
			}
			peer.Connection.Close();
		}

		private void Handle(Peer peer, SteamBrokerMessage kind, BinaryReader message)
		{
			if (kind != SteamBrokerMessage.UserInfo && peer.User == 0)
			{
				return;
			}
			switch (kind)
			{
				case SteamBrokerMessage.UserInfo:
					OnUserInfo(peer, message);
					break;
				case SteamBrokerMessage.CreateLobby:
					OnCreateLobby(peer, message.ReadUInt64(), (ELobbyType)message.ReadInt32(), message.ReadInt32());
					break;
				case SteamBrokerMessage.JoinLobby:
					OnJoinLobby(peer, message.ReadUInt64(), message.ReadUInt64());
					break;
				case SteamBrokerMessage.LeaveLobby:
					{
						SteamLobby lobby = FindLobby(message.ReadUInt64());
						if (lobby != null && lobby.Members.Contains(peer.User))
						{
							RemoveMember(lobby, peer.User, EChatMemberStateChange.k_EChatMemberStateChangeLeft);
						}
						break;
					}
				case SteamBrokerMessage.SetLobbyData:
					{
						SteamLobby lobby = OwnedLobby(peer, message.ReadUInt64());
						if (lobby != null)
						{
							string key = message.ReadString();
							string value = message.ReadString();
							if (value.Length > 0)
							{
								lobby.Data[key] = value;
							}
							else
							{
								lobby.Data.Remove(key);
							}
							SendLobbyState(lobby);
						}
						break;
					}
				case SteamBrokerMessage.SetLobbyType:
					{
						SteamLobby lobby = OwnedLobby(peer, message.ReadUInt64());
						if (lobby != null)
						{
							lobby.Type = (ELobbyType)message.ReadInt32();
							SendLobbyState(lobby);
						}
						break;
					}
				case SteamBrokerMessage.SetLobbyJoinable:
					{
						SteamLobby lobby = OwnedLobby(peer, message.ReadUInt64());
						if (lobby != null)
						{
							lobby.Joinable = message.ReadBoolean();
							SendLobbyState(lobby);
						}
						break;
					}
				case SteamBrokerMessage.RequestLobbyList:
					OnRequestLobbyList(peer, message);
					break;
				case SteamBrokerMessage.Invite:
					{
						ulong lobby = message.ReadUInt64();
						Peer invited = FindPeer(message.ReadUInt64());
						if (invited != null)
						{
							BinaryWriter invite = SteamBrokerConnection.Begin(SteamBrokerMessage.LobbyInvite);
							invite.Write(peer.User);
							invite.Write(lobby);
							invite.Write(new CGameID(new AppId_t(peer.AppId)).m_GameID);
							invited.Connection.Send(invite);
						}
						break;
					}
				case SteamBrokerMessage.FindLeaderboard:
					OnFindLeaderboard(peer, message.ReadUInt64(), message.ReadString());
					break;
				case SteamBrokerMessage.UploadScore:
					OnUploadScore(peer, message);
					break;
				case SteamBrokerMessage.DownloadEntries:
					OnDownloadEntries(peer, message);
					break;
				case SteamBrokerMessage.P2P:
					{
						ulong target = message.ReadUInt64();
						int channel = message.ReadInt32();
						byte[] data = message.ReadBytes(message.ReadInt32());
						Peer to = FindPeer(target);
						if (to != null)
						{
							BinaryWriter packet = SteamBrokerConnection.Begin(SteamBrokerMessage.P2P);
							packet.Write(peer.User);
							packet.Write(channel);
							packet.Write(data.Length);
							packet.Write(data);
							to.Connection.Send(packet);
						}
						else
						{
							BinaryWriter fail = SteamBrokerConnection.Begin(SteamBrokerMessage.P2PFail);
							fail.Write(target);
							peer.Connection.Send(fail);
						}
						break;
					}
			}
		}

		private void OnUserInfo(Peer peer, BinaryReader message)
		{
			bool first = peer.User == 0;
			peer.User = message.ReadUInt64();
			_names[peer.User] = message.ReadString();
			peer.AppId = message.ReadUInt32();
			peer.Info = SteamBrokerConnection.Begin(SteamBrokerMessage.UserInfo);
			message.BaseStream.Position = 1;
			message.BaseStream.CopyTo(peer.Info.BaseStream);
			if (first)
			{
				_peers.Add(peer);
				foreach (Peer other in _peers)
				{
					if (other != peer)
					{
						if (other.User == peer.User)
						{
							Console.WriteLine("[Steam broker] two processes use the Steam id " + peer.User + "; set STEAM_USER_ID to tell them apart");
						}
						peer.Connection.Send(other.Info);
					}
				}
			}
			foreach (Peer other in _peers)
			{
				if (other != peer)
				{
					other.Connection.Send(peer.Info);
				}
			}
		}

		private void OnCreateLobby(Peer peer, ulong call, ELobbyType type, int maxMembers)
		{
			SteamLobby lobby = new SteamLobby();
			_lastLobby++;
			lobby.Id = CSteamID.Lobby(_lastLobby).m_SteamID;
			lobby.Owner = peer.User;
			lobby.Type = type;
			// Any limit is kept here, but Steam does not allow a lobby's member limit above 250.
			lobby.MemberLimit = maxMembers;
			lobby.AppId = peer.AppId;
			lobby.Members.Add(peer.User);
			_lobbies.Add(lobby);

			BinaryWriter created = SteamBrokerConnection.Begin(SteamBrokerMessage.LobbyCreated);
			created.Write(call);
			created.Write((int)EResult.k_EResultOK);
			created.Write(lobby.Id);
			peer.Connection.Send(created);
			peer.Connection.Send(LobbyState(lobby));
			peer.Connection.Send(LobbyEnter(0, lobby.Id, EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess));
		}

		/// <summary>
		/// The joiner hears of its entry before the other members hear of it, so that their first
		/// packets find it in the lobby.
		/// </summary>
		private void OnJoinLobby(Peer peer, ulong call, ulong lobbyId)
		{
			SteamLobby lobby = FindLobby(lobbyId);
			EChatRoomEnterResponse response = EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess;
			if (lobby == null)
			{
				response = EChatRoomEnterResponse.k_EChatRoomEnterResponseDoesntExist;
			}
			else if (!lobby.Members.Contains(peer.User))
			{
				if (lobby.Members.Count >= lobby.MemberLimit)
				{
					response = EChatRoomEnterResponse.k_EChatRoomEnterResponseFull;
				}
				else if (!lobby.Joinable)
				{
					response = EChatRoomEnterResponse.k_EChatRoomEnterResponseNotAllowed;
				}
				else
				{
					lobby.Members.Add(peer.User);
					SendLobbyState(lobby);
					peer.Connection.Send(LobbyEnter(call, lobbyId, response));
					SendChatUpdate(lobby, peer.User, EChatMemberStateChange.k_EChatMemberStateChangeEntered);
					return;
				}
			}
			else
			{
				peer.Connection.Send(LobbyState(lobby));
			}
			peer.Connection.Send(LobbyEnter(call, lobbyId, response));
		}

		private void OnRequestLobbyList(Peer peer, BinaryReader message)
		{
			ulong call = message.ReadUInt64();
			int filterCount = message.ReadInt32();
			string[] keys = new string[filterCount];
			ELobbyComparison[] comparisons = new ELobbyComparison[filterCount];
			int[] numbers = new int[filterCount];
			for (int i = 0; i < filterCount; i++)
			{
				keys[i] = message.ReadString();
				comparisons[i] = (ELobbyComparison)message.ReadInt32();
				numbers[i] = message.ReadInt32();
			}

			// Every matching lobby is returned; Steam's lobby search also applies a distance
			// filter by default.
			List<ulong> found = new List<ulong>();
			foreach (SteamLobby lobby in _lobbies)
			{
				if (lobby.AppId != peer.AppId || lobby.Type != ELobbyType.k_ELobbyTypePublic || !lobby.Joinable || lobby.Members.Count >= lobby.MemberLimit)
				{
					continue;
				}
				bool matches = true;
				for (int i = 0; i < filterCount && matches; i++)
				{
					string value;
					long number;
					if (!lobby.Data.TryGetValue(keys[i], out value))
					{
						matches = false;
					}
					else
					{
						matches = long.TryParse(value, out number) && Compare(number.CompareTo((long)numbers[i]), comparisons[i]);
					}
				}
				if (matches)
				{
					peer.Connection.Send(LobbyState(lobby));
					found.Add(lobby.Id);
				}
			}

			BinaryWriter list = SteamBrokerConnection.Begin(SteamBrokerMessage.LobbyList);
			list.Write(call);
			list.Write(found.Count);
			foreach (ulong id in found)
			{
				list.Write(id);
			}
			peer.Connection.Send(list);
		}

		/// <summary>
		/// This stand-in has no app configuration, so every name but the empty one is a board, empty
		/// when first found.
		/// </summary>
		private void OnFindLeaderboard(Peer peer, ulong call, string name)
		{
			ulong id = 0;
			if (name.Length > 0 && !_leaderboardIds.TryGetValue(name, out id))
			{
				_leaderboards.Add(new List<Score>());
				id = (ulong)_leaderboards.Count;
				_leaderboardIds.Add(name, id);
			}
			BinaryWriter found = SteamBrokerConnection.Begin(SteamBrokerMessage.LeaderboardFound);
			found.Write(call);
			found.Write(id);
			peer.Connection.Send(found);
		}

		/// <summary>
		/// The score replaces the user's entry (ForceUpdate, the game's upload method). Boards rank
		/// higher scores first, and a score after those equal to it.
		/// </summary>
		private void OnUploadScore(Peer peer, BinaryReader message)
		{
			List<Score> board = Board(message.ReadUInt64());
			Score score = new Score();
			score.User = peer.User;
			score.Value = message.ReadInt32();
			score.Details = new int[message.ReadInt32()];
			for (int i = 0; i < score.Details.Length; i++)
			{
				score.Details[i] = message.ReadInt32();
			}
			// The broker sends no reply to an upload; Steam answers each UploadLeaderboardScore
			// call with a LeaderboardScoreUploaded_t result.
			if (board != null)
			{
				board.RemoveAll(delegate (Score s) { return s.User == peer.User; });
				int index = board.FindIndex(delegate (Score s) { return s.Value < score.Value; });
				board.Insert(index < 0 ? board.Count : index, score);
			}
		}

		/// <summary>
		/// Global: ranks start to end (from 1). GlobalAroundUser: the user's rank plus start to plus
		/// end. Friends: the users listed (the user and their friends, or the users asked for). Each
		/// entry goes with its user's persona name.
		/// </summary>
		private void OnDownloadEntries(Peer peer, BinaryReader message)
		{
			ulong call = message.ReadUInt64();
			List<Score> board = Board(message.ReadUInt64());
			ELeaderboardDataRequest request = (ELeaderboardDataRequest)message.ReadInt32();
			int first = message.ReadInt32() - 1;
			int last = message.ReadInt32() - 1;
			List<ulong> users = new List<ulong>();
			for (int n = message.ReadInt32(); n > 0; n--)
			{
				users.Add(message.ReadUInt64());
			}
			List<int> taken = new List<int>();
			if (board != null && request == ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser)
			{
				int user = board.FindIndex(delegate (Score s) { return s.User == peer.User; });
				first = user < 0 ? 0 : user + first + 1;
				last = user < 0 ? -1 : user + last + 1;
			}
			for (int i = 0; board != null && i < board.Count; i++)
			{
				if (request == ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends ? users.Contains(board[i].User) : i >= first && i <= last)
				{
					taken.Add(i);
				}
			}

			BinaryWriter entries = SteamBrokerConnection.Begin(SteamBrokerMessage.LeaderboardEntries);
			entries.Write(call);
			entries.Write(board != null);
			entries.Write(taken.Count);
			foreach (int i in taken)
			{
				Score score = board[i];
				entries.Write(score.User);
				entries.Write(_names[score.User]);
				entries.Write(i + 1);
				entries.Write(score.Value);
				entries.Write(score.Details.Length);
				foreach (int detail in score.Details)
				{
					entries.Write(detail);
				}
			}
			peer.Connection.Send(entries);
		}

		private List<Score> Board(ulong id)
		{
			return id >= 1 && id <= (ulong)_leaderboards.Count ? _leaderboards[(int)id - 1] : null;
		}

		/// <summary>
		/// order is the lobby's value compared with the filter's value.
		/// </summary>
		private static bool Compare(int order, ELobbyComparison comparison)
		{
			switch (comparison)
			{
				case ELobbyComparison.k_ELobbyComparisonEqualToOrLessThan:
					return order <= 0;
				case ELobbyComparison.k_ELobbyComparisonLessThan:
					return order < 0;
				case ELobbyComparison.k_ELobbyComparisonGreaterThan:
					return order > 0;
				case ELobbyComparison.k_ELobbyComparisonEqualToOrGreaterThan:
					return order >= 0;
				case ELobbyComparison.k_ELobbyComparisonNotEqual:
					return order != 0;
				default:
					return order == 0;
			}
		}

		private void Drop(Peer peer)
		{
			if (!_peers.Remove(peer))
			{
				return;
			}
			foreach (SteamLobby lobby in _lobbies.ToArray())
			{
				if (lobby.Members.Contains(peer.User))
				{
					RemoveMember(lobby, peer.User, EChatMemberStateChange.k_EChatMemberStateChangeDisconnected);
				}
			}
			BinaryWriter left = SteamBrokerConnection.Begin(SteamBrokerMessage.UserLeft);
			left.Write(peer.User);
			foreach (Peer other in _peers)
			{
				other.Connection.Send(left);
			}
		}

		/// <summary>
		/// The first remaining member takes over a lobby whose owner leaves; an empty lobby is gone.
		/// </summary>
		private void RemoveMember(SteamLobby lobby, ulong user, EChatMemberStateChange change)
		{
			lobby.Members.Remove(user);
			if (lobby.Members.Count == 0)
			{
				_lobbies.Remove(lobby);
				return;
			}
			if (lobby.Owner == user)
			{
				lobby.Owner = lobby.Members[0];
			}
			SendLobbyState(lobby);
			SendChatUpdate(lobby, user, change);
		}

		private void SendLobbyState(SteamLobby lobby)
		{
			BinaryWriter state = LobbyState(lobby);
			foreach (ulong member in lobby.Members)
			{
				Peer peer = FindPeer(member);
				if (peer != null)
				{
					peer.Connection.Send(state);
				}
			}
		}

		private void SendChatUpdate(SteamLobby lobby, ulong user, EChatMemberStateChange change)
		{
			BinaryWriter update = SteamBrokerConnection.Begin(SteamBrokerMessage.LobbyChatUpdate);
			update.Write(lobby.Id);
			update.Write(user);
			update.Write(user);
			update.Write((int)change);
			foreach (ulong member in lobby.Members)
			{
				Peer peer = member != user ? FindPeer(member) : null;
				if (peer != null)
				{
					peer.Connection.Send(update);
				}
			}
		}

		private static BinaryWriter LobbyState(SteamLobby lobby)
		{
			BinaryWriter state = SteamBrokerConnection.Begin(SteamBrokerMessage.LobbyState);
			lobby.Write(state);
			return state;
		}

		private static BinaryWriter LobbyEnter(ulong call, ulong lobby, EChatRoomEnterResponse response)
		{
			BinaryWriter enter = SteamBrokerConnection.Begin(SteamBrokerMessage.LobbyEnter);
			enter.Write(call);
			enter.Write(lobby);
			enter.Write((int)response);
			return enter;
		}

		private SteamLobby FindLobby(ulong id)
		{
			return _lobbies.Find(delegate (SteamLobby lobby) { return lobby.Id == id; });
		}

		private SteamLobby OwnedLobby(Peer peer, ulong id)
		{
			SteamLobby lobby = FindLobby(id);
			return lobby != null && lobby.Owner == peer.User ? lobby : null;
		}

		/// <summary>
		/// The latest connection wins when two processes use the same id.
		/// </summary>
		private Peer FindPeer(ulong user)
		{
			return _peers.FindLast(delegate (Peer peer) { return peer.User == user; });
		}
	}
}
