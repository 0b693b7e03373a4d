/*
 * Runs the main menu: it routes the players' menu input to whichever view is on top and decides
 * which page to open when the menu scene starts. Start only begins object-pool caching; menu input
 * stays off until InitializeInput has run, and views and session event subscriptions are set up
 * when the Initialize coroutine is run. Each frame, Update reads all eight PlayerInput components
 * and passes presses, holds and releases through the HandleButtonPress/HandleButton overrides to
 * the active view, including a hold-to-go-back timer. Session and multiplayer events drive
 * private-lobby creation: a request can be deferred while a session is still leaving, is retried
 * on the next state change, and failures are reported in one message dialog.
 */
using System;
using Brawlout.Multiplayer;
using Rewired;
using Steamworks;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.SceneManagement;

using Random = UnityEngine.Random;

    public class MainMenuController : BaseMenuController<MainMenuController>
    {
        [Header("Main Views")]
        public MainMenuView mainMenuView;
        public OnlineMenuView onlineMenuView;
        public LocalMenuView localMenuView;
        public StoreMenuView storeMenuView;
        public SettingsMenuView settingsMenuView;
	    public BrawloutTVMenuView tvMenuView;

        [Header("Online Views")]
        public TournamentsMenuView tournamentsMenuView;
        public LobbyMenuView localMultiplayerMenuView;
        public LobbyMenuView onlineFriendsMenuView;


        [Header("Extras Views")]
        public GoalsMenuView objectivesMenuView;
        public HeroGalleryMenuView heroGalleryMenuView;
	    public CreditsMenuView creditsMenuView;
	    public StatsMenuView playerProfileView;
	    /// <summary>
	    /// Prefab that ShowPlayerProfile copies once for each other player's profile it opens,
	    /// placing the copy under the same parent as playerProfileView.
	    /// </summary>
	    public OtherPlayerProfileMenuView otherPlayerProfileViewPrefab;

        [Header("Other Views")]
        public CharacterSelectMenuView characterSelectMenuView;
        public StageSelectMenuView stageSelectMenuView;
        public GameModeSettingsMenuView gameModeSettingsMenuView;
        public GameModeSelectMenuView gameModeSelectMenuView;
        
        [Header("Others")]
        public UITexture backgroundTexture;
        public CharacterStorePedestal characterShowcase;
        public GameObject uiBackground;
        public GameObject pedestalsCamera;

        [Header("Popups")]
        public FriendsListDialog friendsListDialog;
        public ViewMatchDialog viewMatchDialog;
        public SplashScreen eaSplashScreen;
        public SplashScreen switchSplashScreen;
        public SplashScreen xboxOneSplashScreen;
        public SplashScreen ps4SplashScreen;
        public AgreementsMenuView agreementTermsOfService;
        public AgreementsMenuView agreementPrivacyPolicy;
	    public RedeemDialog redeemDialog;
	    public DailyRewardsDialog dailyRewardsDialog;

        private bool _inputInitialized = false;
        /// <summary>
        /// Null until InitializeInput fills it with one PlayerInput per index 0 to 7; Update reads
        /// it only after _inputInitialized is set.
        /// </summary>
        private List<PlayerInput> _playerInputs;
        public List<PlayerInput> PlayerInputs
        {
            get { return _playerInputs; }
        }

        /// <summary>
        /// False from Awake until the Initialize coroutine has waited one frame, then true.
        /// </summary>
        public bool ControllerInitialized
        { get; protected set; }

        /// <summary>
        /// When true, a session falling back to Initialized or Initializing is reported as a failed
        /// lobby join, and the flag is then cleared.
        /// </summary>
        public bool WaitingToJoinPrivateLobby
        { get; set; }

        /// <summary>
        /// Set when a private session request succeeds; it is cleared either on SessionJoined,
        /// which starts the lobby, or when the failure dialog is shown.
        /// </summary>
        public bool WaitingToCreatePrivateLobby
        { get; set; }

        /// <summary>
        /// True only while the most recent HandleButton call in the frame was for SwitchLeft;
        /// HandleButtonPress reads it to decide whether SwitchLeft stops matchmaking.
        /// </summary>
        bool _leftSwitchPressed = false;
        private bool _isShowingDLC = false;
        bool loadingOnline = false;
        bool loadingTournament = false;

        protected override void Awake()
        {
            // Without an EntryPoint instance the component disables itself and skips base setup,
            // so Update does not run for it.
            if (!EntryPoint.Instance)
            {
                enabled = false;
                return;
            }

            base.Awake();
            ControllerInitialized = false;
        }

        // Use this for initialization
        void Start()
        {
            if (!EntryPoint.Instance)
            {
                return;
            }

            // The handler removes itself on its first call, so the subscription lasts for a single
            // caching pass.
            ObjectPool.Instance.OnCachingComplete += ObjectPool_OnCachingComplete;
            ObjectPool.Instance.CacheMainMenu();
        }
        
        // Update is called once per frame
        void Update()
        {
            // PlayerInputs is still null before InitializeInput, so every per-frame step waits for
            // it.
            if (!_inputInitialized)
                return;

            BaseMenuView activeView = GetActiveView();

            // Loop over all the players input and set to corresponding views
            for (int n = 0; n < _playerInputs.Count; n++)
            {
                PlayerInput playerInput = _playerInputs[n];

                int playerIndex = (int)playerInput.Player.index;

                if (activeView)
                { 
                    // Only the main player's input reaches a view, unless the view accepts
                    // selections from several players.
                    if (activeView.allowMultiplePlayerSelections || playerIndex == BaseMenuView.mainPlayerIndex)
                    {                    
                        // Hold-to-go-back is used only by views with a positive goBackSeconds;
                        // other views get Back through the normal button loop below.
                        if (activeView.goBackSeconds > 0)
                        {
                            RewiredInputReference btn = playerInput.GetInputReferenceByMenuButton(MenuInputButton.Back);

                            //MAIN MENU SPECIFIC: hold OnGoingBack from the player that activated goingback.
                            if (activeView.autoHide && playerGoingBack >= 0 && playerGoingBack == (int)playerInput.Player.index)
                            {
                                if (playerInput.GetButton_Real(btn))
                                {
                                    goBackTimer += Time.unscaledDeltaTime;
                                    if (goBackTimer >= activeView.goBackSeconds)
                                    {
                                        playerGoingBack = -1;
                                        activeView.OnGoingBack();
                                        // Returning here skips the rest of the frame, including
                                        // other players and UpdateMenuView, because the active
                                        // view has just changed.
                                        PreviousView();

                                        return;
                                    }
                                    else if (activeView.progressGoBack)
                                    {
                                        activeView.progressGoBack.value = goBackTimer / activeView.goBackSeconds;
                                    }
                                }
                                else
                                {
                                    // Letting go before the time runs out resets the timer, frees
                                    // the slot for a new hold and sets the progress bar back to
                                    // zero.
                                    goBackTimer = 0;
                                    playerGoingBack = -1;

                                    if (activeView.progressGoBack)
                                    {
                                        activeView.progressGoBack.value = goBackTimer / activeView.goBackSeconds;
                                    }
                                    activeView.DeactivateGoingBack();
                                }
                            }

                            // A hold can only start from the main player, on the frame Back goes
                            // down, and only while no other hold is running; the block above,
                            // which has already run for this player, takes it over from the next
                            // frame.
                            if (activeView.autoHide && (int)playerInput.Player.index == BaseMenuView.mainPlayerIndex && playerGoingBack < 0 && playerInput.GetButtonPressed_Real(btn))
                            {
                                playerGoingBack = (int)playerInput.Player.index;
                                goBackTimer = Time.unscaledDeltaTime;
                                activeView.ActivateGoingBack();
                                if (activeView.progressGoBack)
                                {
                                    activeView.progressGoBack.value = goBackTimer / activeView.goBackSeconds;
                                }
                            }
                        }

                        // The two arrays are read with the same index, so each MenuInputButton
                        // must sit at the same position as its string name.
                        for (int i = 0, n_btn = PlayerInput.menuInputButtons.Length; i < n_btn; i++)
                        {
                            MenuInputButton btn = PlayerInput.menuInputButtons[i];
                            string strBtn = PlayerInput.strMenuInputButtons[i];

                            if (playerInput.GetButtonPressed_Real(strBtn))
                            {
                                // Before the press is handled, any press by the main player
                                // updates the view's input tips and the controller's button tips
                                // to that player's controller type.
                                if ((int)playerInput.Player.index == BaseMenuView.mainPlayerIndex)
                                {
                                    if (activeView.uiInputTips != null)
                                    {
                                        activeView.uiInputTips.RefreshTipsControllerTypes(playerInput.Player.PlayerSetup.RewiredControllerType);
                                    }

                                    UpdateUITipButtons(playerInput.Player.PlayerSetup.RewiredControllerType);
                                }

                                HandleButtonPress(activeView, playerIndex, btn);
                            }

                            else if (playerInput.GetButtonUp_Real(strBtn))
                            {
                                activeView.HandleButtonRelease(playerIndex, btn);
                            }

                            if (playerInput.GetButton_Real(strBtn))
                            {
                                HandleButton(activeView, playerIndex, btn);
                            }
                            else
                            {
                                // Clearing the flag as soon as SwitchLeft is not held keeps an old
                                // hold from stopping matchmaking on a later press.
                                if (btn == MenuInputButton.SwitchLeft)
                                {
                                    _leftSwitchPressed = false;
                                }
                            }
                        }
                    }
                }
            }

            if (activeView)
            {
                // The active view is updated once per frame after all players' input has been
                // routed to it.
                activeView.UpdateMenuView();
            }

            if (!GameplayController.DEBUG.disableDemoIdleTimer)
            {
                InputIdleCheck();
            }
        }

        protected override void OnDestroy()
        {
            // Set before unsubscribing, so Multiplayer_OnGameStateChanged ignores any state change
            // that arrives during teardown.
            IsDestroying = true;

            // Removes the two handlers that Initialize adds; each instance is checked first
            // because either singleton may already be gone.
            if (NORDEVEXMultiplayer.Instance)
            {
                NORDEVEXMultiplayer.Instance.OnGameStateChanged -= Multiplayer_OnGameStateChanged;
            }

            if (MultiplayerSession.Instance)
            {
                MultiplayerSession.Instance.OnStateChanged -= MultiplayerSession_OnStateChanged;
            }

            base.OnDestroy();
        }

	    public IEnumerator Initialize()
	    {
            // setupDone is static, so the system-language check runs at most once per process,
            // however many times the menu is initialised.
            if (!setupDone)
            {
                InitialLanguageSetup();
                setupDone = true;
            }

            NORDEVEXMultiplayer.Instance.OnGameStateChanged += Multiplayer_OnGameStateChanged;
            MultiplayerSession.Instance.OnStateChanged += MultiplayerSession_OnStateChanged;

            if (MenuSelections.Instance.MultiAccountSupport)
            {
                EntryPoint.Instance.HideLoadingScreenNow();
                // With multi-account support the loading screen is hidden at once and any open
                // views are closed before the main menu page is opened.
                CloseAllViews();
            }

            ShowMainMenu();

            yield return null; //API retuns false if access loading screen too early

            ControllerInitialized = true;

            // Only the first branch that matches decides which page follows the main menu: a
            // running multiplayer session comes first, then an accepted matchmaking lobby, then
            // arcade progress, then players waiting in character select.
            if(NORDEVEXMultiplayer.Instance.IsStarted)
            {
                if (MultiplayerSession.Instance.State == SessionState.SessionJoined)
                {                    
                    // A joined session is taken back to the lobby state; the Lobby case in
                    // Multiplayer_OnGameStateChanged closes dialogs and opens character select
                    // when that state is reported.
                    NORDEVEXMultiplayer.Instance.SetGameState(MultiplayerGameState.Lobby);
                }
                else
                {
                    // Without a joined session, the levels and all player setups are reset before
                    // multiplayer is stopped with the LeftLobby reason.
                    EntryPoint.Instance.ResetLevels();
                    EntryPoint.Instance.ResetAllPlayerSetups();
                    NORDEVEXMultiplayer.Instance.Stop(SessionFinishReason.LeftLobby);
                }
            }
            else if(!Matchmaking.Instance.IsMatchmaking && Matchmaking.Instance.LobbyAccepted)
            {
                Matchmaking.Instance.StartMultiplayer();
            }
            else if(ArcadeModeManager.PlayingArcadeModeInThisSession)
            {
                localMenuView.CheckForArcadeModeProgress();
            }
            else if (MenuSelections.Instance.PlayersInCharacterSelectFound())
            {
                OpenPage(this.characterSelectMenuView);
            }
            else
            {
                OnlineHelper.Instance.InGameStatus = InGameStatus.MainMenu;
            }

            if (GameplayController.DEBUG.UseLocalPlayerProgress)
            {
                AchievementsManager.CheckMatchEndAchievements(MenuSelections.Instance.MainPlayerSetup.platformData);
            }

            // Joystick polling starts for the main player's Rewired player once the menu is set
            // up.
            JoystickMapper.Instance.BeginPollingForPlayer(MenuSelections.Instance.MainPlayerSetup.RewiredPlayer);
	    }

	    public bool IsMainManuViewOnTop()
	    {
            return GetActiveView() == mainMenuView;
	    }

        public IEnumerator ShowUnlockedDlcsCO()
        {
            // _isShowingDLC keeps a second call from running while the first still waits on the
            // store popup.
            if (_isShowingDLC)
            {
                yield break;
            }

            if (ConsoleHelper.Instance.ShowingReturnToTitleScreenPopup)
            {
                // This waits a single frame only; it does not keep waiting until the popup closes.
                yield return null;
            }

            _isShowingDLC = true;
            bool hasItemsToShow = ConsoleHelper.Instance.ConsoleInterface.HasDlcToShow();

            // Unlocked items are shown only when the main menu view is on top and no session
            // invite is pending, so they never cover another page or an invite.
            if (hasItemsToShow && IsMainManuViewOnTop() && OnlineHelper.Instance.SessionInvite == null)
            {
                List<int> _itemsToShow = ConsoleHelper.Instance.ConsoleInterface.GetDlcsToShow();
                // The flag stays set until the store's ShowReceivedItems coroutine has finished.
                yield return StartCoroutine(StoreManager.Instance.ShowReceivedItems(_itemsToShow));
            }

            _isShowingDLC = false;
        }

        public void ShowMainMenu()
        {
            OpenPage(mainMenuView);
        }

        static bool setupDone = false;

        /// <summary>
        /// Maps the system language to a localisation name and a settings index: English 0, French
        /// 1, German 2, Japanese 3, Italian 4, Spanish 5, Chinese 6. A system reporting
        /// ChineseTraditional while the debug Chinese flag is off falls through to English with
        /// index 0.
        /// </summary>
        static void InitialLanguageSetup()
        {
            if (!ProgressionData.LanguageInitialized)
            {
                SystemLanguage language = Application.systemLanguage;
                if (language == SystemLanguage.Japanese)
                {
                    Localization.language = "Japanese";
                    GameSettings.CurrentSettings.GameplaySettings.language = 3;
                }
                else if (language == SystemLanguage.French)
                {
                    Localization.language = "French";
                    GameSettings.CurrentSettings.GameplaySettings.language = 1;
                }
                else if (language == SystemLanguage.Italian)
                {
                    Localization.language = "Italian";
                    GameSettings.CurrentSettings.GameplaySettings.language = 4;
                }
                else if (language == SystemLanguage.German)
                {
                    Localization.language = "German";
                    GameSettings.CurrentSettings.GameplaySettings.language = 2;
                }
                else if (language == SystemLanguage.Spanish)
                {
                    Localization.language = "Spanish";
                    GameSettings.CurrentSettings.GameplaySettings.language = 5;
                }
                else if ((language == SystemLanguage.Chinese || language == SystemLanguage.ChineseSimplified || language == SystemLanguage.ChineseTraditional)
                    && GameplayController.DEBUG.useLanguageChinese)
                {
                    Localization.language = "Chinese";
                    GameSettings.CurrentSettings.GameplaySettings.language = 6;
                }
                else
                {
                    Localization.language = "English";
                    GameSettings.CurrentSettings.GameplaySettings.language = 0;
                }

                // The choice is saved for the main player and applied, and LanguageInitialized is
                // set so the saved choice is not replaced on later runs.
                GameSettings.CurrentSettings.GameplaySettings.Save(MenuSelections.Instance.MainPlayerSetup.platformData);
                GameSettings.CurrentSettings.GameplaySettings.ApplySettings();

                ProgressionData.LanguageInitialized = true;
            }
        }

        public void ShowTermsOfService(bool shouldAccept)
        {
            // The flag is copied to the agreement view before it opens, so the view knows whether
            // it has to be scrolled to the end to be accepted.
            agreementTermsOfService.shouldScrollToBottomToAccept = shouldAccept;
            if(shouldAccept)
            {
                // The accept path goes through a coroutine so that, with multi-account support,
                // the loading screen is hidden before the agreement opens.
                StartCoroutine(ShowTermsOfServiceCR());            
            }
            else
            {
                OpenPage(agreementTermsOfService);
            }
        }

        private IEnumerator ShowTermsOfServiceCR()
        {
            if (MenuSelections.Instance.MultiAccountSupport)
            {
                EntryPoint.Instance.HideLoadingScreenNow();
            }

            OpenPage(agreementTermsOfService);
            yield return null;
        }

        public void ShowSplashScreen()
        {
            // EntryPoint's language setup runs only while MenuSelections exists but has no main
            // player setup yet.
            if((MenuSelections.Instance != null) && (MenuSelections.Instance.MainPlayerSetup == null))
        	{
				EntryPoint.InitialLanguageSetup ();
			}

            // All views are closed first so the splash screen is the only page shown.
            CloseAllViews();
            OpenPage(eaSplashScreen);
        }

        public void SplashScreenStartPacoPunch()
        {
            EntryPoint.Instance.punchIntro.ShowPacoPunch();
        }

        public void PlayScreenSaver()
        {
        }
        #region Background Texture
        /// <summary>
        /// Used for changing menu background to current level in menuselectors.
        /// </summary>
        public void UpdateBackgroundTextureToCurrentLevel()
        {
            if (backgroundTexture)
            {
                StageInfo lvl = MenuSelections.Instance.CurrentLevel;
                UpdateBackgroundTextureToLevel(lvl);
            }
            // With no background texture assigned, the current level is not looked up at all.
            return;            
        }

        public void UpdateBackgroundTextureToLevel(string level)
        {
            // The name is resolved through the global config; the overload below checks the result
            // for null, so an unknown name leaves the background as it is.
            StageInfo lvl = EntryPoint.GLOBAL_CONFIG.GetLevelInfo(level);
            UpdateBackgroundTextureToLevel(lvl);
        }

        public void UpdateBackgroundTextureToLevel(StageInfo lvlInfo)
        {
            // The texture is changed only when the UITexture, the stage info and its
            // menuBackground are all present; otherwise the previous background stays.
            if (backgroundTexture && lvlInfo != null && lvlInfo.menuBackground)
            {
                backgroundTexture.mainTexture = lvlInfo.menuBackground;
            }
        }
        #endregion

        public void InitializeInput()
        {
            // Eight inputs are created, one for each player index 0 to 7, whether or not a
            // controller is connected for that index; each is a component added to this GameObject
            // and uses the Menu input category.
            _playerInputs = new List<PlayerInput>(8);

            for (int n = 0; n < 8; n++)
            {
                PlayerInput playerInput = gameObject.AddComponent<PlayerInput>();
                playerInput.Initialize(new Player { index = (PlayerIndex)n }, NordevexInputCategory.Menu);
                _playerInputs.Add(playerInput);
            }

            // Set last, so Update never sees a partly filled list.
            _inputInitialized = true;
        }

        private void InputIdleCheck()
        {
        }

        protected override void HandleButtonPress(BaseMenuView activeView, int playerIndex, MenuInputButton btn, bool autoPress = false)
        {
            // SwitchLeft from the main player stops matchmaking only while matchmaking runs and no
            // dialog is open; in that case the press is not passed to the view.
            if (playerIndex == BaseMenuView.mainPlayerIndex && btn == MenuInputButton.SwitchLeft && _leftSwitchPressed
                && Matchmaking.Instance.IsMatchmaking && _openedDialogs.Count == 0)
            {
                Matchmaking.Instance.StopMatchmaking();
            }
            else if (activeView)
            {
                // Repeats the player filter from Update, so this override passes only allowed
                // presses on to the base handler whoever calls it.
                if(activeView.allowMultiplePlayerSelections 
                    || playerIndex == BaseMenuView.mainPlayerIndex)
                {
                    base.HandleButtonPress(activeView, playerIndex, btn, autoPress);
                }
            }
        }

        protected override void HandleButton(BaseMenuView activeView, int playerIndex, MenuInputButton btn)
        {
            // Each held button overwrites the flag, so it stays true only when SwitchLeft is the
            // last held button handled this frame.
            _leftSwitchPressed = btn == MenuInputButton.SwitchLeft;
            if (activeView)
            {
                if (activeView.allowMultiplePlayerSelections 
                    || playerIndex == BaseMenuView.mainPlayerIndex)
                {
                    base.HandleButton(activeView, playerIndex, btn);
                }
            }
        }

        // ******************************** DELEGATES ******************************** //
        public void ShowCharacterSelect()
        {
            // Character select is always opened with four player slots.
            MenuSelections.Instance.playerCount = 4;
            OpenPage(characterSelectMenuView);
        }

        public void ShowStageSelect()
        {
            OpenPage(stageSelectMenuView);
        }

        public void ShowOnlineMenu()
        {
            OpenPage(onlineMenuView);
        }

        public void ShowLocalMenu()
        {
            OpenPage(localMenuView);
        }

        public void ShowCouchPlayMenu()
        {
            // Couch play turns off automatic AI players and allows party modes; picking a game
            // mode then calls ShowCharacterSelect through the callback set here.
            MenuSelections.Instance.autoAddAI = false;
            gameModeSelectMenuView.forceNoPartyModes = false;
            gameModeSelectMenuView.OnGameModeSelected = ShowCharacterSelect;
            OpenPage(gameModeSelectMenuView);
        }

        bool MainUserNotSignedIn()
        {
            // Returns false, so ShowStoreMenu and ShowObjectives open their pages straight away.
            return false;
        }

        public void ShowStoreMenu()
        {
            if (MainUserNotSignedIn())
            {
                var okText = Localization.Get("OK");
                // The dialog's button opens the system's account picker so another user can sign
                // in.
                ShowMessageDialog(Localization.Get("GUEST_ACCOUNT_SIGNED_IN"), okText, () =>
                {
                    ConsoleHelper.Instance.ConsoleInterface.ShowPickUserAccountSystemDialogue();
                }, true);
            }
            else
            {
                OpenPage(storeMenuView);
            }
        }

        public void ShowSettings()
        {
            OpenPage(settingsMenuView);
        }

        public void ShowHeroGallery()
        {
            OpenPage(heroGalleryMenuView);
        }

        public void ShowTournaments()
        {
            if (MenuSelections.Instance.MultiAccountSupport)
            {
                OpenPage(tournamentsMenuView);
            }
            else
            {                
               OpenPage(tournamentsMenuView);
            }
        }
        public void ShowLocalMultiplayerHostJoin()
        {
            // The local menu view decides whether to stop matchmaking first and calls back with
            // the confirm dialog it used.
            localMenuView.StopMatchmakingOrStart(TryToOpenLocalMultipleyerView);
        }

        private void TryToOpenLocalMultipleyerView(ConfirmModalDialog confirmModalDialog)
        {
        }

        public void ShowOnlineFriendsMenuView()
        {
            OpenPage(onlineFriendsMenuView);
        }

        public void ShowStats()
        {
            // A null player id opens the local player's own profile.
            ShowPlayerProfile(null, null);
        }

        public void ShowObjectives()
        {
            if (MainUserNotSignedIn())
            {
                var okText = Localization.Get("OK");
                ShowMessageDialog(Localization.Get("GUEST_ACCOUNT_SIGNED_IN"), okText, () =>
                {
                    ConsoleHelper.Instance.ConsoleInterface.ShowPickUserAccountSystemDialogue();
                }, true);
            }
            else
            {
                OpenPage(objectivesMenuView);
            }
        }

        public void ShowPlayerProfile(string playerId, string playerName, Action<bool> callback = null)
        {
            // Open dialogs are closed before either profile page is shown.
            CloseAllDialogs();
            if (string.IsNullOrEmpty(playerId))
            {
                OpenPage(playerProfileView);
                // The callback is only invoked in this own-profile branch, and always with true.
                callback?.Invoke(true);
            }
            else
            {                
                // A fresh view is created for each other player, under the same parent as the
                // own-profile view; id and name are set before OpenPage so the view has them when
                // it opens.
                var view = UnityEngine.Object.Instantiate(otherPlayerProfileViewPrefab, playerProfileView.transform.parent);

                view.playerId = playerId;
                view.playerName = playerName;

                OpenPage(view);
            }
        }

        public void ShowCredits()
        {
            OpenPage(creditsMenuView);
        }

        public void ShowRedeemWindow()
        {
            if (redeemDialog)
            {
                OpenDialogWindow(redeemDialog);
            }
        }

        public void ShowDailyRewards()
        {
            // Only a login day above zero whose reward has not yet been received qualifies.
            if (MenuSelections.Instance.MainPlayerProgress.Daily.loginDay > 0 && !MenuSelections.Instance.MainPlayerProgress.Daily.receivedReward)
            {
                // If the main menu is not on top or an invite is pending, nothing is opened and
                // NeedToShowDailyRewards records that the reward is still to be shown.
                if (GetActiveView() == mainMenuView && OnlineHelper.Instance.SessionInvite == null)
                {
                    if (DailyRewardsList.dailyRewards == null)
                    {
                        // The reward list is built lazily from the current login day, the first
                        // time it is needed.
                        DailyRewardsList.Init(MenuSelections.Instance.MainPlayerProgress.Daily.loginDay);
                    }
                    OnlineHelper.Instance.NeedToShowDailyRewards = false;
                    OpenPage(dailyRewardsDialog);
                }
                else
                {
                    OnlineHelper.Instance.NeedToShowDailyRewards = true;
                }
            }
        }

        public void StartOnlinePrivateLobby()
        {
            // Ignores the call while a creation is deferred behind a leaving session or a created
            // session has not yet been joined, so repeated presses do not request a second lobby.
            if (_waitingToBeginCreatingPrivateLobby || MainMenuController.Instance.WaitingToCreatePrivateLobby)
            {
                return;
            }

            // The buttonless "creating" dialog stays open until a later step closes it or replaces
            // it with a result.
            ShowMessageDialogWithoutButton(Localization.Get("CREATING_LOBBY"), null);
            CheckOnlinePrivileges(null, StartOnlinePrivateLobbyInternal);
        }

        private void StartOnlinePrivateLobbyInternal()
        {
            // A false result means creation failed outright, so the waiting dialog is closed; a
            // deferred or started request leaves it open.
            if(!CreatePrivateLobby())
            {
                CloseAllDialogs();
            }
        }

        bool _waitingToBeginCreatingPrivateLobby = false;
        private bool CreatePrivateLobby()
        {
            // While the previous session is still leaving, the request is only recorded and
            // reported as successful; MultiplayerSession_OnStateChanged restarts it once that
            // session has left.
            if (MultiplayerSession.Instance.State == SessionState.LeavingSession)
            {
                _waitingToBeginCreatingPrivateLobby = true;
                return true;
            }

            _waitingToBeginCreatingPrivateLobby = false;
            MenuSelections.Instance.playerCount = 4;

            // Requests a private session sized by playerCount, which is set to four just above,
            // with the attributes OnlineHelper provides for private lobbies.
            if ( MultiplayerSession.Instance.CreateSession( SessionVisibility.Private, MenuSelections.Instance.playerCount,
                                                            OnlineHelper.Instance.GetPrivateLobbyAttributes() ) )
            {
                WaitingToCreatePrivateLobby = true;
                return true;
            }

            Debug.LogError("Failed to create private session!");
            return false;
        }

        private IEnumerator CreatePrivateLobbyDelayed()
        {
            // Waits one frame so that a deferred creation runs on a later frame rather than inside
            // the state-change handler that starts it.
            yield return null;
            CreatePrivateLobby();
        }

        bool _checkingPrivileges = false;
        public void CheckOnlinePrivileges(BrawloutServerConnectionIcon loadingIndicator, Action onAvailable)
        {
            if (_checkingPrivileges)
            {
                return;
            }

            _checkingPrivileges = true;

            _checkingPrivileges = false;

            // Online access is judged only by whether the Steam user is logged on; if so,
            // onAvailable runs at once, before this method returns.
            if (SteamUser.BLoggedOn())
            {
                onAvailable?.Invoke();
            }
            else
            {
                // Without a connection, all dialogs (including the "creating" one) are closed and
                // a connection-required message is shown by the active menu controller.
                GameModeHandler.ActiveMenuController.CloseAllDialogs();
                GameModeHandler.ActiveMenuController.ShowMessageDialog(Localization.Get("ONLINE_CONNECTION_REQUIRED"), true);
            }

        }

        // ********************************* EVENTS ********************************** //
        private void ObjectPool_OnCachingComplete()
        {
            ObjectPool.Instance.OnCachingComplete -= ObjectPool_OnCachingComplete;
        }

        private void MultiplayerSession_OnStateChanged(SessionState oldState, SessionState newState)
        {
            switch(newState)
            {
                // Both states are handled the same way: the session has fallen back to having no
                // session.
                case SessionState.Initialized:
                case SessionState.Initializing:
                // Once a session invite popup has been shown, the fallback is not reported here.
                if(OnlineHelper.Instance.SessionInvite != null && OnlineHelper.Instance.SessionInvite.showedPopup)
                {
                    break;
                }

                // A failure message is shown when a join or create was pending, or when finding a
                // session failed even with nothing pending.
                if(WaitingToJoinPrivateLobby || WaitingToCreatePrivateLobby || MultiplayerSession.Instance.LeftReason == SessionLeftReason.FindSessionError)
                {
                    string errorMessage = null;
                    // Builds an optional detail line from the leave reason; an attribute mismatch
                    // other than "version" or "gameType", and any other reason, leaves it null.
                    switch(MultiplayerSession.Instance.LeftReason)
                    {
                        case SessionLeftReason.Error:
                        case SessionLeftReason.FindSessionError:
                        if(!string.IsNullOrEmpty(MultiplayerSession.Instance.LeftErrorMessage))
                        {
                            errorMessage = Localization.Get(MultiplayerSession.Instance.LeftErrorMessage);
                        }
                        break;

                        case SessionLeftReason.AttributeCheckFailed:
                        if (MultiplayerSession.Instance.LeftErrorMessage == "version")
                        {
                            errorMessage = Localization.Get("LOBBY_VERSION_MISMATCH");
                        }
                        else if (MultiplayerSession.Instance.LeftErrorMessage == "gameType")
                        {
                            errorMessage = Localization.Get("LOBBY_TYPE_MISMATCH");
                        }
                        break;

                        case SessionLeftReason.P2PConnectionLost:
                        errorMessage = Localization.Get("LOBBY_NO_CONNECTION");
                        break;

                        case SessionLeftReason.NotJoinable:
                        errorMessage = Localization.Get("LOBBY_NOT_JOINABLE");
                        break;
                    }

                    // The headline goes by priority: pending join, then pending create, then the
                    // find-session error, then a generic error when there is no detail. E.g. a
                    // pending create that left with AttributeCheckFailed and "version" gives
                    // FAILED_CREATE_LOBBY plus LOBBY_VERSION_MISMATCH on a second line.
                    string mainMessage = string.Empty;
                    if(WaitingToJoinPrivateLobby)
                    {
                        mainMessage = Localization.Get("FAILED_JOIN_LOBBY");
                    }
                    else if(WaitingToCreatePrivateLobby)
                    {
                        mainMessage = Localization.Get("FAILED_CREATE_LOBBY");
                    }
                    else if(MultiplayerSession.Instance.LeftReason == SessionLeftReason.FindSessionError)
                    {
                        mainMessage = Localization.Get("MATCHMAKING_HAD_STOPPED");
                    }
                    else if(string.IsNullOrEmpty(errorMessage))
                    {
                        mainMessage = Localization.Get("ERROR");
                    }
                    else
                    {
                        mainMessage = Localization.Get("LOBBY_NO_CONNECTION");
                    }

                    // The headline is wrapped in the bracket tags shown; the detail line is added
                    // after a newline without them.
                    string message = "[600000]" + mainMessage + "[-]";

                    if(!string.IsNullOrEmpty(errorMessage))
                    {
                        message += "\n" + errorMessage;
                    }

                    // During loading, the dialog is queued through DoAfterLoading so it appears
                    // once loading has finished.
                    if(!EntryPoint.Instance.IsLoading)
                    {
                        GameModeHandler.ActiveMenuController.CloseAllDialogs();
                        GameModeHandler.ActiveMenuController.ShowMessageDialog(message, true);
                    }
                    else
                    {
                        EntryPoint.Instance.DoAfterLoading(() =>
                        {
                            GameModeHandler.ActiveMenuController.CloseAllDialogs();
                            GameModeHandler.ActiveMenuController.ShowMessageDialog(message, true);
                        }, 0f);
                    }

                    // Both waiting flags are cleared so the same failure is reported only once.
                    WaitingToCreatePrivateLobby = false;
                    WaitingToJoinPrivateLobby = false;
                }
                else if(oldState == SessionState.LeavingSession && _waitingToBeginCreatingPrivateLobby)
                {
                    StartCoroutine(CreatePrivateLobbyDelayed());
                }
                break;

                case SessionState.SessionJoined:
                if(WaitingToCreatePrivateLobby)
                {
                    WaitingToCreatePrivateLobby = false;

                    // The session's gameType attribute is read as an int and cast to
                    // MultiplayerGameType; multiplayer starts only when it names a private lobby.
                    SessionAttribute gameType = MultiplayerSession.Instance.GetAttribute("gameType");
                    if(gameType.HasValue())
                    {
                        MultiplayerGameType type = (MultiplayerGameType)(int)gameType.value;
                        if(type == MultiplayerGameType.PrivateLobby)
                        {
                            NORDEVEXMultiplayer.Instance.StartMultiplayer(type);
                            return;
                        }
                    }

                    // A missing or different gameType leaves the session joined without starting
                    // multiplayer; the waiting flag has already been cleared.
                    Debug.LogError("Can't create private lobby! Session attribute not found or invalid.");
                }
                break;
            }
        }

        private void Multiplayer_OnGameStateChanged(MultiplayerGameState oldState, MultiplayerGameState newState)
        {
            // Game-state changes are ignored once OnDestroy has begun.
            if(IsDestroying)
            {
                return;
            }

            switch(newState)
            {
                case MultiplayerGameState.Disconnected:
                    break;

                // Entering the lobby state always clears dialogs and opens character select.
                case MultiplayerGameState.Lobby:
                    CloseAllDialogs();
                    OpenPage(characterSelectMenuView);
                    break;
            }
        }
    }
