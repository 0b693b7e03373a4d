/*
 * Lists one mastery title row per shown character in a grid. LoadTitles rebuilds the rows on every
 * Show, selects the first row and repositions the grid inside its scroll view. Pressing any row's
 * equip button refreshes every row, so all rows show the current equip state.
 */
using System.Collections.Generic;
using UnityEngine;

public class MasteryTitlesSection : TabView
{
    public UIMasteryTitleListItem masteryTitleItemPrefab;
    public UINotificationBubble notificationBubble;

    public UIGrid grid;

    private UIScrollView _scrollView;
    private StatsMenuView _parentView;

    private List<UIMasteryTitleListItem> allItems = new List<UIMasteryTitleListItem>();

    private void Awake()
    {
        // The scroll view is found once, as an ancestor of the grid, and is used later when the
        // grid is repositioned.
        _scrollView = NGUITools.FindInParents<UIScrollView>(grid.gameObject);
    }

    public override void Refresh()
    {
        _parentView.uiInputSelect.labelInputName.text = Localization.Get("SELECT");
        _parentView.uiInputX.gameObject.SetActive(false);
        _parentView.uiInputY.gameObject.SetActive(false);
        _parentView.uiInputTips.Reposition();
    }

    public override void Show()
    {
        // The parent must be a StatsMenuView, since Refresh reads its input tip entries through
        // this field.
        _parentView = (StatsMenuView)parentMenuView;
        base.Show();

        LoadTitles();
        notificationBubble.RefreshCount();
    }

    public override void Hide(System.Action onHideDelayed)
    {
        base.Hide(onHideDelayed);
    }

    private void LoadTitles()
    {
        // Clears the previous rows first and passes the equip handler along with them, so repeated
        // Shows do not stack rows.
        UIGridListsWithPrefabsHelper.ClearGridList(grid, ref allItems, ButtonEquip_OnButtonClick);

        foreach (MasteryTitleBase masteryTitle in MasteryTitlesList.mastryTitles.Values)
        {
            HeroInfo character = masteryTitle.Character;
            // Placeholder characters and characters hidden in the store get no row.
            if (!character.placeholder && !character.HiddenInStore)
            {
                UIMasteryTitleListItem item = UIGridListsWithPrefabsHelper.CreateListItem(grid, masteryTitleItemPrefab, ref allItems);
                item.Refresh(masteryTitle);
                item.buttonEquip.OnButtonClick += ButtonEquip_OnButtonClick;
            }
        }

        if (allItems.Count > 0)
        {
            // Selecting the first equip button gives controller navigation a starting point. With
            // no rows, nothing is selected.
            BaseMenuController<MainMenuController>.Instance.GetActiveView().SetSelectedObject(BaseMenuView.mainPlayerIndex, allItems[0].buttonEquip, true);
        }
        UIGridListsWithPrefabsHelper.RepositionGrid(grid, this, _scrollView);
    }

    private void ButtonEquip_OnButtonClick(UISelectableWidget arg1, int arg2)
    {
        foreach (UIMasteryTitleListItem item in allItems)
        {
            // Every row is redrawn with its own current title, not only the one that was clicked.
            item.Refresh(item.CurrentMasteryTitle);
        }
    }


}
