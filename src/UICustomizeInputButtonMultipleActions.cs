/*
 * Binds one polled element to a main action and any number of secondaryActions at once. Initialize
 * collects the main and secondary actions in order into actions. On polling, a preset B pad is
 * reverted to A as in the base class. One assignment is then saved per action, each replacing only
 * the match that actionIndexes picks for that action's position, before the label is refreshed and
 * the joystick preset marked Custom.
 */
using System;
using UnityEngine;
using System.Linq;

using Rewired;


public class UICustomizeInputButtonMultipleActions : UICustomizeInputButton {
    [Tooltip("If we have multiple inputs for the same action, which one to override")]
    public int[] actionIndexes;
    public string[] secondaryActions;
    private InputAction[] actions;

    /// <summary>
    /// Editor context menu entry that takes identifierName from this object's label and parent from
    /// its transform's parent.
    /// </summary>
    [ContextMenu("Pick References")]
    private void ResetReferences() {
        identifierName = GetComponent<UILabel>();
        parent = transform.parent.gameObject;
    }

    protected override void Initialize() {
        base.Initialize();
        actions = new InputAction[secondaryActions.Length + 1];
        actions[0] = ReInput.mapping.GetAction(actionName);
        for (int i = 0; i < secondaryActions.Length; i++) {
            actions[i + 1] = ReInput.mapping.GetAction(secondaryActions[i]);
        }
    }

    protected override void OnPollingComplete(ControllerPollingInfo pollingInfo) {
        // If a pad is on preset B, revert to preset A
        if (this.controllerType == ControllerType.Joystick && this.controlsTab.toggleControllerPreset.GetCurrentOption() == "Preset_B") {
            Controller cntrlr = ReInput.players.SystemPlayer.controllers.GetController(ControllerType.Joystick, this.controller.id);
            Singleton<JoystickMapper>.Instance.LoadControllerMaps(Singleton<MenuSelections>.Instance.MainPrefs, ReInput.players.SystemPlayer, cntrlr, ControlSettings.SettingsControllerPreset.PresetA);
            GameSettings.CurrentSettings.ControlSettings.SetControlPreset(cntrlr, ControlSettings.SettingsControllerPreset.PresetA);
        }

        for (int i = 0; i < actions.Length; i++) {
            int index = -1;

            // The position is 0 for actionName and otherwise its place in secondaryActions plus
            // one; a name found in neither also gives 0, since IndexOf returns -1.
            if (actionName == actions[i].name) {
                index = 0;
            } else {
                index = secondaryActions.ToList().IndexOf(actions[i].name) + 1;
            }
            ElementAssignment assigment = new ElementAssignment(controllerType, pollingInfo.elementType, pollingInfo.elementIdentifierId, pollingInfo.axisPole == Pole.Positive ? AxisRange.Positive : AxisRange.Negative, pollingInfo.keyboardKey, ModifierKeyFlags.None, actions[i].id, axisContribution, false);

            int overrideIndex = -1;
            // Positions beyond actionIndexes keep -1 and replace every match. With actionIndexes
            // {0, 2}, the first secondary action replaces its third matching entry.
            if (index >= 0 && index < actionIndexes.Length) {
                overrideIndex = actionIndexes[index];
            }
            AssignSaveNewMap(assigment, overrideIndex);
        }

        SetCurrentMapping();

        if (this.controllerType == ControllerType.Joystick) {
            if (!(this.controlsTab.toggleControllerPreset.options.Contains("Custom"))) {
                this.controlsTab.toggleControllerPreset.options.Add("Custom");
            }
            int selectionIndex = this.controlsTab.toggleControllerPreset.options.IndexOf("Custom");
            this.controlsTab.toggleControllerPreset.SetCurrentOption(selectionIndex, false);
        }
    }
}
