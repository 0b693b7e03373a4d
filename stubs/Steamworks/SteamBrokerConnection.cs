// Part of the Steam stand-in: one framed TCP connection to or from the loopback broker, and the broker's message kinds.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;

namespace Steamworks
{
	/// <summary>
	/// Every message is an int32 length (little-endian) followed by that many bytes: a kind byte and
	/// a body written with BinaryWriter (ulongs and ints little-endian, strings length-prefixed UTF-8).
	/// </summary>
	internal enum SteamBrokerMessage : byte
	{
		UserInfo = 1,          // both ways: ulong user, string name, uint appId, int n, n x (string key, string value) rich presence
		UserLeft = 2,          // to client: ulong user
		CreateLobby = 3,       // to broker: ulong call, int type, int maxMembers
		LobbyCreated = 4,      // to client: ulong call, int result, ulong lobby
		JoinLobby = 5,         // to broker: ulong call, ulong lobby
		LobbyEnter = 6,        // to client: ulong call, ulong lobby, int response
		LeaveLobby = 7,        // to broker: ulong lobby
		LobbyState = 8,        // to client: a SteamLobby
		LobbyChatUpdate = 9,   // to client: ulong lobby, ulong userChanged, ulong makingChange, int change
		SetLobbyData = 10,     // to broker: ulong lobby, string key, string value
		SetLobbyType = 11,     // to broker: ulong lobby, int type
		SetLobbyJoinable = 12, // to broker: ulong lobby, bool joinable
		RequestLobbyList = 13, // to broker: ulong call, int n, n x (string key, int comparison, int number)
		LobbyList = 14,        // to client: ulong call, int n, n x ulong lobby (each sent as LobbyState first)
		Invite = 15,           // to broker: ulong lobby, ulong user
		LobbyInvite = 16,      // to client: ulong fromUser, ulong lobby, ulong gameId
		P2P = 17,              // both ways: ulong user (to: target, from: sender), int channel, int length, bytes
		P2PFail = 18,          // to client: ulong user that could not be reached
		FindLeaderboard = 19,  // to broker: ulong call, string name
		LeaderboardFound = 20, // to client: ulong call, ulong board (0: none)
		UploadScore = 21,      // to broker: ulong board, int score, int n, n x int detail
		DownloadEntries = 22,  // to broker: ulong call, ulong board, int request, int start, int end, int n, n x ulong user (Friends: the users to take)
		LeaderboardEntries = 23, // to client: ulong call, bool found, int n, n x (ulong user, string name, int rank, int score, int d, d x int detail)
	}

	internal sealed class SteamBrokerConnection
	{
		private readonly TcpClient _tcp;
		private readonly Stream _stream;
		private readonly object _sendLock = new object();

		public SteamBrokerConnection(TcpClient tcp)
		{
			_tcp = tcp;
			_tcp.NoDelay = true;
			_stream = tcp.GetStream();
		}

		public static BinaryWriter Begin(SteamBrokerMessage kind)
		{
			BinaryWriter writer = new BinaryWriter(new MemoryStream());
			writer.Write((byte)kind);
			return writer;
		}

		public bool Send(BinaryWriter message)
		{
			byte[] body = ((MemoryStream)message.BaseStream).ToArray();
			byte[] frame = new byte[4 + body.Length];
			BinaryPrimitives.WriteInt32LittleEndian(frame, body.Length);
			Buffer.BlockCopy(body, 0, frame, 4, body.Length);
			lock (_sendLock)
			{
				try
				{
					_stream.Write(frame, 0, frame.Length);
					return true;
				}
				catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException)
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Blocks until a whole message arrives; returns a reader positioned after the kind byte, or
		/// null when the connection ends.
		/// </summary>
		public BinaryReader Receive(out SteamBrokerMessage kind)
		{
			kind = 0;
			byte[] header = ReadExactly(4);
			if (header == null)
			{
				return null;
			}
			int length = BinaryPrimitives.ReadInt32LittleEndian(header);
			byte[] body = length > 0 ? ReadExactly(length) : null;
			if (body == null)
			{
				return null;
			}
			kind = (SteamBrokerMessage)body[0];
			BinaryReader reader = new BinaryReader(new MemoryStream(body));
			reader.ReadByte();
			return reader;
		}

		private byte[] ReadExactly(int count)
		{
			byte[] buffer = new byte[count];
			int read = 0;
			try
			{
				while (read < count)
				{
					int n = _stream.Read(buffer, read, count - read);
					if (n <= 0)
					{
						return null;
					}
					read += n;
				}
			}
			catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException)
			{
				return null;
			}
			return buffer;
		}

		public void Close()
		{
			_tcp.Close();
		}

		public static void WriteStrings(BinaryWriter writer, Dictionary<string, string> values)
		{
			writer.Write(values.Count);
			foreach (KeyValuePair<string, string> pair in values)
			{
				writer.Write(pair.Key);
				writer.Write(pair.Value);
			}
		}

		public static void ReadStrings(BinaryReader reader, Dictionary<string, string> values)
		{
			values.Clear();
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				string key = reader.ReadString();
				values[key] = reader.ReadString();
			}
		}
	}

	/// <summary>
	/// A lobby as the broker keeps it; clients keep a copy of each lobby they are in or have listed.
	/// </summary>
	internal sealed class SteamLobby
	{
		public ulong Id;
		public ulong Owner;
		public ELobbyType Type;
		public bool Joinable = true;
		public int MemberLimit;
		public uint AppId;
		public readonly List<ulong> Members = new List<ulong>();
		public readonly Dictionary<string, string> Data = new Dictionary<string, string>();

		public void Write(BinaryWriter writer)
		{
			writer.Write(Id);
			writer.Write(Owner);
			writer.Write((int)Type);
			writer.Write(Joinable);
			writer.Write(MemberLimit);
			writer.Write(AppId);
			writer.Write(Members.Count);
			foreach (ulong member in Members)
			{
				writer.Write(member);
			}
			SteamBrokerConnection.WriteStrings(writer, Data);
		}

		public static SteamLobby Read(BinaryReader reader)
		{
			SteamLobby lobby = new SteamLobby();
			lobby.Id = reader.ReadUInt64();
			lobby.Owner = reader.ReadUInt64();
			lobby.Type = (ELobbyType)reader.ReadInt32();
			lobby.Joinable = reader.ReadBoolean();
			lobby.MemberLimit = reader.ReadInt32();
			lobby.AppId = reader.ReadUInt32();
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				lobby.Members.Add(reader.ReadUInt64());
			}
			SteamBrokerConnection.ReadStrings(reader, lobby.Data);
			return lobby;
		}
	}
}
