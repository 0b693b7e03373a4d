/*
 * Displays one ranked leaderboard row. LoadEntry stores the entry, starts an asynchronous
 * player-name lookup and pulls a most-used character id out of the entry's Steam score details. It
 * then fills the rank, score, name, league tier and character widgets through UpdateData. The tier
 * icon and sub-league name are both derived from the score. When the row belongs to the local main
 * player, it plays a ping-pong highlight animation and restarts it each time the row loses
 * selection.
 */
using UnityEngine;
using Steamworks;

public class LeaderboardEntryRanked : UISelectableWidget
{
	public LeaderboardEntry LeaderboardEntry { get; private set; }
    public UILabel labelRank;
    public NetworkPlayerIDLabel labelName;
    public NetworkPlayerIDLabel labelNameLessDetails;
    public UILabel labelTier;
    public UITexture textureTier;
    public UITexture textureMostUsedCharacter;
    public UILabel labelScore;
    public AnimationClip personalAnimation;

    /// <summary>
    /// Set in LoadEntry when the entry's id matches the main player's online id; OnPlayerSelect
    /// reads it to restart the highlight.
    /// </summary>
    bool _isPersonal;
    /// <summary>
    /// An empty value selects the short-name layout in UpdateData and hides the character slot.
    /// </summary>
    string _mostUsedCharacterId;
    CSteamID _steamId;

    protected override void Initialize()
    {
        base.Initialize();
        // The clip is only registered when assigned; PlayPersonalAnimation does nothing without
        // it.
        if (personalAnimation)
        {
            _anim.AddClip(personalAnimation, personalAnimation.name);
        }
    }

    protected override void OnPlayerSelect(OnPlayerSelectArgs args)
    {
        base.OnPlayerSelect(args);
        // Only the player's own row reacts, and only when selection leaves it; the highlight
        // restarts from the beginning.
        if (!args.selected && _isPersonal)
            PlayPersonalAnimation();
    }

    public void LoadEntry(LeaderboardEntry entry)
    {
        LeaderboardEntry = entry;

        // STEAM_InitEntry must run first, because it sets _mostUsedCharacterId, which UpdateData
        // uses to pick the layout.
        STEAM_InitEntry();
        UpdateData();
        if (entry.id == Singleton<MenuSelections>.Instance.MainPlayerSetup.OnlinePlayerID)
        {
            _isPersonal = true;
            PlayPersonalAnimation();
        }
    }

    private void XB_InitEntry()
    {
    }

    void PlayPersonalAnimation()
    {
        if (!personalAnimation)
            return;
        string clipName = personalAnimation.name;
        // The state exists only if Initialize registered the clip, which the early return above
        // guarantees; PingPong plays it forward and back repeatedly, and StopAll halts any other
        // clip on the component.
        var clip = _anim[clipName];
        clip.normalizedTime = 0;
        clip.wrapMode = WrapMode.PingPong;
        clip.speed = 1;
        _anim.clip = personalAnimation;
        _anim.Play(clipName, PlayMode.StopAll);
    }

    void UpdateData()
    {
        if (labelRank)
            labelRank.text = LeaderboardEntry.rank.ToString();
        if (labelScore)
            labelScore.text = LeaderboardEntry.score.ToString();

        if (labelName)
            labelName.SetPlayerName(LeaderboardEntry.name, LeaderboardEntry.isVerifiedOnlineName);
        if (labelNameLessDetails)
            labelNameLessDetails.SetPlayerName(LeaderboardEntry.name, LeaderboardEntry.isVerifiedOnlineName);

        //tier league
        LeagueInfo lInfo = EntryPoint.GLOBAL_CONFIG.serverOptions.GetLeague((int)LeaderboardEntry.score);
        if (lInfo != null)
        {
            if (textureTier)
            {
                textureTier.mainTexture = lInfo.icon;
            }
            if (labelTier)
            {
                labelTier.text = lInfo.GetSubleagueName((int)LeaderboardEntry.score);
            }
        }

        //MostUsedCharacter
        if (textureMostUsedCharacter)
        {
            HeroInfo characterInfo = null;
            // With a character id, the detailed name block is shown and the short one hidden;
            // without one, the reverse. An id that the store cannot resolve still uses the
            // detailed layout, but the character texture is hidden.
            if (!string.IsNullOrEmpty(_mostUsedCharacterId))
            {
                characterInfo = EntryPoint.GLOBAL_CONFIG.store.GetHeroInfo(_mostUsedCharacterId);
                if (characterInfo)
                {
                    textureMostUsedCharacter.gameObject.SetActive(true);
                    // The portrait always comes from color variation 0.
                    textureMostUsedCharacter.mainTexture = characterInfo.GetColorVariation(0).HUDTexture;
                }
                else
                {
                    textureMostUsedCharacter.gameObject.SetActive(false);
                }
                labelName.transform.parent.gameObject.SetActive(true);
                labelNameLessDetails.transform.parent.gameObject.SetActive(false);
            }
            else
            {
                labelName.transform.parent.gameObject.SetActive(false);
                labelNameLessDetails.transform.parent.gameObject.SetActive(true);
            }
        }
    }

    void STEAM_InitEntry()
    {
        _steamId = new CSteamID(LeaderboardEntry.id);
        // A name callback that runs before GetOnlinePlayerName returns sees false and skips
        // UpdateData, since LoadEntry calls it right afterwards; a later callback sees true and
        // refreshes the row with the fetched name.
        bool shouldUpdateData = false;
        Singleton<OnlineHelper>.Instance.GetOnlinePlayerName(LeaderboardEntry.id, name =>
        {
            LeaderboardEntry.name = name;
            if (shouldUpdateData)
                UpdateData();
        });

        _mostUsedCharacterId = STEAM_GetMostUsedCharacter();
        shouldUpdateData = true;
    }

    string STEAM_GetMostUsedCharacter()
    {
        string mostUsedCharacterId = string.Empty;

        if (LeaderboardEntry.steamScoreDetails != null && LeaderboardEntry.steamScoreDetails.Length > 0)
        {
            string data = string.Empty;
            for (int i = 0, length = LeaderboardEntry.steamScoreDetails.Length; i < length; ++i)
            {
                // Each element's bytes, in machine byte order, are decoded as ASCII and appended;
                // bytes above 127 decode as '?'.
                data += System.Text.Encoding.ASCII.GetString(System.BitConverter.GetBytes(LeaderboardEntry.steamScoreDetails[i]));
            }
            for (int i = 0, length = data.Length; i < length; ++i)
            {
                // Only letters, digits and underscores survive, so padding and other bytes drop
                // out; for example, an element whose bytes spell "ab" followed by two zero bytes
                // contributes "ab".
                if (data[i] == '_' || char.IsLetterOrDigit(data[i]))
                {
                    mostUsedCharacterId += data[i];
                }
            }
        }
        return mostUsedCharacterId;
    }

    void PS4_InitEntry()
    {
        if (LeaderboardEntry.ps4Details != null && LeaderboardEntry.ps4Details.Length > 0)
        {
            _mostUsedCharacterId = System.Text.Encoding.ASCII.GetString(LeaderboardEntry.ps4Details);
        }
    }
}
