using Rewired;
using UnityEngine;

public class MessageModalDialogAnyController : MessageModalDialog
{
    /// <summary>
    /// Any controller's confirm press counts as OK, not just the main player's, once the OK button
    /// is shown and enabled.
    /// </summary>
    public override void UpdateMenuView()
    {
        base.UpdateMenuView();

        Rewired.Controller controller = Singleton<JoystickMapper>.Instance.PoolForAnyController(MenuInputButton.Confirm);
        if (controller != null && buttonOk.gameObject.activeSelf && buttonOk.IsEnabled)
        {
            ButtonOk_OnButtonClick(buttonOk, 0);
        }
    }

    public override void Show(bool fromHistory)
    {
        base.Show(fromHistory);
    }
}
