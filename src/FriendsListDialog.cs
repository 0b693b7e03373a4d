/*
 * Fills a grid with the local user's Steam friends under two header rows, and lets a click invite
 * the clicked friend into the lobby held in LobbyId. Show starts ShowCo, which clears the grid and
 * waits a frame. It then builds header and friend rows in LoadSteamFriends and
 * InstantiateSteamFriends, waits again and focuses the first selectable row. Building the rows
 * also starts a polling coroutine that refreshes each row's status text every three seconds until
 * the dialog is hidden. Hide destroys the rows, removing the click handler from each, and stops
 * the polling.
 */
using Rewired;
using Steamworks;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pop-up dialog showing friends/players as part of a lobby.
/// </summary>
public class FriendsListDialog : BaseMenuView
{
    public FriendsListCategory friendsListCategoryPrefab;

    public FriendsListItem friendListItemPrefab;
    
    public UIGrid friendsGrid;

    /// <summary>
    /// Handle of the running status-polling coroutine, kept so that a reload or Hide can stop it
    /// before another one starts.
    /// </summary>
    private Coroutine _updateInGameStatusesCoroutine;
    
    /// <summary>
    /// Lobby that invites go to; InviteSteamFriend does nothing while this is not a valid ID.
    /// </summary>
    public CSteamID LobbyId { get; set; }
    
    public override void Show(bool fromHistory)
    {
        base.gameObject.SetActive(true);
        base.Show(fromHistory);

        // Load players
        StartCoroutine(ShowCo());
    }

    public override void Hide(bool isInHistory)
    {
        ClearFriendsGrid();
        base.Hide(isInHistory);
        
        base.gameObject.SetActive(false);

        SteamHide();
    }

    public override bool IsVisible()
    {
        return base.gameObject.activeSelf;
    }

    private IEnumerator ShowCo()
    {
        ClearFriendsGrid();

        // Destroy only takes effect at the end of the frame, so waiting one frame keeps the old
        // rows from sitting in the grid next to the new ones.
        yield return null;
        
        LoadFriends();

        // Gives the new rows and the grid one frame to set up and reposition before a selection is
        // made.
        yield return null;
        
        // Highlight the first player if any
        if ( IsVisible() )
        {
            var childList = friendsGrid.GetChildList();
            
            // Children without a UISelectableWidget are skipped, so the first selectable row gets
            // focus; an empty grid leaves the selection unchanged.
            for ( int i = 0, count = childList.Count; i < count; i++ )
            {
                var s = childList[i].GetComponent<UISelectableWidget>();
                if ( s )
                {
                    SetSelectedObject(mainPlayerIndex, s, false);
                    break;
                }
            }
        }
    }

    private void ClearFriendsGrid()
    {
        // Destroy online player items
        var grid = friendsGrid.transform;
        // Destroy is deferred, so childCount and the child indices stay stable while this loop
        // runs.
        for (int i = 0, count = grid.childCount; i < count; i++)
        {
            var trans = grid.GetChild(i);
            var item = trans.GetComponent<UISelectableWidget>();
            // Unsubscribing here pairs with the subscription made in InstantiateSteamFriends.
            if (item)
                item.OnButtonClick -= FriendButton_OnButtonClick;
            Destroy(trans.gameObject);
        }

        friendsGrid.repositionNow = true;
    }

    void LoadFriends()
    {
        LoadSteamFriends();
        friendsGrid.repositionNow = true;
    }

    void FriendButton_OnButtonClick(UISelectableWidget btn, int playerIndex)
    {
        var friendItem = btn.GetComponent<FriendsListItem>();
        // The visible invited label doubles as an already-invited flag, so a second click on the
        // same row sends nothing.
        if (friendItem && !friendItem.labelInvited.gameObject.activeSelf)
        {
            friendItem.labelInvited.gameObject.SetActive(true);
            
            InviteSteamFriend(friendItem);
        }
    }

    #region STEAM

    void SteamHide()
    {
        if (_updateInGameStatusesCoroutine != null)
        {
            StopCoroutine(_updateInGameStatusesCoroutine);
        }
    }

    /// <summary>
    /// Runs until the dialog stops being visible or the coroutine is stopped. Each pass reads the
    /// "brawlout_display" rich presence value of every row with a valid friend ID and hands it to
    /// FriendsListItem.UpdateFriendStatus.
    /// </summary>
    IEnumerator UpdateInGameStatusesCO()
    {
        while (true)
        {
            if (IsVisible() == false)
            {
                yield break;
            }

            for (int i = 0, count = friendsGrid.transform.childCount; i < count; i++)
            {
                FriendsListItem item = friendsGrid.transform.GetChild(i).GetComponent<FriendsListItem>();
                // Header rows carry no FriendsListItem and are skipped.
                if (!item)
                {
                    continue;
                }

                if (item.FriendId.IsValid())
                {
                    string status = SteamFriends.GetFriendRichPresence(item.FriendId, "brawlout_display");
                    item.UpdateFriendStatus(status);
                }
            }

            // Uses a real-time wait, so polling keeps the same pace when the time scale is zero.
            yield return new WaitForSecondsRealtime(3);
        }
    }

    void StartUpdatingStatuses()
    {
        // Stopping the old coroutine first means a reload of friends leaves at most one poller
        // tracked by the field.
        if (_updateInGameStatusesCoroutine != null)
        {
            StopCoroutine(_updateInGameStatusesCoroutine);
        }

        _updateInGameStatusesCoroutine = StartCoroutine(UpdateInGameStatusesCO());
    }

    void LoadSteamFriends()
    {
        List<CSteamID> steamInBrawlout = new List<CSteamID>();
        List<CSteamID> steamInOtherGame = new List<CSteamID>();
        List<CSteamID> steamOffline = new List<CSteamID>();

        // Only immediate friends are counted and enumerated, with the same flag in both calls so
        // the indices line up.
        int friendCount = SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagImmediate);
        for (int i = 0; i < friendCount; i++)
        {
            CSteamID friendId = SteamFriends.GetFriendByIndex(i, EFriendFlags.k_EFriendFlagImmediate);
            // Each valid ID lands in exactly one list. App ID 263720 goes to steamInBrawlout;
            // otherwise an offline persona goes to steamOffline, and anything else, including
            // online and not in a game, goes to steamInOtherGame. For example, 2 friends in app
            // 263720, 1 offline and 3 others online give header counts of 2 and 3.
            if (friendId.IsValid())
            {
                bool isPlayingBrawlout = false;
                FriendGameInfo_t gameInfo;
                if (SteamFriends.GetFriendGamePlayed(friendId, out gameInfo))
                {
                    if (gameInfo.m_gameID.AppID().m_AppId == 263720)
                    {
                        isPlayingBrawlout = true;
                    }
                }

                if (isPlayingBrawlout)
                {
                    steamInBrawlout.Add(friendId);
                }
                else
                {
                    EPersonaState state = SteamFriends.GetFriendPersonaState(friendId);
                    if (state == EPersonaState.k_EPersonaStateOffline)
                    {
                        steamOffline.Add(friendId);
                    }
                    else
                    {
                        steamInOtherGame.Add(friendId);
                    }
                }
            }
        }

        // Each header is added before its friend rows, so the sibling order is header, its
        // friends, second header, its friends.
        FriendsListCategory category = Instantiate(friendsListCategoryPrefab);
        // Setting transform.parent keeps the world scale, so the local scale is reset to one
        // afterwards.
        category.transform.parent = friendsGrid.transform;
        category.transform.localScale = Vector3.one;
        category.labelInfo.text = steamInBrawlout.Count + " " + Localization.Get("IN_BRAWLOUT");
        InstantiateSteamFriends(steamInBrawlout);

        category = Instantiate(friendsListCategoryPrefab);
        category.transform.parent = friendsGrid.transform;
        category.transform.localScale = Vector3.one;
        category.labelInfo.text = steamInOtherGame.Count + " " + Localization.Get("ONLINE");
        InstantiateSteamFriends(steamInOtherGame);

        // Polling starts after the rows exist, so its first pass already finds them.
        StartUpdatingStatuses();
    }

    void InstantiateSteamFriends(List<CSteamID> list)
    {
        // Sorts the list in place by persona name with string.CompareTo, which is
        // culture-sensitive; names are fetched again on every comparison.
        list.Sort((a,b)=>
        {
            string aName = SteamFriends.GetFriendPersonaName(a);
            string bName = SteamFriends.GetFriendPersonaName(b);
            return aName.CompareTo(bName);
        });

        for (int i = 0, count = list.Count; i < count; i++)
        {
            CSteamID friendId = list[i];
            FriendsListItem friendListItem = Instantiate(friendListItemPrefab, friendsGrid.transform);
            friendListItem.transform.localScale = Vector3.one;
            // This subscription is removed again in ClearFriendsGrid before the row is destroyed.
            friendListItem.OnButtonClick += FriendButton_OnButtonClick;

            friendListItem.LoadFriend(friendId);
        }
    }

    void InviteSteamFriend(FriendsListItem item)
    {
        if (LobbyId.IsValid())
        {
            // Skips friends that OnlineHelper reports as already in the lobby, so no invite is
            // sent to them.
            if ( item.FriendId.IsValid() && !Singleton<OnlineHelper>.Instance.IsPlayerInLobby(LobbyId, item.FriendId) )
            {
                SteamMatchmaking.InviteUserToLobby(LobbyId, item.FriendId);
            }
        }
    }

    #endregion
}
