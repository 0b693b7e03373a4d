/*
 * Records matches through MatchReplay, saves them and reads the files back, either as metadata
 * only or in full. The MatchWorld fixture loads a save world, installs fresh global and gameplay
 * configs, loads an additive entry scene, builds a camera, a gameplay controller and an online
 * helper, and empties the replay folder. Its Dispose undoes all of this, so every test runs inside
 * a using block. The tests cover a finished single-round match, two rounds whose frame numbering
 * continues across the boundary, a recording with uneven per-player frame counts, and files whose
 * header or frame data break the format.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class ReplayTests
{
	/// <summary>
	/// What a match leaves for its replay: the entry point's scene (with the input references
	/// manager), a gameplay controller, the online helper's clock, an empty store.
	/// </summary>
	private sealed class MatchWorld : IDisposable
	{
		/// <summary>
		/// Replays are written through this world, and threaded saves are only on disk after its
		/// WaitForWrites returns.
		/// </summary>
		public readonly SaveWorld World;
		/// <summary>
		/// Not readonly: it is assigned inside the scene-content callback, which runs when the
		/// scene loads rather than in the constructor body.
		/// </summary>
		private GameObject _entry;
		private readonly GameObject _camera;
		private readonly GameObject _gameplay;
		private readonly OnlineHelper _online;
		/// <summary>
		/// The replaced statics are kept here so that Dispose can put them back and later tests see
		/// the configs they had before.
		/// </summary>
		private readonly GlobalInfo _oldGlobal;
		private readonly GameplayInfo _oldGameplay;

		public MatchWorld()
		{
			World = new SaveWorld(true);
			World.LoadMainPlayer();
			// Lets the writes queued by loading the main player finish before any recording
			// starts.
			World.WaitForWrites();
			World.Debug.saveReplays = true;
			_oldGlobal = EntryPoint.GLOBAL_CONFIG;
			GlobalInfo global = ScriptableObject.CreateInstance<GlobalInfo>();
			global.store = ScriptableObject.CreateInstance<StoreAllItems>();
			EntryPoint.GLOBAL_CONFIG = global;
			_oldGameplay = GameplayController.GAMEPLAY_CONFIG;
			GameplayInfo gameplay = ScriptableObject.CreateInstance<GameplayInfo>();
			// No speed of its own: the time scale stays as it is.
			gameplay.gameSpeed = 0f;
			GameplayController.GAMEPLAY_CONFIG = gameplay;

			// Registers a builder that runs when the scene loads. It creates a disabled EntryPoint
			// and an input manager on one object.
			SceneManager.RegisterSceneContent("ReplayTestsEntry", scene =>
			{
				_entry = new GameObject("EntryPoint");
				_entry.AddComponent<EntryPoint>().enabled = false;
				_entry.AddComponent<RewiredInputManager>();
			});
			SceneManager.LoadScene("ReplayTestsEntry", LoadSceneMode.Additive);
			// One engine step lets the additive load complete, which runs the builder and sets
			// _entry before anything uses it.
			EngineLoop.Step();

			_camera = new GameObject("Main Camera");
			_camera.tag = "MainCamera";
			_camera.AddComponent<Camera>();
			_gameplay = new GameObject("GameplayController");
			_gameplay.AddComponent<GameplayController>();
			_online = World.Make<OnlineHelper>("OnlineHelper");
			// Clears replays left by earlier runs so each test's Assert.Single sees only its own
			// save. A null listing is treated as no files.
			foreach (string file in StorageHelper.GetFilesInFolder(MatchReplay.REPLAY_FOLDER) ?? new string[0])
			{
				File.Delete(file);
			}
		}

		/// <summary>
		/// Lists the folder again on every read, so it reflects saves made since the last call. A
		/// null listing becomes an empty array.
		/// </summary>
		public string[] SavedReplays
		{
			get { return StorageHelper.GetFilesInFolder(MatchReplay.REPLAY_FOLDER) ?? new string[0]; }
		}

		/// <summary>
		/// Objects are destroyed before the scene is unloaded, and the step lets the unload finish.
		/// The configs are restored next, and the world is disposed last.
		/// </summary>
		public void Dispose()
		{
			UnityEngine.Object.DestroyImmediate(_gameplay);
			UnityEngine.Object.DestroyImmediate(_camera);
			UnityEngine.Object.DestroyImmediate(_entry);
			SceneManager.UnloadSceneAsync("ReplayTestsEntry");
			EngineLoop.Step();
			EntryPoint.GLOBAL_CONFIG = _oldGlobal;
			GameplayController.GAMEPLAY_CONFIG = _oldGameplay;
			World.Dispose();
		}
	}

	/// <summary>
	/// The two players use indices 0 and 2, not 0 and 1, so every lookup in the tests goes by
	/// player index rather than by position.
	/// </summary>
	private static MatchReplay NewRecording(int rounds = 1)
	{
		// As GameplayController.InitialStart makes it.
		MatchReplayData data = new MatchReplayData
		{
			gameType = 0,
			gameModeSettings = new SyncedGameModeSettings { gameMode = (byte)GameMode.Stock, stockCount = 3, gameTimeSeconds = 420 },
			level = "Stage - Jungle",
			version = EntryPoint.PRELOADED_CONFIG.version,
		};
		MatchReplay replay = new MatchReplay(data, rounds);
		replay.AddPlayer(new MatchReplayPlayer { index = 0, characterId = "hawk", playerName = "One" });
		replay.AddPlayer(new MatchReplayPlayer { index = 2, characterId = "cat", playerName = "Two", teamIndex = 1 });
		return replay;
	}

	/// <summary>
	/// The tests compare these arrays with Assert.Equal, which checks them slot by slot, so the
	/// slot order here must match what playback returns.
	/// </summary>
	private static InputEvents[] Frame(float horizontal, bool buttonA, bool jump)
	{
		// One slot per character input reference: two axes, then the buttons.
		return new[] { new InputEvents(InputType.HorizontalAxis, horizontal), new InputEvents(InputType.VerticalAxis, 0f), new InputEvents(buttonA), new InputEvents(jump) };
	}

	[Fact]
	public void ARecordedMatchIsSavedAndItsMetadataAndInputsReadBack()
	{
		using (MatchWorld match = new MatchWorld())
		{
			MatchReplay replay = NewRecording();
			// Player 0's horizontal axis is -0.5 on even frames and 1 on odd ones, with ButtonA
			// only at frame 10. Player 2 jumps only at frame 20. Positions are (frame, 1.5) and
			// (-frame, 0), so frame 7 gives player 2 (-7, 0).
			for (int frame = 0; frame < 30; frame++)
			{
				replay.AddPlayerInputsAndPosition(0, Frame(frame % 2 == 0 ? -0.5f : 1f, frame == 10, false), new Vector2(frame, 1.5f));
				replay.AddPlayerInputsAndPosition(2, Frame(0f, false, frame == 20), new Vector2(-frame, 0f));
				replay.AfterAllInputsAddedForCurrentFrame();
			}
			// Records player 2 switching to another character and colour at frame 12, for playback
			// to return by player and frame.
			replay.SetPlayerDataChange(new MatchReplayPlayerDataChange { frame = 12, playerIndex = 2, characterChanged = true, characterId = "frog", colorIndex = 3 });
			// As FinishEndGame ends a match: saved on the storage thread.
			replay.OnGameplayFinished();
			replay.FinishRound();
			// Save returns null on success and an error text on failure, as the uneven recording
			// below shows.
			Assert.Null(replay.Save());
			replay.Dispose();
			match.World.WaitForWrites();

			string file = Assert.Single(match.SavedReplays);
			// The file name begins with the version with dots replaced by underscores and then a
			// space, while the metadata keeps the dotted form.
			Assert.StartsWith("1_1_0 ", Path.GetFileName(file));

			// The replays list reads the metadata only.
			MatchReplay listed = new MatchReplay(file, true);
			Assert.Equal("1.1.0", listed.MatchReplayMeta.version);
			Assert.Equal("Stage - Jungle", listed.MatchReplayMeta.level);
			Assert.Equal(30, listed.MatchReplayMeta.framesCount);
			Assert.True(listed.MatchReplayMeta.gameFinished);
			Assert.Equal(3, listed.MatchReplayMeta.gameModeSettings.stockCount);
			Assert.Equal(new[] { "hawk", "cat" }, listed.MatchReplayPlayers.Select(p => p.characterId));
			Assert.Equal(1, listed.GetPlayer(2).teamIndex);

			// Playing it back reads everything.
			MatchReplay played = new MatchReplay(file, false);
			Assert.Equal(Frame(-0.5f, false, false), played.GetFrameInputsForPlayer(0, 0));
			Assert.Equal(Frame(-0.5f, true, false), played.GetFrameInputsForPlayer(0, 10));
			// Frame 29 is odd, so the axis reads 1.
			Assert.Equal(Frame(1f, false, false), played.GetFrameInputsForPlayer(0, 29));
			Assert.Equal(Frame(0f, false, true), played.GetFrameInputsForPlayer(2, 20));
			// Only frames 0 to 29 were recorded, so asking for frame 30 returns null.
			Assert.Null(played.GetFrameInputsForPlayer(2, 30));
			Assert.Equal(new Vector2(-7f, 0f), played.GetFramePositionForPlayer(2, 7));
			Assert.Equal(new Vector2(29f, 1.5f), played.GetFramePositionForPlayer(0, 29));
			MatchReplayPlayerDataChange change = played.GetPlayerDataChange(2, 12);
			Assert.Equal("frog", change.characterId);
			Assert.Equal(3, change.colorIndex);
		}
	}

	[Fact]
	public void RoundsStartWhereTheLastEndedAndUnevenRecordingsAreNotSaved()
	{
		using (MatchWorld match = new MatchWorld())
		{
			MatchReplay replay = NewRecording(2);
			for (int frame = 0; frame < 5; frame++)
			{
				// The first round runs 5 frames with ButtonA pressed only at frame 4. The second
				// runs 3 frames with a jump at its frame 0 and positions (0, frame).
				replay.AddPlayerInputsAndPosition(0, Frame(0f, frame == 4, false), Vector2.zero);
				replay.AddPlayerInputsAndPosition(2, Frame(0f, false, false), Vector2.zero);
			}
			replay.FinishRound();
			for (int frame = 0; frame < 3; frame++)
			{
				replay.AddPlayerInputsAndPosition(0, Frame(0f, false, frame == 0), new Vector2(0f, frame));
				replay.AddPlayerInputsAndPosition(2, Frame(0f, false, false), Vector2.zero);
			}
			replay.FinishRound();
			// No WaitForWrites follows this call, yet the file is listed straight away.
			Assert.Null(replay.Save(true));

			MatchReplay played = new MatchReplay(Assert.Single(match.SavedReplays), false);
			Assert.Equal(2, played.MatchReplayMeta.rounds.Length);
			// The second round starts at match frame 5 because the first round holds 5 frames.
			Assert.Equal(5, played.MatchReplayMeta.rounds[1].startFrame);
			Assert.Equal(3, played.MatchReplayMeta.rounds[1].framesCount);
			// After NextRound, frame numbers count from the start of the second round.
			played.NextRound();
			// Frame 0 of the second round is frame 5 of the match.
			Assert.Equal(Frame(0f, false, true), played.GetFrameInputsForPlayer(0, 0));
			// With a third argument of 0, the read lands on the first round's frame 4, where
			// ButtonA was pressed.
			Assert.Equal(Frame(0f, true, false), played.GetFrameInputsForPlayer(0, 4, 0));
			Assert.Equal(new Vector2(0f, 2f), played.GetFramePositionForPlayer(0, 2));

			// A player a frame behind: nothing is written.
			MatchReplay uneven = NewRecording();
			// Player 0 gets two frames and player 2 only one, so the per-player counts differ when
			// the replay is saved.
			uneven.AddPlayerInputsAndPosition(0, Frame(0f, false, false), Vector2.zero);
			uneven.AddPlayerInputsAndPosition(0, Frame(0f, false, false), Vector2.zero);
			uneven.AddPlayerInputsAndPosition(2, Frame(0f, false, false), Vector2.zero);
			uneven.FinishRound();
			Assert.Equal("Error saving replay!", uneven.Save(true));
			// The one file is still the two-round save, so the failed save left nothing behind.
			Assert.Single(match.SavedReplays);
		}
	}

	[Fact]
	public void ReplayFilesBreakingTheFormatsLimitsAreRefused()
	{
		using (MatchWorld match = new MatchWorld())
		{
			// More rounds than a replay may hold.
			MatchReplay tooManyRounds = NewRecording(21);
			tooManyRounds.AddPlayerInputsAndPosition(0, Frame(0f, false, false), Vector2.zero);
			tooManyRounds.AddPlayerInputsAndPosition(2, Frame(0f, false, false), Vector2.zero);
			Assert.Null(tooManyRounds.Save(true));
			string file = Assert.Single(match.SavedReplays);
			Assert.ThrowsAny<Exception>(() => new MatchReplay(file, true));
			// Removed so that the next Assert.Single sees only the following save.
			File.Delete(file);

			MatchReplay replay = NewRecording();
			replay.AddPlayerInputsAndPosition(0, Frame(0f, false, false), Vector2.zero);
			replay.AddPlayerInputsAndPosition(2, Frame(0f, false, false), Vector2.zero);
			replay.Save(true);
			file = Assert.Single(match.SavedReplays);
			byte[] good = File.ReadAllBytes(file);
			// A full read of the untouched bytes succeeds, so the failures below come only from
			// the edits.
			new MatchReplay(file, false);

			// A header longer than the read buffer.
			byte[] bad = (byte[])good.Clone();
			// Overwrites the leading value, the header length, with 5000.
			BinarySerializable.Write(5000, bad, 0);
			File.WriteAllBytes(file, bad);
			Assert.Throws<IndexOutOfRangeException>(() => new MatchReplay(file, true));

			// Frame data cut short.
			File.WriteAllBytes(file, good.Take(good.Length - 10).ToArray());
			Assert.Throws<ApplicationException>(() => new MatchReplay(file, false));
		}
	}
}
