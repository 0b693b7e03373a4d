/*
 * Cycles the texture shown on uiTexture through an internal list, wrapping at both ends. Left and
 * right player input step backward and forward, and each step raises onSelectionChanged with the
 * newly shown texture. When playDefaultSounds is set, each step also plays the click sound.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Class created to cycle textures
/// </summary>
[AddComponentMenu("Scripts/GUI/Common/UISelectSlider")]
public class UISelectSlider : UISelectableWidget
{
    public event Action<Texture> onSelectionChanged;


    public UIButton arrowLeft;
    public UIButton arrowRight;
    public UITexture uiTexture;
    private List<Texture> listElements = new List<Texture>();
    private int index;

    protected override void Initialize()
    {
        base.Initialize();
    }



    public void PreviousOption()
    {
        if (listElements.Count == 0)
        {
            return;
        }
        // Stepping back from the first element wraps to the last. With three textures, index 0
        // becomes 2.
        if (index == 0)
        {
            index = listElements.Count - 1;
        }
        else
        {
            index--;
        }

        uiTexture.mainTexture = listElements[index];
        // Listeners receive the same texture that was just assigned, after the display has
        // changed.
        this.onSelectionChanged.InvokeSafe(listElements[index]);

    }
    public void NextOption()
    {
        if (listElements.Count == 0)
        {
            return;
        }
        // Stepping forward from the last element wraps to the first. With three textures, index 2
        // becomes 0. An empty list returns above, so the index is never used on an empty list.
        if (index == listElements.Count - 1)
        {
            index = 0;
        }
        else
        {
            index++;
        }

        uiTexture.mainTexture = listElements[index];
        this.onSelectionChanged.InvokeSafe(listElements[index]);

    }

    void OnPlayerButtonLeft(int playerIndex)
    {
        PreviousOption();
        // The click sound plays only after the option has changed.
        if (playDefaultSounds)
        {
            PlayButtonClickSound();
        }
    }

    void OnPlayerButtonRight(int playerIndex)
    {
        NextOption();
        if (playDefaultSounds)
        {
            PlayButtonClickSound();
        }
    }
}
