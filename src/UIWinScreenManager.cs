/*
 * Runs the post-match results screen. Show hides the gameplay scene, builds one PlayerMatchResult
 * per character controller into a four-slot array indexed by player index, subscribes to each
 * card's events and starts coroutines that watch for cards becoming ready. Card events such as
 * show score, placement, ranking and ready are passed on to the other cards, with different rules
 * for multiplayer and local games. Online games outside a private lobby also open a 40-second
 * rematch window driven by server and client gameplay state, while party mode counts down ten
 * seconds and then moves to the next round, a final-results pass or the main menu. The
 * scene-loading exit paths go through ExitWinScreen, which stops the watcher coroutines and the
 * wait timer and detaches handlers before loading.
 */
using BeldeTec.Core;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class UIWinScreenManager : BaseMenuView
{
    /// <summary>
    /// Pedestals are picked by a controller's position in CharacterControllers, not by its player
    /// index; InitPlayerMatchResults and the taunt-emoji handler both rely on that ordering.
    /// </summary>
    public MathResultPedestal[] playerPedestals;
    public UIMatchResult[] uiMatchResults;
    /// <summary>
    /// Spacer objects switched on by SpaceOutPedestals when room is needed for the rematch buttons.
    /// </summary>
    public GameObject[] onlineRematchGridGaps;
    public UIGrid gridUIMatchResults;
    public GameObject characters3dRoot;
    /// <summary>
    /// With no one blurred only this camera is active and it renders all four player layers; with
    /// blur it renders only the blurred players' layers, through the Blur effect below.
    /// </summary>
    public Camera camera3DcharactersRewardedPlayer;
    /// <summary>
    /// Active only while some player is blurred; it renders the player layers that are not blurred.
    /// </summary>
    public Camera camera3DcharactersOtherPlayers;
    public Blur blurOnCameraRewardedPlayer;
    public GameObject backgroundRoot;
    public UILabel labelTitle;
    public UITexture backgroundTexture;
    public UISelectableWidget buttonRematch;
    public UISelectableWidget buttonNewOpponent;
    public UILabel labelWaitForRematch;
    public GameObject waitingForOtherPlayerToRematch;
    public UILabel labelNextMatchTimer;
    /// <summary>
    /// Set by AllCardsReady once any card reaches the Ready state, and reset when
    /// WaitForAllPedestalsReadyOrStart starts.
    /// </summary>
    public bool ReadyCardFound { get { return readyCardFound; } }
    public Texture2D finalResultsBackground;
    public GameObject finalResultsLightsConfetti;
    /// <summary>
    /// Set by ExitWinScreen the first time party mode runs out of rounds, so the next party exit
    /// goes to the main menu instead of showing final results again.
    /// </summary>
    public bool ShowingFinalResults { get { return _showingFinalResults; } }

    [Header("Input Tips")]
    public UITable inputTips;
    public GameObject inputTipSkip;
    public GameObject inputTipViewGamercard;

    /// <summary>
    /// Indexed by (int)PlayerIndex, so the slots of absent players stay null and every loop over it
    /// skips null entries.
    /// </summary>
    private PlayerMatchResult[] matchResults = new PlayerMatchResult[4];
    /// <summary>
    /// Players whose layers are rendered blurred. Add does not check for duplicates, so a player
    /// blurred twice stays in the list after one unblur call.
    /// </summary>
    private List<PlayerIndex> playersBlurred = new List<PlayerIndex>();
    /// <summary>
    /// Holds whichever countdown is running: WaitForOpponent for online rematch or
    /// WaitForExitWinscreen for party mode.
    /// </summary>
    private Coroutine _waitTimer;
    private bool readyCardFound;
    private bool _showingFinalResults = false;
    /// <summary>
    /// Handle to the running WaitForAllPedestalsReadyOrStart, kept so that starting a new one can
    /// stop the old one first.
    /// </summary>
    private Coroutine _waitForPlayersOrSkipCoroutine;
    /// <summary>
    /// Visibility follows this GameObject's own active flag, which Show and Hide switch.
    /// </summary>
    public override bool IsVisible()
    {
        return gameObject.activeSelf;
    }

    /// <summary>
    /// Updates the blurred set and then rebuilds both camera masks from the whole list, so the
    /// order of calls for different players does not matter.
    /// </summary>
    public void BlurPlayer(PlayerIndex playerIndex, bool value)
    {
        if (value)
            playersBlurred.Add(playerIndex);
        else
            if (playersBlurred.Contains(playerIndex))
                playersBlurred.Remove(playerIndex);

        UpdateCameras3DViewCharacters(playersBlurred.Count > 0);
    }

    /// <summary>
    /// Layers are named after PlayerIndex values. Example: with playersBlurred = [Player2], the
    /// rewarded-player camera renders only the Player2 layer with blur on, and the other camera
    /// renders Player1, Player3 and Player4 without it.
    /// </summary>
    public void UpdateCameras3DViewCharacters(bool blurOnSomePlayers)
    {
        if (blurOnSomePlayers)
        {
            camera3DcharactersRewardedPlayer.gameObject.SetActive(true);
            camera3DcharactersOtherPlayers.gameObject.SetActive(true);
            blurOnCameraRewardedPlayer.enabled = true;

            var blurPlayersNames = new string[playersBlurred.Count];

            for (var i = 0; i < playersBlurred.Count; i++)
                blurPlayersNames[i] = playersBlurred[i].ToString();

            // Cleared before OR-ing so that layers of players no longer blurred drop out of the
            // mask.
            camera3DcharactersRewardedPlayer.cullingMask = 0;
            camera3DcharactersRewardedPlayer.cullingMask |= LayerMask.GetMask(blurPlayersNames);

            camera3DcharactersOtherPlayers.cullingMask = LayerMask.GetMask(PlayerIndex.Player1.ToString(), PlayerIndex.Player2.ToString(),
                                                                          PlayerIndex.Player3.ToString(), PlayerIndex.Player4.ToString());
            // Starts from all four player layers and clears the blurred ones, so the two cameras
            // never render the same player.
            camera3DcharactersOtherPlayers.cullingMask &= ~LayerMask.GetMask(blurPlayersNames);
        }
        else
        {
            camera3DcharactersRewardedPlayer.gameObject.SetActive(true);

            camera3DcharactersOtherPlayers.gameObject.SetActive(false);
            blurOnCameraRewardedPlayer.enabled = false;

            camera3DcharactersRewardedPlayer.cullingMask = 0;
            camera3DcharactersRewardedPlayer.cullingMask |= LayerMask.GetMask(PlayerIndex.Player1.ToString(), PlayerIndex.Player2.ToString(), PlayerIndex.Player3.ToString(), PlayerIndex.Player4.ToString()); 
        }
    }

    /// <summary>
    /// Toggle2 is swallowed on this screen; every other button goes to the base menu handling.
    /// </summary>
    public override void HandleButtonPress(int playerIndex, MenuInputButton btn)
    {
        switch (btn)
        {
            case MenuInputButton.Toggle2:
                break;
            default:
                base.HandleButtonPress(playerIndex, btn);
                break;
        }

    }

    public override void Show(bool fromHistory)
    {
        base.Show(fromHistory);
        // The order below matters: gameplay is hidden and the pedestals reset before
        // InitPlayerMatchResults fills the cards and the watcher coroutines begin reading them.
        EnableAltNaviationIfNoTaunts();

        CleanupGameplay();

        gameObject.SetActive(true);

        if (labelTitle)
        {
            labelTitle.text = Localization.Get("MATCH_RESULTS");
        }

        if (labelWaitForRematch)
        {
            labelWaitForRematch.gameObject.SetActive(false);
        }

        if (backgroundTexture)
        {
            // The stage's menu background replaces the texture only when a current level with such
            // a background exists; otherwise the previous texture stays.
            var stage = Singleton<MenuSelections>.Instance.CurrentLevel;
            if (stage != null && stage.menuBackground)
            {
                backgroundTexture.mainTexture = stage.menuBackground;
            }
        }

        characters3dRoot.SetActive(true);
        // The screen always opens with no one blurred, so one camera renders every player.
        UpdateCameras3DViewCharacters(false);

        backgroundRoot.SetActive(true);

        for (int i = 0, imax = playerPedestals.Length; i < imax; i++)
        {
            playerPedestals[i].gameObject.SetActive(false);
        }

        buttonRematch.gameObject.SetActive(false);
        buttonNewOpponent.gameObject.SetActive(false);

        inputTipSkip.SetActive(false);
        inputTipViewGamercard.SetActive(false);

        // Room for the rematch buttons is made for online non-private matches and for any game
        // with exactly two characters.
        var needsToMakeRoomForRematchButtons = IsOnlineMatchNotPrivateLobby() || GameplayController.Instance.CharacterControllers.Count == 2;
        SpaceOutPedestals(needsToMakeRoomForRematchButtons);
        // Input tips follow the controller type of the player setup in slot 0.
        var controllerType = Singleton<MenuSelections>.Instance.GetPlayerSetup(0).RewiredControllerType;
        uiInputTips.RefreshTipsControllerTypes(controllerType);

        if (Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
        {
            // Taunt emojis are only received while a session runs; Hide removes this handler.
            Singleton<NORDEVEXMultiplayer>.Instance.OnReceivedLobbyTauntEmoji += OnReceivedWinscreenTauntEmoji;
        }

        InitPlayerMatchResults();

        // Party mode gets a fixed ten-second auto-exit; other modes wait for cards, plus the
        // rematch window when online.
        if (Singleton<MenuSelections>.Instance.GameMode == GameMode.Party)
            ShowAllPlayerUIsParty();
        else
            ShowAllPlayersUIs();

        // Grid and tip table are repositioned one frame later, after the activations made in this
        // frame.
        StartCoroutine(RepositionGridDelayed());
    }

    /// <summary>
    /// Shows the placement view on every filled card.
    /// </summary>
    public void ShowPlacementForAllPlayers()
    {
        for (int i = 0; i < matchResults.Length; ++i)
        {
            if (matchResults[i] != null)
            {
                matchResults[i].ShowPlacement();
            }
        }
    }

    /// <summary>
    /// Builds cards in controller order but stores each one at its player index. Example: with
    /// controllers Player1 and Player3, the second controller uses playerPedestals[1] and
    /// uiMatchResults[1] but lands in matchResults[2]. ShowFinalResults calls this again after
    /// placements are recomputed, which replaces the cards in those slots.
    /// </summary>
    private void InitPlayerMatchResults()
    {
        var charactersCount = GameplayController.Instance.CharacterControllers.Count;

        for (var i = 0; i < charactersCount; ++i)
        {
            var cc = GameplayController.Instance.CharacterControllers[i];

            var characterName = Localization.Get(cc.Player.PlayerSetup.Hero.displayName);
            string aiDifficulty = null;

            if (cc.Player.PlayerSetup.ControlledBy == CharacterControllerType.AI)
            {
                var aiCC = cc as AIController;
                // aiDifficulty is null here, and interpolating null adds nothing, so
                // difficultyLevel 0 gives the localized "CPU" text followed by " 1".
                aiDifficulty = $"{aiDifficulty}{Localization.Get("CPU")} {((int)aiCC.Difficulty.difficultyLevel + 1)}";
            }
            var uiMatchResult = playerPedestals[i];
            uiMatchResult.player = cc.Player.index;

            var playerSetup = cc.Player.PlayerSetup;
            // Team games colour cards by team index; other games colour them by player index.
            var playerColor = Singleton<MenuSelections>.Instance.Teams ? EntryPoint.GLOBAL_CONFIG.uiOptions.GetTeamColor(playerSetup.TeamIndex) : EntryPoint.GLOBAL_CONFIG.uiOptions.GetPlayerColor((int) cc.Player.index);

            var playerMatchResult = new PlayerMatchResult(uiMatchResult, uiMatchResults[i], cc.Player.index, characterName, aiDifficulty, cc.Player.PlayerSetup.PlayerName, cc.Player.PlayerSetup.Hero, playerColor, cc.statistics.playerStats.placement, GameplayController.Instance.CharacterControllers.Count, cc.statistics, (cc.Input as PlayerInput)?.RewiredPlayer);

            matchResults[(int)cc.Player.index] = playerMatchResult;
        }

        // Handlers are attached only after every card exists, since each handler walks the whole
        // array.
        for (int i = 0, imax = matchResults.Length; i < imax; ++i)
        {
            if (matchResults[i] != null)
            {
                matchResults[i].OnShowScore += UIWinScreenManager_OnShowScorePressed;
                matchResults[i].OnReady += UIWinScreenManager_OnReadyPressed;
                matchResults[i].OnShowPlacement += UIWinScreenManager_OnShowPlacement;
                matchResults[i].OnShowRanking += UIWinScreenManager_OnShowRanking;
                matchResults[i].OnReadyToShowRematchButtons += UIWinScreenManager_OnShowRematchButtons;
            }
        }
    }

    /// <summary>
    /// Waits one frame, then lets the result grid and the tip table lay out their children again.
    /// </summary>
    private IEnumerator RepositionGridDelayed()
    {
        yield return null;
        gridUIMatchResults.Reposition();
        inputTips.Reposition();
    }

    /// <summary>
    /// Only online non-private matches get rematch buttons. If the session has already stopped,
    /// Rematch is shown greyed out, remote cards switch to NewOpponent and focus goes to New
    /// Opponent; otherwise focus starts on Rematch.
    /// </summary>
    private void UIWinScreenManager_OnShowRematchButtons(PlayerMatchResult obj)
    {
        if (IsOnlineMatchNotPrivateLobby())
        {
            uiInputTips.gameObject.SetActive(false);
            buttonNewOpponent.gameObject.SetActive(true);
            buttonRematch.gameObject.SetActive(true);
            if (!Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
                buttonRematch.SetEnabled(false, true, false);

            for (int i = 0; i < matchResults.Length; ++i)
            {
                if (matchResults[i] != null && !matchResults[i].ControlledByLocalPlayer)
                {
                    if (!Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
                    {
                        matchResults[i].SwitchState(PlayerMatchResult.MatchResultPlayerState.NewOpponent);
                    }
                }
            }

            var selectedButton = buttonRematch.IsEnabled ? buttonRematch : buttonNewOpponent;

            SetSelectedObject(mainPlayerIndex, selectedButton, false);
        }
    }

    /// <summary>
    /// Requests the ranked score once per event, then shows the ranking view on every other card.
    /// </summary>
    private void UIWinScreenManager_OnShowRanking(PlayerMatchResult card)
    {
        GetAndShowRankedScore();

        for (byte i = 0; i < matchResults.Length; ++i)
        {
            if (matchResults[i] != null && matchResults[i] != card)
            {
                matchResults[i].ShowRanking();
            }
        }
    }

    /// <summary>
    /// Hides the level environment and the gameplay camera so only the results scene is rendered.
    /// </summary>
    private void CleanupGameplay()
    {
        ManagerBase<LevelSetup>.Instance.environmentParent.gameObject.SetActive(false);
        GameplayController.Instance.ProCameraController.gameObject.SetActive(false);
    }

    /// <summary>
    /// Detaches both session handlers before hiding; the null checks let this run when those
    /// objects are missing.
    /// </summary>
    public override void Hide(bool isInHistory)
    {
        if (Singleton<NORDEVEXMultiplayer>.Instance)
        {
            Singleton<NORDEVEXMultiplayer>.Instance.OnGameStateChanged -= Multiplayer_OnGameStateChanged;
            Singleton<NORDEVEXMultiplayer>.Instance.OnReceivedLobbyTauntEmoji -= OnReceivedWinscreenTauntEmoji;
        }

        if (characters3dRoot != null)
            characters3dRoot.SetActive(false);

        if (backgroundRoot != null)
            backgroundRoot.SetActive(false);

        base.Hide(isInHistory);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Ticks each filled card every update before the base menu update runs.
    /// </summary>
    public override void UpdateMenuView()
    {
        for (int i = 0; i < matchResults.Length; ++i)
        {
            if (matchResults[i] != null)
            {
                matchResults[i].DoUpdate();
            }
        }

        base.UpdateMenuView();
    }

    /// <summary>
    /// In multiplayer every other card shows its score plus name and rematch status. In a local
    /// game only the main player's card drives the rest, and only non-local cards currently showing
    /// placement switch to score, so AI cards follow the main player.
    /// </summary>
    private void UIWinScreenManager_OnShowScorePressed(PlayerMatchResult card)
    {
        if (GameplayController.Instance.IsMultiplayerGame)
        {
            for (byte i = 0; i < matchResults.Length; ++i)
            {
                if (matchResults[i] != null && matchResults[i] != card)
                {
                    matchResults[i].ShowScore();
                    matchResults[i].ShowPlayerNameAndRematchStatus();
                }
            }
        }
        else
        {
            if (card.ControlledByMainPlayer)
            {
                for (byte i = 0; i < matchResults.Length; ++i)
                {
                    if (matchResults[i] != null && !matchResults[i].ControlledByLocalPlayer && matchResults[i] != card)
                    {
                        if (matchResults[i].ResultState == PlayerMatchResult.MatchResultPlayerState.ShowingPlacement)
                        { 
                            matchResults[i].ShowScore();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Mirror of the score handler: in a local game only non-local cards currently showing score
    /// switch back to placement, and only when the main player's card triggered it.
    /// </summary>
    private void UIWinScreenManager_OnShowPlacement(PlayerMatchResult card)
    {
        if (GameplayController.Instance.IsMultiplayerGame)
        {
            for (byte i = 0; i < matchResults.Length; ++i)
            {
                if (matchResults[i] != null && matchResults[i] != card)
                {
                    matchResults[i].ShowPlacement();
                }
            }
        }
        else
        {
            if (card.ControlledByMainPlayer)
            {
                for (byte i = 0; i < matchResults.Length; ++i)
                {
                    if (matchResults[i] != null && !matchResults[i].ControlledByLocalPlayer && matchResults[i] != card)
                    {
                        if (matchResults[i].ResultState == PlayerMatchResult.MatchResultPlayerState.ShowingScore)
                        { 
                            matchResults[i].ShowPlacement();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// With a running session the other cards show their scores, and in a private lobby remote
    /// cards are also marked ready. Offline, a ready from the main player's card marks every
    /// non-local card ready.
    /// </summary>
    private void UIWinScreenManager_OnReadyPressed(PlayerMatchResult card)
    {
        if (Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
        {
            for (byte i = 0; i < matchResults.Length; ++i)
            {
                if (matchResults[i] != null && matchResults[i] != card)
                {
                    matchResults[i].ShowScore();
                    if (Singleton<NORDEVEXMultiplayer>.Instance.GameType == MultiplayerGameType.PrivateLobby)
                    {
                        if (!matchResults[i].ControlledByLocalPlayer)
                        {
                            matchResults[i].ShowReady();
                        }
                    }
                }
            }
        }
        else
        {
            if (card.ControlledByMainPlayer)
            {
                for (byte i = 0; i < matchResults.Length; ++i)
                {
                    if (matchResults[i] != null && matchResults[i] != card)
                    {
                        if (!matchResults[i].ControlledByLocalPlayer)
                        {
                            matchResults[i].ShowReady();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Does nothing unless a session is running. The first press marks this player's card for
    /// rematch, sets the WantsRematch state, hides the button row and shows the waiting indicator;
    /// the state check keeps a second press from repeating that. The exit happens here only if the
    /// other side is already waiting; otherwise WaitForOpponent keeps polling.
    /// </summary>
    public void ButtonRematch()
    {
        if (Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
        {
            // Send message to server "I want to REMATCH"
            if (GameplayController.Instance.State != GameplayState.WantsRematch)
            {
                matchResults[Singleton<NORDEVEXMultiplayer>.Instance.PlayerIndex].SwitchState(PlayerMatchResult.MatchResultPlayerState.Rematch);
                GameplayController.Instance.SetGameplayState(GameplayState.WantsRematch);
                buttonRematch.transform.parent.gameObject.SetActive(false);
                waitingForOtherPlayerToRematch.SetActive(true);
            }

            if (Singleton<NORDEVEXMultiplayer>.Instance.IsServer)
            {
                if (Singleton<NORDEVEXMultiplayer>.Instance.AllClientsWantRematch())
                {
                    // We can start the game. All clients and servers want a rematch.
                    ExitWinScreen(PlayerMatchResult.MatchResultPlayerState.Rematch);
                }
                else
                {
                    // Wait until all clients want rematch.
                }
            }
            else
            {
                // We are a client. Wait until the server goes into "I want a rematch" state.
                if (Singleton<NORDEVEXMultiplayer>.Instance.ServerGameplayState == GameplayState.WantsRematch)
                {
                    // We can start the game. All clients and servers want a rematch.
                    ExitWinScreen(PlayerMatchResult.MatchResultPlayerState.Rematch);
                }
                else
                {
                    // Wait until the server wants rematch.
                }
            }
        }
    }

    /// <summary>
    /// ExitWinScreen with NewOpponent stops the session before returning to the main menu.
    /// </summary>
    public void ButtonNewOpponent()
    {
        matchResults[Singleton<NORDEVEXMultiplayer>.Instance.PlayerIndex].SwitchState(PlayerMatchResult.MatchResultPlayerState.NewOpponent);
        ExitWinScreen(PlayerMatchResult.MatchResultPlayerState.NewOpponent);
    }

    /// <summary>
    /// True only for a multiplayer game whose session type is not a private lobby.
    /// </summary>
    public bool IsOnlineMatchNotPrivateLobby()
    {
        if (GameplayController.Instance.IsMultiplayerGame)
        {
            if (Singleton<NORDEVEXMultiplayer>.Instance.GameType == MultiplayerGameType.PrivateLobby)
                return false;
            return true;
        }
        return false;
    }

    /// <summary>
    /// With rematch buttons the second pedestal takes the last pedestal's rotation and flips its
    /// character on X; without them it gets the normal second-pedestal rotation.
    /// </summary>
    private void SpaceOutPedestals(bool shouldShowRematchButtons)
    {
        for (int i = 0; i < onlineRematchGridGaps.Length; ++i)
        {
            onlineRematchGridGaps[i].SetActive(shouldShowRematchButtons);
        }

        var secondPedestal = playerPedestals[1];
        if (shouldShowRematchButtons)
        {
            secondPedestal.characterSpawnParent.localEulerAngles = CharacterPedestal.LAST_PEDESTAL_ROTATION;
            secondPedestal.flipCharacterOnX = true;
        }
        else
        {
            secondPedestal.characterSpawnParent.localEulerAngles = CharacterPedestal.SECOND_PEDESTAL_ROTATION;
            secondPedestal.flipCharacterOnX = false;
        }
    }

    /// <summary>
    /// A 40-second rematch window counted in unscaled time, so time scale does not slow it. Label
    /// and tick sound change once per whole second: 40.0 shows 40, and about one second later the
    /// floor drops to 39. Server and client each exit only when their own gameplay state is
    /// WantsRematch as well; when the time runs out, the handler is removed and rematch is
    /// disabled.
    /// </summary>
    private IEnumerator WaitForOpponent()
    {
        // Disable rematch display if other player skips or times out.
        if (Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
        {
            Singleton<NORDEVEXMultiplayer>.Instance.OnGameStateChanged += Multiplayer_OnGameStateChanged;

            if (labelWaitForRematch)
            {
                labelWaitForRematch.gameObject.SetActive(true);
            }

            // Covers a server that already wanted a rematch before this coroutine started.
            var serverState = Singleton<NORDEVEXMultiplayer>.Instance.ServerGameplayState;
            if (serverState == GameplayState.WantsRematch)
            {
                matchResults[0].SwitchState(PlayerMatchResult.MatchResultPlayerState.Rematch);
            }

            float seconds = 40f;
            int lastSeconds = -1;
            while (seconds > 0)
            {
                var sec = Mathf.FloorToInt(seconds);
                if (sec != lastSeconds)
                {
                    lastSeconds = sec;
                    if (labelWaitForRematch)
                    {
                        labelWaitForRematch.text = string.Format(Localization.Get("REMATCH_AVAILABLE_FOR_X"), sec);
                    }
                    Singleton<AudioManager>.Instance.PlaySound(EntryPoint.GLOBAL_CONFIG.uiOptions.secondsTick);
                }

                if (Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
                {
                    if (Singleton<NORDEVEXMultiplayer>.Instance.IsServer)
                    {
                        // Server waiting for clients
                        if (Singleton<NORDEVEXMultiplayer>.Instance.AllClientsWantRematch())
                        {
                            // Starts at slot 1 and marks every other filled card as wanting a
                            // rematch once all clients have asked for one.
                            for (int i = 1; i < matchResults.Length; ++i)
                            {
                                if (matchResults[i] != null)
                                {
                                    if (matchResults[i].ResultState != PlayerMatchResult.MatchResultPlayerState.Rematch)
                                    {
                                        matchResults[i].SwitchState(PlayerMatchResult.MatchResultPlayerState.Rematch);
                                    }
                                }
                            }
                            if (GameplayController.Instance.State == GameplayState.WantsRematch)
                            {
                                ExitWinScreen(PlayerMatchResult.MatchResultPlayerState.Rematch);
                                yield break;
                            }
                            // We made it here, but we can't rematch yet. Wait until we change state.
                        }
                    }
                    else
                    {
                        // Client waiting for server
                        if (Singleton<NORDEVEXMultiplayer>.Instance.ServerGameplayState != serverState)
                        {
                            if (Singleton<NORDEVEXMultiplayer>.Instance.ServerGameplayState == GameplayState.WantsRematch)
                            {
                                serverState = GameplayState.WantsRematch;
                                matchResults[0].SwitchState(PlayerMatchResult.MatchResultPlayerState.Rematch);
                                if (GameplayController.Instance.State == GameplayState.WantsRematch)
                                {
                                    ExitWinScreen(PlayerMatchResult.MatchResultPlayerState.Rematch);
                                    yield break;
                                }
                                // We made it here, but we can't rematch yet. Wait until we change state.
                            }
                        }
                    }
                }

                yield return null;
                // Time is taken off after the yield, so the first pass always shows the full 40.
                seconds -= Time.unscaledDeltaTime;
            }

            Singleton<NORDEVEXMultiplayer>.Instance.OnGameStateChanged -= Multiplayer_OnGameStateChanged;
            DisableRematch();
        }
    }

    /// <summary>
    /// When the session drops to None, rematch is no longer possible and the buttons fall back to
    /// New Opponent.
    /// </summary>
    private void Multiplayer_OnGameStateChanged(MultiplayerGameState oldState, MultiplayerGameState newState)
    {
        if (newState == MultiplayerGameState.None)
        {
            DisableRematch();
        }
    }

    /// <summary>
    /// Stops the session with LeftLobby, only when one is running.
    /// </summary>
    private void StopMultiplayer()
    {
        if (Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
        {
            Singleton<NORDEVEXMultiplayer>.Instance.Stop(SessionFinishReason.LeftLobby);
        }
    }

    /// <summary>
    /// Stops the countdown, hides its label, ends the session, restores the button row with Rematch
    /// greyed out, moves focus to New Opponent and marks every remote card NewOpponent.
    /// </summary>
    private void DisableRematch()
    {
        if (_waitTimer != null)
        {
            StopCoroutine(_waitTimer);
            _waitTimer = null;
        }

        if (labelWaitForRematch)
        {
            labelWaitForRematch.gameObject.SetActive(false);
        }

        StopMultiplayer();

        buttonRematch.transform.parent.gameObject.SetActive(true);
        waitingForOtherPlayerToRematch.SetActive(false);
        if (buttonRematch.gameObject.activeInHierarchy)
        {
            buttonRematch.SetEnabled(false, true, false);
        }
        if (buttonNewOpponent.gameObject.activeInHierarchy)
        {
            SetSelectedObject(mainPlayerIndex, buttonNewOpponent, false);
        }

        for (int i = 0; i < matchResults.Length; ++i)
        {
            if (matchResults[i] != null && !matchResults[i].ControlledByLocalPlayer)
            {
                matchResults[i].SwitchState(PlayerMatchResult.MatchResultPlayerState.NewOpponent);
            }
        }

    }
    /// <summary>
    /// Runs only for ranked matches. The response's "score" field is JSON for an array read with
    /// the same slot index as matchResults; slots beyond its length or with null entries are left
    /// unchanged. An unavailable API, an empty string or a null array all show the error dialog.
    /// </summary>
    private void GetAndShowRankedScore()
    {
        if (Singleton<NORDEVEXMultiplayer>.Instance.GameType == MultiplayerGameType.RankedMatch)
        {
            if (BeldeTecApi.IsAvailable)
            {
                var request = new BeldeTecRequest("GetMatchScoreRequest");
                request.AddString("mId", Singleton<NORDEVEXMultiplayer>.Instance.MatchId);
                request.Send(delegate (BeldeTecObject res)
                {
                    var scoreString = res.GetAsString("score");
                    if (!string.IsNullOrEmpty(scoreString))
                    {
                        var scores = JsonConvert.DeserializeObject<RankedMatchScore[]>(scoreString);
                        if (scores != null)
                        {
                            for (int i = 0; i < matchResults.Length; ++i)
                            {
                                if (matchResults[i] != null)
                                {
                                    var playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(i);
                                    if (i < scores.Length)
                                    {
                                        var score = scores[i];
                                        if (score != null)
                                        {
                                            if (i == Singleton<NORDEVEXMultiplayer>.Instance.PlayerIndex)
                                            {
                                                // The local player's change animates from the rating
                                                // before the bonus: finalElo 1520 with bonusElo 20
                                                // starts at 1500 and adds 20.
                                                StartCoroutine(matchResults[i].uiMatchResult.uiPlayerRankProfileChange.UpdateRatingUICR(score.finalElo - score.bonusElo, score.bonusElo));
                                            }
                                            else
                                            {
                                                matchResults[i].uiMatchResult.uiPlayerRankProfileScore.UpdateUI(score.finalElo);
                                            }

                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            ShowServerErrorHideScore();
                        }
                    }
                    else
                    {
                        ShowServerErrorHideScore();
                    }
                });
            }
            else
            {
                ShowServerErrorHideScore();
            }
        }
    }

    /// <summary>
    /// Shows the score error dialog and puts every card's rank change and rank score widgets into
    /// their error state.
    /// </summary>
    private void ShowServerErrorHideScore()
    {
        BaseMenuController<InGameMenuController>.Instance.ShowMessageDialog(Localization.Get("ERROR_UPDATING_SCORE"));
        for (int i = 0; i < matchResults.Length; ++i)
        {
            if (matchResults[i] != null)
            {
                matchResults[i].uiMatchResult.uiPlayerRankProfileChange.ErrorUpdatingFromServer(i);
                matchResults[i].uiMatchResult.uiPlayerRankProfileScore.ErrorUpdatingFromServer();
            }
        }
    }

    /// <summary>
    /// Stops the ready watcher if one is running and clears its handle.
    /// </summary>
    private void StopWaitForPlayersOrSkipCoroutine()
    {
        if (_waitForPlayersOrSkipCoroutine != null)
        {
            StopCoroutine(_waitForPlayersOrSkipCoroutine);
            _waitForPlayersOrSkipCoroutine = null;
        }
    }

    /// <summary>
    /// Non-party modes wait for the cards; online non-private matches also run the rematch
    /// countdown.
    /// </summary>
    private void ShowAllPlayersUIs()
    {
        StopWaitForPlayersOrSkipCoroutine();
        _waitForPlayersOrSkipCoroutine = StartCoroutine(WaitForAllPedestalsReadyOrStart());
        if (IsOnlineMatchNotPrivateLobby())
        {
            _waitTimer = StartCoroutine(WaitForOpponent());
        }
    }

    /// <summary>
    /// Replaces any running countdown with a ten-second auto-exit alongside the ready watcher.
    /// </summary>
    private void ShowAllPlayerUIsParty()
    {
        StopWaitForPlayersOrSkipCoroutine();
        _waitForPlayersOrSkipCoroutine = StartCoroutine(WaitForAllPedestalsReadyOrStart());
        if (_waitTimer != null)
        {
            StopCoroutine(_waitTimer);
        }
        _waitTimer = StartCoroutine(WaitForExitWinscreen(10));
    }

    /// <summary>
    /// Fades out for half a second, switches to the final-results background, confetti and title,
    /// copies each player's party points into teamScore and recomputes placements before rebuilding
    /// the cards, then fades back in and restarts the ready watcher. No auto-exit timer is started
    /// here, so leaving waits for the cards.
    /// </summary>
    private IEnumerator ShowFinalResults()
    {
        StopWaitForPlayersOrSkipCoroutine();

        if (labelNextMatchTimer) labelNextMatchTimer.gameObject.SetActive(false);

        BaseMenuController<InGameMenuController>.Instance.SetCameraFadeValue(0);
        BaseMenuController<InGameMenuController>.Instance.FadeCamera(1, 0.5f);

        yield return new WaitForSecondsRealtime(0.5f);

        if (backgroundTexture && finalResultsBackground)
        {
            backgroundTexture.mainTexture = finalResultsBackground;
        }

        if (finalResultsLightsConfetti)
            finalResultsLightsConfetti.SetActive(true);
        if (labelTitle)
        {
            labelTitle.text = Localization.Get("FINAL_RESULTS");
        }

        PlayerSetup playerSetup = null;
        var ccLen = GameplayController.Instance.CharacterControllers.Count;
        for (int i = 0; i < ccLen; i++)
        {
            var cc = GameplayController.Instance.CharacterControllers[i];
            playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(cc.Player.index);
            cc.statistics.playerStats.teamScore = playerSetup.PartyPoints;
        }

        GameModeHandler.Instance.GM.CalculatePlacements();
        InitPlayerMatchResults();

        yield return new WaitForSecondsRealtime(0.5f);

        // Moves the confetti onto the Player1 layer, one of the player layers the rewarded-player
        // camera renders.
        if (finalResultsLightsConfetti)
            NGUITools.SetLayer(finalResultsLightsConfetti, LayerMask.NameToLayer(PlayerIndex.Player1.ToString()));
        BaseMenuController<InGameMenuController>.Instance.FadeCamera(0, 0.5f);

        yield return new WaitForSecondsRealtime(0.5f);

        _waitForPlayersOrSkipCoroutine = StartCoroutine(WaitForAllPedestalsReadyOrStart());
    }

    /// <summary>
    /// Counts from seconds down to 0 inclusive, so 10 shows 10 through 0 over about eleven real
    /// seconds before exiting. Without a label the coroutine ends at once and the exit is not
    /// triggered.
    /// </summary>
    private IEnumerator WaitForExitWinscreen( int seconds )
    {
        if (!labelNextMatchTimer)
            yield break;

        labelNextMatchTimer.gameObject.SetActive(true);

        while (seconds >= 0)
        {
            labelNextMatchTimer.text = seconds.ToString();
            yield return new WaitForSecondsRealtime(1f);
            seconds--;
        }

        labelNextMatchTimer.gameObject.SetActive(false);
        ExitWinScreen(PlayerMatchResult.MatchResultPlayerState.Ready);
    }

    /// <summary>
    /// Ignores and logs emojis echoed back from this player. Otherwise it looks up the sender's
    /// equipped emoji for that position and maps the player index to controller order to find the
    /// pedestal, since pedestals follow controller order.
    /// </summary>
    public void OnReceivedWinscreenTauntEmoji(int playerIndex, StoreTauntEmoji.EmojiPosition emojiPosition)
    {
        if (playerIndex == Singleton<NORDEVEXMultiplayer>.Instance.PlayerIndex)
        {
            Debug.LogError("Received lobby taunt emoji from self!");
            return;
        }
        PlayerSetup staticPS = Singleton<MenuSelections>.Instance.GetPlayerSetup(playerIndex);
        StoreTauntEmoji emoji = staticPS.GetEquippedTauntEmoji(emojiPosition);
        if (emoji)
        {
            int remoteControllerIndex = GameplayController.Instance.GetControllerIndex((PlayerIndex)playerIndex);
            if (remoteControllerIndex > -1)
            {
                MathResultPedestal playedPedestal = playerPedestals[remoteControllerIndex];
                if (playedPedestal)
                {
                    playedPedestal.SpawnEmoji(emoji, false);
                }
            }
        }
    }

    /// <summary>
    /// Checks every frame. When all cards are ready it waits one second and checks again before
    /// exiting. Once any card is ready, a Start press on any card exits at once, skipping the wait
    /// for the others.
    /// </summary>
    private IEnumerator WaitForAllPedestalsReadyOrStart()
    {
        bool allPlayersReady = false;
        readyCardFound = false;

        while (true)
        {
            allPlayersReady = AllCardsReady();
            if (allPlayersReady)
            {
                yield return new WaitForSeconds(1);//delay to avoid possible race above
                if (AllCardsReady())
                {
                    ExitWinScreen(PlayerMatchResult.MatchResultPlayerState.Ready);
                    _waitForPlayersOrSkipCoroutine = null;
                    yield break;
                }
            }
            if (readyCardFound)
            {
                for (byte i = 0; i < matchResults.Length; ++i)
                {
                    if (matchResults[i] != null && matchResults[i].StartPressed)
                    {
                        ExitWinScreen(PlayerMatchResult.MatchResultPlayerState.Ready);
                        _waitForPlayersOrSkipCoroutine = null;
                        yield break;
                    }
                }
            }
            yield return null;
        }
    }

    /// <summary>
    /// Returns true when every filled card is Ready, including when no card is filled. As a side
    /// effect it sets readyCardFound and never clears it, and in local games with at least two
    /// local cards and one ready it shows the skip tip. The tips are repositioned on every call,
    /// which means every frame while the watcher runs.
    /// </summary>
    private bool AllCardsReady()
    {
        var allCardsReady = true;

        for (int i = 0; i < matchResults.Length; ++i)
        {
            if (matchResults[i] != null)
            {
                if (matchResults[i].ResultState != PlayerMatchResult.MatchResultPlayerState.Ready)
                {
                    allCardsReady = false;
                }
                else
                {
                    readyCardFound = true;
                }
            }
        }

        if (!IsOnlineMatchNotPrivateLobby() && readyCardFound)
        {
            int localPCount = 0;
            for (byte i = 0; i < matchResults.Length; ++i)
            {
                if (matchResults[i] != null && matchResults[i].ControlledByLocalPlayer)
                {
                    localPCount++;
                }
            }

            if (localPCount > 1)
            {
                inputTipSkip.SetActive(true);
            }
        }

        inputTips.Reposition();

        return allCardsReady;
    }

    /// <summary>
    /// Stops the watcher and countdown and detaches card handlers before any scene change. In party
    /// mode the option is ignored: with PartyModeRounds 3, indexes 0 and 1 load the next round,
    /// index 2 shows final results first and goes to the main menu on the next exit. Otherwise only
    /// NewOpponent stops the session before loading the main menu.
    /// </summary>
    private void ExitWinScreen(PlayerMatchResult.MatchResultPlayerState rematchOption = PlayerMatchResult.MatchResultPlayerState.Ready)
    {
        StopWaitForPlayersOrSkipCoroutine();

        Singleton<NORDEVEXMultiplayer>.Instance.OnGameStateChanged -= Multiplayer_OnGameStateChanged;

        if (_waitTimer != null)
        {
            StopCoroutine(_waitTimer);
            _waitTimer = null;
        }

        UnregisterEvents();

        if (Singleton<MenuSelections>.Instance.GameMode == GameMode.Party)
        {
            if (Singleton<MenuSelections>.Instance.CurrentPartyModeIndex < Singleton<MenuSelections>.Instance.PartyModeRounds - 1)
            {
                Singleton<MenuSelections>.Instance.NextPartyMode();
                EntryPoint.Instance.LoadGamePlay();
                return;
            }
            else if (!_showingFinalResults)
            {
                _showingFinalResults = true;
                StartCoroutine(ShowFinalResults());
                return;
            }
            else
            {
                EntryPoint.Instance.LoadMainMenu();
                return;
            }
        }

        if (rematchOption == PlayerMatchResult.MatchResultPlayerState.NewOpponent)
        {
            StopMultiplayer();
        }

        EntryPoint.Instance.LoadMainMenu();
    }

    /// <summary>
    /// Detaches the score, ready, placement and ranking handlers from every filled card.
    /// </summary>
    private void UnregisterEvents()
    {
        for (int i = 0, imax = matchResults.Length; i < imax; ++i)
        {
            if (matchResults[i] != null)
            {
                matchResults[i].OnShowScore -= UIWinScreenManager_OnShowScorePressed;
                matchResults[i].OnReady -= UIWinScreenManager_OnReadyPressed;
                matchResults[i].OnShowPlacement -= UIWinScreenManager_OnShowPlacement;
                matchResults[i].OnShowRanking -= UIWinScreenManager_OnShowRanking;
            }
        }
    }
}
