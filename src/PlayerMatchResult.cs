/*
 * Drives one player's post-match result card as a small state machine. The constructor stores the
 * player's match data and picks the input source, using the main player's Rewired player while a
 * replay is playing. Initialize then works out who controls the card, fills the UIMatchResult,
 * sets up the pedestal and starts the fly-in. An outside caller polls DoUpdate, and each Confirm
 * press moves the card forward: Placement, then Ranking (ranked online only), Rewards, Score and
 * Ready, or Placement, Score and Ready in Party mode. The events tell listeners about each step,
 * and the Show* methods are public so other code can set every card to the same view.
 */
using UnityEngine;

public class PlayerMatchResult {

    public enum MatchResultPlayerState {
        FlyingIn,
        ShowingPlacement,
        ShowingRanking,
        ShowingRewards,
        ShowingScore,
        Ready,
        NewOpponent,
        Rematch,
    }

    /// <summary>
    /// Written only through SwitchState and FlyIn. Input handlers branch on it, so a state set from
    /// outside changes what the next Confirm press does.
    /// </summary>
    public MatchResultPlayerState ResultState { get; private set; }

    public MathResultPedestal pedestal;
    public UIMatchResult uiMatchResult;

    public event System.Action<PlayerMatchResult> OnReady;
    public event System.Action<PlayerMatchResult> OnShowScore;
    public event System.Action<PlayerMatchResult> OnShowPlacement;
    public event System.Action<PlayerMatchResult> OnShowReward;
    public event System.Action<PlayerMatchResult> OnShowRanking;
    public event System.Action<PlayerMatchResult> OnReadyToShowRematchButtons;

    public bool ControlledByLocalPlayer { get; private set; }
    public bool ControlledByMainPlayer { get; private set; }
    public bool StartPressed { get; private set; }

    public bool SlideInComplete { get; private set; }

    /// <summary>
    /// The fields below are copies of the constructor arguments and are kept for the whole life of
    /// the card.
    /// </summary>
    PlayerIndex playerIndex;
    string characterName;
    string displayName;
    HeroInfo heroInfo;
    int placement;
    int playersCount;
    PlayerStatistics playerStats;
    Rewired.Player rewiredPlayer;
    Color pedestalColor;
    string cpuLevel;

    bool OnlineGameNotPrivate { get { return GameplayController.Instance.IsMultiplayerGame && !(Singleton<NORDEVEXMultiplayer>.Instance.GameType == MultiplayerGameType.PrivateLobby); } }
    /// <summary>
    /// True only in a multiplayer RankedMatch. This adds the Ranking step between Placement and
    /// Rewards.
    /// </summary>
    bool OnlineRanked { get { return GameplayController.Instance.IsMultiplayerGame && Singleton<NORDEVEXMultiplayer>.Instance.GameType == MultiplayerGameType.RankedMatch; } }
    /// <summary>
    /// A replay exists and is not being recorded, which means it is being played back.
    /// </summary>
    bool ViewingReplay { get { return GameplayController.Instance.MatchReplay != null && !GameplayController.Instance.MatchReplay.IsRecording; } }
    PlayerSetup pSetup;

    public PlayerMatchResult(MathResultPedestal cPedestal, UIMatchResult uiMatchResult, PlayerIndex pIndex, string cName, string cpuLevel, string dName, HeroInfo hInfo, Color color, int placement, int playersCount, PlayerStatistics pStatistics, Rewired.Player rPlayer = null) {
        this.pedestal = cPedestal;
        this.uiMatchResult = uiMatchResult;
        this.characterName = cName;
        this.cpuLevel = cpuLevel;
        this.displayName = dName;
        this.heroInfo = hInfo;
        this.pedestalColor = color;
        this.placement = placement;
        this.playersCount = playersCount;
        this.playerStats = pStatistics;
        // During playback the result cards take input from the main player's controller instead of
        // the one passed in.
        if (ViewingReplay) {
            rewiredPlayer = Singleton<MenuSelections>.Instance.MainPlayerSetup.RewiredPlayer;
        } else {
            rewiredPlayer = rPlayer;
        }
        this.playerIndex = pIndex;
        // Initialize reads pedestal, uiMatchResult and the stored fields, so every assignment
        // above must come before this call.
        pSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(pIndex);
        Initialize();
    }

    void Initialize() {
        // UiMatchResult_OnSlideinFinished sets this back to true.
        SlideInComplete = false;
        // -Slide in score UI
        SwitchState(MatchResultPlayerState.FlyingIn);

        // -Check online or offline / and player controller
        if (Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
            ControlledByLocalPlayer = PlayerSetup.IsLocalPlayer((int)playerIndex); // incluye controllers de CPUs 
        else if (ViewingReplay) {
            // During replay playback, every card is treated as local so the viewer can step
            // through it.
            ControlledByLocalPlayer = true;
        } else {
            var player = Singleton<MenuSelections>.Instance.GetPlayerSetup(playerIndex);
            // Offline, only human-controlled setups count as local, so CPU cards ignore input.
            ControlledByLocalPlayer = player.ControlledBy == CharacterControllerType.Player; // no pisa CPUs
        }

        ControlledByMainPlayer = BaseMenuView.mainPlayerIndex == (int)playerIndex;

        pedestal.gameObject.SetActive(true);
        // -Fill UI information
        uiMatchResult.gameObject.SetActive(true);
        // InitResults also stores the placement that the fly-in later uses to work out the card's
        // final height.
        uiMatchResult.InitResults(Singleton<MenuSelections>.Instance.GetPlayerSetup(playerIndex), displayName, characterName, cpuLevel, placement, playersCount, playerStats, playerIndex);
        // Subscribed after InitResults and before FlyIn starts the slide coroutine, so the finish
        // signal cannot be missed. The handler removes itself after the first call.
        uiMatchResult.OnSlideinFinished += UiMatchResult_OnSlideinFinished;

        // -Setup pedestal
         pedestal.Initialize();
         pedestal.SetPedestalColor(pedestalColor);
        // -Show skin
         pedestal.ShowCharacter();

        // -Fly in pedestal
        FlyIn();
    }

    /// <summary>
    /// Resets the card to its entry look by hiding every info panel and un-readying the pedestal.
    /// It then starts the pedestal and UI animations, which both take placement and player count
    /// into account.
    /// </summary>
    private void FlyIn() {
        ResultState = MatchResultPlayerState.FlyingIn;
        uiMatchResult.HideRewards();
        uiMatchResult.HideScore();
        uiMatchResult.HideRanking();
        uiMatchResult.HidePlacement();
        pedestal.SetCharacterReady(false);
        pedestal.FlyIn(placement, playersCount);
        uiMatchResult.FlyIn();
    }

    /// <summary>
    /// Scales raiseSpeed by the ratio of the pedestal's vertical span to the UI's vertical span.
    /// For example, a pedestal drop of 4, a UI drop of 200 and a raiseSpeed of 2 give 4*2/200 =
    /// 0.04. Equal UI heights make the divisor zero.
    /// </summary>
    float GetPedestalSpeed(Vector3 uipos1, Vector3 uiposLast, float raiseSpeed, Vector3 pedpos1, Vector3 pedPosLast) {
        return (pedpos1.y - pedPosLast.y) * raiseSpeed / (uipos1.y - uiposLast.y);
    }

    /// <summary>
    /// UIMatchResult raises its finish event only for the first-place card. So this runs once per
    /// results screen and asks the win screen to show placement for every player.
    /// </summary>
    private void UiMatchResult_OnSlideinFinished() {
        SlideInComplete = true;
        uiMatchResult.OnSlideinFinished -= UiMatchResult_OnSlideinFinished;
        UIManager.Instance.uiWinScreen.ShowPlacementForAllPlayers();
    }

    /// <summary>
    /// Only records the state. NewOpponent and Rematch also write the localized status text into
    /// the card. The other states have no side effects here, and the Show* methods do their own UI
    /// work.
    /// </summary>
    public void SwitchState(MatchResultPlayerState newState) {
        ResultState = newState;
        switch (newState) {
            case MatchResultPlayerState.FlyingIn:
                break;
            case MatchResultPlayerState.ShowingPlacement:
                break;
            case MatchResultPlayerState.ShowingRewards:
                break;
            case MatchResultPlayerState.ShowingScore:
                break;
            case MatchResultPlayerState.Ready:
                break;
            case MatchResultPlayerState.NewOpponent:
                uiMatchResult.ShowRematchNewOpponentStatus(Localization.Get("NEW_OPPONENT"));
                break;
            case MatchResultPlayerState.Rematch:
                uiMatchResult.ShowRematchNewOpponentStatus(Localization.Get("REMATCH"));
                break;
            default:
                break;
        }
    }

    public void DoUpdate() {
        // No input is taken while the accept-match dialog is open.
        if (GameModeHandler.ActiveMenuController.acceptMatchDialog.IsVisible()) return;
        // Remote cards, and cards with no Rewired player, ignore input.
        if (rewiredPlayer != null && this.ControlledByLocalPlayer) {
            if (rewiredPlayer.GetButtonDown("Confirm")) {
                if (Singleton<MenuSelections>.Instance.GameMode == GameMode.Party) {
                    HandleInputConfirmParty();
                } else {
                    HandleInputConfirm();
                }
            }
            // CONFIRM PLAYERS READY
            if (UIManager.Instance.uiWinScreen.ReadyCardFound) {
                if (rewiredPlayer.GetButtonDown("Start")) { // Start is to Confirm Rematch/New Opponent
                    StartPressed = true;
                }
            }
        }
    }

    /// <summary>
    /// Steps through the views backward. From Rewards it goes to Ranking (ranked) or Score, but
    /// only after the rewards animation has finished. Score goes back to Rewards, and Ranking goes
    /// to Score. It does nothing during replay playback.
    /// </summary>
    void HandleInputSwitchLeft() {
        if (ViewingReplay == false) {
            if (ResultState == MatchResultPlayerState.ShowingRewards) {
                if (uiMatchResult.uiRewards.FinishedAnimation) {
                    if (OnlineRanked) {
                        ShowRanking();
                        EventHandlerExtensions.InvokeSafe(OnShowRanking, this);
                    } else {
                        EventHandlerExtensions.InvokeSafe(OnShowScore, this);
                        ShowScore();
                    }
                    EventHandlerExtensions.InvokeSafe(OnReadyToShowRematchButtons, this);
                }
            } else if (ResultState == MatchResultPlayerState.ShowingScore) {
                EventHandlerExtensions.InvokeSafe(OnShowPlacement, this);
                ShowRewards();
            } else if (ResultState == MatchResultPlayerState.ShowingRanking) {
                ShowScore();
                EventHandlerExtensions.InvokeSafe(OnShowScore, this);
            }            
        }
    }

    /// <summary>
    /// Steps through the views forward: Ranking to Rewards, Rewards to Score once the animation has
    /// finished, and Score to Ranking (ranked) or back to Rewards. It does nothing during replay
    /// playback.
    /// </summary>
    void HandleInputSwitchRight() {
        if (ViewingReplay == false) {
            if (ResultState == MatchResultPlayerState.ShowingRanking) {
                EventHandlerExtensions.InvokeSafe(OnShowPlacement, this);
                ShowRewards();
            } else if (ResultState == MatchResultPlayerState.ShowingRewards) {
                if (uiMatchResult.uiRewards.FinishedAnimation) {
                    ShowScore();
                    EventHandlerExtensions.InvokeSafe(OnShowScore, this);
                    EventHandlerExtensions.InvokeSafe(OnReadyToShowRematchButtons, this);
                }
            } else if (ResultState == MatchResultPlayerState.ShowingScore) {
                if (OnlineRanked) {
                    ShowRanking();
                    EventHandlerExtensions.InvokeSafe(OnShowRanking, this);
                } else {
                    EventHandlerExtensions.InvokeSafe(OnShowPlacement, this);
                    ShowRewards();
                }
            }
        }
    }

    internal void ShowPlayerNameAndRematchStatus() {
        // Passing false means the UI neither snaps to its final height nor activates the placement
        // panel.
        uiMatchResult.ShowPlacement(false);
    }
    /// <summary>
    /// Party-mode Confirm. Party has no Ranking or Rewards step, so those states and
    /// NewOpponent/Rematch ignore the press.
    /// </summary>
    void HandleInputConfirmParty() {
        switch (ResultState) {
            case MatchResultPlayerState.FlyingIn:
                // Only snaps the slide to its end position. ResultState stays FlyingIn until
                // ShowPlacement() is called.
                uiMatchResult.ShowPlacement();
                break;
            case MatchResultPlayerState.ShowingPlacement:
                // On the final results screen, Placement goes straight to Ready and skips Score.
                if(UIManager.Instance.uiWinScreen.ShowingFinalResults) {
                    ShowReady();
                    EventHandlerExtensions.InvokeSafe(OnReady, this);
                } else {
                    ShowScore();
                    EventHandlerExtensions.InvokeSafe(OnShowScore, this);
                }
                break;
            case MatchResultPlayerState.ShowingRanking:
                break;
            case MatchResultPlayerState.ShowingRewards:
                break;
            case MatchResultPlayerState.ShowingScore:
            case MatchResultPlayerState.Ready:
                // Score and Ready share this case. The guard makes a second press in Ready do
                // nothing, so OnReady is raised only once.
                if (ResultState != MatchResultPlayerState.Ready) {
                    this.ShowReady();
                    EventHandlerExtensions.InvokeSafe(OnReady, this);
                }
                break;
            case MatchResultPlayerState.NewOpponent:
                break;
            case MatchResultPlayerState.Rematch:
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Confirm for the other game modes. It moves forward through Placement, Ranking, Rewards and
    /// Score. States not listed, such as Ready, ignore the press.
    /// </summary>
    void HandleInputConfirm() {
        switch (ResultState) {
            case MatchResultPlayerState.FlyingIn:
                uiMatchResult.ShowPlacement();
                break;
            case MatchResultPlayerState.ShowingPlacement:
                // Replay playback skips Ranking and Rewards and goes straight to Score.
                if (this.ViewingReplay) {
                    ShowScore();
                    EventHandlerExtensions.InvokeSafe(OnShowScore, this);
                } else {
                    if (OnlineRanked) {
                        ShowRanking();
                        EventHandlerExtensions.InvokeSafe(OnShowRanking, this);
                    } else {
                        ShowRewards();
                    }
                }
                break;
            case MatchResultPlayerState.ShowingRanking:
                ShowRewards();
                break;
            case MatchResultPlayerState.ShowingRewards:
                // The first press during the rewards animation skips it to the final stats. The
                // next press moves on to Score.
                if (!uiMatchResult.uiRewards.FinishedAnimation) {
                    uiMatchResult.uiRewards.SkipToShowFinalStats();
                } else {
                    ShowScore();
                    EventHandlerExtensions.InvokeSafe(OnShowScore, this);
                }
                break;
            case MatchResultPlayerState.ShowingScore:
                // In public online matches, Confirm on Score does not mark the player ready. It
                // only lets listeners show the rematch buttons.
                if (!UIManager.Instance.uiWinScreen.IsOnlineMatchNotPrivateLobby()) {
                    EventHandlerExtensions.InvokeSafe(OnReady, this);
                    ShowReady();
                }
                EventHandlerExtensions.InvokeSafe(OnReadyToShowRematchButtons, this);
                break;
        }
    }

    /// <summary>
    /// Hides every info panel. ButtonReadyPress then snaps the card to its final height and plays
    /// the click sound, and the pedestal shows the character as ready.
    /// </summary>
    public void ShowReady() {
        SwitchState(MatchResultPlayerState.Ready);
        uiMatchResult.HideScore();
        uiMatchResult.HidePlacement();
        uiMatchResult.HideRewards();
        uiMatchResult.ButtonReadyPress();
        uiMatchResult.HideRanking();
        pedestal.SetCharacterReady(true);
    }

    public void ShowRanking() {
        SwitchState(MatchResultPlayerState.ShowingRanking);
        uiMatchResult.HideScore();
        uiMatchResult.HidePlacement();
        uiMatchResult.HideRewards();
        // Local players see the animated rank-change profile, and others see the static rank
        // profile.
        uiMatchResult.ShowRanking(ControlledByLocalPlayer);
    }

    public void ShowRewards() {
        SwitchState(MatchResultPlayerState.ShowingRewards);
        uiMatchResult.HideScore();
        uiMatchResult.HidePlacement();
        uiMatchResult.HideRanking();
        uiMatchResult.ShowRewards();
        // Raised only after the rewards UI is shown, so listeners see the panel already active.
        EventHandlerExtensions.InvokeSafe(OnShowReward, this);
    }

    public void ShowScore() {
        SwitchState(MatchResultPlayerState.ShowingScore);
        uiMatchResult.HideRewards();
        uiMatchResult.HidePlacement();
        uiMatchResult.HideRanking();
        uiMatchResult.ShowScore();
    }

    public void ShowPlacement() {
        SwitchState(MatchResultPlayerState.ShowingPlacement);
        uiMatchResult.HideRewards();
        uiMatchResult.HideScore();
        uiMatchResult.HideRanking();
        uiMatchResult.ShowPlacement();
    }
}
