/*
 * Binds the player-side practice toggles to GameSettings.CurrentSettings.PracticeSettings.
 * InitSettings takes the settings object. InitUI subscribes the handlers and sets each widget from
 * that object. Each handler changes one field and passes the object back through SaveChanged, so
 * every toggle change reaches GameSettings at once.
 */
using System.Collections.Generic;
using System;

public class PracticeTabPlayer : TabView {

    public UIOptionsButton toggleDisplayHitBoxes;
    public UIOptionsButton toggleDisplayHurtBoxes;
    public UIOptionsButton toggleDisplayStun;
    public UIOptionsButton toggleDisplayDamageDone;
    public UIOptionsButton toggleDisplayInputs;
    public UIOptionsButton toggleResetPositionAfterCombo;
    public UIOptionsButton toggleRageFillMode;

    /// <summary>
    /// Every handler edits this object and then assigns it back to GameSettings through
    /// SaveChanged.
    /// </summary>
    private PracticeSettings practicePlayerSettings;

    protected override void InitSettings() {
        practicePlayerSettings = GameSettings.CurrentSettings.PracticeSettings;
    }

    protected override void InitUI() {
        toggleDisplayHitBoxes.OnOptionChanged += ToggleDrawHitBoxes_OnOptionChanged;
        toggleDisplayHurtBoxes.OnOptionChanged += ToggleDrawHurtBoxes_OnOptionChanged;
        toggleDisplayStun.OnOptionChanged += ToggleDrawStun_OnOptionChanged;
        toggleDisplayDamageDone.OnOptionChanged += ToggleDrawDamageDone_OnOptionChanged;
        toggleDisplayInputs.OnOptionChanged += ToggleDrawInputs_OnOptionChanged;

        toggleResetPositionAfterCombo.OnOptionChanged += ToggleResetPlayerPosition_OnOptionChanged;
        toggleRageFillMode.OnOptionChanged += ToggleRageFillMode_OnOptionChanged;

        // Option 1 means on and option 0 means off. The handlers test the option text
        // case-insensitively against "on".
        toggleDisplayHitBoxes.SetCurrentOption((practicePlayerSettings.displayHitBoxes? 1 : 0), false);
        toggleDisplayHurtBoxes.SetCurrentOption((practicePlayerSettings.displayHurtBoxes ? 1 : 0), false);
        toggleDisplayStun.SetCurrentOption((practicePlayerSettings.displayStun ? 1 : 0), false);
        toggleDisplayDamageDone.SetCurrentOption((practicePlayerSettings.displayDamageDone ? 1 : 0), false);
        toggleDisplayInputs.SetCurrentOption((practicePlayerSettings.displayInputs ? 1 : 0), false);
        toggleResetPositionAfterCombo.SetCurrentOption((practicePlayerSettings.resetPositionAfterCombo? 1 : 0), false);

        List<string> rageFillModeOptions = new List<string>(Enum.GetNames(typeof(PracticeSettings.RageFillMode)));
        // Options are assigned directly. Their order follows Enum.GetNames, so casting
        // rageFillMode to int selects the matching entry.
        toggleRageFillMode.options = rageFillModeOptions;
        toggleRageFillMode.SetCurrentOption((int)practicePlayerSettings.rageFillMode, false);

    }

    protected override void OnDestroy() {
        toggleDisplayHitBoxes.OnOptionChanged -= ToggleDrawHitBoxes_OnOptionChanged;
        toggleDisplayHurtBoxes.OnOptionChanged -= ToggleDrawHurtBoxes_OnOptionChanged;
        toggleDisplayStun.OnOptionChanged -= ToggleDrawStun_OnOptionChanged;
        toggleDisplayDamageDone.OnOptionChanged -= ToggleDrawDamageDone_OnOptionChanged;
        toggleDisplayInputs.OnOptionChanged -= ToggleDrawInputs_OnOptionChanged;

        toggleResetPositionAfterCombo.OnOptionChanged -= ToggleResetPlayerPosition_OnOptionChanged;
        toggleRageFillMode.OnOptionChanged -= ToggleRageFillMode_OnOptionChanged;
    }

    public void ToggleDrawHitBoxes_OnOptionChanged(int currentOptionIndex, string currentOptionString) {
        // Uses the passed text, so "On" gives true and "Off" gives false.
        practicePlayerSettings.displayHitBoxes = (currentOptionString.ToLower() == "on");
        SaveChanged();
    }

    public void ToggleDrawHurtBoxes_OnOptionChanged(int currentOptionIndex, string currentOptionString) {
        practicePlayerSettings.displayHurtBoxes = (currentOptionString.ToLower() == "on");
        SaveChanged();
    }

    public void ToggleDrawStun_OnOptionChanged(int currentOptionIndex, string currentOptionString) {
        practicePlayerSettings.displayStun = (currentOptionString.ToLower() == "on");
        SaveChanged();
    }

    public void ToggleDrawDamageDone_OnOptionChanged(int currentOptionIndex, string currentOptionString) {
        practicePlayerSettings.displayDamageDone = (currentOptionString.ToLower() == "on");
        SaveChanged();
    }

    public void ToggleDrawInputs_OnOptionChanged(int currentOptionIndex, string currentOptionString) {
        practicePlayerSettings.displayInputs = (currentOptionString.ToLower() == "on");
        SaveChanged();
    }

    public void ToggleResetPlayerPosition_OnOptionChanged(int currentOptionIndex, string currentOptionString) {
        practicePlayerSettings.resetPositionAfterCombo = (currentOptionString.ToLower() == "on");
        SaveChanged();
    }

    public void ToggleRageFillMode_OnOptionChanged(int currentOptionIndex, string currentOptionString) {        
        // The option text is converted back to an enum value by its position among the enum names.
        practicePlayerSettings.rageFillMode = (PracticeSettings.RageFillMode)IndexOf(currentOptionString, typeof(PracticeSettings.RageFillMode));
        SaveChanged();
    }

    void SaveChanged() {
        // Assigns the property after every single change, so its setter runs once per toggle.
        GameSettings.CurrentSettings.PracticeSettings = practicePlayerSettings;
    }
}
