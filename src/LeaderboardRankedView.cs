/*
 * Fills a grid with ranked leaderboard rows. LoadLeaderboard picks a rank range by request type
 * and asks OnlineHelper for it. If the response still matches the current type, a coroutine adds
 * rows one at a time and selects the first new row in page views. Only Global requests can append
 * further pages; other types always replace the list. Each frame while showing Global, Update
 * toggles the view-profile and load-more input hints to match the selected row. Clicking a row
 * opens that player's profile.
 */
using UnityEngine;
using System.Collections;

public class LeaderboardRankedView : MonoBehaviour
{
    public UIGrid grid;
    public LeaderboardEntryRanked leaderboardEntryPrefab;
    public GameObject loading;
    public LeaderboardsMenuView leaderboardSection;

    Coroutine _loadLeaderboardCoroutine;
    /// <summary>
    /// Holds the most recent request type; responses that arrive for a different type are ignored.
    /// </summary>
    LeaderboardRequestType _requestType;

    private void OnDisable()
    {
        if (_loadLeaderboardCoroutine != null)
            StopCoroutine(_loadLeaderboardCoroutine);
    }

    private void Update()
    {
        if (!gameObject.activeSelf) return;

        if (leaderboardSection && _requestType == LeaderboardRequestType.Global)
        {
            var selectedObject = BaseMenuController<MainMenuController>.Instance.GetActiveView().GetSelectedObject(BaseMenuView.mainPlayerIndex, 0);
            var entry = selectedObject as LeaderboardEntryRanked;
            bool wasSomethingUpdated = false;
            if (entry)
            {
                if (!leaderboardSection.viewProfileUIInput.gameObject.activeSelf)
                {
                    leaderboardSection.viewProfileUIInput.gameObject.SetActive(true);
                    wasSomethingUpdated = true;
                }
                // The load-more hint appears only when the last row is selected and the grid has
                // more than one row; with 30 rows, selecting child 29 shows it.
                if (grid.transform.childCount > 1 && entry.transform == grid.transform.GetChild(grid.transform.childCount-1))
                {
                    if (!leaderboardSection.loadMoreUIInput.gameObject.activeSelf)
                    {
                        leaderboardSection.loadMoreUIInput.gameObject.SetActive(true);
                        wasSomethingUpdated = true;
                    }
                }
                else
                {
                    if (leaderboardSection.loadMoreUIInput.gameObject.activeSelf)
                    {
                        leaderboardSection.loadMoreUIInput.gameObject.SetActive(false);
                        wasSomethingUpdated = true;
                    }
                }
            }
            else
            { 
                if (leaderboardSection.viewProfileUIInput.gameObject.activeSelf)
                {
                    leaderboardSection.viewProfileUIInput.gameObject.SetActive(false);
                    wasSomethingUpdated = true;
                }
            }

            // Tips are repositioned only when a hint actually toggled, not every frame.
            if (wasSomethingUpdated && BaseMenuController<MainMenuController>.Instance.GetActiveView() != null && BaseMenuController<MainMenuController>.Instance.GetActiveView().uiInputTips != null)
                BaseMenuController<MainMenuController>.Instance.GetActiveView().uiInputTips.Reposition();
        }
    }

    void Clear()
    {
        Transform parentTr = grid.transform;
        // Destroy is deferred to the end of the frame, so childCount stays stable during the loop;
        // each row's click handler is detached first.
        for (int i = 0, numChildren = parentTr.childCount; i < numChildren; i++)
        {
            Transform childTr = parentTr.GetChild(i);
            var leaderboardEntry = childTr.GetComponent<LeaderboardEntryRanked>();
            if (leaderboardEntry)
                leaderboardEntry.OnButtonClick -= LeaderboardEntry_OnButtonClick;
            Destroy(childTr.gameObject);
        }

        grid.repositionNow = true;
    }

    LeaderboardEntryRanked AddEntry(LeaderboardEntry entry)
    {
        LeaderboardEntryRanked newEntrySlot = Instantiate(leaderboardEntryPrefab, grid.transform);
        if (newEntrySlot)
        {
            // The handler is attached before LoadEntry, so every row created here is wired for
            // profile clicks.
            newEntrySlot.OnButtonClick += LeaderboardEntry_OnButtonClick;
            newEntrySlot.transform.localScale = Vector3.one;
            newEntrySlot.LoadEntry(entry);
        }
        grid.repositionNow = true;
        return newEntrySlot;
    }

    /// <summary>
    /// Non-null while rows are being added; the coroutine sets it back to null when it finishes.
    /// </summary>
    Coroutine _loadEntries;
    IEnumerator LoadLeaderboardEntries(LeaderboardEntry[] entries, bool loadMore)
    {
        LeaderboardEntryRanked firstEntry = null;
        if (!loadMore)
            Clear();

        // Waiting a frame lets the deferred Destroy calls from Clear complete before new rows
        // enter the grid.
        yield return null;

        if (entries != null)
        {
            for (int i = 0, count = entries.Length; i < count; ++i)
            {
                var entry = AddEntry(entries[i]);
                // This captures the first row of this batch, so after a load-more the selection
                // jumps to the first appended row.
                if (!firstEntry)
                    firstEntry = entry;
                // Real-time waits keep the staggered fill going even when timeScale is zero.
                yield return new WaitForSecondsRealtime(0.02f);
            }

            if (firstEntry)
            {
                var view = BaseMenuController<MainMenuController>.Instance.GetActiveView();
                if (view.viewType == MenuViewType.PageView)
                    view.SetSelectedObject(BaseMenuView.mainPlayerIndex, firstEntry);
            }
        }
        _loadEntries = null;
    }

    public void LoadLeaderboard(LeaderboardRequestType requestType, bool loadMore = false)
    {
        // A load-more is dropped while rows are still being added; a fresh load cancels the
        // running fill instead.
        if (_loadEntries != null)
        {
            if (loadMore)
                return;
            else
            {
                StopCoroutine(_loadEntries);
                _loadEntries = null;
            }
        }
        // A visible loading indicator means a request is pending, so a load-more is ignored until
        // it ends.
        if (loading.gameObject.activeSelf && loadMore)
            return;

        // Paging applies only to Global; any other type always reloads from scratch.
        if (requestType != LeaderboardRequestType.Global)
            loadMore = false;
        if (!loadMore)
            Clear();
        _requestType = requestType;
        if (loading)
            loading.SetActive(true);
        int start = 0;
        int end = 0;
        if (requestType == LeaderboardRequestType.Global || requestType == LeaderboardRequestType.Friends)
        {
            // Global and Friends request 30 ranks starting at 1: the first load asks for 1 to 30,
            // and a load-more after 30 rows asks for 31 to 60. AroundUser uses offsets -5 to 4,
            // and any other type sends 0 to 0.
            int entriesCount = loadMore ? grid.transform.childCount : 0;
            start = entriesCount + 1;
            end = entriesCount + 30;
        }
        else if (requestType == LeaderboardRequestType.AroundUser)
        {
            start = -5;
            end = 4;
        }
        Singleton<OnlineHelper>.Instance.GetLeaderboardEntries("RankedGlobalS2", requestType, start, end, entries =>
        {
            // A stale response for an earlier type is discarded, and the loading indicator stays
            // as it is.
            if (requestType == _requestType)
            {

                if (loading)
                    loading.SetActive(false);
                // Coroutines cannot start on an inactive object, so a response that arrives after
                // the view is hidden adds no rows.
                if (gameObject && gameObject.activeInHierarchy)
                {
                    _loadEntries = StartCoroutine(LoadLeaderboardEntries(entries, loadMore));
                }
            }
        });
    }

    void LeaderboardEntry_OnButtonClick(UISelectableWidget sel, int playerIndex)
    {
        var entry = sel as LeaderboardEntryRanked;
        if (entry)
        {
            // The numeric id is converted to string form for the profile screen.
            var playerIdStr = NordevexTools.PlayerIdToString(entry.LeaderboardEntry.id);
            BaseMenuController<MainMenuController>.Instance.ShowPlayerProfile(playerIdStr, entry.LeaderboardEntry.name);
        }
    }
}
