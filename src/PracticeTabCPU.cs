/*
 * Edits the practice settings of one CPU opponent, chosen by CPUIndex, and applies them to the
 * match when the tab is hidden. InitSettings builds one PracticeCPUSettings object, subscribes the
 * widget handlers and fills the option lists. The toggle and slider handlers only write into that
 * object. Show reloads the object and the widgets from gameplay whenever the slot has a spawned
 * controller. Hide with a callback runs HideCR on the in-game menu controller, which respawns or
 * disables the character when the choice differs from what is spawned, pushes behaviour, DI and
 * damage into the AI, logs changes to a recording replay, and then invokes the callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PracticeTabCPU : TabView {
    /// <summary>
    /// Zero-based CPU slot. The label shows CPUIndex + 1, and only slots above 1 get a NONE
    /// character option, so only those slots can be left empty.
    /// </summary>
    public int CPUIndex;
    public UILabel labelCPUcharacter;
    public UIOptionsButton toggleCPUCharacter;
    public UIOptionsButton togglePlayerControlled;
    public UIOptionsButton toggleBehavior;
    public UIOptionsButton toggleUseDI;
    public UIOptionsButton toggleDisplayDILines;
    public UIOptionsButton toggleResetPositionAfterCombo;
    public UIOptionsButton toggleAutoReturnToStageAfterFalling;
    public UIOptionsButton toggleJumpOutOfHitStun;
    public UISelectableSlider sliderDamage;
    public UIOptionsButton toggleMaintainDamage;
    public UIGrid gridOptions;

    private PracticeCPUSettings practiceCPUSettings;

    /// <summary>
    /// Set at the end of InitSettings so handlers are subscribed and option lists are built only
    /// once. OnDestroy removes the handlers subscribed with it.
    /// </summary>
    private bool initializedPT = false;

    /// <summary>
    /// Handle of the character swap started by GameModeHandler. SetCharacterCR stops it before
    /// starting another, so two swaps never run at once.
    /// </summary>
    private Coroutine cpuChangeCR;
    /// <summary>
    /// Handle of the running SetCharacterCR. SetCurrentCharacter replaces it, stopping the old one
    /// first.
    /// </summary>
    private Coroutine spawnCharacterCR;
    private string initialCharacter;
    private string currentCharacter;
    private string currentBehaviour;
    /// <summary>
    /// Handle of the pending HideCR, so a second Hide stops the first before starting its own.
    /// </summary>
    private Coroutine hideCoroutine;

    protected override void InitSettings() {
        if (!initializedPT) {
            practiceCPUSettings = new PracticeCPUSettings();
            practiceCPUSettings.InitializeWithGameplayValues(CPUIndex);

            toggleCPUCharacter.OnOptionChanged += ToggleCPUCharacter;
            togglePlayerControlled.OnOptionChanged += TogglePlayerControlled;
            toggleBehavior.OnOptionChanged += ToggleBehaviour;
            toggleUseDI.OnOptionChanged += ToggleDIStyle;
            toggleDisplayDILines.OnOptionChanged += ToggleDisplayDILines;
            toggleResetPositionAfterCombo.OnOptionChanged += ToggleResetCPUPosition;
            toggleAutoReturnToStageAfterFalling.OnOptionChanged += ToggleAutoReturnToStage;
            toggleJumpOutOfHitStun.OnOptionChanged += ToggleJumpOutOfStun;

            toggleMaintainDamage.OnOptionChanged += ToggleMaintainDamage;

            sliderDamage.OnValueChanged += SliderDamage_OnValueChanged;

            labelCPUcharacter.text = string.Format(Localization.Get("P_X_CPU"), CPUIndex + 1);
            List<string> characterOptions = new List<string>();

            // NONE is added first, so it sits at option index 0. The not-found fallback below
            // therefore picks NONE on slots above 1 and the first unlocked character on slots 0
            // and 1.
            if (CPUIndex > 1) {
                characterOptions.Add(Localization.Get("NONE"));
            }

            // Only unlocked characters are listed, by their localized display name. That localized
            // text is what characterDisplayName stores and what CharacterDisplayNameToId later
            // matches against.
            foreach (var character in EntryPoint.GLOBAL_CONFIG.store.characters) {
                if (Singleton<StoreManager>.Instance.IsItemUnlocked(Singleton<MenuSelections>.Instance.MainPlayerProgress, character)) {
                    characterOptions.Add(Localization.Get(character.displayName));
                }
            }

            toggleCPUCharacter.SetOptions(characterOptions);
            // Gives -1 when the stored name is not among the listed options, for example when that
            // character is locked.
            int charOptionIndex = characterOptions.IndexOf(practiceCPUSettings.characterDisplayName);
            if (charOptionIndex < 0) {
                toggleCPUCharacter.SetCurrentOption(0, false);
            }
            else {
                toggleCPUCharacter.SetCurrentOption(charOptionIndex, true);
            }

            // Option texts are the enum names. The casts below use the enum value as the option
            // index, and ToggleBehaviour and ToggleDIStyle map the text back through
            // TabView.IndexOf.
            List<string> behaviourOptions = new List<string>(Enum.GetNames(typeof(PracticeCPUSettings.PracticeAIBehavior)));
            toggleBehavior.SetOptions(behaviourOptions);

            List<string> diOptions = new List<string>(Enum.GetNames(typeof(PracticeCPUSettings.PracticeDIStyle)));
            toggleUseDI.SetOptions(diOptions);

            // The per-CPU rows are filled and shown only when the current option text is not NONE.
            // Otherwise only the character picker stays visible.
            if (toggleCPUCharacter.GetCurrentOption() != "NONE") {
                toggleBehavior.SetCurrentOption((int)practiceCPUSettings.behavior, false);
                toggleUseDI.SetCurrentOption((int)practiceCPUSettings.dIstyle, false);
                // Booleans map to option 1 for on and 0 for off. This matches the case-insensitive
                // "on" test in the toggle handlers.
                toggleDisplayDILines.SetCurrentOption(practiceCPUSettings.displayDIlines ? 1 : 0, false);
                togglePlayerControlled.SetCurrentOption(practiceCPUSettings.playerControlled ? 1 : 0, false);
                toggleResetPositionAfterCombo.SetCurrentOption(practiceCPUSettings.resetPositionAfterCombo ? 1 : 0, false);
                toggleAutoReturnToStageAfterFalling.SetCurrentOption(practiceCPUSettings.autoReturnToStageWhenFalling ? 1 : 0, false);
                toggleJumpOutOfHitStun.SetCurrentOption(practiceCPUSettings.jumpOutOfHitStun ? 1 : 0, false);

                toggleMaintainDamage.SetCurrentOption(practiceCPUSettings.maintainDamageValue ? 1 : 0, false);

                sliderDamage.SetValue(practiceCPUSettings.currentDamageValue);


                ShowCPUSettings(true);
            } else {
                ShowCPUSettings(false);
            }

            initializedPT = true;
        }
    }

    public override void Show() {
        base.Show();
        // Null when the slot has no spawned character. In that case the widgets keep their
        // previous values.
        BrawlerCharacterController cc = practiceCPUSettings.CurrentPlayer.controller;
        if (cc != null) {
            // Re-reads the settings from gameplay on every Show, so edits that were never applied
            // are replaced by the live values.
            practiceCPUSettings.InitializeWithGameplayValues(CPUIndex);
            initialCharacter = toggleCPUCharacter.GetCurrentOption();
            // The slider takes the controller's live Damage, not the stored currentDamageValue.
            sliderDamage.SetValue(cc.Damage);
            toggleBehavior.SetCurrentOption((int)practiceCPUSettings.behavior, false);
            toggleUseDI.SetCurrentOption((int)practiceCPUSettings.dIstyle, false);
            toggleDisplayDILines.SetCurrentOption(practiceCPUSettings.displayDIlines ? 1 : 0, false);
            togglePlayerControlled.SetCurrentOption(practiceCPUSettings.playerControlled ? 1 : 0, false);
            toggleResetPositionAfterCombo.SetCurrentOption(practiceCPUSettings.resetPositionAfterCombo ? 1 : 0, false);
            toggleAutoReturnToStageAfterFalling.SetCurrentOption(practiceCPUSettings.autoReturnToStageWhenFalling ? 1 : 0, false);
            toggleJumpOutOfHitStun.SetCurrentOption(practiceCPUSettings.jumpOutOfHitStun ? 1 : 0, false);

            toggleMaintainDamage.SetCurrentOption(practiceCPUSettings.maintainDamageValue ? 1 : 0, false);
        } else {
            currentCharacter = "NONE";
        }
        // In both branches currentCharacter ends up equal to initialCharacter.
        currentCharacter = initialCharacter;
    }

    public override void Hide(Action onHideDelayed) {
        // With a callback, applying runs as a coroutine because it may have to wait for a
        // character to spawn. The callback fires only when HideCR finishes. This path does not
        // call base.Hide.
        if (onHideDelayed != null) {
            if (BaseMenuController<InGameMenuController>.Instance) {
                if (hideCoroutine != null) {                    
                    BaseMenuController<InGameMenuController>.Instance.StopCoroutine(hideCoroutine);
                }
                hideCoroutine = BaseMenuController<InGameMenuController>.Instance.StartCoroutine(HideCR(onHideDelayed));
            }
        } else {
            // Without a callback the tab hides at once through TabView.Hide and nothing is
            // applied.
            base.Hide(onHideDelayed);
        }
    }

    IEnumerator HideCR(Action onHideDelayed) {
        BrawlerCharacterController bcc = practiceCPUSettings.CurrentPlayer.controller;
        // A swap is needed when a character is chosen but none is spawned, or when the spawned id
        // differs from the chosen one. For example, NONE chosen with a live controller: NONE
        // matches no localized name, so its id is NOT_FOUND, the ids differ, and
        // SetCurrentCharacter disables the player.
        if ((bcc == null && practiceCPUSettings.characterDisplayName != "NONE") || (bcc != null && bcc.Player.PlayerSetup.CharacterId != CharacterDisplayNameToId(practiceCPUSettings.characterDisplayName))) {
            // A loading message stays up while the swap coroutine is awaited, and PreviousDialog
            // removes it afterwards.
            GameModeHandler.ActiveMenuController.ShowMessageDialog(Localization.Get("LOADING_CHARACTER"), false);
            yield return BaseMenuController<InGameMenuController>.Instance.StartCoroutine(SetCurrentCharacter(practiceCPUSettings.characterDisplayName));
            GameModeHandler.ActiveMenuController.PreviousDialog();
        }

        // Read again because the swap may have replaced the controller or removed it.
        bcc = practiceCPUSettings.CurrentPlayer.controller;
        if (bcc != null) {

            SetBehaviour(practiceCPUSettings.behavior);
            SetDI(practiceCPUSettings.dIstyle);

            // Writes, and records to the replay, only when the damage or the maintain flag
            // differs. Reopening and closing the tab without edits therefore logs nothing.
            if (bcc.DebugDamage != practiceCPUSettings.currentDamageValue || bcc.UseDebugDamage != practiceCPUSettings.maintainDamageValue) {

                bcc.DebugDamage = practiceCPUSettings.currentDamageValue;
                bcc.UseDebugDamage = practiceCPUSettings.maintainDamageValue;

                if (GameplayController.Instance.MatchReplay != null && GameplayController.Instance.MatchReplay.IsRecording) {
                    // Changes are logged for GameplayFrame + 1, so they take effect on the next
                    // simulated frame.
                    MatchReplayPlayerDataChange mrpdc = GameplayController.Instance.MatchReplay.GetPlayerDataChange(practiceCPUSettings.playerIndex, GameplayController.Instance.GameplayFrame + 1);
                    mrpdc.debugDamageChanged = true;
                    mrpdc.useDebugDamage = practiceCPUSettings.maintainDamageValue; 
                    // The replay keeps damage as a byte, so only the low 8 bits of the value are
                    // recorded.
                    mrpdc.debugDamage = (byte)practiceCPUSettings.currentDamageValue;
                    GameplayController.Instance.MatchReplay.SetPlayerDataChange(mrpdc);
                }
            }            
        }

        // Cleared before the callback runs, so a Hide issued from inside the callback does not
        // stop this finishing coroutine.
        hideCoroutine = null;
        onHideDelayed();

        yield return null;
    }


    void SliderDamage_OnValueChanged(float obj) {
        // The float slider value is rounded, for example 42.6 becomes 43.
        practiceCPUSettings.currentDamageValue = Mathf.RoundToInt(obj);
    }

    protected override void OnDestroy() {

        toggleCPUCharacter.OnOptionChanged -= ToggleCPUCharacter;
        togglePlayerControlled.OnOptionChanged -= TogglePlayerControlled;
        toggleBehavior.OnOptionChanged -= ToggleBehaviour;
        toggleUseDI.OnOptionChanged -= ToggleDIStyle;
        toggleDisplayDILines.OnOptionChanged -= ToggleDisplayDILines;
        toggleResetPositionAfterCombo.OnOptionChanged -= ToggleResetCPUPosition;
        toggleAutoReturnToStageAfterFalling.OnOptionChanged -= ToggleAutoReturnToStage;
        toggleJumpOutOfHitStun.OnOptionChanged -= ToggleJumpOutOfStun;

        toggleMaintainDamage.OnOptionChanged -= ToggleMaintainDamage;
    }

    /// <summary>
    /// Hides or shows each option row through its parent object, then repositions the grid so the
    /// visible rows close up.
    /// </summary>
    void ShowCPUSettings(bool value) {
        toggleBehavior.transform.parent.gameObject.SetActive(value);
        toggleMaintainDamage.transform.parent.gameObject.SetActive(value);
        sliderDamage.transform.parent.gameObject.SetActive(value);
        toggleUseDI.transform.parent.gameObject.SetActive(value);
        togglePlayerControlled.transform.parent.gameObject.SetActive(value);
        toggleDisplayDILines.transform.parent.gameObject.SetActive(value);
        toggleResetPositionAfterCombo.transform.parent.gameObject.SetActive(value);
        toggleAutoReturnToStageAfterFalling.transform.parent.gameObject.SetActive(value);
        toggleJumpOutOfHitStun.transform.parent.gameObject.SetActive(value);

        gridOptions.Reposition();
    }

    /// <summary>
    /// Only stores the choice and hides or shows the rows. The spawn or removal happens later, in
    /// HideCR.
    /// </summary>
    public void ToggleCPUCharacter(int currentOptionIndex, string currentOptionString) {
        practiceCPUSettings.characterDisplayName = currentOptionString;
        ShowCPUSettings(practiceCPUSettings.characterDisplayName != "NONE");
    }

    IEnumerator SetCurrentCharacter(string currentOptionString) {
        // Waits one frame before changing the slot.
        yield return null;
        if (currentOptionString == "NONE") {
            GameModeHandler.Instance.DisablePlayer((PlayerIndex)practiceCPUSettings.playerIndex);
        } else {
            string characterID = CharacterDisplayNameToId(currentOptionString);

            Player CurrentPlayer = GameModeHandler.Instance.GetPlayer((PlayerIndex)practiceCPUSettings.playerIndex);
            // Nothing happens when the spawned character already has this id.
            if (characterID != CurrentPlayer.PlayerSetup.CharacterId) {
                // A slot with no controller first gets an AI controller with color index 0. The
                // character is then set on that controller.
                if (CurrentPlayer.controller == null) {
                    CurrentPlayer.PlayerSetup.ColorIndex = 0;
                    GameModeHandler.Instance.SpawnCharacterController(CurrentPlayer.index, CharacterControllerType.AI);
                }
                if (spawnCharacterCR != null) {
                    BaseMenuController<InGameMenuController>.Instance.StopCoroutine(spawnCharacterCR);
                }
                spawnCharacterCR = BaseMenuController<InGameMenuController>.Instance.StartCoroutine(SetCharacterCR(CurrentPlayer, characterID));
                // Yielding the Coroutine handle suspends until SetCharacterCR finishes, so
                // HideCR's wait covers the whole swap.
                yield return spawnCharacterCR;

            }
        }
    }

    /// <summary>
    /// Scans every store character and compares its localized display name with the option text.
    /// The last match wins. Returns NOT_FOUND when nothing matches, as with NONE.
    /// </summary>
    private static string CharacterDisplayNameToId(string currentOptionString) {
        string characterID = "NOT_FOUND";
        for (int i = 0; i < EntryPoint.GLOBAL_CONFIG.store.characters.Length; i++) {
            if (Localization.Get(EntryPoint.GLOBAL_CONFIG.store.characters[i].displayName) == currentOptionString) {
                characterID = EntryPoint.GLOBAL_CONFIG.store.characters[i].CharacterId;
            }
        }
        return characterID;
    }

    IEnumerator SetCharacterCR(Player currentPlayer, string characterID) {

        if (cpuChangeCR != null) {
            BaseMenuController<InGameMenuController>.Instance.StopCoroutine(cpuChangeCR);
        }

        // Equipped items are reset from progress and the in-game color info is cleared before the
        // swap.
        currentPlayer.PlayerSetup.SetPlayerEquippedItemsFromProgress();
        currentPlayer.PlayerSetup.InGameColorInfo = null;

        cpuChangeCR = BaseMenuController<InGameMenuController>.Instance.StartCoroutine(GameModeHandler.Instance.SetCharacterForPlayer((PlayerIndex)practiceCPUSettings.playerIndex, characterID, -1, true));
        yield return cpuChangeCR;

        if (GameplayController.Instance.MatchReplay != null && GameplayController.Instance.MatchReplay.IsRecording) {
            // A slot that was not yet in the replay, for example one that was NONE when recording
            // began, is added before its change is logged.
            if (GameplayController.Instance.MatchReplay.GetPlayer(practiceCPUSettings.playerIndex) == null) {
                GameplayController.Instance.AddPlayerToReplay((PlayerIndex)practiceCPUSettings.playerIndex, currentPlayer.PlayerSetup);
            }
            MatchReplayPlayerDataChange mrpdc = GameplayController.Instance.MatchReplay.GetPlayerDataChange(practiceCPUSettings.playerIndex, GameplayController.Instance.GameplayFrame + 1);
            mrpdc.characterChanged = true;
            mrpdc.characterId = characterID;
            var psetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(practiceCPUSettings.playerIndex);
            mrpdc.colorIndex = (byte)psetup.ColorIndex;
            GameplayController.Instance.MatchReplay.SetPlayerDataChange(mrpdc);
        }

        // DI and behaviour are pushed into the newly set character's AI, and the behaviour toggle
        // is synced to the stored value.
        SetDI(practiceCPUSettings.dIstyle);
        SetBehaviour(practiceCPUSettings.behavior);
        toggleBehavior.SetCurrentOption((int)practiceCPUSettings.behavior, false);
    }

    public void TogglePlayerControlled(int currentOptionIndex, string currentOptionString) {
        // Reads the toggle's current text instead of the argument. The comparison is
        // case-insensitive, so "On" and "ON" both mean true.
        practiceCPUSettings.playerControlled = togglePlayerControlled.GetCurrentOption().ToLower() == "on";
    }

    public void ToggleBehaviour(int currentOptionIndex, string currentOptionString) {
        // The option text is mapped back to an enum value by its position in Enum.GetNames.
        practiceCPUSettings.behavior = (PracticeCPUSettings.PracticeAIBehavior)IndexOf(toggleBehavior.GetCurrentOption(), typeof(PracticeCPUSettings.PracticeAIBehavior));
    }

    void SetBehaviour(PracticeCPUSettings.PracticeAIBehavior behaviour) {
        // Values with no matching case fall back to Stand.
        AIBehavior aibehaviour = AIBehavior.Stand;
        switch (behaviour) {
            case PracticeCPUSettings.PracticeAIBehavior.Stand:
                aibehaviour = AIBehavior.Stand;
                break;
            case PracticeCPUSettings.PracticeAIBehavior.Run:
                aibehaviour = AIBehavior.Run;
                break;
            case PracticeCPUSettings.PracticeAIBehavior.Jump:
                aibehaviour = AIBehavior.Jump;
                break;
            default:
                break;
        }
        // Expects the slot's controller to be an AIController. Behaviour is changed only when it
        // differs from the current one.
        AIController aic = (AIController)practiceCPUSettings.CurrentPlayer.controller;
        if (aic.Input.FuzzyAI.CurrentAiBehaviour != aibehaviour) {
            aic.Input.ChangeBehaviour(aibehaviour);
        }
    }

    void SetDI(PracticeCPUSettings.PracticeDIStyle diStyle) {
        AIController aic = (AIController)practiceCPUSettings.CurrentPlayer.controller;
        // Rules are regenerated only when the useDI flag actually flips, either on here or off in
        // the None case below. Choosing a different DI type alone only sets diType.
        if (diStyle != PracticeCPUSettings.PracticeDIStyle.None && aic.Input.FuzzyAI.AIInfo.rulesGenerator.useDI == false) {
            aic.Input.FuzzyAI.AIInfo.rulesGenerator.useDI = true;
            aic.Input.FuzzyAI.RegenerateRules();
        }
        switch (diStyle) {
            case PracticeCPUSettings.PracticeDIStyle.None:
                if (aic.Input.FuzzyAI.AIInfo.rulesGenerator.useDI == true) {
                    aic.Input.FuzzyAI.AIInfo.rulesGenerator.useDI = false;
                    aic.Input.FuzzyAI.RegenerateRules();
                }
                break;
            case PracticeCPUSettings.PracticeDIStyle.Normal:
                aic.Input.FuzzyAI.AIInfo.rulesGenerator.diType = DIType.Normal;
                break;
            case PracticeCPUSettings.PracticeDIStyle.Combo:
                aic.Input.FuzzyAI.AIInfo.rulesGenerator.diType = DIType.Combo;
                break;
            case PracticeCPUSettings.PracticeDIStyle.Survival:
                // The Survival practice style maps to DIType.Survivor.
                aic.Input.FuzzyAI.AIInfo.rulesGenerator.diType = DIType.Survivor;
                break;
            case PracticeCPUSettings.PracticeDIStyle.Random:
                aic.Input.FuzzyAI.AIInfo.rulesGenerator.diType = DIType.Random;
                break;
            case PracticeCPUSettings.PracticeDIStyle.In:
                aic.Input.FuzzyAI.AIInfo.rulesGenerator.diType = DIType.In;
                break;
            case PracticeCPUSettings.PracticeDIStyle.Out:
                aic.Input.FuzzyAI.AIInfo.rulesGenerator.diType = DIType.Out;
                break;
            case PracticeCPUSettings.PracticeDIStyle.Up:
                aic.Input.FuzzyAI.AIInfo.rulesGenerator.diType = DIType.Up;
                break;
            case PracticeCPUSettings.PracticeDIStyle.Down:
                aic.Input.FuzzyAI.AIInfo.rulesGenerator.diType = DIType.Down;
                break;
            default:
                break;
        }
    }

    public void ToggleDIStyle(int currentOptionIndex, string currentOptionString) {
        practiceCPUSettings.dIstyle = (PracticeCPUSettings.PracticeDIStyle)IndexOf(toggleUseDI.GetCurrentOption(), typeof(PracticeCPUSettings.PracticeDIStyle));
    }

    public void ToggleDisplayDILines(int currentOptionIndex, string currentOptionString) {
        practiceCPUSettings.displayDIlines = toggleDisplayDILines.GetCurrentOption().ToLower() == "on";
    }

    public void ToggleResetCPUPosition(int currentOptionIndex, string currentOptionString) {
        practiceCPUSettings.resetPositionAfterCombo = toggleResetPositionAfterCombo.GetCurrentOption().ToLower() == "on";
        // Every change to this toggle stores a start position taken from the opponent's
        // spawned controller, when there is one.
        BrawlerCharacterController bcc = practiceCPUSettings.CurrentPlayer.controller;
        if (bcc != null) {
            practiceCPUSettings.SaveStartPosition(bcc.GetComponent<CharacterController>());
        }
    }
    public void ToggleAutoReturnToStage(int currentOptionIndex, string currentOptionString) {
        practiceCPUSettings.autoReturnToStageWhenFalling = toggleAutoReturnToStageAfterFalling.GetCurrentOption().ToLower() == "on";        
    }
    public void ToggleJumpOutOfStun(int currentOptionIndex, string currentOptionString) {
        practiceCPUSettings.jumpOutOfHitStun = toggleJumpOutOfHitStun.GetCurrentOption().ToLower() == "on";
    }

    public void ToggleDriftStyle(int currentOptionIndex, string currentOptionString) {
    }

    public void ToggleMaintainDamage(int currentOptionIndex, string currentOptionString) {
        practiceCPUSettings.maintainDamageValue = toggleMaintainDamage.GetCurrentOption().ToLower() == "on";
    }

    public void SliderDamageChange() {
        practiceCPUSettings.currentDamageValue = 20;
    }
}
