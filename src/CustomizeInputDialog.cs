/*
 * Modal that waits for the next button or axis press in order to rebind an input. Setup records
 * the target controller type and the callback, and collects every connected controller of that
 * type that shares the given controller's hardware identifier; UpdateMenuView polls those each
 * frame. The first successful poll is passed to the callback and shown as a glyph, and the dialog
 * then closes after about a second. With no input, a ten-second countdown closes it instead. Setup
 * must run before the dialog updates, because the controller list is created there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rewired;
using UnityEngine;

public class CustomizeInputDialog : BaseMenuView
{
    public UILabel messageLabel;
    public FontChangerByControlsSingleLabel selectedInput;
    public UILabel autoCancelLabel;

    private ControllerType controlType;
    private Controller controller;
    private InputAction[] inputActions;
    private ControllerMap map;
    private AxisRange axisRange;

    /// <summary>
    /// Seconds between showing the captured input and closing the dialog, measured in unscaled
    /// time.
    /// </summary>
    private const int HIDE_DELAY = 1;
    /// <summary>
    /// Seconds before the dialog closes by itself when no input arrives; also the starting value of
    /// the countdown.
    /// </summary>
    private const float AUTO_HIDE_DELAY = 10f;

    /// <summary>
    /// Set on the first successful poll so that later frames stop polling and do not invoke the
    /// callback again.
    /// </summary>
    private bool inputReceived = false;
    private Coroutine autoHideCR;

    private Action<ControllerPollingInfo> onPollingSuccessfull = null;

    public override bool IsVisible() {
        return gameObject.activeInHierarchy;
    }

    private List<Controller> controllersToPool;
    public void Setup(ControllerType controllerType, Controller ctrler, string messageText, System.Action<ControllerPollingInfo> onBindingComplete) {
        controlType = controllerType;
        controller = ctrler;
        onPollingSuccessfull = onBindingComplete;
        messageLabel.text = messageText;
        selectedInput.SetInputButton("...", PlayerSetup.GetControllerFont(ctrler));
        autoCancelLabel.text = Localization.Get("CANCEL_IN_") + Mathf.FloorToInt(AUTO_HIDE_DELAY);
        inputReceived = false;

        controllersToPool = new List<Controller>();

        // Matching by hardware identifier means input from another connected device of the same
        // kind is accepted as well as input from the controller passed in.
        foreach (Controller c in ReInput.controllers.Controllers) {
            if (c.type == controllerType && c.hardwareIdentifier == controller.hardwareIdentifier) {
                controllersToPool.Add(c);
            }
        }
    }

    public override void Show(bool fromHistory) {
        gameObject.SetActive(true);
        base.Show(fromHistory);
        // The handle is kept so that a successful poll can stop the countdown before it closes the
        // dialog.
        autoHideCR = StartCoroutine(AutoHideCounterCR());
    }

    public override void Hide(bool isInHistory) {
        base.Hide(isInHistory);
        // Deactivating the GameObject also stops any coroutines still running on this component,
        // including the countdown.
        gameObject.SetActive(false);
    }

    public override void UpdateMenuView() {
        if (!inputReceived) {
            foreach (Controller c in controllersToPool) {
                ControllerPollingInfo pollInfo = ReInput.controllers.polling.PollControllerForFirstElementDown(controlType, c.id);

                if (pollInfo.success) {
                    onPollingSuccessfull.InvokeSafe(pollInfo);

                    ControllerFonts mostImportantFontNeeded = PlayerSetup.GetControllerFont(c);

                    selectedInput.SetInputButton("...", mostImportantFontNeeded);

                    string identifierToTranslate;

                    // Keyboard elements are mapped by their name. For other controllers, a button
                    // uses its element name and an axis uses the name of the pole that moved,
                    // positive or negative.
                    if (mostImportantFontNeeded == ControllerFonts.Keyboard || mostImportantFontNeeded == ControllerFonts.KeyboardSecondary) {
                        identifierToTranslate = ButtonMappings.StringToSpecialCharacter(pollInfo.elementIdentifierName);
                    } else {
                        string identifier = null;

                        if (pollInfo.elementType == ControllerElementType.Button) {
                            identifier = pollInfo.elementIdentifierName;
                        } else if (pollInfo.axisPole == Pole.Positive) {
                            identifier = pollInfo.elementIdentifier.positiveName;
                        } else {
                            identifier = pollInfo.elementIdentifier.negativeName;
                        }

                        identifierToTranslate = ButtonMappings.FontButtonsFromMappingPerIdentifier(identifier, mostImportantFontNeeded);
                    }

                    selectedInput.SetInputButton(identifierToTranslate, mostImportantFontNeeded);

                    // clear autohide coroutine if it's running.
                    if (autoHideCR != null) {
                        StopCoroutine(autoHideCR);
                        autoHideCR = null;
                    }

                    inputReceived = true;

                    // hide after a short delay.
                    StartCoroutine(DelayHideCR());
                }
            }
        }
    }

    private IEnumerator AutoHideCounterCR() {
        float timer = 0f;

        while (timer < AUTO_HIDE_DELAY) {
            timer += Time.unscaledDeltaTime;
            // Shows the whole seconds remaining, rounded down; at a timer of 3.4 it reads 6.
            autoCancelLabel.text = "Cancel in " + Mathf.FloorToInt(AUTO_HIDE_DELAY - timer);
            yield return null;
        }

        GameModeHandler.ActiveMenuController.PreviousView();
    }

    private IEnumerator DelayHideCR() {
        float timer = 0f;

        // HIDE_DELAY is an int compared against a float timer, so this waits at least one second
        // of unscaled time.
        while (timer < HIDE_DELAY) {
            timer += Time.unscaledDeltaTime;
            yield return null;
        }

        GameModeHandler.ActiveMenuController.PreviousView();
    }
}
