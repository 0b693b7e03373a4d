/*
 * Asks the player to confirm leaving a match. Show activates the dialog, hooks both buttons and
 * fades the background in; Hide unhooks them and deactivates it. No returns to the previous view.
 * Yes stops the multiplayer session with reason LeftLobby if one is running, then stops the game
 * and loads the main menu, in that order.
 */
using UnityEngine;

/// <summary>
/// Pop-up dialog shows during "quit match" confirm.
/// </summary>
public class QuitPauseMenuDialog : BaseMenuView
{
    public UISelectableWidget buttonYes;

    public UISelectableWidget buttonNo;

    public TweenAlpha tweenShowBackground;

    public override void Show(bool fromHistory)
    {
        base.gameObject.SetActive(true);
        base.Show(fromHistory);

        // Either button may be unassigned; each is hooked only when present, and Hide unhooks them
        // under the same checks.
        if (buttonYes)
        {
            buttonYes.OnButtonClick += ButtonYes_OnButtonClick;
        }

        if (buttonNo)
        {
            buttonNo.OnButtonClick += ButtonNo_OnButtonClick;
        }

        // The tween component is enabled before PlayForward so that it updates.
        tweenShowBackground.enabled = true;
        tweenShowBackground.PlayForward();
    }

    public override void Hide(bool isInHistory)
    {
        base.Hide(isInHistory);

        if (buttonYes)
        {
            buttonYes.OnButtonClick -= ButtonYes_OnButtonClick;
        }

        if (buttonNo)
        {
            buttonNo.OnButtonClick -= ButtonNo_OnButtonClick;
        }

        gameObject.SetActive(false);
    }

    public override bool IsVisible()
    {
        return gameObject.activeSelf;
    }

    #region Button callbacks
    void ButtonNo_OnButtonClick(UISelectableWidget btn, int playerIndex)
    {
        GameModeHandler.ActiveMenuController.PreviousView();
    }

    void ButtonYes_OnButtonClick(UISelectableWidget btn, int playerIndex)
    {
        // Let's disconnect player from current lobby
        if (Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
        {
            Singleton<NORDEVEXMultiplayer>.Instance.Stop(SessionFinishReason.LeftLobby);
        }
        
        GameModeHandler.Instance.StopGame();

        EntryPoint.Instance.LoadMainMenu();
    }
    #endregion
}
