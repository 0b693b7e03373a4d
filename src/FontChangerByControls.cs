/*
 * Switches a button prompt between a keyboard label and a controller-glyph label. Keyboard input
 * writes the text to the keyboard label, hides the glyph label and shows the keyboard label's
 * parent. Any other controller font writes the text to the glyph label, gives it the bitmap font
 * set up for that controller, shows it and hides the keyboard label's parent. Either label may be
 * left unassigned, and each step checks for it.
 */
using UnityEngine;
public class FontChangerByControls : MonoBehaviour
{
    public UILabel labelFontButton;
    public UILabel labelKeyboardButton;

    public void SetInputButton(string input, ControllerFonts controllerFont)
    {
        if(controllerFont == ControllerFonts.Keyboard)
        {
            if(labelKeyboardButton)
            {
                // Change UILabel for keyboard Characters
                labelKeyboardButton.text = input;
            }

            if(labelFontButton)
            {
                // Change UILabel for controller Characters
                labelFontButton.gameObject.SetActive(false);
            }

            // The parent object is toggled rather than the label itself, so whatever is grouped
            // with the keyboard label shows and hides along with it.
            if(labelKeyboardButton)
            {
                // Change UILabel for keyboard Characters
                labelKeyboardButton.transform.parent.gameObject.SetActive(true);
            }
        }
        else
        {
            if(labelFontButton)
            {
                labelFontButton.text = input;
            }

            // Apply the correct font
            if(labelFontButton)
            {
                labelFontButton.bitmapFont = EntryPoint.GLOBAL_CONFIG.uiOptions.fontsPerPlatform.FontPerController(controllerFont, false);
            }

            // Change UILabel for controller Characters
            if(labelFontButton)
            {
                labelFontButton.gameObject.SetActive(true);
            }

            // Change UILabel for keyboard Characters
            if(labelKeyboardButton)
            {
                labelKeyboardButton.transform.parent.gameObject.SetActive(false);
            }
        }
    }
}
