/*
 * Rebinds one polled element to the main action and to extra actions that each carry their own
 * modifier key. Unlike the base handler, it neither switches a preset B pad back to A nor marks
 * the preset as Custom. Each assignment goes through AssignSaveNewMap with every matching entry
 * replaced, and the label is refreshed at the end.
 */
using UnityEngine;

using Rewired;

public class UiCustomizeInputButtonMultiActModifKeys : UICustomizeInputButton {
    [System.Serializable]
    public struct ActionModif {
        public ModifierKeyFlags modifierKey;
        public string actionName;
    }

    public ActionModif[] alActionsWithModifiers;
    
    protected override void OnPollingComplete(ControllerPollingInfo pollingInfo) {
        InputAction action_ = ReInput.mapping.GetAction(this.actionName);

        ElementAssignment assigment = new ElementAssignment(controllerType, pollingInfo.elementType, pollingInfo.elementIdentifierId, pollingInfo.axisPole == Pole.Positive ? AxisRange.Positive : AxisRange.Negative, pollingInfo.keyboardKey, ModifierKeyFlags.None, action_.id, this.axisContribution, false);
        AssignSaveNewMap(assigment);
        // Each extra action gets the same element and pole with its own modifier flags, so one
        // press binds the main action and every modified variant.
        for (int i = 0; i < this.alActionsWithModifiers.Length; i++)
        {
            InputAction action_modif = ReInput.mapping.GetAction(alActionsWithModifiers[i].actionName);

            ElementAssignment assig_modif = new ElementAssignment(controllerType, pollingInfo.elementType, pollingInfo.elementIdentifierId, pollingInfo.axisPole == Pole.Positive ? AxisRange.Positive : AxisRange.Negative, pollingInfo.keyboardKey, this.alActionsWithModifiers[i].modifierKey, action_modif.id, this.axisContribution, false);
            AssignSaveNewMap(assig_modif);
        }

        SetCurrentMapping();
    }
}
