/*
 * Menu view that pairs each entry in tabButtons with the tab at the same index and switches
 * between them. Selecting a tab button, or calling PreviousTab, NextTab or JumpToTabIndex, asks
 * the open tab to hide with a callback that shows the target. If the tab is already hidden when
 * Hide returns, the callback is called directly; otherwise the switch waits for it. oldTabIndex,
 * nextSelectedTab and indexToJumpTo carry the source and target across that wait.
 */
using System.Collections;
using UnityEngine;

public class TabbedMenuView : BaseMenuView
{
    [Space(30f)]
    public UISelectableWidget[] tabButtons;
    public UITable tabsTable;
    public TabView[] tabs;
    [Space(30f)]
    private int nextSelectedTab = 0;
    private int oldTabIndex = 0;
    private int indexToJumpTo = 0;

    /// <summary>
    /// Selection handlers are added on every Show and removed on every Hide, so the two must
    /// alternate.
    /// </summary>
    public override void Show(bool fromHistory)
    {
        gameObject.SetActive(true);

        for (int i = 0; i < tabButtons.Length; i++)
        {
            tabButtons[i].OnSelectionChanged += OnTabButtonSelectionChanged;
        }

        base.Show(fromHistory);
    }

    public override void Refresh()
    {
        base.Refresh();
        
        StartCoroutine(RepositionTabsDelayedCR());
    }

    /// <summary>
    /// Lays out the tab table one frame after Refresh. Without an assigned table, it takes the
    /// UITable on the first button's parent.
    /// </summary>
    IEnumerator RepositionTabsDelayedCR()
    {
        yield return null;
        if(tabsTable == null)
        {
            tabsTable = tabButtons[0].transform.parent.GetComponent<UITable>();
        }
        if(tabsTable!= null)
        {
            tabsTable.Reposition();
        }
        else
        {
            Debug.LogError("no tabs table present");
        }
    }

    public override bool IsVisible()
    {
        return gameObject.activeSelf;
    }

    public override void Hide(bool isInHistory)
    {
        for (int i = 0; i < tabButtons.Length; i++)
        {
            tabButtons[i].OnSelectionChanged -= OnTabButtonSelectionChanged;
        }
        // Tabs are hidden only when the view is not kept in history, so a view kept in history
        // leaves its open tab as it was.
        if (!isInHistory)
        {
            for (int i = 0; i < tabs.Length; i++)
            {
                if (tabs[i].IsVisible)
                {
                    tabs[i].Hide(null);
                }
            }
        }

        base.Hide(isInHistory);

        gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns the first visible tab's index, or -1 when none is visible. PreviousTab, NextTab and
    /// JumpToTabIndex index tabs with this value directly, so they need an open tab.
    /// </summary>
    protected int GetOpenTabIndex()
    {
        for (int i = 0; i < tabs.Length; i++)
        {
            if (tabs[i].IsVisible)
            {
                return i;
            }
        }
        return -1;
    }

    protected override void Initialize()
    {
        base.Initialize();

        if (tabButtons.Length != tabs.Length)
        {
            Debug.LogError(this + " tabs and tabButtons needs to have same length!", this);
        }

        // A tab is initialized only if its button is active itself. Tabs with no matching button
        // are always initialized.
        for (int i = 0, j = tabs.Length; i < j; i += 1)
        {
            bool shouldInitialize = true;
            if(i < tabButtons.Length)
            {
                shouldInitialize = tabButtons[i].gameObject.activeSelf;
            }
            if(shouldInitialize)
            {
                tabs[i].Init(this);
            }
        }
    }

    /// <summary>
    /// Ignores deselection and silent selections. When the selected button's tab is not the open
    /// one, the open tab is asked to hide. If it is still visible afterwards, selection goes back
    /// to its button until HideSelectedTabActual runs.
    /// </summary>
    private void OnTabButtonSelectionChanged(UISelectableWidget sel, OnPlayerSelectArgs args)
    {
        if (args.selected && !args.silent)
        {
            for (int i = 0; i < tabButtons.Length; i++)
            {
                if (sel == tabButtons[i])
                {
                    nextSelectedTab = i;
                    int openTab = GetOpenTabIndex();
                    oldTabIndex = openTab;

                    if (i != openTab)
                    {
                        if (openTab >= 0)
                        {
                            tabs[openTab].Hide(HideSelectedTabActual);
                        }
                        if (openTab < 0 || !tabs[openTab].IsVisible)
                        {
                            HideSelectedTabActual();
                        }
                        else
                        {
                            SetSelectedObject(BaseMenuView.mainPlayerIndex, tabButtons[openTab], false, true);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Hides the old tab if it is still visible, then shows the chosen tab and selects its button.
    /// </summary>
    private void HideSelectedTabActual()
    {
        if (oldTabIndex >= 0 && tabs[oldTabIndex].IsVisible)
        {
            tabs[oldTabIndex].Hide(null);
        }

        tabs[nextSelectedTab].Show();
        SetSelectedObject(BaseMenuView.mainPlayerIndex, tabButtons[nextSelectedTab], false, true);
    }

    protected virtual void PreviousTab()
    {
        int currentTabIndex = GetOpenTabIndex();
        oldTabIndex = currentTabIndex;
        tabs[currentTabIndex].Hide(PreviousTabActual);
		if (!tabs[currentTabIndex].IsVisible) {
			PreviousTabActual ();
		}
    }

    /// <summary>
    /// Steps backward with wraparound, skipping tabs whose buttons are inactive. With four tabs and
    /// old index 0, it tries 3, then 2 if 3 is inactive. Reaching the old index again logs an error
    /// and shows that tab.
    /// </summary>
    private void PreviousTabActual()
    {
        tabs[oldTabIndex].Hide(null);

        int i = oldTabIndex - 1;
        if (i < 0)
        {
            i = tabButtons.Length - 1;
        }

        while (!(tabButtons[i].gameObject.activeInHierarchy))
        {
            i--;
            if (i < 0)
            {
                i = tabButtons.Length - 1;
            }

            if (oldTabIndex == i)
            {
                Debug.LogError("No active tab present at: " + gameObject.name);
                break;
            }
        }

        SetSelectedObject(BaseMenuView.mainPlayerIndex, tabButtons[i], false, true);
        tabs[i].Show();
    }

    protected void JumpToTabIndex(int index)
    {
        indexToJumpTo = index;
        int currentTabIndex = GetOpenTabIndex();
        oldTabIndex = currentTabIndex;
        tabs[oldTabIndex].Hide(JumpToTabIndexActual);
        if (!tabs[currentTabIndex].IsVisible)
        {
            JumpToTabIndexActual();
        }
    }

    private void JumpToTabIndexActual()
    {
        tabs[oldTabIndex].Hide(null);

        // Out-of-range targets fall back to tab 0. Unlike the step methods, this does not check
        // whether the target's button is active.
        if (indexToJumpTo >= tabButtons.Length)
        {
            indexToJumpTo = 0;
        }

        SetSelectedObject(BaseMenuView.mainPlayerIndex, tabButtons[indexToJumpTo], false, true);
        tabs[indexToJumpTo].Show();
    }

    protected virtual void NextTab()
    {
        
        int currentTabIndex = GetOpenTabIndex();
        oldTabIndex = currentTabIndex;
        tabs[oldTabIndex].Hide(NextTabActual);
        if (!tabs[currentTabIndex].IsVisible)
        {
            NextTabActual();
        }
    }

    /// <summary>
    /// Mirrors PreviousTabActual but moves forward: with four tabs and old index 3, the search
    /// starts at 0.
    /// </summary>
    private void NextTabActual()
    {
        tabs[oldTabIndex].Hide(null);
        
        int i = oldTabIndex + 1;
        if (i >= tabButtons.Length)
        {
            i = 0;
        }

        while (!(tabButtons[i].gameObject.activeInHierarchy))
        {
            i++;
            if (i >= tabButtons.Length)
            {
                i = 0;
            }

            if (oldTabIndex == i)
            {
                Debug.LogError("No active tab present at: " + gameObject.name);
                break;
            }
        }

        SetSelectedObject(BaseMenuView.mainPlayerIndex, tabButtons[i], false, true);
        tabs[i].Show();
    }
}
