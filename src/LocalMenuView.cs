/*
 * Drives the local play menu: each button handler sets up the shared MenuSelections singleton and
 * game mode settings, then opens character select or loads gameplay directly. The quick match,
 * practice, arcade and single player handlers first go through AskForTutorialOrStart. That method
 * may offer the basic tutorial and then calls the real start method as its callback. The tutorial
 * button goes through StopMatchmakingOrStart instead. Arcade and single player runs can be saved
 * between sessions, so their start paths check saved progress and open a resume dialog rather than
 * always starting fresh. CheckForArcadeModeProgress picks which arcade page to open while an
 * arcade run is active in this session.
 */
using UnityEngine;

public class LocalMenuView : MainMenuBaseView
{
    public ArcadeTowersMenuView arcadeTowersSelectView;
    /// <summary>
    /// Opened by CheckForArcadeModeProgress when an arcade run continues with no win and no loss
    /// pending.
    /// </summary>
    public ArcadeTowersInProgressMenuView arcadeTowersInProgress;
    public DialogArcadeModeContinue dialogArcadeModeContinue;
    public DialogArcadeModeInProgress dialogArcadeModeInProgress;
    public DialogArcadeModeWinScreen dialogArcadeModeWinScreen;
    public SinglePlayerModeInProgress dialogSinglePlayerContinue;

    public GameObject singlePlayerButton;

    public override void Show(bool fromHistory)
    {
        // The object is activated before base.Show so the base view's setup, including any tip
        // coroutine it starts, runs on an active GameObject; Unity cannot start coroutines on
        // inactive objects.
        base.gameObject.SetActive(true);
        base.Show(fromHistory);

        // Visibility of the single player entry follows a debug flag and is re-applied on every
        // Show.
        singlePlayerButton.SetActive(GameplayController.DEBUG.showSinglePlayerModes);
    }

    public override bool IsVisible()
    {
        return base.gameObject.activeSelf;
    }

    public void CheckForArcadeModeProgress()
    {
        // Does nothing unless PlayingArcadeModeInThisSession is set, which StartNewArcadeMode
        // does.
        if (ArcadeModeManager.PlayingArcadeModeInThisSession)
        {
            int arcadeModeMatchIndex = ProgressionData.ArcadeModeCurrentMatchIndex;
            ArcadeModeManager.Tower currentTower = ProgressionData.ArcadeModeTower;

            // The opponent limit is looked up by the Tower enum's integer value. When the match
            // index reaches it (for example index 5 against a limit of 5), the run is over: the
            // win screen opens and the run's stats are reset before returning.
            if (arcadeModeMatchIndex >= ArcadeModeManager.MAX_OPPONENTS_PER_TOWER[(int)currentTower])
            {
                GameModeHandler.ActiveMenuController.OpenPage(dialogArcadeModeWinScreen);
                ArcadeModeManager.ResetArcadeModeStatsAfterWinningTheWholeThingOrSelectingNoOnContinueScreen();
                return;
            }

            // A loss in the last match takes priority over the normal in-progress page and opens
            // the continue dialog instead.
            if (ProgressionData.ArcadeModeDiedLastMatch)
            {
                GameModeHandler.ActiveMenuController.OpenDialogWindow(dialogArcadeModeContinue);
                return;
            }

            GameModeHandler.ActiveMenuController.OpenPage(arcadeTowersInProgress);
        }
    }

    public void ButtonCouchPlay_OnButtonClick()
    {
        // Couch play uses four player slots before character select.
        Singleton<MenuSelections>.Instance.playerCount = 4;
        BaseMenuController<MainMenuController>.Instance.OpenPage(BaseMenuController<MainMenuController>.Instance.characterSelectMenuView);
    }

    public void ButtonQuickMatchVersusAI_OnButtonClick()
    {
        AskForTutorialOrStart(StartQuickMatchVSAI);        
    }

    /// <summary>
    /// onCancel is the action that starts the chosen mode. It runs at once with null when the basic
    /// tutorial achievement has any progress or the player skipped before. Otherwise it runs only
    /// after the player picks Skip in the tutorial prompt. Picking Yes starts the beginner tutorial
    /// and never calls onCancel.
    /// </summary>
    public void AskForTutorialOrStart(System.Action<ConfirmModalDialog> onCancel)
    {
        if (Singleton<MenuSelections>.Instance.MainPlayerSetup.platformData.GetAchievementProgress("ACH_COMPLETE_BASIC_TUTORIAL") == 0 && !ProgressionData.TutorialWantedToSkip)
        {
            GameModeHandler.ActiveMenuController.ShowConfirmDialog(Localization.Get("GO_THROUGH_THE_BASIC_TUTORIAL"),
                 OnTutorialBeginnerPicked,
                 (ConfirmModalDialog o) =>
                 {
                     // A non-null dialog means the prompt is showing, so the menu steps back from
                     // it before the start action opens its own page.
                     if (o != null)
                     {
                            BaseMenuController<MainMenuController>.Instance.PreviousView();
                     }
                     onCancel.InvokeSafe(o);
                     // Remembered so later mode starts skip the prompt and call the start action
                     // straight away.
                     ProgressionData.TutorialWantedToSkip = true;
                 }, Localization.Get("YES"), Localization.Get("SKIP"), false);
        } else
        {
            onCancel.InvokeSafe(null);
        }
    }

    /// <summary>
    /// Same callback shape as AskForTutorialOrStart. With no active matchmaking, the callback runs
    /// at once with null. Otherwise it runs only after the player confirms stopping matchmaking; no
    /// cancel callback is passed.
    /// </summary>
    public void StopMatchmakingOrStart(System.Action<ConfirmModalDialog> onConfirmStopMatchmaking)
    {
        if (Singleton<Matchmaking>.Instance.IsMatchmaking)
        {
            GameModeHandler.ActiveMenuController.ShowConfirmDialog(Localization.Get("CURRENT_MATCHMAKING_WILL_BE_STOPPED"), (ConfirmModalDialog o) =>
            {
                BaseMenuController<MainMenuController>.Instance.PreviousView(); //hide confirm dialog
                    
                    //stop matchmaking
                    Singleton<Matchmaking>.Instance.StopMatchmaking();

                    //callback - continue if you wanted to play something
                    onConfirmStopMatchmaking.InvokeSafe(o);
            }, null, Localization.Get("OK"), Localization.Get("CANCEL"), false);
        } else
        {
            onConfirmStopMatchmaking.InvokeSafe(null);
        }
    }

    void StartQuickMatchVSAI(ConfirmModalDialog obj)
    {
        SyncedGameModeSettings currentSettings = Singleton<MenuSelections>.Instance.GameModeSettings;
        // Modes 0, 1 and 2 are kept as chosen. Any other mode is replaced by mode 2 with 3 stocks
        // and 420 seconds (7 × 60). Teams are turned off in every case.
        if (currentSettings.gameMode != 2 && currentSettings.gameMode != 1 && currentSettings.gameMode != 0)
        {
            currentSettings.gameMode = 2;
            currentSettings.stockCount = 3;
            currentSettings.gameTimeSeconds = 7 * 60;
        }
        currentSettings.teams = false;
        Singleton<MenuSelections>.Instance.SetGameModeSettings(currentSettings, true);


        // Same four-slot count as couch play, but with autoAddAI set.
        Singleton<MenuSelections>.Instance.playerCount = 4;
        Singleton<MenuSelections>.Instance.autoAddAI = true;
        BaseMenuController<MainMenuController>.Instance.OpenPage(BaseMenuController<MainMenuController>.Instance.characterSelectMenuView);
    }

    public void ButtonPractice_OnButtonClick()
    {
        AskForTutorialOrStart(StartPractice);
    }

    private void StartPractice(ConfirmModalDialog obj)
    {
        Singleton<MenuSelections>.Instance.GameMode = GameMode.Practice;
        // Practice uses two slots with autoAddAI on and teams off.
        Singleton<MenuSelections>.Instance.playerCount = 2;
        Singleton<MenuSelections>.Instance.Teams = false;
        Singleton<MenuSelections>.Instance.autoAddAI = true;
        BaseMenuController<MainMenuController>.Instance.OpenPage(BaseMenuController<MainMenuController>.Instance.characterSelectMenuView);

    }

    public void ButtonTutorial_OnButtonClick()
    {
        // The tutorial loads gameplay directly, so an active matchmaking search is first offered
        // to be stopped.
        StopMatchmakingOrStart(TryToStartTutorial);
    }

    private void TryToStartTutorial(ConfirmModalDialog o)
    {
        // Once the basic tutorial achievement has any progress, the player chooses beginner or
        // advanced. With zero progress, the beginner tutorial starts with no prompt.
        if (Singleton<MenuSelections>.Instance.MainPlayerSetup.platformData.GetAchievementProgress("ACH_COMPLETE_BASIC_TUTORIAL") != 0)
        {
            //ask if you want beginner or advanced
            GameModeHandler.ActiveMenuController.ShowConfirmDialog(Localization.Get("SELECT_TUTORIAL_LEVEL"),
               OnTutorialBeginnerPicked,
               OnTutorialAdvancedPicked, Localization.Get("BEGINNER"),
               Localization.Get("ADVANCED"));
        } else
        {
            StartBeginnerTutorial();
        }
    }

    public void StartPinataBreaker()
    {
        // Each direct-start method records the main player's Rewired device as the last used one,
        // sets up MenuSelections for its mode, then loads gameplay without passing through
        // character select.
        Singleton<JoystickMapper>.Instance.SetLastUsedDeviceOnEnterCharacterSelect(Singleton<MenuSelections>.Instance.GetPlayerSetup(mainPlayerIndex).RewiredPlayerId);
        Singleton<MenuSelections>.Instance.InitializePinataBreaker();
        EntryPoint.Instance.LoadGamePlay();
    }

    public void StartBeginnerTutorial()
    {
        Singleton<JoystickMapper>.Instance.SetLastUsedDeviceOnEnterCharacterSelect(Singleton<MenuSelections>.Instance.GetPlayerSetup(mainPlayerIndex).RewiredPlayerId);
        // false selects the beginner tutorial; StartAdvancedTutorial passes true.
        Singleton<MenuSelections>.Instance.InitializeTutorial(false);
        EntryPoint.Instance.LoadGamePlay();
    }

    public void StartAdvancedTutorial()
    {
        Singleton<JoystickMapper>.Instance.SetLastUsedDeviceOnEnterCharacterSelect(Singleton<MenuSelections>.Instance.GetPlayerSetup(mainPlayerIndex).RewiredPlayerId);
        Singleton<MenuSelections>.Instance.InitializeTutorial(true);
        EntryPoint.Instance.LoadGamePlay();
    }

    public void OnTutorialBeginnerPicked(ConfirmModalDialog obj)
    {
        StartBeginnerTutorial();
    }

    private void OnTutorialAdvancedPicked(ConfirmModalDialog obj)
    {
        StartAdvancedTutorial();
    }

    public void ButtonArcade_OnButtonClick()
    {
        AskForTutorialOrStart(TryToStartArcadeMode);
    }

    public void ButtonSinglePlayer_OnButtonClick()
    {
        AskForTutorialOrStart(TryToStartSinglePlayer);
    }

    void TryToStartArcadeMode(ConfirmModalDialog obj)
    {  
        bool arcadeInProgress = ArcadeModeManager.ArcadeModeInProgressBetweenMultipleGameSessions();
        // A saved run counts as resumable only if its match index is not 0 and the saved character
        // is still unlocked for the main player. Otherwise a new run starts without asking.
        if (arcadeInProgress && (ProgressionData.ArcadeModeCurrentMatchIndex == 0 || !Singleton<StoreManager>.Instance.IsItemUnlocked(Singleton<MenuSelections>.Instance.MainPlayerProgress, HeroInfo.GetHeroInfoByID(ProgressionData.ArcadeModePlayerCharacterID))))
        {
            //none of the fights have been played yet (they were just selected), ask if the user wants to start a new run anyway
            //or if the character they chose is deleted in server then they should not continue either
            arcadeInProgress = false;
        }
        if (arcadeInProgress)
        {
            GameModeHandler.ActiveMenuController.OpenDialogWindow(dialogArcadeModeInProgress);
        } else
        {
            StartNewArcadeMode();
        }

    }

    public void StartNewArcadeMode()
    {
        // Arcade uses one slot, and the session flag read by CheckForArcadeModeProgress is set
        // before character select.
        Singleton<MenuSelections>.Instance.playerCount = 1;
        ArcadeModeManager.PlayingArcadeModeInThisSession = true;
        SyncedGameModeSettings settings = Singleton<MenuSelections>.Instance.GameModeSettings;
        // Fixed arcade rules overwrite whatever the player last chose: non-competitive, mode 2, 3
        // stocks, 420 seconds, and no teams or team damage.
        settings.isCompetitive = false;
        settings.gameTimeSeconds = 7 * 60;
        settings.stockCount = 3;
        settings.teams = false;
        settings.teamDamage = false;
        settings.gameMode = 2;
        Singleton<MenuSelections>.Instance.SetGameModeSettings(settings, true);
        BaseMenuController<MainMenuController>.Instance.OpenPage(BaseMenuController<MainMenuController>.Instance.characterSelectMenuView);
    }

    public void StartSinglePlayerMode()
    {
        // Also reached from the single player resume dialog's Start New button after progress is
        // reset. Mode 13 is set alongside GameMode.SinglePlayer, and stock and time are left as
        // they were.
        Singleton<SinglePlayerManager>.Instance.IsPlayingSinglePlayerThisSession = true;
        Singleton<MenuSelections>.Instance.playerCount = 1;
        Singleton<MenuSelections>.Instance.GameMode = GameMode.SinglePlayer;
        SyncedGameModeSettings settings = Singleton<MenuSelections>.Instance.GameModeSettings;
        settings.isCompetitive = false;
        settings.teams = false;
        settings.teamDamage = false;
        settings.gameMode = 13;
        Singleton<MenuSelections>.Instance.SetGameModeSettings(settings, true);
        BaseMenuController<MainMenuController>.Instance.OpenPage(BaseMenuController<MainMenuController>.Instance.characterSelectMenuView);
    }

    void TryToStartSinglePlayer(ConfirmModalDialog obj)
    {
        // A saved single player run opens the resume dialog, which offers to continue it or start
        // over.
        bool singlePlayerModeInProgress = Singleton<SinglePlayerManager>.Instance.IsSinglePlayerInProgress();
        if(singlePlayerModeInProgress)
        {
            GameModeHandler.ActiveMenuController.OpenDialogWindow(dialogSinglePlayerContinue);
        }
        else
        {
            StartSinglePlayerMode();
        }
    }

    public void ButtonSurvival_OnButtonClick()
    {
        Singleton<MenuSelections>.Instance.GameMode = GameMode.Practice;
        Singleton<MenuSelections>.Instance.playerCount = 2;

        BaseMenuController<MainMenuController>.Instance.OpenPage(BaseMenuController<MainMenuController>.Instance.characterSelectMenuView);

    }
}
