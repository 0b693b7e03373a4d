using System;
using System.IO;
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
			Program.Boot();
		}
		RunUntil(() => SceneManager.sceneCount == 1 && SceneManager.GetSceneAt(0).name == "MainMenu" && MenuSelections.Instance.MainPlayerSetup != null);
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
