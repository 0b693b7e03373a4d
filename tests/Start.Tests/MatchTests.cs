using System;
using HutongGames.PlayMaker;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Matches started from the started game's main menu as character select leaves them (two players ready with their
/// heroes, the second on the keyboard's second layout or a CPU), loaded through EntryPoint.LoadGamePlay with the
/// match scenes' objects built around the game, and played with key presses through the game's keyboard maps.
/// </summary>
public class MatchTests : IDisposable
{
	// The keyboard keys of the two layouts' maps (Player1: D, A, J, K, L; Player2: right and left arrows, keypad 1).
	internal const int KeyRight = 100, KeyLeft = 97, KeyAttack = 106, KeySpecial = 107, KeyDodge = 108, KeyRight2 = 275, KeyLeft2 = 276, KeyAttack2 = 257;

	public MatchTests()
	{
		StartedGame.EnsureStarted();
		MatchScenes.Register();
		StartedGame.RunUntil(() => !EntryPoint.Instance.IsLoading);
	}

	public void Dispose()
	{
		Rewired.ReInput.controllers.Keyboard.SetElementValue(KeyRight, 0f);
		Rewired.ReInput.controllers.Keyboard.SetElementValue(KeyRight2, 0f);
		if (GameplayController.Instance != null)
		{
			StartedGame.RunUntil(() => !EntryPoint.Instance.IsLoading);
			// Back to the title screen with the main player alone on the keyboard, as the start leaves the game.
			MenuSelections.Instance.ResetLobbyStatusAndInputs(PlayerLobbyStatus.Waiting, true);
			EntryPoint.Instance.LoadMainMenu(false, null, true);
			StartedGame.RunUntil(() => !EntryPoint.Instance.IsLoading && SceneManager.GetSceneAt(0).name == "MainMenu");
		}
		EntryPoint.Instance.ResetAllPlayerSetups(false, false);
	}

	internal static BrawlerCharacterController Controller(int player)
	{
		return GameplayController.Instance.CharacterControllers.Find(c => (int)c.Player.index == player);
	}

	/// <summary>The name of the move the fighter plays, null when it plays none.</summary>
	internal static string MoveName(BrawlerCharacter fighter)
	{
		return fighter.CurrentMove.Move ? fighter.CurrentMove.Move.moveName : null;
	}

	internal static void Frames(int count)
	{
		for (int i = 0; i < count; i++)
		{
			EngineLoop.Step();
		}
	}

	/// <summary>Keys pressed together for the given frames, then let go, with the given frames after.</summary>
	internal static void Press(int frames, int after, params int[] keys)
	{
		foreach (int key in keys)
		{
			Rewired.ReInput.controllers.Keyboard.SetElementValue(key, 1f);
		}
		Frames(frames);
		foreach (int key in keys)
		{
			Rewired.ReInput.controllers.Keyboard.SetElementValue(key, 0f);
		}
		Frames(after);
	}

	internal static void Hold(int key, int frames)
	{
		Rewired.ReInput.controllers.Keyboard.SetElementValue(key, 1f);
		Frames(frames);
		Rewired.ReInput.controllers.Keyboard.SetElementValue(key, 0f);
		Frames(2);
	}

	/// <summary>
	/// Two players ready in the given mode, as character select leaves them (the second a local player, a CPU on the
	/// given level, 0 the first, or another machine's player as an online session sets it up here), then the match
	/// loaded until play begins; hawk against monkey unless other heroes are given.
	/// </summary>
	internal static void StartMatch(GameMode mode, PartyGameMode party, CharacterControllerType second, int cpuLevel = 4, string firstHero = "hawk", string secondHero = "monkey")
	{
		MenuSelections menu = MenuSelections.Instance;
		if (mode == GameMode.Party)
		{
			menu.GameMode = GameMode.Party;
			menu.SetPartyModes(party, 1);
		}
		else
		{
			menu.GameMode = mode;
			menu.StockCount = 1;
		}
		string[] heroes = { firstHero, secondHero };
		for (int i = 0; i < 2; i++)
		{
			PlayerSetup player = menu.GetPlayerSetup(i);
			if (i == 1 && second == CharacterControllerType.Remote)
			{
				// No save data of this machine's, as the session's new connection gets.
				player.Reset();
			}
			else if (player != menu.MainPlayerSetup)
			{
				bool loaded = false;
				player.LoadDataForPlayer(delegate { loaded = true; });
				StartedGame.RunUntil(() => loaded);
			}
			player.CharacterId = heroes[i];
			player.ControlledBy = i == 1 ? second : CharacterControllerType.Player;
			if (player.ControlledBy == CharacterControllerType.AI)
			{
				player.CpuDifficulty = cpuLevel;
			}
			player.LobbyStatus = PlayerLobbyStatus.CharacterSelectReady;
			player.SetPlayerEquippedItemsFromProgress();
		}
		// The players' keyboard layouts as character select gives them (the second player took the second layout), on
		// their default keys.
		JoystickMapper.Instance.AssignKeyboardToPlayer(menu.GetPlayerSetup(0).RewiredPlayer, true);
		if (second != CharacterControllerType.AI)
		{
			JoystickMapper.Instance.AssignKeyboardToPlayer(menu.GetPlayerSetup(1).RewiredPlayer, false);
		}
		JoystickMapper.Instance.RevertToDefaultKeyboardMaps();
		EntryPoint.Instance.LoadGamePlay();
		StartedGame.RunUntil(() => GameplayController.Instance != null && GameplayController.Instance.State == GameplayState.Playing && !GameplayController.GAMEPLAY_CONFIG.lockMovements);
	}

	[Theory]
	[InlineData(CharacterControllerType.Player)]
	[InlineData(CharacterControllerType.Remote)]
	public void AStockMatchGoesFromKeyPressesToAKnockOutAndPlacements(CharacterControllerType second)
	{
		StartMatch(GameMode.Stock, PartyGameMode.NONE, second);
		BrawlerCharacter hawk = Controller(0).Character;
		BrawlerCharacter monkey = Controller(1).Character;
		Assert.IsType<HawkCharacter>(hawk);
		// Both stand on the stage's ground, found by the movement's rays.
		Assert.True(hawk.Movement.State.IsGrounded);
		Assert.Equal(0f, hawk.transform.position.y, 2);
		Assert.Equal(0f, monkey.transform.position.y, 2);

		// The first player walks up to the second and jabs.
		float start = hawk.transform.position.x;
		Rewired.ReInput.controllers.Keyboard.SetElementValue(KeyRight, 1f);
		StartedGame.RunUntil(() => monkey.transform.position.x - hawk.transform.position.x < 1.1f);
		Rewired.ReInput.controllers.Keyboard.SetElementValue(KeyRight, 0f);
		Assert.True(hawk.transform.position.x > start + 0.5f);
		Frames(30);
		float hit = monkey.transform.position.x;
		Hold(KeyAttack, 4);
		StartedGame.RunUntil(() => Controller(1).Damage > 0);
		// The jab's base damage, and knockback that carries the victim away in its direction.
		Assert.Equal(6, Controller(1).Damage);
		StartedGame.RunUntil(() => Controller(1).StunTime <= 0f && monkey.Movement.State.IsGrounded);
		Assert.True(monkey.transform.position.x > hit + 0.2f);

		// The second player walks off the right edge: the fall ends in the blast zone and takes the only stock.
		Rewired.ReInput.controllers.Keyboard.SetElementValue(KeyRight2, 1f);
		StartedGame.RunUntil(() => GameModeHandler.Instance.GameplayEnded);
		Rewired.ReInput.controllers.Keyboard.SetElementValue(KeyRight2, 0f);
		Assert.Equal(0, Controller(1).Lives);
		StartedGame.RunUntil(() => UIManager.Instance.uiWinScreen.IsVisible());
		Assert.Equal(1, Controller(0).statistics.playerStats.placement);
		Assert.Equal(2, Controller(1).statistics.playerStats.placement);
	}

	[Theory]
	[InlineData(4)]
	[InlineData(8)]
	public void ACpuOpponentTurnsWalksUpToTheHumanAndHitsWithItsAI(int level)
	{
		StartMatch(GameMode.Stock, PartyGameMode.NONE, CharacterControllerType.AI, level);
		Assert.IsType<AIController>(Controller(1));
		BrawlerCharacter cpu = Controller(1).Character;
		BrawlerCharacter human = Controller(0).Character;
		// The human walks away to the left, about 5 units off, and stands; the CPU, which starts facing right, turns
		// to them, closes in and lands an attack from within its reach, on level 5 (Balanced) as on level 9
		// (Aggressive, which weighs its attacks most against walking).
		float start = cpu.transform.position.x;
		Hold(KeyLeft, 50);
		int frame = Time.frameCount;
		StartedGame.RunUntil(() => Controller(0).Damage > 0);
		Assert.True(Time.frameCount - frame < 900);
		Assert.False(cpu.IsFacingRight);
		Assert.True(start - cpu.transform.position.x > 3f);
		Assert.True(cpu.transform.position.x - human.transform.position.x < 1.6f);
	}

	[Theory]
	[InlineData(PartyGameMode.SuddenDeath, typeof(SuddenDeathGameMode))]
	[InlineData(PartyGameMode.SecretMove, typeof(SecretMoveGameMode))]
	[InlineData(PartyGameMode.Plague, typeof(PlagueGameMode))]
	[InlineData(PartyGameMode.GoldenBelt, typeof(GoldenBeltGameMode))]
	[InlineData(PartyGameMode.CoinCollect, typeof(CoinCollectorGameMode))]
	[InlineData(PartyGameMode.DetonationZone, typeof(DetonationZoneGameMode))]
	public void EachPartyModeStartsFromItsBundleAndEndsWithTheWinScreen(PartyGameMode party, Type mode)
	{
		StartMatch(GameMode.Party, party, CharacterControllerType.AI);
		Assert.IsType(mode, GameModeHandler.Instance.GM);
		Assert.Equal(2, GameplayController.Instance.CharacterControllers.Count);
		// The round's time passes at once, as a replay skips ahead.
		GameplayController.Instance.SkipToGameplayFrame(MenuSelections.Instance.GameTimeSeconds * 60 + 600);
		StartedGame.RunUntil(() => GameModeHandler.Instance.GameplayEnded && UIManager.Instance.uiWinScreen.IsVisible());
	}

	[Fact]
	public void TheGoldenBeltFallsToTheStageIsTakenAndKnockedOffByAHitAndTheTopScorerWins()
	{
		StartMatch(GameMode.Party, PartyGameMode.GoldenBelt, CharacterControllerType.AI);
		// The belt drops from the level's meteor spawn point onto the stage, where the CPU, which heads for it, stays
		// near it until it is theirs.
		CaptureFlag belt = UnityEngine.Object.FindObjectOfType<CaptureFlag>();
		Assert.True(belt.transform.position.y > 10f);
		StartedGame.RunUntil(() => !belt.InAir);
		Assert.Equal(0f, belt.transform.position.y, 1);
		StartedGame.RunUntil(() => belt.Target != null);
		Assert.Same(Controller(1).Character, belt.Target);
		Assert.True(Controller(1).statistics.playerStats.gameScore >= 10);

		// Once the holder's first two seconds are past (the belt counts them on input frames, every other frame), the
		// human walks up to the CPU and jabs: the hit knocks the belt off.
		Frames(300);
		BrawlerCharacter human = Controller(0).Character;
		for (int tries = 0; tries < 20 && Controller(1).Damage == 0; tries++)
		{
			int toward = belt.Target.transform.position.x > human.transform.position.x ? KeyRight : KeyLeft;
			// Held a few frames at least, so that the human turns to the CPU.
			Rewired.ReInput.controllers.Keyboard.SetElementValue(toward, 1f);
			Frames(4);
			StartedGame.RunUntil(() => Mathf.Abs(belt.Target.transform.position.x - human.transform.position.x) < 1.1f);
			Rewired.ReInput.controllers.Keyboard.SetElementValue(toward, 0f);
			Hold(KeyAttack, 4);
			Frames(10);
		}
		Assert.True(Controller(1).Damage > 0);
		Assert.Null(belt.Target);
		GameplayController.Instance.SkipToGameplayFrame(MenuSelections.Instance.GameTimeSeconds * 60 + 600);
		StartedGame.RunUntil(() => GameModeHandler.Instance.GameplayEnded && UIManager.Instance.uiWinScreen.IsVisible());
		int leader = Controller(0).statistics.playerStats.gameScore > Controller(1).statistics.playerStats.gameScore ? 0 : 1;
		Assert.Equal(1, Controller(leader).statistics.playerStats.placement);
	}

	[Fact]
	public void TheTutorialsMoveSequenceAndEvadeLessonsFinishFromKeyPresses()
	{
		StartMatch(GameMode.Practice, PartyGameMode.NONE, CharacterControllerType.Player);
		BrawlerCharacterController player = Controller(0);
		BrawlerCharacter opponent = Controller(1).Character;
		MoveSetData moves = player.Character.CharacterInfo.moveSet;
		// The two lessons as the tutorial's FSM (its bundle is editor content, not in this repo) runs them on the
		// practice stage: the ground string jab, side attack, neutral special (retried when it breaks), then one evade.
		PlayMakerFSM lessons = new GameObject("Tutorial").AddComponent<PlayMakerFSM>();
		FsmEvent failed = new FsmEvent("FAILED");
		lessons.Fsm.AddState("Sequence", new WaitToPerformMoveSequence { player = new FsmObject { Value = player }, moveSequence = new FsmArray { Values = new object[] { moves.attackMoves[0], moves.attackMoves[1], moves.attackMoves[3] } }, failedEvent = failed })
			.AddTransition(failed, "Sequence").AddTransition(FsmEvent.Finished, "Evade");
		lessons.Fsm.AddState("Evade", new WaitForSuccessfulEvade { controller = new FsmObject { Value = player }, evadeMoves = new FsmArray { Values = new object[] { moves.evadeGround } }, evadeCount = new FsmInt { Value = 1 }, updateTask = new FsmBool() })
			.AddTransition(FsmEvent.Finished, "Done");
		lessons.Fsm.AddState("Done");
		StartedGame.RunUntil(() => player.Character.Movement.State.IsGrounded);
		Frames(30);

		// Each press comes after the hit frames of the move before, in its link: A, then right and A, then B.
		Hold(KeyAttack, 2);
		Frames(16);
		Rewired.ReInput.controllers.Keyboard.SetElementValue(KeyRight, 1f);
		Hold(KeyAttack, 2);
		Rewired.ReInput.controllers.Keyboard.SetElementValue(KeyRight, 0f);
		Frames(16);
		Hold(KeySpecial, 2);
		StartedGame.RunUntil(() => lessons.Fsm.ActiveState.Name == "Evade");

		// The second player walks up and jabs just after the first dodges, into the evade's invincible frames.
		Rewired.ReInput.controllers.Keyboard.SetElementValue(KeyLeft2, 1f);
		StartedGame.RunUntil(() => opponent.transform.position.x - player.Character.transform.position.x < 1.1f);
		Rewired.ReInput.controllers.Keyboard.SetElementValue(KeyLeft2, 0f);
		Frames(30);
		Hold(KeyDodge, 2);
		Hold(KeyAttack2, 2);
		StartedGame.RunUntil(() => lessons.Fsm.ActiveState.Name == "Done");
		Assert.Equal(0, player.Damage);
	}

	[Fact]
	public void TheTutorialSendsACpuToAPointAndTheLessonFinishesWhenItArrives()
	{
		StartMatch(GameMode.Practice, PartyGameMode.NONE, CharacterControllerType.AI);
		BrawlerCharacterController cpu = Controller(1);
		// Settled on the ground below its start spot, half a unit up, before it is sent off.
		StartedGame.RunUntil(() => cpu.Character.Movement.State.IsGrounded);
		Frames(30);
		// A point on the ground three units to the CPU's right, away from the human: it walks there without turning
		// back to the human (whose fighting range is a unit away), and arrival counts within one navigation cell.
		GameObject point = new GameObject("Point");
		point.transform.position = new Vector3(cpu.Character.transform.position.x + 3f, 0f, 0f);
		PlayMakerFSM lesson = new GameObject("Tutorial").AddComponent<PlayMakerFSM>();
		lesson.Fsm.AddState("Go", new SendAiToCustomPoint { ai = new FsmObject { Value = cpu }, moveToPoint = new FsmGameObject { Value = point }, exitGoToStateOnArrival = new FsmBool { Value = true } })
			.AddTransition(FsmEvent.Finished, "Done");
		lesson.Fsm.AddState("Done");
		int frame = Time.frameCount;
		StartedGame.RunUntil(() => lesson.Fsm.ActiveState != null && lesson.Fsm.ActiveState.Name == "Done" || Time.frameCount - frame > 600);
		Assert.Equal("Done", lesson.Fsm.ActiveState.Name);
		Assert.NotEqual(AIBehavior.ReturnToSpot, ((AIController)cpu).Input.FuzzyAI.CurrentAiBehaviour);
	}
}
