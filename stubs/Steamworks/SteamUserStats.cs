// Stand-in for Steamworks.NET's SteamUserStats: achievements kept in memory, leaderboards at the broker.
using System.Collections.Generic;
using System.IO;

namespace Steamworks
{
	/// <summary>
	/// This stand-in has no app configuration, so every achievement and leaderboard name exists
	/// (a leaderboard starts empty when first found). Leaderboards are kept at the broker, so that
	/// every game process sees the same boards; they rank higher scores first.
	/// </summary>
	public static class SteamUserStats
	{
		private sealed class Entry
		{
			public ulong User;
			public int Rank;
			public int Score;
			public int[] Details;
		}

		private static readonly Dictionary<string, bool> _achievements = new Dictionary<string, bool>();
		private static readonly Dictionary<ulong, Entry[]> _downloads = new Dictionary<ulong, Entry[]>();
		private static ulong _lastDownload;

		public static bool GetAchievement(string pchName, out bool pbAchieved)
		{
			_achievements.TryGetValue(pchName, out pbAchieved);
			return true;
		}

		public static bool SetAchievement(string pchName)
		{
			_achievements[pchName] = true;
			return true;
		}

		/// <summary>
		/// Steam shows a progress notice; this stand-in logs it.
		/// </summary>
		public static bool IndicateAchievementProgress(string pchName, uint nCurProgress, uint nMaxProgress)
		{
			SteamAPI.Log("achievement " + pchName + ": " + nCurProgress + "/" + nMaxProgress);
			return true;
		}

		/// <summary>
		/// LeaderboardFindResult_t follows as the call's result, from the broker.
		/// </summary>
		public static SteamAPICall_t FindLeaderboard(string pchLeaderboardName)
		{
			SteamAPICall_t call = CallbackDispatcher.NewCall();
			BinaryWriter find = SteamBrokerConnection.Begin(SteamBrokerMessage.FindLeaderboard);
			find.Write(call.m_SteamAPICall);
			find.Write(pchLeaderboardName ?? "");
			return Ask(call, find, new LeaderboardFindResult_t());
		}

		/// <summary>
		/// The broker keeps score as the user's entry (ForceUpdate); LeaderboardScoreUploaded_t is not written.
		/// </summary>
		public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount)
		{
			if (hSteamLeaderboard.m_SteamLeaderboard == 0)
			{
				return SteamAPICall_t.Invalid;
			}
			BinaryWriter upload = SteamBrokerConnection.Begin(SteamBrokerMessage.UploadScore);
			upload.Write(hSteamLeaderboard.m_SteamLeaderboard);
			upload.Write(nScore);
			int count = pScoreDetails != null ? System.Math.Min(cScoreDetailsCount, pScoreDetails.Length) : 0;
			upload.Write(count);
			for (int i = 0; i < count; i++)
			{
				upload.Write(pScoreDetails[i]);
			}
			SteamBrokerClient.Send(upload);
			return CallbackDispatcher.NewCall();
		}

		/// <summary>
		/// Global: ranks nRangeStart to nRangeEnd (from 1). GlobalAroundUser: the user's rank plus
		/// nRangeStart to plus nRangeEnd. Friends: the user and their friends.
		/// </summary>
		public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd)
		{
			List<CSteamID> users = new List<CSteamID>();
			if (eLeaderboardDataRequest == ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends)
			{
				users.Add(SteamAPI.LocalUser);
				for (int i = 0, count = SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagImmediate); i < count; i++)
				{
					users.Add(SteamFriends.GetFriendByIndex(i, EFriendFlags.k_EFriendFlagImmediate));
				}
			}
			return Download(hSteamLeaderboard, eLeaderboardDataRequest, nRangeStart, nRangeEnd, users);
		}

		public static SteamAPICall_t DownloadLeaderboardEntriesForUsers(SteamLeaderboard_t hSteamLeaderboard, CSteamID[] prgUsers, int cUsers)
		{
			List<CSteamID> users = new List<CSteamID>();
			for (int i = 0; prgUsers != null && i < cUsers && i < prgUsers.Length; i++)
			{
				users.Add(prgUsers[i]);
			}
			return Download(hSteamLeaderboard, ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends, 0, 0, users);
		}

		/// <summary>
		/// Valid inside the LeaderboardScoresDownloaded_t handler only, as in Steam.
		/// </summary>
		public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, ref LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
		{
			Entry[] entries;
			if (!_downloads.TryGetValue(hSteamLeaderboardEntries.m_SteamLeaderboardEntries, out entries) || index < 0 || index >= entries.Length)
			{
				return false;
			}
			Entry entry = entries[index];
			pLeaderboardEntry.m_steamIDUser = new CSteamID(entry.User);
			pLeaderboardEntry.m_nGlobalRank = entry.Rank;
			pLeaderboardEntry.m_nScore = entry.Score;
			pLeaderboardEntry.m_cDetails = entry.Details.Length;
			int copy = pDetails != null ? System.Math.Min(System.Math.Min(cDetailsMax, pDetails.Length), entry.Details.Length) : 0;
			System.Array.Copy(entry.Details, pDetails ?? new int[0], copy);
			return true;
		}

		/// <summary>
		/// The broker's answer to a download: the entries, whose users' names SteamFriends then knows.
		/// </summary>
		internal static void OnLeaderboardEntries(BinaryReader message)
		{
			SteamAPICall_t call = new SteamAPICall_t(message.ReadUInt64());
			bool found = message.ReadBoolean();
			Entry[] entries = new Entry[message.ReadInt32()];
			for (int i = 0; i < entries.Length; i++)
			{
				Entry entry = new Entry();
				entry.User = message.ReadUInt64();
				SteamFriends.OnUserName(entry.User, message.ReadString());
				entry.Rank = message.ReadInt32();
				entry.Score = message.ReadInt32();
				entry.Details = new int[message.ReadInt32()];
				for (int d = 0; d < entry.Details.Length; d++)
				{
					entry.Details[d] = message.ReadInt32();
				}
				entries[i] = entry;
			}

			ulong handle = ++_lastDownload;
			LeaderboardScoresDownloaded_t result = new LeaderboardScoresDownloaded_t();
			result.m_hSteamLeaderboardEntries = new SteamLeaderboardEntries_t(handle);
			result.m_cEntryCount = entries.Length;
			_downloads.Add(handle, entries);
			CallbackDispatcher.DispatchResult(call, result, !found);
			_downloads.Remove(handle);
		}

		private static SteamAPICall_t Download(SteamLeaderboard_t leaderboard, ELeaderboardDataRequest request, int rangeStart, int rangeEnd, List<CSteamID> users)
		{
			SteamAPICall_t call = CallbackDispatcher.NewCall();
			BinaryWriter download = SteamBrokerConnection.Begin(SteamBrokerMessage.DownloadEntries);
			download.Write(call.m_SteamAPICall);
			download.Write(leaderboard.m_SteamLeaderboard);
			download.Write((int)request);
			download.Write(rangeStart);
			download.Write(rangeEnd);
			download.Write(users.Count);
			foreach (CSteamID user in users)
			{
				download.Write(user.m_SteamID);
			}
			return Ask(call, download, new LeaderboardScoresDownloaded_t());
		}

		/// <summary>
		/// Sends a request whose answer comes back from the broker; without the broker the call fails.
		/// </summary>
		private static SteamAPICall_t Ask<T>(SteamAPICall_t call, BinaryWriter request, T failed)
		{
			if (!SteamBrokerClient.Send(request))
			{
				CallbackDispatcher.PostResult(call, failed, true);
			}
			return call;
		}
	}
}
