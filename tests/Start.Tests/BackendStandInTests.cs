using System;
using System.Linq;
using System.Reflection;
using Backend;
using BeldeTec.Core;
using UnityEngine;
using Xunit;

/// <summary>
/// The started game signed in to a backend stand-in of its own, which knows no player yet.
/// </summary>
public class BackendStandInTests
{
	private static BackendServer SignIn()
	{
		int port = StartedGame.FreePort();
		Environment.SetEnvironmentVariable("GAME_SERVICE_URL", "ws://127.0.0.1:" + port + "/");
		StartedGame.EnsureStarted();
		BackendServer backend = new BackendServer(port);
		backend.Start();
		// The player accepts the terms, as the agreements view does; nothing is kept on this machine.
		MenuSelections.Instance.MainPrefs.SetInt("EULA_SHOWN", 1);
		MenuSelections.Instance.MainPlayerSetup.platformData.playerProgressHelper.SetCustomPlayerProgress(new PlayerProgressInfo());
		OnlineHelper.Instance.StartOnline();
		// Signed in, the first load (an empty progress) answered, and the daily check has set the day's objectives.
		StartedGame.RunUntil(() => BeldeTecApi.IsAvailable && MenuSelections.Instance.MainPlayerProgress.Daily.nextDay > 0);
		return backend;
	}

	[Fact]
	public void ANewPlayersFirstLoadRunsTheDailyCheckAndAReloadGivesBackWhatTheClientKept()
	{
		using (SignIn())
		{
			PlatformPlayerData platformData = MenuSelections.Instance.MainPlayerSetup.platformData;
			long nextDay = MenuSelections.Instance.MainPlayerProgress.Daily.nextDay;
			string[] objectives = MenuSelections.Instance.MainPlayerProgress.Daily.Objectives.Select(o => o.id).ToArray();
			Assert.NotEmpty(objectives);

			// Progress the client decides: an objective, an achievement, an equipped emoji and title.
			ObjectiveBase objective = ObjectivesList.dailyObjectives.Last();
			StatsManager.SetObjectiveProgress(objective, 1);
			platformData.SetAchievementCompleted("ACH_KO_DOUBLE", 1);
			StoreTauntEmoji emoji = ScriptableObject.CreateInstance<StoreTauntEmoji>();
			emoji.storeID = 901;
			Assert.True(StoreManager.Instance.EquipStoreItemLocal(emoji, StoreTauntEmoji.EmojiPosition.Up));
			OnlineHelper.Instance.EquipStoreItem(emoji, null, StoreTauntEmoji.EmojiPosition.Up);
			MenuSelections.Instance.MainPlayerProgress.equippedMasteryTitle = "hawk";
			OnlineHelper.Instance.EquipStoreItem(null, "hawk");

			// A reload on a machine that kept nothing: the same day, objectives, achievement and equips.
			platformData.playerProgressHelper.SetCustomPlayerProgress(new PlayerProgressInfo());
			OnlineHelper.Instance.NeedToRefreshPlayerProgress = true;
			OnlineHelper.Instance.ReloadPlayerProgressFromServer();
			StartedGame.RunUntil(() => !OnlineHelper.Instance.NeedToRefreshPlayerProgress);
			PlayerProgressInfo progress = MenuSelections.Instance.MainPlayerProgress;
			Assert.Equal(nextDay, progress.Daily.nextDay);
			Assert.Equal(objectives, progress.Daily.Objectives.Select(o => o.id));
			Assert.Equal(1, progress.Daily.Objectives[objective.index].progress);
			Assert.True(progress.Achievements["ACH_KO_DOUBLE"].completed);
			Assert.Equal(901, progress.equippedEmoji[StoreTauntEmoji.EmojiPosition.Up]);
			Assert.Equal(0, progress.equippedEmoji[StoreTauntEmoji.EmojiPosition.Left]);
			Assert.Equal("hawk", progress.equippedMasteryTitle);
		}
	}

	[Fact]
	public void AnUploadedMatchDownloadsAndPlaysThroughToItsEnd()
	{
		using (SignIn())
		{
			GameObject camera = new GameObject("Main Camera");
			GameObject gameplay = new GameObject("GameplayController");
			GameObject[] fighters = new GameObject[2];
			try
			{
				// The match's controllers, whose stats go up with the inputs.
				camera.tag = "MainCamera";
				camera.AddComponent<Camera>();
				GameplayController controller = gameplay.AddComponent<GameplayController>();
				controller.enabled = false;
				for (int i = 0; i < fighters.Length; i++)
				{
					fighters[i] = new GameObject("Fighter " + i);
					fighters[i].SetActive(false);
					BrawlerCharacterController fighter = fighters[i].AddComponent<PlayerController>();
					fighter.statistics = new PlayerStatistics();
					fighter.statistics.playerStats.gameScore = i;
					controller.CharacterControllers.Add(fighter);
				}

				// An online match recorded as the game records it, its inputs uploaded every 60 frames and at its end.
				MatchReplay recording = new MatchReplay(new MatchReplayData { level = "Stage - Jungle", version = EntryPoint.PRELOADED_CONFIG.version });
				recording.AddPlayer(new MatchReplayPlayer { index = 0, characterId = "hawk", playerName = "One" });
				recording.AddPlayer(new MatchReplayPlayer { index = 1, characterId = "cat", playerName = "Two", teamIndex = 1 });
				string matchId = null;
				recording.StartUploading("lobby", (success, id) => matchId = id);
				StartedGame.RunUntil(() => matchId != null);
				for (int frame = 0; frame < 150; frame++)
				{
					recording.AddPlayerInputsAndPosition(0, new[] { new InputEvents(frame == 70) }, new Vector2(frame, 0f));
					recording.AddPlayerInputsAndPosition(1, new[] { new InputEvents(false) }, new Vector2(-frame, 0f));
					recording.AfterAllInputsAddedForCurrentFrame();
					if ((frame + 1) % EntryPoint.PRELOADED_CONFIG.serverOptions.uploadReplayInputsAfter == 0)
					{
						recording.UploadInputs();
						StartedGame.RunUntil(() => (bool)typeof(MatchReplay).GetField("_isUploadingInputs", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(recording) == false);
					}
				}
				recording.OnGameplayFinished();
				recording.UploadInputs();

				// Watched by match id, as the view-match dialog downloads it.
				MatchReplay replay = new MatchReplay(matchId);
				bool? downloaded = null;
				replay.DownloadReplay(success => downloaded = success);
				StartedGame.RunUntil(() => downloaded.HasValue);
				Assert.True(downloaded.Value);
				Assert.False(replay.IsLiveMatch);
				Assert.Equal(150, replay.MatchReplayMeta.framesCount);
				Assert.True(replay.MatchReplayMeta.gameFinished);
				Assert.Equal(1, replay.MatchReplayPlayers[1].stats.gameScore);
				Assert.Contains(replay.GetFrameInputsForPlayer(0, 70), input => input.button);
				Assert.DoesNotContain(replay.GetFrameInputsForPlayer(0, 69), input => input.button);
				Assert.Equal(new Vector2(-149f, 0f), replay.GetFramePositionForPlayer(1, 149));

				// Played back by the gameplay controller, started as StartGame and StartGameplay start it: it steps
				// through every frame and holds on the last.
				controller.CharacterControllers.Clear();
				controller.MatchReplay = replay;
				replay.StartGameplay();
				Assert.Equal(150, replay.CurrentRound.framesCount);
				typeof(GameplayController).GetField("_gameplayFrame", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(controller, -1);
				gameplay.AddComponent<GameModeHandler>();
				LevelSetup level = gameplay.AddComponent<LevelSetup>();
				level.pathfinding = gameplay.AddComponent<Pathfinding>();
				level.pathfinding.enabled = false;
				controller.SetGameplayState(GameplayState.Playing);
				EntryPoint.Instance.StartCoroutine(EntryPoint.Instance.FinishedLoadingGameplay());
				controller.enabled = true;
				StartedGame.RunUntil(() => controller.GameplayFrame == 149);
				EngineLoop.Run(30);
				Assert.Equal(149, controller.GameplayFrame);
				// A skip to the end, as the replay slider's last position asks, holds there too and is over, so the next
				// match's time runs.
				controller.SkipToGameplayFrame(150);
				EngineLoop.Run(2);
				Assert.Equal(149, controller.GameplayFrame);
				Assert.False(GameplayController.IsSkippingReplay);
			}
			finally
			{
				foreach (GameObject made in fighters.Concat(new[] { gameplay, camera }))
				{
					UnityEngine.Object.DestroyImmediate(made);
				}
			}
		}
	}
}
