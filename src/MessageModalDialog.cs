/*
 * Shows a modal message with either an OK button or, without one, a loading icon, and runs a
 * callback when it closes. Setup must come before Show; it stores the message, button flag,
 * callback and delay flag, and resets the OK text. Show wires the button and starts
 * StartSelections, which can hold the button disabled through a three-second countdown. The
 * callback runs one frame later. Hide queues it when autoHide is off or no button is shown;
 * otherwise the OK click queues it.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Pop-up dialog shows a message to the player.
/// </summary>
public class MessageModalDialog : BaseMenuView
{
    public UISelectableWidget buttonOk;

    public UILabel labelOk;

    public UILabel messageLabel;

    public GameObject loadingIcon;

    protected Action _action;
    protected bool _withDelay;
    protected bool _showButton;

    private string labelButtonOk;

    public override bool IsVisible()
    {
        return gameObject.activeSelf;
    }

    public override void Show(bool fromHistory)
    {
        // Emptied before base.Show; StartSelections puts the OK button back once the button can be
        // selected.
        startSelectedList = new UISelectableWidget[0];
        
        gameObject.SetActive(true);

        Animation anim = GetComponent<Animation>();
        // With a zero time scale the animation would not advance, so it is not played during a
        // pause.
        if (anim != null && Time.timeScale > 0)
        {
            anim.Play();
        }

        base.Show(fromHistory);

        if (_showButton)
        {
            buttonOk.gameObject.SetActive(true);

            // Removed in Hide, so each Show must be matched by a Hide or the handler runs twice
            // per click.
            buttonOk.OnButtonClick += ButtonOk_OnButtonClick;
            
            StartCoroutine(StartSelections());
        }
        else
        {
            buttonOk.gameObject.SetActive(false);
        }

        if (loadingIcon)
        {
            loadingIcon.gameObject.SetActive(!_showButton);
        }
    }
    
    IEnumerator StartSelections()
    {
        if (_withDelay)
        {
            labelOk.text = "3";
            buttonOk.SetEnabled(false, true, false);
            // Real-time waits keep the countdown running while the time scale is zero.
            yield return new WaitForSecondsRealtime(1);
            labelOk.text = "2";
            yield return new WaitForSecondsRealtime(1);
            labelOk.text = "1";
            yield return new WaitForSecondsRealtime(1);
            labelOk.text = labelButtonOk;
            buttonOk.SetEnabled(true, true, false);
            SetSelectedObject(mainPlayerIndex, buttonOk, false);
            startSelectedList = new[] { buttonOk };

        }
        else
        {
            labelOk.text = labelButtonOk;
            yield return null;
            SetSelectedObject(mainPlayerIndex, buttonOk);
            startSelectedList = new[] { buttonOk };
        }
    }

    public override void Hide(bool isInHistory)
    {
        buttonOk.OnButtonClick -= ButtonOk_OnButtonClick;

        gameObject.SetActive(false);

        base.Hide(isInHistory);

        if (!autoHide || !_showButton)
        {
            if (GameModeHandler.ActiveMenuController)
            {
                // The coroutine runs on the menu controller because this object was just
                // deactivated and cannot run coroutines.
                GameModeHandler.ActiveMenuController.StartCoroutine(ExecuteActionDelayed());
            }
        }
    }

    IEnumerator ExecuteActionDelayed()
    {
        yield return null;
        _action.InvokeSafe();
        // Cleared so that a later Hide or click without a new Setup does not run the same callback
        // again.
        _action = null;
    }

    public virtual void Setup(string message, bool showButton, Action callback, bool withDelay = false)
    {
        messageLabel.text = message;
        _showButton = showButton;
        _action = callback;
        _withDelay = withDelay;
        labelButtonOk = Localization.Get("OK");
    }

    /// <summary>
    /// Setup overwrites this text, so it must be set after Setup.
    /// </summary>
    public string LabelButtonOk
    {
        set { labelButtonOk = value; }
    }

    protected void ButtonOk_OnButtonClick(UISelectableWidget button, int playerIndex)
    {
        if (GameModeHandler.ActiveMenuController.GetActiveView() == this)
        {
            GameModeHandler.ActiveMenuController.PreviousView();
        }

        if (autoHide && GameModeHandler.ActiveMenuController)
        {
            GameModeHandler.ActiveMenuController.StartCoroutine(ExecuteActionDelayed());
        }
    }
}
