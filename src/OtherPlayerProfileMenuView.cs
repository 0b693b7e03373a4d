/*
 * Menu page for viewing another player's profile, identified by playerId and playerName, which are
 * set before Show. A fresh Show, one not restored from history, hides the tabs, shows a loading
 * state and requests the player's progress. On success it builds charactersSorted, fills the
 * profile header and opens the first tab; a null result shows the offline state. Tabs such as
 * OtherPlayerBrawlersSection read otherPlayerProgress and charactersSorted from here. Hide unhooks
 * the handlers and destroys the whole object unless the page is kept in history.
 */
using System;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;

public class OtherPlayerProfileMenuView : TabbedMenuView
{
    public GameObject topTabs;

    public UIOtherPlayerProfile uiOtherPlayerProfile;
    public UILoadingOffline uiLoadingOffline;

    public UIInputMappingEntry uiInputSelect;
    public UIInputMappingEntry uiInputX;
    public UIInputMappingEntry uiInputY;

    public MatchHistorySection matchHistorySection;

    public UISelectableWidget buttonViewSteamProfile;
    public UILabel labelViewProfile;

    [NonSerialized]
    public string playerId;
    [NonSerialized]
    public string playerName;
    [NonSerialized]
    public OtherPlayerProgressInfo otherPlayerProgress;
    /// <summary>
    /// Characters the viewed player can use, sorted by mastery and then by matches started; rebuilt
    /// on each successful load.
    /// </summary>
    public List<CharacterUsageInfo> charactersSorted;

    /// <summary>
    /// Kept between shows, so a page restored from history shows the last loaded verified state in
    /// the temporary header.
    /// </summary>
    bool isVerified;

    public override void Show(bool fromHistory)
    {
        base.Show(fromHistory);

        labelViewProfile.text = Localization.Get("VIEW_STEAM_PROFILE");

        Singleton<UIPlayerProfile>.Instance.SetVisible(true);

        // set the fields temporarily from the list data until the profile is loaded
        uiOtherPlayerProfile.UpdateProfile(playerName, isVerified, 0, 0, null, playerId);

        BaseMenuController<MainMenuController>.Instance.characterShowcase.ShowShowcase(true);

        if (buttonViewSteamProfile)
        {
            buttonViewSteamProfile.OnButtonClick += ButtonViewSteamProfile_OnButtonClick;
        }

        // only request the profile network data when it's not coming from the history
        if (!fromHistory)
        {
            topTabs.SetActive(false);
            uiLoadingOffline.ShowLoading();

            // The callback may arrive after this view is hidden or destroyed; a destroyed view
            // ignores it.
            Singleton<OnlineHelper>.Instance.GetOtherPlayerProgress(playerId, delegate(OtherPlayerProgressInfo progress)
            {
                // Unity's overloaded == makes a destroyed view compare equal to null, so the
                // callback stops here.
                if (this == null)
                {
                    return;
                }

                if (progress != null)
                {
                    otherPlayerProgress = progress;
                    PopulateCharactersSorted();

                    uiLoadingOffline.Hide();

                    isVerified = progress.verifiedOnlineAccount;

                    //set the profile values right when the request finishes
                    uiOtherPlayerProfile.UpdateProfile(progress.playerName, isVerified,
                        progress.equippedAvatar, progress.onlineStats.Ranked.elo, progress.equippedMasteryTitle);

                    // The first tab is selected only when tabs exist; otherwise the top tabs stay
                    // hidden.
                    if (tabButtons.Length > 0)
                    {
                        topTabs.SetActive(true);
                        SetSelectedObject(mainPlayerIndex, tabButtons[0], false);
                    }
                }
                else
                {
                    uiLoadingOffline.ShowOffline();
                }

            });
        }



    }

    public override void Hide(bool isInHistory)
    {
        if (buttonViewSteamProfile)
        {
            buttonViewSteamProfile.OnButtonClick -= ButtonViewSteamProfile_OnButtonClick;
        }

        if (Singleton<UIPlayerProfile>.Instance)
        {
            Singleton<UIPlayerProfile>.Instance.SetVisible(false);
        }

        if (BaseMenuController<MainMenuController>.Instance)
        {
            BaseMenuController<MainMenuController>.Instance.characterShowcase.HideShowcase();
        }

        base.Hide(isInHistory);

        // Pages not kept in history are destroyed, so a later visit needs a new instance.
        if (!isInHistory)
        {
            Destroy(gameObject);
        }
    }

    public override bool IsVisible()
    {
        return gameObject.activeSelf;
    }

    public override void HandleButtonPress(int playerIndex, MenuInputButton btn)
    {
        // Only the main player gets tab switching and the match history shortcuts; other players
        // get the base handling.
        if (playerIndex != mainPlayerIndex)
        {
            base.HandleButtonPress(playerIndex, btn);
            return;
        }

        switch (btn)
        {
            case MenuInputButton.SwitchLeft:
                {
                    PreviousTab();
                    break;
                }
            case MenuInputButton.SwitchRight:
                {
                    NextTab();
                    break;
                }
            case MenuInputButton.Toggle:
                {
                    // Y and X act only while their input hint is active and the match history tab
                    // is showing.
                    if (uiInputY.gameObject.activeInHierarchy && matchHistorySection.gameObject.activeInHierarchy)
                    {
                        matchHistorySection.LoadNextRequestType();
                    }
                    break;
                }
            case MenuInputButton.Toggle2:
                {
                    if (uiInputX.gameObject.activeInHierarchy && matchHistorySection.gameObject.activeInHierarchy)
                    {
                        matchHistorySection.LoadReplays();
                    }
                    break;
                }
            default:
                {
                    base.HandleButtonPress(playerIndex, btn);
                    break;
                }
        }
    }

    void PopulateCharactersSorted()
    {
        // The capacity is the full store character count, an upper bound because placeholders and
        // locked characters are skipped.
        charactersSorted = new List<CharacterUsageInfo>(StoreManager.STORE.characters.Length);

        OnlinePlayerCharacterStats pCharStats;
        CharacterProgress charProgress;
        OnlineStats onlineStats = otherPlayerProgress.onlineStats;

        for (int i = 0, iMax = StoreManager.STORE.characters.Length; i < iMax; i++)
        {
            HeroInfo heroInfo = StoreManager.STORE.characters[i];

            // Skips placeholders and any character that is neither unlocked by default nor among
            // the player's owned item ids.
            if (heroInfo.placeholder || (!heroInfo.unlockedByDefault && otherPlayerProgress.items.IndexOf(heroInfo.storeID) < 0))
            {
                continue;
            }

            // Mastery defaults to level 1 when the player has no progress entry for the character.
            var usageInfo = new CharacterUsageInfo()
            {
                characterId = heroInfo.CharacterId,
                displayName = Localization.Get(heroInfo.displayName),
                masteryLevel = 1,
            };

            if (otherPlayerProgress.characters != null
                && otherPlayerProgress.characters.TryGetValue(heroInfo.CharacterId, out charProgress))
            {
                usageInfo.masteryLevel = Formulas.MasteryLevelByXP(charProgress.xp)._levelNumber;
            }

            // Started matches are summed over friendly and ranked stats; a missing dictionary or
            // entry adds nothing.
            if (onlineStats.Friendly.characters != null
                && onlineStats.Friendly.characters.TryGetValue(heroInfo.CharacterId, out pCharStats))
            {
                usageInfo.startedMatches += pCharStats.startedMatches;
            }

            if (onlineStats.Ranked.characters != null
                && onlineStats.Ranked.characters.TryGetValue(heroInfo.CharacterId, out pCharStats))
            {
                usageInfo.startedMatches += pCharStats.startedMatches;
            }

            charactersSorted.Add(usageInfo);
        }


        // Sorts in descending order: higher mastery first, with ties broken by more started
        // matches. Level 3 with 5 matches comes before level 3 with 2, and both come before level
        // 2 with 40.
        charactersSorted.Sort(delegate (CharacterUsageInfo a, CharacterUsageInfo b)
        {
            int sort = b.masteryLevel.CompareTo(a.masteryLevel);
            if (sort == 0)
            {
                sort = b.startedMatches.CompareTo(a.startedMatches);
            }

            return sort;
        });
    }

    void ButtonViewSteamProfile_OnButtonClick(UISelectableWidget btn, int playerIndex)
    {
        // playerId must be a decimal 64-bit Steam id; ulong.Parse throws on any other text.
        var steamId = new CSteamID(ulong.Parse(playerId));
        SteamFriends.ActivateGameOverlayToUser("steamid", steamId);
    }
}

public class CharacterUsageInfo
{
    public string characterId;
    public string displayName;
    public byte masteryLevel;
    public int startedMatches;
}
