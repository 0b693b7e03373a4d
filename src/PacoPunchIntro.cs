/*
 * Shows an animated intro over the main menu, hiding the menu background while it plays and
 * driving the animator through its Start and PressX triggers.
 */
using Rewired;
using UnityEngine;

public class PacoPunchIntro : MonoBehaviour
{
    public Animator PacoPunchAnimator;

    public void ShowPacoPunch()
    {
        BaseMenuController<MainMenuController>.Instance.uiBackground.SetActive(false);
        gameObject.SetActive(true);
        PacoPunchAnimator.SetTrigger("Start");
    }

    public void PressX()
    {
        PacoPunchAnimator.SetTrigger("PressX");
    }

    public void HidePacoPunch()
    {
        // Restores the background only if the menu controller still exists, so hiding also works
        // once the menu is gone.
        if (BaseMenuController<MainMenuController>.Instance)
        {
            BaseMenuController<MainMenuController>.Instance.uiBackground.SetActive(true);
        }
        gameObject.SetActive(false);
    }
}
