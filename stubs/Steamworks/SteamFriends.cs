// Stand-in for Steamworks.NET's SteamFriends: persona names and states of the users the broker knows, friends and rich presence.
using System.Collections.Generic;
using System.IO;

namespace Steamworks
{
	/// <summary>
	/// Other users are online while they are connected to the broker; their names stay known, as do
	/// those of the users of downloaded leaderboard entries. The local user has no friends unless
	/// AddFriend (a stand-in-only call) adds them. No user has an avatar or a nickname, and there is
	/// no overlay.
	/// </summary>
	public static class SteamFriends
	{
		private sealed class User
		{
			public uint AppId;
			public readonly Dictionary<string, string> RichPresence = new Dictionary<string, string>();
		}

		private static readonly Dictionary<ulong, User> _users = new Dictionary<ulong, User>();
		private static readonly Dictionary<ulong, string> _names = new Dictionary<ulong, string>();
		private static readonly List<CSteamID> _friends = new List<CSteamID>();

		internal static readonly Dictionary<string, string> LocalRichPresence = new Dictionary<string, string>();

		public static void AddFriend(CSteamID steamIDFriend)
		{
			if (steamIDFriend.IsValid() && !_friends.Contains(steamIDFriend))
			{
				_friends.Add(steamIDFriend);
			}
		}

		public static string GetPersonaName()
		{
			return SteamAPI.PersonaName;
		}

		public static string GetFriendPersonaName(CSteamID steamIDFriend)
		{
			if (steamIDFriend == SteamAPI.LocalUser)
			{
				return SteamAPI.PersonaName;
			}
			string name;
			return _names.TryGetValue(steamIDFriend.m_SteamID, out name) ? name : "[unknown]";
		}

		public static string GetPlayerNickname(CSteamID steamIDPlayer)
		{
			return null;
		}

		public static EPersonaState GetFriendPersonaState(CSteamID steamIDFriend)
		{
			return IsOnline(steamIDFriend.m_SteamID) ? EPersonaState.k_EPersonaStateOnline : EPersonaState.k_EPersonaStateOffline;
		}

		/// <summary>
		/// True when the user is online in a game, which is the app id their process runs as.
		/// </summary>
		public static bool GetFriendGamePlayed(CSteamID steamIDFriend, out FriendGameInfo_t pFriendGameInfo)
		{
			pFriendGameInfo = new FriendGameInfo_t();
			User user;
			uint appId = steamIDFriend == SteamAPI.LocalUser ? SteamAPI.AppId
				: _users.TryGetValue(steamIDFriend.m_SteamID, out user) ? user.AppId : 0;
			if (appId == 0)
			{
				return false;
			}
			pFriendGameInfo.m_gameID = new CGameID(new AppId_t(appId));
			return true;
		}

		public static int GetFriendCount(EFriendFlags iFriendFlags)
		{
			return _friends.Count;
		}

		public static CSteamID GetFriendByIndex(int iFriend, EFriendFlags iFriendFlags)
		{
			return iFriend >= 0 && iFriend < _friends.Count ? _friends[iFriend] : CSteamID.Nil;
		}

		/// <summary>
		/// False when the user's name is already known. Else true, and PersonaStateChange_t follows
		/// on the next RunCallbacks; the broker has already told this process of every user online,
		/// so the name then still reads "[unknown]".
		/// </summary>
		public static bool RequestUserInformation(CSteamID steamIDUser, bool bRequireNameOnly)
		{
			if (steamIDUser == SteamAPI.LocalUser || _names.ContainsKey(steamIDUser.m_SteamID))
			{
				return false;
			}
			PersonaStateChange_t change = new PersonaStateChange_t();
			change.m_ulSteamID = steamIDUser.m_SteamID;
			CallbackDispatcher.Post(change);
			return true;
		}

		/// <summary>
		/// 0: no avatar image.
		/// </summary>
		public static int GetLargeFriendAvatar(CSteamID steamIDFriend)
		{
			return 0;
		}

		public static void ActivateGameOverlayToUser(string pchDialog, CSteamID steamID)
		{
			SteamAPI.Log("no overlay; would open " + pchDialog + " for " + steamID);
		}

		public static bool SetRichPresence(string pchKey, string pchValue)
		{
			if (string.IsNullOrEmpty(pchKey))
			{
				return false;
			}
			if (string.IsNullOrEmpty(pchValue))
			{
				LocalRichPresence.Remove(pchKey);
			}
			else
			{
				LocalRichPresence[pchKey] = pchValue;
			}
			SteamBrokerClient.SendUserInfo();
			return true;
		}

		public static void ClearRichPresence()
		{
			LocalRichPresence.Clear();
			SteamBrokerClient.SendUserInfo();
		}

		public static string GetFriendRichPresence(CSteamID steamIDFriend, string pchKey)
		{
			Dictionary<string, string> values = null;
			User user;
			if (steamIDFriend == SteamAPI.LocalUser)
			{
				values = LocalRichPresence;
			}
			else if (_users.TryGetValue(steamIDFriend.m_SteamID, out user))
			{
				values = user.RichPresence;
			}
			string value;
			return values != null && values.TryGetValue(pchKey, out value) ? value : string.Empty;
		}

		internal static bool IsOnline(ulong user)
		{
			return user == SteamAPI.LocalUser.m_SteamID ? SteamBrokerClient.Connected : _users.ContainsKey(user);
		}

		internal static void OnUserInfo(BinaryReader message)
		{
			ulong id = message.ReadUInt64();
			User user;
			if (!_users.TryGetValue(id, out user))
			{
				user = new User();
				_users.Add(id, user);
			}
			_names[id] = message.ReadString();
			user.AppId = message.ReadUInt32();
			SteamBrokerConnection.ReadStrings(message, user.RichPresence);

			PersonaStateChange_t change = new PersonaStateChange_t();
			change.m_ulSteamID = id;
			CallbackDispatcher.Dispatch(change);
		}

		internal static void OnUserName(ulong id, string name)
		{
			_names[id] = name;
		}

		internal static void OnUserLeft(ulong id)
		{
			if (_users.Remove(id))
			{
				PersonaStateChange_t change = new PersonaStateChange_t();
				change.m_ulSteamID = id;
				CallbackDispatcher.Dispatch(change);
			}
		}
	}
}
