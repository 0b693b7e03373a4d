/*
 * Runs one menu screen: it keeps, for up to eight player slots, the widget each player has
 * selected in each selection group, and turns menu input into UICamera.Notify messages on those
 * widgets. Show sets up the tables on first use, hides the tips bar if needed, refreshes input
 * tips and, on a fresh show, picks a start widget one frame later. Hide keeps selections when the
 * view stays in history and clears them otherwise. HandleButton records held buttons that
 * LeftRightTriggerPressed reads until UpdateMenuView clears them. Subclasses supply IsVisible and
 * may override the Refresh, OnGoingBack and timer hooks.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Rewired;

[RequireComponent(typeof(UIPanel))]
public abstract class BaseMenuView : MonoBehaviour
{
    public MenuViewType viewType;

    /// <summary>
    /// Static, so every view shares it. Start selection uses it when multiple selections are off,
    /// and only this player can move sliders in HandleButton.
    /// </summary>
    public static int mainPlayerIndex = 0;
    /// <summary>
    /// When true, the start widget goes to the lowest-numbered playing slot instead of
    /// mainPlayerIndex.
    /// </summary>
    public bool allowMultiplePlayerSelections;
    /// <summary>
    /// Back leaves the view directly only while this is 0 or less.
    /// </summary>
    public float goBackSeconds = 0;
    public bool canShowRandomGameplayTips;
    public GameObject[] activateWhenGoingBack;
    public GameObject[] deactivateWhenGoingBack;
    public bool autoHide = true;
    /// <summary>
    /// StartTimer does nothing when this is 0 or less.
    /// </summary>
    public int timerSeconds = 10;
    /// <summary>
    /// Gates every Alt direction button in press and release handling.
    /// </summary>
    public bool useSecondaryNavigation = true;

    /// <summary>
    /// Ordered candidates; the first one that qualifies wins.
    /// </summary>
    public UISelectableWidget[] startSelectedList;
    public UIProgressBar progressGoBack;
    public UIInputTips uiInputTips;

    /// <summary>
    /// Indexed by player slot 0-7; each maps a selection group to its selected widget, or to null
    /// after RemoveSelection. Null before Initialize and after OnDestroy.
    /// </summary>
    private Dictionary<int, UISelectableWidget>[] _selections;
    protected bool _initialized = false;
	/// <summary>
	/// Player index to the buttons passed to HandleButton since the last UpdateMenuView, each
	/// listed at most once.
	/// </summary>
	protected Dictionary<int, List<MenuInputButton>> buttonsDown;
    /// <summary>
    /// Group used to look up a player's current selection; press and release read it with the
    /// indexer, so a slot missing here throws KeyNotFoundException.
    /// </summary>
    private Dictionary<int, int> playerActiveSelectionGroup;

    private Coroutine _timerCoroutine;

    /// <summary>
    /// Runs from Show whenever _initialized is false: on the first show and again after Hide(false)
    /// or OnDestroy. Every active group goes back to 0.
    /// </summary>
    protected virtual void Initialize()
    {
        _initialized = true;

        playerActiveSelectionGroup = new Dictionary<int, int>(8)
        {
            { 0, 0 },
            { 1, 0 },
            { 2, 0 },
            { 3, 0 },
            { 4, 0 },
            { 5, 0 },
            { 6, 0 },
            { 7, 0 }
        };

        // One table per slot; SetSelectedObject and RemoveSelection index this array directly, so
        // player indices must be 0-7.
        _selections = new Dictionary<int, UISelectableWidget>[]
        {
            new Dictionary<int, UISelectableWidget>(),
            new Dictionary<int, UISelectableWidget>(),
            new Dictionary<int, UISelectableWidget>(),
            new Dictionary<int, UISelectableWidget>(),
            new Dictionary<int, UISelectableWidget>(),
            new Dictionary<int, UISelectableWidget>(),
            new Dictionary<int, UISelectableWidget>(),
            new Dictionary<int, UISelectableWidget>()
        };

        buttonsDown = new Dictionary<int, List<MenuInputButton>>();
    }

    public virtual void Refresh()
    {

    }

    public virtual void Show(bool fromHistory)
    {
        if(!_initialized)
        {
            Initialize();
        }

        // The tips bar is hidden only when this view disallows tips and both the main menu
        // controller and the tips bar exist.
        if(!canShowRandomGameplayTips && BaseMenuController<MainMenuController>.Instance && UITipsBar.Instance)
        {
            UITipsBar.Instance.Hide();
        }

        if (progressGoBack)
        {
            progressGoBack.value = 0;
        }

        // Tips follow the player who last pressed pause when that index is 0 or more, and player 0
        // otherwise.
        int playerId = 0;

        if (GameplayController.Instance != null && GameplayController.Instance.PlayerIndexLastPressedPause >= 0)
        {
            playerId = GameplayController.Instance.PlayerIndexLastPressedPause;
        }

        PlayerSetup playerMain = Singleton<MenuSelections>.Instance.GetPlayerSetup(playerId);

        if (uiInputTips != null)
        {
            uiInputTips.RefreshTipsControllerTypes(playerMain.RewiredControllerType);
        }
            
        GameModeHandler.ActiveMenuController.UpdateUITipButtons(playerMain.RewiredControllerType);

        // Undoes ActivateGoingBack: the going-back objects are turned off and the others on.
        DeactivateGoingBack();

        // A view shown from history still holds the selections that Hide(true) kept, so the start
        // widget is set only on a fresh show.
        if (!fromHistory)
        {
            // The coroutine belongs to the active menu controller, so disabling this view's object
            // does not stop it.
            GameModeHandler.ActiveMenuController.StartCoroutine(SetStartSelections());
        }

        Refresh();
    }

    /// <summary>
    /// Each stored widget drops its selections through RemoveAllSelections, then every slot's table
    /// is emptied; no OnPlayerSelect messages are sent. Null entries are skipped, and nothing
    /// happens when _selections is null.
    /// </summary>
    protected void ClearSelections()
    {
        if(_selections != null)
        {
            for (int i = 0; i < 8; i++)
            {
                var p = _selections[i];

                if (p != null)
                {
                    var enumer = p.GetEnumerator();

                    while (enumer.MoveNext())
                    {
                        var item = enumer.Current;

                        if (item.Value)
                        {
                            item.Value.RemoveAllSelections();
                        }
                    }

                    p.Clear();
                }
            }
        }
    }

    private IEnumerator SetStartSelections()
    {
        // Waits one frame, so IsEnabled and activeSelf are read after Show returns.
        yield return null;

        var size = startSelectedList.Length;
        
        for (int i = 0; i < size; i++)
        {
            var item = startSelectedList[i];

            // Takes the first entry that is present, enabled and active; if none qualifies,
            // nothing is selected.
            if (item && item.IsEnabled && item.gameObject.activeSelf)
            {
                SetStartSelectedWidget(item);
                break;
            }
        }
    }

    private void SetStartSelectedWidget(UISelectableWidget startSelectedDefault)
    {
        if (startSelectedDefault)
        {
            if(allowMultiplePlayerSelections)
            {
                // Only the lowest playing slot gets the widget: with slots 2 and 5 playing, slot
                // 2. With no one playing, nothing is selected.
                for (int i = 0; i < 8; i++)
                {
                    PlayerSetup player = Singleton<MenuSelections>.Instance.GetPlayerSetup(i);

                    if(player.IsPlaying)
                    {
                        SetSelectedObject(i, startSelectedDefault, true);
                        break;
                    }
                }
            }
            else
            {
                SetSelectedObject(mainPlayerIndex, startSelectedDefault, true);
            }
        }
    }

    /// <summary>
    /// The timer always stops. A view leaving history loses its selections and is set up again by
    /// its next Show.
    /// </summary>
    public virtual void Hide(bool isInHistory)
    {
        StopTimer();

        if (!isInHistory)
        {
            ClearSelections();
            _initialized = false;
        }
    }

	protected virtual void OnDestroy()
	{
        // A visible view is hidden as if leaving history, then _selections is nulled so
        // GetSelectedObject returns null and ClearSelections does nothing.
        if(IsVisible() == true)
        {
            Hide(false);
        }

        _initialized = false;
        _selections = null;
	}

    public virtual void EnableKeyNavigation(bool enable)
    {
        // This overload of GetComponentsInChildren skips inactive children.
        var naviagations = gameObject.GetComponentsInChildren<UINavigation>();

        for(int i = 0, size = naviagations.Length; i < size; i++)
        {
            naviagations[i].enabled = enable;
        }
    }

    public virtual void SetSelectedObject(int playerIdx, UISelectableWidget sel, bool ignoreTransitionAndSound = false)
    {
        SetSelectedObject(playerIdx, sel, ignoreTransitionAndSound, false);
    }

    /// <summary>
    /// sel must not be null. A widget without allowMultipleSelections is left alone while
    /// IsSelected reports true. Otherwise it replaces this player's widget in its group: the old
    /// one gets OnPlayerSelect with selected false, then the new one with selected true. Selecting
    /// the widget already stored sends nothing.
    /// </summary>
    public virtual void SetSelectedObject(int playerIdx, UISelectableWidget sel, bool ignoreTransitionAndSound, bool silent)
    {
        if (!sel.allowMultipleSelections && sel.IsSelected())
            return;

        var selections = _selections[playerIdx];

        // The group slot starts as null so the compare below works and RemoveSelection ignores it.
        if (!selections.ContainsKey(sel.selectionGroup))
            selections.Add(sel.selectionGroup, null);

        if (selections[sel.selectionGroup] != sel)
        {
            // Deselecting first makes the old widget's message go out before the new one's.
            RemoveSelection(playerIdx, selections[sel.selectionGroup], ignoreTransitionAndSound);

            selections[sel.selectionGroup] = sel;

            UICamera.Notify(sel.gameObject, "OnPlayerSelect", new OnPlayerSelectArgs()
            {
                playerIndex = playerIdx,
                selected = true,
                ignoreTransitionAndSound = ignoreTransitionAndSound,
                silent = silent
            });
        }
    }

    /// <summary>
    /// Clears whatever widget is stored in sel's group, not necessarily sel: passing B while A
    /// holds the group deselects A. silent is never set on this message.
    /// </summary>
    public void RemoveSelection(int playerIndex, UISelectableWidget sel, bool ignoreTransitionAndSound = false)
    {
        if (sel != null)
        {
            var selections = _selections[playerIndex];

            if (selections.ContainsKey(sel.selectionGroup))
            {
                var ret = selections[sel.selectionGroup];

                if (ret)
                {
                    GameObject obj = ret.gameObject;
                    // The entry is nulled before Notify, so handlers already see it as deselected.
                    selections[sel.selectionGroup] = null;
                    UICamera.Notify(obj, "OnPlayerSelect", new OnPlayerSelectArgs()
                    {
                        playerIndex = playerIndex,
                        selected = false,
                        ignoreTransitionAndSound = ignoreTransitionAndSound
                    });
                }
            }
        }
    }

    /// <summary>
    /// Returns null before Initialize, after OnDestroy, for a slot past the array, for a group
    /// never used, or for a group cleared by RemoveSelection.
    /// </summary>
    public UISelectableWidget GetSelectedObject(int playerIndex, int selectionGroup = 0)
    {
        if (_selections != null && _selections.Length > playerIndex)
        {
            var dict = _selections[playerIndex];

            if(dict.ContainsKey(selectionGroup))
            {
                return dict[selectionGroup];
            }
        }

        return null;
    }

    /// <summary>
    /// Players with no entry read as group 0.
    /// </summary>
    public int GetActiveSelectionGroup(int playerId)
    {
        if (playerActiveSelectionGroup.ContainsKey(playerId))
            return playerActiveSelectionGroup[playerId];

        return 0;
    }

    /// <summary>
    /// Adds or overwrites, so it can add slots beyond 0-7.
    /// </summary>
    public void SetActiveSelectionGroup(int playerId, int groupId)
    {
        playerActiveSelectionGroup[playerId] = groupId;
    }

    public virtual void HandleButtonPress(int playerIndex, MenuInputButton btn)
    {
        var currentSelection = GetSelectedObject(playerIndex, playerActiveSelectionGroup[playerIndex]);
        
        // With no selection, this press uses the first active entry of startSelectedList
        // (IsEnabled is not checked here) or else entry 0. The widget is not stored as selected.
        if (!currentSelection && startSelectedList.Length > 0)
        {
            for (int i = 0, length = startSelectedList.Length; i < length; i++)
            {
                var item = startSelectedList[i];
                
                if (item && item.gameObject.activeSelf)
                {
                    currentSelection = item;
                    break;
                }
            }
            
            if (!currentSelection)
            {
                currentSelection = startSelectedList[0];
            }
        }

        // While a text input on the selection is selected, Back does not leave and directions do
        // not move.
        var uiInputCurrentSelection = currentSelection ? currentSelection.GetComponent<UIInput>() : null;

        //buttons that leave a view
        if(btn == MenuInputButton.Back && IsVisible() && autoHide && goBackSeconds <= 0)
        {
            // OnGoingBack runs before PreviousView. The method then goes on, but Back is no
            // direction, so the navigation loop below ends on its first pass.
            if (uiInputCurrentSelection == null || uiInputCurrentSelection.isSelected == false)
            {
                OnGoingBack();
                GameModeHandler.ActiveMenuController.PreviousView();
            }
        }

        //handle the rest
        if (currentSelection)
        {
            if (btn == MenuInputButton.Confirm)
            {
                // Toggles get OnPlayerChange and other widgets get OnPlayerClick, each with the
                // player index.
                if (currentSelection.Toggle)
                {
                    UICamera.Notify(currentSelection.gameObject, "OnPlayerChange", playerIndex);
                }
                else
                {
                    UICamera.Notify(currentSelection.gameObject, "OnPlayerClick", playerIndex);
                }
            }
            else if (uiInputCurrentSelection == null || uiInputCurrentSelection.isSelected == false)//dont move around when inputing name
            {
                // A selection without a UINavigation ignores direction buttons.
                var navigation = currentSelection ? currentSelection.GetComponent<UINavigation>() : null;

                if (navigation)
                {
                    GameObject next = null;
                    UISelectableWidget next_Selection = null;

                    UISelectableWidget prev_Selection = currentSelection;

                    // Walks neighbours in the pressed direction until it reaches an enabled widget
                    // in the same group. Example: Down from A reaches disabled B, the walk goes on
                    // from B's own navigation to enabled C, and C is selected.
                    while (!next_Selection || !next_Selection.IsEnabled || next_Selection.selectionGroup != currentSelection.selectionGroup)
                    {
                        switch (btn)
                        {
                            case MenuInputButton.Down: next = navigation.GetDown(); break;
                            // When secondary navigation is off, next stays null and the edge
                            // branch below sends nothing.
                            case MenuInputButton.DownAlt: if (useSecondaryNavigation) next = navigation.GetDown(); break;
                            case MenuInputButton.Left: next = navigation.GetLeft(); break;
                            case MenuInputButton.LeftAlt: if (useSecondaryNavigation) next = navigation.GetLeft(); break;
                            case MenuInputButton.Up: next = navigation.GetUp(); break;
                            case MenuInputButton.UpAlt: if (useSecondaryNavigation) next = navigation.GetUp(); break;
                            case MenuInputButton.Right: next = navigation.GetRight(); break;
                            case MenuInputButton.RightAlt: if (useSecondaryNavigation) next = navigation.GetRight(); break;
                        }

                        if (next)
                        {
                            next_Selection = next.GetComponent<UISelectableWidget>();

                            // A child button stands in for its parent widget.
                            if (!next_Selection)
                            {
                                var child = next.GetComponent<UIChildButton>();

                                if (child)
                                {
                                    next_Selection = child.parentWidget;
                                }
                            }

                            // Stops when the neighbour is not a widget or is the widget just
                            // visited.
                            if (next_Selection && next_Selection != prev_Selection)
                            {
                                if (next_Selection.IsEnabled && next_Selection.selectionGroup == currentSelection.selectionGroup)
                                {
                                    SetSelectedObject(playerIndex, next_Selection);
                                }
                                else
                                {
                                    // Skips this widget and continues from its own navigation;
                                    // next is reset for the next pass.
                                    navigation = next_Selection.GetComponent<UINavigation>();
                                    next = null;
                                }
                            }
                            else
                            {
                                break;
                            }

                            prev_Selection = next_Selection;
                        }
                        else
                        {
                            // At an edge with no neighbour, the current selection is told which
                            // direction was pressed.
                            switch (btn)
                            {
                                case MenuInputButton.Down: UICamera.Notify(currentSelection.gameObject, "OnPlayerButtonDown", playerIndex); break;
                                case MenuInputButton.DownAlt: if (useSecondaryNavigation) UICamera.Notify(currentSelection.gameObject, "OnPlayerButtonDown", playerIndex); break;
                                case MenuInputButton.Left: UICamera.Notify(currentSelection.gameObject, "OnPlayerButtonLeft", playerIndex); break;
                                case MenuInputButton.LeftAlt: if (useSecondaryNavigation) UICamera.Notify(currentSelection.gameObject, "OnPlayerButtonLeft", playerIndex); break;
                                case MenuInputButton.Up: UICamera.Notify(currentSelection.gameObject, "OnPlayerButtonUp", playerIndex); break;
                                case MenuInputButton.UpAlt: if (useSecondaryNavigation) UICamera.Notify(currentSelection.gameObject, "OnPlayerButtonUp", playerIndex); break;
                                case MenuInputButton.Right: UICamera.Notify(currentSelection.gameObject, "OnPlayerButtonRight", playerIndex); break;
                                case MenuInputButton.RightAlt: if (useSecondaryNavigation) UICamera.Notify(currentSelection.gameObject, "OnPlayerButtonRight", playerIndex); break;
                            }

                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sends the release message for every direction, whether or not a neighbour exists; a player
    /// without a selection is ignored.
    /// </summary>
    public virtual void HandleButtonRelease(int playerIndex, MenuInputButton btn)
    {
        var currentSelection = GetSelectedObject(playerIndex, playerActiveSelectionGroup[playerIndex]);

        if(!currentSelection)
        {
            return;
        }

        switch (btn)
        {
            case MenuInputButton.Down: UICamera.Notify(currentSelection.gameObject, "OnPlayerButtonDownReleased", playerIndex); break;
            case MenuInputButton.DownAlt: if (useSecondaryNavigation) UICamera.Notify(currentSelection.gameObject, "OnPlayerButtonDownReleased", playerIndex); break;
            case MenuInputButton.Left: UICamera.Notify(currentSelection.gameObject, "OnPlayerButtonLeftReleased", playerIndex); break;
            case MenuInputButton.LeftAlt: if (useSecondaryNavigation) UICamera.Notify(currentSelection.gameObject, "OnPlayerButtonLeftReleased", playerIndex); break;
            case MenuInputButton.Up: UICamera.Notify(currentSelection.gameObject, "OnPlayerButtonUpReleased", playerIndex); break;
            case MenuInputButton.UpAlt: if (useSecondaryNavigation) UICamera.Notify(currentSelection.gameObject, "OnPlayerButtonUpReleased", playerIndex); break;
            case MenuInputButton.Right: UICamera.Notify(currentSelection.gameObject, "OnPlayerButtonRightReleased", playerIndex); break;
            case MenuInputButton.RightAlt: if (useSecondaryNavigation) UICamera.Notify(currentSelection.gameObject, "OnPlayerButtonRightReleased", playerIndex); break;
        }
    }

    public virtual void HandleButton(int playerIndex, MenuInputButton btn)
	{
        // Every player's button is recorded, while only the main player's plain Left and Right
        // reach a selected slider (not the Alt forms).
        RegisterButtonDown(playerIndex, btn);

        if (playerIndex == mainPlayerIndex)
        {
            // Slider
            var currentSelection = GetSelectedObject(playerIndex, playerActiveSelectionGroup[playerIndex]);

            if (currentSelection is UISelectableSlider)
            {
                var slider = (UISelectableSlider)currentSelection;

                switch (btn)
                {
                    case MenuInputButton.Left:
                        slider.LeftPress(playerIndex);
                        break;
                    case MenuInputButton.Right:
                        slider.RightPress(playerIndex);
                        break;
                    default:break;
                }
            }
        }
    }

	private void RegisterButtonDown(int playerIndex, MenuInputButton btn)
    {
        if (buttonsDown.ContainsKey(playerIndex))
        {
            if (!buttonsDown[playerIndex].Contains(btn))
            {
                buttonsDown[playerIndex].Add(btn);
            }
        }
        else
        {
            buttonsDown.Add(playerIndex, new List<MenuInputButton>() { btn });
        }
    }

    /// <summary>
    /// Returns true with the first player, in dictionary order, whose recorded buttons include both
    /// SwitchLeft and SwitchRight; otherwise playerId is -1.
    /// </summary>
    protected bool LeftRightTriggerPressed(out int playerId)
    {
        foreach(int pid in buttonsDown.Keys)
        {
            bool playerPressedRightTrigger = false;
            bool playerPressedLeftTrigger = false;

            foreach (MenuInputButton mib in buttonsDown[pid])
            {
                if (mib == MenuInputButton.SwitchLeft)
                    playerPressedLeftTrigger = true;
                else if (mib == MenuInputButton.SwitchRight)
                    playerPressedRightTrigger = true;

                if(playerPressedLeftTrigger && playerPressedRightTrigger)
                {
                    playerId = pid;
                    return true;
                }
            }
        }

        playerId = -1;
        return false;
    }

    public virtual void UpdateMenuView()
    {
        // Clearing here limits LeftRightTriggerPressed to buttons recorded since the last call.
        if (buttonsDown != null)
        {
            buttonsDown.Clear();
        }
    }

    public void ActivateGoingBack()
    {
        // Nothing happens unless both arrays are assigned.
        if(activateWhenGoingBack != null && deactivateWhenGoingBack != null)
        {
            for (int i = 0, size = activateWhenGoingBack.Length; i < size; i++)
            {
                activateWhenGoingBack[i].SetActive(true);
            }

            for (int i = 0, size = deactivateWhenGoingBack.Length; i < size; i++)
            {
                deactivateWhenGoingBack[i].SetActive(false);
            }
        }
    }

    public void DeactivateGoingBack()
    {
        if (activateWhenGoingBack != null && deactivateWhenGoingBack != null)
        {
            for (int i = 0, size = activateWhenGoingBack.Length; i < size; i++)
            {
                activateWhenGoingBack[i].SetActive(false);
            }

            for (int i = 0, size = deactivateWhenGoingBack.Length; i < size; i++)
            {
                deactivateWhenGoingBack[i].SetActive(true);
            }
        }
    }

    /// <summary>
    /// Read by Back handling and OnDestroy.
    /// </summary>
    public abstract bool IsVisible();

    /// <summary>
    /// Runs just before PreviousView when Back leaves the view.
    /// </summary>
    public virtual void OnGoingBack()
    {

    }

    public void StartTimer()
    {
        // Restarting cancels any running countdown first.
        StopTimer();

        if (timerSeconds > 0)
        {
            _timerCoroutine = StartCoroutine(TimerCo());
        }
    }

    /// <summary>
    /// With timerSeconds 3: OnTimerStart(3), then after one second each OnTimerStep(2), (1), (0),
    /// and one more second later OnTimerEnd(0). Real time is used, so timeScale has no effect, and
    /// the count is fixed when the countdown starts.
    /// </summary>
    private IEnumerator TimerCo()
    {
        int seconds = timerSeconds;
        OnTimerStart(seconds);

        while (seconds > 0)
        {
            yield return new WaitForSecondsRealtime(1);

            seconds--;

            OnTimerStep(seconds);
        }

        yield return new WaitForSecondsRealtime(1);

        OnTimerEnd(seconds);
    }

    /// <summary>
    /// A stopped countdown never reaches OnTimerEnd.
    /// </summary>
    public void StopTimer()
    {
        if (_timerCoroutine != null)
        {
            StopCoroutine(_timerCoroutine);
            _timerCoroutine = null;
        }
    }

    protected virtual void OnTimerStart(int seconds)
    {

    }

    protected virtual void OnTimerStep(int seconds)
    {

    }

    protected virtual void OnTimerEnd(int seconds)
    {

    }

    protected void EnableAltNaviationIfNoTaunts()
    {
        var progress = Singleton<MenuSelections>.Instance.MainPlayerProgress;

        // Alt navigation is on only when the main player has no taunt emoji equipped at Left, Up
        // or Right; Down is not checked.
        useSecondaryNavigation = Singleton<StoreManager>.Instance.GetEquippedTauntEmoji(progress, StoreTauntEmoji.EmojiPosition.Left, true) == null
            && Singleton<StoreManager>.Instance.GetEquippedTauntEmoji(progress, StoreTauntEmoji.EmojiPosition.Up, true) == null
            && Singleton<StoreManager>.Instance.GetEquippedTauntEmoji(progress, StoreTauntEmoji.EmojiPosition.Right, true) == null;
    }
}

/// <summary>
/// Payload for OnPlayerSelect; silent is set only on the select path.
/// </summary>
[System.Serializable]
public class OnPlayerSelectArgs
{
    public int playerIndex;
    public bool selected;
    public bool ignoreTransitionAndSound = false;
    public bool silent = false;
}
