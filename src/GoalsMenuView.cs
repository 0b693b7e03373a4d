/*
 * Tabbed goals screen. Show hides the daily objectives and leaderboard tabs when online features
 * are disabled. If fewer than two tab buttons remain visible, it hides the whole tab bar and shows
 * the second tab directly, and tab-switching input is then ignored. Leaving the screen outright,
 * rather than pushing it into history, asks the online helper to reload player progress from the
 * server.
 */
using UnityEngine;

public class GoalsMenuView : TabbedMenuView 
{
    public GameObject tabDailyObjectives;
    public GameObject tabLeaderboards;
    public UIInputMappingEntry tipLoadMore;
    public UIInputMappingEntry tipToggleLeaderboardType;
	public LeaderboardsMenuView leaderboardSection;

	public int leaderboardTabIndex = 2;

    public override void Show(bool fromHistory)
    {
        // These are turned off before base.Show runs and before the visible tabs are counted
        // below.
        if (GameplayController.DEBUG.hideOnlineFeatures)
        {
            tabDailyObjectives.SetActive(false);
            tabLeaderboards.SetActive(false);
        }

        base.Show(fromHistory);

        Singleton<UIPlayerProfile>.Instance.SetVisible( false);

        if (VisibleTabs() < 2)
        {
            // The first tab button's grandparent is treated as the tab bar container and hidden as
            // a whole.
            tabButtons[0].transform.parent.parent.gameObject.SetActive(false);
            tabs[1].Show();
        }
    }

    int VisibleTabs()
    {
        int visibleTabs = 0;
        // Counts by activeInHierarchy, so a button whose parent is inactive is not counted.
        foreach (UISelectableWidget tabButton in tabButtons)
        {
            if (tabButton.gameObject.activeInHierarchy)
            {
                visibleTabs++;
            }
        }
        return visibleTabs;
    }

    public override void Hide(bool isInHistory)
    {
        base.Hide(isInHistory);

        if (!isInHistory && Singleton<OnlineHelper>.Instance)
        {
            Singleton<OnlineHelper>.Instance.ReloadPlayerProgressFromServer();
        }
    }

    public override void HandleButtonPress(int playerIndex, MenuInputButton btn)
    {
        if (playerIndex == BaseMenuView.mainPlayerIndex)
        {
            switch (btn)
            {
                case MenuInputButton.SwitchLeft:
                    if (VisibleTabs() >= 2)
                    {
                        this.PreviousTab();
                    }
                    break;
                case MenuInputButton.SwitchRight:
                    if (VisibleTabs() >= 2)
                    {
                        this.NextTab();
                    }
                    break;
                case MenuInputButton.Toggle:
                    // Toggle moves to the next leaderboard request type, applies it and reloads
                    // the ranked leaderboard, but only while the leaderboard section is active.
                    if (leaderboardSection.gameObject.activeSelf)
                    {
                        leaderboardSection._requestType = leaderboardSection.GetNextRequestType();
                        leaderboardSection.UpdateRequestType();
                        leaderboardSection.leaderboardRanked.LoadLeaderboard(leaderboardSection._requestType);
                    }
                    break;
                case MenuInputButton.Toggle2:
                    // Toggle2 reloads with the current request type and true as the second
                    // argument, only while both the leaderboard section and the load-more tip are
                    // showing.
                    if (leaderboardSection.gameObject.activeSelf && tipLoadMore.gameObject.activeSelf)
                    {
                        leaderboardSection.leaderboardRanked.LoadLeaderboard(leaderboardSection._requestType, true);
                    }
                    break;
                default:
                    base.HandleButtonPress(playerIndex, btn);
                    break;
            }
        }
        else
        {
            base.HandleButtonPress(playerIndex, btn);
        }
    }
}
