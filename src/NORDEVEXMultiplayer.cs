/*
 * Runs one peer-to-peer multiplayer session as a singleton on each machine, with the local station
 * acting either as host (server) or as client. StartMultiplayer subscribes to session and
 * transport events, and every reliable message then passes through one dispatcher that routes it
 * by its first byte. The session moves from Connecting through Lobby and StageSelect into
 * LoadingGameplay and InGameplay, then MatchResults. Each stage syncs player setups that are
 * shared with MenuSelections. During gameplay a per-player buffer of frame inputs, delayed by
 * INPUT_LAG frames, lets every peer advance the simulation only when all inputs for the current
 * frame have arrived. Stop tears everything down and may reinitialise the session or return to the
 * main menu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Brawlout.Multiplayer;

using BeldeTec.Core;

public class NORDEVEXMultiplayer : Singleton<NORDEVEXMultiplayer>
{
	/// <summary>
	/// Upper bounds for the host's parallel connection arrays and for the player slots scanned in
	/// MenuSelections. INPUTS_BUFFER_SIZE is both the initial list capacity and how many frames
	/// ahead of currentFrame inputs may be queued.
	/// </summary>
	public const int MAX_CONNECTIONS				= 4;
	public const int MAX_PLAYERS					= 4;
	public const int BUFFER_MAX_SIZE				= 1024;
	public const int INPUTS_BUFFER_SIZE				= 600;
	public const int BROADCAST_KEY					= 789635;
	public const int PING_INTERVAL_SECONDS			= 1;
	public const int PING_GREAT_LIMIT				= 100;
	public const int PING_AVERAGE_LIMIT				= 160;
	/// <summary>
	/// Bounds used by SetInputLagByRtt. The value it picks is clamped to INPUT_LAG_MIN + 1 (or + 2
	/// with more than two players) up to INPUT_LAG_MAX - 1.
	/// </summary>
	public const int INPUT_LAG_MIN					= 3;
	public const int INPUT_LAG_MAX					= 8;
	public const float PING_AVG_PERCENT				= 0.67f;
	/// <summary>
	/// Number of frames that local inputs are scheduled ahead of the frame they were read on. The
	/// host sets it to 5 in InitServer and sends it in LoadGameplayMessage; clients copy it in
	/// ReceiveLoadGameplay so both sides use the same delay.
	/// </summary>
	[NonSerialized]	public int INPUT_LAG;

	public event Action<MultiplayerGameState, MultiplayerGameState>	OnGameStateChanged;
	public event Action<int> OnPlayerConnected;
	public event Action<int> OnPlayerDisconnected;
	public event Action OnLoadGameplay;
	public event Action OnGoToStageSelect;
	public event Action OnReceivedStageState;
	public event Action<int, StoreTauntEmoji.EmojiPosition> OnReceivedLobbyTauntEmoji;
	[NonSerialized]	public string	lastError;

	// Read only variables from outside
	public bool						IsStarted       => isStarted; // Multi-game session
	public bool                     IsServer		=> isServer; // Multi-game session - Host
	/// <summary>
	/// Before a session starts there is no remote authority, so the local game is authoritative;
	/// once started, only the host is.
	/// </summary>
	public bool						IsAuthoritive	=> isStarted ? isServer : true;
	public int						PlayerIndex		=> playerIndex; // Multi-game session
	public int						PlayerCount		=> playerCount;
	/// <summary>
	/// Last GameplayState byte the host sent, stored by ReceiveServerGameplayState; it is
	/// meaningful only on clients.
	/// </summary>
	public GameplayState			ServerGameplayState => serverGameplayState; // Client-side
	public MultiplayerGameType		GameType		=> gameType; // Multi-game session
	public MultiplayerGameState		State			=> gameState; // Multi-game session
	public SessionFinishReason		StoppedReason	=> stopReason; // Multi-game session
	public string					MatchId			{ get; private set; }
	/// <summary>
	/// On the host, indexed by connection index (not player slot) by ReceiveClientGameplayState;
	/// StartServerGameplay and AllClientsWantRematch read it to see whether every client has loaded
	/// or wants a rematch.
	/// </summary>
	public GameplayState[]			GameplayStates	=> gameplayStates;
	public int						CurrentFrame	=> currentFrame; // Multi-game session
	public int						ConnectionCount	=> connectionCount; // Multi-game session

	// Multi-game session
	bool isStarted;
	MultiplayerGameType	gameType;
	bool isServer;
	MultiplayerGameState gameState;
	SessionFinishReason stopReason;
	GameplayState serverGameplayState;

	// Multi-game session - Host
	ulong serverConnectionId;
	/// <summary>
	/// Station id of this machine, compared against departing stations in
	/// MultiplayerSession_OnStationLeft to tell our own departure from someone else's.
	/// </summary>
	ulong localConnectionId;
	/// <summary>
	/// Player slot controlled locally; -1 on a client until the first host lobby state assigns one,
	/// always 0 on the host.
	/// </summary>
	int playerIndex;
	int connectionCount;
	/// <summary>
	/// Host-only parallel arrays: connections[i] is a station id and playersIndex[i] is that
	/// station's player slot. Only entries below connectionCount are valid, and RemoveConnection
	/// keeps them packed at the front.
	/// </summary>
	ulong[] connections;
	int[] playersIndex;
	// Multi-game session
	int	playerCount;
	GameplayState[]	gameplayStates;
	int currentFrame;
	/// <summary>
	/// One list per player slot, where element k holds the inputs for frame currentFrame + k.
	/// NextFrame removes element 0, so index 0 always matches currentFrame. Slots for non-playing
	/// players stay null.
	/// </summary>
	List<FrameInputData>[] inputsBuffer;
	/// <summary>
	/// Input layout from character 0, used to deserialize remote inputs into InputEvents arrays of
	/// matching length.
	/// </summary>
	RewiredInputReference[] inputReferences;
	/// <summary>
	/// Shared scratch buffer reused by every hand-built message (gameplay state, frame inputs,
	/// taunt emoji) instead of allocating per send.
	/// </summary>
	byte[] tmpBuffer;

	// Coroutines
	Coroutine sendClientReadyCoroutine;
	/// <summary>
	/// Kept so StartPlaying can cancel the client's wait once the host's StartPlaying message
	/// arrives.
	/// </summary>
	Coroutine waitForServerCoroutine;



	#region MonoBehaviour callbacks

	void Start()
	{
		// Begins idle. Disconnected is also the state Stop returns to.
		gameState = MultiplayerGameState.Disconnected;
		tmpBuffer = new byte[BUFFER_MAX_SIZE];

		// Lets the player loop keep running when the window loses focus, so frames and network
		// traffic keep advancing while another window is active.
		Application.runInBackground = true;

		playerIndex = -1;
	}



	/// <summary>
	/// Flags the active menu controller before Stop runs, because Stop may load the main menu or
	/// open dialogs during teardown.
	/// </summary>
	protected override void OnDestroy()
	{
		if (GameModeHandler.ActiveMenuController)
		{
			GameModeHandler.ActiveMenuController.IsDestroying = true;
		}

		if (isStarted) Stop(SessionFinishReason.LeftLobby);

		base.OnDestroy();
	}

	#endregion



	#region Debug

	/// <summary>
	/// The Conditional attribute removes every call to LOG at compile time unless the
	/// DEBUG_MULTIPLAYER symbol is defined.
	/// </summary>
	[System.Diagnostics.Conditional("DEBUG_MULTIPLAYER")]
	public static void LOG(object message)
	{
		PlatformHelper.LOG("[Multiplayer]: " + message);
	}
	#endregion



	#region Generic methods

	/// <summary>
	/// Fires OnGameStateChanged only on a real change, passing the old and new state. Entering
	/// Lobby makes the local setup the leader exactly when we host. The host also clears every
	/// gameplayStates entry so stale LevelLoaded or WantsRematch values from a previous round
	/// cannot satisfy the next wait. On a client, ReceiveLobbyState assigns playerIndex before
	/// calling this, so GetPlayerSetup receives a valid slot.
	/// </summary>
	public void SetGameState(MultiplayerGameState gameState)
	{
		if (gameState != this.gameState)
		{
			MultiplayerGameState oldGameState = this.gameState;
			this.gameState = gameState;

			if (gameState == MultiplayerGameState.Lobby)
			{
				PlayerSetup player = MenuSelections.Instance.GetPlayerSetup(playerIndex);
				player.IsLeader = isServer;

				if (isServer)
				{
					// We always want to reset server gameplay state when going to Lobby
					for (int i = 0; i < MAX_PLAYERS; i++)
					{
						gameplayStates[i] = GameplayState.Nothing;
					}
				}
			}

			OnGameStateChanged.InvokeSafe(oldGameState, this.gameState);
		}
	}

	/// <summary>
	/// Returns false without side effects when a session is already running, when no session is
	/// joined, when a non-private game does not have exactly two stations, or when there is no host
	/// station. On success it subscribes to session and transport events; Stop removes these
	/// subscriptions. It then starts as server or client depending on whether the host station is
	/// the local one.
	/// </summary>
	public bool StartMultiplayer(MultiplayerGameType gameType)
	{
		if (isStarted) return false;
		lastError = null;
		sendClientReadyCoroutine = null;

		if (MultiplayerSession.Instance.State != SessionState.SessionJoined)
		{
			Debug.LogError("Can't start multiplayer. We're not in a session!");
			return false;
		}

		int playerCount = MultiplayerSession.Instance.Stations.Count;
		if (gameType != MultiplayerGameType.PrivateLobby && playerCount != 2)
		{
			Debug.LogError("Can't start a game with " + playerCount + " players!");
			return false;
		}

		if (MultiplayerSession.Instance.HostStation == null)
		{
			Debug.LogError("Can't start multiplayer! No host found!");
			return false;
		}

		this.gameType = gameType;

		// These subscriptions must exist before StartServer or StartClient, because the client's
		// ClientReady loop expects replies to arrive through these handlers.
		MultiplayerSession.Instance.OnStateChanged += MultiplayerSession_OnStateChanged;
		MultiplayerSession.Instance.OnStationLeft  += MultiplayerSession_OnStationLeft;
		MultiplayerTransport.Instance.OnReceivedMessageReliable	+= MultiplayerTransport_OnReceivedMessageReliable;

		if (MultiplayerSession.Instance.HostStation == MultiplayerSession.Instance.LocalStation)
		{
			StartServer();
		}
		else
		{
			StartClient();
		}

		return true;
	}
	#endregion



	#region Multiplayer transport callbacks
	/// <summary>
	/// Byte 0 of every buffer is the message type, so payloads are read from offset 1. A
	/// deserialization exception in any typed message stops the session with a localized error, and
	/// the handler for that message is not called.
	/// </summary>
	void MultiplayerTransport_OnReceivedMessageReliable(ulong stationId, MultiplayerMessageType msgType, byte[] buffer, int size)
	{
		switch (msgType)
		{
			case MultiplayerMessageType.ClientReady:
			{
				// The host accepts new clients only in Lobby or MatchResults. A ClientReady from a
				// station already in connections is ignored, which makes the client's repeated
				// sends harmless. A stationId of 0 is never added.
				if (gameState == MultiplayerGameState.Lobby || gameState == MultiplayerGameState.MatchResults)
				{
					int connectionIndex = GetConnectionIndex(stationId);

					// Player is not in queue. Check if player is the host ?
					if (connectionIndex == -1 && stationId > 0)
					{
						MultiplayerStation station = MultiplayerSession.Instance.GetStation(stationId);
						if (station != null)
						{
							connectionIndex = AddClientConnection(station);
							if (connectionIndex == -1)
							{
								// Adding fails when every slot or connection is taken; that is
								// treated as fatal for the whole session.
								Debug.LogError("Adding connection failed!");
								lastError = Localization.Get("ERROR_NETWORKING_FATAL");
								Stop(SessionFinishReason.Error);
								return;
							}
						}
					}
				}
				break;
			}
			case MultiplayerMessageType.LobbyState:
			{
				ReceiveLobbyState(stationId, buffer, 1, size - 1);
				break;
			}
			case MultiplayerMessageType.FrameInputs:
			{
				ReceiveFrameInputs(stationId, buffer, 1, size);
				break;
			}
			case MultiplayerMessageType.GameplayState:
			{
				// The same message type carries a client's state to the host and the host's state
				// to clients; the role of this machine decides which it is.
				GameplayState state = (GameplayState)buffer[1];
				if (isServer) ReceiveClientGameplayState(stationId, state);
				else ReceiveServerGameplayState(state);
				break;
			}
			case MultiplayerMessageType.StartPlaying:
			{
				StartPlayingMessage msg = new StartPlayingMessage();
				try
				{
					msg.ReadFromBuffer(buffer, 1);
				}
				catch (Exception e)
				{
					Debug.LogError(e);
					lastError = Localization.Get("ERROR_DESERIALIZING_DATA");
					Stop(SessionFinishReason.Error);
					break;
				}

				StartPlaying(msg);
				break;
			}
			case MultiplayerMessageType.LoadGameplay:
			{
				LoadGameplayMessage msg = new LoadGameplayMessage();
				try
				{
					msg.ReadFromBuffer(buffer, 1);
				}
				catch (Exception e)
				{
					Debug.LogError(e);
					lastError = Localization.Get("ERROR_DESERIALIZING_DATA");
					Stop(SessionFinishReason.Error);
					break;
				}

				ReceiveLoadGameplay(msg);
				break;
			}
			case MultiplayerMessageType.GoToStageSelect:
			{
				ServerGoToStageSelectMessage msg = new ServerGoToStageSelectMessage();
				try
				{
					msg.ReadFromBuffer(buffer, 1);
				}
				catch (Exception e)
				{
					Debug.LogError(e);
					lastError = Localization.Get("ERROR_DESERIALIZING_DATA");
					Stop(SessionFinishReason.Error);
					break;
				}

				ReceiveGoToStage(msg);
				break;
			}
			case MultiplayerMessageType.StageState:
			{
				ReceiveStageState(stationId, buffer, 1, size - 1);
				break;
			}
			case MultiplayerMessageType.TauntEmojiMessage:
			{
				// Byte 1 is the sender's player slot and byte 2 the emoji position, matching the
				// layout in BroadcastLobbyTauntEmoji.
				ReceiveLobbyTauntEmoji(buffer[1], (StoreTauntEmoji.EmojiPosition)buffer[2]);
				break;
			}
		}
	}
	#endregion



	#region Start, Stop
	/// <summary>
	/// The host always takes player slot 0, counts itself as one player with no connection, and
	/// starts with every playersIndex entry set to -1 (no slot).
	/// </summary>
	void InitServer()
	{
		isServer = true;

		lastError = null;

		connectionCount = 0;
		connections = new ulong[MAX_CONNECTIONS];
		serverConnectionId = 0;
		localConnectionId = 0;

		playerIndex = 0;

		playerCount = 1;
		playersIndex = new int[MAX_CONNECTIONS];
		for (int i = 0; i < MAX_CONNECTIONS; i++)
		{
			playersIndex[i] = -1;
		}

		gameplayStates = new GameplayState[4];
		serverGameplayState = GameplayState.Nothing;

		// Default input delay for every match this host starts, unless SetInputLagByRtt changes it
		// before BroadcastLoadGameplay.
		INPUT_LAG = 5;

		stopReason = SessionFinishReason.NoReason;
		MatchId = null;
	}

	/// <summary>
	/// A client owns no connection arrays; it learns playerIndex and playerCount from the host's
	/// lobby state.
	/// </summary>
	void InitClient()
	{
		isServer = false;

		lastError = null;

		playerCount = 0;
		connectionCount = 0;
		playerIndex = -1;
		serverConnectionId = 0;
		localConnectionId = 0;

		stopReason = SessionFinishReason.NoReason;
		serverGameplayState = GameplayState.Nothing;
		MatchId = null;
	}

	/// <summary>
	/// isStarted is set before SetGameState so the Lobby transition and its listeners see a running
	/// session.
	/// </summary>
	void StartServer()
	{
		isStarted = true;

		InitServer();
		localConnectionId = MultiplayerSession.Instance.LocalStation.Id;

		SetGameState(MultiplayerGameState.Lobby);
	}

	void StartClient()
	{
		isStarted = true;

		InitClient();
		localConnectionId = MultiplayerSession.Instance.LocalStation.Id;
		serverConnectionId = MultiplayerSession.Instance.HostStation.Id;

		// The client stays in Connecting until the host's first lobby state arrives and
		// ReceiveLobbyState moves it to Lobby.
		SetGameState(MultiplayerGameState.Connecting);
		sendClientReadyCoroutine = StartCoroutine(SendClientReadyUntilStateChanges());
	}

	/// <summary>
	/// Waits one interval, then resends ClientReady every PING_INTERVAL_SECONDS for as long as the
	/// state remains Connecting. It clears its own handle on exit so Stop does not stop a coroutine
	/// that has already finished.
	/// </summary>
	IEnumerator SendClientReadyUntilStateChanges()
	{
		yield return new WaitForSecondsRealtime(PING_INTERVAL_SECONDS);
		while (gameState == MultiplayerGameState.Connecting)
		{
			MultiplayerTransport.Instance.SendMessageReliable(serverConnectionId, MultiplayerMessageType.ClientReady);
			yield return new WaitForSecondsRealtime(PING_INTERVAL_SECONDS);
		}
		sendClientReadyCoroutine = null;
	}

	/// <summary>
	/// Does nothing if no session is running. The order of steps matters: wasInMenu and
	/// shouldFallbackToMainMenu are computed from the state before teardown,
	/// SetGameState(Disconnected) fires before the event handlers are removed, and the main menu is
	/// loaded last. canLoadMainMenuIfNeeded = false suppresses only the menu load; the dialog
	/// fallback can still run.
	/// </summary>
	public void Stop(SessionFinishReason reason, bool canLoadMainMenuIfNeeded = true)
	{
		if (!isStarted) return;

		if (sendClientReadyCoroutine != null) StopCoroutine(sendClientReadyCoroutine);


		// True when a level is loaded through GameplayController, or when there is no
		// GameplayController but a main menu controller exists.
		bool wasInMenu = GameplayController.Instance && GameplayController.Instance.State == GameplayState.LevelLoaded ||
						!GameplayController.Instance && BaseMenuController<MainMenuController>.Instance;

		stopReason = reason;
		// An end-of-match notification is sent only if the API is available, gameplay is running
		// and has not ended, the reason is not Success, and a match id exists. The error text is
		// attached only for Error.
		if (BeldeTecApi.IsAvailable && GameplayController.Instance && GameModeHandler.Instance &&
			!GameModeHandler.Instance.GameplayEnded && reason != SessionFinishReason.Success && !string.IsNullOrEmpty(MatchId))
		{
			BeldeTecRequest req = new BeldeTecRequest("NotifyEndMatchRequest");
			req.AddString("mId", MatchId).Add("reason", (byte)reason).Add("win", 0);
			if (reason == SessionFinishReason.Error) req.Add("err", lastError);
			req.Send((BeldeTecObject res) => {});
		}

		// Covers a client that fails while still Connecting from the main menu: the error is shown
		// in a dialog there instead of reloading the menu.
		bool shouldFallbackToMainMenu = gameState == MultiplayerGameState.Connecting && reason == SessionFinishReason.Error &&
										!string.IsNullOrEmpty(lastError) && BaseMenuController<MainMenuController>.Instance;

		serverConnectionId = 0;
		localConnectionId = 0;
		isStarted = false;
		isServer = false;

		connectionCount = 0;
		connections = null;
		playersIndex = null;

		gameplayStates = null;
		inputsBuffer = null;

		MultiplayerGameState oldState = gameState;
		SetGameState(MultiplayerGameState.Disconnected);

		MultiplayerTransport.Instance.OnReceivedMessageReliable -= MultiplayerTransport_OnReceivedMessageReliable;
		MultiplayerSession.Instance.OnStationLeft -= MultiplayerSession_OnStationLeft;
		MultiplayerSession.Instance.OnStateChanged -= MultiplayerSession_OnStateChanged;

		bool mayNeedToReinitSession = true;
		// After match results in a quick or ranked match, the host may keep the session alive for
		// a later StartMultiplayer. In that case it sends every station a Kicked leave message and
		// skips reinitialising the session.
		if (oldState == MultiplayerGameState.MatchResults)
		{
			if (gameType == MultiplayerGameType.QuickMatch || gameType == MultiplayerGameType.RankedMatch)
			{
				if (reason == SessionFinishReason.LeftLobby || reason == SessionFinishReason.OpponentLeftLobby)
				{
					if (MultiplayerSession.Instance.PreserveSessionForFindSession &&
						MultiplayerSession.Instance.State == SessionState.SessionJoined &&
						MultiplayerSession.Instance.HostStation == MultiplayerSession.Instance.LocalStation)
					{
						// Since we preserve the session for a future called StartMultiplayer(), we want to close the lobby
						// and send a message to all players to stop the game manually
						MultiplayerTransport.Instance.SendMessageToAllReliable(new LeaveSessionMessage(SessionLeftReason.Kicked));
						mayNeedToReinitSession = false;
					}
				}
			}
		}
		
		// Compares enum order: the session is reinitialised only if it has progressed beyond
		// InitializingSession.
		if (mayNeedToReinitSession && (int)MultiplayerSession.Instance.State > (int)SessionState.InitializingSession)
		{
			MultiplayerSession.Instance.Reinitialize(SessionLeftReason.NoReason);
		}

		if (canLoadMainMenuIfNeeded && wasInMenu)
		{
			string msg = GetMessageByStopReason(reason);
			// If a load is in progress, the main-menu load is queued until it finishes, with the
			// 0.5 delay passed to DoAfterLoading.
			if (EntryPoint.Instance.IsLoading)
			{
				EntryPoint.Instance.DoAfterLoading(() => EntryPoint.Instance.LoadMainMenu(false, msg), 0.5f);
			}
			else
			{
				EntryPoint.Instance.LoadMainMenu(false, msg);
			}
		}
		else if (shouldFallbackToMainMenu)
		{
			BaseMenuController<MainMenuController>.Instance.CloseAllDialogs();
			BaseMenuController<MainMenuController>.Instance.ShowMessageDialog(lastError);
		}
	}
	#endregion



	#region Server - Connections
	/// <summary>
	/// Claims the first PlayerSetup slot that is not playing and appends the connection at index
	/// connectionCount. Nothing changes when the connection already exists, connectionCount has
	/// reached MAX_CONNECTIONS, or playerCount has reached MAX_PLAYERS; both outputs then stay -1.
	/// silent skips the connected event and the lobby broadcast so the caller can fill in the setup
	/// first.
	/// </summary>
	void AddConnection(ulong connectionId, out int newConnectionIndex, out int newPlayerIndex, bool silent = false)
	{
		newConnectionIndex = -1;
		newPlayerIndex = -1;

		if (connectionCount < MAX_CONNECTIONS && GetConnectionIndex(connectionId) == -1 && playerCount < MAX_PLAYERS)
		{
			PlayerSetup player = null;
			for (int i = 0; i < MAX_PLAYERS; i++)
			{
				player = MenuSelections.Instance.GetPlayerSetup(i);
				if (!player.IsPlaying)
				{
					newPlayerIndex = i;

					// Init player before sending them lobby state
					player.Reset();
					player.ControlledBy = CharacterControllerType.Remote;

					break;
				}
			}
	
			if (newPlayerIndex > -1)
			{
				newConnectionIndex = connectionCount;
				connections[newConnectionIndex] = connectionId;
				playersIndex[newConnectionIndex] = newPlayerIndex;
				connectionCount++;
				playerCount++;

				if (player != null) player.LobbyStatus = PlayerLobbyStatus.Connecting;

				if (!silent)
				{
					OnPlayerConnected.InvokeSafe(newPlayerIndex);
					BroadcastLobbyState();
				}
			}
		}
	}

	/// <summary>
	/// Removes the entry and shifts later entries down by one. For example, with connections [A, B,
	/// C] and count 3, removing A gives count 2, then [B, C, C] after the shift and [B, C, 0] after
	/// the cleared tail. The freed slot is reset to a Remote setup.
	/// </summary>
	void RemoveConnection(ulong connectionId, out int oldConnectionIndex, out int oldPlayerIndex, bool silent = false)
	{
		oldConnectionIndex = GetConnectionIndex(connectionId);
		oldPlayerIndex = -1;

		if (oldConnectionIndex > -1)
		{
			oldPlayerIndex = playersIndex[oldConnectionIndex];

			connectionCount--;
			playerCount--;

			for (int i = oldConnectionIndex; i < connectionCount; i++)
			{
				connections[i] = connections[i+1];
				playersIndex[i] = playersIndex[i+1];
			}

			connections[connectionCount] = 0;
			playersIndex[connectionCount] = -1;

			// Reset player settings
			PlayerSetup player = MenuSelections.Instance.GetPlayerSetup(oldPlayerIndex);
			player.Reset();
			player.ControlledBy = CharacterControllerType.Remote;


			if (!silent)
			{
				OnPlayerDisconnected.InvokeSafe(oldPlayerIndex);

				// In quick or ranked games, dropping to one player ends the session. A private
				// lobby stays open for others to join.
				if (gameType == MultiplayerGameType.PrivateLobby || playerCount > 1)
				{
					BroadcastLobbyState();
				}
				else
				{
					// Last player left the lobby. Stop.
					Stop(SessionFinishReason.OpponentLeftLobby);
				}
			}
		}
	}

	/// <summary>
	/// Adds silently, fills the slot's online id and name from the station, and only then raises
	/// OnPlayerConnected and broadcasts. Other clients therefore receive the new player's name in
	/// the same lobby state. Returns -1 when AddConnection failed.
	/// </summary>
	int AddClientConnection(MultiplayerStation station)
	{
		int connectionIndex, playerIndex;
		AddConnection(station.Id, out connectionIndex, out playerIndex, true);

		if (connectionIndex > -1)
		{
			PlayerSetup player = MenuSelections.Instance.GetPlayerSetup(playerIndex);
			player.OnlinePlayerID = station.Id;
			player.PlayerName = station.Name;

			OnPlayerConnected.InvokeSafe(playerIndex);

			// Send to all connections the info about the newly added client
			BroadcastLobbyState();
		}

		return connectionIndex;
	}

	/// <summary>
	/// Linear search over the packed connection arrays by station id. The int overload below
	/// searches by player slot instead, so the type of the argument chooses which array is
	/// searched.
	/// </summary>
	int GetConnectionIndex(ulong connectionId)
	{
		for (int i = 0; i < connectionCount; i++)
		{
			if (connections[i] == connectionId)
			{
				return i;
			}
		}

		return -1;
	}

	int GetConnectionIndex(int playerIndex)
	{
		for (int i = 0; i < connectionCount; i++)
		{
			if (playersIndex[i] == playerIndex)
			{
				return i;
			}
		}

		return -1;
	}
	#endregion



	#region Client - Host : Lobby methods
	// Client
	public void SendClientLobbyState()
	{
		// Sends only while in Lobby. Character data, joystick use and stickUpJump are included
		// only once the player is CharacterSelectReady, so the host copies them only from ready
		// clients.
		if (!isStarted || gameState != MultiplayerGameState.Lobby) return;

		PlayerSetup player = MenuSelections.Instance.GetPlayerSetup(playerIndex);
		FullClientPlayerData msg = new FullClientPlayerData
		{
			status = player.LobbyStatus,
			teamIndex = player.TeamIndex,
			isLeader = player.IsLeader,
			playerEquippedItems = player.GetPlayerEquippedItems()
		};

		if (msg.status == PlayerLobbyStatus.CharacterSelectReady)
		{
			msg.playerData = player.PlayerData;
			msg.usingJoystick = player.IsUsingJoystick();
			msg.stickUpJump = player.stickUpJump;
		}

		MultiplayerTransport.Instance.SendMessageReliable(serverConnectionId, MultiplayerMessageType.LobbyState, msg);
	}

	// Host & Client
	void ReceiveLobbyState(ulong connectionId, byte[] buffer, int idx, int size)
	{
		// Lobby state is accepted in Connecting, Lobby and MatchResults, and rejected once stage
		// selection or gameplay has begun.
		if (!isStarted || gameState == MultiplayerGameState.StageSelect ||
			gameState == MultiplayerGameState.LoadingGameplay || gameState == MultiplayerGameState.InGameplay)
		{
			Debug.LogError("Not allowed to call ReceiveLobbyState!");
			return;
		}

		if (isServer) // Host receives client's lobby state
		{
			try
			{
				// Gather client info
				FullClientPlayerData clientPlayerData = new FullClientPlayerData();
				// Reads from offset 1, just after the type byte.
				clientPlayerData.ReadFromBuffer(buffer, 1);

				// Save info locally
				int connectionIndex = GetConnectionIndex(connectionId);
				if (connectionIndex > -1)
				{
					int playerIndex = playersIndex[connectionIndex];
					PlayerSetup player = MenuSelections.Instance.GetPlayerSetup(playerIndex);
					player.TeamIndex = clientPlayerData.teamIndex;
					if (clientPlayerData.status == PlayerLobbyStatus.CharacterSelectReady)
					{
						player.PlayerData = clientPlayerData.playerData;
						player.UsingJoystick = clientPlayerData.usingJoystick;
						player.stickUpJump = clientPlayerData.stickUpJump;
					}

					// Equipped items are taken only while the slot is still Connecting, which
					// means only from the client's first lobby message.
					if (player.LobbyStatus == PlayerLobbyStatus.Connecting)
					{
						player.SetPlayerEquippedItems(clientPlayerData.playerEquippedItems, false);
					}

					player.LobbyStatus = clientPlayerData.status;
					BroadcastLobbyState(); // Multiplayer sync
				}
			}
			catch (Exception e)
			{
				Debug.LogError(e);
				lastError = Localization.Get("ERROR_DESERIALIZING_DATA");
				Stop(SessionFinishReason.Error);
			}
		}
		else if (connectionId == serverConnectionId) // Client receives host's lobby state
		{
			try
			{
				ServerLobbyState serverLobbyState = new ServerLobbyState();
				serverLobbyState.ReadFromBuffer(buffer, 1);
				MenuSelections.Instance.SetGameModeSettings(serverLobbyState.gameModeSettings, false);

				bool needInit = false;
				// The first host state tells this client its slot. If the local setup was built at
				// a different index, its content is swapped into the assigned slot before the
				// setup is marked as locally controlled.
				if (playerIndex == -1)
				{
					needInit = true;
					playerIndex = serverLobbyState.playerIndex;

					// It's possible that previously created player setup index is not the first one. Fix that
					if (MenuSelections.Instance.MainPlayerSetupIndex != playerIndex)
					{
						MenuSelections.Instance.SwitchPlayerSetupContent(MenuSelections.Instance.MainPlayerSetupIndex, playerIndex);
					}

					// Init player settings
					PlayerSetup player = MenuSelections.Instance.GetPlayerSetup(playerIndex);
					player.UsingJoystick = JoystickMapper.Instance.IsUsingJoystick(player.RewiredPlayer);
					player.ControlledBy = CharacterControllerType.Player;
				}

				// playerCount is recounted from scratch: every slot whose status is not Nothing
				// counts, including our own.
				playerCount = 0;

				for (int i = 0; i < MAX_PLAYERS; i++)
				{
					PlayerSetup playerSetup = MenuSelections.Instance.GetPlayerSetup(i);
					ClientLobbyState playerState = serverLobbyState.players[i];

					if (playerState.status != PlayerLobbyStatus.Nothing)
					{
						if (i != playerIndex) // Don't touch our player setup - it has been already initialized this frame
						{
							playerSetup.ControlledBy	= CharacterControllerType.Remote;
							playerSetup.OnlinePlayerID	= playerState.playerId;
							playerSetup.PlayerName		= playerState.playerName;
							playerSetup.IsLeader		= playerState.isLeader;
							playerSetup.TeamIndex		= playerState.teamIndex;
						}

						playerCount++;
					}

					if (playerState.status != playerSetup.LobbyStatus)
					{
						if (playerState.status == PlayerLobbyStatus.Nothing)
						{
							playerSetup.Reset();
						}
						else
						{
							// Remote equipped items are applied only when a slot goes from Nothing
							// to active, so later lobby updates do not reapply them.
							if (i != playerIndex &&
								playerSetup.LobbyStatus == PlayerLobbyStatus.Nothing &&
								playerState.status != PlayerLobbyStatus.Nothing)
							{
								PlayerEquippedItems peI = new PlayerEquippedItems
								{
									tauntEmojiL = playerState.tauntEmojiL,
									tauntEmojiR = playerState.tauntEmojiR,
									tauntEmojiU = playerState.tauntEmojiU
								};

								playerSetup.SetPlayerEquippedItems(peI, false);
							}

							playerSetup.LobbyStatus = playerState.status;
						}
					}
				}

				// Only the first message moves the client from Connecting to Lobby, which also
				// ends the ClientReady loop.
				if (needInit) SetGameState(MultiplayerGameState.Lobby);
			}
			catch (Exception e)
			{
				Debug.LogError(e);
				lastError = Localization.Get("ERROR_DESERIALIZING_DATA");
				Stop(SessionFinishReason.Error);
			}
		}
	}

	// Server
	public void BroadcastLobbyState()
	{
		// Allowed in Lobby or MatchResults and only on the host. A client calling it stops the
		// session with an error. With fewer than two players there is nobody to send to, and it
		// returns quietly.
		if (!isStarted || (gameState != MultiplayerGameState.Lobby && gameState != MultiplayerGameState.MatchResults))
		{
			Debug.LogError("Not allowed to call BroadcastLobbyState!");
			return;
		}

		if (!isServer)
		{
			Debug.LogError("Can't call BroadcastLobbyState as a client!");
			lastError = Localization.Get("ERROR_SENDING_DATA");
			Stop(SessionFinishReason.Error);
			return;
		}

		if (playerCount < 2) return;

		ClientLobbyState[] clientsState = new ClientLobbyState[MAX_PLAYERS];
		for (int i = 0; i < MAX_PLAYERS; i++)
		{
			PlayerSetup player = MenuSelections.Instance.GetPlayerSetup(i);
			ClientLobbyState clientState = new ClientLobbyState
			{
				teamIndex	= player.TeamIndex,
				status		= player.LobbyStatus,
				playerId	= player.OnlinePlayerID,
				playerName	= player.PlayerName,
				isLeader	= player.IsLeader,
				tauntEmojiL	= (ushort)(player.TauntEmojiL ? player.TauntEmojiL.storeID : 0),
				tauntEmojiU	= (ushort)(player.TauntEmojiU ? player.TauntEmojiU.storeID : 0),
				tauntEmojiR	= (ushort)(player.TauntEmojiR ? player.TauntEmojiR.storeID : 0)
			};

			clientsState[i] = clientState;
		}

		// Every connection receives the same players array, but playerIndex is set to that
		// connection's own slot so each client learns which entry is its own.
		for (int i = 0; i < connectionCount; i++)
		{
			ServerLobbyState serverLobbyState = new ServerLobbyState();
			serverLobbyState.playerIndex = playersIndex[i];
			serverLobbyState.players = clientsState;
			serverLobbyState.gameModeSettings = MenuSelections.Instance.GameModeSettings;

			MultiplayerTransport.Instance.SendMessageReliable(connections[i], MultiplayerMessageType.LobbyState, serverLobbyState);
		}
	}
	#endregion



	#region Host - Clients : Go to stage select
	// Host
	public void BroadcastGoToStageSelect()
	{
		// Host only, and the host must already be in StageSelect. The message carries full setup
		// data for all MAX_PLAYERS slots, including empty ones.
		if (!isStarted || gameState != MultiplayerGameState.StageSelect)
		{
			Debug.LogError("Not allowed to call BroadcastGoToStageSelect!");
			return;
		}

		if (!isServer) // Clients can't start gameplay
		{
			Debug.LogError("Can't call BroadcastGoToStageSelect as a client!");
			lastError = Localization.Get("ERROR_SENDING_DATA");
			Stop(SessionFinishReason.Error);
			return;
		}

		ServerGoToStageSelectMessage msg = new ServerGoToStageSelectMessage
		{
			players = new FullClientPlayerData[MAX_PLAYERS],
			gameModeSettings = MenuSelections.Instance.GameModeSettings,
		};

		for (int i = 0; i < MAX_PLAYERS; i++)
		{
			PlayerSetup player = MenuSelections.Instance.GetPlayerSetup(i);
			msg.players[i] = new FullClientPlayerData
			{
				playerData = player.PlayerData,
				teamIndex = player.TeamIndex,
				status = player.LobbyStatus,
				usingJoystick = player.IsUsingJoystick(),
				stickUpJump = player.stickUpJump,
				isLeader = player.IsLeader,
				playerEquippedItems = player.GetPlayerEquippedItems()
			};
		}

		MultiplayerTransport.Instance.SendMessageReliable(connections, connectionCount, MultiplayerMessageType.GoToStageSelect, msg);
	}

	// Client
	void ReceiveGoToStage(ServerGoToStageSelectMessage msg)
	{
		// The client must still be in Lobby. It overwrites every slot with the host's data, but
		// keeps its own equipped items and skips empty slots.
		if (!isStarted || isServer || gameState != MultiplayerGameState.Lobby)
		{
			Debug.LogError("Not allowed to call ReceiveGoToStage!");
			return;
		}

		MenuSelections.Instance.SetGameModeSettings(msg.gameModeSettings, false);

		for (int i = 0; i < MAX_PLAYERS; i++)
		{
			PlayerSetup player = MenuSelections.Instance.GetPlayerSetup(i);
			player.PlayerData = msg.players[i].playerData;
			player.TeamIndex = msg.players[i].teamIndex;
			player.LobbyStatus = msg.players[i].status;
			player.UsingJoystick = msg.players[i].usingJoystick;
			player.stickUpJump = msg.players[i].stickUpJump;
			player.IsLeader = msg.players[i].isLeader;

			if (player.IsPlaying && i != playerIndex)
			{
				player.SetPlayerEquippedItems(msg.players[i].playerEquippedItems, false);
			}
		}

		OnGoToStageSelect.InvokeSafe();
	}
	#endregion



	#region Host - Clients : Stages
	// Server
	public void BroadcastStageState()
	{
		// Sends only each slot's SelectedLevel to every connection. It is called after every
		// client stage change, so all peers converge on the host's view.
		if (!isStarted || gameState != MultiplayerGameState.StageSelect)
		{
			Debug.LogError("Not allowed to call BroadcastStageState!");
			return;
		}

		if (!isServer)
		{
			Debug.LogError("Can't call BroadcastStageState as a client!");
			lastError = Localization.Get("ERROR_SENDING_DATA");
			Stop(SessionFinishReason.Error);
			return;
		}

		ServerStageState serverStageState = new ServerStageState();
		serverStageState.players = new ClientStageState[MAX_PLAYERS];
		for (int i = 0; i < MAX_PLAYERS; i++)
		{
			PlayerSetup player = MenuSelections.Instance.GetPlayerSetup(i);
			serverStageState.players[i] = new ClientStageState
			{
				level = player.SelectedLevel
			};
		}

		MultiplayerTransport.Instance.SendMessageReliable(connections, connectionCount, MultiplayerMessageType.StageState, serverStageState);
	}

	// Client
	public void SendClientStageState()
	{
		if (!isStarted || gameState != MultiplayerGameState.StageSelect)
		{
			Debug.LogError("Not allowed to call SendClientStageState!");
			return;
		}

		PlayerSetup player = MenuSelections.Instance.GetPlayerSetup(playerIndex);
		ClientStageState clientStageState = new ClientStageState
		{
			level = player.SelectedLevel
		};

		MultiplayerTransport.Instance.SendMessageReliable(serverConnectionId, MultiplayerMessageType.StageState, clientStageState);
	}

	// Server & Client
	public void ReceiveStageState(ulong connectionId, byte[] buffer, int idx, int size)
	{
		// Accepted in Lobby as well as StageSelect, so a stage message that arrives just before
		// the client receives GoToStageSelect is not rejected.
		if (!isStarted || (gameState != MultiplayerGameState.StageSelect && gameState != MultiplayerGameState.Lobby))
		{
			Debug.LogError("Not allowed to call ReceiveStageState!");
			return;
		}

		if (isServer)
		{
			try
			{
				ClientStageState clientStageState = new ClientStageState();
				// The host applies a client's pick to that client's slot, then rebroadcasts so
				// every other client sees it.
				idx += clientStageState.ReadFromBuffer(buffer, idx);

				int connectionIndex = GetConnectionIndex(connectionId);
				if (connectionIndex > -1)
				{
					int playerIndex = playersIndex[connectionIndex];
					PlayerSetup player = MenuSelections.Instance.GetPlayerSetup(playerIndex);
					player.SelectedLevel = clientStageState.level;

					BroadcastStageState();
					OnReceivedStageState.InvokeSafe();
				}
			}
			catch (Exception e)
			{
				Debug.LogError(e);
				lastError = Localization.Get("ERROR_DESERIALIZING_DATA");
				Stop(SessionFinishReason.Error);
			}
		}
		else if (connectionId == serverConnectionId)
		{
			try
			{
				ServerStageState serverStageState = new ServerStageState();
				idx += serverStageState.ReadFromBuffer(buffer, idx);

				for (int i = 0; i < MAX_PLAYERS; i++)
				{
					// The local slot is skipped so the host's echo cannot overwrite our own pick.
					if (i != playerIndex) // Don't touch our player setup - it has been already initialized this frame
					{
						PlayerSetup player = MenuSelections.Instance.GetPlayerSetup(i);
						player.SelectedLevel = serverStageState.players[i].level;
					}
				}

				OnReceivedStageState.InvokeSafe();
			}
			catch (Exception e)
			{
				Debug.LogError(e);
				lastError = Localization.Get("ERROR_DESERIALIZING_DATA");
				Stop(SessionFinishReason.Error);
			}
		}
	}
	#endregion



	#region Host - Clients : Gameplay sync messages
	// Server
	public void BroadcastLoadGameplay()
	{
		// Host only, in StageSelect, with at least two players. INPUT_LAG is sent as a byte, which
		// is enough for the clamped range SetInputLagByRtt produces.
		if (!isStarted || gameState != MultiplayerGameState.StageSelect)
		{
			Debug.LogError("Not allowed to call BroadcastLoadGameplay!");
			return;
		}

		if (!isServer)
		{
			Debug.LogError("Can't call BroadcastLoadGameplay as a client!");
			lastError = Localization.Get("ERROR_SENDING_DATA");
			Stop(SessionFinishReason.Error);
			return;
		}

		if (playerCount < 2)
		{
			Debug.LogError("At least 2 players are needed to start gameplay!");
			lastError = Localization.Get("ERROR_SENDING_DATA");
			Stop(SessionFinishReason.Error);
			return;
		}

		LoadGameplayMessage msg = new LoadGameplayMessage
		{
			level = MenuSelections.Instance.CurrentLevel.level,
			inputLag = (byte)INPUT_LAG
		};

		MultiplayerTransport.Instance.SendMessageReliable(connections, connectionCount, MultiplayerMessageType.LoadGameplay, msg);
	}

	void ReceiveLoadGameplay(LoadGameplayMessage msg)
	{
		if (isServer)
		{
			Debug.LogError("Not allowed to call ReceiveLoadGameplay!");
			return;
		}

		// The input delay is copied before the level lookup, so it is set even if the stage is
		// missing and the session stops.
		INPUT_LAG = msg.inputLag;

		StageInfo stageInfo = EntryPoint.GLOBAL_CONFIG.GetLevelInfo(msg.level);
		if (stageInfo == null)
		{
			lastError = string.Format(Localization.Get("ERROR_STAGE_NOT_FOUND"), msg.level);
			Stop(SessionFinishReason.Error);
			return;
		}

		MenuSelections.Instance.CurrentLevel = stageInfo;

		OnLoadGameplay.InvokeSafe();
	}

	/// <summary>
	/// Runs once per match: slot 0's list being non-null means the buffer is already built. It
	/// needs GameplayController's characters, so it cannot run in LoadGameplay. Each playing slot
	/// gets INPUT_LAG empty frames. With INPUT_LAG 5, frames 0 to 4 already have inputs, and the
	/// first real inputs, read on frame 0, are queued for frame 5.
	/// </summary>
	void InitializeInputBuffer()
	{
		if (!isStarted || inputsBuffer == null || inputsBuffer[0] != null) return;

		inputReferences = GameplayController.Instance.CharacterControllers[0].Input.InputReferences;

		for (int i = 0; i < MAX_PLAYERS; i++)
		{
			PlayerSetup player = MenuSelections.Instance.GetPlayerSetup(i);
			if (player.IsPlaying)
			{
				inputsBuffer[i] = new List<FrameInputData>(INPUTS_BUFFER_SIZE);

				for (int j = 0; j < INPUT_LAG; j++)
				{
					AddFrameInputs(i, j, new FrameInputData { inputs = new InputEvents[inputReferences.Length] });
				}
			}
		}
	}

	/// <summary>
	/// Must be called before StartGameplay: it resets currentFrame and allocates the per-slot array
	/// whose lists InitializeInputBuffer creates later.
	/// </summary>
	public void LoadGameplay()
	{
		SetGameState(MultiplayerGameState.LoadingGameplay);

		currentFrame = 0;
		inputsBuffer = new List<FrameInputData>[MAX_PLAYERS];
	}

	public void StartGameplay()
	{
		// A session that ended during loading leaves the state at Nothing; gameplay is then
		// abandoned in favour of the main menu with the stop message.
		if (gameState == MultiplayerGameState.Nothing)
		{
			EntryPoint.Instance.LoadMainMenu(false, GetMessageByStopReason(stopReason));
			return;
		}

		SetGameState(MultiplayerGameState.InGameplay);

		InitializeInputBuffer();

		if (isServer)
		{
			StartCoroutine(StartServerGameplay());
		}
		else
		{
			waitForServerCoroutine = StartCoroutine(WaitForServerToSendStartPlaying());
		}
	}


	/// <summary>
	/// Maps a stop reason to the text shown on the main menu. The Error text comes from lastError
	/// wrapped in the markup shown, and is null when there is no error text. For a ranked match
	/// with any message but no match id, a note that the match will not be scored is appended.
	/// </summary>
	public string GetMessageByStopReason(SessionFinishReason reason)
	{
		string message = null;
		switch (reason)
		{
			case SessionFinishReason.Error:
			{
				message = string.IsNullOrEmpty(lastError) ? null : $"[600000]{lastError}[-]";
				break;
			}
			case SessionFinishReason.LeftLobby:
			{
				if (gameType == MultiplayerGameType.RankedMatch)
					message = Localization.Get("YOU_LEFT_THE_LOBBY");
				break;
			}
			case SessionFinishReason.OpponentLeftLobby:
			{
				message = Localization.Get("YOUR_OPPONENT_LEFT");
				if (gameType == MultiplayerGameType.RankedMatch && BeldeTecApi.IsAvailable &&
					GameplayController.Instance && !string.IsNullOrEmpty(MatchId) &&
					!GameModeHandler.Instance.GameplayEnded)
				{
					message += "\n" + Localization.Get("YOU_WILL_BE_CREDITED_WIN");
				}
				break;
			}
			case SessionFinishReason.P2PDisconnect:
			{
				message = Localization.Get("CONNECTION_LOST");
				break;
			}
		}

		if (gameType == MultiplayerGameType.RankedMatch && message != null && string.IsNullOrEmpty(MatchId))
		{
			message += "\n" + Localization.Get("RANKED_MATCH_WILL_NOT_BE_SCORED");
		}

		return message;
	}


	// Server
	IEnumerator StartServerGameplay()
	{
		// Waits for every connection to report LevelLoaded and, when a replay is being uploaded,
		// for the upload callback. Only then does the host start locally and send StartPlaying to
		// each client. Leaving the Nothing state ends the wait early, but the pending upload still
		// holds it.
		if (!isStarted || !isServer) yield break;

		// Wait until all players loaded gameplay
		bool waitForServer = false;
		string matchId = null;
		if (GameplayController.Instance.MatchReplay != null)
		{
			GameplayController.Instance.MatchReplay.SetRandoms(GameplayController.Instance.Randoms.Randoms);
			if (BeldeTecApi.IsAvailable && (MenuSelections.Instance.spectatorsEnabled || GameType == MultiplayerGameType.RankedMatch))
			{
				// Only the first round uploads and obtains a match id; later rounds reuse the id
				// stored in the replay metadata.
				if (GameplayController.Instance.MatchReplay.CurrentRoundIndex == 0)
				{
					waitForServer = true;
					// The callback may run on a later frame; it writes the captured matchId and
					// clears waitForServer, which releases the loop below. A failed upload stops a
					// ranked match but still lets other match types start without an id.
					GameplayController.Instance.MatchReplay.StartUploading(MultiplayerSession.Instance.SessionId, (bool success, string mId) =>
					{
						if (success)
						{
							matchId = mId;
						}
						else
						{
							// Error
							if (GameType == MultiplayerGameType.RankedMatch)
							{
								lastError = Localization.Get("ERROR_CREATING_MATCH");
								Stop(SessionFinishReason.Error);
							}
						}
						waitForServer = false;
					});
				}
				else
				{
					matchId = GameplayController.Instance.MatchReplay.MatchReplayMeta.matchId;
				}
			}
		}

		while (true)
		{
			bool playersLoaded = true;
			for (int i = 0; i < connectionCount; i++)
			{
				if (gameplayStates[i] != GameplayState.LevelLoaded)
				{
					playersLoaded = false;
				}
			}

			if (playersLoaded || gameState == MultiplayerGameState.Nothing)
			{
				if (!waitForServer)
				{
					StartPlayingMessage startPlaying = new StartPlayingMessage { delaySeconds = 0, matchId = matchId };
					StartPlaying(startPlaying);
					// StartPlaying can stop the session, so messages are sent only if the state
					// did not fall to Nothing.
					if (gameState != MultiplayerGameState.Nothing)
					{
						for (int i = 0; i < connectionCount; i++)
						{
							SendStartPlaying(connections[i], 0, matchId);
						}
					}

					yield break;
				}
			}

			yield return null;
		}
	}

	// Client
	IEnumerator WaitForServerToSendStartPlaying()
	{
		// Polls every frame. Normally the host's StartPlaying message arrives first and
		// StartPlaying cancels this coroutine. If the state falls to Nothing, the client starts
		// with its own randoms instead.
		while (true)
		{
			if (gameState == MultiplayerGameState.Nothing)
			{
				StartPlayingMessage startPlaying = new StartPlayingMessage
				{
					syncedRandoms = GameplayController.Instance.Randoms.Randoms
				};

				StartPlaying(startPlaying);
				yield break;
			}

			yield return null;
		}
	}

	/// <summary>
	/// Shared by host and clients. The host's random values are copied into the client's
	/// GameplayController and replay so both peers use the same random values. Only clients send
	/// the start-match notification, and only when the match has an id.
	/// </summary>
	void StartPlaying(StartPlayingMessage message)
	{
		if (waitForServerCoroutine != null)
		{
			StopCoroutine(waitForServerCoroutine);
			waitForServerCoroutine = null;
		}

		MatchId = message.matchId;

		if (!isServer)
		{
			GameplayController.Instance.Randoms.SetRandoms(message.syncedRandoms);
			if (GameplayController.Instance.MatchReplay != null)
			{
				GameplayController.Instance.MatchReplay.SetMatchId(message.matchId);
				GameplayController.Instance.MatchReplay.SetRandoms(message.syncedRandoms);
			}

			if (BeldeTecApi.IsAvailable && !string.IsNullOrEmpty(message.matchId))
			{
				// Notify api that the match has started so the match history is added
				BeldeTecRequest req = new BeldeTecRequest("NotifyStartMatchRequest");
				req.AddString("mId", message.matchId);
				req.Send(null);
			}
		}
		
		GameplayController.Instance.StartGame(message.delaySeconds);
	}

	// Server
	void SendStartPlaying(ulong connectionId, float startDelay, string matchId)
	{
		// Valid only on the host during InGameplay. StartServerGameplay runs after StartGameplay
		// has set that state.
		if (!isStarted || !isServer || gameState != MultiplayerGameState.InGameplay)
		{
			Debug.LogError("Incorect use of SendStartPlaying!");
			return;
		}

		StartPlayingMessage message = new StartPlayingMessage
		{
			delaySeconds = startDelay,
			syncedRandoms = GameplayController.Instance.Randoms.Randoms,
			matchId = matchId
		};

		MultiplayerTransport.Instance.SendMessageReliable(connectionId, MultiplayerMessageType.StartPlaying, message);
	}

	// Client
	public void SendClientGameplayState()
	{
		if (!isStarted || isServer) return;

		// Two-byte message: the type byte, then GameplayController's state cast to a byte.
		tmpBuffer[0] = (byte)MultiplayerMessageType.GameplayState;
		tmpBuffer[1] = (byte)GameplayController.Instance.State;
		MultiplayerTransport.Instance.SendReliable(serverConnectionId, tmpBuffer, 2);
	}

	// Server
	void ReceiveClientGameplayState(ulong connectionId, GameplayState state)
	{
		if (!isServer)
		{
			Debug.LogError("Incorect use of ReceiveClientGameplayState!");
			return;
		}

		int connectionIndex = GetConnectionIndex(connectionId);
		if (connectionIndex > -1)
		{
			// Stored by connection index, the index StartServerGameplay and AllClientsWantRematch
			// scan. Unknown stations are ignored.
			gameplayStates[connectionIndex] = state;
		}
	}

	// Server
	public void BroadcastServerGameplayState()
	{
		if (!isStarted || !isServer) return;

		tmpBuffer[0] = (byte)MultiplayerMessageType.GameplayState;
		tmpBuffer[1] = (byte)GameplayController.Instance.State;
		for (int i = 0; i < connectionCount; i++)
		{
			MultiplayerTransport.Instance.SendReliable(connections[i], tmpBuffer, 2);
		}
	}

	// Client
	void ReceiveServerGameplayState(GameplayState state)
	{
		serverGameplayState = state;
	}

	/// <summary>
	/// Stores inputs at offset frame - currentFrame, filling the list with nulls up to that offset.
	/// For example, with currentFrame 10, frame 13 and a list of 1 entry, three nulls are added,
	/// making the count 4, and slot 3 is set. A past frame, a frame INPUTS_BUFFER_SIZE or more
	/// ahead, an unknown slot, or a slot that already holds inputs stops the session.
	/// </summary>
	void AddFrameInputs(int playerIndex, int frame, FrameInputData inputData)
	{
		if (!isStarted || inputsBuffer == null)	return;

		int relativeFrame = frame - currentFrame;
		if (relativeFrame < 0)
		{
			Debug.LogError("Can't add inputs for a frame in the past!");
			lastError = Localization.Get("ERROR_NETWORKING_FATAL");
			Stop(SessionFinishReason.Error);
			return;
		}

		if (relativeFrame >= INPUTS_BUFFER_SIZE)
		{
			Debug.LogError("Can't add inputs for frame " + frame + ", it is too far ahead of frame " + currentFrame + "!");
			lastError = Localization.Get("ERROR_NETWORKING_FATAL");
			Stop(SessionFinishReason.Error);
			return;
		}

		if (playerIndex < 0 || playerIndex >= inputsBuffer.Length || inputsBuffer[playerIndex] == null)
		{
			Debug.LogError($"Can't add inputs at {playerIndex} cause input buffer has {inputsBuffer.Length} players");
			lastError = Localization.Get("ERROR_NETWORKING_FATAL");
			Stop(SessionFinishReason.Error);
			return;
		}

		// Inputs for one player
		int inputDataCount = inputsBuffer[playerIndex].Count;
		if (relativeFrame >= inputDataCount)
		{
			for (int i = 0, iCount = relativeFrame - inputDataCount + 1; i < iCount; i++)
			{
				inputsBuffer[playerIndex].Add(null);
			}
		}

		// Make sure we didn't already received inputs for that frame
		if (FrameInputsExists(playerIndex, frame))
		{
			Debug.LogError("Trying to add inputs for a frame that already has inputs!");
			lastError = Localization.Get("ERROR_NETWORKING_FATAL");
			Stop(SessionFinishReason.Error);
			return;
		}

		inputsBuffer[playerIndex][relativeFrame] = inputData;
	}

	/// <summary>
	/// A frame before currentFrame counts as present, because it has already been consumed. Throws
	/// if the slot has no list, so it must be called only for playing slots.
	/// </summary>
	bool FrameInputsExists(int playerIndex, int frame)
	{
		if (!isStarted || inputsBuffer == null) return false;

		List<FrameInputData> currentFrameInputsBuffer = inputsBuffer[playerIndex];
		if (currentFrameInputsBuffer == null)
		{
			throw new ApplicationException("input buffer is null for player " + playerIndex);
		}

		int relativeFrame = frame - currentFrame;
		int inputDataCount = currentFrameInputsBuffer.Count;

		if (relativeFrame < 0) return true;
		if (relativeFrame >= inputDataCount) return false;
		return (currentFrameInputsBuffer[relativeFrame] != null);
	}

	/// <summary>
	/// True only when every playing slot has inputs for the frame; with no playing slots it returns
	/// false.
	/// </summary>
	public bool FrameInputsExists(int frame)
	{
		int nPlayers = 0;
		for (int i = 0; i < MAX_PLAYERS; i++)
		{
			PlayerSetup player = MenuSelections.Instance.GetPlayerSetup(i);
			if (player.IsPlaying)
			{
				nPlayers++;
				if (!FrameInputsExists(i, frame))
				{
					return false;
				}
			}
		}
		return nPlayers > 0;
	}

	public bool FrameInputsExists()
	{
		return FrameInputsExists(currentFrame);
	}

	/// <summary>
	/// Compares the positions carried with each playing slot's inputs against slot 0's positions.
	/// If slot 0 has no data for the frame, the check passes. The logged frame subtracts INPUT_LAG
	/// to report the frame the positions were captured on.
	/// </summary>
	public bool CheckPositions(int frame)
	{
		FrameInputData data1 = GetFrameInputData(0, frame);
		if (data1 == null) return true;

		Vector2[] pos1 = data1.positions;
		for (int i = 1; i < MAX_PLAYERS; i++)
		{
			PlayerSetup player = MenuSelections.Instance.GetPlayerSetup(i);
			if (player.IsPlaying)
			{
				Vector2[] pos2 = GetFrameInputData(i, frame).positions;
				if (!PositionsEqual(pos1, pos2))
				{
					Debug.LogError("Positions mismatch at frame " + (frame - INPUT_LAG));
					return false;
				}
			}
		}

		return true;
	}

	bool PositionsEqual(Vector2[] pos1, Vector2[] pos2)
	{
		if (pos1 == null && pos2 == null) return true;
		if (pos1 == null || pos2 == null) return false;

		// Both arrays must have exactly playerCount entries; each pair is then compared with
		// CompareCharacterPositions.
		if (pos1.Length != playerCount || pos2.Length != playerCount) return false;

		for (int i = 0; i < playerCount; i++)
		{
			if (!NordevexTools.CompareCharacterPositions(pos1[i], pos2[i])) return false;
		}

		return true;
	}

	public bool CheckPositions()
	{
		return CheckPositions(currentFrame);
	}

	/// <summary>
	/// Schedules local inputs INPUT_LAG frames ahead, stores them, then sends them to every
	/// station. For example, inputs read on frame 20 with INPUT_LAG 5 are stored and sent as frame
	/// 25. The same object is kept in the buffer, so it must not be reused after this call.
	/// </summary>
	public void AddFrameInputs(int frame, FrameInputData inputData)
	{
		if (inputData == null)
		{
			throw new ArgumentNullException("inputData can't be null!");
		}

		frame += INPUT_LAG;

		// Add to local inputs buffer
		AddFrameInputs(playerIndex, frame, inputData);

		// Send to network
		SendFrameInputs(playerIndex, frame);
	}

	/// <summary>
	/// Returns null outside the buffered window, before it exists, or for a gap that was filled
	/// with null.
	/// </summary>
	public FrameInputData GetFrameInputData(int playerIndex, int frame)
	{
		if (!isStarted || inputsBuffer == null) return null;

		int relativeFrame = frame - currentFrame;
		int inputCount = inputsBuffer[playerIndex].Count;

		if (relativeFrame < 0 || relativeFrame >= inputCount)
		{
			return null;
		}

		return inputsBuffer[playerIndex][relativeFrame];
	}

	public FrameInputData GetCurrentFrameInputs(int playerIndex)
	{
		return GetFrameInputData(playerIndex, currentFrame);
	}

	// Character positions are serialized only when inputData.positions != null
	void SendFrameInputs(int playerIndex, int frame)
	{
		if (!isStarted || inputsBuffer == null) return;

		FrameInputData inputData = GetFrameInputData(playerIndex, frame);
		if (inputData == null)
		{
			throw new ApplicationException("No input data for frame " + frame);
		}

		// Layout: byte 0 type, byte 1 player slot, bytes 2 to 5 frame, then playerInputsSize bytes
		// of inputs, then playerPositionSize bytes per position. The inputs always start at offset
		// 6.
		int idx = 0;

		tmpBuffer[idx++] = (byte)MultiplayerMessageType.FrameInputs;

		tmpBuffer[idx++] = (byte)playerIndex;
		NordevexTools.IntToBytes(frame, tmpBuffer, idx);
		idx += sizeof(int);

		// Serialize player inputs
		NordevexTools.PlayerInputsToBytes(inputData.inputs, tmpBuffer, idx);
		idx += NordevexTools.playerInputsSize;

		// Serialize character's positions
		if (inputData.positions != null)
		{
			for (int i = 0, iCount = inputData.positions.Length; i < iCount; i++)
			{
				NordevexTools.PlayerPositionToBytes(inputData.positions[i], tmpBuffer, idx);
				idx += NordevexTools.playerPositionSize;
			}
		}

		// Sent to every station, not just the host, so each peer receives every player's inputs
		// directly.
		MultiplayerTransport.Instance.SendToAllReliable(tmpBuffer, idx);
	}

	void ReceiveFrameInputs(ulong connectionId, byte[] buffer, int idx, int size)
	{
		// Inputs that arrive outside gameplay are dropped without an error.
		if (gameState != MultiplayerGameState.InGameplay)
		{
			return;
		}

		if (!isStarted || inputsBuffer == null)
		{
			if (inputsBuffer == null)
			{
				Debug.LogError("Received frame inputs from " + connectionId + " but _inputBuffer is null!");
				lastError = Localization.Get("ERROR_NETWORKING_FATAL");
				Stop(SessionFinishReason.Error);
			}
			return;
		}

		// Rejects messages shorter than the fixed header plus inputs, or whose size exceeds the
		// buffer.
		if (buffer == null || size < NordevexTools.playerInputsSize + 6 || size > buffer.Length)
		{
			Debug.LogError("Error deserializing frame inputs!");
			lastError = Localization.Get("ERROR_DESERIALIZING_DATA");
			Stop(SessionFinishReason.Error);
			return;
		}

		// The slot is read from a byte, so it is never negative; it only needs an upper bound
		// check and a playing list.
		int playerIndex = buffer[1];
		if (playerIndex >= inputsBuffer.Length || inputsBuffer[playerIndex] == null)
		{
			Debug.LogError("Received frame inputs from " + connectionId + " for unknown player " + playerIndex + "!");
			lastError = Localization.Get("ERROR_NETWORKING_FATAL");
			Stop(SessionFinishReason.Error);
			return;
		}

		int frame = BitConverter.ToInt32(buffer, 2);
		// Computed in long so a very large frame value cannot overflow the subtraction.
		if ((long)frame - currentFrame >= INPUTS_BUFFER_SIZE)
		{
			Debug.LogError("Received frame inputs from " + connectionId + " for frame " + frame + " too far ahead of frame " + currentFrame + "!");
			lastError = Localization.Get("ERROR_NETWORKING_FATAL");
			Stop(SessionFinishReason.Error);
			return;
		}

		// A client silently drops duplicate or past frames. On the host the message goes on to
		// AddFrameInputs, which stops the session for a past or duplicate frame.
		if (FrameInputsExists(playerIndex, frame) && !isServer)
		{
			// we're client (not server) so no frame should already have inputs
			return;
		}

		// Any bytes beyond the fixed header and inputs are treated as positions; the frame data
		// object comes from GameplayController's reusable pool.
		bool withPositions = size > NordevexTools.playerInputsSize + 6;

		FrameInputData inputData = GameplayController.Instance.GetReusableFrameData(withPositions);

		// Deserialize player inputs
		NordevexTools.PlayerInputsFromBytes(inputReferences, ref inputData.inputs, buffer, 6);

		if (withPositions)
		{
			int positionsOffset = NordevexTools.playerInputsSize + 6;
			int positionSize = NordevexTools.playerPositionSize;
			int positionsLength = size - positionsOffset;
			// The position block must divide evenly into whole positions, at most MAX_PLAYERS of
			// them. For example, 3 positions need positionsLength equal to 3 * playerPositionSize.
			// An existing array is reused when it is large enough.
			if (positionsLength % positionSize == 0 && positionsLength / positionSize <= MAX_PLAYERS)
			{
				int nPositions = positionsLength / positionSize;
				if (inputData.positions == null || inputData.positions.Length < nPositions)
					inputData.positions = new Vector2[nPositions];
				
				for (int i = 0; i < nPositions; i++)
				{
					inputData.positions[i] = NordevexTools.PlayerPositionFromBytes(buffer, positionsOffset + (i * positionSize));
				}
			}
			else
			{
				Debug.LogError("Error deserializing frame positions!");
				lastError = Localization.Get("ERROR_DESERIALIZING_DATA");
				Stop(SessionFinishReason.Error);
			}
		}

		AddFrameInputs(playerIndex, frame, inputData);
	}

	/// <summary>
	/// Host only: true when every playing slot other than playerIndex and the host's own slot has
	/// inputs for the frame.
	/// </summary>
	bool IsPlayerReadyToSync(int playerIndex, int frame)
	{
		if (!isStarted || !isServer || inputsBuffer == null) return false;

		bool readyToSync = true;

		for (int i = 0; i < MAX_PLAYERS; i++)
		{
			PlayerSetup player = MenuSelections.Instance.GetPlayerSetup(i);
			if (player.IsPlaying && i != playerIndex && i != this.playerIndex && !FrameInputsExists(i, frame))
			{
				readyToSync = false;
			}
		}

		return readyToSync;
	}

	/// <summary>
	/// Advances only when every playing slot has inputs for currentFrame; a missing input at this
	/// point stops the session. Each slot's front entry is removed and returned to the reusable
	/// pool, which keeps index 0 aligned with the new currentFrame.
	/// </summary>
	public void NextFrame()
	{
		if (!isStarted || inputsBuffer == null || gameState != MultiplayerGameState.InGameplay) return;

		if (!FrameInputsExists())
		{
			Debug.LogError("Going next frame but frame doesn't have inputs for all players at frame " + currentFrame + "!");
			lastError = Localization.Get("ERROR_NETWORKING_FATAL");
			Stop(SessionFinishReason.Error);
			return;
		}

		for (int i = 0; i < MAX_PLAYERS; i++)
		{
			PlayerSetup player = MenuSelections.Instance.GetPlayerSetup(i);
			if (player.IsPlaying)
			{
				FrameInputData data = inputsBuffer[i][0];
				inputsBuffer[i].RemoveAt(0);
				GameplayController.Instance.AddReusableFrameData(data);
			}
		}
		currentFrame++;
	}

	/// <summary>
	/// Host only, in MatchResults: true when every connection reports WantsRematch, and therefore
	/// also true when there are no connections.
	/// </summary>
	public bool AllClientsWantRematch()
	{
		if (!isStarted || !isServer || gameState != MultiplayerGameState.MatchResults) return false;

		for (int i = 0; i < connectionCount; i++)
		{
			if (gameplayStates[i] != GameplayState.WantsRematch) return false;
		}

		return true;
	}
	#endregion



	#region Old lobby
	/// <summary>
	/// Shows the message text with a fixed "Lobby message" title on the active menu controller.
	/// </summary>
	void ReceiveNotification(ulong connectionId, NotificationMessage message)
	{
		GameModeHandler.ActiveMenuController.ShowNotification("Lobby message", message.message);
	}
	#endregion

	
	/// <summary>
	/// Three-byte message sent to every station, allowed only in Lobby, StageSelect or
	/// MatchResults. playerIndex lets the caller send for a slot other than the local one.
	/// </summary>
	public void BroadcastLobbyTauntEmoji(StoreTauntEmoji.EmojiPosition emojiPosition, int? playerIndex = null)
	{
		if (!isStarted  ||
			State != MultiplayerGameState.Lobby &&
			State != MultiplayerGameState.StageSelect &&
			State != MultiplayerGameState.MatchResults)
		   return;

		tmpBuffer[0] = (byte)MultiplayerMessageType.TauntEmojiMessage;
		tmpBuffer[1] = (byte)(playerIndex ?? this.playerIndex);
		tmpBuffer[2] = (byte)emojiPosition;

		MultiplayerTransport.Instance.SendToAllReliable(tmpBuffer, 3);
	}

	void ReceiveLobbyTauntEmoji(int playerIndex, StoreTauntEmoji.EmojiPosition emojiPosition)
	{
		if (!isStarted  ||
			State != MultiplayerGameState.Lobby &&
			State != MultiplayerGameState.StageSelect &&
			State != MultiplayerGameState.MatchResults)
			return;

		OnReceivedLobbyTauntEmoji.InvokeSafe(playerIndex, emojiPosition);
	}

	/// <summary>
	/// Host only: stops new stations from joining; OpenLobby below reverses it.
	/// </summary>
	public void CloseLobby()
	{
		if (!isStarted || !IsServer) return;
		MultiplayerSession.Instance.SetSessionJoinability(false);
	}

	public void OpenLobby()
	{
		if (!isStarted || !IsServer) return;
		MultiplayerSession.Instance.SetSessionJoinability(true);
	}

	/// <summary>
	/// Converts round-trip time to frames of delay with ceil(rtt * 0.06). For example, rtt 100
	/// gives 6, which is kept. rtt 30 gives 2, which is raised to 4, or to 5 with more than two
	/// players. rtt 200 gives 12, which is capped at 7.
	/// </summary>
	public void SetInputLagByRtt(float rtt)
	{
		int newInputLag = Mathf.CeilToInt(rtt * 0.06f);

		int minInputLag = INPUT_LAG_MIN + 1;
		if (PlayerCount > 2) minInputLag++;

		INPUT_LAG = Mathf.Clamp(newInputLag, minInputLag, INPUT_LAG_MAX - 1);
	}

	#region Multiplayer events
	/// <summary>
	/// Acts only when the session starts leaving, and maps the session's leave reason to a stop
	/// reason. An error message from the session is used as a localization key, with a generic
	/// communication error when it is empty.
	/// </summary>
	void MultiplayerSession_OnStateChanged(SessionState oldState, SessionState newState)
	{
		if (newState == SessionState.LeavingSession)
		{
			switch (MultiplayerSession.Instance.LeftReason)
			{
				case SessionLeftReason.JoiningOtherSession:
				{
					Stop(SessionFinishReason.LeftLobby);
					break;
				}
				case SessionLeftReason.P2PConnectionLost:
				{
					Stop(SessionFinishReason.P2PDisconnect);
					break;
				}
				case SessionLeftReason.Error:
				{
					lastError = string.IsNullOrEmpty(MultiplayerSession.Instance.LeftErrorMessage) ?
									Localization.Get("ERROR_COMMUNICATION") :
									Localization.Get(MultiplayerSession.Instance.LeftErrorMessage);
					Stop(SessionFinishReason.Error);
					break;
				}
				case SessionLeftReason.Kicked:
				{
					Stop(SessionFinishReason.LeftLobby);
					break;
				}
				case SessionLeftReason.NoReason:
				case SessionLeftReason.NotJoinable:
				case SessionLeftReason.NotAuthenticated:
				default:
				{
					Debug.LogError("Left session with unknown reason!");
					Stop(SessionFinishReason.LeftLobby);
					break;
				}
			}
		}
	}

	/// <summary>
	/// In a private lobby, a guest leaving during Lobby or MatchResults only frees its slot. If a
	/// known guest leaves at any other time, the match stops; our own departure stops it as well. A
	/// client stops when it or the host leaves. In other game types, any departing station stops
	/// the session.
	/// </summary>
	void MultiplayerSession_OnStationLeft(MultiplayerStation station)
	{
		if (!isStarted) return;

		if (gameType == MultiplayerGameType.PrivateLobby) // Private lobby = "Guest" can leave and rejoin game
		{
			if (isServer)
			{
				if (station.Id == localConnectionId)
				{
					Stop(SessionFinishReason.LeftLobby);
				}
				else
				{
					if (gameState == MultiplayerGameState.Lobby || gameState == MultiplayerGameState.MatchResults)
					{
						int connectionIndex, playerIndex;
						RemoveConnection(station.Id, out connectionIndex, out playerIndex);
					}
					else // A player has left the game
					{
						int connectionIndex = GetConnectionIndex(station.Id);
						// Stations that left the session but never held a connection here are
						// ignored.
						if (connectionIndex > -1) // Makes sure it's not a station that left but not in this session
						{
							Stop(SessionFinishReason.OpponentLeftLobby);
						}
					}
				}
			}
			else
			{
				if (station.Id == localConnectionId) // We left the game
				{
					Stop(SessionFinishReason.LeftLobby);
				}
				else if (station.Id == serverConnectionId)
				{
					Stop(SessionFinishReason.OpponentLeftLobby);
				}
			}
		}
		else // Shouldn't happen
		{
			if (station.Id == localConnectionId)
			{
				Stop(SessionFinishReason.LeftLobby);
			}
			else
			{
				Stop(SessionFinishReason.OpponentLeftLobby);
			}
		}
	}
	#endregion
}
