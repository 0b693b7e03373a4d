/*
 * Forwards hover from a child object to its parent widget. When a visible cursor enters, the
 * enabled parent becomes the main player's selection in the active menu view.
 */
using UnityEngine;

public class UIChildButton : MonoBehaviour {
    public UISelectableWidget parentWidget;

    void OnHover(bool value) {
        if (!GameModeHandler.ActiveMenuController || !parentWidget || !parentWidget.IsEnabled || !Cursor.visible) return;

        if (value) {
            BaseMenuView activeView = GameModeHandler.ActiveMenuController.GetActiveView();
            if (activeView) {
                activeView.SetSelectedObject(BaseMenuView.mainPlayerIndex, parentWidget, false);
            }
        }
    }

}
