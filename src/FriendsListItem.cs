/*
 * Represents one friend row. LoadFriend stores the Steam ID, loads the avatar and persona name,
 * and writes a nickname line with a colored status. UpdateFriendStatus rewrites that line from a
 * rich presence key supplied by the owning dialog's polling. Both build the line through
 * GetNicknameAndStatusFormatted and pick the status by whether the friend's current game has app
 * ID 263720.
 */
using Rewired;
using Steamworks;
using UnityEngine;

public class FriendsListItem : UISelectableWidget
{
    public UIFriendAvatar avatar;

    public UILabel labelName;
    public UILabel labelNickname;
    /// <summary>
    /// The owning dialog shows this label after an invite; LoadFriend hides it again.
    /// </summary>
    public UILabel labelInvited;
    public Color colorOtherGame;
    public Color colorBrawlout;

    /// <summary>
    /// Set only by LoadFriend and invalid until then; UpdateFriendStatus does nothing while it is
    /// invalid.
    /// </summary>
    public CSteamID FriendId { get; private set; }

    protected override void Initialize()
    {
        base.Initialize();
        InitializeSteam();
    }

    private void OnDestroy()
    {
        OnDestroySteam();
    }

    // Steam
    #region STEAM

    void InitializeSteam()
    {
    }

    void OnDestroySteam()
    {
    }

    public void LoadFriend(CSteamID friendId)
    {
        this.FriendId = friendId;
        avatar.LoadSteamAvatar(friendId);
        labelName.text = SteamFriends.GetFriendPersonaName(friendId);
        // Starts with the nickname alone, and the branches below replace it only when Steam
        // reports a game in progress. A friend not in any game therefore shows just the nickname.
        labelNickname.text = GetNicknameAndStatusFormatted(SteamFriends.GetPlayerNickname(friendId), null, Color.black);

        FriendGameInfo_t gameInfo;
        if (SteamFriends.GetFriendGamePlayed(friendId, out gameInfo))
        {
            if (gameInfo.m_gameID.AppID().m_AppId == 263720)
            {
                labelNickname.text = GetNicknameAndStatusFormatted(
                    SteamFriends.GetPlayerNickname(friendId),
                    $"Playing Brawlout",
                    colorBrawlout);
            }
            else
            {
                labelNickname.text = GetNicknameAndStatusFormatted(SteamFriends.GetPlayerNickname(friendId), "Playing other game", colorOtherGame);
            }
        }

        labelInvited.gameObject.SetActive(false);
    }

    string GetPlayingCharacterName(LeaderboardEntry entry)
    {
        string _displayText = null;

        // Treats the first score detail as an index into the store character array. An empty
        // array, an out-of-range index, or a placeholder or store-hidden character gives null. For
        // example, {4} with ten characters returns the localized name of characters[4].
        if (entry.steamScoreDetails.Length > 0)
        {
            int i = entry.steamScoreDetails[0];
            if (i > -1 && i < EntryPoint.GLOBAL_CONFIG.store.characters.Length)
            {
                HeroInfo hero = EntryPoint.GLOBAL_CONFIG.store.characters[i];
                if (!hero.placeholder && !hero.HiddenInStore)
                {
                    _displayText = Localization.Get(hero.displayName);
                }
            }
        }

        return _displayText;
    }

    public void UpdateFriendStatus(string richPresenceKey)
    {
        if ( FriendId.IsValid() )
        {
            labelNickname.text = GetNicknameAndStatusFormatted(SteamFriends.GetPlayerNickname(FriendId), null, Color.black);
            
            FriendGameInfo_t gameInfo;
            if (SteamFriends.GetFriendGamePlayed(FriendId, out gameInfo))
            {
                if (gameInfo.m_gameID.AppID().m_AppId == 263720)
                {
                    // An empty rich presence value falls back to the PLAYING_BRAWLOUT key; either
                    // way the key is passed through Localization.Get.
                    if ( string.IsNullOrEmpty(richPresenceKey) )
                    {
                        richPresenceKey = "PLAYING_BRAWLOUT";
                    }
                    
                    string localizedStatus = Localization.Get(richPresenceKey);
                    
                    labelNickname.text = GetNicknameAndStatusFormatted(
                        SteamFriends.GetPlayerNickname(FriendId),
                        localizedStatus,
                        colorBrawlout);
                }
                else
                {
                    labelNickname.text = GetNicknameAndStatusFormatted(
                        SteamFriends.GetPlayerNickname(FriendId),
                        Localization.Get("PLAYING_OTHER_GAME"),
                        colorOtherGame);
                }
            }
        }
    }
    
    /// <summary>
    /// Builds "(nickname) [RRGGBB]status", with the color as bracketed hex that NGUI labels read as
    /// a color change. Each part is left out when empty, and the separating space only appears when
    /// both are present. For example, "Ace" with "Playing other game" in red gives "(Ace)
    /// [FF0000]Playing other game", and two empty inputs give an empty string.
    /// </summary>
    string GetNicknameAndStatusFormatted(string nickname, string status, Color statusColor)
    {
        var formatted = string.Empty;

        if (!string.IsNullOrEmpty(nickname))
        {
            formatted+= "(" + nickname + ")";
        }
        if (!string.IsNullOrEmpty(status))
        {
            if (formatted.Length > 0)
            {
                formatted += " ";
            }
            formatted += "[" + ColorUtility.ToHtmlStringRGB(statusColor) + "]" + status;
        }
        
        return formatted;
    }
    #endregion
}
