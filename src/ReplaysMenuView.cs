/*
 * Lists the replay files found in the replay folder as selectable grid items, sorted by a chosen
 * criterion, and starts playback of a chosen replay or deletes replays that cannot be used. Show
 * resets the tab to Date, and UpdateBySortCriteria goes through the matching button handler to
 * SwitchToNewSortCriteria, which restarts the LoadReplays coroutine. LoadReplays rebuilds the grid
 * one file per frame. It collects files whose version differs from the running config, or that
 * fail to parse, into _oldReplays and _oldReplaysSize. DeleteOldReplays consumes that list and
 * then reloads, and Hide stops both coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class ReplaysMenuView : TabView
{
    /// <summary>
    /// Declaration order is the cycle NextTab walks forward and PreviousTab walks backward,
    /// wrapping between Date and Characters.
    /// </summary>
    private enum Tabs
    {
        Date,
        Length,
        Accuracy,
        HitsPerMin,
        GameMode,
        Stage,
        Characters
    }

    /// <summary>
    /// Read by ReplaysGridSort on every grid sort, so changing it only reorders items after the
    /// grid repositions.
    /// </summary>
    private ReplaySortCriteria sortCriteria;

    public ReplayListItem replayListItemPrefab;

    public UIGrid replaysGrid;

    public GameObject loadingReplays;

    /// <summary>
    /// Handles kept so a running load or delete can be stopped before another one is started.
    /// </summary>
    private Coroutine _loadReplaysCoroutine;
    private Coroutine _deleteOldReplaysCoroutine;
    /// <summary>
    /// Paths and total byte size of replays that are out of version or unreadable; LoadReplays
    /// rebuilds both on each run and DeleteOldReplays reads them, so the list is null until a load
    /// has started.
    /// </summary>
    private List<string> _oldReplays;
    private long _oldReplaysSize;

    private StatsMenuView _parentView;

    Tabs currentTab = Tabs.Date;

    /// <summary>
    /// Runs on every Show; the cast throws if the parent view is not a StatsMenuView, and the sort
    /// hook is assigned rather than added, so repeated calls do not stack it.
    /// </summary>
    protected void Initialize()
    {
        _parentView = (StatsMenuView) parentMenuView;
        replaysGrid.onCustomSort = ReplaysGridSort;
    }

    /// <summary>
    /// Relabels the shared select and X input prompts for this view, then repositions the prompt
    /// row so the new label widths are laid out.
    /// </summary>
    public override void Refresh()
    {
        _parentView.uiInputSelect.labelInputName.text = Localization.Get("VIEW_MATCH");
        _parentView.uiInputSelect.gameObject.SetActive(true);

        _parentView.uiInputX.labelInputName.text = Localization.Get("SEND_TO_DEVS");
        _parentView.uiInputX.gameObject.SetActive(true);

        _parentView.uiInputTips.Reposition();
    }

    /// <summary>
    /// Initialize must come first because the reload below uses _parentView and the grid sort hook.
    /// </summary>
    public override void Show()
    {
        Initialize();
        gameObject.SetActive(true);
        base.Show();

        currentTab = Tabs.Date;
        UpdateBySortCriteria();
    }

    /// <summary>
    /// Stops any load or delete in progress before hiding the X and Y prompts, so no coroutine
    /// writes to the grid or prompts afterwards.
    /// </summary>
    public override void Hide(Action onHideDelayed)
    {
        if (_loadReplaysCoroutine != null)
        {
            StopCoroutine(_loadReplaysCoroutine);
            _loadReplaysCoroutine = null;
        }

        StopDeletingOldReplays();

        _parentView.uiInputX.gameObject.SetActive(false);
        _parentView.uiInputY.gameObject.SetActive(false);

        base.Hide(onHideDelayed);
    }

    /// <summary>
    /// The null check keeps a second request from starting a parallel delete of the same list.
    /// </summary>
    public void StartDeletingOldReplays()
    {
        if (_deleteOldReplaysCoroutine == null)
        {
            _deleteOldReplaysCoroutine = StartCoroutine(DeleteOldReplays());
        }
    }

    /// <summary>
    /// Each handler ignores its arguments, so null sender and args are enough to apply the current
    /// tab's criterion and reload.
    /// </summary>
    void UpdateBySortCriteria()
    {
        switch (currentTab)
        {
            case Tabs.Date:
                ButtonByDate_OnSelectionChanged(null, null);
                break;
            case Tabs.Length:
                ButtonByLength_OnSelectionChanged(null, null);
                break;
            case Tabs.Accuracy:
                ButtonByScore_OnSelectionChanged(null, null);
                break;
            case Tabs.HitsPerMin:
                ButtonByHitsPerMinute_OnSelectionChanged(null, null);
                break;
            case Tabs.GameMode:
                ButtonByGameMode_OnSelectionChanged(null, null);
                break;
            case Tabs.Stage:
                ButtonByStage_OnSelectionChanged(null, null);
                break;
            case Tabs.Characters:
                ButtonByCharactersNumber_OnSelectionChanged(null, null);
                break;
            default:
                ButtonByDate_OnSelectionChanged(null, null);
                break;
        }
    }

    /// <summary>
    /// Unsubscribes each item's events before destroying it. Destroy takes effect at the end of the
    /// frame, so childCount stays fixed while the loop runs and indexing by i still reaches every
    /// child.
    /// </summary>
    private void ClearReplaysList()
    {
        Transform tr = replaysGrid.transform;
        for (int i = 0, imax = tr.childCount; i < imax; i++)
        {
            Transform item = tr.GetChild(i);
            UISelectableWidget itemWidget = item.GetComponent<UISelectableWidget>();
            if (itemWidget)
            {
                itemWidget.OnButtonClick -= ReplayListItem_OnButtonClick;
                itemWidget.OnSelectionChanged -= ReplayListItem_OnSelectionChanged;
            }

            Destroy(item.gameObject);
        }
    }

    /// <summary>
    /// Zeroes position and sets unit scale so the grid alone decides where the item sits, then
    /// subscribes to the same two events that ClearReplaysList removes.
    /// </summary>
    private ReplayListItem CreateReplayListItem(MatchReplay replay)
    {
        ReplayListItem item = Instantiate(replayListItemPrefab, replaysGrid.transform);
        Transform trans = item.transform;
        trans.localPosition = Vector3.zero;
        trans.localScale = Vector3.one;

        item.Initialize(replay);

        UISelectableWidget itemWidget = item.GetComponent<UISelectableWidget>();
        if (itemWidget)
        {
            itemWidget.OnButtonClick += ReplayListItem_OnButtonClick;
            itemWidget.OnSelectionChanged += ReplayListItem_OnSelectionChanged;
        }

        return item;
    }

    private void ReplayListItem_OnSelectionChanged(UISelectableWidget item, OnPlayerSelectArgs args)
    {
        if (args.selected)
        {
            ReplayListItem o = item.GetComponent<ReplayListItem>();
            if (o && BaseMenuController<MainMenuController>.Instance.backgroundTexture)
            {
                StageInfo info = EntryPoint.GLOBAL_CONFIG.GetLevelInfo(o.MatchReplay.MatchReplayMeta.level);
            }
        }
    }

    /// <summary>
    /// Coroutine that clears and refills the grid. Each yield resumes on the next frame, so the
    /// spinner shows and files appear one at a time instead of all at once.
    /// </summary>
    private IEnumerator LoadReplays(bool selectFirst)
    {
        loadingReplays.SetActive(true);

        StopDeletingOldReplays();
        ClearReplaysList();

        // Asks the grid to lay out and sort again on its next update; it is set after every item
        // added.
        replaysGrid.repositionNow = true;

        _oldReplays = new List<string>();
        _oldReplaysSize = 0;

        yield return null;

        if (StorageHelper.DirectoryExists(MatchReplay.REPLAY_FOLDER))
        {
            // A missing folder skips straight to the else branch, which only hides the spinner and
            // leaves the list empty.
            string[] replayFiles = StorageHelper.GetFilesInFolder(MatchReplay.REPLAY_FOLDER);

            yield return null;
            if (loadingReplays.activeSelf)
            {
                loadingReplays.SetActive(false);
            }

            for (int i = 0, imax = replayFiles.Length; i < imax; i++)
            {
                string replayFilePath = replayFiles[i];
                try
                {
                    MatchReplay replay = new MatchReplay(replayFilePath, true);
                    CreateReplayListItem(replay);
                    replaysGrid.repositionNow = true;
                    // A replay that parses but comes from another version still gets a list item;
                    // it is only counted as old for deletion.
                    if (replay.MatchReplayMeta.version != EntryPoint.PRELOADED_CONFIG.version)
                    {
                        try
                        {
                            FileInfo fileInfo = new FileInfo(replayFilePath);
                            _oldReplaysSize += fileInfo.Length;
                            _oldReplays.Add(replayFilePath);
                        }
                        catch
                        {
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError(("Exception Reading replay: " + e.ToString()));

                    try
                    {
                        FileInfo fileInfo = new FileInfo(replayFilePath);
                        _oldReplaysSize += fileInfo.Length;
                        _oldReplays.Add(replayFilePath);
                    }
                    catch (Exception e1)
                    {
                        Debug.LogError(("Handaling Invalid replay Exception: " + e1.ToString()));
                    }
                }

                yield return null;

                // Runs after every file, so selection follows whichever item the grid's child list
                // puts first as more items arrive.
                if (selectFirst)
                {
                    List<Transform> children = replaysGrid.GetChildList();
                    if (children.Count > 0)
                    {
                        UISelectableWidget uiSelWidget = children[0].GetComponent<UISelectableWidget>();
                        if (uiSelWidget)
                        {
                            BaseMenuController<MainMenuController>.Instance.GetActiveView()
                                .SetSelectedObject(BaseMenuView.mainPlayerIndex,
                                    uiSelWidget);
                        }
                    }
                }
            }
        }
        else
        {
            if (loadingReplays.activeSelf)
            {
                loadingReplays.SetActive(false);
            }
        }

        // The delete prompt shows only when some old bytes were found and the platform is not
        // Switch. The size is shown in whole megabytes, for example 2,516,582 bytes is about 2.4
        // MB and rounds to 2.
        if (_oldReplaysSize > 0 && Application.platform != RuntimePlatform.Switch)
        {
            _parentView.uiInputY.gameObject.SetActive(true);
            _parentView.uiInputY.labelInputName.text = string.Format(Localization.Get("DELETE_OLD_REPLAYS_X_MB"),
                Mathf.RoundToInt(_oldReplaysSize / (1024f * 1024f)));
        }
        else
        {
            _parentView.uiInputY.gameObject.SetActive(false);
        }

        parentMenuView.uiInputTips.Reposition();
    }

    /// <summary>
    /// Comparer for the grid. A pair where either transform lacks a ReplayListItem compares as
    /// equal.
    /// </summary>
    private int ReplaysGridSort(Transform a, Transform b)
    {
        ReplayListItem aReplayListItem = a.GetComponent<ReplayListItem>();
        ReplayListItem bReplayListItem = b.GetComponent<ReplayListItem>();

        if (aReplayListItem && bReplayListItem)
        {
            MatchReplay aReplay = aReplayListItem.MatchReplay;
            MatchReplay bReplay = bReplayListItem.MatchReplay;

            switch (sortCriteria)
            {
                case ReplaySortCriteria.ByDate:
                {
                    DateTime aDateTime = DateTime.FromBinary(aReplay.MatchReplayMeta.dateTime);
                    DateTime bDateTime = DateTime.FromBinary(bReplay.MatchReplayMeta.dateTime);

                    // Negated so newer replays come first: if a is later than b, Compare gives 1
                    // and this returns -1, placing a before b.
                    return -DateTime.Compare(aDateTime, bDateTime);
                }
                case ReplaySortCriteria.ByAccuracy:
                {
                    // Negated in the same way so the higher maximum accuracy sorts first.
                    return -aReplay.GetMaxAccuracy().CompareTo(bReplay.GetMaxAccuracy());
                }
            }
        }

        return 0;
    }

    /// <summary>
    /// Steps one tab back, Date wrapping to Characters, and reloads under the new criterion.
    /// </summary>
    void PreviousTab()
    {
        switch (currentTab)
        {
            case Tabs.Date:
                currentTab = Tabs.Characters;
                break;
            case Tabs.Length:
                currentTab = Tabs.Date;
                break;
            case Tabs.Accuracy:
                currentTab = Tabs.Length;
                break;
            case Tabs.HitsPerMin:
                currentTab = Tabs.Accuracy;
                break;
            case Tabs.GameMode:
                currentTab = Tabs.HitsPerMin;
                break;
            case Tabs.Stage:
                currentTab = Tabs.GameMode;
                break;
            case Tabs.Characters:
                currentTab = Tabs.Stage;
                break;
            default:
                currentTab = Tabs.Date;
                break;
        }

        UpdateBySortCriteria();
    }

    /// <summary>
    /// Steps one tab forward, Characters wrapping to Date, and reloads under the new criterion.
    /// </summary>
    void NextTab()
    {
        switch (currentTab)
        {
            case Tabs.Date:
                currentTab = Tabs.Length;
                break;
            case Tabs.Length:
                currentTab = Tabs.Accuracy;
                break;
            case Tabs.Accuracy:
                currentTab = Tabs.HitsPerMin;
                break;
            case Tabs.HitsPerMin:
                currentTab = Tabs.GameMode;
                break;
            case Tabs.GameMode:
                currentTab = Tabs.Stage;
                break;
            case Tabs.Stage:
                currentTab = Tabs.Characters;

                break;
            case Tabs.Characters:
                currentTab = Tabs.Date;

                break;
            default:
                currentTab = Tabs.Date;
                break;
        }

        UpdateBySortCriteria();
    }

    /// <summary>
    /// Expects a prior LoadReplays to have filled _oldReplays. An empty list does nothing, and the
    /// Y prompt stays as LoadReplays left it.
    /// </summary>
    IEnumerator DeleteOldReplays()
    {
        if (_oldReplays.Count > 0)
        {
            _parentView.uiInputY.ShowLoading();
            parentMenuView.uiInputTips.Reposition();

            for (int i = 0, imax = _oldReplays.Count; i < imax; i++)
            {
                try
                {
                    // A file that cannot be deleted is passed over silently, and one file is
                    // handled per frame.
                    File.Delete(_oldReplays[i]);
                }
                catch
                {
                }

                yield return null;
            }

            _parentView.uiInputY.HideLoading();
            _parentView.uiInputY.gameObject.SetActive(false);
            parentMenuView.uiInputTips.Reposition();

            // Reloads with selectFirst so the rebuilt list drops the deleted files and recomputes
            // the old-replay total.
            ClearReplaysList();
            _loadReplaysCoroutine = StartCoroutine(LoadReplays(true));
        }
    }

    /// <summary>
    /// Acts only if a delete is running; it then also stops the load coroutine, which may be the
    /// reload started at the end of DeleteOldReplays.
    /// </summary>
    private void StopDeletingOldReplays()
    {
        if (_deleteOldReplaysCoroutine != null)
        {
            StopCoroutine(_deleteOldReplaysCoroutine);
            _deleteOldReplaysCoroutine = null;
            _parentView.uiInputY.HideLoading();

            if (_loadReplaysCoroutine != null)
            {
                StopCoroutine(_loadReplaysCoroutine);
            }
        }
    }

    #region Main Menu Events

    /// <summary>
    /// Public so UI selection events can call them directly; each one sets a criterion and reloads.
    /// </summary>
    public void ButtonByDate_OnSelectionChanged(UISelectableWidget sel, OnPlayerSelectArgs args)
    {
        SwitchToNewSortCriteria(ReplaySortCriteria.ByDate, args);
    }

    public void ButtonByScore_OnSelectionChanged(UISelectableWidget sel, OnPlayerSelectArgs args)
    {
        SwitchToNewSortCriteria(ReplaySortCriteria.ByAccuracy, args);
    }

    public void ButtonByStarred_OnSelectionChanged(UISelectableWidget sel, OnPlayerSelectArgs args)
    {
        SwitchToNewSortCriteria(ReplaySortCriteria.ByStarred, args);
    }

    public void ButtonByLength_OnSelectionChanged(UISelectableWidget sel, OnPlayerSelectArgs args)
    {
        SwitchToNewSortCriteria(ReplaySortCriteria.ByLength, args);
    }

    public void ButtonByHitsPerMinute_OnSelectionChanged(UISelectableWidget sel, OnPlayerSelectArgs args)
    {
        SwitchToNewSortCriteria(ReplaySortCriteria.ByHitsPerMin, args);
    }

    public void ButtonByGameMode_OnSelectionChanged(UISelectableWidget sel, OnPlayerSelectArgs args)
    {
        SwitchToNewSortCriteria(ReplaySortCriteria.ByGameMode, args);
    }

    public void ButtonByStage_OnSelectionChanged(UISelectableWidget sel, OnPlayerSelectArgs args)
    {
        SwitchToNewSortCriteria(ReplaySortCriteria.ByStage, args);
    }

    public void ButtonByCharactersNumber_OnSelectionChanged(UISelectableWidget sel, OnPlayerSelectArgs args)
    {
        SwitchToNewSortCriteria(ReplaySortCriteria.ByCharactersNumber, args);
    }

    /// <summary>
    /// The args are not used. Stopping the running load first keeps two loads from filling the grid
    /// at once, and the restart rebuilds every item rather than only re-sorting.
    /// </summary>
    private void SwitchToNewSortCriteria(ReplaySortCriteria newReplaySortCriteria, OnPlayerSelectArgs args)
    {
        sortCriteria = newReplaySortCriteria;

        if (_loadReplaysCoroutine != null)
        {
            StopCoroutine(_loadReplaysCoroutine);
        }

        _loadReplaysCoroutine = StartCoroutine(LoadReplays(true));
    }

    /// <summary>
    /// Plays only replays whose recorded version equals the running config. The replay is reopened
    /// from its file with false passed instead of true, the level is set from its metadata, and
    /// gameplay is loaded; a mismatched version only shows a message.
    /// </summary>
    private void ReplayListItem_OnButtonClick(UISelectableWidget sel, int playerIndex)
    {
        ReplayListItem item = sel.GetComponent<ReplayListItem>();
        if (item)
        {
            if (item.MatchReplay.MatchReplayMeta.version == EntryPoint.PRELOADED_CONFIG.version)
            {
                GameplayController.START_WITH_REPLAY = new MatchReplay(item.MatchReplay.FilePath, false);
                GameplayController.START_WITH_REPLAY.GamerTagLoaded = true;

                Singleton<MenuSelections>.Instance.CurrentLevel =
                    EntryPoint.GLOBAL_CONFIG.GetLevelInfo(item.MatchReplay.MatchReplayMeta.level);

                EntryPoint.Instance.LoadGamePlay();
            }
            else
            {
                GameModeHandler.ActiveMenuController.ShowMessageDialog(Localization.Get("RECORDED_USING_OLD_VERSION"),
                    true);
            }
        }
    }

    #endregion Main Menu Events
}
