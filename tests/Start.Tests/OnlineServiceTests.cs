using System;
using Backend;
using BeldeTec.Core;
using UnityEngine;
using Xunit;

public class OnlineServiceTests
{
	[Fact]
	public void ARefusedTicketTakesTheErrorPathThenSignInLoadsAndUploadsProgress()
	{
		int port = StartedGame.FreePort();
		Environment.SetEnvironmentVariable("GAME_SERVICE_URL", "ws://127.0.0.1:" + port + "/");
		StartedGame.EnsureStarted();
		PlayerSetup mainPlayer = MenuSelections.Instance.MainPlayerSetup;

		// A server that takes tickets of another game refuses this one: the client records the error and stays offline.
		using (BackendServer otherGame = new BackendServer(port, BackendServer.DEFAULT_APP_ID + 1))
		{
			otherGame.Start();
			// The player accepts the terms, as the agreements view does.
			MenuSelections.Instance.MainPrefs.SetInt("EULA_SHOWN", 1);
			mainPlayer.platformData.SavePrefs(true, null);
			OnlineHelper.Instance.StartOnline();
			// The error flag is raised on the network thread just before its message is kept.
			StartedGame.RunUntil(() => BeldeTecApi.AuthenticationError && BeldeTecApi.LastServerError != null);
			Assert.False(BeldeTecApi.IsAvailable);
			Assert.Equal("Invalid auth ticket", BeldeTecApi.LastServerError);
		}

		using (BackendServer backend = new BackendServer(port))
		{
			backend.Start();
			mainPlayer.platformData.playerProgressHelper.SetCustomPlayerProgress(new PlayerProgressInfo());
			OnlineHelper.Instance.StartOnline();
			// Signed in (the game has the server's geo data), and the first progress load (nothing kept yet) is answered: the daily check has run.
			StartedGame.RunUntil(() => OnlineHelper.Instance.ServerGeo != null && MenuSelections.Instance.MainPlayerProgress.Daily.nextDay > 0);
			Assert.True(BeldeTecApi.IsAvailable);

			// After a match the game uploads the local stats; on a machine without them a reload reads them back.
			MenuSelections.Instance.MainPlayerProgress.LocalStats.CouchPlayCount += 3;
			int couchPlays = MenuSelections.Instance.MainPlayerProgress.LocalStats.CouchPlayCount;
			mainPlayer.platformData.UploadLocalProgressToServer(0f);
			StartedGame.RunUntil(() => mainPlayer.platformData.IsUploadingLocalProgressFor == null);
			mainPlayer.platformData.playerProgressHelper.SetCustomPlayerProgress(new PlayerProgressInfo());
			OnlineHelper.Instance.NeedToRefreshPlayerProgress = true;
			OnlineHelper.Instance.ReloadPlayerProgressFromServer();
			StartedGame.RunUntil(() => !OnlineHelper.Instance.NeedToRefreshPlayerProgress);
			Assert.Equal(couchPlays, MenuSelections.Instance.MainPlayerProgress.LocalStats.CouchPlayCount);
			Assert.True(mainPlayer.platformData.ProgressLoadedFromServer);
		}
	}
}
