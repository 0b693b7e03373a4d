/*
 * Adds a confirm, keep and revert flow on top of TabViewSaveChanges, for settings that take effect
 * when applied. When NeedsApplyChanged is true, Hide stores the callback and asks for
 * confirmation. Confirming applies the changes and, if RevertDialogNeeded, starts a countdown
 * where Keep saves and Revert or timeout reverts. Cancelling reverts at once. Each path closes the
 * dialog with PreviousView and then runs the stored callback.
 */
using System.Collections;
using UnityEngine;
    
// This tab of the menu doesn't warrant the saving of changes , it applies them
public class TabViewApplyChanges : TabViewSaveChanges {

    protected virtual bool RevertDialogNeeded {
        get { return true; }
    }
    public bool changesToApply = false;

    public override void Hide(System.Action onHideDelayed) {
        if (NeedsApplyChanged()) {
            onHideDelayedAction = onHideDelayed;
            GameModeHandler.ActiveMenuController.ShowConfirmDialog(Localization.Get("CONFIRM_APPLY_SETTINGS"),
            ConfirmApplySettingsDialog, CancelApplySettingsDialog, Localization.Get("OK"), Localization.Get("CANCEL"));
        } else {
            // Goes to TabViewSaveChanges.Hide, which saves and then hides. On the dialog path this
            // method neither saves nor hides.
            base.Hide(onHideDelayed);
        }
    }

    Coroutine revertChangesCR;

    System.Action onHideDelayedAction;

    private void ExecuteOnHideAction() {
        if (onHideDelayedAction != null) onHideDelayedAction();
    }

    private void CancelApplySettingsDialog(ConfirmModalDialog dialog) {
        RevertChanges();
        GameModeHandler.ActiveMenuController.PreviousView();
        ExecuteOnHideAction();
    }

    private void ConfirmApplySettingsDialog(ConfirmModalDialog dialog) {
        GameModeHandler.ActiveMenuController.PreviousView();
        ApplyChanges();        
        if (RevertDialogNeeded) {
            ShowRevertChangesDialog();
        } else {
            ExecuteOnHideAction();
        }
    }
    
    
    private void ShowRevertChangesDialog() {
        if (revertChangesCR != null)
            StopCoroutine(revertChangesCR);
        revertChangesCR = StartCoroutine(ShowRevertDialogCountDown());
    }

    private IEnumerator ShowRevertDialogCountDown() {
        // Counts down using each frame's deltaTime. The label shows the rounded value, so 9.4
        // displays 9. When time runs out, the changes are reverted exactly as if Revert had been
        // pressed.
        float seconds = 10f;
        ConfirmModalDialog modalDialog = GameModeHandler.ActiveMenuController.ShowConfirmDialog(
               string.Format(Localization.Get("KEEP_CHANGES_REVERTING_IN_X"), Mathf.RoundToInt(seconds)),
                KeepChangesDialog, RevertChangesDialog,
                 Localization.Get("KEEP"), Localization.Get("REVERT"));

        while (seconds > 0) {
            modalDialog.messageLabel.text = string.Format(Localization.Get("KEEP_CHANGES_REVERTING_IN_X"), Mathf.RoundToInt(seconds));
            seconds -= Time.deltaTime;
            yield return null;
        }
        RevertChangesDialog(modalDialog);
    }
    
    private void RevertChangesDialog(ConfirmModalDialog obj) {
        StopCoroutine(revertChangesCR);
        GameModeHandler.ActiveMenuController.PreviousView();
        RevertChanges();
        ExecuteOnHideAction();
    }

    private void KeepChangesDialog(ConfirmModalDialog obj) {
        StopCoroutine(revertChangesCR);
        SaveChanges();
        GameModeHandler.ActiveMenuController.PreviousView();
        ExecuteOnHideAction();
    }

    public virtual void ApplyChanges() { }

    public virtual void RevertChanges() { }

    public virtual bool NeedsApplyChanged() {
        return false;
    }
}
