/*
 * Runs the stage selection screen. Initialize binds button 0 as the random-stage choice and binds
 * later buttons to stages filtered from the global config, then links the enabled buttons into a
 * wrapping left/right navigation ring. Show resets the confirm flags. In a multiplayer session it
 * reveals the character pedestals one by one before starting the countdown. Confirming, by input
 * or when the timer ends, either starts a local battle at once or, in a session, sends the choice.
 * The server then picks uniformly among the distinct confirmed stages and broadcasts load
 * gameplay. ShowRandomPickStage animates the reveal of the chosen CurrentLevel and then calls
 * StartBattle. Hide undoes the event subscriptions and coroutines that Show and Confirm set up.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Brawlout.Multiplayer;

public class StageSelectMenuView : BaseMenuView
{
    public UILabel labelStageSelect;

    public List<UIButtonLevelSelect> levelSelectButtons;

    public UIGrid gridLevelSelectButtons;

    public UILabel labelTimer;

    public SmoothFollowPosition cameraCharactersSmoothFollow;

    public Transform positionCameraCharactersLevelSelect;

    public Transform positionCameraCharactersCharacterSelect;

    /// <summary>
    /// Set when this player confirms in a session. It blocks later input and the timer's
    /// auto-confirm, and Show clears it.
    /// </summary>
    private bool _stageConfirmed;

    private Animation _labelTimerAnim;

    /// <summary>
    /// Captured in Show from the session's IsStarted. Later checks pair it with IsStarted, so a
    /// session that stopped after Show is still noticed.
    /// </summary>
    private bool _isMultiplayer;

    /// <summary>
    /// Set once the final stage is being revealed. It blocks input, ShowConfirmedStages and any
    /// second PickRandomStage.
    /// </summary>
    private bool _randomStagePicked;

    /// <summary>
    /// Filled in Initialize; button j (j ≥ 1) shows _availableStages[j - 1].
    /// </summary>
    private List<StageInfo> _availableStages;

    /// <summary>
    /// Both coroutine handles are kept so Hide can stop a reveal or pedestal sequence that is still
    /// running.
    /// </summary>
    private Coroutine _showRandomPickCoroutine;

    private Coroutine _showMultiplayerCoroutine;

    protected override void Initialize()
    {
        base.Initialize();
        _showRandomPickCoroutine = null;
        if (labelTimer)
        {
            _labelTimerAnim = labelTimer.GetComponent<Animation>();
        }
        UINavigation theFirst = null;
        UINavigation theLast = null;
        // Button 0 is always the random-stage entry and is wired first, so it starts the
        // navigation chain.
        levelSelectButtons[0].RandomStage = true;
        levelSelectButtons[0].OnSelectionChanged += OnStageSelected;
        levelSelectButtons[0].gameObject.SetActive(true);
        // Only enabled buttons join the left/right chain. A disabled button stays active but is
        // skipped by navigation.
        if (levelSelectButtons[0].IsEnabled)
        {
            UINavigation component = levelSelectButtons[0].GetComponent<UINavigation>();
            if (theFirst == null)
            {
                theFirst = component;
            }
            if (theLast != null)
            {
                theLast.right = new GameObject[1]
                {
                    component.gameObject
                };
                component.left = new GameObject[1]
                {
                    theLast.gameObject
                };
            }
            theLast = component;
        }
        // Sized to the full level count, which is an upper bound after filtering.
        _availableStages = new List<StageInfo>(EntryPoint.GLOBAL_CONFIG.store.levels.Length);
        for (int i = 0; i < EntryPoint.GLOBAL_CONFIG.store.levels.Length; i++)
        {
            StageInfo stageInfo = EntryPoint.GLOBAL_CONFIG.store.levels[i];
            // A stage qualifies when it has a level name and is included in the build. In
            // competitive mode it must also not be flagged excluded.
            if (!string.IsNullOrEmpty(stageInfo.level) && stageInfo.includedInBuild && (!Singleton<MenuSelections>.Instance.IsCompetitive || !stageInfo.excludedFromCompetitive))
            {
                _availableStages.Add(stageInfo);
            }
        }
        // With 5 buttons and 3 stages, buttons 1–3 are bound and shown, while button 4 is hidden
        // with no handler attached.
        for (int j = 1; j < levelSelectButtons.Count; j++)
        {
            UIButtonLevelSelect uIButtonLevelSelect = levelSelectButtons[j];
            if (j <= _availableStages.Count)
            {
                StageInfo levelInfo = _availableStages[j - 1];
                uIButtonLevelSelect.LevelInfo = levelInfo;
                uIButtonLevelSelect.OnSelectionChanged += OnStageSelected;
                uIButtonLevelSelect.gameObject.SetActive(true);
                if (uIButtonLevelSelect.IsEnabled)
                {
                    UINavigation component2 = uIButtonLevelSelect.GetComponent<UINavigation>();
                    if (theFirst == null)
                    {
                        theFirst = component2;
                    }
                    if (theLast != null)
                    {
                        theLast.right = new GameObject[1]
                        {
                            component2.gameObject
                        };
                        component2.left = new GameObject[1]
                        {
                            theLast.gameObject
                        };
                    }
                    theLast = component2;
                }
            }
            else
            {
                uIButtonLevelSelect.gameObject.SetActive(false);
            }
        }
        // Closes the ring so navigation wraps. For random, A, B this gives B.right = random and
        // random.left = B. With no enabled buttons both ends are null, and with one they are
        // equal, so no link is made.
        if (theFirst != theLast)
        {
            theLast.right = new GameObject[1]
            {
                theFirst.gameObject
            };
            theFirst.left = new GameObject[1]
            {
                theLast.gameObject
            };
        }
        // This count only checks includedInBuild, not the name or competitive filters, so it can
        // exceed _availableStages.Count. It is only computed when there are fewer buttons than
        // config entries.
        int num = 0;
        if (levelSelectButtons.Count < EntryPoint.GLOBAL_CONFIG.store.levels.Length)
        {
            for (int k = 0; k < EntryPoint.GLOBAL_CONFIG.store.levels.Length; k++)
            {
                if (EntryPoint.GLOBAL_CONFIG.store.levels[k].includedInBuild)
                {
                    num++;
                }
            }
            if (levelSelectButtons.Count < num)
            {
                Debug.LogError("not enough level select buttons set up in scene");
            }
        }
        // Asks the grid to lay out again after buttons were activated or hidden.
        gridLevelSelectButtons.repositionNow = true;
    }

    public override void Show(bool fromHistory)
    {
        // The view is reused, so flags left over from a previous visit must not block input now.
        _stageConfirmed = false;
        _randomStagePicked = false;
        base.gameObject.SetActive(true);
        base.Show(fromHistory);
        EnableAltNaviationIfNoTaunts();
        UpdateCurrentSelectedScene();
        // Clients react to the server's load-gameplay broadcast through
        // Multiplayer_OnLoadGameplay. The pedestal coroutine starts the countdown only when it
        // finishes.
        if (Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
        {
            _isMultiplayer = true;
            Singleton<NORDEVEXMultiplayer>.Instance.OnLoadGameplay += Multiplayer_OnLoadGameplay;
            Singleton<NORDEVEXMultiplayer>.Instance.OnReceivedLobbyTauntEmoji += CharacterSelectMenuView.OnReceivedLobbyTauntEmoji;
            _showMultiplayerCoroutine = StartCoroutine(ShowMultiplayerCo());
        }
        else
        {
            // When offline, the timer label is hidden and no countdown is started here.
            _isMultiplayer = false;
            labelTimer.gameObject.SetActive(false);
        }
        cameraCharactersSmoothFollow.target = positionCameraCharactersLevelSelect;
        // The status label stays hidden until a confirmation or the final pick shows it.
        labelStageSelect.gameObject.SetActive(false);
    }

    /// <summary>
    /// Confirm and Back are handled here; every other button goes to the base menu handling.
    /// </summary>
    public override void HandleButtonPress(int playerIndex, MenuInputButton btn)
    {
        // Every button, Back included, is ignored once a stage is confirmed or being revealed.
        if (_stageConfirmed || _randomStagePicked)
        {
            return;
        }
        switch (btn)
        {
            case MenuInputButton.Confirm:
                {
                    PlayerSetup playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(playerIndex);
                    UIButtonLevelSelect selectedButton = GetSelectedButton();
                    if ((bool)selectedButton)
                    {
                        // "RANDOM" is a sentinel. GetConfirmedStages counts it as a real choice,
                        // and GetStageFromAvailable resolves it to a random stage.
                        playerSetup.SelectedLevel = selectedButton.RandomStage ? "RANDOM" : selectedButton.LevelInfo.level;
                        if (_isMultiplayer)
                        {
                            if (Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
                            {
                                // In a session the choice is only sent here. The server sends it
                                // with BroadcastStageState and a client with SendClientStageState.
                                // ShowConfirmedStages then updates the local view, and the
                                // subscription refreshes it as other players' states arrive.
                                _stageConfirmed = true;
                                Singleton<NORDEVEXMultiplayer>.Instance.OnReceivedStageState += ShowConfirmedStages;
                                if (Singleton<NORDEVEXMultiplayer>.Instance.IsServer)
                                {
                                    Singleton<NORDEVEXMultiplayer>.Instance.BroadcastStageState();
                                }
                                else
                                {
                                    Singleton<NORDEVEXMultiplayer>.Instance.SendClientStageState();
                                }
                                ShowConfirmedStages();
                            }
                        }
                        else
                        {
                            // In party mode the party modes and round count are copied from the
                            // current game settings before the level is set.
                            if (Singleton<MenuSelections>.Instance.GameMode == GameMode.Party)
                            {
                                Singleton<MenuSelections>.Instance.SetPartyModes((PartyGameMode)GameSettings.CurrentSettings.GameModeSettings.partyModes, GameSettings.CurrentSettings.GameModeSettings.partyModesRounds);
                            }
                            // Offline, the stage is resolved now. For "RANDOM",
                            // GetStageFromAvailable already draws the stage, and the animation
                            // afterwards only reveals it.
                            Singleton<MenuSelections>.Instance.CurrentLevel = GetStageFromAvailable(playerSetup.SelectedLevel);
                            if (playerSetup.SelectedLevel == "RANDOM")
                            {
                                _randomStagePicked = true;
                                // All available stage names are passed, so the count is above 1
                                // whenever several stages exist, which triggers the shuffle
                                // animation.
                                List<string> list = new List<string>(_availableStages.Count);
                                for (int i = 0; i < _availableStages.Count; i++)
                                {
                                    list.Add(_availableStages[i].level);
                                }
                                // The random button is hidden so it is not animated, and it cannot
                                // be pressed again.
                                levelSelectButtons[0].gameObject.SetActive(false);
                                _showRandomPickCoroutine = StartCoroutine(ShowRandomPickStage(list));
                            }
                            else
                            {
                                StartBattle();
                            }
                        }
                    }
                    break;
                }
            case MenuInputButton.Back:
                // Back is ignored in a session, so a player cannot leave the shared stage pick.
                if (!_isMultiplayer)
                {
                    BaseMenuController<MainMenuController>.Instance.PreviousView();
                }
                break;
            default:
                base.HandleButtonPress(playerIndex, btn);
                break;
        }
    }

    public override void Hide(bool isInHistory)
    {
        // The Unity bool check skips a destroyed singleton. Removing a handler that was never
        // added is a no-op for C# events, so all three removals can run unconditionally.
        if ((bool)Singleton<NORDEVEXMultiplayer>.Instance)
        {
            Singleton<NORDEVEXMultiplayer>.Instance.OnReceivedLobbyTauntEmoji -= CharacterSelectMenuView.OnReceivedLobbyTauntEmoji;
            Singleton<NORDEVEXMultiplayer>.Instance.OnLoadGameplay -= Multiplayer_OnLoadGameplay;
            Singleton<NORDEVEXMultiplayer>.Instance.OnReceivedStageState -= ShowConfirmedStages;
        }
        if (_showMultiplayerCoroutine != null)
        {
            StopCoroutine(_showMultiplayerCoroutine);
        }
        if (_showRandomPickCoroutine != null)
        {
            StopCoroutine(_showRandomPickCoroutine);
        }
        base.gameObject.SetActive(false);
        base.Hide(isInHistory);
        cameraCharactersSmoothFollow.target = positionCameraCharactersCharacterSelect;
        // Removes the OnStageSelected handlers that Initialize attached to the buttons.
        for (int i = 0; i < levelSelectButtons.Count; i++)
        {
            UIButtonLevelSelect uIButtonLevelSelect = levelSelectButtons[i];
            if (i <= _availableStages.Count)
            {
                uIButtonLevelSelect.OnSelectionChanged -= OnStageSelected;
            }
        }
    }

    public override bool IsVisible()
    {
        return base.gameObject.activeSelf;
    }

    protected override void OnTimerStart(int seconds)
    {
        labelTimer.gameObject.SetActive(true);
        labelTimer.text = seconds.ToString();
        labelTimer.applyGradient = false;
        if ((bool)_labelTimerAnim)
        {
            _labelTimerAnim.Play(PlayMode.StopAll);
        }
        Singleton<AudioManager>.Instance.PlaySound(EntryPoint.GLOBAL_CONFIG.uiOptions.secondsTick, null);
    }

    /// <summary>
    /// Offline, a visible accept-match dialog stops the countdown, but this step still updates the
    /// label and plays the tick.
    /// </summary>
    protected override void OnTimerStep(int seconds)
    {
        if (!_isMultiplayer && GameModeHandler.ActiveMenuController.acceptMatchDialog.IsVisible())
        {
            StopTimer();
        }
        labelTimer.text = seconds.ToString();
        Singleton<AudioManager>.Instance.PlaySound(EntryPoint.GLOBAL_CONFIG.uiOptions.secondsTick, null);
        // In the final seconds the gradient is turned on and the heavy tick plays on top of the
        // normal one; at 3, both sounds play.
        if (seconds < 4)
        {
            labelTimer.applyGradient = true;
            Singleton<AudioManager>.Instance.PlaySound(EntryPoint.GLOBAL_CONFIG.uiOptions.secondsTickHeavy, null);
        }
        if ((bool)_labelTimerAnim)
        {
            _labelTimerAnim.Play(PlayMode.StopAll);
        }
    }

    /// <summary>
    /// Offline, a visible accept-match dialog cancels the timeout entirely, so no auto-confirm
    /// happens.
    /// </summary>
    protected override void OnTimerEnd(int seconds)
    {
        if (!_isMultiplayer && GameModeHandler.ActiveMenuController.acceptMatchDialog.IsVisible())
        {
            return;
        }
        labelTimer.gameObject.SetActive(false);
        // Auto-confirms whatever button is selected, using the session's player index when one is
        // running. HandleButtonPress still returns early if a random pick is already underway.
        if (!_stageConfirmed)
        {
            HandleButtonPress(Singleton<NORDEVEXMultiplayer>.Instance.IsStarted ? Singleton<NORDEVEXMultiplayer>.Instance.PlayerIndex : mainPlayerIndex, MenuInputButton.Confirm);
        }
        // The server picks one second later even if some players never confirmed. The
        // _randomStagePicked guard prevents a second pick if everyone confirmed already.
        if (_isMultiplayer && Singleton<NORDEVEXMultiplayer>.Instance.IsStarted && Singleton<NORDEVEXMultiplayer>.Instance.IsServer)
        {
            _showRandomPickCoroutine = StartCoroutine(PickRandomStageDelayed());
        }
    }

    /// <summary>
    /// Returns the first selected button in list order, or null, in which case Confirm does
    /// nothing.
    /// </summary>
    private UIButtonLevelSelect GetSelectedButton()
    {
        for (int i = 0; i < levelSelectButtons.Count; i++)
        {
            UIButtonLevelSelect uIButtonLevelSelect = levelSelectButtons[i];
            if (uIButtonLevelSelect.IsSelected())
            {
                return uIButtonLevelSelect;
            }
        }
        return null;
    }

    /// <summary>
    /// Runs on real time, so the timing is unaffected by Time.timeScale. There is a 0.5 s pause
    /// after each pedestal that was visible without its character, so three such pedestals delay
    /// the countdown by at least 2 s.
    /// </summary>
    private IEnumerator ShowMultiplayerCo()
    {
        yield return new WaitForSecondsRealtime(0.5f);
        int i = 0;
        int count = BaseMenuController<MainMenuController>.Instance.characterSelectMenuView.characterPedestals.Length;
        while (i < count)
        {
            CharacterPedestal characterPedestal = BaseMenuController<MainMenuController>.Instance.characterSelectMenuView.characterPedestals[i];
            // A pedestal whose player has no CharacterId still gets the 0.5 s pause but shows
            // nothing.
            if (characterPedestal.IsPedestalVisible() && !characterPedestal.IsCharacterVisible())
            {
                PlayerSetup playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(characterPedestal.player);
                if (!string.IsNullOrEmpty(playerSetup.CharacterId))
                {
                    characterPedestal.ShowCharacter();
                    // Only remote players get skin, colour and gear applied here, and the loop
                    // waits frame by frame until their skin has loaded.
                    if(!PlayerSetup.IsLocalPlayer((int)characterPedestal.player))
                    {
                        int index = PlayerSetup.ValidateColorIndex((int) characterPedestal.player, playerSetup.ColorIndex, 1, false, true, true);
                        characterPedestal.SetCharacterSkinColorGear();
                        while (!characterPedestal.SkinLoaded)
                            yield return null;
                    }
                }
                yield return new WaitForSecondsRealtime(0.5f);
            }
            int num = i + 1;
            i = num;
        }
        labelTimer.gameObject.SetActive(true);
        StartTimer();
        _showMultiplayerCoroutine = null;
    }

    /// <summary>
    /// In a session that has stopped this does nothing, so gameplay is never loaded without a live
    /// session.
    /// </summary>
    public void StartBattle()
    {
        if (!_isMultiplayer || Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
        {
            StopTimer();
            EntryPoint.Instance.LoadGamePlay();
        }
    }

    /// <summary>
    /// Restores the selection to the button whose level matches the stored name. A stored name with
    /// no matching button selects nothing.
    /// </summary>
    private void UpdateCurrentSelectedScene()
    {
        PlayerSetup playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(mainPlayerIndex);
        if (!string.IsNullOrEmpty(playerSetup.SelectedLevel))
        {
            for (int i = 0; i < levelSelectButtons.Count; i++)
            {
                if (levelSelectButtons[i].LevelInfo != null && playerSetup.SelectedLevel == levelSelectButtons[i].LevelInfo.level)
                {
                    SetSelectedObject(mainPlayerIndex, levelSelectButtons[i]);
                }
            }
        }
        else if (levelSelectButtons.Count > 0)
        {
            SetSelectedObject(mainPlayerIndex, levelSelectButtons[0]);
        }
        // Cleared so GetConfirmedStages and the server's all-confirmed count treat this player as
        // undecided until Confirm sets it again.
        playerSetup.SelectedLevel = null;
    }

    /// <summary>
    /// Scans 8 player slots and returns distinct names in first-seen order. For picks A, RANDOM and
    /// A it returns [A, RANDOM].
    /// </summary>
    private List<string> GetConfirmedStages()
    {
        List<string> list = new List<string>();
        for (int i = 0; i < 8; i++)
        {
            PlayerSetup playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(i);
            if (playerSetup.IsPlaying && !string.IsNullOrEmpty(playerSetup.SelectedLevel) && !list.Contains(playerSetup.SelectedLevel))
            {
                list.Add(playerSetup.SelectedLevel);
            }
        }
        return list;
    }

    /// <summary>
    /// Limits the visible buttons to stages some player confirmed, and shows button 0 only when
    /// "RANDOM" was chosen. The current selection is removed first.
    /// </summary>
    private void ShowConfirmedStages()
    {
        if (_randomStagePicked)
        {
            return;
        }
        List<string> confirmedStages = GetConfirmedStages();
        for (int i = 0; i < levelSelectButtons.Count; i++)
        {
            UIButtonLevelSelect uIButtonLevelSelect = levelSelectButtons[i];
            if (uIButtonLevelSelect.IsSelected())
            {
                RemoveSelection(mainPlayerIndex, uIButtonLevelSelect, false);
            }
            if (i == 0)
            {
                uIButtonLevelSelect.gameObject.SetActive(confirmedStages.Contains("RANDOM"));
            }
            else if (uIButtonLevelSelect.LevelInfo != null)
            {
                uIButtonLevelSelect.gameObject.SetActive(confirmedStages.Contains(uIButtonLevelSelect.LevelInfo.level));
            }
        }
        gridLevelSelectButtons.repositionNow = true;
        if (Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
        {
            if (_stageConfirmed)
            {
                labelStageSelect.gameObject.SetActive(true);
                labelStageSelect.text = Localization.Get("WAITING_FOR_OTHER_PLAYERS");
            }
            // Only the server goes on to decide whether every playing slot has a stage.
            if (!Singleton<NORDEVEXMultiplayer>.Instance.IsServer)
            {
                return;
            }
            int num = 0;
            int num2 = 0;
            for (int j = 0; j < 8; j++)
            {
                PlayerSetup playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(j);
                if (playerSetup.IsPlaying)
                {
                    num++;
                    if (!string.IsNullOrEmpty(playerSetup.SelectedLevel))
                    {
                        num2++;
                    }
                }
            }
            // With 3 playing and 2 decided nothing happens. With 3 and 3, the pick runs at once
            // instead of waiting for the timer.
            if (num == num2)
            {
                PickRandomStage();
            }
        }
    }

    /// <summary>
    /// Server-only, and runs at most once per Show because of _randomStagePicked.
    /// </summary>
    private void PickRandomStage()
    {
        if (_randomStagePicked || !Singleton<NORDEVEXMultiplayer>.Instance.IsStarted || !Singleton<NORDEVEXMultiplayer>.Instance.IsServer)
        {
            return;
        }
        _randomStagePicked = true;
        List<string> confirmedStages = GetConfirmedStages();
        string stageName = null;
        // The draw is uniform over distinct names, so a stage chosen by three players has the same
        // weight as one chosen by one. An empty list leaves null, which GetStageFromAvailable
        // turns into a random available stage.
        if (confirmedStages.Count > 0)
        {
            stageName = confirmedStages[UnityEngine.Random.Range(0, confirmedStages.Count)];
        }
        Singleton<MenuSelections>.Instance.CurrentLevel = GetStageFromAvailable(stageName);
        if (Singleton<NORDEVEXMultiplayer>.Instance.IsStarted && Singleton<NORDEVEXMultiplayer>.Instance.IsServer)
        {
            // In a private lobby, an inputLag from 3 to 8 inclusive is copied directly, while 2 or
            // 9 fall back to the ping-based value. Other game types always use the ping-based
            // value.
            if (Singleton<NORDEVEXMultiplayer>.Instance.GameType == MultiplayerGameType.PrivateLobby)
            {
                if (Singleton<MenuSelections>.Instance.inputLag < 3 
                    || Singleton<MenuSelections>.Instance.inputLag > 8
                    )
                {
                    // naive input-delay regulator based on last known ping:
                    Singleton<NORDEVEXMultiplayer>
                        .Instance
                        .SetInputLagByRtt(MultiplayerSession.Instance.MaxPing);
                } else
                {
                    Singleton<NORDEVEXMultiplayer>.Instance.INPUT_LAG
                        = Singleton<MenuSelections>.Instance.inputLag;
                }
            } else
            {
                // naive input-delay regulator based on last known ping:
                Singleton<NORDEVEXMultiplayer>
                    .Instance
                    .SetInputLagByRtt(MultiplayerSession.Instance.MaxPing);
            }
            // Broadcast after CurrentLevel and the input lag are set. The server then runs its own
            // reveal below.
            Singleton<NORDEVEXMultiplayer>.Instance.BroadcastLoadGameplay();
        }
        _showRandomPickCoroutine = StartCoroutine(ShowRandomPickStage(confirmedStages));
    }

    /// <summary>
    /// Checks IsStarted after the delay, because the session may have ended during the wait.
    /// </summary>
    private IEnumerator PickRandomStageDelayed()
    {
        yield return new WaitForSecondsRealtime(1f);
        if (Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
        {
            PickRandomStage();
        }
    }

    /// <summary>
    /// Only CurrentLevel decides the outcome; confirmedStages just selects the long shuffle (more
    /// than 1) or the short pause.
    /// </summary>
    private IEnumerator ShowRandomPickStage(List<string> confirmedStages)
    {
        StopTimer();
        labelTimer.gameObject.SetActive(false);
        // Waits one frame before repositioning, so buttons hidden just before this are excluded
        // from the layout.
        yield return null;
        gridLevelSelectButtons.repositionNow = true;
        if (confirmedStages.Count > 1)
        {
            labelStageSelect.gameObject.SetActive(true);
            labelStageSelect.text = (Localization.Get("PRAYING_TO_RNG_GOD"));
            for (int i = 0; i < levelSelectButtons.Count; i++)
            {
                UIButtonLevelSelect uIButtonLevelSelect = levelSelectButtons[i];
                if (uIButtonLevelSelect.gameObject.activeSelf)
                {
                    Animation componentInChildren = uIButtonLevelSelect.GetComponent<Animation>();
                    if ((bool)componentInChildren)
                    {
                        string text = uIButtonLevelSelect.selectAnimation.name;
                        AnimationState animationState = componentInChildren[text];
                        // Offsets each button's ping-pong phase by i/10, so the buttons pulse out
                        // of step; button 3 starts at 0.3.
                        animationState.normalizedTime = (float)i / 10f;
                        animationState.layer = 10;
                        animationState.wrapMode = WrapMode.PingPong;
                        animationState.speed = 1f;
                        componentInChildren.clip = uIButtonLevelSelect.selectAnimation;
                        componentInChildren.Play(text, PlayMode.StopSameLayer);
                    }
                }
            }
            // With several stages the reveal takes about 4 s in total (2 + 0.5 + 1.5), and about
            // 2.5 s otherwise.
            yield return new WaitForSecondsRealtime(2f);
        }
        else
        {
            yield return new WaitForSecondsRealtime(0.5f);
        }
        // Buttons are matched to CurrentLevel by reference. Every non-matching button is hidden,
        // including button 0.
        for (int j = 0; j < levelSelectButtons.Count; j++)
        {
            UIButtonLevelSelect uIButtonLevelSelect2 = levelSelectButtons[j];
            if (uIButtonLevelSelect2.LevelInfo == Singleton<MenuSelections>.Instance.CurrentLevel)
            {
                Animation componentInChildren2 = uIButtonLevelSelect2.GetComponent<Animation>();
                if ((bool)componentInChildren2)
                {
                    string text2 = uIButtonLevelSelect2.selectAnimation.name;
                    AnimationState animationState2 = componentInChildren2[text2];
                    // Sample and Stop at normalized time 1 with speed 0 freeze the chosen button
                    // in its final selected pose.
                    animationState2.normalizedTime = 1f;
                    animationState2.layer = 10;
                    animationState2.wrapMode = WrapMode.Once;
                    animationState2.speed = 0f;
                    componentInChildren2.clip = uIButtonLevelSelect2.selectAnimation;
                    componentInChildren2.Play(text2, PlayMode.StopSameLayer);
                    componentInChildren2.Sample();
                    componentInChildren2.Stop();
                }
            }
            else
            {
                uIButtonLevelSelect2.gameObject.SetActive(false);
            }
        }
        gridLevelSelectButtons.repositionNow = true;
        labelStageSelect.gameObject.SetActive(true);
        // The label shows the localized "stage selected" text followed by the stage's localized
        // display name.
        labelStageSelect.text = Localization.Get("STAGE_SELECTED") + " " + Localization.Get(Singleton<MenuSelections>.Instance.CurrentLevel.displayName);
        BaseMenuController<MainMenuController>.Instance.UpdateBackgroundTextureToCurrentLevel();
        // The grid is repositioned again after a pause before the battle starts.
        yield return new WaitForSecondsRealtime(0.5f);
        gridLevelSelectButtons.repositionNow = true;
        yield return new WaitForSecondsRealtime(1.5f);
        StartBattle();
        _showRandomPickCoroutine = null;
    }

    /// <summary>
    /// An exact name match in _availableStages is returned. Null, empty, "RANDOM" or an unknown
    /// name gives a uniformly random available stage.
    /// </summary>
    private StageInfo GetStageFromAvailable(string stageName)
    {
        StageInfo stageInfo = null;
        if (!string.IsNullOrEmpty(stageName) && stageName != "RANDOM")
        {
            for (int i = 0; i < _availableStages.Count; i++)
            {
                var stage = _availableStages[i];
                if (stage.level == stageName)
                {
                    stageInfo = stage;
                    break;
                }
            }
        }
        // UnityEngine.Random.Range with ints excludes the maximum, so every index from 0 to Count
        // - 1 can be drawn.
        if (stageInfo == null)
        {
            stageInfo = _availableStages[UnityEngine.Random.Range(0, _availableStages.Count)];
        }
        return stageInfo;
    }

    /// <summary>
    /// Reacts only to selection, not deselection. The random button leaves the background
    /// unchanged.
    /// </summary>
    private void OnStageSelected(UISelectableWidget btn, OnPlayerSelectArgs args)
    {
        if (args.selected)
        {
            UIButtonLevelSelect uIButtonLevelSelect = btn as UIButtonLevelSelect;
            if (!uIButtonLevelSelect.RandomStage)
            {
                BaseMenuController<MainMenuController>.Instance.UpdateBackgroundTextureToLevel(uIButtonLevelSelect.LevelInfo);
            }
        }
    }

    /// <summary>
    /// Clients reach the reveal through this handler, using the confirmed stages they know locally.
    /// </summary>
    private void Multiplayer_OnLoadGameplay()
    {
        _showRandomPickCoroutine = StartCoroutine(ShowRandomPickStage(GetConfirmedStages()));
    }
}
