using System;
using System.Collections;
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
		MethodInfo load = typeof(OnlineHelper).GetMethod("SteamInitializeLeaderboards", BindingFlags.NonPublic | BindingFlags.Instance);
		_helper.StartCoroutine((IEnumerator)load.Invoke(_helper, null));
	}

	private static void RunUntil(Func<bool> done)
	{
		for (int i = 0; i < 300 && !done(); i++)
		{
			EngineLoop.Step();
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
