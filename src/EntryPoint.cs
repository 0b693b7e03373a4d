/*
 * Boots the game and then drives every scene change between the main menu and a match, through one
 * shared instance whose root objects survive scene loads. Start runs LoadScenes, which loads the
 * global and gameplay configs from asset bundles, initialises the managers in a fixed order, loads
 * the main player's data, and then either jumps straight to gameplay or runs LoadMainMenuCO.
 * LoadMainMenu and LoadGamePlay refuse to start while IsLoading is set. The menu coroutine clears
 * IsLoading itself, while on the gameplay path FinishedLoadingGameplay clears it. Both paths run
 * one queued callback from DoAfterLoading once loading ends. Update also auto-hides the cursor and
 * handles debug language hot keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Com.LuisPedroFonseca.ProCamera2D;
using HutongGames.PlayMaker;
using BeldeTec.Core;
using Steamworks;
using Brawlout;
using Brawlout.Multiplayer;
using UnityEngine;
using UnityEngine.SceneManagement;

public class EntryPoint : MonoBehaviour
{
    /// <summary>
    /// Static, so it is true only for the first ShowLoadingScreen call in the process; that call
    /// skips the level background because the first splash screen still covers the view.
    /// </summary>
    private static bool firstTime = true;
    
    #region Shared Variables and Getters
    public GameObject loadingScreenParent;
    public UITexture loadingScreenTexture;
    public UILabel loadingText;
    public GameObject rewiredPrefab;
    public GameObject loadingAnimationObj;
    public LoadingscreenInfo loadingscreenInfo;

    /// <summary>
    /// Handle of the menu character preload started by LoadMainMenuCO, kept so a later menu load or
    /// LoadGamePlay can stop it before starting its own work.
    /// </summary>
    private Coroutine _preloadCharacterCoroutine;

    /// <summary>
    /// Created lazily by the PathfindingThreadPool getter and disposed on quit; null means nobody
    /// has requested it yet.
    /// </summary>
    private PathfindingThreadPool pathFindingThreadPool;

    /// <summary>
    /// Read by LoadScenes for runInBackground but never assigned in this class, so it must be set
    /// through PRELOADED_CONFIG before that step runs.
    /// </summary>
    private static PreloadedConfig _PRELOADEDCONFIG;

    /// <summary>
    /// Assigned in LoadScenes from the global config bundle; StoreManager initialisation,
    /// ShowLoadingScreen and LoadGameplayCO read it, so none of them may run before that load
    /// finishes.
    /// </summary>
    private static GlobalInfo _GLOBALCONFIG;

    /// <summary>
    /// True only while LoadGameplayCO runs, until GameplayController.InitialStart returns; a second
    /// gameplay load that starts in this window stops at once.
    /// </summary>
    private bool _isLoadingGameplay;

    /// <summary>
    /// One-shot callback, run after the next main menu load or by FinishedLoadingGameplay, after a
    /// wait of _doAfterLoadingDelay realtime seconds; zero or less runs it without waiting.
    /// </summary>
    private Action _doAfterLoading;
    private float _doAfterLoadingDelay;

    private static EntryPoint _instance;

    /// <summary>
    /// Describes the match being left. LoadMainMenu records these and LoadMainMenuCO reads them to
    /// choose between sending players back to character select and a full reset; that coroutine
    /// clears all three at its end.
    /// </summary>
    private bool loadMainMenuFromReplay;
    private bool wasMultiplayerGame;
    private bool loadingMainMenuFromGameplay;
    

    /// <summary>
    /// Lets callers check for the pool without creating it, unlike the PathfindingThreadPool
    /// getter.
    /// </summary>
    public bool PathfindingThreadPoolInitialized
    {
        get { return pathFindingThreadPool != null; }
    }

    public PathfindingThreadPool PathfindingThreadPool
    {
        get
        {
            // Built on first access with size Consts.THREAD_POOL_SIZE; later calls return the same
            // pool.
            if (pathFindingThreadPool == null)
            {
                pathFindingThreadPool = new PathfindingThreadPool(Consts.THREAD_POOL_SIZE);
            }

            return pathFindingThreadPool;
        }
    }

    public static PreloadedConfig PRELOADED_CONFIG
    {
        get
        {
            return _PRELOADEDCONFIG;
        }
        set { _PRELOADEDCONFIG = value; }
    }

    public static GlobalInfo GLOBAL_CONFIG
    {
        get
        {
            return _GLOBALCONFIG;
        }
        set { _GLOBALCONFIG = value; }
    }


    /// <summary>
    /// Set by both load coroutines; LoadMainMenu and LoadGamePlay log an error and return while it
    /// is true.
    /// </summary>
    public bool IsLoading { get; private set; }

    public bool IsLoadingGameplay
    {
        get { return _isLoadingGameplay; }
    }

    public static EntryPoint Instance
    {
        get { return _instance; }
    }
    #endregion

    public FirstSplashScreen firstSplash;
    public PacoPunchIntro punchIntro;
    /// <summary>
    /// When set and no multiplayer session is started, LoadGameplayCO loads this level instead of
    /// the menu selection; LoadMainMenuCO clears it.
    /// </summary>
    public static string editorStartLevel;
    


    #region UNITY FUNCTIONS

    private void Awake()
    {
        // A later EntryPoint leaves the first instance in place and skips the setup below.
        if (_instance)
        {
            return;
        }

        _instance = this;

        _isLoadingGameplay = false;

        // Scene index 1 is taken to be the scene holding this object; marking all of its roots
        // DontDestroyOnLoad keeps them alive when MainMenu or a stage is later loaded in Single
        // mode.
        Scene entryPointScene = SceneManager.GetSceneAt(1);
        GameObject[] rootGameObjects = entryPointScene.GetRootGameObjects();
        for (int i = 0; i < rootGameObjects.Length; ++i)
        {
            DontDestroyOnLoad(rootGameObjects[i]);
        }
    }


    private void Start()
    {
        // Hidden at start; TestMouseHidden shows the cursor again once the mouse moves.
        Cursor.visible = false;

        StartCoroutine(LoadScenes());
    }

    private void OnApplicationQuit()
    {
        // The pool is disposed only if it was ever created.
        if (pathFindingThreadPool != null)
        {
            pathFindingThreadPool.Dispose();
        }

        if (OnlineHelper.Instance)
        {
            OnlineHelper.Instance.InGameStatus = InGameStatus.Nothing;
        }
    }
    
    /// <summary>
    /// Gives the loading code the first splash screen, so that IncrementProgressBar and
    /// HideLoadingScreen drive it until it is hidden; the punch intro comes from the same object.
    /// </summary>
    public void SetFirstSplashScreenAndPunchIntro( FirstSplashScreen fsc )
    {
        firstSplash = fsc;
        punchIntro = fsc.punchIntro;
        firstSplash.ShowProgressBar(true);
    }

    void Update()
    {
        TestMouseHidden();

        // Debug-only hot keys F5 to F11 each pick one language. If several are pressed in the same
        // frame, the last one checked wins, and the choice is saved and applied once.
        if( GameplayController.DEBUG.toggleLanguageFromKeyboard )
        {
            bool changedLanguage = false;
            if( Input.GetKeyDown( KeyCode.F5 ) )
            {
                GameSettings.CurrentSettings.GameplaySettings.language = (int)GameplaySettings.Language.English;
                changedLanguage = true;
            }
            
            if( Input.GetKeyDown( KeyCode.F6 ) )
            {
                GameSettings.CurrentSettings.GameplaySettings.language = (int)GameplaySettings.Language.French;
                changedLanguage = true;
            }
    
            if( Input.GetKeyDown( KeyCode.F7 ) )
            {
                GameSettings.CurrentSettings.GameplaySettings.language = (int)GameplaySettings.Language.Spanish;
                changedLanguage = true;
            }
            
            if( Input.GetKeyDown( KeyCode.F8 ) )
            {
                GameSettings.CurrentSettings.GameplaySettings.language = (int)GameplaySettings.Language.Italian;
                changedLanguage = true;
            }
            
            if( Input.GetKeyDown( KeyCode.F9 ) )
            {
                GameSettings.CurrentSettings.GameplaySettings.language = (int)GameplaySettings.Language.German;
                changedLanguage = true;
            }

            if( Input.GetKeyDown( KeyCode.F10 ) )
            {
                GameSettings.CurrentSettings.GameplaySettings.language = (int)GameplaySettings.Language.Japanese;
                changedLanguage = true;
            }
            
            if( Input.GetKeyDown( KeyCode.F11 ) )
            {
                GameSettings.CurrentSettings.GameplaySettings.language = (int)GameplaySettings.Language.Chinese;
                changedLanguage = true;
            }
            
            if( changedLanguage )
            {
                // Saving goes through the main player's platform data, so these keys need the main
                // player setup already loaded.
                GameSettings.CurrentSettings.GameplaySettings.Save(MenuSelections.Instance.MainPlayerSetup.platformData);
                GameSettings.CurrentSettings.GameplaySettings.ApplySettings();
            }
        }
        
    }

    public static bool CurrentLanguageUsesUIFontsForControllerButtons
    {
        // False only for Japanese and Chinese; any other value, including one that matches no
        // known language, counts as using UI fonts.
        get { return !( Localization.language == GameplaySettings.Language.Japanese.ToString()
                || Localization.language == GameplaySettings.Language.Chinese.ToString() ); }
    }

    #endregion
    #region CleanUp Scenes

    /// <summary>
    /// Unloads scenes from the highest index down, so indices not yet visited stay valid after each
    /// unload, and awaits each unload before the next. It skips the scene named exclude and unloads
    /// nothing once a single scene remains, since Unity cannot unload the last scene. Example: with
    /// three scenes and exclude naming index 0, index 2 and then index 1 are unloaded.
    /// </summary>
    public IEnumerator CleanUpScenes( string exclude = null )
    {
        for( int i = SceneManager.sceneCount - 1; i >= 0 ; --i )
        {
            Scene s = SceneManager.GetSceneAt( i );

            if( !string.IsNullOrEmpty( exclude ) 
                    && s.name == exclude )
            {
                continue;
            }

            if( SceneManager.sceneCount > 1 )
            {
                yield return SceneManager.UnloadSceneAsync( s.name );
            }
        }
    }

    #endregion

    #region INITIAL PreLoading Logic

    /// <summary>
    /// Maps the system language onto the supported set. Chinese variants are used only when the
    /// debug flag allows it; otherwise they fall to English like any unlisted language.
    /// </summary>
    public static void InitialLanguageSetup()
    {
        SystemLanguage systemLanguage = Application.systemLanguage;
        
        if ( systemLanguage == SystemLanguage.Japanese ) {
            Localization.language = GameplaySettings.Language.Japanese.ToString();
        } else if ( systemLanguage == SystemLanguage.French ) {
            Localization.language = GameplaySettings.Language.French.ToString();
        } else if ( systemLanguage == SystemLanguage.Italian ) {
            Localization.language = GameplaySettings.Language.Italian.ToString();
        } else if ( systemLanguage == SystemLanguage.German ) {
            Localization.language = GameplaySettings.Language.German.ToString();
        } else if ( systemLanguage == SystemLanguage.Spanish ) {
            Localization.language = GameplaySettings.Language.Spanish.ToString();
        } else if ( (systemLanguage == SystemLanguage.ChineseSimplified || 
                    systemLanguage == SystemLanguage.ChineseTraditional || 
                    systemLanguage == SystemLanguage.Chinese) && GameplayController.DEBUG.useLanguageChinese ) {
            Localization.language = GameplaySettings.Language.Chinese.ToString();
        } else {
            Localization.language = GameplaySettings.Language.English.ToString();
        }
    }

    private IEnumerator LoadScenes()
    {
        yield return null;
        IncrementProgressBar();
        IncrementProgressBar();

        // Waits frame by frame for the global config; GLOBAL_CONFIG must be set before
        // StoreManager is initialised with its store data below.
        AssetBundles.AssetBundleLoadAssetOperation op = AssetBundles.AssetBundleManager.LoadAssetAsync("_global_config", "Global_Config", typeof(GlobalInfo), true, 2, true);
        while (!op.IsDone())
        {
            yield return null;
        }
        GLOBAL_CONFIG = op.GetAsset<GlobalInfo>();
        
        yield return StartCoroutine( SinglePlayerManager.Instance.Initialize() );
        IncrementProgressBar();
        IncrementProgressBar();
        
        // The gameplay config is loaded the same way and published through
        // GameplayController.GAMEPLAY_CONFIG.
        AssetBundles.AssetBundleLoadAssetOperation opGC = AssetBundles.AssetBundleManager.LoadAssetAsync("_gameplay_config", "Gameplay_Config", typeof(GameplayInfo), true, 2, true);
        while (!opGC.IsDone())
        {
            yield return null;
        }
        GameplayController.GAMEPLAY_CONFIG = opGC.GetAsset<GameplayInfo>();
        
        yield return null;
        IncrementProgressBar();
        IncrementProgressBar();

        // PRELOADED_CONFIG must already be assigned here.
        Application.runInBackground = PRELOADED_CONFIG.runInBackground;

        MenuSelections.Instance.Initialize();


        AudioManager.Instance.Initialize();

        // The input prefab is instantiated before JoystickMapper and the keyboard maps are
        // initialised.
        Instantiate(rewiredPrefab);

        JoystickMapper.Instance.Initialize();
        ButtonMappings.UpdateKeyboardMaps();

        StoreManager.Instance.Initialize(GLOBAL_CONFIG.store);
        
        OnlineHelper.Instance.Initialize();
        MultiplayerTransport.Instance.Initialize();
        MultiplayerSession.Instance.Initialize();
        
        // With multi-account support, the language is taken from the system setting here.
        if (MenuSelections.Instance.MultiAccountSupport) {
            InitialLanguageSetup();
        }

        // Without multi-account support, or when debug skips menus, the main player's data is
        // loaded before startup goes on; if Steam is running, its user ID and persona name are
        // filled in first.
        if (!MenuSelections.Instance.MultiAccountSupport || GameplayController.DEBUG.skipMenus) {
            PlayerSetup mainPlayer = MenuSelections.Instance.GetPlayerSetup(BaseMenuView.mainPlayerIndex);
            
            if (SteamManager.Initialized) {
                
                mainPlayer.OnlinePlayerID = SteamUser.GetSteamID().m_SteamID;
                mainPlayer.PlayerName = SteamFriends.GetPersonaName();
            }

            bool mainPlayerLoaded = false;

            // The callback sets mainPlayerLoaded, and the loop below waits one frame at a time
            // until it has run.
            mainPlayer.LoadDataForPlayer(dataLoadedAction: delegate (PlayerSetup pSetup)
            {
                mainPlayerLoaded = true;
                MenuSelections.Instance.MainPlayerSetup = pSetup;

                // Debug skip path: when no character is stored for Player1, it seeds hawk and cat
                // for players 1 and 2, then loads gameplay directly instead of the menu.
                if (GameplayController.DEBUG.skipMenus)
                {
                    MasteryTitlesList.Init();
                    AchievementsList.Init();
                    // None is what GetCharacterNameFromPrefs returns when nothing is stored or
                    // prefs are unavailable.
                    if (GetCharacterNameFromPrefs(PlayerIndex.Player1) == "None")
                    {
                        SetControlTypeInPrefs(PlayerIndex.Player1, CharacterControllerType.Player);
                        SetControlTypeInPrefs(PlayerIndex.Player2, CharacterControllerType.Player);
                        SetCharacterNameInPrefs(PlayerIndex.Player1, "hawk");
                        SetCharacterNameInPrefs(PlayerIndex.Player2, "cat");
                        MenuSelections.Instance.MainPlayerSetup.platformData.SavePrefs();
                    }

                    if (GameplayController.DEBUG.debugSinglePlayerGameMode)
                    {
                        Instance.ResetAllPlayerSetups(true, false);
                    }

                    LoadGamePlay();
                }
            });

            while (!mainPlayerLoaded)
            {
                yield return null;
            }

        }

        IncrementProgressBar();

        MenuSelections.Instance.PreloadShaderVariants();
        // When menus are skipped, the callback above has already called LoadGamePlay, so the menu
        // is not loaded.
        if (!GameplayController.DEBUG.skipMenus)
        {
            yield return StartCoroutine(LoadMainMenuCO(false, null, true));
        }
    }

    private void IncrementProgressBar( bool forced = false )
    {
        // Forwards only while the first splash exists; after the hide methods clear firstSplash,
        // progress calls do nothing.
        if( firstSplash )
        {
            firstSplash.IncrementProgressBar( forced );
        }
    }
    #endregion
    #region INTERNAL SCENE LOADING LOGIC

    public void LoadMainMenu(bool dontRestartMatchmaking = false, string message = null, bool loadToSplashScreen = false)
    {
        // Returns at once if a load is already in progress, without changing any state.
        if(IsLoading)
        {
            Debug.LogError("Tried to load MainMenu but already in Loading!!!!!!!!");
            return;
        }

        // With no replay queued, the next LoadGameplayCO loads the menu's level.
        GameplayController.START_WITH_REPLAY = null;

        if( GameplayController.Instance != null )
        {
            // A match still playing or paused is ended before its state is recorded.
            if( GameplayController.Instance.State == GameplayState.Playing 
                    || GameplayController.Instance.State == GameplayState.Paused )
            {
                GameplayController.Instance.EndGame(false);
            }

            loadingMainMenuFromGameplay = true;
            // A replay that is not recording means the player was watching a replay.
            loadMainMenuFromReplay = GameplayController.Instance.MatchReplay != null && !GameplayController.Instance.MatchReplay.IsRecording;
            wasMultiplayerGame = GameplayController.Instance.IsMultiplayerGame;
        }
        else
        {
            // From outside gameplay, only the replay flag is reset; the other two keep the values
            // LoadMainMenuCO cleared last time.
            loadMainMenuFromReplay = false;
        }

        StartCoroutine(LoadMainMenuCO(dontRestartMatchmaking, message, loadToSplashScreen));
    }

    private IEnumerator LoadMainMenuCO(bool dontRestartMatchmaking = false, string message = null, bool loadToSplashScreen = false)
    {
        IncrementProgressBar();
        IncrementProgressBar();
        
        IsLoading = true;
        
        // Restores normal time and a 60 FPS cap for menus; LoadGameplayCO sets its own cap.
        Time.timeScale = 1;

        Application.targetFrameRate = 60;
        
        // Detaches the audio listener before the gameplay camera it followed is unloaded.
        BrawlerAudioListener.Instance.SetTarget(null);

        ShowLoadingScreen(false);
        yield return null;

        editorStartLevel = null;
        
        if( BeldeTecApi.IsAvailable == false )
        {
            BeldeTecApi.TryReconnect(false);
        }
        IncrementProgressBar();
        yield return null;

        // Going back to the splash screen fully resets the player setups.
        if (loadToSplashScreen)
        {
            ResetAllPlayerSetups(false, false);
            OnlineHelper.Instance.NeedToRefreshPlayerProgress = false;
        }

        IncrementProgressBar();
        IncrementProgressBar();
        yield return null;

        // Single mode replaces every loaded scene; only the objects kept by DontDestroyOnLoad in
        // Awake survive.
        LoadSceneMode lsMode = LoadSceneMode.Single;
        AssetBundles.AssetBundleLoadOperation loadOp = AssetBundleLoader.Instance.LoadSceneAsync("MainMenu", lsMode);
        while (!loadOp.IsDone())
        {
            yield return null;
        }
        

        IncrementProgressBar();
        IncrementProgressBar();
        OnlineHelper.Instance.ReloadPlayerProgressFromServer();
        yield return null;
        IncrementProgressBar();

        MenuSelections.Instance.autoAddAI = false;

        // In a joined session, the host clears levels for slots 1 to 7 and resets those not marked
        // ready, while a client clears only the levels of the other players. In any other session
        // state, multiplayer is stopped.
        if (NORDEVEXMultiplayer.Instance.IsStarted)
        {
            if (MultiplayerSession.Instance.State == SessionState.SessionJoined)
            {
                if (NORDEVEXMultiplayer.Instance.IsServer)
                {
                    // Send players status to Not Ready(only those not in game) for the next round
                    for (int i = 1; i < 8; ++i)
                    {
                        PlayerSetup player = MenuSelections.Instance.GetPlayerSetup(i);
                        player.SelectedLevel = null;
                        if (player.LobbyStatus != PlayerLobbyStatus.CharacterSelectReady)
                        {
                            player.ResetPlayerData();
                        }
                    }
                }
                else
                {
                    // Reset all non-local players data
                    for (int i = 0; i < 8; ++i)
                    {
                        if (i != NORDEVEXMultiplayer.Instance.PlayerIndex)
                        {
                            PlayerSetup player = MenuSelections.Instance.GetPlayerSetup(i);
                            player.SelectedLevel = null;
                        }
                    }
                }
            }
            else
            {
                NORDEVEXMultiplayer.Instance.Stop(SessionFinishReason.LeftLobby, true);
            }
        }
        
        // Checked again because the branch above may have just stopped the session.
        if (!NORDEVEXMultiplayer.Instance.IsStarted)
        {
            MenuSelections.Instance.spectatorsEnabled = true;
            
            ResetLevels();

            // After a local match in which everyone reached the results screen, players go back to
            // character select and, in arcade mode, AI players are reset. Otherwise all setups are
            // reset, and quick or ranked online games restart matchmaking after 0.2 seconds unless
            // dontRestartMatchmaking is set.
            if (MenuSelections.Instance.AllPlayersInMatchResult() &&
                !loadMainMenuFromReplay && !wasMultiplayerGame && 
                loadingMainMenuFromGameplay)
            {
                for (int i = 0; i < 8; ++i)
                {
                    PlayerSetup player = MenuSelections.Instance.GetPlayerSetup(i);
                    if (player.LobbyStatus == PlayerLobbyStatus.MatchResults)
                    {
                        player.LobbyStatus = PlayerLobbyStatus.SelectingCharacter;
                    }

                    if (ArcadeModeManager.PlayingArcadeModeInThisSession)
                    {
                        if (player.ControlledBy == CharacterControllerType.AI)
                        {
                            player.Reset();
                        }
                    }
                }
            }
            else
            {
                // The first argument keeps the main player's input after an accepted lobby or with
                // multi-account support.
                ResetAllPlayerSetups((!Matchmaking.Instance.IsMatchmaking && Matchmaking.Instance.LobbyAccepted) ||
                    MenuSelections.Instance.MultiAccountSupport, false);

                if (wasMultiplayerGame && !dontRestartMatchmaking)
                {
                    if (NORDEVEXMultiplayer.Instance.GameType == MultiplayerGameType.QuickMatch ||
                        NORDEVEXMultiplayer.Instance.GameType == MultiplayerGameType.RankedMatch)
                    {
                        yield return new WaitForSeconds(0.2f);
                        Matchmaking.Instance.StartMatchmaking(NORDEVEXMultiplayer.Instance.GameType);
                    }
                }
            }
        }

        yield return null;
        IncrementProgressBar();
        
        MenuSelections.Instance.UnloadAllStagesAssetBundles();
        IncrementProgressBar();
        yield return null;

        MenuSelections.Instance.UnloadAllCharacterAssetBundles();
        IncrementProgressBar(true);
        // The match description is consumed, so the next LoadMainMenu starts from clean flags.
        loadMainMenuFromReplay = false;
        wasMultiplayerGame = false;
        loadingMainMenuFromGameplay = false;
        yield return null;

        // The splash screen is shown on first boot or after a full reset; otherwise menu
        // initialisation is awaited.
        if (loadToSplashScreen)
        {
            BaseMenuController<MainMenuController>.Instance.ShowSplashScreen();
        }
        else
        {
            yield return StartCoroutine(BaseMenuController<MainMenuController>.Instance.Initialize());
        }

        if (GameplayController.DEBUG.preloadCharactersInMainMenu)
        {
            // Any earlier preload is stopped, so at most one runs.
            if (_preloadCharacterCoroutine != null)
            {
                StopCoroutine(_preloadCharacterCoroutine);
                _preloadCharacterCoroutine = null;
            }
            _preloadCharacterCoroutine = StartCoroutine(MenuSelections.Instance.PreloadMenuCharacterAssetBundles());
        }

        // After 0.25 seconds the punch intro plays and the loading screen fades over 0.4 seconds.
        // With multi-account support and no splash, the loading screen is not hidden here.
        if (loadToSplashScreen)
        {
            yield return new WaitForSeconds(0.25f);
            BaseMenuController<MainMenuController>.Instance.SplashScreenStartPacoPunch();
            yield return StartCoroutine(HideLoadingScreen(0.4f));
        }
        else if (!MenuSelections.Instance.MultiAccountSupport)
        {
            HideLoadingScreenNow();
        }

        BaseMenuController<MainMenuController>.Instance.InitializeInput();

        // A message is shown only when no session invite is pending.
        if (!string.IsNullOrEmpty(message) && OnlineHelper.Instance.SessionInvite == null)
        {
            BaseMenuController<MainMenuController>.Instance.CloseAllDialogs();
            BaseMenuController<MainMenuController>.Instance.ShowMessageDialog(message, true);
        }

        IncrementProgressBar();
        IsLoading = false;
        
        // Runs after IsLoading is cleared, so the callback may start another load. The realtime
        // wait keeps the delay independent of timeScale.
        if( _doAfterLoading != null )
        {
            if( _doAfterLoadingDelay > 0)
            {
                yield return new WaitForSecondsRealtime(_doAfterLoadingDelay);
            }

            _doAfterLoadingDelay = 0;
            
            Action aux = _doAfterLoading;
            // avoid going into loop
            _doAfterLoading = null;
            aux.Invoke();
        }

        yield return null;
        IncrementProgressBar();
    }


    /// <summary>
    /// Clears the selected level of all eight player slots.
    /// </summary>
    public void ResetLevels()
    {
        for (int i = 0; i < 8; ++i)
        {
            PlayerSetup player = MenuSelections.Instance.GetPlayerSetup(i);
            player.SelectedLevel = null;
        }
    }

    /// <summary>
    /// Keeps the main player's index if a main setup exists and falls back to slot 0 otherwise. The
    /// first flag is inverted for ResetInput, so passing true keeps the main player's input.
    /// </summary>
    public void ResetAllPlayerSetups(bool dontResetInputForMainPlayer = false, bool clearMainPlayerSetup = true)
    {
        if (MenuSelections.Instance.MainPlayerSetup != null)
        {
            BaseMenuView.mainPlayerIndex = MenuSelections.Instance.MainPlayerSetupIndex;
            MenuSelections.Instance.ResetGameModeSettings();
        }
        else
        {
            BaseMenuView.mainPlayerIndex = 0;
        }

        MenuSelections.Instance.ClearPlayerSetups(clearMainPlayerSetup);
        JoystickMapper.Instance.ResetInput(!dontResetInputForMainPlayer);
        MenuSelections.Instance.ClearMergeCharactersScenes();
    }

    public void LoadGamePlay()
    {
        if (IsLoading)
        {
            Debug.LogError("Tried to load Gameplay but already in Loading!!!!!!!!");
            return;
        }

        // A menu character preload still running is stopped before the stage loads.
        if (_preloadCharacterCoroutine != null)
        {
            StopCoroutine(_preloadCharacterCoroutine);
            _preloadCharacterCoroutine = null;
        }

        // Whether multiplayer has started is fixed now and handed to InitialStart at the end.
        StartCoroutine(LoadGameplayCO(NORDEVEXMultiplayer.Instance.IsStarted));
    }

    private IEnumerator LoadGameplayCO(bool isMultiplayerGame)
    {
        if (_isLoadingGameplay)
        {
            Debug.LogError("Loading Gameplay already in progress!");
            yield break;
        }

        IsLoading = true;
        _isLoadingGameplay = true;

        // A value of -1 leaves the frame rate to the platform default.
        if (GameSettings.CurrentSettings.GraphicsSettings.capFps)
        {
            Application.targetFrameRate = GameSettings.CurrentSettings.GraphicsSettings.targetFps;
        }
        else
        {
            Application.targetFrameRate = -1;
        }

        // A watched replay applies its own game mode settings only at round 0; later rounds keep
        // those already set.
        if (GameplayController.START_WITH_REPLAY != null)
        {
            if (GameplayController.START_WITH_REPLAY.IsRecording == false)
            {
                if (GameplayController.START_WITH_REPLAY.CurrentRoundIndex == 0)
                {
                    MenuSelections.Instance.SetGameModeSettings(GameplayController.START_WITH_REPLAY.MatchReplayMeta.gameModeSettings, true);
                }
            }
        }

        ShowLoadingScreen(true);
        yield return null;
        // The tutorial bundle is unloaded before the stage loads.
        AssetBundles.AssetBundleManager.UnloadAssetBundle("tutorial", true);
        yield return null;
        AudioManager.Instance.MuteEnvironmentFX();

        if (GameplayController.START_WITH_REPLAY != null &&
            GameplayController.START_WITH_REPLAY.IsRecording == false)
        {
            OnlineHelper.Instance.InGameStatus = InGameStatus.WatchingReplay;

            // Waits for the replay's gamer tags before going on.
            while (!GameplayController.START_WITH_REPLAY.GamerTagLoaded)
            {
                yield return null;
            }
        }

        if (NORDEVEXMultiplayer.Instance.IsStarted && Matchmaking.Instance.IsMatchmaking)
        {
            Matchmaking.Instance.StopMatchmaking(silent: true);
        }

        if (NORDEVEXMultiplayer.Instance.IsStarted)
        {
            NORDEVEXMultiplayer.Instance.LoadGameplay();
        }

        if (!string.IsNullOrEmpty(editorStartLevel) && !NORDEVEXMultiplayer.Instance.IsStarted)
        {
            StageInfo level = GLOBAL_CONFIG.GetLevelInfo(editorStartLevel);
            MenuSelections.Instance.CurrentLevel = level;
        }

        // A replay's stored level wins over the menu selection; CurrentLevel is read only when no
        // replay is queued.
        string currentLevel = GameplayController.START_WITH_REPLAY != null ? null : MenuSelections.Instance.CurrentLevel.level;
        if (GameplayController.START_WITH_REPLAY != null)
        {
            currentLevel = GameplayController.START_WITH_REPLAY.MatchReplayMeta.level;
        }

        // The stage replaces the menu in Single mode, then Gameplay and UI are added on top of it
        // in that order.
        AssetBundles.AssetBundleLoadOperation opC = AssetBundleLoader.Instance.LoadStageAsync(currentLevel, LoadSceneMode.Single);
        while (!opC.IsDone())
        {
            yield return null;
        }

        AssetBundles.AssetBundleLoadOperation opG = AssetBundleLoader.Instance.LoadSceneAsync("Gameplay", LoadSceneMode.Additive, true);
        while (!opG.IsDone())
        {
            yield return null;
        }

        AssetBundles.AssetBundleLoadOperation opU = AssetBundleLoader.Instance.LoadSceneAsync("UI", LoadSceneMode.Additive, true);
        while (!opU.IsDone())
        {
            yield return null;
        }

        yield return null;

        if( ProCamera2D.Instance )
        {
            BrawlerAudioListener.Instance.SetTarget( ProCamera2D.Instance.transform );
        }

        // IsLoading stays true after this coroutine; FinishedLoadingGameplay clears it and runs
        // the queued callback.
        yield return StartCoroutine( GameplayController.Instance.InitialStart( isMultiplayerGame ) );

        _isLoadingGameplay = false;
        // Forces a collection once the new scenes and match are set up.
        System.GC.Collect();
    }
    
    /// <summary>
    /// Replaces any callback already queued; only one is kept at a time.
    /// </summary>
    public void DoAfterLoading( Action after, float delay )
    {
        _doAfterLoading = after;
        _doAfterLoadingDelay = delay;
    }
    #endregion



    #region Loading Logic
    public void ShowLoadingScreen( bool loadingGameplay )
    {
        // The first call only sets the flag, then still activates the parent below.
        if( firstTime == true )
        {
            // no need to show anything as we come from the "first splash screen" with the punch and the Paco presents logo
            firstTime = false;
        }
        else
        {
            loadingAnimationObj.SetActive(true);
            
            StageInfo loadingLevel = MenuSelections.Instance.CurrentLevel;
            if (loadingLevel == null)
            {
                // With no current level, the first store level's background is shown.
                loadingLevel = GLOBAL_CONFIG.store.levels[0];
            }
    
            if (loadingLevel != null)
            {
                loadingScreenTexture.mainTexture = loadingLevel.loadingScreenBackground;
                loadingScreenTexture.MarkAsChanged();
    
                if( loadingGameplay && MenuSelections.Instance.GameMode == GameMode.Party)
                {
                    //Party Mode loadingScreen info stuff
                    loadingscreenInfo.gameObject.SetActive( true );
                    loadingscreenInfo.title.text = Localization.Get( GameModeHandler.GetPartyGameModeName( MenuSelections.Instance.CurrentPartyMode ), true );
                    loadingscreenInfo.description_1.text =  Localization.Get( GameModeHandler.GetPartyGameModeDescription( MenuSelections.Instance.CurrentPartyMode, 0 ), true );
                    loadingscreenInfo.description_2.text =  Localization.Get( GameModeHandler.GetPartyGameModeDescription( MenuSelections.Instance.CurrentPartyMode, 1 ), true );
                    // Rounds are shown from 1, so index 0 of 3 rounds reads "1 / 3".
                    loadingscreenInfo.footer.text = ( MenuSelections.Instance.CurrentPartyModeIndex + 1 ) + " / " + MenuSelections.Instance.PartyModeRounds;
    
                    loadingscreenInfo.gameModeTexture.mainTexture = GameModeHandler.GetPartyModeTexture( MenuSelections.Instance.CurrentPartyMode );
    
                }
                else
                {
                    //Not Party Mode
                    loadingscreenInfo.gameObject.SetActive( false );
                }
            }
    
            // Moves audio to the paused snapshot over 0.2 seconds while loading.
            if (AudioManager.Instance.pausedSnapshot != null)
            {
                AudioManager.Instance.pausedSnapshot.TransitionTo(0.2f);
            }
        }
        
        loadingScreenParent.SetActive(true);
    }

    /// <summary>
    /// While the first splash exists, the loading screen is hidden at once and the splash fades out
    /// over seconds. Otherwise it waits seconds in real time and then hides the loading screen. If
    /// neither is showing, it only waits a frame.
    /// </summary>
    public IEnumerator HideLoadingScreen( float seconds = 0.4f )
    {
        if (firstSplash || loadingScreenParent.gameObject.activeInHierarchy)
        {
            AudioManager.Instance.SetGameplayDefaultSnapshot(seconds);

            if (firstSplash != null)
            {
                loadingScreenTexture.mainTexture = null;
                loadingScreenParent.SetActive(false);
                
                yield return StartCoroutine( firstSplash.HideSplashScreen(seconds) );
                firstSplash = null;
            }
            else
            {
                if( seconds > 0 )
                {
                    yield return new WaitForSecondsRealtime(seconds);
                }
                loadingScreenTexture.mainTexture = null;
                loadingScreenParent.SetActive(false);
            }
            
        }
        else
        {
            yield return null;
        }
    }

    /// <summary>
    /// Immediate version of HideLoadingScreen: it also drops the first splash without any fade.
    /// </summary>
    public void HideLoadingScreenNow()
    {
        AudioManager.Instance.SetGameplayDefaultSnapshot(0f);

        if (firstSplash != null)
        {
            AudioManager.Instance.SetGameplayDefaultSnapshot(0f);
            firstSplash.gameObject.SetActive(false);
            firstSplash = null;
        }

        loadingScreenTexture.mainTexture = null;
        loadingScreenParent.SetActive(false);
    }

    #endregion

    #region Cursor Hiding

    private Vector3 oldMousePosition;
    
    private float cursorTimer;
    
    /// <summary>
    /// Movement or a non-zero MouseAxis3 reading counts as activity. The cursor and UICamera mouse
    /// input turn on at once on activity and turn off after more than 3 seconds without it.
    /// </summary>
    private void TestMouseHidden()
    {
        Vector3 newMousePosition = Input.mousePosition;

        bool mouseMoved = newMousePosition != oldMousePosition || UICamera.GetAxis("MouseAxis3") != 0.0f;

        if (!Cursor.visible)
        {
            if (mouseMoved)
            {
                cursorTimer = 0.0f;
                Cursor.visible = true;
                
                for (int i = 0; i < UICamera.list.size; ++i )
                {
                    UICamera.list[i].useMouse = true;
                }
            }
        }
        else
        {
            if( mouseMoved )
            {
                cursorTimer = 0.0f;
            }
            
            // Unscaled time keeps the timer running while the game is paused with timeScale at 0.
            cursorTimer += Time.unscaledDeltaTime;
            
            if (cursorTimer > 3.0f)
            {
                Cursor.visible = false;
                
                for (int i = 0; i < UICamera.list.size; ++i )
                {
                    UICamera.list[i].useMouse = false;
                }
            }
        }

        oldMousePosition = newMousePosition;
    }
    #endregion
    
    public IEnumerator FinishedLoadingGameplay()
    {
        // Ends a gameplay load that LoadGameplayCO left marked as loading, then runs the queued
        // callback the same way LoadMainMenuCO does.
        IsLoading = false;

        if( _doAfterLoading != null )
        {
            if( _doAfterLoadingDelay > 0)
            {
                yield return new WaitForSecondsRealtime(_doAfterLoadingDelay);
            }

            _doAfterLoadingDelay = 0;

            Action aux = _doAfterLoading;
            // avoid going into loop
            _doAfterLoading = null;
            aux.Invoke();
        }
    }
    #region Private/Customization Prefs Interfaces

    /// <summary>
    /// Keys use the enum name, so Player1 reads CHARACTER_FOR_PLAYER_INDEX_Player1. Returns None
    /// when prefs are unavailable or nothing is stored.
    /// </summary>
    public string GetCharacterNameFromPrefs(PlayerIndex playerIndex)
    {
        string ret = "None";
        if (MenuSelections.Instance && MenuSelections.Instance.MainPrefs != null)
        {
            ret = MenuSelections.Instance.MainPrefs.GetString("CHARACTER_FOR_PLAYER_INDEX_" + playerIndex, ret);
        }

        return ret;
    }

    public CharacterControllerType GetControlTypeFromPrefs(PlayerIndex playerIndex)
    {
        // Falls back to controller type 0 when prefs are unavailable or nothing is stored.
        int controllerType = 0;
        if ( MenuSelections.Instance && MenuSelections.Instance.MainPrefs != null)
        {
            controllerType = MenuSelections.Instance.MainPrefs.GetInt("CONTROLLER_FOR_PLAYER_INDEX_" + playerIndex, controllerType);
        }

        return (CharacterControllerType) controllerType;
    }

    /// <summary>
    /// Returns false without storing anything when MenuSelections or its prefs are missing.
    /// </summary>
    public bool SetCharacterNameInPrefs(PlayerIndex playerIndex, string characterName)
    {
        if ( MenuSelections.Instance && MenuSelections.Instance.MainPrefs != null)
        {
            MenuSelections.Instance.MainPrefs.SetString("CHARACTER_FOR_PLAYER_INDEX_" + playerIndex, characterName);
            return true;
        }

        return false;
    }

    public bool SetControlTypeInPrefs(PlayerIndex playerIndex, CharacterControllerType controlTypeName)
    {
        if ( MenuSelections.Instance && MenuSelections.Instance.MainPrefs != null)
        {
            // Stored as an int so GetControlTypeFromPrefs can cast it back.
            MenuSelections.Instance.MainPrefs.SetInt("CONTROLLER_FOR_PLAYER_INDEX_" + playerIndex, controlTypeName.ToInt());
            return true;
        }

        return false;
    }
    #endregion
}
