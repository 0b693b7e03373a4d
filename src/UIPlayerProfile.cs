/*
 * Shows the main player's profile panel: name, avatar and coins, plus rating, league tier and
 * title for players with ranked history or a mastery title. Update polls player data and server
 * availability while visible. It caches the last shown values in the _display fields and calls
 * UpdateProfile only when one of them changes. UpdateProfile reads which detail panel is active,
 * so Update must switch panels before calling it. OnMainPlayerChanged invalidates the cached
 * counters so a later poll redraws.
 */
using UnityEngine;

public class UIPlayerProfile : Singleton<UIPlayerProfile>
{
    public GameObject uiParent;
    public UITexture textureProfile;

    [Space(30)]
    public GameObject parentLessDetails;
    public NetworkPlayerIDLabel labelNameLess;
    public UILabel labelCurrencyLess;

    [Space(30)]
    public GameObject parentMoreDetails;
    public NetworkPlayerIDLabel labelNameMore;
    public UILabel labelTier;
    public UITexture textureTier;
    public UILabel labelCurrencyMore;
    public UILabel labelElo;
    public UILabel labelMasteryTitle;

    public int nameMaxSize = 15;

    public GameObject iconDisconnected;

    bool _isVisible;

    /// <summary>
    /// Values last drawn; -1 means not yet shown or invalidated.
    /// </summary>
    int _displayCoins = -1;
    int _displayGems = -1;
    int _displayELO = -1;
    int _displayRankedMatches = -1;
    string _displayMasteryTitle;
    bool _serverAvailable;

    void Start()
    {
        if (EntryPoint.Instance)
        {
            // Both detail panels start hidden; the first change Update detects picks one.
            parentLessDetails.gameObject.SetActive(false);
            parentMoreDetails.gameObject.SetActive(false);

            Singleton<MenuSelections>.Instance.OnMainPlayerDataChanged += OnMainPlayerChanged;
        }
    }

    void Update()
    {
        //We need to at least check for player data and server available every some frames
        //There is no evemt for server availability
        if(_isVisible && Singleton<MenuSelections>.Instance) 
        {
            PlayerProgressInfo player = Singleton<MenuSelections>.Instance.MainPlayerProgress;
            if (player != null)
            {
                // Without online stats, the cached rating and match count are reused, so they
                // cannot trigger a redraw on their own.
                int eloCheck = _displayELO;
                int rankedGamesCheck = _displayRankedMatches;

                if(player.OnlineStats != null)
                {
                    eloCheck = player.OnlineStats.Ranked.elo;
                    rankedGamesCheck = player.OnlineStats.Ranked.startedMatches;
                }

                if(_displayCoins != player.coins || _displayGems != player.gems || 
                    _displayELO != eloCheck || _displayRankedMatches != rankedGamesCheck || 
                    _displayMasteryTitle != player.equippedMasteryTitle || _serverAvailable != BeldeTec.Core.BeldeTecApi.IsAvailable)
                {
                    //Store Values to avoid check again
                    _displayCoins = player.coins;
                    _displayGems = player.gems;
                    _displayELO = eloCheck;
                    _displayRankedMatches = rankedGamesCheck;
                    _displayMasteryTitle = player.equippedMasteryTitle;
                    _serverAvailable = BeldeTec.Core.BeldeTecApi.IsAvailable;

                    //Load information correctly
                    bool showRanked = false;
                    // The detailed panel is used once the player has started a ranked match or has
                    // a mastery title equipped.
                    if (rankedGamesCheck > 0 || !string.IsNullOrEmpty(player.equippedMasteryTitle) )
                    {
                        showRanked = true;
                    }

                    parentLessDetails.SetActive(!showRanked);
                    parentMoreDetails.SetActive(showRanked);

                    UpdateProfile();
                }
            }
        }
    }

    protected override void OnDestroy()
    {
        if (Singleton<OnlineHelper>.Instance && Singleton<MenuSelections>.Instance)
        {
            Singleton<MenuSelections>.Instance.OnMainPlayerDataChanged -= OnMainPlayerChanged;
        }

        base.OnDestroy();
    }

    void OnMainPlayerChanged(PlayerSetup obj)
    {
        // Setting these to -1 makes them differ from the new player's counts on the next visible
        // Update, forcing a redraw. The cached mastery title is left as is.
        _displayCoins = -1;
        _displayGems = -1;
        _displayELO = -1;
        _displayRankedMatches = -1;
    }

    /// Public Methods

    public void UpdateProfile ()
    {
        // The active panel decides which name and currency labels are written; while both are
        // inactive, the short labels are used.
        bool showRanked = parentMoreDetails.activeSelf;

        // NOTE: Name
        UpdateNameLabel(showRanked ? labelNameMore : labelNameLess);

        // NOTE: Profile image
        PlayerProgressInfo mainPlayerProgress = Singleton<MenuSelections>.Instance.MainPlayerProgress;
        StorePlayerAvatarIcon avatarTexture = Singleton<StoreManager>.Instance.GetEquippedAvatar(mainPlayerProgress, true, true);

        if (avatarTexture)
        {
            textureProfile.mainTexture = avatarTexture.avatarTexture;
        }

        // NOTE: currency
        UpdateCurrency(showRanked ? labelCurrencyMore : labelCurrencyLess, labelElo);

        // NOTE: rating more details - tier, etc
        if ( showRanked )
        {
            // NOTE: Mastery title
            MasteryTitleBase masteryTitle = Singleton<StoreManager>.Instance.GetEquippedMasteryTitle(mainPlayerProgress, true);
            if (masteryTitle != null)
            {
                labelMasteryTitle.text = Localization.Get(masteryTitle.DisplayName, true);
                labelMasteryTitle.transform.parent.gameObject.SetActive(true);
            }
            else
            {
                labelMasteryTitle.transform.parent.gameObject.SetActive(false);
            }

            // NOTE league icon and name
            LeagueInfo league = EntryPoint.GLOBAL_CONFIG.serverOptions.GetLeague(_displayELO);

            if ( league != null )
            {
                labelTier.gameObject.SetActive (true);
                labelTier.text = league.GetSubleagueName(_displayELO);

                textureTier.gameObject.SetActive(true);
                textureTier.mainTexture = league.icon;
            }
            else
            {
                labelTier.gameObject.SetActive(false);
                textureTier.gameObject.SetActive(false);
            }
        }
        else
        {
            textureTier.gameObject.SetActive(false);
        }


        if ( _serverAvailable )
        {
            iconDisconnected.SetActive ( false );
        }
        else
        {
            // Without the server, the tier icon is hidden. The disconnected icon shows unless the
            // debug flag hides online features.
            if (showRanked)
            {
                textureTier.gameObject.SetActive(false);
            }

            if (!GameplayController.DEBUG.hideOnlineFeatures)
            {
                iconDisconnected.SetActive(true);
            }
            else
            {
                iconDisconnected.SetActive(false);
            }
        }
    }

    void UpdateNameLabel(NetworkPlayerIDLabel labelName)
    {
        if (Singleton<MenuSelections>.Instance.MainPlayerSetup != null)
        {
            labelName.SetPlayerName(Singleton<MenuSelections>.Instance.MainPlayerSetup.PlayerName, Singleton<MenuSelections>.Instance.MainPlayerSetup.VerifiedOnlineAccount);
        }
    }

    void UpdateCurrency(UILabel labelCurrency, UILabel labelElo)
    {
        // Coins come from the cached value rather than straight from player data. The rating label
        // is left untouched for players with no ranked matches.
        labelCurrency.text = "{C} " + _displayCoins;

        if (_displayRankedMatches > 0)
        {
            labelElo.text = "{E} " + _displayELO;
        }
    }

    public void SetVisible (bool isVisible)
    {
        // Redraws only when turning visible; repeated calls with the same value do nothing.
        if (isVisible != _isVisible)
        {
            _isVisible = isVisible;
            uiParent.SetActive (_isVisible);
            if ( _isVisible )
            {
                UpdateProfile ();
            }
        }
    }
}
