/*
 * Shows and rebinds the control bound to one input action for one controller type.
 * SetCurrentMapping looks up the button identifiers for actionName and shows one as text. A click
 * opens the menu's input dialog with a prompt from GetMessageText, and the element the player
 * presses comes back to OnPollingComplete. AssignSaveNewMap then writes that binding into the
 * matching controller map of player setups 0 through 7 and of the system player, saves it and
 * reloads the system player's maps. Setup must supply the controller and controls tab before the
 * label or a rebind can work.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

using Rewired;

public class UICustomizeInputButton : UISelectableWidget {
    public ControllerType controllerType;
    public string actionName;
    [Tooltip("Only used when controllerType is keyboard")]
    public string layout;
    public Pole axisContribution;
    public UILabel identifierName;
    public FontChangerByControlsSingleLabel fontChangingLabel;
    /// <summary>
    /// Which of the found identifiers to display when the action has several; out-of-range values
    /// are clamped.
    /// </summary>
    public int buttonIdentifierIndexToShow = 0;

    protected InputAction action;
    protected Controller controller;
    protected TabViewSettingsControls controlsTab;

    /// <summary>
    /// The _initialized check keeps repeated calls from adding OnClickHandler to OnButtonClick more
    /// than once.
    /// </summary>
    protected override void Initialize() {
        if (this._initialized) {
            return;
        }
        base.Initialize();

        OnButtonClick += this.OnClickHandler;
        SetCurrentMapping();
        // GetMessageText and OnPollingComplete read this action; SetCurrentMapping above looks the
        // action up itself.
        action = ReInput.mapping.GetAction(actionName);
    }

    /// <summary>
    /// Until a controller is set here, SetCurrentMapping changes nothing.
    /// </summary>
    public void Setup(Controller controller, TabViewSettingsControls ctrlTab) {
        this.controller = controller;
        this.controlsTab = ctrlTab;
        SetCurrentMapping();
    }

    public void SetCurrentMapping() {
        if (this.controller != null) {
            // Get the key code of the current button and show it
            ControllerFonts font = (this.controllerType == ControllerType.Keyboard) ? ControllerFonts.NA : PlayerSetup.GetControllerFont(ReInput.controllers.GetController(this.controllerType, this.controller.id));

            // layout is only used with keyboard
            string layout_ = this.layout; 
            // Keyboards keep the layout field, while a joystick's layout depends on the preset the
            // main player setup has for this controller.
            if (this.controllerType == ControllerType.Joystick) // joystick needs to pass into account if it is in preset A or B
                layout_ = Singleton<JoystickMapper>.Instance.GetCurrentLayout(Singleton<MenuSelections>.Instance.MainPlayerSetup, this.controller, Singleton<MenuSelections>.Instance.MainPlayerSetup.GameSettings.ControlSettings.GetControllerPreset(this.controller));

            InputAction action_ = ReInput.mapping.GetAction(this.actionName);
            string[] identifiers = ButtonMappings.LoadIdentifierFromMaps(this.actionName, controllerType, this.controller.id, ButtonMappings.CategoryIdToString(action_.categoryId), layout_, this.axisContribution);
            // Shown when no identifiers are found or none converts to a font button.
            string correspondingButton = "...";
            if (identifiers != null) {
                List<string> tempList = ButtonMappings.FontButtonsFromMappingsIdentifiers(identifiers, font);
                if (tempList != null && tempList.Count > 0) {
                    // Clamp it so it does not go out of bounds.
                    int indexToShow = Mathf.Clamp(buttonIdentifierIndexToShow, 0, tempList.Count - 1);
                    // For example, buttonIdentifierIndexToShow 3 with two entries shows the entry
                    // at index 1.
                    correspondingButton = tempList[indexToShow];
                }
            }
            // When a font-changing label is assigned, it takes the text together with the font
            // instead of identifierName.
            if (this.fontChangingLabel != null) {
                this.fontChangingLabel.SetInputButton(correspondingButton, font);
            } else {
                identifierName.text = correspondingButton;
            }
        }
    }
    /// <summary>
    /// Removes the handler added in Initialize so the event stops calling into a destroyed button.
    /// </summary>
    public void OnDestroy() {
        OnButtonClick -= this.OnClickHandler;
    }

    protected void OnClickHandler(UISelectableWidget arg1, int arg2) {
        string message = GetMessageText();
        // OnPollingComplete is handed to the dialog and receives the element the player presses.
        GameModeHandler.ActiveMenuController.ShowCustomizeInputDialog(controllerType, controller, message, OnPollingComplete);
    }

    /// <summary>
    /// Builds the prompt from the device name (or Keyboard), a blank line, then the localized
    /// PRESS_BUTTON_FOR format filled with the localized action name.
    /// </summary>
    protected virtual string GetMessageText() {
        string message = string.Empty;
        message += (controllerType == ControllerType.Keyboard ? "Keyboard" : ReInput.controllers.GetController(controllerType, this.controller.id).name) + "\n";
        string actionDescriptor = null;
        // Axis actions use the descriptive name of the side given by axisContribution; any pole
        // other than Negative falls to the positive name.
        if (action.type == InputActionType.Axis) {
            switch (axisContribution) {
                case Pole.Positive:
                default:
                    actionDescriptor = action.positiveDescriptiveName;
                    break;
                case Pole.Negative:
                    actionDescriptor = action.negativeDescriptiveName;
                    break;
            }
        } else {
            actionDescriptor = action.name;
        }
        actionDescriptor = GetLocalizedActionName(actionDescriptor);
        return message + "\n" + string.Format(Localization.Get("PRESS_BUTTON_FOR"), actionDescriptor);
    }

    /// <summary>
    /// Maps action and descriptive names to localization keys, with several spellings sharing one
    /// key. Any other name yields the key NONE.
    /// </summary>
    protected string GetLocalizedActionName(string actionName) {
        string named = "NONE";
        switch (actionName) {
            case "RageL":
                named = "DODGE_RAGE_L";
                break;
            case "RageR":
                named = "DODGE_RAGE_R";
                break;
            case "ButtonA":
                named = "ATTACK";
                break;
            case "ButtonB":
                named = "SPECIAL";
                break;
            case "Pause":
                named = "PAUSE";
                break;
            case "Jump":
                named = "JUMP";
                break;
            case "Up":
            case "Move Up":
                named = "UP";
                break;
            case "Down":
            case "Move Down":
                named = "DOWN";
                break;
            case "Right":
            case "Move Right":
                named = "RIGHT";
                break;
            case "Left":
            case "Move Left":
                named = "LEFT";
                break;
            case "DpadLeft":
            case "Dpad_Left":
                named = "TAUNT_EMOTE_1";
                break;
            case "DpadUp":
            case "Dpad_Up":
                named = "TAUNT_EMOTE_2";
                break;
            case "DpadRight":
            case "Dpad_Right":
                named = "TAUNT_EMOTE_3";
                break;
            case "Back":
                named = "BACK";
                break;
            case "Confirm":
                named = "CONFIRM";
                break;
            case "Toggle":
                named = "OPTIONS";
                break;
            case "Toggle2":
                named = "TOGGLE";
                break;
            case "SwitchLeft":
                named = "SWITCH_LEFT";
                break;
            case "SwitchRight":
                named = "SWITCH_RIGHT";
                break;
            case "CstickBack":
                named = "CSTICK_L";
                break;
            case "CstickForward":
                named = "CSTICK_R";
                break;
            case "CstickUp":
                named = "CSTICK_U";
                break;
            case "CstickDown":
                named = "CSTICK_D";
                break;
            default:
                break;
        }
        return Localization.Get(named);
    }

    /// <summary>
    /// A pad on preset B is switched back to A first, so the new binding is written over the A maps
    /// that are then marked Custom.
    /// </summary>
    protected virtual void OnPollingComplete(ControllerPollingInfo pollingInfo) {
        // If a pad is on preset B, revert to preset A
        if (this.controllerType == ControllerType.Joystick && this.controlsTab.toggleControllerPreset.GetCurrentOption() == "Preset_B") {
            Controller cntrlr = ReInput.players.SystemPlayer.controllers.GetController(ControllerType.Joystick, this.controller.id);
            Singleton<JoystickMapper>.Instance.LoadControllerMaps(Singleton<MenuSelections>.Instance.MainPrefs, ReInput.players.SystemPlayer, cntrlr, ControlSettings.SettingsControllerPreset.PresetA);
            GameSettings.CurrentSettings.ControlSettings.SetControlPreset(cntrlr, ControlSettings.SettingsControllerPreset.PresetA);
        }

        // A positive polled pole maps to the positive axis range and any other pole to negative.
        // No modifier keys are set, and the button's axisContribution picks the action side.
        ElementAssignment assigment = new ElementAssignment(controllerType, pollingInfo.elementType, pollingInfo.elementIdentifierId, pollingInfo.axisPole == Pole.Positive ? AxisRange.Positive : AxisRange.Negative,pollingInfo.keyboardKey, ModifierKeyFlags.None, action.id, axisContribution, false);
        // No index is passed, so every matching entry of the action is replaced.
        AssignSaveNewMap(assigment);

        SetCurrentMapping();

        // After a joystick rebind the preset toggle shows Custom; the option is added only if it
        // is missing.
        if (this.controllerType == ControllerType.Joystick) {
            if (!(this.controlsTab.toggleControllerPreset.options.Contains("Custom"))) {
                this.controlsTab.toggleControllerPreset.options.Add("Custom");
            }
            int selectionIndex = this.controlsTab.toggleControllerPreset.options.IndexOf("Custom");
            this.controlsTab.toggleControllerPreset.SetCurrentOption(selectionIndex, false);
        }
    }

    /// <summary>
    /// Applies the assignment to player setups 0 through 7, then to the main setup with the system
    /// player. An indexToOverride of -1 replaces every entry matching the action and
    /// axisContribution, while n replaces only the n-th such entry in id order.
    /// </summary>
    protected void AssignSaveNewMap(ElementAssignment assignment, int indexToOverride = -1) {
        for (int i = 0; i < 8; i++) {
            // Replace-save the mapping for the current player
            PlayerSetup playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(i);
            Rewired.Player rewiredPlayer = playerSetup.RewiredPlayer;
            AssignMapToPlayerAndSave(playerSetup, assignment, rewiredPlayer, indexToOverride);
        }

        AssignMapToPlayerAndSave(Singleton<MenuSelections>.Instance.MainPlayerSetup, assignment, ReInput.players.SystemPlayer, indexToOverride);
    }

    private static int CompareActionElementBasedOnUniqueId(ActionElementMap a, ActionElementMap b) {
        return a.id.CompareTo(b.id);
    }

    /// <summary>
    /// Does nothing when the player has no controller of this type with the same hardware
    /// identifier, or when no map exists for the action's category and layout.
    /// </summary>
    private void AssignMapToPlayerAndSave(PlayerSetup pSetup, ElementAssignment assignment, Rewired.Player player, int indexToOverride = -1) {
        List<Controller> controllers = player.controllers.Controllers.ToList<Controller>();
        InputAction targetAction = ReInput.mapping.GetAction(assignment.actionId);

        // Determine which Controller to active map we should load
        string categoryToLoad = ButtonMappings.CategoryIdToString(targetAction.categoryId);

        // Find the current layout
        Controller controllerToFind = null;
        foreach (Controller c in controllers) {
            if (c.type == controllerType && c.hardwareIdentifier == controller.hardwareIdentifier) {
                controllerToFind = c;
                break;
            }
        }

        

        int overrideCounter = 0;
        if (controllerToFind != null) {
            // Target controller map (create if null):
            string layoutToUse = layout; // for keyboards we can't determine the layout otherwise
            // Joysticks use the layout of this player setup's own preset.
            if (this.controllerType == ControllerType.Joystick) { 
                layoutToUse = Singleton<JoystickMapper>.Instance.GetCurrentLayout(pSetup, this.controller, pSetup.GameSettings.ControlSettings.GetControllerPreset(controller));
            }
            ControllerMap map = player.controllers.maps.GetMap(controllerType, controllerToFind.id, categoryToLoad, layoutToUse);
            if (map != null) {
                // We need to override by index and order consistency otherwise it is a mess. So first create a new list and sort it:
                List<ActionElementMap> availableActions = new List<ActionElementMap>(map.AllMaps);
                // Sorting by id makes the n-th match the same for every player and every run.
                availableActions.Sort(CompareActionElementBasedOnUniqueId);
                for (int i = 0; i < availableActions.Count; i++) {
                    if (availableActions[i].actionId == assignment.actionId && availableActions[i].axisContribution == axisContribution) {
                        // Example: indexToOverride 1 with matches at ids 4, 9 and 12 replaces only
                        // 9, and overrideCounter ends at 3. With -1, all three are replaced.
                        if (indexToOverride < 0 || overrideCounter == indexToOverride) {
                            assignment.elementMapId = availableActions[i].id;
                            map.ReplaceElementMap(assignment);
                        }
                        overrideCounter ++;
                    }
                }
                // If we haven't replaced anything, we need to create it (for example if we asked to override a specific override but it doesn't exist)
                if (overrideCounter == 0 || overrideCounter <= indexToOverride) {
                    map.ReplaceOrCreateElementMap(assignment);
                }

                // A keyboard map is saved with a flag for the Player1 layout, then the system
                // player's keyboard layout is reloaded and the keyboard maps refreshed. A joystick
                // map also records its layout before the system player's joystick maps are
                // reloaded.
                if (this.controllerType == ControllerType.Keyboard) {
                    Singleton<JoystickMapper>.Instance.SaveKeyboardMap(this.layout == "Player1", categoryToLoad, map);
                    Singleton<JoystickMapper>.Instance.LoadSaveKeyboardLayoutForSystemPlayer();
                    ButtonMappings.UpdateKeyboardMaps();
                } else {
                    Singleton<JoystickMapper>.Instance.SaveJoystickMap(controllerToFind, categoryToLoad, map);
                    Singleton<JoystickMapper>.Instance.SaveJoystickCustomMapOriginalLayout(controllerToFind, layoutToUse);
                    Singleton<JoystickMapper>.Instance.LoadSaveJoystickMapForSystemPlayer();
                }
            }
        }
    }
}
