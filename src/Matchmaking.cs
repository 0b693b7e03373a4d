/// <summary>
/// Runs two-player online matchmaking on top of the shared MultiplayerSession and
/// MultiplayerTransport singletons. A start builds version, game type and region attributes, which
/// serve both as equality search filters and as the attributes of any session created. A coroutine
/// then brings the session to Initialized and calls FindSession. Once a session is joined, station
/// join and leave events drive CheckIfLobbyReady; with two stations it closes the lobby and starts
/// a 30-second countdown. A LobbyAccepted message from each side sets the local and remote flags,
/// and when both are set OnLobbyAccepted fires and the search stops while the session is kept.
/// Update silently restarts a search in which the local player has hosted alone past a randomized
/// 120 to 180 second deadline, and StopMatchmaking undoes every subscription the search made.
/// </summary>
public class Matchmaking : Singleton<Matchmaking> {
    private const float SECONDS_TO_ACCEPT_MATCH = 30f;
    private const float SECONDS_TO_EXTEND_SEARCH = 60f;
    private const float MIN_TIME_TO_RESTART = 120f;
    private const float MAX_TIME_TO_RESTART = 180f;
    public const ulong LOCAL_COMMUNICATION_ID = 72092572319694848UL;
    /// <summary>
    /// True from a start until StopMatchmaking or a failed FindSession; StartMatchmaking and
    /// StopMatchmaking both return early on the wrong value, so neither runs twice.
    /// </summary>
    private bool _isMatchmaking;
    /// <summary>
    /// Set only by non-silent starts, so silent restarts keep the original time and StartedAt spans
    /// the whole search the UI shows.
    /// </summary>
    private float _searchingStartedAt;
    private MatchmakingRegion _primaryRegion;
    private MatchmakingRegion[] _secondaryRegions;
    private bool _creatingPublicLobby;
    private bool _waitingToAcceptMatch;
    private float _secondsLeftToAcceptMatch;
    private bool _localAccepted;
    private bool _remoteAccepted;
    /// <summary>
    /// Refilled by each start with the primary region only.
    /// </summary>
    private System.Collections.Generic.List<MatchmakingRegion> _searchingRegions;
    private bool _acceptExtendedRegions;
    private System.Action<bool> _onPrivateLobbyEntered;
    /// <summary>
    /// Seconds measured from _searchingStartedAt, and grows with each silent restart or deferral.
    /// Example: a start at t=100 draws 150, so the check fires after t=250; a silent restart then
    /// adds 130, moving the next check to t=380.
    /// </summary>
    private float _timeToRestartMatchmaking;
    /// <summary>
    /// Non-null while WaitToEnterInitializedState is running, which lets
    /// MultiplayerSession_OnStateChanged tell state changes caused by a start from a dropped
    /// session.
    /// </summary>
    private UnityEngine.Coroutine startFindingCoroutine;
    /// <summary>
    /// Set before StartCoroutine so StartMatchMakingInternal can tell whether the coroutine already
    /// finished during that call.
    /// </summary>
    private bool _startFindingRunning;
    private UnityEngine.Coroutine _waitToAcceptCoroutine;

    public bool IsMatchmaking {
        get { return _isMatchmaking; }
    }

    public float SecondsLeftToAcceptMatch {
        get { return _secondsLeftToAcceptMatch; }
    }

    /// <summary>
    /// When true, StopMatchmaking keeps the session instead of leaving it, so the accepted match
    /// can start in it.
    /// </summary>
    public bool LobbyAccepted {
        get { return _localAccepted && _remoteAccepted; }
    }

    public float StartedAt {
        get { return _searchingStartedAt; }
    }

    public System.Collections.Generic.List<MatchmakingRegion> SearchingRegions {
        get { return _searchingRegions; }
    }

    public MultiplayerGameType GameType { get; private set; }

    public event System.Action<bool> OnMatchmakingChanged;
    public event System.Action OnLobbyAccepted;
    public event System.Action OnLobbyInvalid;

    protected override void Awake() {
        _creatingPublicLobby = false;
        _searchingRegions = new System.Collections.Generic.List<MatchmakingRegion>(3);
        // Removed again in OnDestroy; the handler ends ranked searches when the service becomes
        // unavailable.
        BeldeTec.Core.BeldeTecApi.OnBeldeTecAvailable += BeldeTecApi_OnBeldeTecAvailable;
        base.Awake();
    }

    protected override void OnDestroy() {
        BeldeTec.Core.BeldeTecApi.OnBeldeTecAvailable -= BeldeTecApi_OnBeldeTecAvailable;
        base.OnDestroy();
    }

    private void OnApplicationQuit() {
        // Stopping non-silently here leaves any search or hosted lobby before the application
        // exits.
        if (_isMatchmaking) {
            StopMatchmaking(false);
        }
    }

    private void Update() {
        // A deadline of zero or less disables the restart check.
        if (_isMatchmaking && _timeToRestartMatchmaking > 0f) {
            if (UnityEngine.Time.realtimeSinceStartup - _searchingStartedAt > _timeToRestartMatchmaking) {
                // A restart happens only when the local player hosts a joined session alone with
                // no station waiting to join. Otherwise the deadline moves back by another 120 to
                // 180 seconds, so a lobby with an opponent or joiner in it is left alone.
                if (Brawlout.Multiplayer.MultiplayerSession.Instance.State == Brawlout.Multiplayer.SessionState.SessionJoined && Brawlout.Multiplayer.MultiplayerSession.Instance.Stations.Count == 1 && Brawlout.Multiplayer.MultiplayerSession.Instance.WaitingStations.Count == 0 && Brawlout.Multiplayer.MultiplayerSession.Instance.HostStation == Brawlout.Multiplayer.MultiplayerSession.Instance.LocalStation) {
                    Brawlout.Multiplayer.MultiplayerSession.Instance.ClearPreviouslyJoinedSessions();
                    // Both calls are silent, so OnMatchmakingChanged does not fire and listeners
                    // see one continuous search.
                    StopMatchmaking(true);
                    StartMatchmaking(GameType, true);
                }
                else {
                    _timeToRestartMatchmaking += UnityEngine.Random.Range(MIN_TIME_TO_RESTART, MAX_TIME_TO_RESTART);
                }
            }
        }
    }

    /// <summary>
    /// Calls to this method, including evaluation of their arguments, are removed at compile time
    /// unless the DEBUG_MATCHMAKING symbol is defined.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG_MATCHMAKING")]
    public static void LOG(string message) {
        PlatformHelper.LOG("[Matchmaking]: " + message);
    }

    public void StartMatchmaking(MultiplayerGameType gameType, bool silent = false) {
        if (_isMatchmaking) {
            return;
        }
        // A region of zero or less counts as not chosen. The start is deferred to the region
        // dialog's callback, which clears itself after one use so later region changes do not
        // start another search.
        if (GameSettings.CurrentSettings.GameplaySettings.matchmakingRegion <= 0) {
            BaseMenuController<MainMenuController>.Instance.setRegionDialog.onRegionSet = () => {
                StartMatchMakingInternal(gameType, silent);
                BaseMenuController<MainMenuController>.Instance.setRegionDialog.ClearCallback();
            };
            BaseMenuController<MainMenuController>.Instance.OpenDialogWindow(BaseMenuController<MainMenuController>.Instance.setRegionDialog);
        }
        else {
            StartMatchMakingInternal(gameType, silent);
        }
    }

    private void StartMatchMakingInternal(MultiplayerGameType gameType, bool silent = false) {
        _searchingRegions.Clear();
        // The chosen region is the only one searched and is also written into the session
        // attributes.
        _primaryRegion = (MatchmakingRegion)GameSettings.CurrentSettings.GameplaySettings.matchmakingRegion;
        _searchingRegions.Add(_primaryRegion);
        // Each of the three attributes is used twice: as an Equal filter, so only sessions with
        // the same app version, game type and region match, and as an attribute of the session
        // created when none is found.
        Brawlout.Multiplayer.SessionAttribute sessionAttribute = default;
        sessionAttribute.name = "version";
        sessionAttribute.value = NordevexTools.AppVersionToUInt();
        Brawlout.Multiplayer.SessionAttribute sessionAttribute2 = default;
        sessionAttribute2.name = "gameType";
        sessionAttribute2.value = (uint)gameType;
        Brawlout.Multiplayer.SessionAttribute sessionAttribute3 = default;
        sessionAttribute3.name = "region";
        sessionAttribute3.value = (uint)_primaryRegion;
        Brawlout.Multiplayer.SessionSearchFilter sessionSearchFilter = default;
        sessionSearchFilter.attribute = sessionAttribute;
        sessionSearchFilter.filterType = Brawlout.Multiplayer.SessionComparison.Equal;
        Brawlout.Multiplayer.SessionSearchFilter sessionSearchFilter2 = default;
        sessionSearchFilter2.attribute = sessionAttribute2;
        sessionSearchFilter2.filterType = Brawlout.Multiplayer.SessionComparison.Equal;
        Brawlout.Multiplayer.SessionSearchFilter sessionSearchFilter3 = default;
        sessionSearchFilter3.attribute = sessionAttribute3;
        sessionSearchFilter3.filterType = Brawlout.Multiplayer.SessionComparison.Equal;
        Brawlout.Multiplayer.SessionAttribute[] createAttributes = new Brawlout.Multiplayer.SessionAttribute[3] { sessionAttribute, sessionAttribute2, sessionAttribute3 };
        Brawlout.Multiplayer.SessionSearchFilter[] searchFilters = new Brawlout.Multiplayer.SessionSearchFilter[3] { sessionSearchFilter, sessionSearchFilter2, sessionSearchFilter3 };
        // Subscribed before the search so that reaching SessionJoined calls OnSessionJoined.
        // StopMatchmaking or the failure branch of the start coroutine removes it.
        Brawlout.Multiplayer.MultiplayerSession.Instance.OnStateChanged += MultiplayerSession_OnStateChanged;
        bool preserveSession = false;
        // A session the local player already hosts is reopened publicly and kept; preserveSession
        // makes the coroutine skip the reinitialize and FindSession steps.
        if (Brawlout.Multiplayer.MultiplayerSession.Instance.State == Brawlout.Multiplayer.SessionState.SessionJoined && Brawlout.Multiplayer.MultiplayerSession.Instance.HostStation == Brawlout.Multiplayer.MultiplayerSession.Instance.LocalStation) {
            Brawlout.Multiplayer.MultiplayerSession.Instance.SetSessionVisibility(Brawlout.Multiplayer.SessionVisibility.Public);
            Brawlout.Multiplayer.MultiplayerSession.Instance.SetSessionJoinability(true);
            preserveSession = true;
        }
        // Set before the coroutine starts, so state change handlers and StopMatchmaking treat the
        // search as running from this point.
        _isMatchmaking = true;
        _localAccepted = false;
        _remoteAccepted = false;
        GameType = gameType;
        // An earlier start coroutine that is still referenced is stopped, so two starts never both
        // call FindSession.
        if (startFindingCoroutine != null) {
            StopCoroutine(startFindingCoroutine);
        }
        if (!silent) {
            this.OnMatchmakingChanged.InvokeSafe(_isMatchmaking);
        }
        _startFindingRunning = true;
        UnityEngine.Coroutine starting = StartCoroutine(WaitToEnterInitializedState(searchFilters, createAttributes, preserveSession, silent));
        // A start that ran to its end inside StartCoroutine has already cleared the field.
        if (_startFindingRunning) {
            startFindingCoroutine = starting;
        }
    }

    private System.Collections.IEnumerator WaitToEnterInitializedState(Brawlout.Multiplayer.SessionSearchFilter[] searchFilters, Brawlout.Multiplayer.SessionAttribute[] createAttributes, bool preserveSession, bool silent = false) {
        // Unless a joined session is being kept, any state past Initialized is torn down with
        // Reinitialize, and the coroutine yields one frame at a time until leaving finishes.
        if (!preserveSession || Brawlout.Multiplayer.MultiplayerSession.Instance.State != Brawlout.Multiplayer.SessionState.SessionJoined) {
            if (Brawlout.Multiplayer.MultiplayerSession.Instance.State > Brawlout.Multiplayer.SessionState.Initialized) {
                Brawlout.Multiplayer.MultiplayerSession.Instance.Reinitialize(Brawlout.Multiplayer.SessionLeftReason.Error, string.Empty, true);
            }
            while (Brawlout.Multiplayer.MultiplayerSession.Instance.State == Brawlout.Multiplayer.SessionState.LeavingSession) {
                yield return null;
            }
        }
        // In the kept-session case the state is SessionJoined, so FindSession is skipped and
        // _isMatchmaking stays true; its result otherwise decides whether the search continues.
        if (Brawlout.Multiplayer.MultiplayerSession.Instance.State == Brawlout.Multiplayer.SessionState.Initialized) {
            _isMatchmaking = Brawlout.Multiplayer.MultiplayerSession.Instance.FindSession(searchFilters, createAttributes, 2, false);
        }
        if (_isMatchmaking) {
            _localAccepted = false;
            _remoteAccepted = false;
            // A silent restart extends the deadline from the original start time, while a new
            // search resets both the start time and the deadline.
            if (silent) {
                _timeToRestartMatchmaking += UnityEngine.Random.Range(MIN_TIME_TO_RESTART, MAX_TIME_TO_RESTART);
            }
            else {
                _searchingStartedAt = UnityEngine.Time.realtimeSinceStartup;
                _timeToRestartMatchmaking = UnityEngine.Random.Range(MIN_TIME_TO_RESTART, MAX_TIME_TO_RESTART);
            }
            // A kept session raises no change to SessionJoined, so the join handling is invoked
            // directly.
            if (preserveSession) {
                OnSessionJoined();
            }
        }
        else {
            // StopMatchmaking does nothing once _isMatchmaking is false, so the handler subscribed
            // by this start is removed here.
            Brawlout.Multiplayer.MultiplayerSession.Instance.OnStateChanged -= MultiplayerSession_OnStateChanged;
            this.OnMatchmakingChanged.InvokeSafe(_isMatchmaking);
            UnityEngine.Debug.LogError("Failed to start matchmaking");
        }
        // Once cleared, any later Initializing or Initialized state counts as a dropped session
        // and stops matchmaking.
        startFindingCoroutine = null;
        _startFindingRunning = false;
    }

    public bool CreateLocalSession() {
        return false;
    }

    public bool CreateOnlinePrivateSession() {
        return false;
    }

    public bool SearchForLocalSessions() {
        return false;
    }

    public bool SearchForFriendsOnlySession() {
        return false;
    }

    /// <summary>
    /// Requires a countdown to be running; stopping its coroutine keeps it from expiring and
    /// invalidating the lobby later.
    /// </summary>
    private void ResetWaitingToAcceptMatch() {
        if (!_waitingToAcceptMatch) {
            UnityEngine.Debug.LogError("ResetWaitingToAcceptMatch not needed! Fix your code!");
            return;
        }
        _waitingToAcceptMatch = false;
        StopCoroutine(_waitToAcceptCoroutine);
        _waitToAcceptCoroutine = null;
    }

    private void ResetLobbyAccepted() {
        _localAccepted = false;
        _remoteAccepted = false;
    }

    /// <summary>
    /// Order matters here: the start coroutine is halted, the flag cleared, handlers removed and
    /// the countdown cancelled, all before the session is asked to stop finding.
    /// </summary>
    public void StopMatchmaking(bool silent = false) {
        if (!_isMatchmaking) {
            return;
        }
        if (startFindingCoroutine != null) {
            StopCoroutine(startFindingCoroutine);
        }
        _isMatchmaking = false;
        // These instances are tested for truth first, so teardown during quit or destroy skips
        // them when they test false.
        if (Brawlout.Multiplayer.MultiplayerTransport.Instance) {
            Brawlout.Multiplayer.MultiplayerTransport.Instance.OnReceivedMessageReliable -= MultiplayerTransport_OnReceivedMessageReliable;
        }
        if (Brawlout.Multiplayer.MultiplayerSession.Instance) {
            Brawlout.Multiplayer.MultiplayerSession.Instance.OnStationJoined -= MultiplayerSession_OnStationJoined;
            Brawlout.Multiplayer.MultiplayerSession.Instance.OnStationLeft -= MultiplayerSession_OnStationLeft;
            Brawlout.Multiplayer.MultiplayerSession.Instance.OnStateChanged -= MultiplayerSession_OnStateChanged;
            Brawlout.Multiplayer.MultiplayerSession.Instance.OnStationFailedToJoin -= MultiplayerSession_OnStationFailedToJoin;
        }
        if (_waitingToAcceptMatch) {
            ResetWaitingToAcceptMatch();
        }
        // A search or a hosted lobby is left, unless both players accepted so the match can start
        // in it.
        if (Brawlout.Multiplayer.MultiplayerSession.Instance.State > Brawlout.Multiplayer.SessionState.Initialized) {
            Brawlout.Multiplayer.MultiplayerSession.Instance.StopFindSession(!LobbyAccepted, Brawlout.Multiplayer.SessionLeftReason.NoReason, null);
        }
        // Silent stops leave listeners unaware, which is how restarts look like one search.
        if (!silent) {
            this.OnMatchmakingChanged.InvokeSafe(_isMatchmaking);
        }
    }

    /// <summary>
    /// Stops and starts the running search again for the same game type, both silently, so the UI
    /// keeps showing one search.
    /// </summary>
    public void RestartMatchmaking() {
        StopMatchmaking(true);
        StartMatchmaking(GameType, true);
    }

    /// <summary>
    /// Subscribes to messages and station events and then checks the lobby at once, because the
    /// opponent may already be in the session.
    /// </summary>
    private void OnSessionJoined() {
        Brawlout.Multiplayer.MultiplayerTransport.Instance.OnReceivedMessageReliable += MultiplayerTransport_OnReceivedMessageReliable;
        Brawlout.Multiplayer.MultiplayerSession.Instance.OnStationJoined += MultiplayerSession_OnStationJoined;
        Brawlout.Multiplayer.MultiplayerSession.Instance.OnStationLeft += MultiplayerSession_OnStationLeft;
        Brawlout.Multiplayer.MultiplayerSession.Instance.OnStationFailedToJoin += MultiplayerSession_OnStationFailedToJoin;
        CheckIfLobbyReady();
    }

    private void CheckIfLobbyReady() {
        // Two stations make a full lobby. The host hides it and closes it to joiners, and the
        // countdown starts only if it is not already running.
        if (Brawlout.Multiplayer.MultiplayerSession.Instance.Stations.Count == 2) {
            if (Brawlout.Multiplayer.MultiplayerSession.Instance.LocalStation == Brawlout.Multiplayer.MultiplayerSession.Instance.HostStation) {
                Brawlout.Multiplayer.MultiplayerSession.Instance.SetSessionVisibility(Brawlout.Multiplayer.SessionVisibility.Private);
                Brawlout.Multiplayer.MultiplayerSession.Instance.SetSessionJoinability(false);
            }
            if (!_waitingToAcceptMatch) {
                WaitToAcceptmatch();
            }
        }
        else if (_waitingToAcceptMatch) {
            if (!Brawlout.Multiplayer.MultiplayerSession.Instance.PreserveSessionForFindSession) {
                StopMatchmaking(false);
            }
            else {
                // The search goes on in the kept session, so a new opponent needs a fresh countdown
                // and fresh acceptances.
                ResetWaitingToAcceptMatch();
                ResetLobbyAccepted();
            }
            this.OnLobbyInvalid.InvokeSafe();
        }
        else if (Brawlout.Multiplayer.MultiplayerSession.Instance.LocalStation == Brawlout.Multiplayer.MultiplayerSession.Instance.HostStation) {
            Brawlout.Multiplayer.MultiplayerSession.Instance.SetSessionVisibility(Brawlout.Multiplayer.SessionVisibility.Public);
            Brawlout.Multiplayer.MultiplayerSession.Instance.SetSessionJoinability(true);
        }
    }

    /// <summary>
    /// Because the coroutine sets _waitingToAcceptMatch in its first synchronous step, the flag is
    /// already true when StartCoroutine returns.
    /// </summary>
    private void WaitToAcceptmatch() {
        if (_waitingToAcceptMatch) {
            UnityEngine.Debug.LogError("Already waiting to accept match. Fix your code!");
            return;
        }
        _waitToAcceptCoroutine = StartCoroutine(WaitToAcceptMatchCO());
        ShowAcceptMatchDialog();
    }

    private System.Collections.IEnumerator WaitToAcceptMatchCO() {
        _waitingToAcceptMatch = true;
        _secondsLeftToAcceptMatch = 30f;
        // unscaledDeltaTime keeps the countdown running when Time.timeScale is changed; at 60
        // frames per second the 30 seconds last about 1800 frames.
        while (_secondsLeftToAcceptMatch > 0f) {
            yield return null;
            _secondsLeftToAcceptMatch -= UnityEngine.Time.unscaledDeltaTime;
        }
        // Clearing the flag first stops StopMatchmaking from calling ResetWaitingToAcceptMatch,
        // which would stop this coroutine while it is still running.
        _waitingToAcceptMatch = false;
        StopMatchmaking();
        this.OnLobbyInvalid.InvokeSafe();
    }

    private void ShowAcceptMatchDialog() {
        // The dialog opens on the active menu controller only if that controller still tests true.
        // During loading, opening is deferred through DoAfterLoading.
        System.Action action = delegate {
            if ((bool)GameModeHandler.ActiveMenuController) {
                GameModeHandler.ActiveMenuController.OpenDialogWindow(GameModeHandler.ActiveMenuController.acceptMatchDialog);
            }
        };
        if (EntryPoint.Instance.IsLoading) {
            EntryPoint.Instance.DoAfterLoading(action, 1f);
        }
        else {
            action();
        }
    }

    /// <summary>
    /// The local flag is set only when the reliable send succeeds, so the peer learns of every
    /// local acceptance the flag records.
    /// </summary>
    public void AcceptMatch() {
        if (_isMatchmaking && _waitingToAcceptMatch) {
            if (Brawlout.Multiplayer.MultiplayerTransport.Instance.SendMessageToAllReliable(Brawlout.Multiplayer.MultiplayerMessageType.LobbyAccepted)) {
                _localAccepted = true;
                SWITCH_CheckIfLobbyAccepted();
            }
        }
        else {
            UnityEngine.Debug.LogError("Not waiting to accept a match!");
        }
    }

    private void SWITCH_CheckIfLobbyAccepted() {
        // With both flags set, OnLobbyAccepted fires while IsMatchmaking is still true.
        // StopMatchmaking then runs with LobbyAccepted true, so the session is kept for the match;
        // a single acceptance does nothing.
        if (_isMatchmaking && _waitingToAcceptMatch && LobbyAccepted) {
            this.OnLobbyAccepted.InvokeSafe();
            StopMatchmaking();
        }
        else if (!_isMatchmaking || !_waitingToAcceptMatch) {
            UnityEngine.Debug.LogError("Not waiting for a lobby to be accepted!");
        }
    }

    public void StartMultiplayer() {
        // Any running search is stopped first, which keeps the session only if both players
        // accepted.
        if (_isMatchmaking) {
            StopMatchmaking();
        }
        if (LobbyAccepted) {
            ArcadeModeManager.PlayingArcadeModeInThisSession = false;
            SinglePlayerManager.Instance.IsPlayingSinglePlayerThisSession = false;
            // The flags are cleared before play starts, so the next search begins with no
            // acceptances.
            _localAccepted = false;
            _remoteAccepted = false;
            AcceptMatchDialog acceptMatchDialog = GameModeHandler.ActiveMenuController.acceptMatchDialog;
            // noSound is set only around the opening call and then restored, so only this opening
            // is silent.
            acceptMatchDialog.noSound = true;
            BaseMenuController<MainMenuController>.Instance.OpenDialogWindow(acceptMatchDialog);
            acceptMatchDialog.noSound = false;
            MenuSelections.Instance.playerCount = 2;
            acceptMatchDialog.StartMultiplayer();
        }
    }

    private void MultiplayerSession_OnStateChanged(Brawlout.Multiplayer.SessionState oldState, Brawlout.Multiplayer.SessionState newState) {
        switch (newState) {
            case Brawlout.Multiplayer.SessionState.Initializing:
            case Brawlout.Multiplayer.SessionState.Initialized:
                // A session that falls back to Initializing or Initialized outside a running start
                // has been dropped, so the search ends.
                if (startFindingCoroutine == null) {
                    StopMatchmaking();
                }
                break;
            case Brawlout.Multiplayer.SessionState.SessionJoined:
                OnSessionJoined();
                break;
        }
    }

    private void MultiplayerSession_OnStationLeft(Brawlout.Multiplayer.MultiplayerStation obj) {
        CheckIfLobbyReady();
    }

    private void MultiplayerSession_OnStationJoined(Brawlout.Multiplayer.MultiplayerStation obj) {
        CheckIfLobbyReady();
    }

    private void MultiplayerSession_OnStationFailedToJoin(Brawlout.Multiplayer.MultiplayerStation station) {
        // Without a kept session, a failed join reinitializes the session, and the resulting
        // Initializing or Initialized state then stops matchmaking through the state handler.
        if (!Brawlout.Multiplayer.MultiplayerSession.Instance.PreserveSessionForFindSession) {
            Brawlout.Multiplayer.MultiplayerSession.Instance.Reinitialize(Brawlout.Multiplayer.SessionLeftReason.NoReason, string.Empty, false);
        }
    }

    private void MultiplayerTransport_OnReceivedMessageReliable(ulong stationId, Brawlout.Multiplayer.MultiplayerMessageType msgType, byte[] buffer, int size) {
        // Only LobbyAccepted messages received in a joined session from another station count, so
        // the local player's own acceptance never sets the remote flag.
        if (msgType == Brawlout.Multiplayer.MultiplayerMessageType.LobbyAccepted && Brawlout.Multiplayer.MultiplayerSession.Instance.State == Brawlout.Multiplayer.SessionState.SessionJoined && Brawlout.Multiplayer.MultiplayerSession.Instance.LocalStation.Id != stationId) {
            _remoteAccepted = true;
            SWITCH_CheckIfLobbyAccepted();
        }
    }

    private void BeldeTecApi_OnBeldeTecAvailable(bool oldAvail, bool newAvail) {
        // Only ranked searches depend on the service; other game types keep searching.
        if (!newAvail && _isMatchmaking && GameType == MultiplayerGameType.RankedMatch) {
            StopMatchmaking();
        }
    }

    private void Multiplayer_OnGameStateChangedAfterStart(MultiplayerGameState oldState, MultiplayerGameState newState) {
        // The handler unsubscribes itself first, so it acts once per subscription. A NotConnected
        // state directly after Connecting is treated as a failed connection and reported in a
        // message dialog.
        NORDEVEXMultiplayer.Instance.OnGameStateChanged -= Multiplayer_OnGameStateChangedAfterStart;
        if (newState == MultiplayerGameState.NotConnected && oldState == MultiplayerGameState.Connecting) {
            BaseMenuController<MainMenuController>.Instance.CloseAllDialogs();
            BaseMenuController<MainMenuController>.Instance.ShowMessageDialog("Connection failed!", true);
        }
    }
}
