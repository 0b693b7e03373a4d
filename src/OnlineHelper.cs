/*
 * Connects the game to a remote backend reached through BeldeTecApi and to Steamworks, and keeps
 * the main player's online state in step with both. Initialize hooks player-setup events and
 * registers Steam callbacks; StartOnline, gated on the EULA preference, sets up the backend and
 * leaderboards, then asks Steam for an auth ticket that OnGetAuthTicket passes to
 * OnAuthTicketReceived to reconnect the backend. When the backend reports it is available, the
 * server clock and geo data are captured and progress is reloaded. Reward, objective and store
 * calls send named requests, answer through callbacks and usually raise
 * NeedToRefreshPlayerProgress so ReloadPlayerProgressFromServer fetches fresh data. Steam and
 * command-line invites become SessionInvite, which Update acts on each frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BeldeTec.Core;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Shared state lives in fields: the auth ticket and its Steam handle, the server clock snapshot,
/// pending invites, queued name lookups and one Steam call result each for leaderboard lookup and
/// score download, which are used one request at a time.
/// </summary>
public class OnlineHelper : Singleton<OnlineHelper>
{
    private const string LOCAL_PROGRESS_FILE_NAME = "Progress";
    private const float RTT_RESET_SECONDS = 1.0f;
    /// <summary>
    /// Names of the leaderboards SteamInitializeLeaderboards looks up; null or empty entries are
    /// skipped, and only names found here can be queried or written later.
    /// </summary>
    public string[] loadLeaderboards;
    private bool _initialized;
    private bool _leaderboardsLoaded;
    private Texture2D _profileAvatar;
    /// <summary>
    /// Callback for the one score download in flight; the download coroutines wait until the shared
    /// call result is idle before setting it, and OnLoaderboardScoresDownloaded clears it after
    /// each result.
    /// </summary>
    private Action<LeaderboardEntry[]> _onLeaderboardScoresDownloaded;
    private InGameStatus _inGameStatus;
    private string _authTicket;
    /// <summary>
    /// Server time in milliseconds since EPOCH, read from the auth response; zero means it is not
    /// known yet and GetRealTime falls back to the device clock.
    /// </summary>
    private long _serverTime;
    /// <summary>
    /// Value of Time.realtimeSinceStartup when _serverTime was read, so GetRealTime can add the
    /// seconds that have passed since.
    /// </summary>
    private float _serverTimeAt;
    /// <summary>
    /// Set only while a new daily objective set is being sent to the server, so a second
    /// CheckForDailyObjectives call returns at once instead of sending another set.
    /// </summary>
    private bool _checkingForDailyObjectives;
    /// <summary>
    /// Invite parked by OnInvitedToSession when the sender's name is needed but no main player
    /// setup exists; PopulateInviteSenderName finishes it once a setup arrives.
    /// </summary>
    private SessionInviteInfo inviteWaiting;

    public bool LeaderboardsLoaded
    {
        get
        {
            return _leaderboardsLoaded;
        }
    }

    public InGameStatus InGameStatus
    {
        get
        {
            return _inGameStatus;
        }
        set
        {
            // Assigning the same status again does nothing; a new status is pushed to Steam rich
            // presence, and any exception from that is logged so the assignment itself always
            // completes.
            if (value != _inGameStatus)
            {
                _inGameStatus = value;
                try
                {
                    InGameStatusUpdated();
                }
                catch (System.Exception e)
                {
                    Debug.LogError(e);
                }
            }
        }
    }

    public string AuthTicket
    {
        get
        {
            return _authTicket;
        }
    }

    /// <summary>
    /// Parsed from the "geo" field of the auth response when the backend becomes available; it
    /// stays null until a non-empty value is received.
    /// </summary>
    public Dictionary<string, object> ServerGeo { get; private set; }
    /// <summary>
    /// Raised by most server calls; ReloadPlayerProgressFromServer does nothing while it is false
    /// and clears it only after the main player's progress loads successfully.
    /// </summary>
    public bool NeedToRefreshPlayerProgress { get; set; }
    public bool PlayerStatsCached
    {
        get
        {
            // True only when the main player's progress exists and already carries online stats.
            return Singleton<MenuSelections>.Instance.MainPlayerProgress != null && Singleton<MenuSelections>.Instance.MainPlayerProgress.OnlineStats != null;
        }
    }

    public bool NeedToShowDailyRewards { get; set; }
    /// <summary>
    /// Set when a Steam ticket request starts and cleared when the handle is invalid, when Steam
    /// answers for the current handle, or when the ticket is delivered; while true,
    /// RequestAuthTicket returns without asking again.
    /// </summary>
    public bool WaitingForAuthTicket { get; private set; }
    /// <summary>
    /// Pending session invite; Update keeps acting on it each frame until other code clears it with
    /// ClearInvitedSession.
    /// </summary>
    public SessionInviteInfo SessionInvite { get; private set; }
    /// <summary>
    /// Host data for a play-together launch; Update treats it as pending while createLobbyProcessed
    /// is false.
    /// </summary>
    public PlayTogetherHostInfo PlayTogetherInfo { get; private set; }

    /// <summary>
    /// Raised once SteamInitializeLeaderboards has tried every configured name, whether or not each
    /// one was found.
    /// </summary>
    public event Action OnLeaderboardsLoaded;

    protected void OnApplicationQuit()
    {
        // Steam callbacks are unregistered and pending call results cancelled when the application
        // quits.
        OnDestroySteam();
    }

    private void Update()
    {
        // Nothing runs, not even Steam_Update, until the entry point exists.
        if (!EntryPoint.Instance)
        {
            return;
        }
        // Pending invites are acted on only when no load is in progress and the main player's data
        // is fully loaded.
        if (!EntryPoint.Instance.IsLoading && Singleton<MenuSelections>.Instance != null && Singleton<MenuSelections>.Instance.MainPlayerSetup != null && Singleton<MenuSelections>.Instance.MainPlayerSetup.AllDataLoaded)
        {
            // With no main menu controller (for example during gameplay) handling goes on; with
            // one, it must have finished initializing.
            if (BaseMenuController<MainMenuController>.Instance == null || BaseMenuController<MainMenuController>.Instance.ControllerInitialized)
            {
                if (SessionInvite != null || (PlayTogetherInfo != null && !PlayTogetherInfo.createLobbyProcessed))
                {
                    // Leaving a joined or searching session comes first; on later frames the state
                    // reads Initialized and the branch below moves to the main menu if needed.
                    if (Brawlout.Multiplayer.MultiplayerSession.Instance.State == Brawlout.Multiplayer.SessionState.SessionJoined || Brawlout.Multiplayer.MultiplayerSession.Instance.State == Brawlout.Multiplayer.SessionState.FindingSession)
                    {
                        Brawlout.Multiplayer.MultiplayerSession.Instance.Reinitialize(Brawlout.Multiplayer.SessionLeftReason.JoiningOtherSession);
                    }
                    else if (Brawlout.Multiplayer.MultiplayerSession.Instance.State == Brawlout.Multiplayer.SessionState.Initialized)
                    {
                        // During gameplay the main menu is loaded and this frame ends early,
                        // skipping Steam_Update; the invite stays set so handling resumes after
                        // the menu has loaded.
                        if (GameplayController.Instance)
                        {
                            EntryPoint.Instance.LoadMainMenu(true);
                            return;
                        }
                        BaseMenuView currentView = BaseMenuController<MainMenuController>.Instance.GetActivePage();
                        // On any menu page other than the main menu view, the main menu is
                        // reloaded; once on the main menu view, this method does nothing more with
                        // the invite.
                        if (currentView != null && currentView != BaseMenuController<MainMenuController>.Instance.mainMenuView)
                        {
                            EntryPoint.Instance.LoadMainMenu(true);
                            return;
                        }
                    }
                }
            }
        }
        // Runs on every frame that reaches this point, including frames where no invite is
        // pending.
        Steam_Update();
    }

    /// <summary>
    /// Calls to this method, and the building of their message argument, are removed by the
    /// compiler unless the DEBUG_MULTIPLAYER symbol is defined.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG_MULTIPLAYER")]
    public static void LOG(string message)
    {
        PlatformHelper.LOG("[OnlineHelper]: " + message);
    }


    public void Initialize()
    {
        // _initialized mirrors the Steam_Initialize result, so once Steam has set up, later calls
        // return here; if Steam failed, StartOnline stays a no-op.
        if (_initialized)
        {
            return;
        }
        _leaderboardsLoaded = false;
        _serverTime = 0;

        // Eight player slots, numbered 0 to 7, are hooked; a missing setup is logged and skipped
        // rather than stopping the loop.
        for (int i = 0; i < 8; i++)
        {
            PlayerSetup pSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(i);
            if (pSetup != null)
            {
                pSetup.OnLobbyStatusChanged += OnPlayerLobbyStatusChange;
            }
            else
            {
                Debug.LogError("Player Setup NULL :" + i);
            }
        }
        // Every change of main player data runs OnMainPlayerDataChanged, which restarts the online
        // flow through StartOnline.
        Singleton<MenuSelections>.Instance.OnMainPlayerDataChanged += OnMainPlayerDataChanged;

        _initialized = Steam_Initialize();
    }

    public void StartOnline()
    {
        // Initialize must have succeeded first; otherwise Steam callbacks and ticket handling are
        // not in place.
        if (!_initialized)
        {
            return;
        }

        // Online work waits until the EULA_SHOWN preference equals 1; any other value, including
        // the default 0, stops here.
        if (Singleton<MenuSelections>.Instance.MainPrefs.GetInt("EULA_SHOWN", 0) != 1)
        {
            return;
        }

        // The old ticket is dropped before a new one is requested, so AuthTicket never returns a
        // ticket from an earlier start.
        _authTicket = null;
        // With no platform set on BeldeTecApi, leaderboards load when Steam is up and the server
        // connection is set up; with one that is available, the connection is shut down so the new
        // ticket below reconnects it.
        if (BeldeTecApi.Platform == null)
        {
            if (SteamManager.Initialized)
            {
                StartCoroutine(SteamInitializeLeaderboards());
            }
            InitBrawloutServer();
        }
        else if (BeldeTecApi.IsAvailable)
        {
            DisconnectFromBrawloutServer();
        }

        RequestAuthTicket();
    }

    public void RequestAuthTicket()
    {
        // Skipped while a request is pending, or when there is no main player or its online ID is
        // still 0.
        if (WaitingForAuthTicket || Singleton<MenuSelections>.Instance.MainPlayerSetup == null || Singleton<MenuSelections>.Instance.MainPlayerSetup.OnlinePlayerID == 0)
        {
            return;
        }
        WaitingForAuthTicket = true;
        Steam_GetAuthTicket();
    }

    private void OnAuthTicketReceived(string authTicket)
    {
        // The wait ends whatever the outcome; an empty ticket flags an authentication error on
        // BeldeTecApi instead of storing anything.
        WaitingForAuthTicket = false;
        if (!string.IsNullOrEmpty(authTicket))
        {
            _authTicket = authTicket;
            // Reconnection starts only if the backend is not already available; an available
            // connection keeps running.
            if (!BeldeTecApi.IsAvailable)
            {
                BeldeTecApi.TryReconnect(true);
            }
        }
        else
        {
            BeldeTecApi.AuthenticationError = true;
        }
    }

    public void InitBrawloutServer()
    {
        // The handler is attached before Initialize runs, so it is in place for any availability
        // change that Initialize triggers.
        BeldeTecApi.OnBeldeTecAvailable += BeldeTecApi_OnBeldeTecAvailable;
        BeldeTecApi.Initialize(gameObject.AddComponent<BrawloutServerUnity>());
    }

    /// <summary>
    /// Clears the ticket even when no connection is open, so the next StartOnline or
    /// RequestAuthTicket starts from no ticket.
    /// </summary>
    public void DisconnectFromBrawloutServer()
    {
        _authTicket = null;
        if (BeldeTecApi.IsAvailable)
        {
            BeldeTecApi.ShutDown(false);
        }
    }

    public Texture2D GetPlayerAvatar()
    {
        // The avatar is cached once loaded; a handle of 0 or less leaves it null, so a later call
        // asks Steam again.
        if (_profileAvatar == null && SteamManager.Initialized)
        {
            int img = Steamworks.SteamFriends.GetLargeFriendAvatar(Steamworks.SteamUser.GetSteamID());
            if (img > 0)
            {
                _profileAvatar = GetSteamImage(img);
            }
        }
        return _profileAvatar;
    }

    /// <summary>
    /// Maps the game's request type to Steam's; any type not listed, including the global one, uses
    /// the global request. Returns false when leaderboards are not loaded or the name is unknown.
    /// </summary>
    public bool GetLeaderboardEntries(string leaderboardName, LeaderboardRequestType requestType, int rangeStart, int rangeEnd, Action<LeaderboardEntry[]> onFinished)
    {
        Steamworks.ELeaderboardDataRequest requestType2 = Steamworks.ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal;
        switch (requestType)
        {
            case LeaderboardRequestType.AroundUser:
                requestType2 = Steamworks.ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser;
                break;
            case LeaderboardRequestType.Friends:
                requestType2 = Steamworks.ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends;
                break;
        }
        return SteamGetLeaderboardEntries(leaderboardName, requestType2, rangeStart, rangeEnd, onFinished);
    }

    public bool GetLeaderboardEntry(string leaderboardName, Action<LeaderboardEntry[]> onFinished)
    {
        // Asks for the user's own row only, through a zero range around the user (see
        // SteamGetLeaderboardEntry).
        return SteamGetLeaderboardEntry(leaderboardName, onFinished);
    }

    private void OnPlayerLobbyStatusChange(PlayerLobbyStatus oldVal, PlayerLobbyStatus newVal)
    {
        // Lobby status changes affect rich presence only when several accounts are supported.
        if (!Singleton<MenuSelections>.Instance.MultiAccountSupport)
        {
            return;
        }

        // Only moves into or out of OutOfLobby count: for example a move from OutOfLobby to any
        // other status triggers an update, while a move between two in-lobby statuses does not.
        if (oldVal == PlayerLobbyStatus.OutOfLobby || newVal == PlayerLobbyStatus.OutOfLobby)
        {
            if (newVal != oldVal)
            {
                // While a match replay exists and is not recording, presence is left as it is.
                if (GameplayController.Instance)
                {
                    if (GameplayController.Instance.MatchReplay != null && !GameplayController.Instance.MatchReplay.IsRecording)
                    {
                        return;
                    }
                }
                InGameStatusUpdated();
            }
        }
    }

    private void InGameStatusUpdated()
    {
        // The stored status is sent, not the lobby values, so the same text is pushed again after
        // a lobby change.
        Steam_UpdateRichPresence(_inGameStatus);
    }

    /// <summary>
    /// The server answers with milliseconds since EPOCH; a missing or unparsable "time" is logged
    /// and reported through failure, like a failed request.
    /// </summary>
    private void GetBrawloutServerTime(Action<DateTime> success, Action failure)
    {
        BeldeTec.Core.BeldeTecRequest req = new BeldeTec.Core.BeldeTecRequest("GetCurrentTimeRequest");
        req.Send((BeldeTecObject res) =>
        {
            try
            {
                success.InvokeSafe(EPOCH.AddMilliseconds(System.Convert.ToInt64(res.Get("time"))));
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                failure.InvokeSafe();
            }
        }, res =>
        {
            failure.InvokeSafe();
        });
    }

    public void CheckForDailyObjectives(Action callback = null)
    {
        if (_checkingForDailyObjectives)
        {
            return;
        }
        // The objective list is initialized on every call before any check runs.
        ObjectivesList.Init();
        // The new daily set is due one minute after the stored nextDay, itself milliseconds since
        // EPOCH; a nextDay of midnight means a new set is made only after 00:01.
        DateTime nextDay = EPOCH.AddMilliseconds(Singleton<MenuSelections>.Instance.MainPlayerProgress.Daily.nextDay).AddMinutes(1);
        // GetRealTime uses the server clock once it is known, so changing the device clock does
        // not trigger a new set early.
        if (GetRealTime() > nextDay)
        {
            _checkingForDailyObjectives = true;
            List<ObjectiveData> rndObjectives = ObjectivesList.GenerateNewDailyObjectives();
            // On success the reward screen is shown or queued and objectives are refreshed; on
            // failure only the guard is cleared, and the callback runs in both cases.
            SetDailyObjectives(rndObjectives, success =>
            {
                _checkingForDailyObjectives = false;
                if (success)
                {
                    if (BaseMenuController<MainMenuController>.Instance)
                    {
                        BaseMenuController<MainMenuController>.Instance.ShowDailyRewards();
                    }
                    else
                    {
                        // With no main menu controller, the reward screen is queued through
                        // NeedToShowDailyRewards for menu code to show later.
                        NeedToShowDailyRewards = true;
                    }
                    ObjectivesList.RefreshDailyObjectives();
                    AchievementsManager.UpdateObjectives();
                }
                callback.InvokeSafe();
            });
        }
        else
        {
            // The stored set is still current, so the rewards are shown and objectives refreshed
            // without a server call.
            if (BaseMenuController<MainMenuController>.Instance)
            {
                BaseMenuController<MainMenuController>.Instance.ShowDailyRewards();
            }
            else
            {
                NeedToShowDailyRewards = true;
            }
            ObjectivesList.RefreshDailyObjectives();
            AchievementsManager.UpdateObjectives();
            callback.InvokeSafe();
        }
    }

    private void SetDailyObjectives(List<ObjectiveData> newObjectives, Action<bool> callback)
    {
        // Without a backend connection the callback gets false at once and nothing local changes.
        if (!BeldeTecApi.IsAvailable)
        {
            callback.InvokeSafe(false);
            return;
        }
        BeldeTec.Core.BeldeTecRequest req = new BeldeTec.Core.BeldeTecRequest("SetDailyObjectivesRequest");
        // The objectives are sent as compact JSON, with no indentation.
        req.Add("obj", JsonHelper.SerializeObject(newObjectives, Formatting.None));
        req.Send((BeldeTecObject res) =>
        {
            // Local progress is updated only after the server accepts: the new nextDay and
            // loginDay come from the reply, the reward is marked unclaimed, and daily online stats
            // are reset.
            PlayerProgressInfo mainPlayer = Singleton<MenuSelections>.Instance.MainPlayerProgress;
            mainPlayer.Daily.nextDay = Convert.ToInt64(res.Get("nextDay"));
            mainPlayer.Daily.Objectives = newObjectives;
            mainPlayer.Daily.loginDay = Convert.ToInt32(res.Get("loginDay"));
            mainPlayer.Daily.receivedReward = false;
            if (mainPlayer.OnlineStats != null)
            {
                mainPlayer.OnlineStats.Daily = new OnlineStats();
            }
            ObjectivesList.RefreshDailyObjectives();
            callback.InvokeSafe(true);
        }, (BeldeTecObject res) =>
        {
            // A rejected request marks progress for a full reload, since local and server data may
            // differ.
            NeedToRefreshPlayerProgress = true;
            callback.InvokeSafe(false);
        });
    }

    public DateTime GetRealTime()
    {
        // Server time plus seconds elapsed locally: with _serverTime = 1,000,000,000,000 ms read
        // at 10 s, a call at 25 s returns EPOCH plus 1,000,000,000,000 ms plus 15 s.
        if (_serverTime > 0 && _serverTimeAt > 0)
        {
            return EPOCH.AddMilliseconds(_serverTime).AddSeconds(Time.realtimeSinceStartup - _serverTimeAt);
        }
        // Device UTC time is used until the backend has supplied a time.
        return DateTime.UtcNow; 
    }

    private void UpdateRankedLeaderboardForMainPlayer()
    {
        string leaderboardName = string.Empty;
        int matchCount = 0;
        // Picks the character key with the most started ranked matches; a tie keeps the first one
        // met, and with no stats or no matches the name stays empty.
        if (Singleton<MenuSelections>.Instance.MainPlayerProgress.OnlineStats != null && Singleton<MenuSelections>.Instance.MainPlayerProgress.OnlineStats.Ranked.characters != null)
        {
            foreach (KeyValuePair<string, OnlinePlayerCharacterStats> character in Singleton<MenuSelections>.Instance.MainPlayerProgress.OnlineStats.Ranked.characters)
            {
                if (character.Value.startedMatches > matchCount)
                {
                    matchCount = character.Value.startedMatches;
                    leaderboardName = character.Key;
                }
            }
        }
    }

    /// <summary>
    /// Reports the server's "success" flag on a reply, and false when offline or when the request
    /// fails.
    /// </summary>
    public void UnlockServerItems(List<int> ids, Action<bool> callback)
    {
        if (!BeldeTecApi.IsAvailable)
        {
            callback.InvokeSafe(false);
            return;
        }
        BeldeTec.Core.BeldeTecRequest req = new BeldeTec.Core.BeldeTecRequest("UnlockItemsRequest");
        req.Add("ids", ids);
        req.Send((BeldeTecObject res) =>
        {
            callback.InvokeSafe(res.GetBool("success"));
        }, (BeldeTecObject res) =>
        {
            callback.InvokeSafe(false);
        });
        
    }

    public void OnPlayTogetherHostEvent(PlayTogheterInvitee[] playersToInvite)
    {
        // A new host event replaces any earlier one and marks it unprocessed, so Update starts
        // handling it.
        PlayTogetherInfo = new PlayTogetherHostInfo{ invitees = playersToInvite, createLobbyProcessed = false };
    }

    public void OnInvitedToSession(string sessionHandle, ulong invitedPlayerId, ulong senderPlayerId, string senderPlayerName = null, bool acceptedInvitation = true)
    {
        // An invite with an empty session handle or an invited ID of 0 is ignored.
        if (!string.IsNullOrEmpty(sessionHandle) && invitedPlayerId > 0)
        {
            // This relies on session states after Initialized in the enum meaning the player is in
            // or near a session.
            if (senderPlayerId > 0 && Brawlout.Multiplayer.MultiplayerSession.Instance && Brawlout.Multiplayer.MultiplayerSession.Instance.State > Brawlout.Multiplayer.SessionState.Initialized)
            {
                Brawlout.Multiplayer.MultiplayerStation station = Brawlout.Multiplayer.MultiplayerSession.Instance.GetStation(senderPlayerId);
                if (station == null)
                {
                    station = Brawlout.Multiplayer.MultiplayerSession.Instance.GetWaitingStation(senderPlayerId);
                }
                // If the sender is already in this session, as a station or a waiting station, the
                // invite is dropped and any pending invite is cleared.
                if (station != null)
                {
                    ClearInvitedSession();
                    return;
                }
            }
            SessionInviteInfo invite = new SessionInviteInfo
            {
                sessionHandle = sessionHandle,
                invitedPlayerId = invitedPlayerId,
                senderPlayerId = senderPlayerId,
                senderPlayerName = senderPlayerName,
                acceptedInvitation = acceptedInvitation
            };
            // When the sender is known but unnamed, SessionInvite is set only after the name
            // arrives; invites with sender 0, such as command-line ones, are stored at once.
            if (senderPlayerId > 0 && string.IsNullOrEmpty(senderPlayerName))
            {
                if (Singleton<MenuSelections>.Instance.MainPlayerSetup != null) //it should always be the case !!!
                {
                    GetOnlinePlayerName(senderPlayerId, pn =>
                    {
                        invite.senderPlayerName = pn;
                        SessionInvite = invite;
                    });
                }
                else
                {
                    // The invite is parked until main player data changes, and
                    // PopulateInviteSenderName finishes it then.
                    inviteWaiting = invite;
                    Singleton<MenuSelections>.Instance.OnMainPlayerDataChanged += PopulateInviteSenderName;
                }
            }
            else
            {
                SessionInvite = invite;
            }
        }
    }

    /// <summary>
    /// Ignores null setups; on the first non-null one it unsubscribes and then looks up the parked
    /// sender's name.
    /// </summary>
    private void PopulateInviteSenderName(PlayerSetup newMainPlayerSetup)
    {
        if (newMainPlayerSetup != null)
        {
            Singleton<MenuSelections>.Instance.OnMainPlayerDataChanged -= PopulateInviteSenderName;
            GetOnlinePlayerName(inviteWaiting.senderPlayerId, pn =>
            {
                inviteWaiting.senderPlayerName = pn;
                SessionInvite = inviteWaiting;
                inviteWaiting = null;
            });
        }
    }

    /// <summary>
    /// Returns true when the name will come later from a persona-state callback, and false when the
    /// callback has already run, with a name or with null for an invalid ID.
    /// </summary>
    public bool GetOnlinePlayerName(ulong playerId, Action<string> callback)
    {
        return STEAM_GetOnlinePlayerName(new Steamworks.CSteamID(playerId), callback);
    }

    /// <summary>
    /// Drops the pending invite, which stops Update from acting on it.
    /// </summary>
    public void ClearInvitedSession()
    {
        SessionInvite = null;
    }

    public void ClearPlayTogehterInfo()
    {
        PlayTogetherInfo = null;
    }

    public Brawlout.Multiplayer.SessionAttribute[] GetPrivateLobbyAttributes()
    {
        // Two attributes tag private lobbies: the application version as an unsigned number and a
        // fixed gameType value.
        return new Brawlout.Multiplayer.SessionAttribute[] {
                new Brawlout.Multiplayer.SessionAttribute{
                    name = "version",
                    value = NordevexTools.AppVersionToUInt()
                },
                new Brawlout.Multiplayer.SessionAttribute{
                    name = "gameType",
                    value = 3u
                }
            };
    }

    public static string GetRichPresenceMappging(InGameStatus presenceType)
    {
        // Nothing maps to an empty string and unlisted statuses to null; Steam_UpdateRichPresence
        // clears presence for both.
        switch (presenceType)
        {
            case InGameStatus.MainMenu:
                return "IN_MAIN_MENU";
            case InGameStatus.PlayingAI:
                return "PLAYING_VS_AI";
            case InGameStatus.PlayingArcadeEasy:
                return "PLAYING_ARCADE_EASY_MATCH";
            case InGameStatus.PlayingArcadeHard:
                return "PLAYING_ARCADE_HARD_MATCH";
            case InGameStatus.PlayingArcadeMedium:
                return "PLAYING_ARCADE_MEDIUM_MATCH";
            case InGameStatus.PlayingCouch:
                return "PLAYING_COUCH_MATCH";
            case InGameStatus.PlayingOnline:
                return "PLAYING_ONLINE_MATCH";
            case InGameStatus.PlayingRanked:
                return "PLAYING_RANKED_MATCH";
            case InGameStatus.PlayingPractice:
                return "PRACTICING_ADVANCED_SKILLS";
            case InGameStatus.Lobby:
                return "WAITING_IN_ONLINE_PRIVATE_LOBBY";
            case InGameStatus.Nothing:
                return string.Empty;
        }
        return null;
    }

    public void ReloadPlayerProgressFromServer()
    {
        if (!NeedToRefreshPlayerProgress)
        {
            return;
        }
        // Captured before loading, because the load marks progress as coming from the server.
        bool firstTime = !Singleton<MenuSelections>.Instance.MainPlayerSetup.platformData.ProgressLoadedFromServer;
        int oldElo = 0;
        // The previous elo is kept so the leaderboard is updated only when the reload changes it.
        if (Singleton<MenuSelections>.Instance.MainPlayerProgress != null && Singleton<MenuSelections>.Instance.MainPlayerProgress.OnlineStats != null)
        {
            oldElo = Singleton<MenuSelections>.Instance.MainPlayerProgress.OnlineStats.Ranked.elo;
        }
        // A zero online ID is only logged; the load is still attempted.
        if (Singleton<MenuSelections>.Instance.MainPlayerSetup.OnlinePlayerID == 0)
        {
            Debug.LogError("OnlineID not set for main player so no progress loaded from server!");
        }
        Singleton<MenuSelections>.Instance.MainPlayerSetup.platformData.LoadProgressFromServer((success, pData) =>
        {
            if (success)
            {
                // The flag is cleared only on success, so a failed load is tried again on the next
                // call.
                NeedToRefreshPlayerProgress = false;
                AchievementsManager.CheckMatchEndAchievements(pData);
                CheckForDailyObjectives();
                // For example, old elo 1200 and new 1215 triggers an update, as does the very
                // first server load even if the elo is unchanged.
                if ((pData.playerProgressHelper.PlayerProgress.OnlineStats != null && pData.playerProgressHelper.PlayerProgress.OnlineStats.Ranked.elo != oldElo) || firstTime)
                {
                    UpdateRankedLeaderboardForMainPlayer();
                }
            }
        });
        // Other local accounts are loaded only for achievement checks, and their results do not
        // clear the refresh flag.
        if (Singleton<MenuSelections>.Instance.MultiAccountSupport)
        {
            for (int i = 0; i < 8; i++)
            {
                PlayerSetup pSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(i);
                // Skips the main player, anyone sharing the main online ID, and non-playing,
                // CPU-controlled or offline setups.
                if (pSetup != Singleton<MenuSelections>.Instance.MainPlayerSetup && pSetup.IsPlaying && pSetup.ControlledBy == CharacterControllerType.Player && pSetup.OnlinePlayerID > 0 && pSetup.OnlinePlayerID != Singleton<MenuSelections>.Instance.MainPlayerSetup.OnlinePlayerID)
                {
                    pSetup.platformData.LoadProgressFromServer((success, pData) =>
                    {
                        if (success)
                        {
                            AchievementsManager.CheckMatchEndAchievements(pData);
                        }
                    });
                }
            }
        }
    }

    public void OnUserTriesToGetOnline()
    {
        // Starts a reconnect only when the backend is not already available.
        if (!BeldeTecApi.IsAvailable)
        {
            BeldeTecApi.TryReconnect(true);
        }
    }

    public void GetEndGameRewards(bool isOnline, Action<bool> callback)
    {
        // Offline, the callback gets false and no request is built.
        if (!BeldeTecApi.IsAvailable)
        {
            callback.InvokeSafe(false);
            return;
        }

        // totalPlayers counts every character controller, CPU ones included, while only
        // player-controlled ones are added to players.
        LocalGameInfo gameInfo = new LocalGameInfo();
        gameInfo.players = new List<LocalGamePlayerInfo>();
        gameInfo.totalPlayers = GameplayController.Instance.CharacterControllers.Count;
        gameInfo.secondsPlayed = Mathf.RoundToInt(GameplayController.Instance.GameplayTime);
        gameInfo.isOnline = isOnline;
        for (int i = 0, icount = gameInfo.totalPlayers ; i < icount; i++)
        {
            BrawlerCharacterController bcc = GameplayController.Instance.CharacterControllers[i];
            PlayerSetup pSetup = bcc.Player.PlayerSetup;
            if (pSetup.ControlledBy == CharacterControllerType.Player)
            {
                var player = new LocalGamePlayerInfo();
                player.playerId = pSetup.OnlinePlayerIDString;
                player.charId = pSetup.CharacterId;
                player.mastery = Singleton<StoreManager>.Instance.GetCharacterLevel(pSetup.PlayerProgress, pSetup.CharacterId);
                player.othersAvgMastery = Formulas.OtherPlayersAverageLevel(bcc);
                player.stats = bcc.statistics.playerStats;
                gameInfo.players.Add(player);
            }
        }
        gameInfo.cpuAvgLevel = GameplayController.Instance.GetAvgCPULevel();

        // Set before sending, so progress is reloaded whether or not the rewards request succeeds.
        NeedToRefreshPlayerProgress = true;

        BeldeTec.Core.BeldeTecRequest req = new BeldeTec.Core.BeldeTecRequest("GetGameRewardsRequest");
        req.AddString("gameInfo", JsonHelper.SerializeObject(gameInfo, Formatting.None));
        req.Send((BeldeTecObject response) =>
         {
             // The reply arrives later; if gameplay has ended by then, nothing is applied and the
             // callback is not run.
             int bccCount = GameplayController.Instance ? GameplayController.Instance.CharacterControllers.Count : 0;
             if (GameplayController.Instance && bccCount > 0)
             {
                 try
                 {
                     string rewards = response.GetAsString("rewards");
                     List<RewardsNumbers> rewardsList = JsonHelper.DeserializeObject<List<RewardsNumbers>>(rewards);
                     // Rewards are matched to player-controlled controllers in send order: for
                     // controllers [player, CPU, player] the first gets rewards[0], the CPU is
                     // skipped and the third gets rewards[1].
                     int index = 0;
                     for (int i = 0; i < bccCount; i++)
                     {
                         BrawlerCharacterController bcc = GameplayController.Instance.CharacterControllers[i];
                         PlayerSetup pSetup = bcc.Player.PlayerSetup;
                         if (pSetup.ControlledBy == CharacterControllerType.Player && index < rewardsList.Count)
                         {
                             bcc.statistics.rewards = rewardsList[index++];
                             CharacterProgress progress = pSetup.PlayerProgress.EnsureCharacter(pSetup.CharacterId);
                             // Performance and placement bonus XP are added to local character
                             // progress right away, before any reload.
                             progress.xp += bcc.statistics.rewards.bonusXPperformance + bcc.statistics.rewards.bonusXPplacement;
                         }
                     }
                     callback.InvokeSafe(true);
                 }
                 catch (Exception e)
                 {
                     Debug.LogError(e);
                     callback.InvokeSafe(false);
                 }
             }
         },
         (BeldeTecObject response) =>
         {
             callback.InvokeSafe(false);
         });
    }

    public void UpdateAchievement(string playerId, string id, AchievementData achievement, Action<bool, List<ServerRewardItem>> callback = null)
    {
        if (!BeldeTecApi.IsAvailable)
        {
            // The connection error notice appears only when a callback was given and a menu
            // controller is active.
            if (callback != null && GameModeHandler.ActiveMenuController)
            {
                GameModeHandler.ActiveMenuController.ShowErrorNotification(Localization.Get("BRAWLOUT_SERVER_CONNECTION_ERROR"));
            }
            callback.InvokeSafe(false, null);
            return;
        }
        BeldeTec.Core.BeldeTecRequest req = new BeldeTec.Core.BeldeTecRequest("UpdateAchievementRequest");
        // Sends the achievement's progress, completed and claimed values, plus the player ID only
        // when one is given.
        req.AddString("id", id).Add("p", achievement.progress).Add("co", achievement.completed).Add("cl", achievement.claimed);
        if (!string.IsNullOrEmpty(playerId))
        {
            req.AddString("pId", playerId);
        }
        req.Send((response) =>
         {
             List<ServerRewardItem> rewardsItems = null;
             try
             {
                 string rewardsStr = response.GetAsString("rewards");
                 // Rewards are optional; a missing value or a parse error leaves the list null,
                 // and the call still reports success.
                 if (!string.IsNullOrEmpty(rewardsStr))
                 {
                     rewardsItems = JsonHelper.DeserializeObject<List<ServerRewardItem>>(rewardsStr);
                 }
             }
             catch (Exception e)
             {
                 Debug.LogError(e);
             }
             callback.InvokeSafe(true, rewardsItems);
         },
         (response) =>
         {
             // As with offline calls, the notice is shown only when a callback was given.
             if (callback != null && GameModeHandler.ActiveMenuController)
             {
                 GameModeHandler.ActiveMenuController.ShowErrorNotification(Localization.Get("ERROR_CLAIM_REWARD"));
             }
             Debug.LogError("Failed to update achievement " + id + " on server!");
             callback.InvokeSafe(false, null);
         });
    }

    public void UpdateObjective(int idx, ObjectiveData objective, Action<bool, List<ServerRewardItem>> callback = null)
    {
        if (!BeldeTecApi.IsAvailable)
        {
            // Offline handling matches UpdateAchievement, but a server failure below only logs and
            // shows no notice.
            if (callback != null && GameModeHandler.ActiveMenuController)
            {
                GameModeHandler.ActiveMenuController.ShowErrorNotification(Localization.Get("BRAWLOUT_SERVER_CONNECTION_ERROR"));
            }
            callback.InvokeSafe(false, null);
            return;
        }
        BeldeTec.Core.BeldeTecRequest req = new BeldeTec.Core.BeldeTecRequest("UpdateObjectiveRequest");
        // The objective is identified by its index and sends its progress, completed and claimed
        // values.
        req.Add("idx", idx).Add("p", objective.progress).Add("co", objective.completed).Add("cl", objective.claimed);
        req.Send((response) =>
         {
             List<ServerRewardItem> rewardsItems = null;
             try
             {
                 string rewardsStr = response.GetAsString("rewards");
                 if (!string.IsNullOrEmpty(rewardsStr))
                 {
                     rewardsItems = JsonHelper.DeserializeObject<List<ServerRewardItem>>(rewardsStr);
                 }
             }
             catch (Exception e)
             {
                 Debug.LogError(e);
             }
             callback.InvokeSafe(true, rewardsItems);
         },
         (response) =>
         {
             Debug.LogError("Failed to update objective " + idx + " on server!");
             callback.InvokeSafe(false, null);
         });
    }

    public void EquipStoreItem(StoreItem item, string masteryTitleCharacter, StoreTauntEmoji.EmojiPosition emojiPosition = StoreTauntEmoji.EmojiPosition.Left)
    {
        // Nothing is sent while the debug local-progress mode is on.
        if (GameplayController.DEBUG.UseLocalPlayerProgress)
        {
            return;
        }
        if (!BeldeTecApi.IsAvailable)
        {
            // Offline, the player sees an error dialog that returns to the main menu once
            // dismissed.
            GameModeHandler.ActiveMenuController.ShowMessageDialog(Localization.Get("BRAWLOUT_SERVER_CONNECTION_ERROR"), false, () =>
            {
                EntryPoint.Instance.LoadMainMenu(false);
            });
            return;
        }
        HeroInfo charInfo = null;
        if (item)
        {
            charInfo = Singleton<StoreManager>.Instance.GetCharacterByStoreItem(item);
        }
        string type = null;
        if (item)
        {
            // The first matching class sets the type, so the order of these checks matters for
            // types that derive from one another.
            if (item is StoreWinPose)
            {
                type = "winPose";
            }
            else if (item is StoreTaunt)
            {
                type = "taunt";
            }
            else if (item is CharacterColorInfo)
            {
                type = "charColor";
            }
            else if (item is StoreTauntEmoji)
            {
                type = "tauntEmoji";
            }
            else if (item is StorePlayerAvatarIcon)
            {
                type = "avatar";
            }
            else if (item is StoreKnockbackFlyEffect)
            {
                type = "koTrail";
            }
            else if (item is StoreKOEffect)
            {
                type = "ko";
            }
            else if (item is StoreSuperKnockbackEffect)
            {
                type = "koSuper";
            }
        }
        else if (!string.IsNullOrEmpty(masteryTitleCharacter))
        {
            type = "title";
        }
        if (!string.IsNullOrEmpty(type))
        {
            BeldeTec.Core.BeldeTecRequest req = new BeldeTec.Core.BeldeTecRequest("EquipStoreItemRequest");
            // The emoji position is sent for every type, with Left as the default.
            req.AddString("t", type).Add("emojiPos", (int)emojiPosition);
            if (item)
            {
                req.Add("storeId", item.storeID);
            }
            // The character comes from the item when the store knows it, otherwise from the
            // mastery title argument.
            if (charInfo != null)
            {
                req.AddString("cId", charInfo.CharacterId);
            }
            else if (!string.IsNullOrEmpty(masteryTitleCharacter))
            {
                req.AddString("cId", masteryTitleCharacter);
            }

            // A successful reply needs no local change; a failure shows the error dialog and
            // returns to the main menu.
            req.Send(response =>
            {
            }, response =>
            {
                GameModeHandler.ActiveMenuController.ShowMessageDialog(Localization.Get("BRAWLOUT_SERVER_CONNECTION_ERROR"), false, () =>
                {
                    EntryPoint.Instance.LoadMainMenu(false);
                });
            });
        }
    }

    public void OpenPinata(Pinata.PinataType2 pinataType, StoreItem extractedItem, Action<bool> callback)
    {
        if (!BeldeTecApi.IsAvailable)
        {
            if (GameModeHandler.ActiveMenuController)
            {
                GameModeHandler.ActiveMenuController.ShowErrorNotification(Localization.Get("BRAWLOUT_SERVER_CONNECTION_ERROR"));
            }
            callback.InvokeSafe(false);
            return;
        }
        BeldeTec.Core.BeldeTecRequest req = new BeldeTec.Core.BeldeTecRequest("OpenPinataRequest");
        req.Add("t", (int)pinataType).Add("storeId", extractedItem.storeID);
        req.Send(response =>
         {
             // Progress is marked for reload on both outcomes; only success lowers the local
             // pinata count by one.
             NeedToRefreshPlayerProgress = true;
             AddPinataLocal(pinataType, -1);
             callback.InvokeSafe(true);
         },
         response =>
         {
             NeedToRefreshPlayerProgress = true;
             callback.InvokeSafe(false);
         });
    }

    public void BuyPinata(Pinata.PinataType2 pinataType, Action<bool> callback)
    {
        if (!BeldeTecApi.IsAvailable)
        {
            if (GameModeHandler.ActiveMenuController)
            {
                GameModeHandler.ActiveMenuController.ShowErrorNotification(Localization.Get("BRAWLOUT_SERVER_CONNECTION_ERROR"));
            }
            callback.InvokeSafe(false);
            return;
        }
        BeldeTec.Core.BeldeTecRequest req = new BeldeTec.Core.BeldeTecRequest("BuyPinataRequest");
        req.Add("t", (int)pinataType);
        req.Send(response =>
         {
             // The coin cost comes from the server's reply and is subtracted locally, so the shown
             // balance changes before the reload.
             Singleton<MenuSelections>.Instance.MainPlayerProgress.coins -= Convert.ToInt32(response.Get("coins"));
             AddPinataLocal(pinataType, 1);
             NeedToRefreshPlayerProgress = true;
             callback.InvokeSafe(true);
         },
         response =>
         {
             NeedToRefreshPlayerProgress = true;
             callback.InvokeSafe(false);
         });
    }

    public void BuyCharacterVariant(int storeId, Action<bool> callback)
    {
        if (!BeldeTecApi.IsAvailable)
        {
            if (GameModeHandler.ActiveMenuController)
            {
                GameModeHandler.ActiveMenuController.ShowErrorNotification(Localization.Get("BRAWLOUT_SERVER_CONNECTION_ERROR"));
            }
            callback.InvokeSafe(false);
            return;
        }
        BeldeTec.Core.BeldeTecRequest req = new BeldeTec.Core.BeldeTecRequest("BuyVariantRequest");
        req.Add("id", storeId);
        req.Send(response =>
        {
            // The gem cost comes from the reply, and the variant is added to local items before
            // the reload.
            Singleton<MenuSelections>.Instance.MainPlayerProgress.gems -= Convert.ToInt32(response.Get("gems"));
            AddItemLocal(storeId);
            NeedToRefreshPlayerProgress = true;
            callback.InvokeSafe(true);
        },
        response =>
        {
            NeedToRefreshPlayerProgress = true;
            callback.InvokeSafe(false);
        });
    }

    public void AddItemLocal(int itemID)
    {
        // Local edits are skipped in debug local-progress mode.
        if (GameplayController.DEBUG.UseLocalPlayerProgress)
        {
            return;
        }

        // The item is added only if it is not already listed, so repeated calls never duplicate
        // it.
        if (Singleton<MenuSelections>.Instance.MainPlayerProgress.items.IndexOf(itemID) < 0)
        {
            Singleton<MenuSelections>.Instance.MainPlayerProgress.items.Add(itemID);
        }
    }

    public void AddPinataLocal(Pinata.PinataType2 pinataType, int count)
    {
        if (GameplayController.DEBUG.UseLocalPlayerProgress)
        {
            return;
        }

        // The new count is the store's current count plus the change: a count of 2 with count = -1
        // stores 1.
        int pType = (int)pinataType;
        int pCount = Singleton<StoreManager>.Instance.GetPinataCount(pinataType);
        pCount += count;
        // Writes over an existing key or adds a new one, so the first pinata of a type also works.
        if (Singleton<MenuSelections>.Instance.MainPlayerProgress.pinatas.ContainsKey(pType))
        {
            Singleton<MenuSelections>.Instance.MainPlayerProgress.pinatas[pType] = pCount;
        }
        else
        {
            Singleton<MenuSelections>.Instance.MainPlayerProgress.pinatas.Add(pType, pCount);
        }
    }

    public void ClaimDailyReward(Action<bool> callback)
    {
        if (!BeldeTecApi.IsAvailable)
        {
            if (GameModeHandler.ActiveMenuController)
            {
                GameModeHandler.ActiveMenuController.ShowErrorNotification(Localization.Get("BRAWLOUT_SERVER_CONNECTION_ERROR"));
            }
            callback.InvokeSafe(false);
            return;
        }
        BeldeTec.Core.BeldeTecRequest req = new BeldeTec.Core.BeldeTecRequest("ClaimDailyRewardRequest");
        req.Send(res =>
        {
            // The reward is marked received locally right away, and progress is also marked for
            // reload.
            Singleton<MenuSelections>.Instance.MainPlayerProgress.Daily.receivedReward = true;
            NeedToRefreshPlayerProgress = true;
            callback.InvokeSafe(true);
        }, res =>
        {
            if (GameModeHandler.ActiveMenuController)
            {
                GameModeHandler.ActiveMenuController.ShowErrorNotification(Localization.Get("ERROR_CLAIM_REWARD"));
            }
            callback.InvokeSafe(false);
        });
    }

    public void GetOtherPlayerProgress(string playerId, Action<OtherPlayerProgressInfo> callback)
    {
        // Null is returned for an offline backend, an empty ID, missing data, a parse error or a
        // failed request.
        if (!BeldeTecApi.IsAvailable || string.IsNullOrEmpty(playerId))
        {
            callback.InvokeSafe(null);
            return;
        }
        BeldeTec.Core.BeldeTecRequest req = new BeldeTec.Core.BeldeTecRequest("GetOtherPlayerProgressRequest");
        req.AddString("pId", playerId);
        req.Send((response) =>
         {
             try
             {
                 OtherPlayerProgressInfo progress = null;
                 string data = response.GetAsString("data");
                 if (data != null)
                 {
                     progress = (OtherPlayerProgressInfo)JsonHelper.DeserializeObject<OtherPlayerProgressInfo>(data);
                 }
                 callback.InvokeSafe(progress);
             }
             catch (Exception e)
             {
                 Debug.LogError(e);
                 callback.InvokeSafe(null);
             }
         },
        (res) =>
        {
            callback.InvokeSafe(null);
        });
    }

    private void OnMainPlayerDataChanged(PlayerSetup mainPlayerSetup)
    {
        // Progress is marked for reload only when this setup has not loaded it from the server
        // yet.
        if (!mainPlayerSetup.platformData.ProgressLoadedFromServer)
        {
            NeedToRefreshPlayerProgress = true;
        }
        // Restarts the online flow, which clears the ticket and requests a new one.
        StartOnline();
    }

    private void BeldeTecApi_OnBeldeTecAvailable(bool oldAvail, bool newAvail)
    {
        // Any change in availability drops the ticket, so a new one must be requested.
        _authTicket = null;
        if (newAvail)
        {
            // Forced to true so the reload below always runs after a connection.
            NeedToRefreshPlayerProgress = true;
            ReloadPlayerProgressFromServer();
            string geoString = BeldeTecApi.AuthResponse.GetAsString("geo");
            if (!string.IsNullOrEmpty(geoString))
            {
                ServerGeo = JsonConvert.DeserializeObject<Dictionary<string, object>>(geoString);
            }
            // Server time is read from the auth response together with the local clock mark used
            // by GetRealTime.
            _serverTime = Convert.ToInt64(BeldeTecApi.AuthResponse.Get("time"));
            _serverTimeAt = Time.realtimeSinceStartup;
        }
    }

    /// <summary>
    /// A Steam lobby invite waiting to be shown; _isShowingInvite stops the dialog from opening
    /// again while it is on screen.
    /// </summary>
    private bool _isShowingInvite;
    private Steamworks.CSteamID _invitedToLobby;
    private Steamworks.CSteamID _invitedBy;
    private string _invitedByName;

    private void Steam_Update()
    {
        // The dialog opens only once the sender's name has arrived and no loading is in progress.
        if (!_isShowingInvite && !EntryPoint.Instance.IsLoading && _invitedToLobby.IsValid() && _invitedToLobby.IsLobby() && !string.IsNullOrEmpty(_invitedByName))
        {
            STEAM_ShowLobbyInvite();
        }
    }
    /// <summary>
    /// Callback handles are kept so OnDestroySteam can unregister them; they stay null when Steam
    /// failed to initialize.
    /// </summary>
    private Steamworks.Callback<Steamworks.PersonaStateChange_t> _personaStateChangeCallback;
    private Steamworks.Callback<Steamworks.GameLobbyJoinRequested_t> _lobbyJoinRequestedCallback;
    private Steamworks.Callback<Steamworks.LobbyInvite_t> _lobbyInviteCallback;
    private Steamworks.Callback<Steamworks.GetAuthSessionTicketResponse_t> _getAuthTicketCallback;
    private Dictionary<string, Steamworks.SteamLeaderboard_t> _leaderboards;
    /// <summary>
    /// Handle of the latest ticket request; Steam responses for any other handle are ignored.
    /// </summary>
    private Steamworks.HAuthTicket _hAuthTicket;
    /// <summary>
    /// Base64 ticket waiting for Steam to confirm its handle.
    /// </summary>
    private string _tempAuthTicket;

    private bool Steam_Initialize()
    {
        // All Steam state, including the name request queue, is created only here, and only when
        // Steam is up.
        if (SteamManager.Initialized)
        {
            _tempAuthTicket = null;
            _invitedToLobby = _invitedBy = Steamworks.CSteamID.Nil;
            _getNameRequests = new Dictionary<Steamworks.CSteamID, List<Action<string>>>();
            _personaStateChangeCallback = Steamworks.Callback<Steamworks.PersonaStateChange_t>.Create(OnPersonaStateChange);
            _lobbyJoinRequestedCallback = Steamworks.Callback<Steamworks.GameLobbyJoinRequested_t>.Create(OnLobbyJoinRequested);
            _lobbyInviteCallback = Steamworks.Callback<Steamworks.LobbyInvite_t>.Create(OnLobbyInvite);
            _getAuthTicketCallback = Steamworks.Callback<Steamworks.GetAuthSessionTicketResponse_t>.Create(OnGetAuthTicket);
            // A lobby ID passed on the command line is turned into an invite during startup.
            STEAM_CheckForInviteInCommandArgs();
            return true;
        }

        return false;
    }

    public void STEAM_CheckForInviteInCommandArgs()
    {
        string[] cmdArgs = Environment.GetCommandLineArgs();
        // Looks for "+connect_lobby" followed by a lobby ID; a missing, unparsable or zero ID is
        // ignored.
        int idx = Array.IndexOf(cmdArgs, "+connect_lobby");
        if (idx > -1 && cmdArgs.Length > idx + 1)
        {
            ulong lobbyId = 0;
            ulong.TryParse(cmdArgs[idx + 1], out lobbyId);
            if (lobbyId != 0)
            {
                Steamworks.CSteamID lobby = new Steamworks.CSteamID(lobbyId);

                // The sender ID is 0, so the invite is stored without a name lookup.
                OnInvitedToSession(lobbyId.ToString(), Steamworks.SteamUser.GetSteamID().m_SteamID, 0, null, true);
            }
        }
    }

    private void Steam_GetAuthTicket()
    {
        uint size;
        // The ticket is written into a 1024-byte buffer, and only the first size bytes are kept.
        byte[] ticketBuffer = new byte[1024];
        _hAuthTicket = Steamworks.SteamUser.GetAuthSessionTicket(ticketBuffer, 1024, out size);
        if (_hAuthTicket != Steamworks.HAuthTicket.Invalid && size > 0)
        {
            byte[] ticket = new byte[size];
            Array.Copy(ticketBuffer, ticket, size);
            // This is held in a temporary field until OnGetAuthTicket matches the handle. If the
            // handle is invalid or the size is zero, nothing is stored, and WaitingForAuthTicket
            // is cleared so a later request can run.
            _tempAuthTicket = Convert.ToBase64String(ticket);
        }
        else
        {
            WaitingForAuthTicket = false;
        }
    }

    private IEnumerator SteamInitializeLeaderboards()
    {
        // The table is rebuilt on each start, so leaderboard names from an earlier run are
        // dropped.
        _leaderboards = new Dictionary<string, Steamworks.SteamLeaderboard_t>();
        if (loadLeaderboards != null)
        {
            for (int i = 0, count = loadLeaderboards.Length; i < count; i++)
            {
                string leaderboardName = loadLeaderboards[i];
                if (!string.IsNullOrEmpty(leaderboardName))
                {
                    // Lookups run one after another, because they share the single find call
                    // result and the _loading fields.
                    yield return StartCoroutine(SteamLoadLeaderboard(leaderboardName));
                }
            }
        }
        _leaderboardsLoaded = true;
        OnLeaderboardsLoaded.InvokeSafe();
    }

    /// <summary>
    /// Single call result and loading fields shared by every lookup; only one lookup may run at a
    /// time.
    /// </summary>
    private Steamworks.CallResult<Steamworks.LeaderboardFindResult_t> _leaderboardFindCall = new Steamworks.CallResult<Steamworks.LeaderboardFindResult_t>();
    private bool _loadingLeaderboardFinished;
    private Steamworks.SteamLeaderboard_t _loadingLeaderboard;
    private string _loadingLeaderboardName;

    private IEnumerator SteamLoadLeaderboard(string leaderboardName)
    {
        _loadingLeaderboardName = leaderboardName;
        _loadingLeaderboardFinished = false;

        var apiCall = Steamworks.SteamUserStats.FindLeaderboard(leaderboardName);
        _leaderboardFindCall.Set(apiCall, new Steamworks.CallResult<Steamworks.LeaderboardFindResult_t>.APIDispatchDelegate(OnLeaderboardFindResult));

        // Polls once per frame until OnLeaderboardFindResult marks the lookup finished.
        while (!_loadingLeaderboardFinished)
        {
            yield return null;
        }

        // A leaderboard that was not found has its name cleared and is not added; names must be
        // unique, since Dictionary.Add throws on a repeated key.
        if (_loadingLeaderboardName != null)
        {
            _leaderboards.Add(_loadingLeaderboardName, _loadingLeaderboard);
        }
    }

    private void OnDestroySteam()
    {
        // Each handle is checked, because none exist when Steam failed to initialize.
        if (_personaStateChangeCallback != null)
        {
            _personaStateChangeCallback.Unregister();
        }
        if (_lobbyJoinRequestedCallback != null)
        {
            _lobbyJoinRequestedCallback.Unregister();
        }
        if (_lobbyInviteCallback != null)
        {
            _lobbyInviteCallback.Unregister();
        }
        if (_getAuthTicketCallback != null)
        {
            _getAuthTicketCallback.Unregister();
        }
        if (_leaderboardFindCall.IsActive())
        {
            _leaderboardFindCall.Cancel();
        }
        if (_leaderboardScoresDownloadedCall.IsActive())
        {
            _leaderboardScoresDownloadedCall.Cancel();
        }
    }

    public Texture2D GetSteamImage(int imgID)
    {
        uint width;
        uint height;
        bool success;
        if (SteamManager.Initialized && imgID > 0)
        {
            success = Steamworks.SteamUtils.GetImageSize(imgID, out width, out height);
            if (success)
            {
                int imageWidth = (int)width;
                int imageHeight = (int)height;
                // RGBA uses 4 bytes per pixel: a 184 by 184 image needs 135,424 bytes.
                int imageSize = 4 * imageWidth * imageHeight;
                byte[] image = new byte[imageSize];
                success = Steamworks.SteamUtils.GetImageRGBA(imgID, image, imageSize);
                if (success)
                {
                    Texture2D texture = new Texture2D(imageWidth, imageHeight, TextureFormat.RGBA32, false);
                    texture.LoadRawTextureData(image);
                    // Row t is swapped with row height-1-t for the top half, reversing row order
                    // because Unity textures start at the bottom row; for height 5 rows 0 and 4
                    // and rows 1 and 3 swap, and row 2 stays.
                    for (int t = 0; t < texture.height / 2; t++)
                    {
                        for (int s = 0; s < texture.width; s++)
                        {
                            var tempColor = texture.GetPixel(s, t);
                            texture.SetPixel(s, t, texture.GetPixel(s, texture.height - 1 - t));
                            texture.SetPixel(s, texture.height - 1 - t, tempColor);
                        }
                    }
                    texture.Apply();
                    return texture;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// False means leaderboards are not loaded or the name is unknown; true means a download has
    /// been queued and its results come later through onFinished.
    /// </summary>
    public bool SteamGetLeaderboardEntries(string leaderboardName, Steamworks.ELeaderboardDataRequest requestType, int rangeStart, int rangeEnd, Action<LeaderboardEntry[]> onFinished)
    {
        if (!_leaderboardsLoaded)
        {
            return false;
        }

        if (!_leaderboards.ContainsKey(leaderboardName))
        {
            return false;
        }

        Steamworks.SteamLeaderboard_t leaderboard = _leaderboards[leaderboardName];
        StartCoroutine(SteamDownloadLeaderboardScores(leaderboard, requestType, rangeStart, rangeEnd, onFinished));

        return true;
    }

    /// <summary>
    /// Same as SteamGetLeaderboardEntries, but asks for the given users' rows.
    /// </summary>
    public bool SteamGetLeaderboardEntriesForUsers(string leaderboardName, Steamworks.CSteamID[] users, int cUsers, Action<LeaderboardEntry[]> onFinished)
    {
        if (!_leaderboardsLoaded)
        {
            return false;
        }

        if (!_leaderboards.ContainsKey(leaderboardName))
        {
            return false;
        }

        Steamworks.SteamLeaderboard_t leaderboard = _leaderboards[leaderboardName];
        StartCoroutine(SteamDownloadLeaderboardScores(leaderboard, users, cUsers, onFinished));

        return true;
    }

    /// <summary>
    /// One shared call result for score downloads; the download coroutines wait while it is active.
    /// </summary>
    private Steamworks.CallResult<Steamworks.LeaderboardScoresDownloaded_t> _leaderboardScoresDownloadedCall = new Steamworks.CallResult<Steamworks.LeaderboardScoresDownloaded_t>();

    private IEnumerator SteamDownloadLeaderboardScores(Steamworks.SteamLeaderboard_t leaderboard, Steamworks.ELeaderboardDataRequest leaderboardRequest, int rangeStart, int rangeEnd, Action<LeaderboardEntry[]> onFinished)
    {
        // Waits a frame at a time until no other download is in flight, then sets the callback and
        // starts this one.
        while (_leaderboardScoresDownloadedCall.IsActive())
        {
            yield return null;
        }

        _onLeaderboardScoresDownloaded = onFinished;
        Steamworks.SteamAPICall_t apiCall = Steamworks.SteamUserStats.DownloadLeaderboardEntries(leaderboard, leaderboardRequest, rangeStart, rangeEnd);
        _leaderboardScoresDownloadedCall.Set(apiCall, new Steamworks.CallResult<Steamworks.LeaderboardScoresDownloaded_t>.APIDispatchDelegate(OnLoaderboardScoresDownloaded));
    }

    private IEnumerator SteamDownloadLeaderboardScores(Steamworks.SteamLeaderboard_t leaderboard, Steamworks.CSteamID[] users, int cUsers, Action<LeaderboardEntry[]> onFinished)
    {
        while (_leaderboardScoresDownloadedCall.IsActive())
        {
            yield return null;
        }

        _onLeaderboardScoresDownloaded = onFinished;
        Steamworks.SteamAPICall_t apiCall = Steamworks.SteamUserStats.DownloadLeaderboardEntriesForUsers(leaderboard, users, cUsers);
        _leaderboardScoresDownloadedCall.Set(apiCall, new Steamworks.CallResult<Steamworks.LeaderboardScoresDownloaded_t>.APIDispatchDelegate(OnLoaderboardScoresDownloaded));
    }

    private bool SteamGetLeaderboardEntry(string leaderboardName, Action<LeaderboardEntry[]> onFinished)
    {
        if (!_leaderboardsLoaded)
        {
            return false;
        }

        if (!_leaderboards.ContainsKey(leaderboardName))
        {
            return false;
        }

        Steamworks.SteamLeaderboard_t leaderboard = _leaderboards[leaderboardName];
        // A range of 0 to 0 around the user returns only the user's own row.
        StartCoroutine(SteamDownloadLeaderboardScores(leaderboard, Steamworks.ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser, 0, 0, onFinished));

        return true;
    }

    public bool SteamSetLeaderboardScore(string leaderboardName, int score, int[] scoreDetails, int scoreDetailsCount)
    {
        if (!_leaderboardsLoaded)
        {
            return false;
        }

        if (!_leaderboards.ContainsKey(leaderboardName))
        {
            return false;
        }

        if (SteamManager.Initialized)
        {
            Steamworks.SteamLeaderboard_t leaderboard = _leaderboards[leaderboardName];
            // ForceUpdate writes the score even when it is lower than the stored one.
            Steamworks.SteamUserStats.UploadLeaderboardScore(leaderboard, Steamworks.ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate, score, scoreDetails, scoreDetailsCount);
            return true;
        }
        return false;
    }

    private void InviteReceived(Steamworks.CSteamID user, Steamworks.CSteamID lobby)
    {
        // While an invite is pending, later invites are ignored until the pending one is cleared.
        if (!_invitedToLobby.IsValid())
        {
            _invitedToLobby = lobby;
            _invitedBy = user;
            _invitedByName = null;
            STEAM_GetOnlinePlayerName(user, (string name) =>
            {
                // The name is stored only if the invite is still pending when it arrives.
                if (_invitedToLobby.IsValid())
                {
                    _invitedByName = name;
                }
            });
        }
    }

    private void STEAM_ShowLobbyInvite()
    {
        // Shown only on the main menu controller, and only while the lobby and sender are still
        // valid.
        if (BaseMenuController<MainMenuController>.Instance && _invitedToLobby.IsValid() && _invitedToLobby.IsLobby() && _invitedBy.IsValid())
        {
            _isShowingInvite = true;
            BaseMenuController<MainMenuController>.Instance.CloseAllDialogs();
            BaseMenuController<MainMenuController>.Instance.ShowConfirmDialog(string.Format(Localization.Get("ACCEPT_INVITE_FROM_X"), _invitedByName), dlg =>
            {
                _isShowingInvite = false;
                if (dlg.IsVisible())
                {
                    BaseMenuController<MainMenuController>.Instance.PreviousView();
                }
                // The invite is forwarded before the IDs are cleared, because it reads them;
                // Steam_Update will not show it again once the lobby ID is invalid.
                OnInvitedToSession(_invitedToLobby.ToString(), Steamworks.SteamUser.GetSteamID().m_SteamID, _invitedBy.m_SteamID, _invitedByName, true);
                _invitedToLobby.Clear();
                _invitedBy.Clear();
            }, dlg =>
            {
                // Declining clears the pending lobby and sender, so later invites can be received.
                _isShowingInvite = false;
                _invitedToLobby.Clear();
                _invitedBy.Clear();
                if (BaseMenuController<MainMenuController>.Instance && dlg.IsVisible())
                {
                    BaseMenuController<MainMenuController>.Instance.PreviousView();
                }
            }, Localization.Get("YES"), Localization.Get("NO"), true);
        }
    }

    private void Steam_UpdateRichPresence(InGameStatus status)
    {
        if (!SteamManager.Initialized)
        {
            return;
        }

        string richPresence = GetRichPresenceMappging(status);
        // An empty or null mapping clears presence instead of setting it.
        if (string.IsNullOrEmpty(richPresence))
        {
            Steamworks.SteamFriends.ClearRichPresence();
        }
        else
        {
            Steamworks.SteamFriends.SetRichPresence("brawlout_display", richPresence);
            // Steam's display key gets the mapping with a "#Status_" prefix, for example
            // "#Status_IN_MAIN_MENU".
            Steamworks.SteamFriends.SetRichPresence("steam_display", "#Status_" + richPresence);
        }
    }

    public bool IsPlayerInLobby(Steamworks.CSteamID lobby, Steamworks.CSteamID player)
    {
        if (lobby.IsValid() && player.IsValid())
        {
            // Members are checked one by one; an invalid lobby or player returns false.
            int count = Steamworks.SteamMatchmaking.GetNumLobbyMembers(lobby);
            for (int i = 0; i < count; i++)
            {
                Steamworks.CSteamID member = Steamworks.SteamMatchmaking.GetLobbyMemberByIndex(lobby, i);
                if (member.IsValid() && member == player)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public void SteamOpenInviteFriends(Steamworks.CSteamID lobby)
    {
        BaseMenuController<MainMenuController>.Instance.OpenDialogWindow(BaseMenuController<MainMenuController>.Instance.friendsListDialog);
        // The lobby ID is set on the dialog after it is opened.
        BaseMenuController<MainMenuController>.Instance.friendsListDialog.LobbyId = lobby;
    }

    private bool STEAM_GetOnlinePlayerName(Steamworks.CSteamID playerId, Action<string> callback)
    {
        if (playerId.IsValid())
        {
            // True from Steam means the details are still loading, so the callback is queued by
            // player ID and OnPersonaStateChange answers it later.
            if (Steamworks.SteamFriends.RequestUserInformation(playerId, true))
            {
                List<Action<string>> actionsList;
                if (_getNameRequests.TryGetValue(playerId, out actionsList))
                {
                    actionsList.Add(callback);
                }
                else
                {
                    actionsList = new List<Action<string>>();
                    actionsList.Add(callback);
                    _getNameRequests.Add(playerId, actionsList);
                }
                return true;
            }
            // Details are already on hand, so the callback runs at once with the name.
            callback.InvokeSafe(Steamworks.SteamFriends.GetFriendPersonaName(playerId));
            return false;
        }
        // An invalid ID gets a null name straight away.
        callback.InvokeSafe(null);
        return false;
    }

    private void OnGetAuthTicket(Steamworks.GetAuthSessionTicketResponse_t response)
    {
        // Only the response for the current handle counts; success delivers the stored ticket,
        // while any other result just ends the wait.
        if (response.m_eResult == Steamworks.EResult.k_EResultOK && response.m_hAuthTicket == _hAuthTicket)
        {
            OnAuthTicketReceived(_tempAuthTicket);
        }
        else if (response.m_hAuthTicket == _hAuthTicket)
        {
            WaitingForAuthTicket = false;
        }
    }

    /// <summary>
    /// Callbacks waiting for a player's name, keyed by Steam ID; several requests for one ID share
    /// a list.
    /// </summary>
    private Dictionary<Steamworks.CSteamID, List<Action<string>>> _getNameRequests;

    private void OnPersonaStateChange(Steamworks.PersonaStateChange_t response)
    {
        if (_getNameRequests.Count > 0)
        {
            Steamworks.CSteamID user = new Steamworks.CSteamID(response.m_ulSteamID);
            List<Action<string>> actionsList;
            // Every queued callback for the user gets the name; an exception in one is logged and
            // the rest still run, and the entry is then removed.
            if (_getNameRequests.TryGetValue(user, out actionsList))
            {
                for (int i = 0, count = actionsList.Count; i < count; i++)
                {
                    try
                    {
                        actionsList[i].InvokeSafe(Steamworks.SteamFriends.GetFriendPersonaName(user));
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogError(e.Message + e.StackTrace);
                    }
                }
                _getNameRequests.Remove(user);
            }
        }
    }

    private void OnLeaderboardFindResult(Steamworks.LeaderboardFindResult_t result, bool failure)
    {
        // Marks the lookup finished whatever the outcome, so the waiting coroutine moves on.
        _loadingLeaderboardFinished = true;

        if (!failure && result.m_bLeaderboardFound > 0)
        {
            _loadingLeaderboard = result.m_hSteamLeaderboard;
        }
        else
        {
            // A failed or not-found lookup clears the name so SteamLoadLeaderboard skips adding
            // it.
            _loadingLeaderboardName = null;
        }
    }

    private void OnLoaderboardScoresDownloaded(Steamworks.LeaderboardScoresDownloaded_t result, bool failure)
    {
        LeaderboardEntry[] entries = null;

        // On failure the callback gets null; on success each row is copied with its details.
        if (_onLeaderboardScoresDownloaded != null)
        {
            if (!failure)
            {
                entries = new LeaderboardEntry[result.m_cEntryCount];
                int[] scoreDetails = new int[LeaderboardEntry.MAX_DETAILS];
                Steamworks.LeaderboardEntry_t tempEntry = new Steamworks.LeaderboardEntry_t();

                for (int i = 0; i < result.m_cEntryCount; i++)
                {
                    Steamworks.SteamUserStats.GetDownloadedLeaderboardEntry(result.m_hSteamLeaderboardEntries, i, ref tempEntry, scoreDetails, LeaderboardEntry.MAX_DETAILS);
                    var entry = new LeaderboardEntry();
                    entry.id = tempEntry.m_steamIDUser.m_SteamID;
                    // Rank and score are stored as unsigned values.
                    entry.rank = (uint)tempEntry.m_nGlobalRank;
                    entry.score = (uint)tempEntry.m_nScore;
                    // Only the details count Steam reports for each row is copied.
                    entry.steamScoreDetails = new int[tempEntry.m_cDetails];
                    for (int j = 0; j < tempEntry.m_cDetails; j++)
                    {
                        entry.steamScoreDetails[j] = scoreDetails[j];
                    }
                    entries[i] = entry;
                }
            }
            _onLeaderboardScoresDownloaded(entries);
        }
        // Cleared after every result, so a late result for no request calls nothing.
        _onLeaderboardScoresDownloaded = null;
    }

    private void OnLobbyInvite(Steamworks.LobbyInvite_t response)
    {
        // Only invites carrying this fixed game ID are handled; all others are ignored.
        if (response.m_ulGameID == 263720)
        {
            InviteReceived(new Steamworks.CSteamID(response.m_ulSteamIDUser), new Steamworks.CSteamID(response.m_ulSteamIDLobby));
        }
    }

    private void OnLobbyJoinRequested(Steamworks.GameLobbyJoinRequested_t response)
    {
        // Join requests go straight to OnInvitedToSession, which looks up the sender's name
        // itself.
        OnInvitedToSession(response.m_steamIDLobby.ToString(), Steamworks.SteamUser.GetSteamID().m_SteamID, response.m_steamIDFriend.m_SteamID);
    }
    /// <summary>
    /// Unix epoch in UTC; server times in milliseconds are added to it.
    /// </summary>
    public static DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
}
