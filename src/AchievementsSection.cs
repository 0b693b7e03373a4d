/*
 * Builds the achievements tab as a scrolling grid of list items. Show hides the parent goals
 * menu's leaderboard-type tip, then calls ShowSection, which by default runs PopulateList.
 * PopulateList gathers every achievement, sorts completed ones first and the rest by progress
 * ratio, and passes the list to LoadAchievements. LoadAchievements rebuilds the grid items, moves
 * the active view's selection to the first item that still needs attention, and repositions the
 * grid inside its scroll view.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AchievementsSection : TabView
{
    public UIAchievementListItem achievementItemPrefab;

    public UINotificationBubble notificationBubble;

    public UIGrid grid;

    protected UIScrollView _scrollView;

    protected List<UIAchievementListItem> allItems = new List<UIAchievementListItem>();

    /// <summary>
    /// The scroll view is looked up from the grid's parents once and is later passed to
    /// RepositionGrid when the list is rebuilt.
    /// </summary>
    private void Awake()
    {
        _scrollView = NGUITools.FindInParents<UIScrollView>(grid.gameObject);
    }

    public override void Show()
    {
        base.Show();
        // This is a direct cast, so a parent of another type throws here; the bool check only
        // covers a null or destroyed parent.
        GoalsMenuView goalsMenuView = (GoalsMenuView)parentMenuView;
        if ((bool)goalsMenuView)
        {
            goalsMenuView.tipToggleLeaderboardType.gameObject.SetActive(false);
        }
        // Repositioned after the tip may have been deactivated, so the remaining input tips are
        // laid out again.
        parentMenuView.uiInputTips.Reposition();

        ShowSection();
    }

    /// <summary>
    /// Virtual hook, so a subclass can fill the section differently while keeping the shared Show
    /// steps.
    /// </summary>
    public virtual void ShowSection()
    {
        PopulateList();
    }

    public override void Hide(Action onHideDelayed)
    {
        base.Hide(onHideDelayed);
    }

    public virtual void PopulateList()
    {
        // The capacity is only an initial size; more achievements simply grow the list.
        List<AchievementBase> list = new List<AchievementBase>(300);
        foreach (KeyValuePair<string, AchievementBase> allAchievement in AchievementsList.GetAllAchievements())
        {
            list.Add(allAchievement.Value);
        }
        // Two completed achievements compare equal. A completed one sorts before an incomplete
        // one. Incomplete ones sort by progress ratio, highest first: with a at 3/10 and b at
        // 8/10, 0.8.CompareTo(0.3) returns 1, so b comes before a.
        list.Sort(delegate (AchievementBase a, AchievementBase b)
        {
            bool flag = a.IsCompleted(Singleton<MenuSelections>.Instance.MainPlayerSetup.platformData);
            bool flag2 = b.IsCompleted(Singleton<MenuSelections>.Instance.MainPlayerSetup.platformData);
            if (flag && flag2)
            {
                return 0;
            }
            if (flag)
            {
                return -1;
            }
            if (flag2)
            {
                return 1;
            }
            float num = (float)(long)a.GetCurrentProgressCount(Singleton<MenuSelections>.Instance.MainPlayerSetup.platformData) / (float)(long)a.TotalProgressCount;
            return ((float)(long)b.GetCurrentProgressCount(Singleton<MenuSelections>.Instance.MainPlayerSetup.platformData) / (float)(long)b.TotalProgressCount).CompareTo(num);
        });
        LoadAchievements(list);
        // Runs after LoadAchievements has set Visualized on the shown items.
        notificationBubble.RefreshCount();
    }

    protected void LoadAchievements(List<AchievementBase> achievementsList)
    {
        // Earlier items are cleared first, so repeated calls do not stack duplicates in the grid.
        UIGridListsWithPrefabsHelper.ClearGridList(grid, ref allItems);
        foreach (AchievementBase achievements in achievementsList)
        {
            // Only achievements that pass ShouldBeDisplayedOnMenus get an item, so allItems can be
            // shorter than the input list.
            if (achievements.ShouldBeDisplayedOnMenus(Singleton<MenuSelections>.Instance.MainPlayerSetup.platformData))
            {
                UIAchievementListItem uIAchievementListItem = UIGridListsWithPrefabsHelper.CreateListItem(grid, achievementItemPrefab, ref allItems);
                uIAchievementListItem.Refresh(achievements);
                // Every item that was shown is marked Visualized during this pass.
                uIAchievementListItem.CurrentAchievement.Visualized = true;
            }
        }
        if (allItems.Count > 0)
        {
            // Picks the first item that is incomplete, or complete with unclaimed rewards. For the
            // order [claimed, unclaimed, incomplete] this gives index 1.
            int num = -1;
            for (int i = 0; i < allItems.Count; i++)
            {
                if (!allItems[i].CurrentAchievement.IsCompleted(Singleton<MenuSelections>.Instance.MainPlayerSetup.platformData))
                {
                    num = i;
                    break;
                }
                if (!allItems[i].CurrentAchievement.GetClaimedRewards(Singleton<MenuSelections>.Instance.MainPlayerSetup.platformData))
                {
                    num = i;
                    break;
                }
            }
            // If every item is complete and claimed, num stays -1 and the current selection is
            // left unchanged.
            if (num != -1)
            {
                BaseMenuController<MainMenuController>.Instance.GetActiveView().SetSelectedObject(mainPlayerIndex, allItems[num].thisSelectableWidgetButton);
            }
        }
        // Repositioning happens after all items are created, so the grid and scroll view measure
        // the final set.
        UIGridListsWithPrefabsHelper.RepositionGrid(grid, this, _scrollView);
    }
}
