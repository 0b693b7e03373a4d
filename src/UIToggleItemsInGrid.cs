/*
 * Shows or hides a set of GameObjects inside a UIGrid and repositions the grid after each change.
 * A label shows "+" while the items are hidden and "-" while they are shown. It starts collapsed
 * in Awake, and each Toggle call flips between the two states.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// UI toggle items in grid. (THIS HAS NO MONO SINGLETON ASSOCIATED WITH IT)
/// </summary>
[AddComponentMenu("Scripts/GUI/Common/UIToggleItemsInGrid")]
public class UIToggleItemsInGrid : MonoBehaviour
{
    public UIGrid gridHoldingItems;
    public List<GameObject> itemsToActivate;

    public UILabel labelPlus;

    private bool isCollapsed = true;

    void Awake()
    {
        // This runs before the grid lookup, so it repositions only a grid assigned in the
        // inspector.
        ShowAll(false);
        isCollapsed = true;

        if (gridHoldingItems == null)
        {
            gridHoldingItems = GetComponentInParent<UIGrid>();
        }
    }

    void ShowAll(bool show)
    {
        foreach (GameObject go in itemsToActivate)
        {
            go.SetActive(show);
        }

        if (gridHoldingItems)
        {
            gridHoldingItems.Reposition();
        }

        if (show)
        {
            labelPlus.text = "-";
        }
        else
        {
            labelPlus.text = "+";
        }
    }

    public void Toggle()
    {
        // The collapsed flag is passed as the show value: collapsed items are shown, expanded
        // items are hidden, and then the flag flips.
        ShowAll(isCollapsed);
        isCollapsed = !isCollapsed;
    }
}
