/*
 * Puts the first button mapped to one input into a single label, using the main player's
 * controller type when enabled, or SwitchHandheld when the debug flag is set.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIInputMappingEntrySingleFont : MonoBehaviour
{
    public InputButtonType inputButtonType;
    public UILabel labelInputButton;

    void OnEnable()
    {
        PlayerSetup playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(BaseMenuView.mainPlayerIndex);
        UpdateButtonInput(playerSetup.RewiredControllerType);
    }

    public void UpdateButtonInput(ControllerFonts controllerFont = ControllerFonts.Xbox)
    {
        if (GameplayController.DEBUG.switchForceSwitchFont)
        {
            controllerFont = ControllerFonts.SwitchHandheld;
        }

        List<string> buttonList = ButtonMappings.Button(inputButtonType, controllerFont);
        // An empty mapping leaves the label's previous text.
        if (buttonList.Count > 0)
        {
            labelInputButton.text = buttonList[0];
        }
    }
}
