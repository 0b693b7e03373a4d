/*
 * Makes a selectable widget act as a party-mode checkbox. It passes on the widget's click and
 * selection events tagged with its PartyGameMode, and shows on or off with a check icon and
 * colour. Initialize and CleanUp attach and detach the widget handlers and must be called in
 * pairs.
 */
using System;
using UnityEngine;

public class UIPartyModeButton : MonoBehaviour
{
    public UISelectableWidget widget;
    public UITexture gameModeTexture;
    public UITexture checkIcon;
    public UILabel gameModeLabel;

    public Color unselectedColor;
    public Color selectedColor;

    public PartyGameMode gameMode;

    public event Action<PartyGameMode, bool> OnSelectionChanged;
    public event Action<UIPartyModeButton, PartyGameMode> OnButtonPressed;

    public void Initialize()
    {
        widget.OnSelectionChanged += Widget_OnSelectionChanged;
        widget.OnButtonClick += Widget_OnButtonClick;
    }

    void Widget_OnButtonClick(UISelectableWidget arg1, int arg2)
    {
        OnButtonPressed.InvokeSafe(this, gameMode);
    }
    
    void Widget_OnSelectionChanged(UISelectableWidget arg1, OnPlayerSelectArgs arg2)
    {
        OnSelectionChanged.InvokeSafe(gameMode, arg2.selected);
    }

    /// <summary>
    /// Toggles the on/off state
    /// </summary>
    /// <param name="active">If true, turn on</param>
    public void Toggle(bool active)
    {
        checkIcon.gameObject.SetActive(active);
        Color c = (active) ? selectedColor : unselectedColor;
        gameModeTexture.color = c;
        gameModeLabel.color = c;
    }

    internal void CleanUp()
    {
        widget.OnButtonClick -= Widget_OnButtonClick;
        widget.OnSelectionChanged -= Widget_OnSelectionChanged;
    }
}
