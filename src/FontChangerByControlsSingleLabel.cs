/*
 * Writes prompt text into one label and applies the bitmap font configured for the given
 * controller; unlike the two-label variant, the font lookup passes true.
 */
using UnityEngine;
public class FontChangerByControlsSingleLabel : MonoBehaviour
{
    public UILabel label;

    public void SetInputButton(string text, ControllerFonts controllerFont)
    {
        if (label)
        {
            label.text = text;
        }

        // Apply the correct font
        if (label)
        {
            label.bitmapFont = EntryPoint.GLOBAL_CONFIG.uiOptions.fontsPerPlatform.FontPerController(controllerFont,true);
        }
    }
}
