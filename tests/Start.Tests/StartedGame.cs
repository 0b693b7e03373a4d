using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The game started once per test run, as the start program starts it, with its data in a fresh folder.
/// </summary>
public static class StartedGame
{
	public static void EnsureStarted()
	{
		if (EntryPoint.Instance == null)
		{
			Environment.SetEnvironmentVariable("GAME_DATA_PATH", Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
			// A Steam broker of this run's own, so that no other process on the machine takes part.
			Environment.SetEnvironmentVariable("STEAM_BROKER_PORT", FreePort().ToString());
			SceneManager.RegisterSceneContent("MainMenu", MainMenuScene.Create);
			Program.Boot();
		}
		RunUntil(() => SceneManager.sceneCount == 1 && SceneManager.GetSceneAt(0).name == "MainMenu" && MenuSelections.Instance.MainPlayerSetup != null);
	}

	public static int FreePort()
	{
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	/// <summary>Frames with a little real time in each, for the game's storage and network threads.</summary>
	public static void RunUntil(Func<bool> done)
	{
		for (int frame = 0; frame < 2000 && !done(); frame++)
		{
			EngineLoop.Step();
			Thread.Sleep(5);
		}
		Assert.True(done());
	}
}
