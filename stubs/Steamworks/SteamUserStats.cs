// Stand-in for Steamworks.NET's SteamUserStats: achievements and leaderboards kept in memory.
using System.Collections.Generic;

namespace Steamworks
{
	/// <summary>
	/// This stand-in has no app configuration, so every achievement and leaderboard name exists
	/// (a leaderboard starts empty when first found). Leaderboards rank higher scores first.
	/// </summary>
	public static class SteamUserStats
	{
		private sealed class Entry
		{
			public ulong User;
			public int Score;
			public int[] Details;
		}

		private sealed class Download
		{
			public Entry[] Entries;
			public int[] Ranks;
		}

		private static readonly Dictionary<string, bool> _achievements = new Dictionary<string, bool>();
		private static readonly Dictionary<string, ulong> _leaderboardIds = new Dictionary<string, ulong>();
		private static readonly List<List<Entry>> _leaderboards = new List<List<Entry>>();
		private static readonly Dictionary<ulong, Download> _downloads = new Dictionary<ulong, Download>();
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
		/// LeaderboardFindResult_t follows as the call's result.
		/// </summary>
		public static SteamAPICall_t FindLeaderboard(string pchLeaderboardName)
		{
			SteamAPICall_t call = CallbackDispatcher.NewCall();
			LeaderboardFindResult_t result = new LeaderboardFindResult_t();
			if (!string.IsNullOrEmpty(pchLeaderboardName))
			{
				ulong id;
				if (!_leaderboardIds.TryGetValue(pchLeaderboardName, out id))
				{
					_leaderboards.Add(new List<Entry>());
					id = (ulong)_leaderboards.Count;
					_leaderboardIds.Add(pchLeaderboardName, id);
				}
				result.m_hSteamLeaderboard = new SteamLeaderboard_t(id);
				result.m_bLeaderboardFound = 1;
			}
			CallbackDispatcher.PostResult(call, result, false);
			return call;
		}

		/// <summary>
		/// Keeps score as the user's entry (ForceUpdate); LeaderboardScoreUploaded_t is not written.
		/// </summary>
		public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount)
		{
			List<Entry> board = Board(hSteamLeaderboard);
			if (board == null)
			{
				return SteamAPICall_t.Invalid;
			}
			ulong user = SteamAPI.LocalUser.m_SteamID;
			board.RemoveAll(delegate (Entry e) { return e.User == user; });
			Entry entry = new Entry();
			entry.User = user;
			entry.Score = nScore;
			entry.Details = new int[pScoreDetails != null ? System.Math.Min(cScoreDetailsCount, pScoreDetails.Length) : 0];
			if (entry.Details.Length > 0)
			{
				System.Array.Copy(pScoreDetails, entry.Details, entry.Details.Length);
			}
			int index = board.FindIndex(delegate (Entry e) { return e.Score < nScore; });
			board.Insert(index < 0 ? board.Count : index, entry);
			return CallbackDispatcher.NewCall();
		}

		/// <summary>
		/// Global: ranks nRangeStart to nRangeEnd (from 1). GlobalAroundUser: the user's rank plus
		/// nRangeStart to plus nRangeEnd. Friends: the user and their friends.
		/// </summary>
		public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd)
		{
			List<Entry> board = Board(hSteamLeaderboard);
			List<int> indices = new List<int>();
			if (board != null)
			{
				int first = nRangeStart - 1;
				int last = nRangeEnd - 1;
				if (eLeaderboardDataRequest == ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser)
				{
					int user = board.FindIndex(delegate (Entry e) { return e.User == SteamAPI.LocalUser.m_SteamID; });
					first = user < 0 ? 0 : user + nRangeStart;
					last = user < 0 ? -1 : user + nRangeEnd;
				}
				for (int i = 0; i < board.Count; i++)
				{
					bool take = eLeaderboardDataRequest == ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends
						? board[i].User == SteamAPI.LocalUser.m_SteamID || IsFriend(board[i].User)
						: i >= first && i <= last;
					if (take)
					{
						indices.Add(i);
					}
				}
			}
			return PostDownload(hSteamLeaderboard, board, indices);
		}

		public static SteamAPICall_t DownloadLeaderboardEntriesForUsers(SteamLeaderboard_t hSteamLeaderboard, CSteamID[] prgUsers, int cUsers)
		{
			List<Entry> board = Board(hSteamLeaderboard);
			List<int> indices = new List<int>();
			if (board != null && prgUsers != null)
			{
				List<CSteamID> users = new List<CSteamID>(prgUsers);
				for (int i = 0; i < board.Count; i++)
				{
					int at = users.IndexOf(new CSteamID(board[i].User));
					if (at >= 0 && at < cUsers)
					{
						indices.Add(i);
					}
				}
			}
			return PostDownload(hSteamLeaderboard, board, indices);
		}

		/// <summary>
		/// Valid inside the LeaderboardScoresDownloaded_t handler only, as in Steam.
		/// </summary>
		public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, ref LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
		{
			Download download;
			if (!_downloads.TryGetValue(hSteamLeaderboardEntries.m_SteamLeaderboardEntries, out download) || index < 0 || index >= download.Entries.Length)
			{
				return false;
			}
			Entry entry = download.Entries[index];
			pLeaderboardEntry.m_steamIDUser = new CSteamID(entry.User);
			pLeaderboardEntry.m_nGlobalRank = download.Ranks[index];
			pLeaderboardEntry.m_nScore = entry.Score;
			pLeaderboardEntry.m_cDetails = entry.Details.Length;
			int copy = pDetails != null ? System.Math.Min(System.Math.Min(cDetailsMax, pDetails.Length), entry.Details.Length) : 0;
			System.Array.Copy(entry.Details, pDetails ?? new int[0], copy);
			return true;
		}

		private static SteamAPICall_t PostDownload(SteamLeaderboard_t leaderboard, List<Entry> board, List<int> indices)
		{
			SteamAPICall_t call = CallbackDispatcher.NewCall();
			_lastDownload++;
			ulong handle = _lastDownload;
			Download download = new Download();
			download.Entries = new Entry[indices.Count];
			download.Ranks = new int[indices.Count];
			for (int i = 0; i < indices.Count; i++)
			{
				download.Entries[i] = board[indices[i]];
				download.Ranks[i] = indices[i] + 1;
			}

			LeaderboardScoresDownloaded_t result = new LeaderboardScoresDownloaded_t();
			result.m_hSteamLeaderboardEntries = new SteamLeaderboardEntries_t(handle);
			result.m_cEntryCount = indices.Count;
			bool failure = board == null;
			CallbackDispatcher.Enqueue(delegate
			{
				_downloads.Add(handle, download);
				CallbackDispatcher.DispatchResult(call, result, failure);
				_downloads.Remove(handle);
			});
			return call;
		}

		private static List<Entry> Board(SteamLeaderboard_t leaderboard)
		{
			ulong id = leaderboard.m_SteamLeaderboard;
			return id >= 1 && id <= (ulong)_leaderboards.Count ? _leaderboards[(int)id - 1] : null;
		}

		private static bool IsFriend(ulong user)
		{
			int count = SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagImmediate);
			for (int i = 0; i < count; i++)
			{
				if (SteamFriends.GetFriendByIndex(i, EFriendFlags.k_EFriendFlagImmediate).m_SteamID == user)
				{
					return true;
				}
			}
			return false;
		}
	}
}
