/*
 * Static helpers for NGUI grids built from prefabs. ClearGridList empties the tracking list,
 * unsubscribes the given handlers and destroys the grid's children. CreateListItem instantiates a
 * child and adds it to the list. RepositionGrid lays the grid out again, now and over the next
 * frames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIGridListsWithPrefabsHelper
{
    /// <summary>
    /// A null list is tolerated here, but CreateListItem adds to it directly. Object.Destroy takes
    /// effect at the end of the frame, so childCount and GetChild stay valid through the loop.
    /// </summary>
    public static void ClearGridList<T>(UIGrid grid, ref List<T> allItems, Action<UISelectableWidget, int> actionOnButtonClick = null, Action<UISelectableWidget, OnPlayerSelectArgs> actionOnSelectionChanged = null)
    {
        if (allItems != null)
        {
            allItems.Clear();
        }

        Transform gridTransform = grid.transform;
        for (int i = 0, count = gridTransform.childCount; i < count; ++i)
        {
            Transform child = gridTransform.GetChild(i);
            UISelectableWidget widget = child.GetComponent<UISelectableWidget>();
            if (widget)
            {
                if (actionOnButtonClick != null)
                {
                    widget.OnButtonClick -= actionOnButtonClick;
                }
                if (actionOnSelectionChanged != null)
                {
                    widget.OnSelectionChanged -= actionOnSelectionChanged;
                }
            }
            UnityEngine.Object.Destroy(child.gameObject);
        }
    }

    public static T CreateListItem<T>(UIGrid grid, T prefabToInstantiate, ref List<T> allItems) where T : MonoBehaviour
    {
        // The instance is parented under the grid, and its local position and scale are reset so
        // the prefab's own values don't offset it.
        var instance = UnityEngine.Object.Instantiate(prefabToInstantiate, grid.transform);
        var iTransform = instance.transform;
        iTransform.localPosition = Vector3.zero;
        iTransform.localScale = Vector3.one;

        allItems.Add(instance);
        return instance;
    }

    /// <summary>
    /// The immediate Reposition still sees children destroyed this frame, so the coroutine
    /// repositions one frame later and resets the scroll view a frame after that. On an inactive
    /// section only the immediate pass runs.
    /// </summary>
    public static void RepositionGrid(UIGrid grid, MonoBehaviour sectionMonoBehaviour, UIScrollView scrollView = null)
    {
        grid.Reposition();
        if (sectionMonoBehaviour.gameObject.activeInHierarchy)
        {
            sectionMonoBehaviour.StartCoroutine(RepositionGrid(grid, scrollView));
        }
    }

    private static IEnumerator RepositionGrid(UIGrid grid, UIScrollView scrollView = null)
    {
        yield return null;

        grid.Reposition();

        yield return null;

        if (scrollView && scrollView.gameObject.activeInHierarchy)
        {
            scrollView.ResetPosition();
        }
    }
}
