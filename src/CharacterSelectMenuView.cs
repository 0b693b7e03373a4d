/*
 * Drives the character select screen, where each local slot, CPU slot or network player picks a
 * hero on a pedestal and moves through the lobby states SelectingCharacter, SelectingOptions and
 * CharacterSelectReady before stage select opens. Show subscribes to every player setup, character
 * button, menu-selection event and online-session event, and seeds the labels from the current
 * settings; Hide removes the same handlers, so the two must stay paired. HandleButtonPress and
 * HandleButton first redirect the main player's input to the slot recorded in
 * PlayerSlotControllerByMainPlayer, which is how one person drives CPU slots. Every lobby change
 * made while online is pushed with a server broadcast or a client send. CheckReadyToStageSelect
 * turns the resulting lobby state into the ready and waiting messages, or into a jump to stage
 * select.
 */
using System.Collections;
using UnityEngine;
using Rewired;
using System.Collections.Generic;
using Brawlout.Multiplayer;
using UnityEngine.SceneManagement;


/// <summary>
/// Menu page for character select; pedestals, player slot widgets and character buttons are wired
/// in the inspector and indexed by player slot.
/// </summary>
public class CharacterSelectMenuView : MainMenuBaseView
{
    /// <summary>
    /// Selecting one of these buttons raises CharacterButton_OnSelectionChanged, which writes the
    /// character id into that player's setup; array order decides which free button
    /// SelectFirstButton hands out first.
    /// </summary>
    public CharacterButton[] characterButtons;
    /// <summary>
    /// Indexed by player slot; ActivateSpaceBetweenPedestals toggles entries 2 and 3 and rotates
    /// entry 1, so at least four pedestals are expected.
    /// </summary>
    public CharacterPedestal[] characterPedestals;
    /// <summary>
    /// Indexed by player slot like the pedestals; HandleButtonPress reads the pedestal through the
    /// slot widget, and entries 2 and 3 are hidden in the two-player layout.
    /// </summary>
    public UIPlayerSlot[] playerSlotsUIs;
    /// <summary>
    /// Spacer objects that are shown only in the two-pedestal layout, filling the room the hidden
    /// slots 2 and 3 would take.
    /// </summary>
    public GameObject[] playerSlotsUIgridFillers2P;
    public UIGrid gridPedestals;
    public UIGrid gridPlayerSlotUIs;
    public GameObject msgReady;
    /// <summary>
    /// Offline hint that CheckReadyToStageSelect shows when exactly one player is active and that
    /// player is ready.
    /// </summary>
    public GameObject msgAddCPUs;
    /// <summary>
    /// Shown online while every player is ready, until the server moves everyone to stage select.
    /// </summary>
    public GameObject waitingToStart;
    public GameObject waitingForAtLeast2Players;
    public OutlineEffect outlineEffect;
    public UILabel labelGameMode;

    public GameObject matchmakingBar;
    public Transform uiTipsBackground;

    /// <summary>
    /// Toggled by ShowMatchOptionsInputTip according to who may open the game mode settings page.
    /// </summary>
    public GameObject pressYtochangeOptionsHint;

    public UIPlayerRankProfile uiPlayerRankProfile;

    /// <summary>
    /// CheckIfViewGamerCardShouldBeVisible and ShowMatchOptionsInputTip(false) both deactivate this
    /// tip.
    /// </summary>
    public GameObject inputTipViewGamercard;

    public CharacterSelectMenuView() { }

    // This index is used to mark which player slot pedestal (and its related UI) is active.
    private int playerSlotControllerByMainPlayer = -1;

    /// <summary>
    /// Localized game mode name built by OnGameModeChanged; while it is empty
    /// RefreshGameModeSettingsString keeps the label hidden.
    /// </summary>
    private string gameMode = string.Empty;
    /// <summary>
    /// Timer fragment such as "(7 MINUTES)" built by OnGameTimeChanged; it is appended only for the
    /// timed modes.
    /// </summary>
    private string gameModeTimer = string.Empty;
    /// <summary>
    /// Separator placed between the fragments of the settings label.
    /// </summary>
    private string gameModeSettingsSpace = "         ";
    /// <summary>
    /// "Team damage on/off" fragment, included only while teams are enabled.
    /// </summary>
    private string gameModeTeamDamage = string.Empty;
    /// <summary>
    /// "Teams on/off" fragment; it always opens the settings label when the label is shown.
    /// </summary>
    private string gameModeTeamsEnabled = string.Empty;

    /// <summary>
    /// Slot currently driven by the main player's input, or -1 when none is recorded; pedestals
    /// listen to the change event to highlight the slot.
    /// </summary>
    public int PlayerSlotControllerByMainPlayer
    {
        get { return playerSlotControllerByMainPlayer; }

        set
        {
            // The event is raised only on an actual change, so assigning the same slot twice does
            // not re-run the pedestal handlers.
            if (playerSlotControllerByMainPlayer != value)
            {
                playerSlotControllerByMainPlayer = value;

                // Raised after the field is stored, so handlers that read the property see the new
                // slot.
                OnPlayerSlotControllerByMainPlayerChanged.InvokeSafe(playerSlotControllerByMainPlayer);
            }
        }
    }

    public event System.Action<int> OnPlayerSlotControllerByMainPlayerChanged;


    /// <summary>
    /// Moves the tips background under the first button label of the first tips entry that is
    /// active in the hierarchy; if no entry is active the background stays where it is. Each entry
    /// is expected to have at least one button label.
    /// </summary>
    void RefreshInputTips()
    {
        for (int i = 0; i < uiInputTips.uiInputMappingEntries.Count; i++)
        {
            if (uiInputTips.uiInputMappingEntries[i].gameObject.activeInHierarchy)
            {                
                uiTipsBackground.position = uiInputTips.uiInputMappingEntries[i].labelInputButtons[0].transform.position;
                break;
            }
        }
    }

    /// <summary>
    /// True only when a session is running, it is a private lobby and this side hosts it.
    /// </summary>
    public bool CanInviteOtherPlayers
    {
        get
        {
            if (Singleton<NORDEVEXMultiplayer>.Instance.IsStarted 
                && Singleton<NORDEVEXMultiplayer>.Instance.GameType == MultiplayerGameType.PrivateLobby
                && Singleton<NORDEVEXMultiplayer>.Instance.IsServer)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// True for a running private-lobby session, on host and clients alike.
    /// </summary>
    public bool InPrivateLobby
    {
        get
        {
            if (Singleton<NORDEVEXMultiplayer>.Instance.IsStarted
                && Singleton<NORDEVEXMultiplayer>.Instance.GameType == MultiplayerGameType.PrivateLobby)
            {
                return true;

            }
            return false;
        }
    }

    /// <summary>
    /// CPUs can be added only while no online session is running.
    /// </summary>
    public bool CanAddCPU
    {
        get
        {
            if (!Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Passing true switches to the two-pedestal layout: fillers shown, slots 2 and 3 hidden, and
    /// pedestal 1 given the last-pedestal rotation and flipped on X so it faces pedestal 0. Passing
    /// false restores the four-slot layout and the second-pedestal rotation.
    /// </summary>
    void ActivateSpaceBetweenPedestals(bool value)
    {       
        for (int i = 0; i < playerSlotsUIgridFillers2P.Length; i++)
        {
            playerSlotsUIgridFillers2P[i].SetActive(value);
        }

        characterPedestals[2].gameObject.SetActive(!value);
        characterPedestals[3].gameObject.SetActive(!value);
        playerSlotsUIs[2].gameObject.SetActive(!value);
        playerSlotsUIs[3].gameObject.SetActive(!value);

        CharacterPedestal characterPedestalAux = characterPedestals[1];
        if (value)
        {
            characterPedestalAux.characterSpawnParent.localEulerAngles = CharacterPedestal.LAST_PEDESTAL_ROTATION;
            characterPedestalAux.flipCharacterOnX = true;
        }
        else
        {
            characterPedestalAux.characterSpawnParent.localEulerAngles = CharacterPedestal.SECOND_PEDESTAL_ROTATION;
            characterPedestalAux.flipCharacterOnX = false;
        }

        // The grids are repositioned after the active states change, so the layout follows the
        // pedestals and slots that are now shown.
        gridPedestals.Reposition();
        gridPlayerSlotUIs.Reposition();
    }

    /// <summary>
    /// Colors every pedestal by team when teams are on, otherwise by player slot, and subscribes
    /// each pedestal to the controlled-slot change event. The subscription goes through the main
    /// menu controller's view reference, and Hide removes it the same way; since Show calls this on
    /// every entry, skipping Hide would stack duplicate handlers.
    /// </summary>
    void SetupPedestals()
    {
        for (int i = 0; i < characterPedestals.Length; i++)
        {
            if (Singleton<MenuSelections>.Instance.Teams)
            {
                PlayerSetup pSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(characterPedestals[i].player);
                // In team mode the color comes from the team of the setup bound to that pedestal's
                // player, so a team change needs this to run again to recolor.
                characterPedestals[i].SetPedestalColor(EntryPoint.GLOBAL_CONFIG.uiOptions.GetTeamColor(pSetup.TeamIndex));
            }
            else
            {
                characterPedestals[i].SetPedestalColor(EntryPoint.GLOBAL_CONFIG.uiOptions.GetPlayerColor((int)characterPedestals[i].player));
            }

            BaseMenuController<MainMenuController>.Instance.characterSelectMenuView.OnPlayerSlotControllerByMainPlayerChanged += characterPedestals[i].OnSlotSelected;
        }

        SpaceOutPedestals();
    }


    /// <summary>
    /// Offline play with CPUs and private lobbies get the four-slot layout, except in
    /// single-player, practice and arcade; other cases, such as an online quick match, get the
    /// two-pedestal layout.
    /// </summary>
    void SpaceOutPedestals()
    {
        if ((InPrivateLobby || CanAddCPU) && !PlayingSinglePlayerLocalWithoutPickingAI)
        {
            // Space out pedestals for cpu+AI or private lobby modes.
            ActivateSpaceBetweenPedestals(false);
        }
        else
        {
            // Move pedestals together.
            ActivateSpaceBetweenPedestals(true);
        }
    }

    /// <summary>
    /// True for the SinglePlayer and Practice game modes or when arcade is being played this
    /// session; it gates CPU adding, slot switching, the options page and the settings label.
    /// </summary>
    public bool PlayingSinglePlayerLocalWithoutPickingAI
    {
        get
        {
            return (Singleton<MenuSelections>.Instance.GameMode == GameMode.SinglePlayer
                || Singleton<MenuSelections>.Instance.GameMode == GameMode.Practice
                || ArcadeModeManager.PlayingArcadeModeInThisSession);
        }
    }


    /// <summary>
    /// Order matters here: the view is activated and the background updated before base.Show, then
    /// the handlers are subscribed, then they are called once with the current settings so the
    /// labels start correct. The online role setup comes next, and the first player is activated a
    /// frame later by the coroutine.
    /// </summary>
    public override void Show(bool fromHistory)
    {
        if (!fromHistory)
        {
            // The pedestal camera is turned on only on a fresh entry; returning from history
            // leaves it as it is.
            BaseMenuController<MainMenuController>.Instance.pedestalsCamera.SetActive(true);
        }

        gameObject.SetActive(true);
        EnableAltNaviationIfNoTaunts();

        BaseMenuController<MainMenuController>.Instance.characterShowcase.HideShowcase();

        // Restores the selection highlight of the slot the main player was driving before.
        if (PlayerSlotControllerByMainPlayer != -1)
        {
            characterPedestals[PlayerSlotControllerByMainPlayer].ToggleSelection(true);
        }

        // A running session means a match was found, so any matchmaking still in progress is
        // stopped.
        if (Singleton<Matchmaking>.Instance.IsMatchmaking && Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
        {
            Singleton<Matchmaking>.Instance.StopMatchmaking(false);
        }

        BaseMenuController<MainMenuController>.Instance.UpdateBackgroundTextureToCurrentLevel();

        base.Show(fromHistory);

        if (_showTipCoroutine != null)
        {
            StopCoroutine(_showTipCoroutine);
        }

        // All eight setup slots are watched, not only the playing ones, so a player who joins
        // later still refreshes the buttons and the ready check.
        for (int p = 0; p < 8; p++)
        {
            PlayerSetup pSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup((PlayerIndex)p);
            pSetup.OnLobbyStatusChanged += PSetup_OnLobbyStatusChanged;
        }

        for (int i = 0, l = characterButtons.Length; i < l; i++)
        {
            CharacterButton btn = characterButtons[i];
            // Null entries in the button array are skipped here and when unsubscribing in Hide.
            if (btn)
            {
                btn.OnSelectionChanged += CharacterButton_OnSelectionChanged;
            }
        }

        Singleton<MenuSelections>.Instance.OnTeamsChanged += OnTeamsChanged;
        Singleton<MenuSelections>.Instance.OnTeamDamageChanged += OnTeamDamageChanged;
        Singleton<MenuSelections>.Instance.OnGameModeChanged += OnGameModeChanged;
        Singleton<MenuSelections>.Instance.OnStockCountChanged += this.OnStockCountChanged;
        Singleton<MenuSelections>.Instance.OnGameTimeChanged += OnGameTimeChanged;
        SyncedGameModeSettings gameModeSettings = Singleton<MenuSelections>.Instance.GameModeSettings;

        // The handlers are called directly to build the label from the current settings. Teams,
        // team damage and time are skipped for single-player style modes, where the label is
        // hidden anyway.
        OnGameModeChanged(gameModeSettings);
        if (!PlayingSinglePlayerLocalWithoutPickingAI)
        {
            OnTeamsChanged(gameModeSettings);
            OnTeamDamageChanged(gameModeSettings);
            OnGameTimeChanged(gameModeSettings);
        }

        // The outline draws team 0 and team 1 in the configured team colors; OnTeamsChanged
        // enables it only while teams are on.
        outlineEffect.lineColor0 = EntryPoint.GLOBAL_CONFIG.uiOptions.GetTeamColor(0);
        outlineEffect.lineColor1 = EntryPoint.GLOBAL_CONFIG.uiOptions.GetTeamColor(1);

        ShowMatchOptionsInputTip(true);

        // Online only: the stage select jump and lobby taunt emojis arrive as session events.
        if (Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
        {
            Singleton<NORDEVEXMultiplayer>.Instance.OnGoToStageSelect += OpenStageSelect;
            Singleton<NORDEVEXMultiplayer>.Instance.OnReceivedLobbyTauntEmoji += OnReceivedLobbyTauntEmoji;
            if (Singleton<NORDEVEXMultiplayer>.Instance.IsServer)
            {
                // For public games the host forces fixed settings: stock mode with 3 stocks, 420
                // seconds (7 minutes), no teams and shared stock, and the match is competitive
                // only for ranked.
                if (Singleton<NORDEVEXMultiplayer>.Instance.GameType != MultiplayerGameType.PrivateLobby)
                {
                    Singleton<MenuSelections>.Instance.SetGameModeSettings(new SyncedGameModeSettings()
                    {
                        gameMode = (int)GameMode.Stock,
                        stockCount = 3,
                        gameTimeSeconds = 420,
                        teams = false,
                        sharedStock = true,
                        isCompetitive = Singleton<NORDEVEXMultiplayer>.Instance.GameType == MultiplayerGameType.RankedMatch
                    }, false);

                }
                // The host keeps slot 0 for itself; slots 1 to 7 are marked remote so local input
                // cannot drive them.
                for (int i = 1; i < 8; i++)
                {
                    PlayerSetup pSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup((PlayerIndex)i);
                    pSetup.ControlledBy = CharacterControllerType.Remote;
                }
                // Only a private lobby is opened to others from here.
                if (Singleton<NORDEVEXMultiplayer>.Instance.GameType == MultiplayerGameType.PrivateLobby)
                {
                    Singleton<NORDEVEXMultiplayer>.Instance.OpenLobby();
                }

                // Each branch records the last used device for slot 0 on entering character
                // select; a private-lobby client does so only when a joystick is assigned to the
                // main player.
                Singleton<JoystickMapper>.Instance.SetLastUsedDeviceOnEnterCharacterSelect(0);
            }
            else
            {
                if (Singleton<NORDEVEXMultiplayer>.Instance.GameType == MultiplayerGameType.PrivateLobby)
                {
                    if (Singleton<JoystickMapper>.Instance.JoystickAssignedToMainPlayer)
                    {
                        Singleton<JoystickMapper>.Instance.SetLastUsedDeviceOnEnterCharacterSelect(0);
                    }
                }
                else
                {
                    Singleton<JoystickMapper>.Instance.SetLastUsedDeviceOnEnterCharacterSelect(0);
                }

                // A client marks every slot except its own network player index as remote.
                for (int i = 0; i < 8; i++)
                {
                    if (i != Singleton<NORDEVEXMultiplayer>.Instance.PlayerIndex)
                    {
                        PlayerSetup pSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup((PlayerIndex)i);
                        pSetup.ControlledBy = CharacterControllerType.Remote;
                    }
                }
            }

            // Show player rank UI if needed.
            if (Singleton<NORDEVEXMultiplayer>.Instance.GameType == MultiplayerGameType.RankedMatch && Singleton<OnlineHelper>.Instance)
            {
                // Ranked games show the main player's rank profile seeded with their ranked elo;
                // Update keeps it refreshed.
                uiPlayerRankProfile.gameObject.SetActive(true);

                uiPlayerRankProfile.UpdateUI(Singleton<MenuSelections>.Instance.MainPlayerProgress.OnlineStats.Ranked.elo);

            }
        }
        else
        {
            Singleton<JoystickMapper>.Instance.SetLastUsedDeviceOnEnterCharacterSelect(0);
        }

        // Runs after base.Show and the tip changes so the background lands on an entry that is
        // already active.
        RefreshInputTips();
        SetupPedestals();

        Singleton<AudioManager>.Instance.PlaySoundtrack(
            EntryPoint.GLOBAL_CONFIG.uiOptions.characterSelect_Soundtracks);

        // Use ActivatePlayer to activate the first player.
        if (!fromHistory)
        {
            // Skipped when returning from history, so the players already set up are not re-added.
            StartCoroutine(ActivatePlayer());
        }

        CheckIfViewGamerCardShouldBeVisible();
        UpdateInGameStatus_EnterCharacterSelect();
    }
    /// <summary>
    /// Does nothing unless the view is visible, so a second Hide is harmless. It saves the
    /// preferences and removes every handler Show added, checking each singleton first because it
    /// may no longer be present when the view is hidden.
    /// </summary>
    public override void Hide(bool isInHistory)
    {
        if (IsVisible())
        {
            if (Singleton<MenuSelections>.Instance)
            {
                Singleton<MenuSelections>.Instance.SaveAllPrefs();
            }
            for (int i = 0, l = characterButtons.Length; i < l; i++)
            {
                CharacterButton btn = characterButtons[i];
                if (btn)
                {
                    btn.OnSelectionChanged -= CharacterButton_OnSelectionChanged;
                }
            }

            if(Singleton<MenuSelections>.Instance)
            {
                for (int p = 0; p < 8; p++)
                {
                    PlayerSetup pSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup((PlayerIndex)p);
                    pSetup.OnLobbyStatusChanged -= PSetup_OnLobbyStatusChanged;
                }
            }

            for (int i = 0; i < characterPedestals.Length; i++)
            {
                // Clears each pedestal's highlight before its change handler is removed.
                characterPedestals[i].ToggleSelection(false);

                if (BaseMenuController<MainMenuController>.Instance != null)
                {
                    BaseMenuController<MainMenuController>.Instance.characterSelectMenuView.OnPlayerSlotControllerByMainPlayerChanged -= characterPedestals[i].OnSlotSelected;
                }
                
            }

            if (Singleton<NORDEVEXMultiplayer>.Instance)
            {
                Singleton<NORDEVEXMultiplayer>.Instance.OnGoToStageSelect -= OpenStageSelect;
                Singleton<NORDEVEXMultiplayer>.Instance.OnLoadGameplay -= OpenStageSelect;
                Singleton<NORDEVEXMultiplayer>.Instance.OnReceivedLobbyTauntEmoji -= OnReceivedLobbyTauntEmoji;
            }

            // Callback is usually removed upon exiting character select using the Back action button.
            // But we must be sure we're not getting events while this page is hidden, because we may not have a valid view to return control to.
            if (Singleton<MenuSelections>.Instance)
            {
                Singleton<MenuSelections>.Instance.OnTeamsChanged -= OnTeamsChanged;
                Singleton<MenuSelections>.Instance.OnTeamDamageChanged -= OnTeamDamageChanged;
                Singleton<MenuSelections>.Instance.OnGameModeChanged -= OnGameModeChanged;
                Singleton<MenuSelections>.Instance.OnStockCountChanged -= OnStockCountChanged;
                Singleton<MenuSelections>.Instance.OnGameTimeChanged -= OnGameTimeChanged;
            }

            // base.Hide runs last, after all handlers are gone.
            base.Hide(isInHistory);
        }
    }

    /// <summary>
    /// Visibility is the view object's own active flag, not its hierarchy state.
    /// </summary>
    public override bool IsVisible()
    {
        return gameObject.activeSelf;
    }

    /// <summary>
    /// Finds the lowest slot below playerCount that is neither playing nor loading data and moves
    /// the pressing player into it; if every slot is taken, nothing happens. For example, with
    /// slots 0 and 1 playing, a press from slot 3 lands in slot 2.
    /// </summary>
    void TryToAddNewPlayerCharacter(int playerIndex)
    {
        for (int i = 0; i < Singleton<MenuSelections>.Instance.playerCount; i++)
        {
            PlayerSetup pSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(i);
            if (!pSetup.IsPlaying && !pSetup.IsLoadingData)
            {
                AddPlayer(playerIndex, i);
                return;
            }
        }
    }

    /// <summary>
    /// Moves the setup content from the slot that pressed into the chosen slot, then starts that
    /// player selecting a character, syncs the lobby online and gives the player the first free
    /// character button.
    /// </summary>
    void AddPlayer(int originalPlayerIndex, int newPlayerIndex)
    {
        if (originalPlayerIndex != newPlayerIndex)
        {
            // If the target slot is the main player's setup index, the main setup content is first
            // moved to another free slot (neither the target nor the pressing slot), so it is not
            // displaced by the switch below.
            if (newPlayerIndex == Singleton<MenuSelections>.Instance.MainPlayerSetupIndex)
            {
                for (int i = 0; i < 8; i++)
                {
                    PlayerSetup pSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(i);
                    if (i != newPlayerIndex && i != originalPlayerIndex && !pSetup.IsPlaying && !pSetup.IsLoadingData)
                    {
                        Singleton<MenuSelections>.Instance.SwitchPlayerSetupContent(i, newPlayerIndex);
                        break;
                    }
                }
            }

            Singleton<MenuSelections>.Instance.SwitchPlayerSetupContent(originalPlayerIndex, newPlayerIndex);
        }

        PlayerSetup playerSetupAux = Singleton<MenuSelections>.Instance.GetPlayerSetup(newPlayerIndex);
        // Joining always starts at SelectingCharacter; equipped items are then loaded from the
        // player's progress.
        playerSetupAux.LobbyStatus = PlayerLobbyStatus.SelectingCharacter;
        playerSetupAux.SetPlayerEquippedItemsFromProgress();
        if (Singleton<MenuSelections>.Instance.Teams)
        {
            // In team mode the team index is re-validated for the new slot.
            playerSetupAux.TeamIndex = PlayerSetup.ValidateTeamIndex(newPlayerIndex, playerSetupAux.TeamIndex);
        }
        // This sync pattern repeats through the view: the host broadcasts the whole lobby, a
        // client sends its own lobby state.
        if (Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
        {
            if (Singleton<NORDEVEXMultiplayer>.Instance.IsServer)
            {
                Singleton<NORDEVEXMultiplayer>.Instance.BroadcastLobbyState();
            }
            else
            {
                Singleton<NORDEVEXMultiplayer>.Instance.SendClientLobbyState();
            }
        }

        SelectFirstButton(newPlayerIndex);

        RefreshAllPlayerNames();

        CheckIfViewGamerCardShouldBeVisible();        
    }

    /// <summary>
    /// Per-button input handling. Confirm advances the player's lobby state: a non-playing player
    /// joins (offline only), SelectingCharacter moves to SelectingOptions or straight to ready,
    /// SelectingOptions moves to ready, and a ready player can start the match. Back steps the
    /// state back, and the other buttons navigate, open settings, add CPUs or switch the controlled
    /// slot.
    /// </summary>
    public override void HandleButtonPress(int playerIndex, MenuInputButton btn)
    {
        if (!IsVisible())
        {
            return;
        }

        // The main player can always move the pedestals
        if (playerIndex == BaseMenuView.mainPlayerIndex)
        {
            // Redirection happens only once a slot is recorded; until then the main player drives
            // their own slot.
            if (PlayerSlotControllerByMainPlayer >= 0)
            {
                playerIndex = PlayerSlotControllerByMainPlayer;
            }
        }

        PlayerSetup pSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(playerIndex);

        // For example, when the main player in slot 0 drives CPU slot 2, the index becomes 2; that
        // setup is AI-controlled, but the index matches the controlled slot, so the press goes
        // through. Any other non-player slot is ignored.
        if (pSetup.ControlledBy != CharacterControllerType.Player && playerIndex != PlayerSlotControllerByMainPlayer)
        {
            return;
        }

        switch (btn)
        {
            case MenuInputButton.Confirm:
                if (!pSetup.IsPlaying)
                {
                    // Joining by Confirm works only offline; online slots are assigned by the
                    // session.
                    if (!Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
                    {
                        // The main player joins directly; any other player's data is loaded first
                        // and the join happens in the load callback.
                        if (pSetup == Singleton<MenuSelections>.Instance.MainPlayerSetup)
                        {
                            TryToAddNewPlayerCharacter(playerIndex);
                        }
                        else
                        {
                            // Try to load data before bringing a new player in!
                            pSetup.LoadDataForPlayer(
                                (PlayerSetup loadedPSetup) =>
                                {
                                    TryToAddNewPlayerCharacter(playerIndex);
                                });
                        }
                    }
                }
                else
                {
                    if (pSetup.LobbyStatus == PlayerLobbyStatus.SelectingCharacter)
                    {
                        // A random-character player with no joystick on their input player,
                        // outside team mode, skips the options step and becomes ready at once.
                        if (pSetup.PlayerData.randomCharacter && pSetup.RewiredPlayer.controllers.joystickCount == 0 && !Singleton<MenuSelections>.Instance.Teams)
                        {
                            pSetup.LobbyStatus = PlayerLobbyStatus.CharacterSelectReady;

                            if (pSetup == Singleton<MenuSelections>.Instance.MainPlayerSetup)
                            {
                                ShowMatchOptionsInputTip(false);
                            }
                            if (pSetup.ControlledBy == CharacterControllerType.AI)
                            {
                                // After an AI slot is readied, control moves right to the next AI
                                // or main slot that is not yet ready.
                                SelectFirstSelectableSlot(playerIndex, true, true);
                            }
                        }
                        else
                        {
                            // Before letting the player get in the player select menu, make sure the pedestal is visible.
                            if (playerSlotsUIs[playerIndex].characterPedestal.IsCharacterVisible())
                            {
                                // If the pedestal character is not visible yet the state stays
                                // unchanged, though the lobby is still synced and the sound still
                                // plays.
                                pSetup.LobbyStatus = PlayerLobbyStatus.SelectingOptions;
                            }
                        }

                        if (Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
                        {
                            if (Singleton<NORDEVEXMultiplayer>.Instance.IsServer)
                            {
                                Singleton<NORDEVEXMultiplayer>.Instance.BroadcastLobbyState();
                            }
                            else
                            {
                                Singleton<NORDEVEXMultiplayer>.Instance.SendClientLobbyState();
                            }
                        }

                        Singleton<AudioManager>.Instance.PlaySound(EntryPoint.GLOBAL_CONFIG.uiOptions.buttonSelect);
                    }
                    else if (pSetup.LobbyStatus == PlayerLobbyStatus.SelectingOptions)
                    {
                        // Whether the player used a joystick is captured at the moment they ready
                        // up; AI setups always count as using one.
                        pSetup.UsingJoystick = (pSetup.ControlledBy != CharacterControllerType.AI) ? Singleton<JoystickMapper>.Instance.IsUsingJoystick(pSetup.RewiredPlayer) : true;
                        pSetup.LobbyStatus = PlayerLobbyStatus.CharacterSelectReady;


                        if (pSetup == Singleton<MenuSelections>.Instance.MainPlayerSetup)
                        {
                            ShowMatchOptionsInputTip(false);

                            // Device polling for the main player stops while they are ready; Back
                            // resumes it.
                            Singleton<JoystickMapper>.Instance.EndPollingForPlayer(pSetup.RewiredPlayer);
                        }

                        if (Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
                        {
                            if (Singleton<NORDEVEXMultiplayer>.Instance.IsServer)
                            {
                                // In party mode the host copies the party modes and round count
                                // from the current settings before broadcasting, so clients
                                // receive them with the lobby state.
                                if (Singleton<MenuSelections>.Instance.GameMode == GameMode.Party)
                                {
                                    Singleton<MenuSelections>.Instance.SetPartyModes((PartyGameMode)GameSettings.CurrentSettings.GameModeSettings.partyModes, GameSettings.CurrentSettings.GameModeSettings.partyModesRounds);
                                }

                                Singleton<NORDEVEXMultiplayer>.Instance.BroadcastLobbyState();
                            }
                            else
                            {
                                Singleton<NORDEVEXMultiplayer>.Instance.SendClientLobbyState();
                            }
                        }

                        if (pSetup.ControlledBy == CharacterControllerType.AI)
                        {
                            SelectFirstSelectableSlot(playerIndex, true, true);
                        }

                        Singleton<AudioManager>.Instance.PlaySound(EntryPoint.GLOBAL_CONFIG.uiOptions.characterSelect_PlayerReadySound);

                        // In single-player style modes there is no shared start step: once the
                        // controlled slot is ready, random skins are chosen and stage select opens
                        // at once.
                        if (PlayingSinglePlayerLocalWithoutPickingAI 
                            && Singleton<MenuSelections>.Instance.GetPlayerSetup(PlayerSlotControllerByMainPlayer).LobbyStatus == PlayerLobbyStatus.CharacterSelectReady)
                        {
                            SelectRandomCharacterSkins();
                            OpenStageSelect();
                        }
                    }
                    else
                    {
                        // Confirm by a ready player starts the match offline, but only while the
                        // ready message is shown or in practice mode; every playing AI is readied
                        // and equipped first, then random skins are chosen.
                        if (!Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
                        {
                            if (msgReady.gameObject.activeSelf || Singleton<MenuSelections>.Instance.GameMode == GameMode.Practice)
                            {
                                for (int i = 0; i < Singleton<MenuSelections>.Instance.playerCount; i++)
                                {
                                    PlayerSetup pSetupAux = Singleton<MenuSelections>.Instance.GetPlayerSetup(i);
                                    if (pSetupAux.IsPlaying && pSetupAux.ControlledBy == CharacterControllerType.AI)
                                    {
                                        pSetupAux.LobbyStatus = PlayerLobbyStatus.CharacterSelectReady;
                                        pSetupAux.SetPlayerEquippedItemsFromProgress();
                                    }
                                }

                                SelectRandomCharacterSkins();

                                OpenStageSelect();
                            }
                        }
                    }
                }
                break;
            case MenuInputButton.Start:
                break;
            // In SelectingCharacter, Back only arms readyToCancelSelection, and HandleButton then
            // leaves the lobby when the hold completes. From options or ready it returns the
            // player to SelectingCharacter, resets the joystick flag, resumes polling for the main
            // player, syncs, restores the tip and disarms cancelling.
            case MenuInputButton.Back:
                // Cancel everything after Select screen.
                switch (pSetup.LobbyStatus)
                {
                    case PlayerLobbyStatus.SelectingCharacter:
                        // Cancel everything if back is pressed.
                        pSetup.readyToCancelSelection = true;
                        break;
                    case PlayerLobbyStatus.CharacterSelectReady:
                    case PlayerLobbyStatus.SelectingOptions:
                        if (pSetup == Singleton<MenuSelections>.Instance.MainPlayerSetup)
                        {
                            Singleton<JoystickMapper>.Instance.BeginPollingForPlayer(pSetup.RewiredPlayer);
                        }
                        pSetup.ResetUsingJoystick();
                        pSetup.LobbyStatus = PlayerLobbyStatus.SelectingCharacter;
                        if (Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
                        {
                            if (Singleton<NORDEVEXMultiplayer>.Instance.IsServer)
                            {
                                Singleton<NORDEVEXMultiplayer>.Instance.BroadcastLobbyState();
                            }
                            else
                            {
                                Singleton<NORDEVEXMultiplayer>.Instance.SendClientLobbyState();
                            }
                        }

                        if (pSetup == Singleton<MenuSelections>.Instance.MainPlayerSetup)
                        {
                            ShowMatchOptionsInputTip(true);
                        }
                        pSetup.readyToCancelSelection = false;
                        break;

                    default:
                        break;
                }
                break;
            case MenuInputButton.Left:
            case MenuInputButton.Right:
            case MenuInputButton.RightAlt:
            case MenuInputButton.LeftAlt:
                // Horizontal moves reach the base navigation only for playing players who are not
                // ready, so a ready player's character stays fixed; vertical moves always pass
                // through.
                if (pSetup.IsPlaying && pSetup.LobbyStatus != PlayerLobbyStatus.CharacterSelectReady)
                {
                    base.HandleButtonPress(playerIndex, btn);
                }
                break;
            case MenuInputButton.Up:
            case MenuInputButton.UpAlt:
                base.HandleButtonPress(playerIndex, btn);
                break;
            case MenuInputButton.Down:
            case MenuInputButton.DownAlt:
                base.HandleButtonPress(playerIndex, btn);
                break;
            // The settings page opens only offline or for a private-lobby host, while the player
            // is selecting a character or options, outside single-player style modes, and only for
            // input routed to the controlled slot.
            case MenuInputButton.Toggle:
                // This is blocking anyone else other than the host (or single-player palyer) before the match starts from going to the options menu.
                if (!Singleton<NORDEVEXMultiplayer>.Instance.IsStarted ||
                    ((Singleton<NORDEVEXMultiplayer>.Instance.IsServer && (Singleton<NORDEVEXMultiplayer>.Instance.GameType == MultiplayerGameType.PrivateLobby))))
                {
                    if (pSetup.LobbyStatus == PlayerLobbyStatus.SelectingCharacter || pSetup.LobbyStatus == PlayerLobbyStatus.SelectingOptions)
                    {
                        if (!PlayingSinglePlayerLocalWithoutPickingAI)
                        {
                            if (Singleton<NORDEVEXMultiplayer>.Instance.IsAuthoritive)
                            {

                                if (playerIndex == PlayerSlotControllerByMainPlayer)
                                {
                                    BaseMenuController<MainMenuController>.Instance.OpenPage(BaseMenuController<MainMenuController>.Instance.gameModeSettingsMenuView);
                                }
                            }
                        }
                    }
                }
                break;
            case MenuInputButton.Toggle2:
                // Online, the private-lobby host opens the invite dialog; offline, the controlled
                // slot adds a CPU to the first free slot and takes control of it.
                if (Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
                {
                    if (Singleton<NORDEVEXMultiplayer>.Instance.IsServer && Singleton<NORDEVEXMultiplayer>.Instance.GameType == MultiplayerGameType.PrivateLobby)
                    {
                        // Invite friends to this room
                        MultiplayerSession.Instance.ShowInviteFriends();
                    }
                }
                else
                {
                    if (!PlayingSinglePlayerLocalWithoutPickingAI && playerIndex == PlayerSlotControllerByMainPlayer)
                    {
                        AddCpuToFirstFreeSpot(true);
                    }
                }
                break;
            // Switch buttons cycle the controlled slot among AI slots and the main player's slot,
            // offline and outside single-player style modes only.
            case MenuInputButton.SwitchRight:
                if (!Singleton<NORDEVEXMultiplayer>.Instance.IsStarted && !PlayingSinglePlayerLocalWithoutPickingAI && playerIndex == PlayerSlotControllerByMainPlayer)
                {
                    SelectFirstSelectableSlot(playerIndex, true);
                }
                break;
            case MenuInputButton.SwitchLeft:
                if (!Singleton<NORDEVEXMultiplayer>.Instance.IsStarted && !PlayingSinglePlayerLocalWithoutPickingAI && playerIndex == PlayerSlotControllerByMainPlayer)
                {
                    SelectFirstSelectableSlot(playerIndex, false);
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// With show true, the options hint is visible for an online private-lobby host, hidden for
    /// other online roles, and shown offline unless in a single-player style mode. With show false,
    /// both the hint and the gamercard tip are hidden, as happens while the main player is ready.
    /// </summary>
    void ShowMatchOptionsInputTip(bool show)
    {
        if (show)
        {
            CheckIfViewGamerCardShouldBeVisible();

            if (Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
            {

                if (Singleton<NORDEVEXMultiplayer>.Instance.IsServer)
                {
                    pressYtochangeOptionsHint.gameObject.SetActive(Singleton<NORDEVEXMultiplayer>.Instance.GameType == MultiplayerGameType.PrivateLobby);
                }
                else
                {
                    pressYtochangeOptionsHint.gameObject.SetActive(false);
                }
            }
            else
            {
                pressYtochangeOptionsHint.gameObject.SetActive(!PlayingSinglePlayerLocalWithoutPickingAI);
            }
        }
        else
        {
            inputTipViewGamercard.SetActive(false);
            pressYtochangeOptionsHint.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Player names are refreshed only offline, for every slot widget.
    /// </summary>
    void RefreshAllPlayerNames()
    {
        if (!Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
        {
            for (int i = 0; i < playerSlotsUIs.Length; i++)
            {
                playerSlotsUIs[i].RefreshPlayerName();
            }
        }
    }

    /// <summary>
    /// For each slot below playerCount that uses a random character, its color index is
    /// re-validated so random picks do not end up with an invalid color.
    /// </summary>
    void SelectRandomCharacterSkins()
    {
        for (int i = 0; i < Singleton<MenuSelections>.Instance.playerCount; i++)
        {
            PlayerSetup pSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(i);
            if (pSetup.RandomCharacter)
            {
                pSetup.ColorIndex = PlayerSetup.ValidateColorIndex(i, pSetup.ColorIndex, 1);
            }
        }
    }

    /// <summary>
    /// Walks slots from slotIndex in the given direction, wrapping at 0 and playerCount, and gives
    /// control to the first slot that is a playing AI or is the main player's index; with
    /// skipReadySlots, ready slots are passed over. For example, with playerCount 4, slotIndex 3
    /// and right, the walk checks 0, then 1, then 2.
    /// </summary>
    void SelectFirstSelectableSlot(int slotIndex, bool right, bool skipReadySlots = false)
    {
        bool found = false;
        int currentPlayerSlot = slotIndex;
        while (!found)
        {
            currentPlayerSlot = right ? currentPlayerSlot + 1 : currentPlayerSlot - 1;
            if (right)
            {
                if (currentPlayerSlot >= Singleton<MenuSelections>.Instance.playerCount)
                {
                    currentPlayerSlot = 0;
                }
            }
            else if (currentPlayerSlot < 0)
            {
                currentPlayerSlot = (Singleton<MenuSelections>.Instance.playerCount - 1);
            }

            // Reaching the start slot again means no slot qualified, so control stays as it was;
            // without this check the walk would never end when every slot is skipped.
            if (currentPlayerSlot == slotIndex)
            {
                break;
            }

            PlayerSetup pSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(currentPlayerSlot);
            if ((pSetup.IsPlaying && pSetup.ControlledBy == CharacterControllerType.AI) || currentPlayerSlot == BaseMenuView.mainPlayerIndex)
            {
                if (pSetup.LobbyStatus == PlayerLobbyStatus.CharacterSelectReady && skipReadySlots)
                {
                    continue;
                }
                found = true;
                PlayerSlotControllerByMainPlayer = currentPlayerSlot;
                // The ready messages depend on which slot is controlled, so they are re-checked
                // right after control moves.
                CheckReadyToStageSelect();
                break;
            }
        }
    }

    /// <summary>
    /// Turns the first free, not-loading slot into a CPU with a validated color. When
    /// playerManageable is true, the CPU gets the button for its random character, or the first
    /// free button if that one is missing or taken, and the main player takes control of it.
    /// </summary>
    void AddCpuToFirstFreeSpot(bool playerManageable)
    {
        for (int i = 0; i < Singleton<MenuSelections>.Instance.playerCount; i++)
        {
            PlayerSetup pSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(i);
            if (!pSetup.IsPlaying && !pSetup.IsLoadingData)
            {
                AddCPU(i);
                pSetup.ColorIndex = PlayerSetup.ValidateColorIndex(i, pSetup.ColorIndex, 1);
                if (playerManageable)
                {
                    CharacterButton btn = GetButtonByCharacter(pSetup);
                    if (!btn || btn.IsSelected)
                    {
                        // The id is cleared so the selection event writes the id of whichever
                        // button SelectFirstButton picks.
                        pSetup.CharacterId = null;
                        SelectFirstButton(i);
                    }
                    else
                    {
                        SetSelectedObject(i, btn);
                    }
                    PlayerSlotControllerByMainPlayer = i;
                }
                break;
            }

        }
    }

    /// <summary>
    /// Runs the back-button hold checks for every slot. Offline it also picks up players joining by
    /// trigger press or with a newly assigned controller, then updates the waiting-for-players
    /// message before the base update runs.
    /// </summary>
    public override void UpdateMenuView()
    {
        for (int i = 0; i < Singleton<MenuSelections>.Instance.playerCount; i++)
        {
            PlayerSetup pSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(i);
            pSetup.BackButtonPressCheck();
        }

        if (!Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
        {
            int newPlayerIndex;
            // A trigger press reports which slot pressed; a player not yet playing has their data
            // loaded and joins in the callback.
            if (LeftRightTriggerPressed(out newPlayerIndex))
            {
                PlayerSetup pSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(newPlayerIndex);
                if (!pSetup.IsPlaying)
                {
                    // Try to load data before bringing a new player in!
                    pSetup.LoadDataForPlayer(
                        (PlayerSetup loadedPSetup) =>
                        {
                            TryToAddNewPlayerCharacter(newPlayerIndex);
                        });
                }
            }

            // A negative result means no setup received a new controller.
            int playerSetupAssignedNewController = Singleton<JoystickMapper>.Instance.PoolForNewControllerCharacterSelect();
            if (playerSetupAssignedNewController >= 0)
            {
                PlayerSetup newPlayerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(playerSetupAssignedNewController);
                if (newPlayerSetup == Singleton<MenuSelections>.Instance.MainPlayerSetup)
                {
                    TryToAddNewPlayerCharacter(playerSetupAssignedNewController);
                }
                else
                {
                    // Try to load data before bringing a new player in!
                    newPlayerSetup.LoadDataForPlayer(
                        (PlayerSetup loadedPSetup) =>
                        {
                            TryToAddNewPlayerCharacter(playerSetupAssignedNewController);
                        });
                }
            }
        }

        // Offline outside single-player style modes, all eight slots are counted and the message
        // shows below two playing; online it uses the session's player count; single-player style
        // modes hide it.
        if (!Singleton<NORDEVEXMultiplayer>.Instance.IsStarted && !PlayingSinglePlayerLocalWithoutPickingAI)
        {
            int numplayer = 0;
            for (int i = 0; i < 8; i++)
            {
                PlayerSetup pSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(i);
                if (pSetup.IsPlaying)
                {
                    numplayer += 1;
                }

            }
            waitingForAtLeast2Players.SetActive(numplayer < 2 && !PlayingSinglePlayerLocalWithoutPickingAI);
        }
        else if (Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
        {
            waitingForAtLeast2Players.SetActive(Singleton<NORDEVEXMultiplayer>.Instance.PlayerCount < 2);
        }
        else
        {
            waitingForAtLeast2Players.SetActive(false);
        }

        base.UpdateMenuView();
    }

    /// <summary>
    /// Handles held buttons with the same input redirection as HandleButtonPress; here only a held
    /// Back matters, and only after Back was pressed in SelectingCharacter.
    /// </summary>
    public override void HandleButton(int playerIndex, MenuInputButton btn)
    {
        if (!IsVisible())
        {
            return;
        }

        // The main player can always move the pedestals
        if (playerIndex == BaseMenuView.mainPlayerIndex)
        {
            if (playerSlotControllerByMainPlayer >= 0)
            {
                playerIndex = playerSlotControllerByMainPlayer;
            }
        }

        PlayerSetup pSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(playerIndex);
        if (Singleton<MenuSelections>.Instance.GetPlayerSetup(playerIndex).readyToCancelSelection)
        {
            if (btn == MenuInputButton.Back && pSetup.IsPlaying)
            {
                if (pSetup.LobbyStatus == PlayerLobbyStatus.SelectingCharacter)
                {
                    // The returned value grows while Back is held; at 1 or more the player leaves
                    // the lobby.
                    float result = pSetup.BackButtonPressed();
                    if (result >= 1)
                    {
                        // Cancel.
                        bool wasCpu = pSetup.ControlledBy == CharacterControllerType.AI;
                        RemovePlayerFromLobby(playerIndex, pSetup);
                        if (wasCpu)
                        {
                            // When a CPU is removed, control moves left to the next AI or main
                            // slot.
                            SelectFirstSelectableSlot(playerIndex, false);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// A character button can be selected only while that player is in SelectingCharacter, so
    /// readied players and players picking options keep their character; other widgets pass
    /// straight through.
    /// </summary>
    public override void SetSelectedObject(int playerIdx, UISelectableWidget sel, bool ignoreTransition = false)
    {
        if (sel is CharacterButton)
        {
            PlayerSetup pSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(playerIdx);
            if (pSetup.LobbyStatus != PlayerLobbyStatus.SelectingCharacter)
            {
                return;
            }
        }

        base.SetSelectedObject(playerIdx, sel, ignoreTransition);
    }
    /// <summary>
    /// While visible, the matchmaking bar follows the matchmaking state, and the rank profile is
    /// refreshed with the ranked elo whenever the profile is shown and the stats exist.
    /// </summary>
    private void Update()
    {
        if (IsVisible())
        {
            if (matchmakingBar)
            {
                matchmakingBar.SetActive(Singleton<Matchmaking>.Instance && Singleton<Matchmaking>.Instance.IsMatchmaking);
            }

            #region PlayerRankUI
            if (Singleton<OnlineHelper>.Instance && Singleton<MenuSelections>.Instance.MainPlayerProgress != null  
                && Singleton<MenuSelections>.Instance.MainPlayerProgress.OnlineStats != null && uiPlayerRankProfile.gameObject.activeSelf)
            {
                uiPlayerRankProfile.UpdateUI(Singleton<MenuSelections>.Instance.MainPlayerProgress.OnlineStats.Ranked.elo);
            }
            #endregion
        }
    }

    /// <summary>
    /// The gamercard tip is always turned off here, and the input tips are repositioned to close
    /// the gap.
    /// </summary>
    void CheckIfViewGamerCardShouldBeVisible()
    {
        inputTipViewGamercard.SetActive(false);

        uiInputTips.Reposition();
    }

    /// <summary>
    /// Counts playing, non-AI setups across all eight slots.
    /// </summary>
    int GetPlayersWithGamercards()
    {
        int count = 0;
        for (int p = 0; p < 8; p++)
        {
            PlayerSetup pSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup((PlayerIndex)p);
            if (pSetup.IsPlaying && pSetup.ControlledBy != CharacterControllerType.AI)
            {
                count += 1;
            }
        }

        return count;
    }

    /// <summary>
    /// Counts the other setups across all eight slots, playing or not, with team 0 on one side and
    /// every other index on the other, and puts ps on the smaller side. With others at 4 on team 0
    /// and 3 elsewhere, ps gets team 1; a tie leaves its team unchanged.
    /// </summary>
    static void SetupInitialTeam(PlayerSetup ps)
    {
        int totalTeam1 = 0;
        int totalTeam2 = 0;
        int totalPlayer = 0;
        for (int i = 0; i < 8; i++)
        {
            PlayerSetup pSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(i);
            if (ps != pSetup)
            {
                totalPlayer++;
                if (pSetup.TeamIndex == 0)
                {
                    totalTeam1++;
                }
                else
                {
                    totalTeam2++;
                }
            }
        }

        if (totalPlayer == 0)
        {
            ps.TeamIndex = 0;
        }
        else if (totalTeam1 < totalTeam2)
        {
            ps.TeamIndex = 0;
        }
        else if (totalTeam1 > totalTeam2)
        {
            ps.TeamIndex = 1;
        }
    }

    /// <summary>
    /// Runs one frame after Show. Online, it moves the main setup to the session's player index,
    /// starts that player selecting, restores or picks a character button and syncs; the host may
    /// then open the invite dialog. Offline, it restores every slot's previous character, or adds
    /// the main player and an optional CPU. Finally, control defaults to the main player's slot.
    /// </summary>
    IEnumerator ActivatePlayer()
    {
        // Waiting one frame lets Show and the other views finish activating before players are
        // added.
        yield return null;

        if (Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
        {
            if (Singleton<MenuSelections>.Instance.MainPlayerSetupIndex != Singleton<NORDEVEXMultiplayer>.Instance.PlayerIndex)
            {
                Singleton<MenuSelections>.Instance.SwitchPlayerSetupContent(Singleton<MenuSelections>.Instance.MainPlayerSetupIndex,
                Singleton<NORDEVEXMultiplayer>.Instance.PlayerIndex);
            }

            PlayerSetup pSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(Singleton<NORDEVEXMultiplayer>.Instance.PlayerIndex);
            pSetup.LobbyStatus = PlayerLobbyStatus.SelectingCharacter;
            pSetup.SetPlayerEquippedItemsFromProgress();

            if (string.IsNullOrEmpty(pSetup.CharacterId))
            {
                // Stale selections held by this player index are removed before a fresh first
                // button is given.
                for (int i = 0, l = characterButtons.Length; i < l; i++)
                {
                    CharacterButton btn = characterButtons[i];
                    if (btn.IsSelectedBy(Singleton<NORDEVEXMultiplayer>.Instance.PlayerIndex))
                    {
                        RemoveSelection(Singleton<NORDEVEXMultiplayer>.Instance.PlayerIndex, btn, true);
                    }
                }
                SelectFirstButton(Singleton<NORDEVEXMultiplayer>.Instance.PlayerIndex);
            }
            else
            {
                string selectedBefore = pSetup.CharacterId;
                CharacterButton btn = GetButtonByCharacter(pSetup);
                if (btn && !btn.IsSelectedBy(Singleton<NORDEVEXMultiplayer>.Instance.PlayerIndex))
                {
                    // The id is cleared before reselecting, so the selection event writes it back
                    // from the button.
                    pSetup.CharacterId = null;
                    SetSelectedObject(Singleton<NORDEVEXMultiplayer>.Instance.PlayerIndex, btn);
                }
            }

            if (Singleton<NORDEVEXMultiplayer>.Instance.IsServer)
            {
                Singleton<NORDEVEXMultiplayer>.Instance.BroadcastLobbyState();
            }
            else
            {
                Singleton<NORDEVEXMultiplayer>.Instance.SendClientLobbyState();
            }

            if (Singleton<NORDEVEXMultiplayer>.Instance.IsServer)
            {
                // Realtime wait, so the half-second delay holds even when the time scale is
                // changed.
                yield return new WaitForSecondsRealtime(0.5f);
                // A lone host in a private lobby is offered the invite dialog, unless there is
                // play-together info or another view became active during the wait; the
                // play-together info is cleared either way.
                if (Singleton<NORDEVEXMultiplayer>.Instance.GameType == MultiplayerGameType.PrivateLobby && Singleton<NORDEVEXMultiplayer>.Instance.PlayerCount == 1)
                {
                    if (Singleton<OnlineHelper>.Instance.PlayTogetherInfo == null)
                    {
                        if (GameModeHandler.ActiveMenuController.GetActiveView() == this)
                        {
                            MultiplayerSession.Instance.ShowInviteFriends();
                        }
                    }
                }
                Singleton<OnlineHelper>.Instance.ClearPlayTogehterInfo();
            }
            
        }
        else
        {
            bool foundPreviousCharacter = false;
            for (int p = 0; p < 8; p++)
            {
                PlayerSetup pSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup((PlayerIndex)p);
                if (!string.IsNullOrEmpty(pSetup.CharacterId))
                {
                    string selectedBefore = pSetup.CharacterId;
                    CharacterButton btn = GetButtonByCharacter(pSetup);
                    if (btn && !btn.IsSelectedBy(p))
                    {
                        pSetup.CharacterId = null;
                        SetSelectedObject(p, btn);
                    }
                    // Any slot with a stored character counts, so returning players keep their
                    // picks and no new player is auto-added.
                    foundPreviousCharacter = true;
                }
            }

            if (!foundPreviousCharacter)
            {
                TryToAddNewPlayerCharacter(BaseMenuView.mainPlayerIndex);

                if (Singleton<MenuSelections>.Instance.autoAddAI)
                {
                    // The auto-add flag is consumed once; the CPU is player-manageable except in
                    // one game mode value, and control then starts at slot 0.
                    AddCpuToFirstFreeSpot(Singleton<MenuSelections>.Instance.GameModeSettings.gameMode != 3);
                    PlayerSlotControllerByMainPlayer = 0;
                    Singleton<MenuSelections>.Instance.autoAddAI = false;
                }
            }
        }

        // Guarantees a controlled slot once activation finishes, falling back to the main player's
        // index.
        if (PlayerSlotControllerByMainPlayer == -1)
        {
            PlayerSlotControllerByMainPlayer = (int)BaseMenuView.mainPlayerIndex;
        }
    }

    /// <summary>
    /// Configures the slot as a CPU with the current CPU difficulty, a random unlocked character
    /// and a random color variation, starting in SelectingCharacter. If the slot holds the main
    /// player's setup, that content is first moved to the next higher slot that is not playing and
    /// has a negative local platform id.
    /// </summary>
    void AddCPU(int pSetupIndex)
    {
        PlayerSetup pSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(pSetupIndex);
        if (pSetup == Singleton<MenuSelections>.Instance.MainPlayerSetup)
        {
            //Move cpu to next empty spot.
            for (int i = pSetupIndex + 1; i < 8; i++)
            {
                PlayerSetup pSetup2 = Singleton<MenuSelections>.Instance.GetPlayerSetup(i);
                if (!pSetup2.IsPlaying && pSetup2.LocalPlatformUId < 0)
                {
                    Singleton<MenuSelections>.Instance.SwitchPlayerSetupContent(pSetupIndex, i);
                    break;
                }
            }
        }

        pSetup.ControlledBy = CharacterControllerType.AI;
        pSetup.CpuDifficulty = GameSettings.CurrentSettings.GameplaySettings.cpuDifficulty;
        pSetup.CharacterId = GetRandomCharacter();
        pSetup.SetRandomColorVariation();

        pSetup.stickUpJump = false; //Don't want cpu to stickup.

        pSetup.LobbyStatus = PlayerLobbyStatus.SelectingCharacter;
        pSetup.SetPlayerEquippedItemsFromProgress();
    }
    /// <summary>
    /// Collects every non-placeholder character unlocked in the main player's progress and picks
    /// one uniformly, since the integer Random.Range excludes its upper bound; at least one such
    /// character must exist for the pick to have an index.
    /// </summary>
    string GetRandomCharacter()
    {
        // check if character is unlocked
        List<string> charIds = new List<string>();
        for (int i = 0, l = StoreManager.STORE.characters.Length; i < l; i++)
        {
            HeroInfo ch = StoreManager.STORE.characters[i];
            if (!ch.placeholder && Singleton<StoreManager>.Instance.IsItemUnlocked(Singleton<MenuSelections>.Instance.MainPlayerProgress, ch))
            {
                charIds.Add(ch.CharacterId);
            }
        }

        return charIds[Random.Range(0, charIds.Count)];
    }

    /// <summary>
    /// Defers the ready check by one frame through a coroutine; lobby status changes and removals
    /// use this path.
    /// </summary>
    void CheckReadyToStageSelectDelayed()
    {
        StartCoroutine(CheckReadyToStageSelectDelayedCR());
    }
    IEnumerator CheckReadyToStageSelectDelayedCR()
    {
        //Delay updating the labels since the countdown to cound-out is not displayed if it is too quick.
        yield return null;
        CheckReadyToStageSelect();
    }
    /// <summary>
    /// Online, it shows waitingToStart while everyone is ready, and the host then opens stage
    /// select and tells clients to follow. Offline, it shows the add-CPUs hint for a lone ready
    /// player and the ready message once everyone is ready and either the controlled slot is ready
    /// or more than one human is playing.
    /// </summary>
    void CheckReadyToStageSelect()
    {
        bool readyToStart = Singleton<MenuSelections>.Instance.GetAllPlayersCharacterReady();
        if (Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
        {
            if (waitingToStart)
            {
                waitingToStart.SetActive(readyToStart);
            }

            if (readyToStart && Singleton<NORDEVEXMultiplayer>.Instance.IsServer)
            {
                OpenStageSelect();
                Singleton<NORDEVEXMultiplayer>.Instance.BroadcastGoToStageSelect();
            }
        }
        else
        {
            int activePlayerCount = Singleton<MenuSelections>.Instance.GetActivePlayerCount();
            if (!PlayingSinglePlayerLocalWithoutPickingAI)
            {
                int rdyPlayers = Singleton<MenuSelections>.Instance.GetReadyPlayerCount();
                msgAddCPUs.gameObject.SetActive(rdyPlayers == 1 && activePlayerCount == 1 && !PlayingSinglePlayerLocalWithoutPickingAI);
            }
            else
            {
                msgAddCPUs.gameObject.SetActive(false);
            }

            // Falls back to the main player's index when no controlled slot is recorded yet.
            int id = PlayerSlotControllerByMainPlayer >= 0 ? PlayerSlotControllerByMainPlayer : (int)BaseMenuView.mainPlayerIndex;
            PlayerSetup mPSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(id);

            int humanPlayers = Singleton<MenuSelections>.Instance.GetHumanPlayerCount();

            // msgReady is what allows Confirm from a ready player to start an offline match.
            msgReady.gameObject.SetActive(readyToStart && (mPSetup.LobbyStatus == PlayerLobbyStatus.CharacterSelectReady || humanPlayers > 1));
        }
    }

    /// <summary>
    /// Gives the player the first non-null button no one has selected, and returns it; it returns
    /// null when every button is taken.
    /// </summary>
    CharacterButton SelectFirstButton(int playerIndex)
    {
        for (int i = 0, l = characterButtons.Length; i < l; i++)
        {
            CharacterButton btn = characterButtons[i];
            if (btn && !btn.IsSelected)
            {
                SetSelectedObject(playerIndex, btn);
                return btn;
            }
        }
        return null;
    }

    /// <summary>
    /// Random-character players map to the RANDOM button; others map to the button whose id matches
    /// their hero. It returns null when none matches.
    /// </summary>
    CharacterButton GetButtonByCharacter(PlayerSetup playerSetup)
    {
        for (int i = 0, l = characterButtons.Length; i < l; i++)
        {
            CharacterButton btn = characterButtons[i];
            if (btn)
            {
                if ((btn.characterID == playerSetup.Hero.characterID && !playerSetup.PlayerData.randomCharacter) 
                    || (btn.characterID == CharacterID.RANDOM && playerSetup.PlayerData.randomCharacter))
                {
                    return btn;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Resets the setup (soft for the main player's, full for others), drops its button selections
    /// and back-hold counter, and schedules a ready check. Online, leaving stops the session.
    /// Offline, it releases the input when others remain and reassigns the main player if needed;
    /// with no humans left, it returns to the main menu.
    /// </summary>
    void RemovePlayerFromLobby(int playerIndex, PlayerSetup pSetup)
    {
        if (pSetup != Singleton<MenuSelections>.Instance.MainPlayerSetup)
        {
            pSetup.Reset();
        }
        else
        {
            pSetup.SoftReset();
        }

        for (int i = 0, l = characterButtons.Length; i < l; i++)
        {
            CharacterButton btn = characterButtons[i];
            if (btn.IsSelectedBy(playerIndex))
            {
                RemoveSelection(playerIndex, btn, false);
            }
        }

        pSetup.ResetBackCounter();

        CheckReadyToStageSelectDelayed();

        if (Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
        {
            Singleton<NORDEVEXMultiplayer>.Instance.Stop(SessionFinishReason.LeftLobby, true);
        }
        else
        {
            if (Singleton<MenuSelections>.Instance.AreHumanPlayersActive())
            {
                // The main player keeps their input when multi-account support is on; every other
                // removed player loses theirs.
                if (!Singleton<MenuSelections>.Instance.MultiAccountSupport || pSetup != Singleton<MenuSelections>.Instance.MainPlayerSetup)
                {
                    Singleton<JoystickMapper>.Instance.RemoveInputFromPlayer(pSetup.RewiredPlayer);
                }

                // When the main player leaves, the first remaining playing human becomes the main
                // player and takes control of their own slot.
                if (playerIndex == BaseMenuView.mainPlayerIndex)
                {
                    for (int i = 0; i < 8; i++)
                    {
                        PlayerSetup aux = Singleton<MenuSelections>.Instance.GetPlayerSetup(i);
                        if (aux.IsPlaying && aux.ControlledBy != CharacterControllerType.AI)
                        {
                            BaseMenuView.mainPlayerIndex = i;
                            PlayerSlotControllerByMainPlayer = i;
                            break;
                        }
                    }
                }
            }
            else
            {
                // The arcade and single-player session flags are cleared before going back to the
                // main menu, so the next entry does not start in those modes.
                ArcadeModeManager.PlayingArcadeModeInThisSession = false;
                Singleton<SinglePlayerManager>.Instance.IsPlayingSinglePlayerThisSession = false;

                // We're alone, back to the main menu.
                EntryPoint.Instance.LoadMainMenu(false, null, false);
            }
        }

        RefreshAllPlayerNames();

        CheckIfViewGamerCardShouldBeVisible();        
    }

    /// <summary>
    /// Marks the session as in stage select and closes the lobby on the host, then routes to the
    /// arcade towers page, starts a single-player match, or opens stage select, and finally updates
    /// the presence status.
    /// </summary>
    void OpenStageSelect()
    {
        if (Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
        {
            Singleton<NORDEVEXMultiplayer>.Instance.SetGameState(MultiplayerGameState.StageSelect);
        }

        if (Singleton<NORDEVEXMultiplayer>.Instance.IsStarted && Singleton<NORDEVEXMultiplayer>.Instance.IsServer)
        {
            Singleton<NORDEVEXMultiplayer>.Instance.CloseLobby();
        }

        if (ArcadeModeManager.PlayingArcadeModeInThisSession)
        {
            BaseMenuController<MainMenuController>.Instance.OpenPage(BaseMenuController<MainMenuController>.Instance.localMenuView.arcadeTowersSelectView);
        }
        else if (Singleton<SinglePlayerManager>.Instance.IsPlayingSinglePlayerThisSession)
        {
            Singleton<SinglePlayerManager>.Instance.StartNewMatch();
        }
        else
        {
            BaseMenuController<MainMenuController>.Instance.OpenPage(BaseMenuController<MainMenuController>.Instance.stageSelectMenuView);
        }

        UpdateInGameStatus_EnterStageSelect();
    }


    /// <summary>
    /// Maps the session type to the in-game status online; offline it covers practice and the three
    /// arcade towers, and other offline modes leave the status as it was.
    /// </summary>
    void UpdateInGameStatus_EnterCharacterSelect()
    {
        if (Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
        {
            switch(Singleton<NORDEVEXMultiplayer>.Instance.GameType)
            {
                case MultiplayerGameType.QuickMatch:
                    Singleton<OnlineHelper>.Instance.InGameStatus = InGameStatus.PlayingOnline;
                    break;
                case MultiplayerGameType.RankedMatch:
                    Singleton<OnlineHelper>.Instance.InGameStatus = InGameStatus.PlayingRanked;
                    break;
                case MultiplayerGameType.PrivateLobby:
                    Singleton<OnlineHelper>.Instance.InGameStatus = InGameStatus.Lobby;
                    break;
            }
        }
        else
        {
            if (Singleton<MenuSelections>.Instance.GameModeSettings.gameMode == (int)GameMode.Practice)
            {
                Singleton<OnlineHelper>.Instance.InGameStatus = InGameStatus.PlayingPractice;
            }
            else if (ArcadeModeManager.PlayingArcadeModeInThisSession)
            {
                switch(ProgressionData.ArcadeModeTower)
                {
                    case ArcadeModeManager.Tower.EASY:
                        Singleton<OnlineHelper>.Instance.InGameStatus = InGameStatus.PlayingArcadeEasy;
                        break;

                    case ArcadeModeManager.Tower.HARD:
                        Singleton<OnlineHelper>.Instance.InGameStatus = InGameStatus.PlayingArcadeHard;
                        break;

                    case ArcadeModeManager.Tower.MEDIUM:
                        Singleton<OnlineHelper>.Instance.InGameStatus = InGameStatus.PlayingArcadeMedium;
                        break;


                }
            }
        }
    }

    /// <summary>
    /// An online private lobby switches to PlayingOnline; other online types keep their status.
    /// Offline outside arcade, humans with a character are counted: two humans and one CPU give 2,
    /// which reports couch play, while one human reports playing against AI.
    /// </summary>
    void UpdateInGameStatus_EnterStageSelect()
    {
        if (Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
        {
            if (Singleton<NORDEVEXMultiplayer>.Instance.GameType == MultiplayerGameType.PrivateLobby)
            {
                Singleton<OnlineHelper>.Instance.InGameStatus = InGameStatus.PlayingOnline;
            }
        }
        else if (!ArcadeModeManager.PlayingArcadeModeInThisSession)
        {
            int cP = 0;
            for (int i = 0; i < 8; i++)
            {
                PlayerSetup pSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(i);
                if (pSetup != null && pSetup.PlayerData != null && !string.IsNullOrEmpty(pSetup.CharacterId))
                {
                    cP += 1;
                    if (pSetup.ControlledBy == CharacterControllerType.AI)
                    {
                        cP -= 1;
                    }
                }

            }

            if (cP > 1)
            {
                Singleton<OnlineHelper>.Instance.InGameStatus = InGameStatus.PlayingCouch;
            }
            else
            {
                Singleton<OnlineHelper>.Instance.InGameStatus = InGameStatus.PlayingAI;
            }
        }
    }



    void Instance_OnControllerDisconnected(int rewiredPlayerId)
    {
    }
    /// <summary>
    /// Any slot's status change refreshes every button's selection display, schedules the ready
    /// check for the next frame and hides the gamercard tip.
    /// </summary>
    void PSetup_OnLobbyStatusChanged(PlayerLobbyStatus oldLobbyStatus, PlayerLobbyStatus newLobbyStatus)
    {
        for (int j = 0, k = characterButtons.Length; j < k; j++)
        {
            CharacterButton btn = characterButtons[j];
            btn.UpdateSelections();
        }

        CheckReadyToStageSelectDelayed();
        CheckIfViewGamerCardShouldBeVisible();
    }

    /// <summary>
    /// Returns the position of the equipped color among the hero's color variations, or 0 when
    /// nothing is equipped or no variation matches.
    /// </summary>
    int GetEquippedColorIndex(PlayerProgressInfo progress, string characterID)
    {
        CharacterColorInfo colorInfo = Singleton<StoreManager>.Instance.GetEquippedColor(progress, characterID, true);
        if (colorInfo != null)
        {
            HeroInfo heroInfo = HeroInfo.GetHeroInfoByStringID(characterID);
            for (int i = 0; i < heroInfo.colorVariations.Length; i++)
            {
                if (heroInfo.colorVariations[i] == colorInfo)
                {
                    return i;
                }
            }
        }
        return 0;
    }

    /// <summary>
    /// When a player selects a button, the button writes the player's character: RANDOM gives a
    /// random unlocked character and color, while a concrete hero sets its id and, on a real change
    /// with no color chosen yet, clears the gear and takes the equipped color. When a player still
    /// selecting deselects a button, their character and player data are cleared.
    /// </summary>
    void CharacterButton_OnSelectionChanged(UISelectableWidget btn, OnPlayerSelectArgs args)
    {
        CharacterButton fake = btn as CharacterButton;
        if (fake)
        {
            PlayerSetup pSetupSelected = Singleton<MenuSelections>.Instance.GetPlayerSetup(args.playerIndex);

            if (args.selected)
            {
                if (fake.characterID == CharacterID.RANDOM)
                {
                    pSetupSelected.RandomCharacter = true;
                    pSetupSelected.CharacterId = GetRandomCharacter();
                    pSetupSelected.SetRandomColorVariation();
                }
                else
                {
                    pSetupSelected.RandomCharacter = false;

                    string selectedBefore = pSetupSelected.CharacterId;
                    pSetupSelected.CharacterId = fake.characterID.ToString();
                    // A ColorIndex of -1 means no color was chosen yet, so a player who already
                    // chose a color keeps it when switching heroes.
                    if (pSetupSelected.CharacterId != null && fake.characterID.ToString() != selectedBefore && pSetupSelected.ColorIndex == -1)
                    {
                        pSetupSelected.GearId = -1;
                        // Match colors with equipped colors.
                        pSetupSelected.ColorIndex = GetEquippedColorIndex(pSetupSelected.PlayerProgress, fake.characterID.ToString());
                    }
                }

                // Any chosen color is re-validated for this slot, passing whether a session is
                // running.
                if (pSetupSelected.ColorIndex > -1)
                {
                    pSetupSelected.ColorIndex = PlayerSetup.ValidateColorIndex(args.playerIndex, pSetupSelected.ColorIndex, 1, Singleton<NORDEVEXMultiplayer>.Instance.IsStarted, true);
                }
            }
            else if (pSetupSelected.LobbyStatus == PlayerLobbyStatus.SelectingCharacter)
            {
                pSetupSelected.CharacterId = null;
                pSetupSelected.ResetPlayerData();
            }
        }
    }
    /// <summary>
    /// Integer division drops leftover seconds: 420 seconds gives "(7 MINUTES)" and 450 seconds
    /// also gives 7, with the word localized.
    /// </summary>
    void OnGameTimeChanged(SyncedGameModeSettings gameModeSettings)
    {
        gameModeTimer = "(" + (gameModeSettings.gameTimeSeconds / 60) + " " + Localization.Get("MINUTES") + ")";
        RefreshGameModeSettingsString(gameModeSettings);
    }

    void OnStockCountChanged(SyncedGameModeSettings gameModeSettings)
    {
    }

    /// <summary>
    /// In arcade or single-player sessions the label is hidden; otherwise the name is two localized
    /// pieces joined, the "GAME_MODE_" text followed by the entry for the upper-cased enum name,
    /// such as STOCK.
    /// </summary>
    void OnGameModeChanged(SyncedGameModeSettings gameModeSettings)
    {
        GameMode newGameMode = (GameMode)gameModeSettings.gameMode;

        if (ArcadeModeManager.PlayingArcadeModeInThisSession || Singleton<SinglePlayerManager>.Instance.IsPlayingSinglePlayerThisSession)
        {
            labelGameMode.gameObject.SetActive(false);
        }
        else
        {
            gameMode = Localization.Get("GAME_MODE_") + Localization.Get(newGameMode.ToString().ToUpper());
            RefreshGameModeSettingsString(gameModeSettings);
        }
    }

    /// <summary>
    /// Builds the label as the teams fragment, then the team damage fragment when teams are on,
    /// then the mode name, then the timer for Timed and TimedStock only, each joined by the
    /// separator. The label is hidden when the mode name is empty, in party mode or in
    /// single-player style modes.
    /// </summary>
    void RefreshGameModeSettingsString(SyncedGameModeSettings gameModeSettings)
    {
        GameMode newGameMode = (GameMode)gameModeSettings.gameMode;

        string gameModeTxt = string.Empty;
        if (gameMode != string.Empty && newGameMode != GameMode.Party  && !PlayingSinglePlayerLocalWithoutPickingAI)
        {
            gameModeTxt = gameModeTeamsEnabled + gameModeSettingsSpace;
            if (gameModeSettings.teams)
            {
                gameModeTxt += gameModeTeamDamage + gameModeSettingsSpace;
            }

            gameModeTxt += gameMode;

            if (gameModeTimer != string.Empty)
            {
                if (newGameMode == GameMode.Timed || newGameMode == GameMode.TimedStock)
                {
                    gameModeTxt += gameModeSettingsSpace + gameModeTimer;
                }
            }

            labelGameMode.gameObject.SetActive(true);
            labelGameMode.text = gameModeTxt;
        }
        else
        {
            labelGameMode.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Rebuilds the team damage fragment; it appears only while teams are enabled.
    /// </summary>
    void OnTeamDamageChanged(SyncedGameModeSettings gameModeSettings)
    {
        gameModeTeamDamage = Localization.Get("TEAM_DAMAGE_") + (gameModeSettings.teamDamage ? Localization.Get("ON") : Localization.Get("OFF"));
        RefreshGameModeSettingsString(gameModeSettings);
    }

    /// <summary>
    /// In arcade the team outline is disabled and the fragment left untouched. Otherwise the teams
    /// fragment and the outline follow the setting, and when teams turn on, every playing slot's
    /// team index is re-validated.
    /// </summary>
    void OnTeamsChanged(SyncedGameModeSettings gameModeSettings)
    {
        if (ArcadeModeManager.PlayingArcadeModeInThisSession)
        {
            outlineEffect.enabled = false;
        }
        else
        {
            gameModeTeamsEnabled = Localization.Get("TEAMS_") + (gameModeSettings.teams ? Localization.Get("ON") : Localization.Get("OFF"));
            outlineEffect.enabled = gameModeSettings.teams;

            if (gameModeSettings.teams)
            {
                // Start from the last player to the first, this way the 
                // first player face the player how triggered this change.
                for (int i = 7; i >= 0; i--)
                {
                    PlayerSetup playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(i);
                    if (playerSetup.IsPlaying)
                    {
                        playerSetup.TeamIndex = PlayerSetup.ValidateTeamIndex(i, playerSetup.TeamIndex);
                    }
                }
            }
        }
        RefreshGameModeSettingsString(gameModeSettings);
    }

    // Multiplayer events
    public static void OnReceivedLobbyTauntEmoji(int playerIndex, StoreTauntEmoji.EmojiPosition emojiPosition)
    {
        if (playerIndex == Singleton<NORDEVEXMultiplayer>.Instance.PlayerIndex)
        {
            Debug.LogError("Received lobby taunt emoji from self!");
            return;
        }

        PlayerSetup pSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(playerIndex);
        StoreTauntEmoji emojiToSpawn = pSetup.GetEquippedTauntEmoji(emojiPosition);

        if (emojiToSpawn && BaseMenuController<MainMenuController>.Instance != null)
        {
            CharacterPedestal pedestal = BaseMenuController<MainMenuController>.Instance.characterSelectMenuView.characterPedestals[playerIndex];
            if (pedestal)
            {
                pedestal.SpawnEmoji(emojiToSpawn, false);
            }
        }
    }

    static System.Action<int, StoreTauntEmoji.EmojiPosition> spawnEmoji_Head;
    static System.Action<int, StoreTauntEmoji.EmojiPosition> spawnEmoji_Body;
   
}
