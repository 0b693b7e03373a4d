/*
 * Shows the buttons mapped to one input for the active controller type, over a set of label slots,
 * with an optional loading placeholder. Font updates come from OnEnable, from the menu controller
 * when auto-registered, or from HideLoading, which redraws with the last font. While the
 * placeholder is visible, labels are left untouched, and a parent UITable is repositioned one
 * frame after each redraw.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIInputMappingEntry : MonoBehaviour
{
    public InputButtonType inputButtonType;
    public UILabel labelInputName;
    public List<FontChangerByControls> labelInputButtons;
    public bool autoRegisterForControllerUpdates;
    public bool showMoreThanOneInputButtonForController;
    public bool neverShowKeyboardControls;
    public GameObject loading;
    private ControllerFonts _lastControllerFont;

    UITable table;

    /// <summary>
    /// Registration and the OnDestroy unregistration both depend on
    /// autoRegisterForControllerUpdates. Awake calls the controller without a null check, while
    /// OnDestroy checks it.
    /// </summary>
    void Awake()
    {
        if (autoRegisterForControllerUpdates)
        {
            GameModeHandler.ActiveMenuController.RegisterUITipButton(this);
        }
        if (loading)
        {
            loading.SetActive(false);
        }
        table = GetComponent<UITable>();
    }

    void OnDestroy()
    {
        if (autoRegisterForControllerUpdates && GameModeHandler.ActiveMenuController)
        {
            GameModeHandler.ActiveMenuController.UnregisterUITipButton(this);
        }
    }

    /// <summary>
    /// Uses the main player's controller type each time the entry becomes active.
    /// </summary>
    void OnEnable()
    {
        PlayerSetup playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(BaseMenuView.mainPlayerIndex);
        UpdateButtonInput(playerSetup.RewiredControllerType);
    }

    [ContextMenu("Refresh Button")]
    public void RefreshButtonForController()
    {
        UpdateButtonInput();
    }

    /// <summary>
    /// Keyboard fonts are first swapped for Xbox when hidden, and the debug Switch flag is applied
    /// after that, so it wins.
    /// </summary>
    public void UpdateButtonInput(ControllerFonts controllerFont = ControllerFonts.Xbox)
    {
        if (neverShowKeyboardControls && (controllerFont == ControllerFonts.Keyboard || controllerFont == ControllerFonts.KeyboardSecondary))
        {
            controllerFont = ControllerFonts.Xbox;
        }
        if (GameplayController.DEBUG.switchForceSwitchFont)
        {
            controllerFont = ControllerFonts.SwitchHandheld;
        }

        // Kept so HideLoading can redraw with the same font.
        _lastControllerFont = controllerFont;

        if (!loading || !loading.activeSelf)
        {
            List<string> buttonList = ButtonMappings.Button(inputButtonType, controllerFont);
            // With multi-button display on, a mapping that has more entries than label slots is
            // skipped entirely and the labels keep their previous content. With it off, this
            // branch always runs.
            if (buttonList.Count <= labelInputButtons.Count || !showMoreThanOneInputButtonForController)
            {
                int buttonListLength = buttonList.Count;
                // Keyboards show every mapped key that has a label. Controllers show one unless the
                // flag is set. An empty mapping hides all labels.
                if (controllerFont != ControllerFonts.Keyboard && controllerFont != ControllerFonts.KeyboardSecondary && !showMoreThanOneInputButtonForController && buttonList.Count >= 1)
                {
                    buttonListLength = 1;
                }
                // For example, a keyboard with 3 mappings and 2 labels shows 2.
                buttonListLength = Mathf.Min(buttonListLength, labelInputButtons.Count);
                for (int i = 0; i < buttonListLength; ++i)
                {
                    labelInputButtons[i].gameObject.SetActive(true);
                    labelInputButtons[i].SetInputButton(buttonList[i], controllerFont);
                }
                // Unused slots are hidden so stale buttons don't remain.
                for (int i = buttonListLength; i < labelInputButtons.Count; ++i)
                {
                    labelInputButtons[i].gameObject.SetActive(false);
                }
            }
            RepositionTable();
        }
    }

    /// <summary>
    /// Waits one frame before asking the table to lay out again.
    /// </summary>
    private IEnumerator RepositionDelayedCR()
    {
        yield return null;
        table.Reposition();
    }

    public void RepositionTable()
    {
        if (table && gameObject.activeInHierarchy)
        {
            StartCoroutine(RepositionDelayedCR());
        }
    }

    /// <summary>
    /// Hides every label, which UpdateButtonInput then leaves alone until HideLoading.
    /// </summary>
    public void ShowLoading()
    {
        int count = labelInputButtons.Count;
        for (int i = 0; i < count; ++i)
        {
            labelInputButtons[i].gameObject.SetActive(false);
        }
        if (loading)
        {
            loading.SetActive(true);
        }
    }

    public void HideLoading()
    {
        // Redraws only if the placeholder was actually showing.
        if (loading && loading.activeSelf)
        {
            loading.SetActive(false);
            UpdateButtonInput(_lastControllerFont);
        }
    }
}
