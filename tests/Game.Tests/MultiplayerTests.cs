using System;
using System.Diagnostics;
using Brawlout.Multiplayer;
using Rewired;
using Steamworks;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class LockstepMessageTests
{
	private readonly byte[] _packet = new byte[1024];

	private static T Receive<T>(byte[] packet, int written) where T : BinarySerializable, new()
	{
		T message = new T();
		Assert.Equal(written, message.ReadFromBuffer(packet, 1));
		return message;
	}

	[Fact]
	public void LobbyAndStageSelectStatesReachTheOtherPeerWhole()
	{
		ServerLobbyState lobby = new ServerLobbyState();
		lobby.playerIndex = 1;
		lobby.players = new[]
		{
			new ClientLobbyState { status = PlayerLobbyStatus.CharacterSelectReady, teamIndex = 1, playerId = 76561197960265729UL, playerName = "Ana", isLeader = true, tauntEmojiU = 2001 },
			null,
		};
		lobby.gameModeSettings = new SyncedGameModeSettings { gameMode = 2, gameTimeSeconds = 180, stockCount = 3, isCompetitive = true, partyModes = new[] { PartyGameMode.Plague } };
		int written = lobby.WriteToBuffer(_packet, 1);

		ServerLobbyState got = Receive<ServerLobbyState>(_packet, written);
		Assert.Equal(1, got.playerIndex);
		Assert.Equal(2, got.players.Length);
		Assert.Null(got.players[1]);
		Assert.Equal(PlayerLobbyStatus.CharacterSelectReady, got.players[0].status);
		Assert.Equal(76561197960265729UL, got.players[0].playerId);
		Assert.Equal("Ana", got.players[0].playerName);
		Assert.True(got.players[0].isLeader);
		Assert.Equal(2001, got.players[0].tauntEmojiU);
		Assert.Equal(180, got.gameModeSettings.gameTimeSeconds);
		Assert.True(got.gameModeSettings.isCompetitive);
		Assert.Equal(new[] { PartyGameMode.Plague }, got.gameModeSettings.partyModes);

		ServerGoToStageSelectMessage go = new ServerGoToStageSelectMessage();
		go.players = new[]
		{
			new FullClientPlayerData
			{
				playerData = new PlayerData { characterId = "frog", characterLevel = 4, gearId = 7, colorIndex = 2 },
				playerEquippedItems = new PlayerEquippedItems { masteryTitleCharacterId = "frog", effectKO = 2002 },
				usingJoystick = true,
				teamIndex = 1,
			},
		};
		written = go.WriteToBuffer(_packet, 1);

		FullClientPlayerData player = Receive<ServerGoToStageSelectMessage>(_packet, written).players[0];
		Assert.Equal("frog", player.playerData.characterId);
		Assert.Equal(4, player.playerData.characterLevel);
		Assert.Equal(2, player.playerData.colorIndex);
		Assert.Equal(2002, player.playerEquippedItems.effectKO);
		Assert.True(player.usingJoystick);
		Assert.Equal(1, player.teamIndex);
	}

	[Fact]
	public void StageChoiceLoadAndStartMessagesKeepTheirFields()
	{
		ServerStageState stage = new ServerStageState { players = new[] { new ClientStageState { level = "Stage - Jungle" }, new ClientStageState() } };
		int written = stage.WriteToBuffer(_packet, 1);
		ServerStageState gotStage = Receive<ServerStageState>(_packet, written);
		Assert.Equal("Stage - Jungle", gotStage.players[0].level);
		Assert.Null(gotStage.players[1].level);

		written = new LoadGameplayMessage { level = "Stage - Jungle", inputLag = 5 }.WriteToBuffer(_packet, 1);
		LoadGameplayMessage load = Receive<LoadGameplayMessage>(_packet, written);
		Assert.Equal("Stage - Jungle", load.level);
		Assert.Equal(5, load.inputLag);

		StartPlayingMessage start = new StartPlayingMessage { delaySeconds = 0.25f, matchId = "m-42" };
		start.syncedRandoms = new SyncedRandoms { randomAnimationClip = new[] { 3, 1 }, genericRandoms = new[] { 0.5f } };
		written = start.WriteToBuffer(_packet, 1);
		StartPlayingMessage got = Receive<StartPlayingMessage>(_packet, written);
		Assert.Equal(0.25f, got.delaySeconds);
		Assert.Equal("m-42", got.matchId);
		Assert.Equal(new[] { 3, 1 }, got.syncedRandoms.randomAnimationClip);
		Assert.Equal(new[] { 0.5f }, got.syncedRandoms.genericRandoms);

		// A start without synced randoms arrives without them.
		written = new StartPlayingMessage { matchId = "m-43" }.WriteToBuffer(_packet, 1);
		Assert.Null(Receive<StartPlayingMessage>(_packet, written).syncedRandoms);
	}

	[Fact]
	public void OversizedListsAndNamesFromAPeerAreRefused()
	{
		ServerStageState crowd = new ServerStageState { players = new ClientStageState[21] };
		for (int i = 0; i < crowd.players.Length; i++)
		{
			crowd.players[i] = new ClientStageState { level = "Stage" };
		}
		crowd.WriteToBuffer(_packet, 1);
		Assert.ThrowsAny<Exception>(() => new ServerStageState().ReadFromBuffer(_packet, 1));

		new ClientLobbyState { playerName = new string('x', 101) }.WriteToBuffer(_packet, 1);
		Assert.ThrowsAny<Exception>(() => new ClientLobbyState().ReadFromBuffer(_packet, 1));

		// A message cut short does not read past what arrived.
		int written = new LoadGameplayMessage { level = "Stage - Jungle", inputLag = 5 }.WriteToBuffer(_packet, 1);
		byte[] cut = new byte[written];
		Array.Copy(_packet, cut, written);
		Assert.ThrowsAny<Exception>(() => new LoadGameplayMessage().ReadFromBuffer(cut, 1));
	}

	[Fact]
	public void FrameInputsCarryBothAxesAndTheButtonsInOrder()
	{
		RewiredInputReference[] references =
		{
			new RewiredInputReference(new InputAction { name = "Horizontal" }, InputActionType.Axis),
			new RewiredInputReference(new InputAction { name = "Vertical" }, InputActionType.Axis),
			new RewiredInputReference(new InputAction { name = "Attack" }, InputActionType.Button),
			new RewiredInputReference(new InputAction { name = "Jump" }, InputActionType.Button),
		};
		InputEvents[] sent =
		{
			new InputEvents(InputType.HorizontalAxis, -0.41f),
			new InputEvents(InputType.VerticalAxis, 1f),
			new InputEvents(false),
			new InputEvents(true),
		};

		NordevexTools.PlayerInputsToBytes(sent, _packet, 6);
		InputEvents[] got = NordevexTools.PlayerInputsFromBytes(references, _packet, 6);

		Assert.Equal(InputType.HorizontalAxis, got[0].inputType);
		Assert.Equal(sent[0].axis, got[0].axis, 4);
		Assert.Equal(1f, got[1].axis, 4);
		Assert.False(got[2].button);
		Assert.True(got[3].button);
	}
}

public class LobbySlotTests : IDisposable
{
	private readonly MatchWorld _world = new MatchWorld();

	public void Dispose()
	{
		_world.Dispose();
	}

	[Fact]
	public void EmptySlotsAreOutOfTheLobbySoTheOthersCanStartAndComeBackToIt()
	{
		MenuSelections menu = _world.Menu;
		PlayerSetup human = menu.GetPlayerSetup(0);
		PlayerSetup cpu = menu.GetPlayerSetup(2);
		human.LobbyStatus = PlayerLobbyStatus.SelectingCharacter;
		cpu.ControlledBy = CharacterControllerType.AI;
		cpu.LobbyStatus = PlayerLobbyStatus.SelectingCharacter;
		Assert.False(menu.GetAllPlayersCharacterReady());

		// A CPU counts as ready; the six slots nobody joined are not waited for.
		human.LobbyStatus = PlayerLobbyStatus.CharacterSelectReady;
		Assert.True(menu.GetAllPlayersCharacterReady());

		// A team match needs two teams among those playing; the empty slot between them, left on the
		// other team, does not count.
		menu.Teams = true;
		menu.GetPlayerSetup(1).TeamIndex = 1;
		Assert.False(menu.GetAllPlayersCharacterReady());
		cpu.TeamIndex = 1;
		Assert.True(menu.GetAllPlayersCharacterReady());

		// After the match the lobby is kept once everyone who played reached the results.
		Assert.False(menu.AllPlayersInMatchResult());
		menu.ResetLobbyStatusAndInputs(PlayerLobbyStatus.MatchResults, false);
		Assert.True(menu.AllPlayersInMatchResult());
	}
}

/// <summary>
/// One game's Steam, main player and session for all of the matchmaking tests: a destroyed session's
/// Steam callbacks stay registered (it unregisters them only when quitting inside a session), so
/// the session lives as long as this class runs.
/// </summary>
public sealed class SessionWorld : IDisposable
{
	private readonly StoreWorld _world = new StoreWorld();
	private readonly GameObject _steam;
	private readonly GameObject _online;

	public SessionWorld()
	{
		EntryPoint.PRELOADED_CONFIG = ScriptableObject.CreateInstance<PreloadedConfig>();
		_steam = StoreWorld.StartSteam();

		PlayerSetup main = MenuSelections.Instance.MainPlayerSetup;
		main.OnlinePlayerID = SteamUser.GetSteamID().m_SteamID;
		main.GameSettings = new GameSettings(main.platformData);
		main.GameSettings.GameplaySettings.matchmakingRegion = (int)MatchmakingRegion.Europe;

		// What the boot does once the main player is known.
		StoreWorld.DestroyAll(typeof(MultiplayerSession), typeof(MultiplayerTransport), typeof(Matchmaking));
		_online = new GameObject("Online");
		_online.AddComponent<SteamMultiplayerTransport>().Initialize();
		_online.AddComponent<SteamMultiplayerSession>().Initialize();
		MultiplayerSession.Instance.Reinitialize();
		_online.AddComponent<Matchmaking>();
	}

	public void Dispose()
	{
		Object.DestroyImmediate(_online);
		Object.DestroyImmediate(_steam);
		EntryPoint.PRELOADED_CONFIG = null;
		_world.Dispose();
	}
}

public class MatchmakingSessionTests : IClassFixture<SessionWorld>, IDisposable
{
	public MatchmakingSessionTests(SessionWorld world)
	{
	}

	public void Dispose()
	{
		Matchmaking.Instance.StopMatchmaking();
		MultiplayerSession.Instance.Reinitialize();
		RunUntil(() => MultiplayerSession.Instance.State == SessionState.Initialized);
	}

	private static bool RunUntil(Func<bool> done)
	{
		Stopwatch watch = Stopwatch.StartNew();
		while (!done() && watch.ElapsedMilliseconds < 20000)
		{
			EngineLoop.Step();
			System.Threading.Thread.Sleep(1);
		}
		return done();
	}

	[Fact]
	public void QuickMatchWithNobodyWaitingHostsAPublicLobby()
	{
		MultiplayerSession session = MultiplayerSession.Instance;
		Assert.Equal(SessionState.Initialized, session.State);

		Matchmaking.Instance.StartMatchmaking(MultiplayerGameType.QuickMatch);
		Assert.True(RunUntil(() => session.State == SessionState.FindingSession));
		// Five to ten empty searches a second apart, then the player hosts.
		Assert.True(RunUntil(() => session.State == SessionState.SessionJoined));

		Assert.True(Matchmaking.Instance.IsMatchmaking);
		Assert.Same(session.LocalStation, session.HostStation);
		CSteamID lobby = new CSteamID(ulong.Parse(session.SessionId));
		Assert.True(lobby.IsLobby());
		Assert.Equal(SteamUser.GetSteamID(), SteamMatchmaking.GetLobbyOwner(lobby));
		Assert.Equal(2, SteamMatchmaking.GetLobbyMemberLimit(lobby));
		Assert.Equal(((int)MultiplayerGameType.QuickMatch).ToString(), SteamMatchmaking.GetLobbyData(lobby, "gameType"));
		Assert.Equal(((int)MatchmakingRegion.Europe).ToString(), SteamMatchmaking.GetLobbyData(lobby, "region"));

		// Cancelling then leaves the lobby, so nobody can join it.
		Matchmaking.Instance.StopMatchmaking();
		Assert.True(RunUntil(() => session.State == SessionState.Initialized));
		Assert.Equal(0, SteamMatchmaking.GetNumLobbyMembers(lobby));
	}

	[Fact]
	public void CancellingWhileStillSearchingStopsTheSearchAndHostsNothing()
	{
		MultiplayerSession session = MultiplayerSession.Instance;
		Matchmaking.Instance.StartMatchmaking(MultiplayerGameType.RankedMatch);
		Assert.True(RunUntil(() => session.State == SessionState.FindingSession));

		Matchmaking.Instance.StopMatchmaking();

		Assert.Equal(SessionState.Initialized, session.State);
		Assert.False(session.IsFindingSession);
		// Well past the last search try: no lobby is hosted.
		EngineLoop.Run(900);
		Assert.Equal(SessionState.Initialized, session.State);
		Assert.Null(session.SessionId);
	}

	[Fact]
	public void LosingTheHostedLobbyEndsTheSearch()
	{
		MultiplayerSession session = MultiplayerSession.Instance;
		Matchmaking.Instance.StartMatchmaking(MultiplayerGameType.QuickMatch);
		Assert.True(RunUntil(() => session.State == SessionState.SessionJoined));

		// What the Steam session does when the connection drops.
		session.Reinitialize(SessionLeftReason.Error, "LOBBY_NO_CONNECTION");

		Assert.True(RunUntil(() => session.State == SessionState.Initialized));
		Assert.False(Matchmaking.Instance.IsMatchmaking);
	}

	[Fact]
	public void ASessionOverEightPlayersOrOutsideInitializedIsRefused()
	{
		MultiplayerSession session = MultiplayerSession.Instance;

		Assert.False(session.CreateSession(SessionVisibility.Private, 9, null));
		Assert.Equal(SessionState.Initialized, session.State);

		Assert.True(session.CreateSession(SessionVisibility.Private, 2, null));
		Assert.Equal(SessionState.CreatingSession, session.State);
		Assert.False(session.CreateSession(SessionVisibility.Private, 2, null));
		Assert.True(RunUntil(() => session.State == SessionState.SessionJoined));
		Assert.Single(session.Stations);
	}
}
