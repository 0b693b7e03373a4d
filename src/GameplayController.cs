/// <summary>
/// Runs a match as a fixed-step simulation. Update adds real frame time to an accumulator and, for
/// each whole InputDeltaTime in it, advances one gameplay frame through DoUpdate with isInputFrame
/// true. Any leftover time may be spent on a partial, non-input DoUpdate so animation stays smooth.
/// Each input frame runs, in a fixed order, replay character changes, frame-freeze records,
/// frame-counted gameplay coroutines, inputs, controllers, characters, projectiles and registered
/// hits. InitialStart, ObjectCachingReady, StartGame and StartGameplay run in that sequence to set
/// a match up, and EndGame with FinishEndGame tears it down and saves or chains replay rounds. The
/// single live controller is kept in the static Instance.
/// </summary>
public class GameplayController : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// Backing store for DEBUG. Update, DoUpdate, InitialStart, EndGame and others read flags from
    /// it, such as smoothAnimations, saveReplays and disableDemoIdleTimer, without a null check, so
    /// it has to be assigned before the controller starts updating.
    /// </summary>
    private static DebugInfo _DEBUG;
    /// <summary>
    /// Replay that InitialStart adopts when it is not null. FinishEndGame sets it to chain the next
    /// round, and RestartReplay sets it before reloading gameplay. Because it is static, it
    /// outlives the controller that is destroyed between loads. Nothing in this class clears it
    /// once it is set.
    /// </summary>
    public static MatchReplay START_WITH_REPLAY = null;
    /// <summary>
    /// Frame to jump to when a replay starts playing; -1 means no jump. StartGameplay reads it
    /// once, skips ahead when it is above 0, and then puts it back to -1. A value of 0 therefore
    /// just starts from the beginning.
    /// </summary>
    public static int START_REPLAY_AT_FRAME = -1;
    /// <summary>
    /// Every value of the PlayerIndex enum, fetched once through reflection and cached for the
    /// whole program.
    /// </summary>
    public static PlayerIndex[] playerIndexes = ((PlayerIndex[]) (System.Enum.GetValues( typeof(PlayerIndex))));
    /// <summary>
    /// Pool of input arrays handed back through AddReusableFrameData. GetReusableInputs takes from
    /// it and returns null when it is empty, so callers must be ready to allocate their own array.
    /// </summary>
    private System.Collections.Generic.Queue<InputEvents[]> _gameplayInputsCache;
    /// <summary>
    /// Pool of position arrays; it behaves like the input pool and returns null when empty.
    /// </summary>
    private System.Collections.Generic.Queue<UnityEngine.Vector2[]> _gameplayPositionsCache;
    /// <summary>
    /// Pool of FrameInputData shells. Entries are stored with their inputs and positions detached,
    /// so an entry taken from the pool starts with none attached.
    /// </summary>
    private System.Collections.Generic.Queue<FrameInputData> _gameplayFrameDataCache;
    private static GameplayInfo _GAMEPLAYCONFIG;
    /// <summary>
    /// Handle of the running resume countdown (PlayCountdownResumeGame). PauseGame keeps it so it
    /// can stop the countdown if the player pauses again, or resumes another way, before the
    /// countdown ends.
    /// </summary>
    private UnityEngine.Coroutine pauseMenuCountDownCR;
    /// <summary>
    /// Input frames counted since _lastMeasuredTimeFU. DoUpdate copies it into _inputUpdatePS and
    /// zeroes it about once per second of unscaled time.
    /// </summary>
    private int _inputFramePSCount;
    private int _inputUpdatePS;
    /// <summary>
    /// Unscaled time of the last rate sample taken in DoUpdate.
    /// </summary>
    private float _lastMeasuredTimeFU;
    /// <summary>
    /// Real (timescaled) time not yet consumed by input frames. Update adds Time.deltaTime and
    /// removes one InputDeltaTime per step. SkipToGameplayFrame adds whole frames' worth, and
    /// SmoothPosition and SmoothRotation read it as the progress toward the next step.
    /// </summary>
    private float _accumulatedTime;
    /// <summary>
    /// Time already simulated by partial frames since the last input frame. The next input frame is
    /// given InputDeltaTime minus this amount, so each step's total equals InputDeltaTime. Example
    /// with InputDeltaTime 0.0167: partial frames of 0.005 and 0.004 make 0.009, so the next input
    /// frame runs with 0.0077.
    /// </summary>
    private float _accumulatedSmoothTime;
    /// <summary>
    /// Index of the current input frame. StartGame sets it to -1 and Update increments it before
    /// DoUpdate, so the first simulated frame is 0. Replay end detection, character changes,
    /// coroutine waits and upload intervals are all keyed to it.
    /// </summary>
    private int _gameplayFrame;
    /// <summary>
    /// Sum of InputDeltaTime over all input frames since StartGame; real time that passes without a
    /// step is not counted.
    /// </summary>
    private float _gameplayTime;
    private bool _isMultiplayerGame;
    /// <summary>
    /// Seconds spent in the current multiplayer stall with no inputs for the next frame; it is
    /// reset to 0 as soon as inputs arrive.
    /// </summary>
    private float _multiplayerWaitingTime;
    /// <summary>
    /// Last countdown value shown in the waiting message. -1234 marks that no waiting message is
    /// up. Any other value means one is shown, and it is hidden when inputs arrive.
    /// </summary>
    private int _multiplayerSecondsLeftToWait;
    /// <summary>
    /// True while the game mode's opening countdown coroutine runs. PauseGame then resumes at once
    /// instead of running the three-second resume countdown.
    /// </summary>
    private bool _isInitialCountDown;
    /// <summary>
    /// Set by EndGame. Once it is set, DoUpdate returns immediately, so no further simulation
    /// happens until InitialStart clears it for the next match.
    /// </summary>
    private bool _gameEnded;
    private System.Collections.Generic.List<EnvironmentDamageReceiver> _envDamageReceivers;
    private System.Collections.Generic.List<BrawlerCharacterController> _characterControllers;
    private System.Collections.Generic.List<LedgeGrabAnchorPoint> _ledgeGrabPoints;
    private System.Collections.Generic.List<InputUpdateObject> _inputUpdateObjects;
    private System.Collections.Generic.Dictionary<UnityEngine.GameObject, MovingPlatform> _movingPlatforms;
    /// <summary>
    /// Frame-freeze records. AddFreezeData inserts at index 0, so the newest record comes first,
    /// and lookups such as IsFrozen return the answer of the first record that has an opinion about
    /// the character.
    /// </summary>
    private System.Collections.Generic.List<FrameFreezeData> _frameFreezeData;
    /// <summary>
    /// One pooled radar dot per camera target, kept by ShowRadarDot and DisableRadarDot.
    /// </summary>
    private System.Collections.Generic.Dictionary<Com.LuisPedroFonseca.ProCamera2D.CameraTarget, RadarDot> _radarDotPerCharacter;
    /// <summary>
    /// Warp-hole areas reported through AddWarpHoleInfo. DoUpdate applies them to characters early
    /// in an input frame and clears the list after the characters update. Entries added after that
    /// clear, for example during UpdateProjectiles, take effect on the next input frame; entries
    /// still present at the clear are dropped.
    /// </summary>
    private System.Collections.Generic.List<ProjectileWarpHoleInfo> _projectileWrapHoleInfo;
    private GameplayState _state;
    public UnityEngine.Vector3 camerainitialPos;
    /// <summary>
    /// Set by InitialStart when the adopted replay is being played back rather than recorded.
    /// </summary>
    public bool isReplay;
    private MatchReplay _matchReplay;
    /// <summary>
    /// Per-match random source. For playback it is seeded from the replay's synced randoms. For a
    /// local recording its values are written into the new replay, so playback later draws the same
    /// numbers.
    /// </summary>
    private GameplayRandoms _randoms;
    private OutlineEffect outlineEffect;
    /// <summary>
    /// True while a live match's replay should keep polling for new inputs. Each download callback
    /// updates it, so it becomes false once the server reports the match is no longer live.
    /// </summary>
    private bool _shouldDownloadReplayInputs;
    /// <summary>
    /// Counts up to 2 seconds between input downloads for a live replay, advancing by deltaTime on
    /// each pass of the step loop.
    /// </summary>
    private float _liveReplayInputsTimer;
    /// <summary>
    /// Live replay buffering timer: -1 means not buffering, and 0 or more is the seconds spent
    /// waiting for inputs past the last received frame. It is shown to the user while counting.
    /// </summary>
    private float _liveReplayBufferingTimer;
    /// <summary>
    /// Invoked last in FinishEndGame, after characters are deactivated and game speed is restored.
    /// </summary>
    public System.Action OnEndGame;
    /// <summary>
    /// Lowest ledge point height, or 0 if none is lower. It starts at the float default 0 and
    /// InitializeLedgeGrabAnchors only ever lowers it.
    /// </summary>
    private float _mainPlatformHeight;
    private CameraEffectsManager cameraEffects;
    /// <summary>
    /// Set by StartGame to half the multiplayer input lag, rounded; for example an INPUT_LAG of 6
    /// gives 3. It is 0 outside a session.
    /// </summary>
    private int _multiplayerUpdateTimescaleAfterFrames;
    /// <summary>
    /// Set by OnApplicationQuit before it ends the match. FinishEndGame then skips uploads and
    /// progress sync and passes the flag to the replay's Save.
    /// </summary>
    private bool _isQuitting;
    private System.Collections.Generic.List<ProjectileController> _projectiles;
    /// <summary>
    /// Seconds without any button press from a human-controlled character; IdleCheck returns to the
    /// main menu when it reaches 60.
    /// </summary>
    private float idleTimer;
    /// <summary>
    /// True while the idle countdown message is on screen, so a later button press knows to hide
    /// it.
    /// </summary>
    private bool showingIdleCountDown;
    /// <summary>
    /// Request to end the match. DoUpdate honours it on the next input frame, after all of that
    /// frame's updates, by clearing it and calling EndGame(true).
    /// </summary>
    public bool shouldEndGame;
    /// <summary>
    /// Handles of frame-counted gameplay coroutines. The array is parallel to _coroutinesData at
    /// the same index, and a null handle marks a free slot.
    /// </summary>
    private GameplayCoroutine[] _coroutines;
    private GameplayController.CoroutineData[] _coroutinesData;
    /// <summary>
    /// Unity render frame count (Time.frameCount), not the gameplay frame, recorded at the last
    /// change between paused and playing.
    /// </summary>
    private int pausedAtFrame = -1;
    /// <summary>
    /// Gameplay frame of the last replay speed change. Update allows only one change per gameplay
    /// frame, so holding or tapping the buttons repeatedly within one frame has no extra effect.
    /// </summary>
    private int lastSpeedChangeAtInputFrame = -1;
    public static GameplayInfo GAMEPLAY_CONFIG
    {
        get
        {
            return GameplayController._GAMEPLAYCONFIG;
        }
        set
        {
            GameplayController._GAMEPLAYCONFIG = value;
        }
    }
    public static DebugInfo DEBUG
    {
        get
        {
            return GameplayController._DEBUG;
        }
        set
        {
            GameplayController._DEBUG = value;
        }
    }
    public bool IsMultiplayerGame
    {
        get
        {
            return this._isMultiplayerGame;
        }
    }
    public bool Paused
    {
        get
        {
            return this._state == GameplayState.Paused;
        }
    }
    public int PausedAtFrame
    {
        get
        {
            return this.pausedAtFrame;
        }
    }
    /// <summary>
    /// True only when the LevelSetup manager exists and reports its level as loaded.
    /// </summary>
    public bool LevelLoaded
    {
        get
        {
            if ((UnityEngine.Object)ManagerBase<LevelSetup>.Instance != (UnityEngine.Object)null && ManagerBase<LevelSetup>.Instance.IsLevelLoaded)
            {
                return true;
            }
            
            return false;
        }
    }
    /// <summary>
    /// Fetched lazily from the main camera. It is looked up again on each access while the Unity
    /// null check fails, which also covers a destroyed component.
    /// </summary>
    public CameraEffectsManager CameraEffectsManager
    {
        get
        {
            if ((UnityEngine.Object)this.cameraEffects == (UnityEngine.Object)null)
            {
                this.cameraEffects = UnityEngine.Camera.main.GetComponent<CameraEffectsManager>();
            }
            
            return this.cameraEffects;
        }
    }
    /// <summary>
    /// Set by Awake for the first controller and cleared by OnDestroy only when it still points at
    /// that controller.
    /// </summary>
    public static GameplayController Instance { get; private set; }
    public Com.LuisPedroFonseca.ProCamera2D.ProCamera2D ProCameraController { get; private set; }
    public System.Collections.Generic.List<EnvironmentDamageReceiver> EnvDamageReceivers
    {
        get
        {
            return this._envDamageReceivers;
        }
    }
    public System.Collections.Generic.List<BrawlerCharacterController> CharacterControllers
    {
        get
        {
            return this._characterControllers;
        }
    }
    public System.Collections.Generic.List<LedgeGrabAnchorPoint> LedgeGrabPoints
    {
        get
        {
            return this._ledgeGrabPoints;
        }
    }
    public System.Collections.Generic.List<ProjectileController> Projectiles
    {
        get
        {
            return this._projectiles;
        }
    }
    public System.Collections.Generic.Dictionary<UnityEngine.GameObject, MovingPlatform> MovingPlatforms
    {
        get
        {
            return this._movingPlatforms;
        }
    }
    /// <summary>
    /// Length of one input frame in seconds, 1 / fps from the preloaded config (0.0167 at 60). It
    /// does not depend on Time.timeScale; game speed instead changes how fast scaled time fills
    /// _accumulatedTime.
    /// </summary>
    public static float InputDeltaTime { get; private set; }
    public float GameplayTime
    {
        get
        {
            return this._gameplayTime;
        }
    }
    public int GameplayFrame
    {
        get
        {
            return this._gameplayFrame;
        }
    }
    /// <summary>
    /// Measured input frames per real second, refreshed by DoUpdate about once per unscaled second.
    /// </summary>
    public int IUPS
    {
        get
        {
            return this._inputUpdatePS;
        }
    }
    public MatchReplay MatchReplay
    {
        get
        {
            return this._matchReplay;
        }
        set
        {
            this._matchReplay = value;
        }
    }
    public GameplayState State
    {
        get
        {
            return this._state;
        }
    }
    /// <summary>
    /// Index of whoever last triggered the pause; -1 means nobody. Update sets it before pausing,
    /// and unpausing through PauseGame resets it.
    /// </summary>
    public int PlayerIndexLastPressedPause { get; set; }
    public GameplayRandoms Randoms
    {
        get
        {
            return this._randoms;
        }
    }
    /// <summary>
    /// True from SkipToGameplayFrame until the next Update has run the extra steps. While it is
    /// set, Update does not add real frame time, so only the skip's own time is consumed.
    /// </summary>
    public static bool IsSkippingReplay { get; private set; }
    public float MainPlatformHeight
    {
        get
        {
            return this._mainPlatformHeight;
        }
    }
    /// <summary>
    /// A second controller disables and destroys only its own component and keeps the existing
    /// Instance. The first one sets itself as Instance and prepares the coroutine arrays before
    /// anything can start a gameplay coroutine. It then caches the camera, sets timeScale and
    /// InputDeltaTime from the config, and creates the per-level lists that later registration
    /// calls fill.
    /// </summary>
    protected virtual void Awake()
    {
        if ((bool)GameplayController.Instance)
        {
            this.enabled = false;
            UnityEngine.Debug.LogWarning("GameplayController already exists!");
            UnityEngine.Object.Destroy(this);
            return;
        }
        
        GameplayController.Instance = this;
        NORDEVEX_PLUGIN.SetFpu();
        this._liveReplayInputsTimer = (float)0;
        // -1 marks live replay buffering as inactive; see _liveReplayBufferingTimer.
        this._liveReplayBufferingTimer = (float)-1;
        this._isQuitting = false;
        this.InitializeCoroutines();
        this.ProCameraController = UnityEngine.Camera.main.GetComponent<Com.LuisPedroFonseca.ProCamera2D.ProCamera2D>();
        this.camerainitialPos = UnityEngine.Camera.main.transform.position;
        GameplayController.UpdateGameSpeed();
        AnimationHash.Setup();
        this.InitializeLevel();
        this.PlayerIndexLastPressedPause = -1;
    }
    /// <summary>
    /// Ends a match that is still Playing or Paused as unsuccessful. _isQuitting is set first so
    /// that FinishEndGame skips uploads and saves any recorded replay with the quitting flag.
    /// </summary>
    private void OnApplicationQuit()
    {
        this._isQuitting = true;
        if (this._state == GameplayState.Playing || this._state == GameplayState.Paused)
        {
            this.EndGame(false);
        }
        
    }
    /// <summary>
    /// The Instance check keeps a destroyed duplicate from clearing the reference that belongs to
    /// the live controller.
    /// </summary>
    private void OnDestroy()
    {
        if ((UnityEngine.Object)GameplayController.Instance == (UnityEngine.Object)this)
        {
            GameplayController.Instance = null;
        }
        
    }
    /// <summary>
    /// Lowest number of speed steps allowed for replay speed. With a speedStep of 0.25, for
    /// example, the slowest replay runs at a timeScale of 0.5.
    /// </summary>
    private int ReplaySpeedStepLowerLimit
    {
        get
        {
            return 2;
        }
    }
    /// <summary>
    /// Each frame, handles pause and replay speed input, polls live input, and adds scaled frame
    /// time to the accumulator. It then runs as many whole input frames as fit, gating them on
    /// multiplayer inputs or replay data, and finally gives any remainder to a partial smoothing
    /// update. Nothing runs while the entry point is loading.
    /// </summary>
    private void Update()
    {
        if (EntryPoint.Instance.IsLoading)
        {
            return;
        }
        
        NORDEVEX_PLUGIN.SetFpu();
        // During replay playback only the main player's device can pause or change speed, because
        // characters' inputs come from the replay rather than from live devices.
        if (this.MatchReplay != null && !this.MatchReplay.IsRecording)
        {
            if (!this.Paused)
            {
                if (Singleton<MenuSelections>.Instance.MainPlayerSetup.RewiredPlayer.GetButtonDown("Pause"))
                {
                    BaseMenuView activeView = BaseMenuController<InGameMenuController>.Instance.GetActiveView();
                    // A pause press is ignored while a dialog window is the active in-game view,
                    // so the pause menu does not open over a message box.
                    if ((UnityEngine.Object)activeView == (UnityEngine.Object)null || activeView.viewType != MenuViewType.DialogWindow)
                    {
                        this.SetPlayerLastPressedPause((int)Singleton<MenuSelections>.Instance.MainPlayerSetupIndex);
                        this.PauseGame(true, true);
                        // Pausing stops time only offline and outside live replays. When time
                        // stopped, the rest of this Update is skipped; otherwise simulation
                        // continues behind the pause menu.
                        if (UnityEngine.Time.timeScale == 0f)
                        {
                            return;
                        }
                        
                    }
                    
                }
                else
                {
                    bool switchLeft = Singleton<MenuSelections>.Instance.MainPlayerSetup.RewiredPlayer.GetButtonDown("SwitchLeft");
                    bool switchRight = Singleton<MenuSelections>.Instance.MainPlayerSetup.RewiredPlayer.GetButtonDown("SwitchRight");
                    // Speed is handled in whole steps of speedStep. For example, with a timeScale
                    // of 1 and a step of 0.25 the current count is RoundToInt(4) = 4; SwitchRight
                    // makes it 5, giving a timeScale of 1.25. Pressing both buttons cancels out,
                    // and the result is clamped between ReplaySpeedStepLowerLimit and
                    // maxSpeedSteps.
                    if (switchLeft || switchRight)
                    {
                        if (GameplayController.Instance.GameplayFrame > this.lastSpeedChangeAtInputFrame)
                        {
                            this.lastSpeedChangeAtInputFrame = GameplayController.Instance.GameplayFrame;
                            float speedStep = (float)GameplayController.GAMEPLAY_CONFIG.replayOptions.speedStep;
                            // Rounding turns the current timeScale back into a whole step count,
                            // so float drift from earlier multiplications cannot accumulate.
                            int speedSteps = UnityEngine.Mathf.RoundToInt(UnityEngine.Time.timeScale / speedStep);
                            if (switchRight)
                            {
                                speedSteps++;
                            }
                            
                            if (switchLeft)
                            {
                                speedSteps--;
                            }
                            
                            speedSteps = UnityEngine.Mathf.Clamp(speedSteps, this.ReplaySpeedStepLowerLimit, (int)GameplayController.GAMEPLAY_CONFIG.replayOptions.maxSpeedSteps);
                            GameplayController.UpdateGameSpeed((float)speedSteps * speedStep);
                        }
                        
                    }
                    
                }
                
            }
            
        }
        else
        {
            // In live play or while recording, the first character whose real pause button fires
            // pauses the game; the loop then stops, so only one player is recorded as the one who
            // paused.
            for (int i = 0, count = this._characterControllers.Count; i < count; i++)
            {
                BrawlerCharacterController controller = this._characterControllers[i];
                if (!this.Paused && controller.Input.GetButtonPressed_Real("Pause"))
                {
                    BaseMenuView activeView = BaseMenuController<InGameMenuController>.Instance.GetActiveView();
                    if ((UnityEngine.Object)activeView == (UnityEngine.Object)null || activeView.viewType != MenuViewType.DialogWindow)
                    {
                        this.SetPlayerLastPressedPause((int)controller.Player.index);
                        this.PauseGame(true, true);
                        if (UnityEngine.Time.timeScale == 0f)
                        {
                            return;
                        }
                        
                        break;
                    }
                    
                }
                
            }
        }
        
        // Devices are polled only when no replay is being played back. During playback DoUpdate
        // feeds characters from the replay through DoInputUpdate instead.
        if (this._matchReplay == null || this._matchReplay.IsRecording)
        {
            for (int i = 0; i < this._characterControllers.Count; i++)
            {
                this._characterControllers[i].Input.DoUpdate();
            }
        }
        
        float deltaTime = UnityEngine.Time.deltaTime;
        // Time only builds up while Playing or Paused. A local pause sets timeScale to 0, which
        // makes Time.deltaTime 0. A multiplayer or live-replay pause leaves timeScale alone, so
        // simulation continues under the menu.
        if (this._state == GameplayState.Playing || this._state == GameplayState.Paused)
        {
            if (!GameplayController.IsSkippingReplay)
            {
                this._accumulatedTime = this._accumulatedTime + deltaTime;
            }
            
        }
        
        // The loop runs once per whole InputDeltaTime. For example, with 0.0167 per frame and 0.04
        // accumulated it runs two input frames and leaves 0.0067 for smoothing. Large hitches or
        // skips can run many frames in one Update.
        if (this._accumulatedTime >= GameplayController.InputDeltaTime)
        {
            while (this._accumulatedTime >= GameplayController.InputDeltaTime)
            {
                // In multiplayer a step runs only once inputs for the next frame exist. Without
                // them, this Update gives its time back and stalls.
                if (this._isMultiplayerGame)
                {
                    if (Singleton<NORDEVEXMultiplayer>.Instance.FrameInputsExists())
                    {
                        this._multiplayerWaitingTime = (float)0;
                        // Hides the waiting message only if one was shown, then marks it as
                        // hidden.
                        if (this._multiplayerSecondsLeftToWait > -1234)
                        {
                            UIManager.Instance.uiGameplayManager.HideGameplayMessage();
                        }
                        
                        this._multiplayerSecondsLeftToWait = -1234;
                        // A failed position check while the match is still running is treated as a
                        // desync. The match ends unsuccessfully, a message is shown (with a
                        // no-score note for ranked games), and this Update returns without
                        // stepping.
                        if (!GameModeHandler.Instance.GameplayEnded && !Singleton<NORDEVEXMultiplayer>.Instance.CheckPositions())
                        {
                            this._accumulatedTime = deltaTime;
                            this.EndGame(false);
                            string outOfSyncMessage = Localization.Get("PLAYERS_OUT_OF_SYNC", true);
                            if (Singleton<NORDEVEXMultiplayer>.Instance.GameType == MultiplayerGameType.RankedMatch)
                            {
                                outOfSyncMessage = outOfSyncMessage + " " + Localization.Get("THIS_MATCH_WILL_NOT_BE_SCORED", true);
                            }
                            
                            // Runs when the out-of-sync message is dismissed, or right away if
                            // there is no in-game menu: it stores the message as the session
                            // error, stops the session and loads the main menu.
                            System.Action onMessageClosed = new System.Action(() =>
                            {
                                Singleton<NORDEVEXMultiplayer>.Instance.lastError = outOfSyncMessage;
                                Singleton<NORDEVEXMultiplayer>.Instance.Stop(SessionFinishReason.Error, true);
                                EntryPoint.Instance.LoadMainMenu(true, null, false);
                            });
                            if ((bool)BaseMenuController<InGameMenuController>.Instance)
                            {
                                BaseMenuController<InGameMenuController>.Instance.ShowMessageDialog(outOfSyncMessage, true, onMessageClosed);
                            }
                            else
                            {
                                onMessageClosed.Invoke();
                            }
                            
                            return;
                        }
                        
                    }
                    else
                    {
                        // The stall is counted, and this Update's deltaTime is taken back out, so
                        // accumulated time does not pile up into a burst of catch-up frames once
                        // inputs arrive.
                        this._multiplayerWaitingTime = this._multiplayerWaitingTime + deltaTime;
                        this._accumulatedTime = this._accumulatedTime - deltaTime;
                        // If the session is gone, a match whose gameplay already ended closes
                        // successfully. Otherwise the lobby is reset, the match ends
                        // unsuccessfully, and the stop reason, or a generic disconnect text when
                        // it is empty, is shown before returning to the main menu.
                        if (!Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
                        {
                            if (GameModeHandler.Instance.GameplayEnded)
                            {
                                this.EndGame(true);
                                return;
                            }
                            
                            Singleton<MenuSelections>.Instance.ResetLobbyStatusAndInputs(PlayerLobbyStatus.Waiting, true);
                            this.EndGame(false);
                            string stopMessage = Singleton<NORDEVEXMultiplayer>.Instance.GetMessageByStopReason(Singleton<NORDEVEXMultiplayer>.Instance.StoppedReason);
                            if (string.IsNullOrEmpty(stopMessage))
                            {
                                stopMessage = Localization.Get("DISCONNECTED", true);
                            }
                            
                            if ((bool)BaseMenuController<InGameMenuController>.Instance)
                            {
                                BaseMenuController<InGameMenuController>.Instance.ShowMessageDialog(stopMessage, true, new System.Action(() =>
                                {
                                    EntryPoint.Instance.LoadMainMenu(false, null, false);
                                }));
                            }
                            
                            return;
                        }
                        
                        // After half a second of stalling a countdown is shown, based on 20
                        // seconds. For example, a wait of 0.7 shows 19, and between 20 and 21 the
                        // value goes negative and is clamped to 0. The text is only rebuilt when
                        // the shown number changes. After 21 seconds the session is stopped and
                        // the main menu is loaded.
                        if (this._multiplayerWaitingTime > 0.5f)
                        {
                            if (this._multiplayerWaitingTime > 21f)
                            {
                                if (Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
                                {
                                    Singleton<NORDEVEXMultiplayer>.Instance.Stop(SessionFinishReason.Error, true);
                                }
                                
                                EntryPoint.Instance.LoadMainMenu(false, null, false);
                            }
                            
                            int secondsLeft = UnityEngine.Mathf.FloorToInt((float)20 - this._multiplayerWaitingTime);
                            if (secondsLeft != this._multiplayerSecondsLeftToWait)
                            {
                                if (secondsLeft < 0)
                                {
                                    secondsLeft = 0;
                                }
                                
                                this._multiplayerSecondsLeftToWait = secondsLeft;
                                UIManager.Instance.uiGameplayManager.ShowGameplayMessage(Localization.Get("WAITING_FOR_OTHER_PLAYER", true) + this._multiplayerSecondsLeftToWait, (float)-1);
                            }
                            
                        }
                        
                        // A stalled Update runs neither a full step nor the smoothing pass, so the
                        // scene holds still until inputs arrive.
                        return;
                    }
                    
                }
                else if (this._matchReplay != null && !this._matchReplay.IsRecording)
                {
                    // Index of the last frame for which the replay holds inputs; playback cannot
                    // step past it.
                    int lastReplayFrame = this._matchReplay.MatchReplayMeta.framesCount - 1;
                    if (this._matchReplay.IsLiveMatch)
                    {
                        // Live replays poll for new inputs every 2 seconds while the match is
                        // live. Once polling stops and buffering was active, buffering ends and an
                        // interruption message replaces the buffering text.
                        if (this._shouldDownloadReplayInputs)
                        {
                            if (this._liveReplayInputsTimer < 2f)
                            {
                                this._liveReplayInputsTimer = this._liveReplayInputsTimer + deltaTime;
                            }
                            else
                            {
                                this._liveReplayInputsTimer = (float)0;
                                this._matchReplay.DownloadReplayInputs(new System.Action<bool, bool>((bool success, bool matchIsStillLive) =>
                                {
                                    this._shouldDownloadReplayInputs = matchIsStillLive;
                                }));
                            }
                            
                        }
                        else if (this._liveReplayBufferingTimer > -1f)
                        {
                            this._liveReplayBufferingTimer = (float)-1;
                            if ((UnityEngine.Object)UIManager.Instance != (UnityEngine.Object)null && (UnityEngine.Object)UIManager.Instance.uiGameplayManager != (UnityEngine.Object)null)
                            {
                                UIManager.Instance.uiGameplayManager.ShowGameplayMessage(Localization.Get("MATCH_INTERRUPTED", true), (float)-1);
                            }
                            
                        }
                        
                    }
                    
                    // While buffering, the elapsed seconds are shown with one decimal, for example
                    // 2.5.
                    if (this._liveReplayBufferingTimer >= 0f)
                    {
                        this._liveReplayBufferingTimer = this._liveReplayBufferingTimer + deltaTime;
                        UIManager.Instance.uiGameplayManager.ShowGameplayMessage(Localization.Get("BUFFERING", true) + this._liveReplayBufferingTimer.ToString("0.0"), (float)-1);
                    }
                    
                    // Playback has reached the end of the recorded inputs before the match logic
                    // finished, or the replay has lost sync. Play holds here by taking back this
                    // frame's time, and a live match starts the buffering timer. A skip ends here too.
                    if (this._gameplayFrame == lastReplayFrame && !GameModeHandler.Instance.GameplayEnded || this._matchReplay.OutOfSyncError)
                    {
                        if (this._matchReplay != null && !this._matchReplay.IsRecording && this._matchReplay.IsLiveMatch && this._liveReplayBufferingTimer == -1f)
                        {
                            this._liveReplayBufferingTimer = (float)0;
                        }
                        
                        this._accumulatedTime = this._accumulatedTime - deltaTime;
                        GameplayController.IsSkippingReplay = false;
                        return;
                    }
                    
                    // Once new inputs move the end of the replay past the current frame, buffering
                    // ends and its message is hidden.
                    if (this._gameplayFrame < lastReplayFrame && this._liveReplayBufferingTimer > -1f)
                    {
                        this._liveReplayBufferingTimer = (float)-1;
                        UIManager.Instance.uiGameplayManager.HideGameplayMessage();
                    }
                    
                }
                
                // Commits one step: one InputDeltaTime is consumed, the rate counter, frame index
                // and gameplay time advance, and then the frame is simulated.
                this._accumulatedTime = this._accumulatedTime - GameplayController.InputDeltaTime;
                this._inputFramePSCount++;
                this._gameplayFrame++;
                this._gameplayTime = this._gameplayTime + GameplayController.InputDeltaTime;
                // The step receives only the part of InputDeltaTime that partial frames have not
                // already simulated; see _accumulatedSmoothTime.
                this.DoUpdate(true, GameplayController.InputDeltaTime - this._accumulatedSmoothTime);
                this._accumulatedSmoothTime = (float)0;
            }
            
            // A skip is fully consumed by this one loop, so the flag is cleared and real frame
            // time counts again from the next Update.
            GameplayController.IsSkippingReplay = false;
            // Leftover time smaller than a step is simulated as a partial frame when smoothing is
            // on. It is recorded so the next step subtracts it.
            if (this._accumulatedTime > 0f && GameplayController.DEBUG.smoothAnimations)
            {
                this._accumulatedSmoothTime = this._accumulatedSmoothTime + this._accumulatedTime;
                this.DoUpdate(false, this._accumulatedTime);
            }
            
        }
        else if (this._accumulatedTime > 0f && GameplayController.DEBUG.smoothAnimations)
        {
            this._accumulatedSmoothTime = this._accumulatedSmoothTime + deltaTime;
            this.DoUpdate(false, deltaTime);
        }
        
    }
    /// <summary>
    /// Turns a frame jump into extra accumulated time for the next Update. For example, jumping to
    /// frame 600 from frame 100 adds 500 × InputDeltaTime (8.33 seconds at 60 fps). When the
    /// current frame is 0 or -1, the target is used as the count. Targets at or behind the current
    /// frame do nothing.
    /// </summary>
    public void SkipToGameplayFrame(int frame)
    {
        int framesToSkip = frame;
        if (this._gameplayFrame > 0)
        {
            framesToSkip = framesToSkip - this._gameplayFrame;
        }
        
        if (framesToSkip > 0)
        {
            float skipTime = (float)framesToSkip * GameplayController.InputDeltaTime;
            this._accumulatedTime = this._accumulatedTime + skipTime;
            GameplayController.IsSkippingReplay = true;
        }
        
    }
    /// <summary>
    /// Idle timeout for human players: any button resets the timer and hides the countdown. In the
    /// last 10 of the 60 seconds a countdown is shown, rounded up; for example, 52.3 idle seconds
    /// shows 8. At 60 the main menu is loaded. It is called from every DoUpdate, including partial
    /// frames, with that call's delta.
    /// </summary>
    private void IdleCheck(float deltaTime)
    {
        bool anyInputPressed = this.TestAnyInputPressed();
        if (anyInputPressed)
        {
            this.idleTimer = (float)0;
            if (this.showingIdleCountDown)
            {
                UIManager.Instance.uiGameplayManager.HideGameplayMessage();
                this.showingIdleCountDown = false;
            }
            
        }
        else
        {
            this.idleTimer = this.idleTimer + deltaTime;
        }
        
        if ((float)60 - this.idleTimer <= (float)10)
        {
            this.showingIdleCountDown = true;
            UIManager.Instance.uiGameplayManager.ShowGameplayMessage(string.Format(Localization.Get("RETURNING_TO_CHARACTER_SELECT_IN_X", true), UnityEngine.Mathf.CeilToInt((float)60 - this.idleTimer).ToString()), (float)-1);
        }
        
        if ((float)60 - this.idleTimer <= (float)0)
        {
            EntryPoint.Instance.LoadMainMenu(true, null, false);
        }
        
    }
    /// <summary>
    /// Checks only characters controlled by a local human and backed by a PlayerInput. AI and
    /// remote controllers never count as activity.
    /// </summary>
    private bool TestAnyInputPressed()
    {
        for (int i = 0; i < this._characterControllers.Count; i++)
        {
            if (this._characterControllers[i].Player.PlayerSetup.ControlledBy == CharacterControllerType.Player)
            {
                PlayerInput playerInput = this._characterControllers[i].Input as PlayerInput;
                if ((UnityEngine.Object)playerInput != (UnityEngine.Object)null && playerInput.RewiredPlayer.GetAnyButton())
                {
                    return true;
                }
                
            }
            
        }
        
        return false;
    }
    public float AccumulatedTime
    {
        get
        {
            return this._accumulatedTime;
        }
    }
    public void AddWarpHoleInfo(ProjectileWarpHoleInfo whInfo)
    {
        this._projectileWrapHoleInfo.Add(whInfo);
    }
    /// <summary>
    /// Removes finished records in place, advancing the index only when a record stays, so no
    /// record is skipped after a removal. Finished records run their finish action with false,
    /// unlike UnfreezeCharacter, which passes true.
    /// </summary>
    private void RemoveFinishedFreezeFrame()
    {
        if (this._frameFreezeData != null)
        {
            int i = 0;
            while (i < this._frameFreezeData.Count)
            {
                if (this._frameFreezeData[i].IsDone())
                {
                    this._frameFreezeData[i].DoActionOnFinish(false);
                    this._frameFreezeData.RemoveAt(i);
                }
                else
                {
                    i++;
                }
                
            }
        }
        
    }
    /// <summary>
    /// Advances every freeze record by one frame at the start of an input frame, before characters
    /// ask IsFrozen.
    /// </summary>
    private void IncrementFreezeFrame()
    {
        if (this._frameFreezeData != null)
        {
            for (int i = 0, count = this._frameFreezeData.Count; i < count; i++)
            {
                this._frameFreezeData[i].IncerementFrame();
            }
        }
        
    }
    /// <summary>
    /// Destroyed or missing dots are skipped through Unity's bool conversion.
    /// </summary>
    public void UpdateRadarDots()
    {
        foreach (System.Collections.Generic.KeyValuePair<Com.LuisPedroFonseca.ProCamera2D.CameraTarget, RadarDot> radarDot in this._radarDotPerCharacter)
        {
            if ((bool)radarDot.Value)
            {
                radarDot.Value.UpdateDot();
            }
            
        }
        
    }
    /// <summary>
    /// Every frame, each projectile either updates or, on input frames only, returns to the pool
    /// and leaves the list if it can. Only on input frames does it then test projectile-projectile
    /// collisions, projectile hits on characters and damage receivers, and fallout triggers.
    /// Pooling happens first so that the collision passes only see projectiles that are still in
    /// play.
    /// </summary>
    private void UpdateProjectiles(bool isInputFrame)
    {
        int index = 0;
        while (index < this._projectiles.Count)
        {
            ProjectileController projectile = this._projectiles[index];
            if (isInputFrame && projectile.CanReturnToPool)
            {
                projectile.ReturnProjectileToPool();
                this._projectiles.RemoveAt(index);
            }
            else
            {
                projectile.DoUpdate(isInputFrame);
                index++;
            }
            
        }
        
        if (isInputFrame)
        {
            // Each pair is visited once, with i < j; for example, three projectiles give (0,1),
            // (0,2) and (1,2). Only the earlier projectile's projectileCollision flag is checked,
            // and the check is called on it with the later one as the argument.
            for (int i = 0, last = this._projectiles.Count - 1; i < last; i++)
            {
                for (int j = i + 1, count = this._projectiles.Count; j < count; j++)
                {
                    ProjectileController first = this._projectiles[i];
                    ProjectileController second = this._projectiles[j];
                    if (first.ProjectileInfo.projectileCollision && first.ProjectileActive && second.ProjectileActive)
                    {
                        first.CheckProjectileCollision(second);
                    }
                    
                }
            }
            
            for (int i = 0, count = this._projectiles.Count; i < count; i++)
            {
                ProjectileController projectile = this._projectiles[i];
                // A projectile that is no longer active can still deal damage through its splash
                // hurt box.
                if (projectile.ProjectileActive || projectile.SplashHurtBox != null)
                {
                    this.CheckPlayerProjectileCollision(projectile);
                    this.CheckEnvDmgProjectileCollision(projectile);
                }
                
                if (projectile.ProjectileActive)
                {
                    // Active projectiles are tested against every fallout trigger. A hit plays the
                    // impact and deactivates the projectile.
                    for (int t = 0, triggerCount = ManagerBase<LevelSetup>.Instance.falloutTriggers.Length; t < triggerCount; t++)
                    {
                        if (ManagerBase<LevelSetup>.Instance.falloutTriggers[t].TestCollision(projectile.CurrentPosition, false))
                        {
                            projectile.ProjectileImpact(ManagerBase<LevelSetup>.Instance.falloutTriggers[t], null, false);
                            projectile.DeactivateProjectile(true, false);
                        }
                        
                    }
                }
                
            }
        }
        
    }
    /// <summary>
    /// Walks the receivers from the end, so a receiver that drops itself from the list during
    /// GetHit does not cause the next one to be skipped. Receivers owned by the projectile's owner
    /// are ignored. On a hit, the impact callbacks run before the receiver takes damage.
    /// </summary>
    public void CheckEnvDmgProjectileCollision(ProjectileController projectile)
    {
        for (int i = this._envDamageReceivers.Count - 1; i >= 0; i--)
        {
            EnvironmentDamageReceiver receiver = this._envDamageReceivers[i];
            if (receiver.IsAlive() && (UnityEngine.Object)projectile.Owner != (UnityEngine.Object)receiver.Owner)
            {
                ProjectileCollisionInfo collisionInfo = projectile.TestCollision(receiver);
                if (collisionInfo != null)
                {
                    // Environment hits never report a freeze to the projectile, and they use fixed
                    // hit effects that carry only the projectile's confirm sound.
                    bool freezed = false;
                    Hit hit = new Hit();
                    hit.baseDamage = projectile.GetHitDamage();
                    hit.hitTypeDetail = projectile.ProjectileInfo.hitTypeDetail;
                    hit.electricEffectLength = projectile.ProjectileInfo.electrocuteLength;
                    hit.knockbackForce = projectile.ProjectileInfo.puchForce;
                    hit.knockbackGrowth = projectile.ProjectileInfo.knockBackForceGrowth;
                    hit.knockBackDetorationPercent = collisionInfo.distancePercent;
                    hit.overrideHitEffects = true;
                    hit.hitEffects = new HitTypeOptions();
                    hit.hitEffects.particleInfo = new ParticleInfo();
                    hit.hitEffects.hitSound = projectile.hitConfirmSound;
                    projectile.ProjectileImpactBeforeHit(receiver, freezed);
                    projectile.ProjectileImpact(receiver, collisionInfo, false);
                    receiver.GetHit(hit, (MoveCollisionInfo)collisionInfo, projectile.Owner);
                }
                
            }
            
        }
        
    }
    /// <summary>
    /// For each character the projectile may hit, in order: an owner touching their own ice block
    /// only triggers the impact, with no damage. A hidden hit box gets the invincible reaction.
    /// Otherwise, if freeze records allow hits, a Hit is built from the projectile's settings and
    /// applied.
    /// </summary>
    public void CheckPlayerProjectileCollision(ProjectileController projectile)
    {
        for (int i = 0, count = this.CharacterControllers.Count; i < count; i++)
        {
            BrawlerCharacterController controller = this.CharacterControllers[i];
            if (!this.CanHitProjectile(projectile.Owner, controller.Character, projectile))
            {
                continue;
            }
            
            ProjectileCollisionInfo collisionInfo = projectile.TestCollision(controller.Character);
            if (collisionInfo == null)
            {
                continue;
            }
            
            bool ownIceBlock = projectile is IceBlocksProjectile && (UnityEngine.Object)projectile.Owner == (UnityEngine.Object)controller.Character;
            if (ownIceBlock)
            {
                projectile.ProjectileImpact(controller, collisionInfo, false);
            }
            else if (collisionInfo.hitBoxHidden)
            {
                controller.GetHitWhenInvincible();
            }
            else
            {
                bool freezed;
                if (this.CanBeHit(controller.Character, out freezed))
                {
                    Hit hit = new Hit();
                    hit.baseDamage = projectile.GetHitDamage();
                    hit.hitTypeDetail = projectile.ProjectileInfo.hitTypeDetail;
                    hit.electricEffectLength = projectile.ProjectileInfo.electrocuteLength;
                    hit.poisonLength = projectile.ProjectileInfo.poisonLength;
                    hit.poisonDPS = projectile.ProjectileInfo.poisonDPS;
                    hit.knockbackForce = projectile.ProjectileInfo.puchForce;
                    hit.knockbackGrowth = projectile.ProjectileInfo.knockBackForceGrowth;
                    hit.knockBackDetorationPercent = collisionInfo.distancePercent;
                    hit.overrideHitEffects = projectile.ProjectileInfo.overrideHitEffects;
                    // Projectiles without their own effects still set overrideHitEffects, with an
                    // empty particle setup and the confirm sound, so the receiver never falls back
                    // to its default effects.
                    if (hit.overrideHitEffects)
                    {
                        hit.hitEffects = projectile.ProjectileInfo.hitEffects;
                    }
                    else
                    {
                        hit.overrideHitEffects = true;
                        hit.hitEffects = new HitTypeOptions();
                        hit.hitEffects.particleInfo = new ParticleInfo();
                        hit.hitEffects.hitSound = projectile.hitConfirmSound;
                    }
                    
                    hit.OwnerMove = projectile.OwnerMove;
                    hit.overrideFreezeFrames = projectile.ProjectileInfo.overrideFreezeFrames;
                    hit.overrideFreezeFramesMultiplier = projectile.ProjectileInfo.overrideFreezeFramesMultiplier;
                    hit.overrideStunTimeMultiplier = projectile.ProjectileInfo.overrideStunTimeMultiplier;
                    projectile.ProjectileImpactBeforeHit(controller, freezed);
                    controller.GetHit(hit, collisionInfo, null, projectile);
                    // Splash hits skip the impact callback after damage; only direct hits call it
                    // here.
                    if (!collisionInfo.splashHit)
                    {
                        projectile.ProjectileImpact(controller, collisionInfo, false);
                    }
                    
                }
                
            }
            
        }
        
    }
    /// <summary>
    /// Refuses a hit, in this order: a ghost victim; caster and victim being the same; either one
    /// missing or disabled; or, when teams are on and team damage is off, both sharing a team
    /// index. For example, two players on team 1 with team damage off cannot hit each other.
    /// checkTeams false skips only the team rule.
    /// </summary>
    public bool CanHit(BrawlerCharacter caster, BrawlerCharacter victim, bool checkTeams = true)
    {
        if ((UnityEngine.Object)victim != (UnityEngine.Object)null && victim.BehaviourState.IsGhost)
        {
            return false;
        }
        
        if ((UnityEngine.Object)caster == (UnityEngine.Object)victim)
        {
            return false;
        }
        
        if (!(bool)caster || !caster.enabled || !(bool)victim || !victim.enabled)
        {
            return false;
        }
        
        if (checkTeams && Singleton<MenuSelections>.Instance.Teams && !Singleton<MenuSelections>.Instance.TeamDamage && (UnityEngine.Object)caster != (UnityEngine.Object)null && caster.Player.PlayerSetup.TeamIndex == victim.Player.PlayerSetup.TeamIndex)
        {
            return false;
        }
        
        return true;
    }
    /// <summary>
    /// Same rules as CanHit, except that an ice block projectile may hit its own owner, after the
    /// ghost check.
    /// </summary>
    public bool CanHitProjectile(BrawlerCharacter caster, BrawlerCharacter victim, ProjectileController projectile)
    {
        if ((UnityEngine.Object)victim != (UnityEngine.Object)null && victim.BehaviourState.IsGhost)
        {
            return false;
        }
        
        bool isIceBlock = projectile is IceBlocksProjectile;
        if (isIceBlock && (UnityEngine.Object)caster == (UnityEngine.Object)victim)
        {
            return true;
        }
        
        return this.CanHit(caster, victim, true);
    }
    /// <summary>
    /// Creates the per-level collections. The capacities are only starting sizes; each collection
    /// grows as objects register.
    /// </summary>
    private void InitializeLevel()
    {
        this._projectiles = new System.Collections.Generic.List<ProjectileController>(10);
        this._characterControllers = new System.Collections.Generic.List<BrawlerCharacterController>(8);
        this._ledgeGrabPoints = new System.Collections.Generic.List<LedgeGrabAnchorPoint>(2);
        this._inputUpdateObjects = new System.Collections.Generic.List<InputUpdateObject>(1);
        this._frameFreezeData = new System.Collections.Generic.List<FrameFreezeData>(10);
        this._radarDotPerCharacter = new System.Collections.Generic.Dictionary<Com.LuisPedroFonseca.ProCamera2D.CameraTarget, RadarDot>(4);
        this._envDamageReceivers = new System.Collections.Generic.List<EnvironmentDamageReceiver>(8);
        this._projectileWrapHoleInfo = new System.Collections.Generic.List<ProjectileWarpHoleInfo>(8);
        this._movingPlatforms = new System.Collections.Generic.Dictionary<UnityEngine.GameObject, MovingPlatform>(8);
    }
    /// <summary>
    /// Simulates one frame. Partial frames (isInputFrame false) only advance animation,
    /// input-update objects, controllers, characters, projectiles and movement by deltaTime. Input
    /// frames also apply replay changes, measure IUPS, run freeze records and gameplay coroutines,
    /// snap positions, read inputs, resolve registered hits, drive the game mode and sync
    /// multiplayer. The order of the blocks below decides what each system sees of the others
    /// within a frame.
    /// </summary>
    private void DoUpdate(bool isInputFrame, float deltaTime)
    {
        // Empty partial frames and every frame after EndGame are skipped; an input frame runs even
        // with zero delta.
        if (!isInputFrame && deltaTime <= 0f || this._gameEnded)
        {
            return;
        }
        
        if (isInputFrame)
        {
            // During playback, character switches and debug damage recorded for this exact frame
            // are applied before anything else moves, matching when they happened while recording.
            if (this._matchReplay != null && !this._matchReplay.IsRecording && this._matchReplay.CharacterChanges != null && this._matchReplay.CharacterChanges.Count > 0)
            {
                for (int i = 0, count = this._matchReplay.CharacterChanges.Count; i < count; i++)
                {
                    MatchReplayPlayerDataChange change = this._matchReplay.CharacterChanges[i];
                    if (change.frame != this._gameplayFrame)
                    {
                        continue;
                    }
                    
                    if (change.characterChanged && !string.IsNullOrEmpty(change.characterId))
                    {
                        this.StartCoroutine(GameModeHandler.Instance.SetCharacterForPlayer((PlayerIndex)change.playerIndex, change.characterId, change.colorIndex, false));
                    }
                    
                    if (change.debugDamageChanged)
                    {
                        for (int j = 0, controllerCount = this._characterControllers.Count; j < controllerCount; j++)
                        {
                            BrawlerCharacterController controller = this._characterControllers[j];
                            if (change.playerIndex == (int)controller.Player.index)
                            {
                                controller.DebugDamage = change.debugDamage;
                                controller.UseDebugDamage = change.useDebugDamage;
                                break;
                            }
                            
                        }
                    }
                    
                }
            }
            
            // About once per unscaled second, the input frames counted are published as IUPS; for
            // example, 58 frames in 1.02 seconds gives 58. A gap of 2 seconds or more, such as
            // after a stall, publishes the configured fps instead of a misleadingly low count.
            float timeSinceMeasure = UnityEngine.Time.unscaledTime - this._lastMeasuredTimeFU;
            if (timeSinceMeasure >= 1f)
            {
                if (timeSinceMeasure >= 2f)
                {
                    this._inputUpdatePS = EntryPoint.PRELOADED_CONFIG.fps;
                }
                else
                {
                    this._inputUpdatePS = this._inputFramePSCount;
                }
                
                this._lastMeasuredTimeFU = UnityEngine.Time.unscaledTime;
                this._inputFramePSCount = 0;
            }
            
            // Finished coroutines are freed and freezes advanced before any character checks
            // IsFrozen this frame.
            this.RemoveFinishedCoroutines();
            this.IncrementFreezeFrame();
        }
        
        // Input-update objects, such as the moving platforms registered in StartGame, move before
        // characters, so characters respond to the platform's new position.
        for (int i = 0, count = this._inputUpdateObjects.Count; i < count; i++)
        {
            InputUpdateObject inputUpdateObject = this._inputUpdateObjects[i];
            if ((bool)inputUpdateObject)
            {
                inputUpdateObject.DoUpdate(deltaTime, isInputFrame);
            }
            
        }
        
        if (isInputFrame)
        {
            ManagerBase<LevelSetup>.Instance.pathfinding.DoInputUpdate();
        }
        
        // A frozen character's animator is evaluated with zero time on input frames, holding its
        // pose. Unfrozen characters advance animation and, on input frames, lose one step of stun
        // time.
        for (int i = 0, count = this._characterControllers.Count; i < count; i++)
        {
            BrawlerCharacterController controller = this._characterControllers[i];
            BrawlerCharacter character = controller.Character;
            if ((bool)character && character.enabled)
            {
                if (this.IsFrozen(character, false))
                {
                    if (isInputFrame)
                    {
                        character.MecanimHelper.Animator.Update(0f);
                    }
                    
                }
                else
                {
                    character.MecanimHelper.DoUpdate(isInputFrame, deltaTime);
                    if (isInputFrame)
                    {
                        controller.DecreaseStunTime();
                    }
                    
                }
                
            }
            
        }
        
        // Characters and then projectiles snap to their input-frame positions, and freezes that
        // have ended are removed, before coroutines and inputs run.
        if (isInputFrame)
        {
            for (int i = 0, count = this._characterControllers.Count; i < count; i++)
            {
                BrawlerCharacter character = this._characterControllers[i].Character;
                if ((bool)character)
                {
                    character.Movement.CorrectPositionForInputFrame();
                }
                
            }
            
            this.RemoveFinishedFreezeFrame();
            for (int i = 0, count = this._projectiles.Count; i < count; i++)
            {
                this._projectiles[i].CorrectPositionForInputFrame();
            }
            
            // Gameplay coroutines run once per input frame, after the frame index has been
            // incremented in Update, so their frame waits are measured in input frames.
            this.TickGameplayCoroutines();
            if (this._projectileWrapHoleInfo.Count > 0)
            {
                for (int i = 0, count = this._projectileWrapHoleInfo.Count; i < count; i++)
                {
                    ProjectileWarpHoleInfo warpHoleInfo = this._projectileWrapHoleInfo[i];
                    for (int j = 0, controllerCount = this._characterControllers.Count; j < controllerCount; j++)
                    {
                        BrawlerCharacter character = this._characterControllers[j].Character;
                        if ((bool)character && warpHoleInfo.HasEffectOver(character) && warpHoleInfo.IsInside(character.Movement.CurrentPosition))
                        {
                            character.Movement.SetWarpHoleData(warpHoleInfo);
                        }
                        
                    }
                }
            }
            
        }
        
        // Each controller reads this frame's input, recording into or playing back from the
        // replay, and its registered hits are cleared so that only hits made from here on in this
        // frame are resolved below. While recording, the replay is told when all inputs for the
        // frame are in.
        if (isInputFrame)
        {
            for (int i = 0, count = this._characterControllers.Count; i < count; i++)
            {
                BrawlerCharacterController controller = this._characterControllers[i];
                controller.Input.DoInputUpdate(this._matchReplay);
                if (controller.registeredHits.Count > 0)
                {
                    controller.registeredHits.Clear();
                }
                
            }
            
            if (this._matchReplay != null && this._matchReplay.IsRecording)
            {
                this._matchReplay.AfterAllInputsAddedForCurrentFrame();
            }
            
        }
        
        // All controllers update before any character, so characters act on fully processed input.
        for (int i = 0, count = this._characterControllers.Count; i < count; i++)
        {
            BrawlerCharacterController controller = this._characterControllers[i];
            controller.DoUpdate(isInputFrame, deltaTime);
        }
        
        for (int i = 0, count = this._characterControllers.Count; i < count; i++)
        {
            BrawlerCharacter character = this._characterControllers[i].Character;
            if ((UnityEngine.Object)character != (UnityEngine.Object)null && character.enabled)
            {
                character.DoUpdate(deltaTime, isInputFrame);
            }
            
        }
        
        // Warp holes were applied earlier in this frame, so their info is dropped before
        // projectiles register new ones.
        if (isInputFrame)
        {
            this._projectileWrapHoleInfo.Clear();
        }
        
        this.UpdateProjectiles(isInputFrame);
        // Hits registered during this frame are resolved after everything has moved. CanHit is
        // checked again at this point. A hit on a hidden body part gives the invincible reaction
        // instead of damage.
        if (isInputFrame)
        {
            for (int i = 0, count = this._characterControllers.Count; i < count; i++)
            {
                BrawlerCharacterController controller = this._characterControllers[i];
                int hitCount = controller.registeredHits.Count;
                if (hitCount > 0)
                {
                    for (int j = 0; j < hitCount; j++)
                    {
                        RegisteredHit registeredHit = controller.registeredHits[j];
                        bool canHit = this.CanHit(registeredHit.opponent, controller.Character, true);
                        if (canHit && registeredHit.collisionInfo != null && controller.Character.HitBoxesScript.IsBodyPartHidden(registeredHit.collisionInfo.hitBoxBodyPart))
                        {
                            canHit = false;
                            controller.GetHitWhenInvincible();
                        }
                        
                        if (canHit)
                        {
                            controller.GetHit(registeredHit.hit, registeredHit.collisionInfo, registeredHit.opponent, null);
                        }
                        
                    }
                }
                
            }
            
            GameModeHandler.Instance.DoInputUpdate();
        }
        
        // Only partial frames call Movement.DoUpdate; input frames position characters through
        // CorrectPositionForInputFrame instead.
        if (!isInputFrame)
        {
            for (int i = 0, count = this._characterControllers.Count; i < count; i++)
            {
                BrawlerCharacterController controller = this._characterControllers[i];
                BrawlerCharacter character = controller.Character;
                if ((bool)character && character.enabled)
                {
                    character.Movement.DoUpdate();
                }
                
            }
        }
        
        // In a session, the multiplayer layer moves to the next frame, and a replay uploads its
        // inputs every uploadReplayInputsAfter frames, when (frame + 1) is a multiple of it; for
        // example, frames 299 and 599 for 300.
        if (isInputFrame && Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
        {
            Singleton<NORDEVEXMultiplayer>.Instance.NextFrame();
            if (this._matchReplay != null && (this._gameplayFrame + 1) % EntryPoint.PRELOADED_CONFIG.serverOptions.uploadReplayInputsAfter == 0)
            {
                this._matchReplay.UploadInputs();
            }
            
        }
        
        // A requested end runs here, after the whole frame, so the final frame is fully simulated.
        if (isInputFrame && this.shouldEndGame)
        {
            this.shouldEndGame = false;
            this.EndGame(true);
        }
        
        if (GameplayController.DEBUG.disableDemoIdleTimer)
        {
            return;
        }
        
        this.IdleCheck(deltaTime);
    }
    public static void UpdateGameSpeed()
    {
        GameplayController.UpdateGameSpeed(GameplayController.GAMEPLAY_CONFIG.gameSpeed);
    }
    /// <summary>
    /// Values of 0 or below are ignored, so pausing sets Time.timeScale to 0 directly.
    /// InputDeltaTime stays 1 / fps whatever the speed. At a timeScale of 0.5 and 60 fps, scaled
    /// time fills only half as fast, giving about 30 steps per real second.
    /// </summary>
    public static void UpdateGameSpeed(float timeScale)
    {
        if (timeScale <= 0f)
        {
            return;
        }
        
        UnityEngine.Time.timeScale = timeScale;
        GameplayController.InputDeltaTime = (float)1 / (float)EntryPoint.PRELOADED_CONFIG.fps;
    }
    /// <summary>
    /// Creates at most one pooled dot per target; a repeated call for a target that already has a
    /// dot does nothing.
    /// </summary>
    internal void ShowRadarDot(Com.LuisPedroFonseca.ProCamera2D.CameraTarget cameraTarget)
    {
        if (this._radarDotPerCharacter.ContainsKey(cameraTarget))
        {
            return;
        }
        
        RadarDot radarDot = ObjectPool.GetObject<RadarDot>(GameplayController.GAMEPLAY_CONFIG.radarPrefab);
        this._radarDotPerCharacter.Add(cameraTarget, radarDot);
        this._radarDotPerCharacter[cameraTarget].Show(cameraTarget);
    }
    /// <summary>
    /// Hides the dot, returns its object to the pool and forgets the target; unknown targets are
    /// ignored.
    /// </summary>
    internal void DisableRadarDot(Com.LuisPedroFonseca.ProCamera2D.CameraTarget brawlerCharacter)
    {
        if (this._radarDotPerCharacter.ContainsKey(brawlerCharacter) == false)
        {
            return;
        }
        
        this._radarDotPerCharacter[brawlerCharacter].Hide();
        ObjectPool.ReturnObject(this._radarDotPerCharacter[brawlerCharacter].gameObject);
        this._radarDotPerCharacter.Remove(brawlerCharacter);
    }
    public void RegisterEnvDamageReceiver(EnvironmentDamageReceiver dr)
    {
        this._envDamageReceivers.Add(dr);
    }
    public void RemoveEnvDamageReceiver(EnvironmentDamageReceiver dr)
    {
        this._envDamageReceivers.Remove(dr);
    }
    /// <summary>
    /// First setup stage, run as a Unity coroutine. It resets per-match flags and pools, adopts
    /// START_WITH_REPLAY, and waits for the game mode to initialize. It may create a recording
    /// replay, locks movement, loads every player slot, and then starts object pool caching.
    /// ObjectCachingReady continues from there once caching reports completion. Without a
    /// GameModeHandler it logs and stops.
    /// </summary>
    public System.Collections.IEnumerator InitialStart(bool isMultiplayerGame)
    {
        if (!(bool)GameModeHandler.Instance)
        {
            UnityEngine.Debug.LogError("Can\'t start the game. GameMode is missing!");
            yield break;
        }
        
        this._isMultiplayerGame = isMultiplayerGame;
        this._gameEnded = false;
        this.shouldEndGame = false;
        this._gameplayInputsCache = new System.Collections.Generic.Queue<InputEvents[]>(10);
        this._gameplayPositionsCache = new System.Collections.Generic.Queue<UnityEngine.Vector2[]>(10);
        this._gameplayFrameDataCache = new System.Collections.Generic.Queue<FrameInputData>(10);
        this.lastSpeedChangeAtInputFrame = -1;
        this._randoms = new GameplayRandoms();
        if (GameplayController.START_WITH_REPLAY != null)
        {
            this._matchReplay = GameplayController.START_WITH_REPLAY;
            // A replay that is not recording is played back: its synced randoms seed this match,
            // live matches keep downloading inputs, and isReplay is set.
            if (!this._matchReplay.IsRecording)
            {
                this._randoms.SetRandoms(this._matchReplay.MatchReplayMeta.syncedRandoms);
                this._shouldDownloadReplayInputs = this._matchReplay.IsLiveMatch;
                this.isReplay = true;
            }
        }
        
        yield return this.StartCoroutine(GameModeHandler.Instance.Initialize());
        if (this._matchReplay == null)
        {
            byte gameType = 0;
            if (Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
            {
                gameType = (byte)Singleton<NORDEVEXMultiplayer>.Instance.GameType;
            }
            
            // A recording is only made when replay saving is on and the mode is not Tutorial,
            // PinataBreaker or Party. The replay keeps the game type (0 offline), mode settings,
            // level, version and arcade tower.
            if (GameplayController.DEBUG.saveReplays && Singleton<MenuSelections>.Instance.GameMode != GameMode.Tutorial && Singleton<MenuSelections>.Instance.GameMode != GameMode.PinataBreaker && Singleton<MenuSelections>.Instance.GameMode != GameMode.Party)
            {
                MatchReplayData replayData = new MatchReplayData();
                replayData.gameType = gameType;
                replayData.gameModeSettings = Singleton<MenuSelections>.Instance.GameModeSettings;
                replayData.level = Singleton<MenuSelections>.Instance.CurrentLevel.level;
                replayData.version = EntryPoint.PRELOADED_CONFIG.version;
                if (ArcadeModeManager.PlayingArcadeModeInThisSession)
                {
                    replayData.arcadeTower = (byte)ArcadeModeManager.CurrentTower;
                }
                
                this._matchReplay = new MatchReplay(replayData, Singleton<MenuSelections>.Instance.GameMode == GameMode.Party ? replayData.gameModeSettings.partyModes.Length : 1);
            }
            
            // Offline recordings store this match's random values so playback can reproduce them;
            // in a session this is not done here.
            if (!Singleton<NORDEVEXMultiplayer>.Instance.IsStarted && this._matchReplay != null)
            {
                this._matchReplay.SetRandoms(this._randoms.Randoms);
            }
            
        }
        
        GameplayController.GAMEPLAY_CONFIG.lockMovements = true;
        yield return this.StartCoroutine(this.LoadPlayers());
        if (this._matchReplay != null && !this._matchReplay.IsRecording)
        {
            Singleton<JoystickMapper>.Instance.SetLastUsedDeviceOnEnterCharacterSelect(0);
        }
        
        ObjectPool.Instance.CacheGameplay(this);
        ObjectPool.Instance.OnCachingComplete += new System.Action(this.ObjectCachingReady);
    }
    /// <summary>
    /// Unsubscribes itself so a later caching pass does not trigger it again, then marks the level
    /// loaded. In a session the multiplayer layer starts gameplay; offline, StartGame runs with no
    /// delay.
    /// </summary>
    private void ObjectCachingReady()
    {
        ObjectPool.Instance.OnCachingComplete -= new System.Action(this.ObjectCachingReady);
        this.SetGameplayState(GameplayState.LevelLoaded);
        if (Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
        {
            Singleton<NORDEVEXMultiplayer>.Instance.StartGameplay();
        }
        else
        {
            this.StartGame((float)0);
        }
        
    }
    /// <summary>
    /// Recycles a frame's data: its arrays go to their own pools and are detached, then the shell
    /// is queued. Null data, and null arrays inside it, are ignored.
    /// </summary>
    public void AddReusableFrameData(FrameInputData frameData)
    {
        if (frameData == null)
        {
            return;
        }
        
        if (frameData.inputs != null)
        {
            this.AddReusableInputs(frameData.inputs);
            frameData.inputs = null;
        }
        
        if (frameData.positions != null)
        {
            this.AddReusablePositions(frameData.positions);
            frameData.positions = null;
        }
        
        this._gameplayFrameDataCache.Enqueue(frameData);
    }
    /// <summary>
    /// Reuses a pooled shell or makes a new one, then attaches a pooled input array and, on
    /// request, a pooled position array. Either array can be null when its pool is empty, and
    /// positions stay null when not requested.
    /// </summary>
    public FrameInputData GetReusableFrameData(bool withPositions)
    {
        FrameInputData frameData = null;
        if (this._gameplayFrameDataCache.Count != 0)
        {
            frameData = this._gameplayFrameDataCache.Dequeue();
        }
        else
        {
            frameData = new FrameInputData();
        }
        
        frameData.inputs = this.GetReusableInputs();
        if (withPositions)
        {
            frameData.positions = this.GetReusablePositions();
        }
        
        return frameData;
    }
    private InputEvents[] GetReusableInputs()
    {
        if (this._gameplayInputsCache.Count != 0)
        {
            return this._gameplayInputsCache.Dequeue();
        }
        
        return null;
    }
    private void AddReusableInputs(InputEvents[] inputs)
    {
        if (inputs == null)
        {
            return;
        }
        
        this._gameplayInputsCache.Enqueue(inputs);
    }
    private UnityEngine.Vector2[] GetReusablePositions()
    {
        if (this._gameplayPositionsCache.Count != 0)
        {
            return this._gameplayPositionsCache.Dequeue();
        }
        
        return null;
    }
    private void AddReusablePositions(UnityEngine.Vector2[] positions)
    {
        if (positions == null)
        {
            return;
        }
        
        this._gameplayPositionsCache.Enqueue(positions);
    }
    /// <summary>
    /// Counts down with unscaled time, because timeScale is still 0 during the countdown. CeilToInt
    /// picks the message; for example, 2.4 seconds left shows the "2" text. It then shows the fight
    /// text for half a second and restores game speed, which resumes simulation.
    /// </summary>
    private System.Collections.IEnumerator PlayCountdownResumeGame(float counter)
    {
        while (counter > (float)0)
        {
            int iCounter = UnityEngine.Mathf.CeilToInt(counter);
            string msgString = "";
            switch (iCounter)
            {
                case 3:
                    msgString = Localization.Get("RESUME_FROM_PAUSE_3", true);
                    break;
                case 2:
                    msgString = Localization.Get("RESUME_FROM_PAUSE_2", true);
                    break;
                case 1:
                default:
                    msgString = Localization.Get("RESUME_FROM_PAUSE_1", true);
                    break;
            }
            
            UIManager.Instance.uiGameplayManager.ShowGameplayMessage(msgString, (float)-1);
            counter = counter - UnityEngine.Time.unscaledDeltaTime;
            yield return null;
        }
        
        UIManager.Instance.uiGameplayManager.ShowGameplayMessage(Localization.Get("RESUME_FROM_PAUSE_FIGHT", true), 0.5f);
        GameplayController.UpdateGameSpeed();
    }
    /// <summary>
    /// Second setup stage: prepares the replay, damage receivers, ledges, moving platforms and the
    /// mode's game. It then zeroes all timing, sets the frame to -1 so the first step is frame 0,
    /// and starts the intro coroutine. Movement stays locked until StartGameplay finishes.
    /// </summary>
    public void StartGame(float delay)
    {
        if (Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
        {
            this._multiplayerUpdateTimescaleAfterFrames = UnityEngine.Mathf.RoundToInt((float)Singleton<NORDEVEXMultiplayer>.Instance.INPUT_LAG * 0.5f);
        }
        else
        {
            this._multiplayerUpdateTimescaleAfterFrames = 0;
        }
        
        if (this._matchReplay != null)
        {
            this._matchReplay.StartGameplay();
        }
        
        this.InitializeEnvDamageReceivers();
        this.InitializeLedgeGrabAnchors();
        this.InitializeMovingPlatforms();
        GameModeHandler.Instance.SetupGame();
        GameplayController.GAMEPLAY_CONFIG.lockMovements = true;
        this._accumulatedTime = (float)0;
        this._accumulatedSmoothTime = (float)0;
        this._gameplayTime = (float)0;
        this._gameplayFrame = -1;
        this.StartCoroutine(this.StartGameCO(delay));
    }
    /// <summary>
    /// Initializes each ledge point from LevelSetup and lowers _mainPlatformHeight to the lowest
    /// one; for example, starting from 0 with ledges at -2 and 1 gives -2. Missing entries are
    /// logged and skipped.
    /// </summary>
    private void InitializeLedgeGrabAnchors()
    {
        for (int i = 0; i < ManagerBase<LevelSetup>.Instance.LedgeGrabPoints.Count; i++)
        {
            LedgeGrabAnchorPoint ledgePoint = ManagerBase<LevelSetup>.Instance.LedgeGrabPoints[i];
            if ((bool)ledgePoint)
            {
                ledgePoint.Initialize();
                if (this._mainPlatformHeight > ledgePoint.PointPosition.y)
                {
                    this._mainPlatformHeight = ledgePoint.PointPosition.y;
                }
                
            }
            else
            {
                UnityEngine.Debug.LogError("Ledge grab point missing!");
            }
            
        }
        
    }
    /// <summary>
    /// Each moving platform is registered as an input-update object, so DoUpdate moves it every
    /// frame before the characters.
    /// </summary>
    private void InitializeMovingPlatforms()
    {
        if (ManagerBase<LevelSetup>.Instance.movingPlatforms == null)
        {
            return;
        }
        
        for (int i = 0; i < ManagerBase<LevelSetup>.Instance.movingPlatforms.Length; i++)
        {
            ManagerBase<LevelSetup>.Instance.movingPlatforms[i].Initialize();
            this.AddInputUpdateObject(ManagerBase<LevelSetup>.Instance.movingPlatforms[i]);
        }
        
    }
    /// <summary>
    /// Finds the active receivers in the scene, pre-initializes each one and fully initializes
    /// those flagged to initialize on start.
    /// </summary>
    private void InitializeEnvDamageReceivers()
    {
        EnvironmentDamageReceiver[] receivers = UnityEngine.Object.FindObjectsOfType<EnvironmentDamageReceiver>();
        for (int i = 0, count = receivers.Length; i < count; i++)
        {
            EnvironmentDamageReceiver receiver = receivers[i];
            receiver.PreInitialize();
            if (receiver.initializeOnStart)
            {
                receiver.Initialize(null);
            }
            
        }
        
    }
    /// <summary>
    /// Prepares the piñata mode, resets AI and remote slots, sets the remaining slots to waiting in
    /// the lobby, and reloads gameplay.
    /// </summary>
    public void StartPinataBreaker()
    {
        Singleton<MenuSelections>.Instance.InitializePinataBreaker();
        for (int i = 0; i < 8; i++)
        {
            PlayerSetup playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(i);
            if (playerSetup.ControlledBy == CharacterControllerType.AI || playerSetup.ControlledBy == CharacterControllerType.Remote)
            {
                playerSetup.Reset();
            }
            else
            {
                playerSetup.LobbyStatus = PlayerLobbyStatus.Waiting;
            }
            
        }
        
        EntryPoint.Instance.LoadGamePlay();
    }
    /// <summary>
    /// Waits the optional real-time delay, switches to the level's soundtrack, waits one frame and
    /// hides the loading screen. It starts StartGameplay as a gameplay coroutine, so its waits
    /// count input frames rather than render frames.
    /// </summary>
    private System.Collections.IEnumerator StartGameCO(float delay)
    {
        if (delay > 0f)
        {
            yield return new UnityEngine.WaitForSecondsRealtime(delay);
        }
        
        Singleton<AudioManager>.Instance.StopSoundtrack();
        Singleton<AudioManager>.Instance.FadeInEnvironmentFX(0.2f);
        Singleton<AudioManager>.Instance.PlaySoundtrack(ManagerBase<LevelSetup>.Instance.soundtracks);
        yield return null;
        EntryPoint.Instance.HideLoadingScreenNow();
        this.StartGameplayCoroutine(this.StartGameplay());
    }
    /// <summary>
    /// Final setup stage: sets the state to Playing, applies any requested replay jump, and opens
    /// the replay menu for recorded, non-live replays. For competitive modes it may show arcade
    /// dialogues, then runs the mode's countdown. It finally starts the mode and unlocks movement.
    /// </summary>
    private System.Collections.IEnumerator StartGameplay()
    {
        this.SetGameplayState(GameplayState.Playing);
        if (this._matchReplay != null && !this._matchReplay.IsRecording && GameplayController.START_REPLAY_AT_FRAME > -1)
        {
            if (GameplayController.START_REPLAY_AT_FRAME > 0)
            {
                this.SkipToGameplayFrame(GameplayController.START_REPLAY_AT_FRAME);
            }
            
            GameplayController.START_REPLAY_AT_FRAME = -1;
        }
        
        this.StartCoroutine(EntryPoint.Instance.FinishedLoadingGameplay());
        if (this._matchReplay != null && !this._matchReplay.IsRecording && !this._matchReplay.IsLiveMatch)
        {
            BaseMenuController<InGameMenuController>.Instance.OpenPage(BaseMenuController<InGameMenuController>.Instance.replayMenuView);
        }
        
        if (Singleton<MenuSelections>.Instance.GameMode != GameMode.Practice && Singleton<MenuSelections>.Instance.GameMode != GameMode.Tutorial && Singleton<MenuSelections>.Instance.GameMode != GameMode.PinataBreaker)
        {
            if (ArcadeModeManager.PlayingArcadeModeInThisSession)
            {
                PlayerSetup humanSetup = null;
                PlayerSetup cpuSetup = null;
                int playingCount = 0;
                // Counting stops at the first AI slot, so the dialogue shows when exactly one
                // human slot and one AI slot are found up to that point; for example, a human in
                // slot 0 and an AI in slot 1.
                for (int i = 0; i < 8; i++)
                {
                    PlayerSetup playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(i);
                    if (playerSetup.IsPlaying)
                    {
                        playingCount++;
                        if (playerSetup.ControlledBy == CharacterControllerType.Player)
                        {
                            humanSetup = playerSetup;
                        }
                        else if (playerSetup.ControlledBy == CharacterControllerType.AI)
                        {
                            cpuSetup = playerSetup;
                            break;
                        }
                        
                    }
                    
                }
                
                if (playingCount == 2 && humanSetup != null && cpuSetup != null)
                {
                    this.PauseGameForDialogues(true, humanSetup.Hero.characterID, cpuSetup.Hero.characterID);
                }
                
            }
            
            // Waits one input frame before the countdown. Because dialogues pause with timeScale
            // 0, the countdown does not advance until they are dismissed.
            yield return null;
            this._isInitialCountDown = true;
            yield return this.StartGameplayCoroutine(GameModeHandler.Instance.CurrentGameMode.CountdownGCR());
            this._isInitialCountDown = false;
        }
        
        GameModeHandler.Instance.StartGame();
        GameplayController.GAMEPLAY_CONFIG.lockMovements = false;
    }
    /// <summary>
    /// Marks the game ended so DoUpdate stops. A successful end records stats, reports results for
    /// multiplayer or arcade, resets the lobby to results and may fetch online rewards, which
    /// delays FinishEndGame until the reply. An unsuccessful end clears the arcade and
    /// single-player session flags and zeroes timing. FinishEndGame runs at the end here unless
    /// rewards are pending.
    /// </summary>
    public void EndGame(bool successfully)
    {
        this._gameEnded = true;
        bool finishNow = true;
        if (successfully)
        {
            if (GameplayController.DEBUG.AIStressTest)
            {
                // Under the AI stress test, the first controller is swapped back to a
                // human-controlled one on the same character, keeping its statistics; the loop
                // exits after one pass.
                int index = 0;
                while (index < this._characterControllers.Count)
                {
                    BrawlerCharacter character = this._characterControllers[index].Character;
                    Player player = this._characterControllers[index].Player;
                    PlayerStatistics statistics = this._characterControllers[index].statistics;
                    this.RemoveController(this._characterControllers[index]);
                    player.PlayerSetup.ControlledBy = CharacterControllerType.Player;
                    BrawlerCharacterController newController = this.SpawnController(player, character);
                    newController.statistics = statistics;
                    Singleton<JoystickMapper>.Instance.SetLastUsedDeviceOnEnterCharacterSelect(player.PlayerSetup.RewiredPlayerId);
                    break;
                }
            }
            
            if (this._matchReplay == null || this._matchReplay.IsRecording)
            {
                StatsManager.MatchEnded(this._isMultiplayerGame, Singleton<NORDEVEXMultiplayer>.Instance.GameType);
            }
            
            if (this._isMultiplayerGame)
            {
                Singleton<NORDEVEXMultiplayer>.Instance.SetGameState(MultiplayerGameState.MatchResults);
                if (this._state == GameplayState.Paused)
                {
                    this.TogglePauseMenu(false);
                }
                
            }
            else
            {
                // Offline arcade results come from the first human-controlled player: first place
                // counts as a win, anything else as a loss.
                for (int i = 0, count = this.CharacterControllers.Count; i < count; i++)
                {
                    BrawlerCharacterController controller = this.CharacterControllers[i];
                    if (controller.Player.PlayerSetup.ControlledBy == CharacterControllerType.Player)
                    {
                        if (ArcadeModeManager.PlayingArcadeModeInThisSession)
                        {
                            if (controller.statistics.playerStats.placement == 1)
                            {
                                ArcadeModeManager.WinMatch();
                            }
                            else
                            {
                                ArcadeModeManager.LoseMatch();
                            }
                            
                        }
                        
                        break;
                    }
                    
                }
            }
            
            this.SetGameplayState(GameplayState.Nothing);
            Singleton<MenuSelections>.Instance.ResetLobbyStatusAndInputs(PlayerLobbyStatus.MatchResults, successfully == false);
            // Rewards are computed only for live or recorded matches. Local progress computes them
            // immediately, online reward fetching is skipped for Party, and a failed fetch is
            // marked on each human player's statistics.
            if (this._matchReplay == null || this._matchReplay.IsRecording)
            {
                if (GameplayController.DEBUG.UseLocalPlayerProgress)
                {
                    Singleton<StoreManager>.Instance.ComputeEndGameRewardsLocal(this._isMultiplayerGame);
                }
                else if (Singleton<MenuSelections>.Instance.GameMode != GameMode.Party)
                {
                    finishNow = false;
                    Singleton<OnlineHelper>.Instance.GetEndGameRewards(this._isMultiplayerGame, new System.Action<bool>((bool success) =>
                    {
                        for (int i = 0, count = this._characterControllers.Count; i < count; i++)
                        {
                            BrawlerCharacterController controller = this._characterControllers[i];
                            if (controller.Player.PlayerSetup.ControlledBy == CharacterControllerType.Player)
                            {
                                controller.statistics.failedToGetRewards = !success;
                            }
                        }
                        
                        this.FinishEndGame(successfully);
                    }));
                }
                
            }
            
        }
        else
        {
            if (ArcadeModeManager.PlayingArcadeModeInThisSession)
            {
                ArcadeModeManager.PlayingArcadeModeInThisSession = false;
            }
            
            if ((bool)Singleton<SinglePlayerManager>.Instance && Singleton<SinglePlayerManager>.Instance.IsPlayingSinglePlayerThisSession)
            {
                Singleton<SinglePlayerManager>.Instance.IsPlayingSinglePlayerThisSession = false;
            }
            
            this.SetGameplayState(GameplayState.Nothing);
            this._accumulatedTime = (float)0;
            this._accumulatedSmoothTime = (float)0;
            // A multiplayer match abandoned before gameplay ended flags player progress for
            // refreshing.
            if (this._isMultiplayerGame && (bool)GameModeHandler.Instance && GameModeHandler.Instance.GameplayEnded == false)
            {
                Singleton<OnlineHelper>.Instance.NeedToRefreshPlayerProgress = true;
            }
            
        }
        
        if (finishNow)
        {
            this.FinishEndGame(successfully);
        }
        
    }
    /// <summary>
    /// Second part of ending. A successful end hides the in-game UI, radar dots, characters and
    /// projectiles, then shows the win screen. Replays either chain to their next round through
    /// START_WITH_REPLAY or are finished, saved and disposed. Offline progress is uploaded,
    /// characters are deactivated, speed is restored from any pause, preferences are saved and
    /// OnEndGame fires.
    /// </summary>
    private void FinishEndGame(bool successfully)
    {
        if (successfully)
        {
            BaseMenuController<InGameMenuController>.Instance.HideKillInfoUI();
            this.DisableAllRadarDotsAndProCamera();
            this.HideAllInGameCharacters();
            this.DisableAllProjectiles();
            UIManager.Instance.ShowWinScreen();
            Singleton<AudioManager>.Instance.FadeOutEnvironmentFX(0.2f);
        }
        
        if (GameplayController.DEBUG.saveReplays && this._matchReplay != null)
        {
            if (this._matchReplay.IsRecording)
            {
                if (!this._isQuitting)
                {
                    this._matchReplay.UploadInputs();
                }
                
                int roundIndex = this._matchReplay.CurrentRoundIndex;
                this._matchReplay.FinishRound();
                // The next round is chained only after a successful round with rounds left. For
                // example, with 3 rounds, index 1 chains and index 2 saves.
                if (successfully && roundIndex < this._matchReplay.MatchReplayMeta.rounds.Length - 1)
                {
                    GameplayController.START_WITH_REPLAY = this._matchReplay;
                }
                else
                {
                    this._matchReplay.Save(this._isQuitting);
                    this._matchReplay.Dispose();
                }
                
            }
            else if (successfully && this._matchReplay.CurrentRoundIndex < this._matchReplay.MatchReplayMeta.rounds.Length - 1)
            {
                this._matchReplay.NextRound();
                GameplayController.START_WITH_REPLAY = this._matchReplay;
            }
            
        }
        
        // Offline, for live or recorded matches, progress is uploaded for the main player and,
        // with multi-account support, for each other playing human whose online id is set and
        // differs from the main player's.
        if (!this._isQuitting && !this._isMultiplayerGame)
        {
            if (this._matchReplay == null || this._matchReplay.IsRecording)
            {
                Singleton<MenuSelections>.Instance.MainPlayerSetup.platformData.UploadLocalProgressToServer(1f);
                if (Singleton<MenuSelections>.Instance.MultiAccountSupport)
                {
                    for (int i = 0; i < 8; i++)
                    {
                        PlayerSetup playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(i);
                        if ((object)playerSetup != (object)Singleton<MenuSelections>.Instance.MainPlayerSetup && playerSetup.IsPlaying && playerSetup.ControlledBy == CharacterControllerType.Player && playerSetup.OnlinePlayerID > 0ul && playerSetup.OnlinePlayerID != Singleton<MenuSelections>.Instance.MainPlayerSetup.OnlinePlayerID)
                        {
                            playerSetup.platformData.UploadLocalProgressToServer(1f);
                        }
                        
                    }
                }
                
            }
            
        }
        
        for (int i = 0, count = this._characterControllers.Count; i < count; i++)
        {
            BrawlerCharacterController controller = this._characterControllers[i];
            if ((bool)controller.Character && controller.Character.enabled)
            {
                controller.Character.Deactivate();
            }
            
        }
        
        // Restores the configured timeScale, which a pause may have left at 0.
        GameplayController.UpdateGameSpeed();
        if ((bool)Singleton<MenuSelections>.Instance)
        {
            Singleton<MenuSelections>.Instance.SaveAllPrefs();
        }
        
        EventHandlerExtensions.InvokeSafe(this.OnEndGame);
    }
    /// <summary>
    /// Deactivates each character's GameObject, so characters disappear from the results scene.
    /// </summary>
    private void HideAllInGameCharacters()
    {
        for (int i = 0; i < this._characterControllers.Count; i++)
        {
            this._characterControllers[i].Character.gameObject.SetActive(false);
        }
        
    }
    public void DisableAllProjectiles()
    {
        for (int i = 0; i < this.Projectiles.Count; i++)
        {
            this.Projectiles[i].DeactivateProjectile(true, false);
        }
        
    }
    /// <summary>
    /// Removes the radar dot of every camera target, walking from the last target to the first,
    /// then disables the camera controller.
    /// </summary>
    private void DisableAllRadarDotsAndProCamera()
    {
        for (int i = Com.LuisPedroFonseca.ProCamera2D.ProCamera2D.Instance.CameraTargets.Count - 1; i >= 0; i--)
        {
            this.DisableRadarDot(Com.LuisPedroFonseca.ProCamera2D.ProCamera2D.Instance.CameraTargets[i]);
        }
        
        Com.LuisPedroFonseca.ProCamera2D.ProCamera2D.Instance.Enabled = false;
    }
    private void SendGameStatistics()
    {
        System.Collections.Generic.Dictionary<string, object> gameStatistics = new System.Collections.Generic.Dictionary<string, object>();
        System.Collections.Generic.Dictionary<string, object> playerStatistics = new System.Collections.Generic.Dictionary<string, object>();
    }
    /// <summary>
    /// Position in _characterControllers of the controller for that player index, or -1 when there
    /// is none.
    /// </summary>
    public int GetControllerIndex(PlayerIndex playerIndex)
    {
        for (int i = 0, count = this._characterControllers.Count; i < count; i++)
        {
            if (this._characterControllers[i].Player.index == playerIndex)
            {
                return i;
            }
            
        }
        
        return -1;
    }
    public BrawlerCharacterController GetController(PlayerIndex playerI)
    {
        int index = this.GetControllerIndex(playerI);
        if (index > -1)
        {
            return this._characterControllers[index];
        }
        
        return null;
    }
    /// <summary>
    /// Loads the 8 player slots one after another, one frame apart. In playback the setups are
    /// first overwritten from the replay. Under the AI stress test, human slots become AI at
    /// difficulty 8. Remote players and practice AI have their color index validated. For playback
    /// it then preloads gameplay bundles for characters that DoUpdate switches to mid-replay,
    /// skipping heroes already cached.
    /// </summary>
    private System.Collections.IEnumerator LoadPlayers()
    {
        if (this._matchReplay != null && !this._matchReplay.IsRecording)
        {
            this.PopulateReplayPlayers();
        }
        
        for (int i = 0; i < 8; i++)
        {
            PlayerSetup pSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(i);
            if (pSetup.IsPlaying)
            {
                if (GameplayController.DEBUG.AIStressTest && pSetup.ControlledBy == CharacterControllerType.Player)
                {
                    pSetup.ControlledBy = CharacterControllerType.AI;
                    pSetup.CpuDifficulty = 8;
                }
                
                if (!PlayerSetup.IsLocalPlayer(i) || Singleton<MenuSelections>.Instance.GameMode == GameMode.Practice && pSetup.ControlledBy == CharacterControllerType.AI)
                {
                    pSetup.ColorIndex = PlayerSetup.ValidateColorIndex(i, pSetup.ColorIndex, 1, false, false, true);
                }
                
            }
            
            yield return this.StartCoroutine(this.LoadPlayer((PlayerIndex)i, pSetup));
            yield return null;
        }
        
        if (this._matchReplay != null && !this._matchReplay.IsRecording)
        {
            for (int i = 0, count = this._matchReplay.CharacterChanges.Count; i < count; i++)
            {
                MatchReplayPlayerDataChange change = this._matchReplay.CharacterChanges[i];
                if (change.characterChanged && !string.IsNullOrEmpty(change.characterId))
                {
                    HeroInfo hero = HeroInfo.GetHeroInfoByStringID(change.characterId);
                    if ((bool)hero && !(bool)hero.InGameAssetBundleCache)
                    {
                        AssetBundles.AssetBundleLoadAssetOperation loadOperation = Singleton<AssetBundleLoader>.Instance.LoadCharacterAssetBundle(change.characterId, CharacterAssetBundleType.Gameplay, 1);
                        while (!loadOperation.IsDone())
                        {
                            yield return null;
                        }
                        
                        hero.InGameAssetBundleCache = loadOperation.GetAsset<AssetBundleInfo>();
                        yield return null;
                    }
                    
                }
                
            }
        }
        
    }
    /// <summary>
    /// Copies each replay player into its slot's setup and marks it ready. If the slot holds the
    /// main player's setup, that content is first moved to the first other slot that is not playing
    /// and not loading data, so the main player's setup is not overwritten.
    /// </summary>
    private void PopulateReplayPlayers()
    {
        for (int i = 0; i < 8; i++)
        {
            PlayerSetup playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(i);
            MatchReplayPlayer replayPlayer = this._matchReplay.GetPlayerInfo(i);
            if (replayPlayer != null)
            {
                if ((System.Object)playerSetup == (System.Object)Singleton<MenuSelections>.Instance.MainPlayerSetup)
                {
                    for (int j = 0; j < 8; j++)
                    {
                        PlayerSetup freeSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(j);
                        if (j != i && !freeSetup.IsPlaying && !freeSetup.IsLoadingData)
                        {
                            Singleton<MenuSelections>.Instance.SwitchPlayerSetupContent(j, i);
                            break;
                        }
                        
                    }
                }
                
                playerSetup.CharacterId = replayPlayer.characterId;
                playerSetup.ColorIndex = replayPlayer.colorIndex;
                playerSetup.TeamIndex = replayPlayer.teamIndex;
                playerSetup.GearId = replayPlayer.gearId;
                playerSetup.UsingJoystick = new System.Nullable<bool>(replayPlayer.usingJoystick);
                playerSetup.stickUpJump = replayPlayer.stickUpJump;
                playerSetup.OnlinePlayerID = NordevexTools.PlayerIdFromString(replayPlayer.playerId);
                playerSetup.PlayerName = replayPlayer.playerName;
                playerSetup.LobbyStatus = PlayerLobbyStatus.CharacterSelectReady;
                playerSetup.SetPlayerEquippedItems(replayPlayer.equippedItems, false);
            }
            
            if (i == 0)
            {
                playerSetup.RewiredPlayerId = Singleton<MenuSelections>.Instance.GetPlayerSetup(0).RewiredPlayerId;
            }
            
        }
        
    }
    /// <summary>
    /// Only playing slots with a hero are loaded. Such a player is added to the replay, marked as
    /// having entered the match, and gets a controller; the coroutine then waits for the character
    /// to be spawned.
    /// </summary>
    private System.Collections.IEnumerator LoadPlayer(PlayerIndex playerIndex, PlayerSetup pSetup)
    {
        if ((bool)pSetup.Hero && pSetup.IsPlaying)
        {
            this.AddPlayerToReplay(playerIndex, pSetup);
            if (pSetup.platformData != null)
            {
                pSetup.platformData.HasEnteredMatch = true;
            }
            
            GameModeHandler.Instance.SpawnCharacterController(playerIndex, pSetup.ControlledBy);
            yield return this.StartCoroutine(GameModeHandler.Instance.SetCharacterForPlayer(playerIndex, pSetup.CharacterId, pSetup.ColorIndex, true));
        }
        
    }
    /// <summary>
    /// Writes the player into the replay only while recording and only in the first round, so later
    /// rounds reuse the first round's roster. Index, color and team are narrowed to byte and gear
    /// to ushort.
    /// </summary>
    public void AddPlayerToReplay(PlayerIndex playerIndex, PlayerSetup pSetup)
    {
        if (this._matchReplay == null || this._matchReplay.IsRecording == false)
        {
            return;
        }
        
        if (this._matchReplay.CurrentRoundIndex != 0)
        {
            return;
        }
        
        MatchReplayPlayer replayPlayer = new MatchReplayPlayer();
        replayPlayer.index = (byte)playerIndex;
        replayPlayer.characterId = pSetup.CharacterId;
        replayPlayer.colorIndex = (byte)pSetup.ColorIndex;
        replayPlayer.teamIndex = (byte)pSetup.TeamIndex;
        replayPlayer.gearId = (ushort)pSetup.GearId;
        replayPlayer.usingJoystick = pSetup.IsUsingJoystick();
        replayPlayer.stickUpJump = pSetup.stickUpJump;
        replayPlayer.playerId = pSetup.OnlinePlayerIDString;
        replayPlayer.playerName = pSetup.PlayerName;
        replayPlayer.equippedItems = pSetup.GetPlayerEquippedItems();
        this._matchReplay.AddPlayer(replayPlayer);
    }
    /// <summary>
    /// Places the character at the player start matching the controller's position in the list, or
    /// the player index when it has no controller yet, and at the origin when no start exists. The
    /// object goes on the layer named after the player index. It returns null without initializing
    /// while loading anything other than gameplay.
    /// </summary>
    public BrawlerCharacter SpawnCharacter(Player p)
    {
        UnityEngine.Vector3 position = UnityEngine.Vector3.zero;
        UnityEngine.Quaternion rotation = UnityEngine.Quaternion.identity;
        int startIndex = this._characterControllers.IndexOf(p.controller);
        if (startIndex < 0)
        {
            startIndex = (int)p.index;
        }
        
        UnityEngine.Transform playerStart = PlayerStart.GetPlayerStart((PlayerIndex)startIndex);
        if ((bool)playerStart)
        {
            position = playerStart.position;
            rotation = playerStart.rotation;
        }
        else
        {
            UnityEngine.Debug.LogError("Cant\' find player start position for " + p.index + ". Spawning in (0, 0, 0)");
        }
        
        BrawlerCharacter character = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(p.PlayerSetup.Hero.UFECharacter.characterPrefab, position, rotation).GetComponent<BrawlerCharacter>();
        GameObjectExtensions.SetLayerRecursively(character.gameObject, UnityEngine.LayerMask.NameToLayer(p.index.ToString()));
        if (!EntryPoint.Instance.IsLoading || EntryPoint.Instance.IsLoadingGameplay)
        {
            character.Initialize(p);
            return character;
        }
        
        return null;
    }
    /// <summary>
    /// Human and remote players both get a PlayerController, and AI players an AIController. The
    /// controller is linked to the player, registered with the game mode, given the character when
    /// one is passed, and added to _characterControllers.
    /// </summary>
    public BrawlerCharacterController SpawnController(Player p, BrawlerCharacter character)
    {
        UnityEngine.GameObject controllerObject = new UnityEngine.GameObject(p.index + " Controller");
        BrawlerCharacterController controller = null;
        switch (p.PlayerSetup.ControlledBy)
        {
            case CharacterControllerType.Player:
            case CharacterControllerType.Remote:
                controller = controllerObject.AddComponent<PlayerController>();
                break;
            case CharacterControllerType.AI:
                controller = controllerObject.AddComponent<AIController>();
                break;
        }
        
        p.controller = controller;
        controller.Initialize(p);
        GameModeHandler.Instance.GM.AddController(controller);
        if ((bool)character)
        {
            controller.Possess(character);
        }
        
        this._characterControllers.Add(controller);
        return controller;
    }
    /// <summary>
    /// Showing hides the gameplay HUD, opens the pause page and blurs the scene. Hiding returns to
    /// the previous view for recorded replays, which keeps the replay menu from StartGameplay, and
    /// closes all views otherwise, then removes the blur.
    /// </summary>
    private void TogglePauseMenu(bool show)
    {
        UIManager.Instance.uiGameplayManager.gameObject.SetActive(!show);
        if (show)
        {
            BaseMenuController<InGameMenuController>.Instance.OpenPage(BaseMenuController<InGameMenuController>.Instance.pauseMenuView);
            if ((UnityEngine.Object)this.CameraEffectsManager != (UnityEngine.Object)null)
            {
                this.CameraEffectsManager.BlurScene(true, 0.3f);
            }
            
            return;
        }
        
        if (this._matchReplay != null && !this._matchReplay.IsRecording && !this._matchReplay.IsLiveMatch)
        {
            BaseMenuController<InGameMenuController>.Instance.PreviousView();
        }
        else
        {
            BaseMenuController<InGameMenuController>.Instance.CloseAllViews();
        }
        
        if ((UnityEngine.Object)this.CameraEffectsManager == (UnityEngine.Object)null)
        {
            return;
        }
        
        this.CameraEffectsManager.BlurScene(false, 0.2f);
    }
    /// <summary>
    /// Same view and blur handling as TogglePauseMenu, but it opens the dialogue page between the
    /// player's character and the CPU character.
    /// </summary>
    private void ShowGameplayDialogues(bool value, CharacterID playerCharacter = CharacterID.RANDOM, CharacterID CPUcharacter = CharacterID.RANDOM)
    {
        UIManager.Instance.uiGameplayManager.gameObject.SetActive(!value);
        if (value)
        {
            BaseMenuController<InGameMenuController>.Instance.OpenPage(BaseMenuController<InGameMenuController>.Instance.characterDialoguesManager);
            BaseMenuController<InGameMenuController>.Instance.characterDialoguesManager.ShowDialogueBetween2Characters(playerCharacter, CPUcharacter);
            if ((UnityEngine.Object)this.CameraEffectsManager != (UnityEngine.Object)null)
            {
                this.CameraEffectsManager.BlurScene(true, 0.3f);
            }
            
            return;
        }
        
        if (this._matchReplay != null && !this._matchReplay.IsRecording && !this._matchReplay.IsLiveMatch)
        {
            BaseMenuController<InGameMenuController>.Instance.PreviousView();
        }
        else
        {
            BaseMenuController<InGameMenuController>.Instance.CloseAllViews();
        }
        
        if ((UnityEngine.Object)this.CameraEffectsManager == (UnityEngine.Object)null)
        {
            return;
        }
        
        this.CameraEffectsManager.BlurScene(false, 0.2f);
    }
    public void SetPlayerLastPressedPause(int pSetupIndex)
    {
        this.PlayerIndexLastPressedPause = pSetupIndex;
    }
    /// <summary>
    /// Pauses or resumes for arcade dialogues. It only works while Playing or Paused, and does
    /// nothing if already in the requested state. Time stops only offline and outside live replays.
    /// Resuming restores speed at once, with no countdown, and clears the message for playback or
    /// practice. pausedAtFrame records the render frame of the change.
    /// </summary>
    public void PauseGameForDialogues(bool pause, CharacterID playerCharacter = CharacterID.RANDOM, CharacterID CPUcharacter = CharacterID.RANDOM)
    {
        if (this._state != GameplayState.Paused && this._state != GameplayState.Playing)
        {
            return;
        }
        
        if (pause == (this._state == GameplayState.Paused))
        {
            return;
        }
        
        if (pause)
        {
            this.SetGameplayState(GameplayState.Paused);
            this.ShowGameplayDialogues(true, playerCharacter, CPUcharacter);
            if (!Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
            {
                if (this._matchReplay == null || !this._matchReplay.IsLiveMatch)
                {
                    UnityEngine.Time.timeScale = (float)0;
                }
                
            }
            
            if ((bool)Singleton<AudioManager>.Instance.pausedSnapshot)
            {
                Singleton<AudioManager>.Instance.pausedSnapshot.TransitionTo(0f);
            }
            
        }
        else
        {
            this.SetGameplayState(GameplayState.Playing);
            this.ShowGameplayDialogues(false, CharacterID.RANDOM, CharacterID.RANDOM);
            if (!Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
            {
                if (this._matchReplay == null || !this._matchReplay.IsLiveMatch)
                {
                    if (this._matchReplay != null && !this._matchReplay.IsRecording || Singleton<MenuSelections>.Instance.GameMode == GameMode.Practice)
                    {
                        GameplayController.UpdateGameSpeed();
                        UIManager.Instance.uiGameplayManager.HideGameplayMessage();
                    }
                    else
                    {
                        GameplayController.UpdateGameSpeed();
                    }
                    
                }
                
            }
            
            Singleton<AudioManager>.Instance.SetGameplayDefaultSnapshot(0f);
        }
        
        this.pausedAtFrame = UnityEngine.Time.frameCount;
    }
    /// <summary>
    /// Pauses or resumes gameplay, using the same state and timeScale rules as
    /// PauseGameForDialogues. It optionally shows the pause menu, which debug can swap for the
    /// editor menu. Any running resume countdown is stopped. Pausing switches audio to the paused
    /// snapshot, and resuming restores the gameplay snapshot.
    /// </summary>
    public void PauseGame(bool pause, bool usePauseMenu = true)
    {
        if (this._state != GameplayState.Paused && this._state != GameplayState.Playing)
        {
            return;
        }
        
        if (pause == (this._state == GameplayState.Paused))
        {
            return;
        }
        
        if (pause)
        {
            this.SetGameplayState(GameplayState.Paused);
            if (usePauseMenu)
            {
                if (GameplayController.DEBUG.editorPauseMenu)
                {
                    UIManager.Instance.TogglePauseMenu(true);
                }
                else
                {
                    this.TogglePauseMenu(true);
                }
                
            }
            
            if (!Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
            {
                if (this._matchReplay == null || !this._matchReplay.IsLiveMatch)
                {
                    UnityEngine.Time.timeScale = (float)0;
                }
                
            }
            
            if (this.pauseMenuCountDownCR != null)
            {
                this.StopCoroutine(this.pauseMenuCountDownCR);
                this.pauseMenuCountDownCR = null;
            }
            
            if ((bool)Singleton<AudioManager>.Instance.pausedSnapshot)
            {
                Singleton<AudioManager>.Instance.pausedSnapshot.TransitionTo(0f);
            }
            
        }
        else
        {
            this.PlayerIndexLastPressedPause = -1;
            this.SetGameplayState(GameplayState.Playing);
            if (usePauseMenu)
            {
                if (GameplayController.DEBUG.editorPauseMenu)
                {
                    UIManager.Instance.TogglePauseMenu(false);
                }
                else
                {
                    this.TogglePauseMenu(false);
                }
                
            }
            
            if (this.pauseMenuCountDownCR != null)
            {
                this.StopCoroutine(this.pauseMenuCountDownCR);
                this.pauseMenuCountDownCR = null;
            }
            
            if (!Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
            {
                if (this._matchReplay == null || !this._matchReplay.IsLiveMatch)
                {
                    if (usePauseMenu)
                    {
                        // Playback, practice, tutorial and the opening countdown resume
                        // immediately. Other matches resume through a three-second countdown,
                        // during which timeScale stays 0.
                        if (this._matchReplay != null && !this._matchReplay.IsRecording || Singleton<MenuSelections>.Instance.GameMode == GameMode.Practice || Singleton<MenuSelections>.Instance.GameMode == GameMode.Tutorial || this._isInitialCountDown)
                        {
                            GameplayController.UpdateGameSpeed();
                            UIManager.Instance.uiGameplayManager.HideGameplayMessage();
                        }
                        else
                        {
                            this.pauseMenuCountDownCR = this.StartCoroutine(this.PlayCountdownResumeGame((float)3));
                        }
                        
                    }
                    else
                    {
                        // Without the menu, resuming restores speed immediately.
                        GameplayController.UpdateGameSpeed();
                    }
                    
                }
                
            }
            
            Singleton<AudioManager>.Instance.SetGameplayDefaultSnapshot(0.3f);
        }
        
        this.pausedAtFrame = UnityEngine.Time.frameCount;
    }
    /// <summary>
    /// Newest freeze record goes first, so lookups that stop at the first answer prefer it.
    /// </summary>
    public void AddFreezeData(FrameFreezeData frData)
    {
        this._frameFreezeData.Insert(0, frData);
    }
    /// <summary>
    /// The first record, newest first, that returns a non-null answer for the character decides;
    /// with no such record the character is not frozen.
    /// </summary>
    public bool IsFrozen(BrawlerCharacter character, bool withDelay = false)
    {
        for (int i = 0, count = this._frameFreezeData.Count; i < count; i++)
        {
            System.Nullable<bool> frozen = this._frameFreezeData[i].IsFrozen(character, withDelay);
            if (!frozen.HasValue)
            {
                continue;
            }
            
            return frozen.Value;
        }
        
        return false;
    }
    /// <summary>
    /// True when the first record with both counts at 0 or above is on its final frozen frame; for
    /// example, a total of 5 with 4 frames done.
    /// </summary>
    public bool LastFrameFrozen(BrawlerCharacter character)
    {
        for (int i = 0, count = this._frameFreezeData.Count; i < count; i++)
        {
            System.Nullable<int> freezedFrames = this._frameFreezeData[i].FreezedFramesCount(character);
            System.Nullable<int> totalFrames = this._frameFreezeData[i].TotalFreezeFramesCount(character);
            if (freezedFrames.HasValue && totalFrames.HasValue && freezedFrames.Value >= 0 && totalFrames.Value >= 0)
            {
                return freezedFrames.Value == totalFrames.Value - 1;
            }
            
        }
        
        return false;
    }
    public bool InFrozenDelay(BrawlerCharacter character)
    {
        for (int i = 0, count = this._frameFreezeData.Count; i < count; i++)
        {
            System.Nullable<bool> inDelay = this._frameFreezeData[i].InFreezeDelay(character);
            if (!inDelay.HasValue)
            {
                continue;
            }
            
            return inDelay.Value;
        }
        
        return false;
    }
    /// <summary>
    /// Reports in freezed whether any record freezes the character, delay included. The character
    /// cannot be hit if any such freezing record disallows hits, or if it is a ghost. Unlike
    /// IsFrozen, every record is checked.
    /// </summary>
    public bool CanBeHit(BrawlerCharacter character, out bool freezed)
    {
        bool canBeHit = true;
        freezed = false;
        for (int i = 0, count = this._frameFreezeData.Count; i < count; i++)
        {
            System.Nullable<bool> frozen = this._frameFreezeData[i].IsFrozen(character, true);
            if (frozen.HasValue && frozen.Value)
            {
                freezed = true;
                if (!this._frameFreezeData[i].CanBeHit)
                {
                    return false;
                }
                
            }
            
        }
        
        if ((bool)character && character.BehaviourState.IsGhost)
        {
            return false;
        }
        
        return canBeHit;
    }
    /// <summary>
    /// Removes every record whose Character is this one, running each record's finish action with
    /// true. Removal is done in place without skipping entries.
    /// </summary>
    public void UnfreezeCharacter(BrawlerCharacter character)
    {
        if (this._frameFreezeData == null)
        {
            return;
        }
        
        int i = 0;
        while (i < this._frameFreezeData.Count)
        {
            if ((UnityEngine.Object)this._frameFreezeData[i].Character == (UnityEngine.Object)character)
            {
                this._frameFreezeData[i].DoActionOnFinish(true);
                this._frameFreezeData.RemoveAt(i);
            }
            else
            {
                i++;
            }
            
        }
        
    }
    /// <summary>
    /// Frozen-frame count from the first record that knows the character, or -1 when none does.
    /// </summary>
    public int GetFreezedFrameCount(BrawlerCharacter character)
    {
        for (int i = 0, count = this._frameFreezeData.Count; i < count; i++)
        {
            System.Nullable<int> freezedFrames = this._frameFreezeData[i].FreezedFramesCount(character);
            if (!freezedFrames.HasValue)
            {
                continue;
            }
            
            return freezedFrames.Value;
        }
        
        return -1;
    }
    /// <summary>
    /// Newest record whose Character is this one, or null.
    /// </summary>
    public FrameFreezeData GetFreezeData(BrawlerCharacter character)
    {
        for (int i = 0, count = this._frameFreezeData.Count; i < count; i++)
        {
            if ((UnityEngine.Object)this._frameFreezeData[i].Character == (UnityEngine.Object)character)
            {
                return this._frameFreezeData[i];
            }
            
        }
        
        return null;
    }
    /// <summary>
    /// Total freeze length from the first record that knows the character, or 0 when none does.
    /// </summary>
    public int GetFreezeFramesCount(BrawlerCharacter bCharacter)
    {
        for (int i = 0, count = this._frameFreezeData.Count; i < count; i++)
        {
            System.Nullable<int> totalFrames = this._frameFreezeData[i].TotalFreezeFramesCount(bCharacter);
            if (!totalFrames.HasValue)
            {
                continue;
            }
            
            return totalFrames.Value;
        }
        
        return 0;
    }
    public bool CharacterHasFreezeData(BrawlerCharacter bCharacter)
    {
        for (int i = 0, count = this._frameFreezeData.Count; i < count; i++)
        {
            bool hasFreezeData = this._frameFreezeData[i].HasFreezeData(bCharacter);
            if (hasFreezeData)
            {
                return true;
            }
            
        }
        
        return false;
    }
    /// <summary>
    /// Places the fallout effect on the level bounds and points it by the side of exit. Positions
    /// outside the bounds are clamped to them; positions inside flag a side when within 10% of the
    /// span of an edge. Bounds are read as min in x and max in y. For example, horizontal bounds of
    /// (-20, 20) with x = -25 and y below the bottom give left and bottom, so an angle of 225.
    /// </summary>
    public void SpawnFalloutEffects(BrawlerCharacter character)
    {
        float effectX = (float)0;
        float effectY = (float)0;
        float verticalMargin = System.Math.Abs(ManagerBase<LevelSetup>.Instance.verticalBounds.x - ManagerBase<LevelSetup>.Instance.verticalBounds.y) * 0.1f;
        float horizontalMargin = System.Math.Abs(ManagerBase<LevelSetup>.Instance.horizontalBounds.x - ManagerBase<LevelSetup>.Instance.horizontalBounds.y) * 0.1f;
        bool left = false;
        bool right = false;
        bool bottom = false;
        bool top = false;
        if (character.Movement.CurrentPosition.x < ManagerBase<LevelSetup>.Instance.horizontalBounds.x)
        {
            effectX = ManagerBase<LevelSetup>.Instance.horizontalBounds.x;
            left = true;
        }
        else if (character.Movement.CurrentPosition.x > ManagerBase<LevelSetup>.Instance.horizontalBounds.y)
        {
            effectX = ManagerBase<LevelSetup>.Instance.horizontalBounds.y;
            right = true;
        }
        else
        {
            effectX = character.Movement.CurrentPosition.x;
            if (effectX < ManagerBase<LevelSetup>.Instance.horizontalBounds.x + horizontalMargin)
            {
                left = true;
            }
            else if (effectX > ManagerBase<LevelSetup>.Instance.horizontalBounds.y - horizontalMargin)
            {
                right = true;
            }
            
        }
        
        if (character.Movement.CurrentPosition.y < ManagerBase<LevelSetup>.Instance.verticalBounds.x)
        {
            effectY = ManagerBase<LevelSetup>.Instance.verticalBounds.x;
            bottom = true;
        }
        else if (character.Movement.CurrentPosition.y > ManagerBase<LevelSetup>.Instance.verticalBounds.y)
        {
            effectY = ManagerBase<LevelSetup>.Instance.verticalBounds.y;
            top = true;
        }
        else
        {
            effectY = character.Movement.CurrentPosition.y;
            if (effectY < ManagerBase<LevelSetup>.Instance.verticalBounds.x + verticalMargin)
            {
                bottom = true;
            }
            else if (effectY > ManagerBase<LevelSetup>.Instance.verticalBounds.y - verticalMargin)
            {
                top = true;
            }
            
        }
        
        // Eight directions in steps of 45 degrees. No flag, or a combination not listed, keeps 0.
        float angle = (float)0;
        if (right && !top && !bottom)
        {
            angle = (float)0;
        }
        else if (right && top)
        {
            angle = (float)45;
        }
        else if (top && !right && !left)
        {
            angle = (float)90;
        }
        else if (top && left)
        {
            angle = (float)135;
        }
        else if (left && !top && !bottom)
        {
            angle = (float)180;
        }
        else if (left && bottom)
        {
            angle = (float)225;
        }
        else if (bottom && !left && !right)
        {
            angle = (float)270;
        }
        else if (bottom && right)
        {
            angle = (float)315;
        }
        
        character.PlayFallOutEffects(new UnityEngine.Vector3(effectX, effectY), angle);
        this.ShakeCameraOnFallOut();
    }
    /// <summary>
    /// Shakes the camera in proportion to the hit force. forcePercent is |force| / shakeForceLimit
    /// clamped to 0..1, and the strength runs from min to max by it; for example, min 0.1, max 0.5
    /// and a percent of 0.5 give 0.3 on both axes. Hits with force and no freeze frames last 2 +
    /// round(4 × percent) frames at a fixed angle of 30 degrees; otherwise the freeze frames are
    /// added to the base 2.
    /// </summary>
    public void ShakeCamera(UnityEngine.Vector2 hitForce, bool isBounce = false, int freezeFrames = 0)
    {
        float smoothness = 0.1f;
        float ignoreTimeScaleThreshold = 0.1f;
        UnityEngine.Vector3 rotation = UnityEngine.Vector3.zero;
        int shakeFrames = 0;
        float maxStrength = !isBounce ? GameplayController.GAMEPLAY_CONFIG.hitOptions.maxShakeStrenght : GameplayController.GAMEPLAY_CONFIG.bounceOptions.maxShakeStrenght;
        float minStrength = !isBounce ? GameplayController.GAMEPLAY_CONFIG.hitOptions.mintShakeStrenght : GameplayController.GAMEPLAY_CONFIG.bounceOptions.mintShakeStrenght;
        float angle = UnityEngine.Vector2.Angle(hitForce, UnityEngine.Vector2.right);
        float forcePercent = UnityEngine.Mathf.Clamp(hitForce.magnitude / GameplayController.GAMEPLAY_CONFIG.hitOptions.shakeForceLimit, 0f, 1f);
        UnityEngine.Vector2 strength = new UnityEngine.Vector2(minStrength + (maxStrength - minStrength) * forcePercent, minStrength + (maxStrength - minStrength) * forcePercent);
        shakeFrames = 2;
        if (forcePercent > 0f && freezeFrames == 0)
        {
            shakeFrames = shakeFrames + UnityEngine.Mathf.RoundToInt((!isBounce ? (float)4 * forcePercent : (float)0));
            angle = 30f;
        }
        else
        {
            shakeFrames = shakeFrames + freezeFrames;
        }
        
        float duration = (float)shakeFrames * GameplayController.InputDeltaTime;
        // A shake stronger than the current largest shake stops the running shakes first, so the
        // new one is not lost among weaker ones.
        if (strength.sqrMagnitude > Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake.Instance.GetMaxShakeMagnitude())
        {
            Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake.Instance.StopShaking();
        }
        
        Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake.Instance.Shake(duration, strength, shakeFrames, smoothness, angle, rotation, ignoreTimeScaleThreshold);
    }
    /// <summary>
    /// Fallout shake with a roll of 7.5 degrees either way. The side comes from Unity's global
    /// random, not GameplayRandoms, so only the visual is affected.
    /// </summary>
    public void ShakeCameraOnFallOut()
    {
        Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake.Instance.StopShaking();
        float angle = UnityEngine.Random.Range(-15f, 15f);
        if (angle < 0f)
        {
            angle = -7.5f;
        }
        else
        {
            angle = 7.5f;
        }
        
        Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake.Instance.StopShaking();
        Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake.Instance.Shake(0.5f, new UnityEngine.Vector2(0f, 0f), 15, 3f, angle, new UnityEngine.Vector3(0f, 0f, angle), 0.01f);
    }
    /// <summary>
    /// Changing to the current state does nothing. In a running session, every change is broadcast
    /// by the server or sent by a client.
    /// </summary>
    public void SetGameplayState(GameplayState newState)
    {
        if (newState == this._state)
        {
            return;
        }
        
        this._state = newState;
        if (!(bool)Singleton<NORDEVEXMultiplayer>.Instance || !Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
        {
            return;
        }
        
        if (Singleton<NORDEVEXMultiplayer>.Instance.IsServer)
        {
            Singleton<NORDEVEXMultiplayer>.Instance.BroadcastServerGameplayState();
        }
        else
        {
            Singleton<NORDEVEXMultiplayer>.Instance.SendClientGameplayState();
        }
        
    }
    /// <summary>
    /// Only for playback: the replay is queued for the next load with its sync error cleared and a
    /// start frame set. The round goes back to 0 unless restartCurrentRound is set, and gameplay is
    /// reloaded. A startFrame of 0 restarts without a jump.
    /// </summary>
    public void RestartReplay(int startFrame = 0, bool restartCurrentRound = false)
    {
        if (this._matchReplay == null || this._matchReplay.IsRecording)
        {
            return;
        }
        
        GameplayController.START_WITH_REPLAY = this._matchReplay;
        this._matchReplay.OutOfSyncError = false;
        GameplayController.START_REPLAY_AT_FRAME = startFrame;
        if (!restartCurrentRound)
        {
            this._matchReplay.CurrentRoundIndex = 0;
        }
        
        EntryPoint.Instance.LoadGamePlay();
    }
    /// <summary>
    /// Ends a skip early by removing all whole steps from the accumulator, keeping only the
    /// remainder smaller than one step; for example, 3.01 seconds at 1/60 leaves about 0.01.
    /// </summary>
    public void StopSkippingReplay()
    {
        if (!GameplayController.IsSkippingReplay)
        {
            return;
        }
        
        while (this._accumulatedTime >= GameplayController.InputDeltaTime)
        {
            this._accumulatedTime = this._accumulatedTime - GameplayController.InputDeltaTime;
        }
        
    }
    public void ShowHitInfo(int playerIndex, float baseKnockback, float trueKnockback, float angle, float stuntime, int freezeFrames, float damage)
    {
        UIManager.Instance.uiGameplayManager.SetPlayerHitInfo(playerIndex, baseKnockback, trueKnockback, angle, stuntime, freezeFrames, damage);
    }
    /// <summary>
    /// Unknown controllers are ignored. A known one releases its character if it has one, leaves
    /// the game mode and is removed from the list.
    /// </summary>
    public void RemoveController(BrawlerCharacterController controller)
    {
        if (this._characterControllers.Contains(controller) == false)
        {
            return;
        }
        
        if ((UnityEngine.Object)controller.Character != (UnityEngine.Object)null)
        {
            controller.UnPossess();
        }
        
        GameModeHandler.Instance.GM.RemoveController(controller);
        this._characterControllers.Remove(controller);
    }
    public void AddProjectile(ProjectileController prController)
    {
        this._projectiles.Add(prController);
    }
    /// <summary>
    /// Registrations below refuse duplicates and log an error instead, and removals log an error
    /// when the item is not registered.
    /// </summary>
    public void AddLedgeGrabPoint(LedgeGrabAnchorPoint ledgePoint)
    {
        if (this._ledgeGrabPoints.Contains(ledgePoint) == false)
        {
            this._ledgeGrabPoints.Add(ledgePoint);
            return;
        }
        
        UnityEngine.Debug.LogError("Trying to add ledgepoint multiple times");
    }
    public void RemoveLedgePoint(LedgeGrabAnchorPoint ledgePoint)
    {
        if (this._ledgeGrabPoints.Contains(ledgePoint))
        {
            this._ledgeGrabPoints.Remove(ledgePoint);
            return;
        }
        
        UnityEngine.Debug.LogError("Trying to remove unregistered ledgePoint", ledgePoint.gameObject);
    }
    public void AddInputUpdateObject(InputUpdateObject iuObject)
    {
        if (this._inputUpdateObjects.Contains(iuObject) == false)
        {
            this._inputUpdateObjects.Add(iuObject);
            return;
        }
        
        UnityEngine.Debug.LogError("Trying to add InputUpdateObject multiple times");
    }
    public void RemoveInputUpdateObject(InputUpdateObject iuObject)
    {
        if (this._inputUpdateObjects.Contains(iuObject))
        {
            this._inputUpdateObjects.Remove(iuObject);
            return;
        }
        
        UnityEngine.Debug.LogError("Trying to remove unregistered InputUpdateObject", iuObject.gameObject);
    }
    public void AddMovingPlatform(MovingPlatform mPlaform)
    {
        if (this._movingPlatforms.ContainsKey(mPlaform.gameObject) == false)
        {
            this._movingPlatforms.Add(mPlaform.gameObject, mPlaform);
            return;
        }
        
        UnityEngine.Debug.LogError("Trying to add MovingPlatform multiple times");
    }
    public void RemoveMovingPlatform(MovingPlatform mPlatform)
    {
        if (this._movingPlatforms.ContainsKey(mPlatform.gameObject))
        {
            this._movingPlatforms.Remove(mPlatform.gameObject);
            return;
        }
        
        UnityEngine.Debug.LogError("Trying to remove MovingPlatform", mPlatform.gameObject);
    }
    public bool AIPlayerPresent()
    {
        for (int i = 0; i < this._characterControllers.Count; i++)
        {
            if (this._characterControllers[i].Player.PlayerSetup.ControlledBy == CharacterControllerType.AI)
            {
                return true;
            }
            
        }
        
        return false;
    }
    /// <summary>
    /// Blends toward the next step's position by the fraction of a step already accumulated; for
    /// example, 0.008 out of 0.0167 gives about 0.48. Lerp clamps the fraction to 1.
    /// </summary>
    public UnityEngine.Vector3 SmoothPosition(UnityEngine.Vector3 currentPosition, UnityEngine.Vector3 desiredPosition)
    {
        return UnityEngine.Vector3.Lerp(currentPosition, desiredPosition, this.AccumulatedTime / GameplayController.InputDeltaTime);
    }
    public UnityEngine.Quaternion SmoothRotation(UnityEngine.Quaternion currentRotation, UnityEngine.Quaternion desiredRotation)
    {
        return UnityEngine.Quaternion.Lerp(currentRotation, desiredRotation, this.AccumulatedTime / GameplayController.InputDeltaTime);
    }
    /// <summary>
    /// Mean CharacterLevel of AI-controlled players; for example, levels 3 and 6 give 4.5. Returns
    /// 0 when there are no AI players.
    /// </summary>
    public float GetAvgCPULevel()
    {
        int cpuCount = 0;
        int levelSum = 0;
        for (int i = 0, count = this._characterControllers.Count; i < count; i++)
        {
            BrawlerCharacterController controller = this._characterControllers[i];
            PlayerSetup playerSetup = controller.Player.PlayerSetup;
            if (playerSetup.ControlledBy == CharacterControllerType.AI)
            {
                cpuCount = cpuCount + 1;
                levelSum = levelSum + playerSetup.CharacterLevel;
            }
            
        }
        
        if (cpuCount > 0)
        {
            return (float)levelSum / (float)cpuCount;
        }
        
        return (float)0;
    }
    /// <summary>
    /// Starts the gameplay coroutine system with 50 slots; StartGameplayCoroutine grows it when all
    /// are used.
    /// </summary>
    private void InitializeCoroutines()
    {
        this._coroutines = new GameplayCoroutine[50];
        this._coroutinesData = new GameplayController.CoroutineData[50];
    }
    /// <summary>
    /// Stores the coroutine in the first free slot, growing both arrays by 30 when none is free.
    /// Creating its data runs it up to its first yield right away. A coroutine that already
    /// finished is not stored, but its handle is still returned; anything waiting on that handle
    /// continues on its next tick.
    /// </summary>
    public GameplayCoroutine StartGameplayCoroutine(System.Collections.IEnumerator coroutine)
    {
        if (this._coroutines == null || this._coroutinesData == null)
        {
            UnityEngine.Debug.LogError("Gameplay coroutine system not initialized!");
        }
        
        if (coroutine == null)
        {
            throw new System.ArgumentNullException("coroutine");
        }
        
        int freeIndex = System.Array.IndexOf(this._coroutines, (GameplayCoroutine)null);
        if (freeIndex < 0)
        {
            int newLength = this._coroutines.Length + 30;
            UnityEngine.Debug.LogError("Allocating more memory for gameplay coroutines " + this._coroutines.Length + " => " + newLength);
            GameplayCoroutine[] newCoroutines = new GameplayCoroutine[newLength];
            GameplayController.CoroutineData[] newCoroutinesData = new GameplayController.CoroutineData[newLength];
            System.Array.Copy(this._coroutines, newCoroutines, this._coroutines.Length);
            System.Array.Copy(this._coroutinesData, newCoroutinesData, this._coroutinesData.Length);
            freeIndex = this._coroutines.Length;
            this._coroutines = newCoroutines;
            this._coroutinesData = newCoroutinesData;
        }
        
        GameplayCoroutine gameplayCoroutine = new GameplayCoroutine();
        GameplayController.CoroutineData coroutineData = new GameplayController.CoroutineData(coroutine);
        if (!coroutineData.Finished)
        {
            this._coroutines[freeIndex] = gameplayCoroutine;
            this._coroutinesData[freeIndex] = coroutineData;
        }
        
        return gameplayCoroutine;
    }
    /// <summary>
    /// Frees the slot. Coroutines waiting on this handle no longer find it and continue on their
    /// next tick. Unknown handles are only logged.
    /// </summary>
    public void StopGameplayCoroutine(GameplayCoroutine coroutine)
    {
        int index = System.Array.IndexOf(this._coroutines, coroutine);
        if (index < 0)
        {
            UnityEngine.Debug.LogError("Coroutine already stopped!");
            return;
        }
        
        this._coroutinesData[index] = null;
        this._coroutines[index] = null;
    }
    /// <summary>
    /// Ticks every occupied slot once per input frame, in slot order.
    /// </summary>
    private void TickGameplayCoroutines()
    {
        if (this._coroutines == null || this._coroutinesData == null)
        {
            return;
        }
        
        for (int i = 0, count = this._coroutines.Length; i < count; i++)
        {
            if (this._coroutines[i] != null)
            {
                this.TickCoroutine(this._coroutinesData[i]);
            }
            
        }
        
    }
    /// <summary>
    /// Frees slots whose coroutine has finished or has no data; it runs at the start of each input
    /// frame.
    /// </summary>
    private void RemoveFinishedCoroutines()
    {
        if (this._coroutines == null || this._coroutinesData == null)
        {
            return;
        }
        
        for (int i = 0, count = this._coroutines.Length; i < count; i++)
        {
            if (this._coroutines[i] == null)
            {
                continue;
            }
            
            GameplayController.CoroutineData coroutineData = this._coroutinesData[i];
            if (coroutineData == null || coroutineData.Finished)
            {
                this._coroutines[i] = null;
                this._coroutinesData[i] = null;
            }
            
        }
        
    }
    /// <summary>
    /// Exceptions from a coroutine step are logged and swallowed, so one failing coroutine does not
    /// stop the rest of the frame.
    /// </summary>
    private void TickCoroutine(GameplayController.CoroutineData cd)
    {
        if (cd == null)
        {
            return;
        }
        
        try
        {
            cd.Tick();
        }
        catch (System.Exception exception)
        {
            UnityEngine.Debug.LogError(exception);
        }
        
    }
    /// <summary>
    /// Drives one IEnumerator in input frames: each yield is turned into a target gameplay frame or
    /// a coroutine to wait on, and Tick advances the enumerator once that is met.
    /// </summary>
    private class CoroutineData
    {
        /// <summary>
        /// Gameplay frame at which the current wait ends; -1 when waiting on a coroutine, or when
        /// the coroutine has finished.
        /// </summary>
        private int _finishInputFrame;
        private GameplayCoroutine _waitForCoroutine;
        private System.Collections.IEnumerator _function;
        /// <summary>
        /// A fresh enumerator has no Current yet, so it is advanced to its first yield immediately;
        /// otherwise the wait for its existing Current is set up.
        /// </summary>
        public CoroutineData(System.Collections.IEnumerator function)
        {
            this.Finished = false;
            this._function = function;
            if (this._function.Current == null)
            {
                this.MoveNext();
                return;
            }
            
            this.SetYield((UnityEngine.YieldInstruction)this._function.Current);
        }
        public bool Finished { get; private set; }
        /// <summary>
        /// Turns a yield into a wait. Null resumes on the next input frame, and
        /// WaitForGameplayFrames after its count. WaitForGameTime waits seconds × fps rounded, for
        /// example 0.5 seconds at 60 fps is 30 frames. A GameplayCoroutine waits for that
        /// coroutine. Any other yield ends the coroutine with an error log.
        /// </summary>
        private void SetYield(UnityEngine.YieldInstruction yield)
        {
            this._finishInputFrame = -1;
            this._waitForCoroutine = null;
            int currentFrame = GameplayController.Instance.GameplayFrame;
            if (yield == null)
            {
                this._finishInputFrame = currentFrame + 1;
                return;
            }
            
            if (yield is WaitForGameplayFrames)
            {
                WaitForGameplayFrames waitForFrames = yield as WaitForGameplayFrames;
                this._finishInputFrame = currentFrame + waitForFrames.InputUpdates;
                return;
            }
            
            if (yield is WaitForGameTime)
            {
                WaitForGameTime waitForTime = yield as WaitForGameTime;
                this._finishInputFrame = currentFrame + UnityEngine.Mathf.RoundToInt(waitForTime.Seconds * (float)EntryPoint.PRELOADED_CONFIG.fps);
                return;
            }
            
            if (yield is GameplayCoroutine)
            {
                this._waitForCoroutine = yield as GameplayCoroutine;
                return;
            }
            
            this.Finished = true;
            UnityEngine.Debug.LogError("Invalid yield " + yield + " in gameplay coroutine!");
        }
        /// <summary>
        /// A frame wait resumes once the gameplay frame reaches its target; for example, yielding
        /// null on frame 10 resumes on frame 11. A coroutine wait resumes when the awaited handle
        /// is gone; otherwise that coroutine is ticked inline and this one resumes as soon as it
        /// finishes.
        /// </summary>
        public void Tick()
        {
            if (this.Finished || this._function == null || this._finishInputFrame == -1 && this._waitForCoroutine == null)
            {
                return;
            }
            
            if (this._waitForCoroutine == null)
            {
                if (GameplayController.Instance.GameplayFrame < this._finishInputFrame)
                {
                    return;
                }
                
                this.MoveNext();
                return;
            }
            
            int index = System.Array.IndexOf(GameplayController.Instance._coroutines, this._waitForCoroutine);
            if (index < 0)
            {
                this.MoveNext();
                return;
            }
            
            GameplayController.CoroutineData waitedData = GameplayController.Instance._coroutinesData[index];
            GameplayController.Instance.TickCoroutine(waitedData);
            if (waitedData.Finished)
            {
                this.MoveNext();
            }
            
        }
        /// <summary>
        /// Advances to the next yield and sets up its wait, or marks the coroutine finished when
        /// the enumerator ends.
        /// </summary>
        private void MoveNext()
        {
            if (this.Finished)
            {
                return;
            }
            
            if (this._function.MoveNext())
            {
                this.SetYield((UnityEngine.YieldInstruction)this._function.Current);
            }
            else
            {
                this.Finished = true;
            }
            
        }
    }

}
