/*
 * Blocking dialog shown while a player's controller is disconnected. Setup picks the player slot,
 * and Show pauses gameplay if it was running. UpdateMenuView polls every frame until one of these
 * happens: the player has a joystick again, someone holds Back long enough to return to the title
 * screen, or, with pairing enabled, an unused joystick presses Confirm and is handed to the
 * player. Hide reports through OnDialogForcedHidden when none of these marked the issue resolved,
 * and it unpauses only a pause that this dialog started.
 */
using Rewired;
using UnityEngine;

public class ControllerReconnectDialog : BaseMenuView
{
    public UILabel labelTitle;
    public UILabel labelMessage;
    public UILabel labelUsingAnotherController;
    public NetworkPlayerIDLabel labelUserName;
    /// <summary>
    /// Seconds Back must be held before returning to the title screen. It is also the divisor for
    /// the progress bar fill, so it must stay above zero.
    /// </summary>
    public float goBackSecondsCustom = 3f;

    /// <summary>
    /// True only when Show itself paused gameplay, so Hide does not resume a pause that something
    /// else set.
    /// </summary>
    bool _wePausedGameplay = false;
    int waitingForControllerForPSetupId;

    public event System.Action<ControllerReconnectDialog> OnControllerReconnected = null;
    public event System.Action<ControllerReconnectDialog> OnGoingBackToTitleScreen = null;
    public event System.Action<ControllerReconnectDialog, int> OnDialogForcedHidden = null;

    /// <summary>
    /// Seconds of Back held, counted in unscaled time so it keeps counting while gameplay is
    /// paused.
    /// </summary>
    float backCounter;
    public GameObject pairNewInputTip;

    PlayerSetup waitingForControllerPlayerSetup;
    bool pairNewEnabled;
    /// <summary>
    /// Set by the reconnect and return-to-title paths and reset by Setup. Hide checks it to tell
    /// whether the dialog was closed some other way.
    /// </summary>
    bool controllerIssueResolved;

    public void Setup(int playerSetupID, bool enablePairNew) {
        pairNewEnabled = enablePairNew;
        waitingForControllerForPSetupId = playerSetupID;
        waitingForControllerPlayerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(playerSetupID);

        PlayerSetup p = Singleton<MenuSelections>.Instance.GetPlayerSetup(playerSetupID);
        labelUserName.SetPlayerName(p.PlayerName, p.VerifiedOnlineAccount);

        controllerIssueResolved = false;
        labelUsingAnotherController.text = Localization.Get("USING_ANOTHER_CONTROLLER");
        labelMessage.text = Localization.Get("PLEASE_RECONNECT_CONTROLLER");
        labelTitle.text = string.Format(Localization.Get("CONTROLLER_DISCONNECTED"), Localization.Get("PS_WIRELESS_CONTROLLER"));

    }

    public override void Show(bool fromHistory)
    {
        _wePausedGameplay = false;
        base.gameObject.SetActive(true);
        backCounter = 0f;
        base.Show(fromHistory);

        pairNewInputTip.gameObject.SetActive(pairNewEnabled);

        // Uses Unity's object-to-bool conversion, so this is false when there is no instance or it
        // has been destroyed.
        bool inGameplayCompoenent = GameplayController.Instance;
        //If there is gameplay that is not yet paused, pause it, otherwise just animate the dialog only.
        if (inGameplayCompoenent && !GameplayController.Instance.Paused)
        {
            _wePausedGameplay = true;
            GameplayController.Instance.PauseGame(true);
        }
        else
        {
            Animation anim = GetComponent<Animation>();

            // When gameplay is already paused or absent, the dialog animation is played only while
            // the time scale is positive.
            if (anim != null && Time.timeScale > 0f)
            {
                anim.Play();
            }
        }
    }

    public override bool IsVisible()
    {
        return gameObject.activeSelf;
    }

    public override void Hide(bool isInHistory)
    {
        base.Hide(isInHistory);
        if (!controllerIssueResolved)
        {
            // Fired with the waited-for slot id when the dialog closes without a reconnect or a
            // return to the title screen.
            OnDialogForcedHidden.InvokeSafe(this, waitingForControllerForPSetupId);
        }
        gameObject.SetActive(false);

        if (_wePausedGameplay && GameplayController.Instance)
        {
            GameplayController.Instance.PauseGame(false);
        }
    }

    public override void UpdateMenuView()
    {
        base.UpdateMenuView();

        // The waited-for player owning any joystick counts as reconnected, whichever path assigned
        // it. The flag is set before PreviousDialog so the resulting Hide does not report a forced
        // close.
        if (waitingForControllerPlayerSetup.RewiredPlayer.controllers.joystickCount > 0)
        {
            controllerIssueResolved = true;
            GameModeHandler.ActiveMenuController.PreviousDialog();
            OnControllerReconnected.InvokeSafe(this);
        }
        else
        {
            Controller anyController = Singleton<JoystickMapper>.Instance.PoolForAnyController(MenuInputButton.Back);
            if (anyController != null)
            {
                // Holding Back fills the bar. With the default 3 seconds, holding for 1.5 seconds
                // gives a fill of 0.5, and once the total exceeds 3 the game returns to the title
                // screen.
                backCounter += Time.unscaledDeltaTime;
                progressGoBack.value = backCounter / goBackSecondsCustom;

                if (backCounter > goBackSecondsCustom)
                {
                    controllerIssueResolved = true;
                    OnGoingBackToTitleScreen.InvokeSafe(this);
                    backCounter = 0f;
                    
                    Singleton<ConsoleHelper>.Instance.ReturnToTitleScreen();
                }
            }
            else
            {
                // Releasing Back drains the counter at the same rate, clamped at zero. Holding for
                // 2 seconds and then letting go empties the bar after another 2 seconds.
                backCounter = Mathf.Max(backCounter - Time.unscaledDeltaTime, 0);

                if (pairNewEnabled)
                {
                    anyController = Singleton<JoystickMapper>.Instance.PoolForAnyController(MenuInputButton.Confirm, true);
                    if (anyController != null && anyController.type == ControllerType.Joystick)
                    {
                        Joystick joy = (Joystick)anyController;

                        // Checks slots 0 to 7. A joystick already owned by a human-controlled slot
                        // that is playing or loading is left alone, and returning here also skips
                        // the progress bar refresh below for this frame.
                        for (int i = 0; i < 8; i++)
                        {
                            PlayerSetup setup = Singleton<MenuSelections>.Instance.GetPlayerSetup(i);

                            if (setup.ControlledBy == CharacterControllerType.Player)
                            {
                                if (setup.IsPlaying || setup.IsLoadingData)
                                {
                                    if (setup.RewiredPlayer.controllers.Joysticks.Contains(joy))
                                    {
                                        return;
                                    }
                                }
                            }
                        }

                        // Reached only when no such slot owns the joystick; it is then reassigned
                        // to the waiting player's Rewired player.
                        Singleton<JoystickMapper>.Instance.ReAssignJoystick(joy, waitingForControllerPlayerSetup.RewiredPlayer);
                    }
                }
            }

            progressGoBack.gameObject.SetActive(backCounter > 0f);
            progressGoBack.value = backCounter / goBackSecondsCustom;
        }
    }
}
