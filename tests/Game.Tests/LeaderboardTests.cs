using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Steamworks;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class SteamLeaderboardTests : IDisposable
{
	private readonly StoreWorld _world = new StoreWorld();
	private readonly GameObject _steam;
	private readonly GameObject _online;
	private readonly OnlineHelper _helper;

	public SteamLeaderboardTests()
	{
		_steam = StoreWorld.StartSteam();

		// The scene's OnlineHelper with the boards its inspector names; the boot initializes it.
		StoreWorld.DestroyAll(typeof(OnlineHelper));
		_online = new GameObject("OnlineHelper");
		_helper = _online.AddComponent<OnlineHelper>();
		_helper.loadLeaderboards = new[] { "TopWins" + Guid.NewGuid().ToString("N"), "", "Ranked" + Guid.NewGuid().ToString("N") };
		_helper.Initialize();
	}

	public void Dispose()
	{
		Object.DestroyImmediate(_online);
		Object.DestroyImmediate(_steam);
		_world.Dispose();
	}

	// StartOnline starts this load once the main player is online; that also starts the backend
	// client, which these tests leave out.
	private void LoadBoards()
	{
		LoadBoards(_helper);
	}

	internal static void LoadBoards(OnlineHelper helper)
	{
		MethodInfo load = typeof(OnlineHelper).GetMethod("SteamInitializeLeaderboards", BindingFlags.NonPublic | BindingFlags.Instance);
		helper.StartCoroutine((IEnumerator)load.Invoke(helper, null));
	}

	// Frames with a little real time in each, for the broker's answers.
	internal static void RunUntil(Func<bool> done)
	{
		for (int i = 0; i < 2000 && !done(); i++)
		{
			EngineLoop.Step();
			System.Threading.Thread.Sleep(1);
		}
	}

	[Fact]
	public void AScoreSetOnALoadedBoardComesBackRankedWithItsDetails()
	{
		bool loaded = false;
		_helper.OnLeaderboardsLoaded += delegate { loaded = true; };
		LoadBoards();
		RunUntil(() => loaded);
		Assert.True(_helper.LeaderboardsLoaded);

		string board = _helper.loadLeaderboards[0];
		Assert.True(_helper.SteamSetLeaderboardScore(board, 42, new[] { 7, 8, 9 }, 2));
		LeaderboardEntry[] top = null;
		Assert.True(_helper.GetLeaderboardEntries(board, LeaderboardRequestType.Global, 0, 10, entries => top = entries));
		RunUntil(() => top != null);

		LeaderboardEntry mine = Assert.Single(top);
		Assert.Equal(SteamUser.GetSteamID().m_SteamID, mine.id);
		Assert.Equal(1u, mine.rank);
		Assert.Equal(42u, mine.score);
		Assert.Equal(new[] { 7, 8 }, mine.steamScoreDetails);
	}

	[Fact]
	public void BoardsAreRefusedUntilLoadedAndUnknownNamesStayRefused()
	{
		string board = _helper.loadLeaderboards[0];
		Assert.False(_helper.SteamSetLeaderboardScore(board, 1, null, 0));
		Assert.False(_helper.GetLeaderboardEntry(board, entries => { }));

		LoadBoards();
		RunUntil(() => _helper.LeaderboardsLoaded);

		Assert.False(_helper.GetLeaderboardEntries("NoSuchBoard", LeaderboardRequestType.Global, 0, 10, entries => { }));
		Assert.False(_helper.SteamSetLeaderboardScore("", 1, null, 0));
	}

	[Fact]
	public void DownloadsAskedTogetherEachGetTheirOwnBoardAndALowerScoreReplaces()
	{
		LoadBoards();
		RunUntil(() => _helper.LeaderboardsLoaded);
		string wins = _helper.loadLeaderboards[0];
		string ranked = _helper.loadLeaderboards[2];
		_helper.SteamSetLeaderboardScore(wins, 50, null, 0);
		_helper.SteamSetLeaderboardScore(wins, 12, null, 0);
		_helper.SteamSetLeaderboardScore(ranked, 1000, null, 0);

		LeaderboardEntry[] gotWins = null;
		LeaderboardEntry[] gotRanked = null;
		_helper.GetLeaderboardEntry(wins, entries => gotWins = entries);
		_helper.GetLeaderboardEntries(ranked, LeaderboardRequestType.AroundUser, -2, 2, entries => gotRanked = entries);
		RunUntil(() => gotWins != null && gotRanked != null);

		Assert.Equal(12u, Assert.Single(gotWins).score);
		Assert.Equal(1000u, Assert.Single(gotRanked).score);
	}
}

/// <summary>
/// Two players, each with a Steam id of their own, on one broker, as two game processes meet there; here they play one
/// after the other in this process, and the broker, which the first game process would host, outlives each one's Steam.
/// </summary>
public class SharedLeaderboardTests
{
	[Fact]
	public void TwoPlayersPostToTheRankedBoardAndEachReadsBothRankedUnderTheirNames()
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		Environment.SetEnvironmentVariable("STEAM_BROKER_PORT", port.ToString());
		object broker = typeof(SteamAPI).Assembly.GetType("Steamworks.SteamBroker").GetMethod("TryStart").Invoke(null, new object[] { port });
		try
		{
			using (new StoreWorld())
			{
				Play("76561197960265801", "Ana", 1200, false);
				// Ana has left: her entry comes with her name.
				Assert.Equal(new[] { "1 Bo 2000", "2 Ana 1200" }, Play("76561197960265802", "Bo", 2000, true));
				Assert.Equal(new[] { "1 Bo 2000", "2 Ana 1200" }, Play("76561197960265801", "Ana", 1200, true));
			}
		}
		finally
		{
			broker.GetType().GetMethod("Stop").Invoke(broker, null);
			Environment.SetEnvironmentVariable("STEAM_USER_ID", null);
			Environment.SetEnvironmentVariable("STEAM_PERSONA_NAME", null);
		}
	}

	// One player's game: Steam, the OnlineHelper of the AlwaysLoaded scene, the score posted and, when asked, the top ten read back.
	private static string[] Play(string steamId, string name, int score, bool read)
	{
		Environment.SetEnvironmentVariable("STEAM_USER_ID", steamId);
		Environment.SetEnvironmentVariable("STEAM_PERSONA_NAME", name);
		GameObject steam = new GameObject("SteamManager");
		steam.AddComponent<SteamManager>().Initialize();
		StoreWorld.DestroyAll(typeof(OnlineHelper));
		OnlineHelper helper = new GameObject("OnlineHelper").AddComponent<OnlineHelper>();
		helper.loadLeaderboards = new[] { "RankedGlobalS2" };
		helper.Initialize();
		SteamLeaderboardTests.LoadBoards(helper);
		SteamLeaderboardTests.RunUntil(() => helper.LeaderboardsLoaded);

		Assert.True(helper.SteamSetLeaderboardScore("RankedGlobalS2", score, null, 0));
		LeaderboardEntry[] entries = null;
		Assert.True(!read || helper.SteamGetLeaderboardEntries("RankedGlobalS2", ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, 1, 10, got => entries = got));
		SteamLeaderboardTests.RunUntil(() => !read || entries != null);
		string[] rows = read ? Array.ConvertAll(entries, e => e.rank + " " + SteamFriends.GetFriendPersonaName(new CSteamID(e.id)) + " " + e.score) : null;
		Object.DestroyImmediate(helper.gameObject);
		Object.DestroyImmediate(steam);
		return rows;
	}
}
