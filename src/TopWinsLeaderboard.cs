/*
 * Shows a top-wins leaderboard in either monthly or all-time form. Each TopWinsLeaderboardEntry
 * row shows the rank, a Steam persona name looked up by id, and the score. TopWinsLeaderboard
 * requests global entries for the leaderboard named by the current enum value, but only once
 * OnlineHelper reports that leaderboards are loaded. Until then it waits on OnLeaderboardsLoaded.
 * Rows appear after a 0.3 second pause, then one every 0.05 seconds of real time. Enabling the
 * view clears it and reloads the current type, and the two Show methods switch type, relabel and
 * reload.
 */
using System.Collections;
using Steamworks;
using UnityEngine;

public class TopWinsLeaderboardEntry : MonoBehaviour
{
    public LeaderboardEntry LeaderboardEntry
    {
        get; private set;
    }

    public UILabel labelRank;
    public UILabel labelName;
    public UILabel labelScore;

    public void LoadEntry(LeaderboardEntry entry)
    {
        LeaderboardEntry = entry;

        SteamUpdateData();
    }

    public void SteamUpdateData()
    {
        if (labelRank)
            labelRank.text = LeaderboardEntry.rank.ToString();
        if (labelName)
            labelName.text = SteamFriends.GetFriendPersonaName(new CSteamID(LeaderboardEntry.id));
        if (labelScore)
            labelScore.text = LeaderboardEntry.score.ToString();
    }
}

public class TopWinsLeaderboard : MonoBehaviour
{
    public UIGrid grid;
    public TopWinsLeaderboardEntry leaderboardEntryPrefab;
    public UILabel labelLeaderboardType;
    /// <summary>
    /// Passed as the range end, with a start of 0.
    /// </summary>
    public int entriesCount = 10;

    /// <summary>
    /// Holds the enum's default value until a Show method sets it; the type label is not written
    /// until then.
    /// </summary>
    TopWinsLeaderboardType _currentType;

    Coroutine _loadLeaderboardCoroutine;

    private void Start()
    {
        // Subscribes only when loading is still pending; otherwise OnEnable's direct load is
        // enough. Unity runs OnEnable before Start, so on a first enable before loading finishes,
        // nothing loads until the event fires.
        if(!Singleton<OnlineHelper>.Instance.LeaderboardsLoaded) Singleton<OnlineHelper>.Instance.OnLeaderboardsLoaded += OnLeaderboardsLoaded;
    }

    private void OnEnable()
    {
        Clear();
        if (Singleton<OnlineHelper>.Instance.LeaderboardsLoaded)
            LoadLeaderboard(_currentType);
    }

    private void OnDisable()
    {
        if (_loadLeaderboardCoroutine != null)
            StopCoroutine(_loadLeaderboardCoroutine);
    }

    private void OnDestroy()
    {
        if(EntryPoint.Instance) Singleton<OnlineHelper>.Instance.OnLeaderboardsLoaded -= OnLeaderboardsLoaded;
    }

    void Clear()
    {
        Transform parentTr = grid.transform;
        for (int i = 0, numChildren = parentTr.childCount; i < numChildren; i++)
        {
            Transform childTr = parentTr.GetChild(i);
            Destroy(childTr.gameObject);
        }
            
        grid.repositionNow = true;
    }

    void AddEntry(LeaderboardEntry entry)
    {
        TopWinsLeaderboardEntry newEntrySlot = Instantiate(leaderboardEntryPrefab, grid.transform);
        if (newEntrySlot)
        {
            newEntrySlot.transform.localScale = Vector3.one;
            newEntrySlot.LoadEntry(entry);
        }
        grid.repositionNow = true;
    }

    Coroutine _loadEntries;
    IEnumerator LoadLeaderboardEntries(LeaderboardEntry[] entries)
    {
        Clear();

        // A real-time pause before the first row, unaffected by timeScale.
        yield return new WaitForSecondsRealtime(0.3f);

        for (int i = 0, count = entries.Length; i < count; ++i)
        {
            AddEntry(entries[i]);
            yield return new WaitForSecondsRealtime(0.05f);
        }
    }

    void LoadLeaderboard(TopWinsLeaderboardType leaderboardType)
    {
        // Any fill still running is stopped before a new request, so two types never add rows into
        // the grid together.
        if (_loadEntries != null)
        {
                StopCoroutine(_loadEntries);
            _loadEntries = null;
        }
        Clear();
        Singleton<OnlineHelper>.Instance.GetLeaderboardEntries(leaderboardType.ToString(), LeaderboardRequestType.Global, 0, entriesCount, (entries) =>
        {
            // A response arriving while the object is inactive is dropped, since a coroutine
            // cannot start then.
            if (gameObject && gameObject.activeInHierarchy)
                _loadEntries = StartCoroutine(LoadLeaderboardEntries(entries));
        });
    }

    void UpdateLeaderboardTypeLabel()
    {
        // Only these two types set the label; any other value leaves the existing text.
        switch (_currentType)
        {
            case TopWinsLeaderboardType.TopWinsMonth:
                labelLeaderboardType.text = Localization.Get("MONTHLY");
                break;
            case TopWinsLeaderboardType.TopWins:
                labelLeaderboardType.text = Localization.Get("ALL_TIME");
                break;
        }
    }

    void OnLeaderboardsLoaded()
    {
        // The event can fire while this view is hidden; in that case OnEnable performs the load
        // later.
        if (gameObject && gameObject.activeInHierarchy)
            LoadLeaderboard(_currentType);
    }

    public void ShowMonthlyTopWins()
    {
        _currentType = TopWinsLeaderboardType.TopWinsMonth;
        UpdateLeaderboardTypeLabel();
        LoadLeaderboard(_currentType);
    }

    public void ShowAllTimeTopWins()
    {
        _currentType = TopWinsLeaderboardType.TopWins;
        UpdateLeaderboardTypeLabel();
        LoadLeaderboard(_currentType);
    }
}
