/*
 * Keeps a single-player run's character, score, difficulty and completed modes in ProgressionData
 * and decides which mode is played next. Initialize must finish loading the config before any
 * method that reads _config. StartNewMatch saves the character and optionally a fresh progress
 * setup; CacheGameModeSetup then loads saved state into fields and builds _gameModeOrder from
 * modes not yet completed, whose first entry GetNextSinglePlayermode turns into a mode object.
 * CompleteCurrentGameMode marks that entry done, and once the order is empty IncreaseDifficulty
 * starts the next level. Mode sets are kept as bit flags of SinglePlayerModeType.
 */
using System.Collections;
using System.Collections.Generic;
using AssetBundles;
using UnityEngine;

public partial class SinglePlayerManager : Singleton<SinglePlayerManager>
{
    /// <summary>
    /// Calls to LOG, argument expressions included, are removed at compile time unless
    /// SINGLEPLAYER_DEBUG is defined.
    /// </summary>
    [System.Diagnostics.Conditional("SINGLEPLAYER_DEBUG")]
    public static void LOG(string message)
    {
        Debug.Log(message);
    }

    public bool IsPlayingSinglePlayerThisSession = false;

    /// <summary>
    /// Every value of SinglePlayerModeType, used by GetGameModeList to split a flag mask into
    /// single modes.
    /// </summary>
    private SinglePlayerModeType[] _allgameGameModes =
        (SinglePlayerModeType[])System.Enum.GetValues(typeof(SinglePlayerModeType));

    /// <summary>
    /// Mask of modes allowed at this difficulty and mask of those completed; both mirror saved ints
    /// in ProgressionData.
    /// </summary>
    private SinglePlayerModeType _allowedGameModes;
    private SinglePlayerModeType _gameModeProgress;
    /// <summary>
    /// Modes still to play at this difficulty; index 0 is the current one.
    /// </summary>
    private List<SinglePlayerModeType> _gameModeOrder = new List<SinglePlayerModeType>();
    private int _currentScore;
    private int _currentDifficulty;

    private SinglePlayerConfig _config;
    
    private int _currentRound;
    private SinglePlayerModeType _currentRoundProgress;

    public SinglePlayerConfig CONFIG
    {
        get { return _config; }
    }

    /// <summary>
    /// Coroutine: yields a frame at a time until the asset bundle load is done, then stores the
    /// config.
    /// </summary>
    public IEnumerator Initialize()
    {
        AssetBundleLoadAssetOperation op = AssetBundleManager.LoadAssetAsync("gamemodes/singleplayer",
            "SinglePlayerConfig", typeof(SinglePlayerConfig));
        while (!op.IsDone())
            yield return null;
        _config = op.GetAsset<SinglePlayerConfig>();
    }

    /// <summary>
    /// A debug setting overrides the order; otherwise _gameModeOrder must be non-empty.
    /// </summary>
    public SinglePlayerGameMode GetNextSinglePlayermode()
    {
        if (GameplayController.DEBUG.debugSinglePlayerGameMode)
        {
            return GetModeScript(GameplayController.DEBUG.debugSinglePlayerGameModeSelected);
        }
        else
        {
            return GetModeScript(_gameModeOrder[0]);
        }
    }

    /// <summary>
    /// Returns a new mode object on every call, or null after logging for a type without a case.
    /// </summary>
    private SinglePlayerGameMode GetModeScript(SinglePlayerModeType mode)
    {
        switch (mode)
        {
            case SinglePlayerModeType.SuddenDeath:
                return new SuddenDeathSPGameMode();
            case SinglePlayerModeType.OverPowered:
                return new OverPowerSPGameMode();
            default:
                Debug.LogError("Single player mode cannot be found! " + mode);
                return null;
        }
    }

    internal void ResetSinglePlayerProgress()
    {
        ProgressionData.SinglePlayerCharacterID = CharacterID.RANDOM; //for flagging end of progress
        IsPlayingSinglePlayerThisSession = false;
        EntryPoint.Instance.ResetAllPlayerSetups(true, false);
    }

    /// <summary>
    /// Only OverPowered can be checked; any other value logs an error and returns false.
    /// </summary>
    public bool IsPlayingMode(SinglePlayerModeType overPowered)
    {
        switch (overPowered)
        {
            case SinglePlayerModeType.OverPowered:
                return GameModeHandler.Instance.CurrentGameMode is OverPowerSPGameMode;
        }

        Debug.LogError("Single player mode definition cannot be found!");
        
        return false;
    }

    internal bool IsSinglePlayerInProgress()
    {
        return ProgressionData.SinglePlayerCharacterID != CharacterID.RANDOM;
    }

    public void SaveInitialCharacterSetup()
    {
        PlayerSetup playerOne = Singleton<MenuSelections>.Instance.GetPlayerSetup(0);
        HeroInfo playerHero = HeroInfo.GetHeroInfoByStringID(playerOne.CharacterId);

        ProgressionData.SinglePlayerCharacterGearId = playerOne.GearId;
        ProgressionData.SinglePlayerCharacterID = playerHero.characterID;
        ProgressionData.SinglePlayerCharacterColorIndex = playerOne.ColorIndex;
    }

    /// <summary>
    /// Allowed mask is the OR of every mode listed in the config, 0 if the list is empty; progress
    /// and score start at 0 and difficulty at the config minimum.
    /// </summary>
    public void SaveInitialProgressSetup()
    {
        _allowedGameModes = (SinglePlayerModeType)0;
        for (int i = 0; i < _config.allowedGameModes.Count; i++)
        {
            _allowedGameModes |= _config.allowedGameModes[i];
        }
        ProgressionData.SinglePlayerCurrentLevelSetup = (int)_allowedGameModes;
        ProgressionData.SinglePlayerCurrentLevelProgress = 0;
        ProgressionData.SinglePlayerScore = 0;
        ProgressionData.SinglePlayerDifficultyLevel = _config.MinDifficultyLevel;
    }

    /// <summary>
    /// Marks the current mode's flag as done, adds its score to the total (300 then 450 gives 750),
    /// saves both and drops the mode from the order; finishing the last one moves to the next
    /// difficulty.
    /// </summary>
    public void CompleteCurrentGameMode(int score)
    {
        if (_gameModeOrder.Count > 0)
        {
            _gameModeProgress |= _gameModeOrder[0];
            _currentScore += score;

            ProgressionData.SinglePlayerCurrentLevelProgress = (int)_gameModeProgress;
            ProgressionData.SinglePlayerScore = _currentScore;
            _gameModeOrder.RemoveAt(0);
            if (_gameModeOrder.Count==0)
            {
                IncreaseDifficulty();
            }
        }
        else
        {
            Debug.LogError("Complte Level Error! No Current GameMode");
        }
    }

    /// <summary>
    /// Order is the allowed modes, lightly shuffled, minus completed ones: allowed A|B with A
    /// completed gives [B]. If nothing is left, IncreaseDifficulty advances the saved level, and
    /// _gameModeOrder stays empty here.
    /// </summary>
    public void CacheGameModeSetup()
    {
        _allowedGameModes = (SinglePlayerModeType) ProgressionData.SinglePlayerCurrentLevelSetup;
        _gameModeProgress = (SinglePlayerModeType) ProgressionData.SinglePlayerCurrentLevelProgress;
        _currentDifficulty = ProgressionData.SinglePlayerDifficultyLevel;
        _currentScore = ProgressionData.SinglePlayerScore;
        var allowedGameModes = GetGameModeList(_allowedGameModes, true);
        var completedGameModes = GetGameModeList(_gameModeProgress, false);
        _gameModeOrder = new List<SinglePlayerModeType>();
            
        for (int i = 0; i < allowedGameModes.Count; i++)
        {
            if (!completedGameModes.Contains(allowedGameModes[i]))
            {
                _gameModeOrder.Add(allowedGameModes[i]);
            }
        }
        
        if (_gameModeOrder.Count==0)
        {
            IncreaseDifficulty();
        }
    }

    /// <summary>
    /// Resets the saved mode mask from the config and saved progress to 0, then raises difficulty;
    /// past MaxDifficultyLevel the saved difficulty is not written and SinglePlayerCompleted runs
    /// instead. _gameModeOrder is not rebuilt here.
    /// </summary>
    private void IncreaseDifficulty()
    {
        _allowedGameModes = (SinglePlayerModeType)0;
        for (int i = 0; i < _config.allowedGameModes.Count; i++)
        {
            _allowedGameModes |= _config.allowedGameModes[i];
        }
        ProgressionData.SinglePlayerCurrentLevelSetup = (int)_allowedGameModes;
        ProgressionData.SinglePlayerCurrentLevelProgress = 0;
        _currentDifficulty++;
        if (_currentDifficulty <= _config.MaxDifficultyLevel)
        {
            ProgressionData.SinglePlayerDifficultyLevel = _currentDifficulty;
        }else
        {
            SinglePlayerCompleted();
            
        }
    }

    /// <summary>
    /// Splits a mask into single modes in enum order, or shuffled when randomized. Random.Range(0,
    /// 9) yields 0 to 8, so an even roll (5 of 9) puts the mode at the front and an odd roll
    /// inserts it before the current last item. Example: [A] with odd B gives [B, A]; [A, B] with
    /// odd C gives [A, C, B].
    /// </summary>
    private List<SinglePlayerModeType> GetGameModeList(SinglePlayerModeType types, bool randomized)
    {
        List<SinglePlayerModeType> modeList = new List<SinglePlayerModeType>();
        for (int i = 0; i < _allgameGameModes.Length; i++)
        {
            if ((types & _allgameGameModes[i]) != 0)
            {
                if (randomized)
                {
                    int r = Random.Range(0,9);
                    if (r%2==0)
                    {
                        modeList.Insert(0,_allgameGameModes[i]);
                    }
                    else
                    {
                        modeList.Insert(Mathf.Max(0, modeList.Count-1),_allgameGameModes[i]);
                    }
                }
                else
                {
                    modeList.Add(_allgameGameModes[i]);
                }
                
            }
        }

        return modeList;
    }

    /// <summary>
    /// Starts a fresh run, overwriting saved character and progress, or resumes the saved one; then
    /// loads gameplay for the run's next mode.
    /// </summary>
    public void StartNewMatch(bool resume = false)
    {
        IsPlayingSinglePlayerThisSession = true;
        // Runs even on resume, so the saved character is taken from player slot 0 each time.
        SaveInitialCharacterSetup();
        if (!resume)
        {
            // Must come before CacheGameModeSetup, which reads the values written here.
            SaveInitialProgressSetup();
        }
        CacheGameModeSetup();

        Singleton<MenuSelections>.Instance.CurrentLevel =
            EntryPoint.GLOBAL_CONFIG.GetLevelInfo(GetNextLevelString());

        PlayerSetup playerOne = Singleton<MenuSelections>.Instance.GetPlayerSetup(0);
        playerOne.TeamIndex = 0;
        playerOne.LobbyStatus = PlayerLobbyStatus.CharacterSelectReady;
        playerOne.SetPlayerEquippedItemsFromProgress();
        playerOne.UsingJoystick =
            Singleton<JoystickMapper>.Instance.IsUsingJoystick(playerOne
                .RewiredPlayer); 

        // Time limit and stock count are not set here and keep their current values.
        SyncedGameModeSettings settings = Singleton<MenuSelections>.Instance.GameModeSettings;
        settings.isCompetitive = false;
        settings.teams = false;
        settings.sharedStock = false;
        settings.teamDamage = false;
        settings.gameMode = 13;
        Singleton<MenuSelections>.Instance.SetGameModeSettings(settings);

        EntryPoint.Instance.LoadGamePlay();
    }
}
