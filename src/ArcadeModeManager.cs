/*
 * Builds and runs a three-tower arcade ladder whose run state lives in ProgressionData rather than
 * in this class, so a run can continue across sessions. GenerateAllTowers draws random opponent
 * lists for every tower from pools that leave out placeholder characters, store-hidden characters
 * and the player's own family. StartNewArcadeMode then copies one tower's matches into saved data
 * and resets run state. StartNewMatch reads the current match back from the save, fills the player
 * slots and match settings and loads gameplay, while WinMatch and LoseMatch afterwards move the
 * match index, CPU difficulty and flawless flag. GenerateAllTowers has to run before
 * StartNewArcadeMode, which reads the dictionary it builds.
 */
using System.Collections.Generic;
using UnityEngine;

public class ArcadeModeManager : MonoBehaviour
{
    /// <summary>
    /// One fight in a tower: matchIndex is its slot in the tower and cpuID holds its one to three
    /// opponents, with the final match always using three characters of one family.
    /// </summary>
    public class ArcadeModeMatch
    {
        public CharacterID playerID;
        public CharacterID[] cpuID;
        public int cpuDifficulty;
        public int matchIndex;
    }

    /// <summary>
    /// Tower values index the per-tower arrays below through (int)tower, so EASY, MEDIUM and HARD
    /// must keep positions 0, 1 and 2.
    /// </summary>
    public enum Tower
    {
        EASY,
        MEDIUM,
        HARD,
    
    }
#region FIELDS

    /// <summary>
    /// Number of matches in each tower, final match included: 8 for EASY, 10 for MEDIUM, 12 for
    /// HARD. It sets how many ids are drawn per opponent list and how many saved matches the menu
    /// reads back.
    /// </summary>
    public static int[] MAX_OPPONENTS_PER_TOWER = new int[3] { 8, 10, 12 };
    /// <summary>
    /// Lowest CPU difficulty per tower: LoseMatch and StartNewMatch never let difficulty go below
    /// it, so a HARD run at 7 stays at 7 after a loss. WinMatch uses 0 as its floor instead.
    /// </summary>
    private static int[] MIN_OPPONENTS_DIFFICULTY_PER_TOWER = new int[3] { 0, 5, 7 };
    /// <summary>
    /// Difficulty a new run starts at, written by SetInitialSavedData; each value lies between its
    /// tower's floor and the cap of 8.
    /// </summary>
    private static int[] STARTING_OPPONENTS_DIFFICULTY_PER_TOWER = new int[3] { 3, 6, 8 };
    
    
    /// <summary>
    /// Matches built by GenerateAllTowers for the current player; null until the first call and
    /// rebuilt from scratch on each call.
    /// </summary>
    private static Dictionary<Tower, List<ArcadeModeMatch>> AllMatchesPerTower;

    /// <summary>
    /// Cached copies of the saved tower and match index, refreshed by GetArcadeTowerInProgressData
    /// (the tower also by WinMatch) and exposed through CurrentTower and CurrentMatchIndex.
    /// </summary>
    private static Tower currentTower;
    private static int currentMatchIndex;


    /// <summary>
    /// Opponent pools filled by InitOpponentsList; tower generation works on copies, so these stay
    /// whole for the next tower.
    /// </summary>
    private static List<CharacterID> allMainOpponents = null;
    private static List<CharacterID> allVariationsOpponents = null;
#endregion FIELDS
    
    #region property
    public static Dictionary<Tower, List<ArcadeModeMatch>> TowersMatches
    {
        get { return AllMatchesPerTower; }
    }

    /// <summary>
    /// Set by StartNewMatch while the game is running; unlike the ProgressionData fields it is not
    /// saved.
    /// </summary>
    public static bool PlayingArcadeModeInThisSession
    {
        get;
        set;
    }

    #endregion
    
    #region helperMethod

    /// <summary>
    /// A saved player character other than RANDOM marks an unfinished run, so this stays true after
    /// a restart until the reset below clears it.
    /// </summary>
    public static bool ArcadeModeInProgressBetweenMultipleGameSessions()
    {
        return ProgressionData.ArcadeModePlayerCharacterID != CharacterID.RANDOM;
    }

    /// <summary>
    /// Writes the RANDOM value checked above, so later launches see no run in progress.
    /// </summary>
    public static void ResetArcadeModeStatsAfterWinningTheWholeThingOrSelectingNoOnContinueScreen()
    {
        ProgressionData.ArcadeModePlayerCharacterID = CharacterID.RANDOM; //for flagging end of progress
        PlayingArcadeModeInThisSession = false;
        EntryPoint.Instance.ResetAllPlayerSetups(true,false);
    }

    /// <summary>
    /// Any value other than EASY or MEDIUM gets the HARD text.
    /// </summary>
    public static string TextTowerDifficulty(Tower tower)
    {
        switch (tower)
        {
            case Tower.EASY: return Localization.Get("TOWER_EASY");
            case Tower.MEDIUM: return Localization.Get("TOWER_MEDIUM");
            default: return Localization.Get("TOWER_HARD");
        }
    }
    
    /// <summary>
    /// Called after a won match: advances the saved match index by one, records best progress for
    /// this tower and character, and raises CPU difficulty by one up to 8. Example: winning the
    /// last EASY match at index 7 gives 8, which reaches MAX_OPPONENTS_PER_TOWER[0] = 8, so a run
    /// with no loss is recorded as flawless; winning index 3 records 4 with flawless false.
    /// </summary>
    public static void WinMatch()
    {
        int matchIndex = ProgressionData.ArcadeModeCurrentMatchIndex;

        ProgressionData.ArcadeModeDiedLastMatch = false;
        matchIndex++;

        currentTower = ProgressionData.ArcadeModeTower;
        CharacterID playerID = ProgressionData.ArcadeModePlayerCharacterID;
        bool flawless = ProgressionData.ArcadeModeFlawless;
        // if this is the last match one and the player won it
        if (flawless && matchIndex >= MAX_OPPONENTS_PER_TOWER[(int)currentTower])
        {
            flawless = true; //still flawless
        }
        else
        {
            flawless = false; //won, but not completely flawless, someone died or did not play the last match.
        }

        // The flawless value passed here is local; the saved ArcadeModeFlawless flag is left as it
        // was, and LoseMatch is what clears it.
        ProgressionData.SetArcadeMaxProgress(currentTower, playerID.ToString(), matchIndex, flawless);

        ProgressionData.ArcadeModeCurrentMatchIndex = matchIndex;
        int arcadeModeCurrentDifficulty = ProgressionData.ArcadeModeCurrentDifficulty;
        // The floor here is 0 for every tower; the tower floor is applied again when StartNewMatch
        // gives the value to each CPU.
        arcadeModeCurrentDifficulty = Mathf.Clamp(arcadeModeCurrentDifficulty + 1, 0, 8);
        ProgressionData.ArcadeModeCurrentDifficulty = arcadeModeCurrentDifficulty;
    }

    
    /// <summary>
    /// After a loss: flags the death, lowers CPU difficulty by one but not below the tower's floor,
    /// and rules out a flawless record for this run. Example: MEDIUM at 6 drops to 5, then stays at
    /// 5 on further losses. The match index does not move, so the next StartNewMatch reads the same
    /// match.
    /// </summary>
    public static void LoseMatch()
    {
        ProgressionData.ArcadeModeDiedLastMatch = true;

        int arcadeModeCurrentDifficulty = ProgressionData.ArcadeModeCurrentDifficulty;
        Tower tower = ProgressionData.ArcadeModeTower;
        arcadeModeCurrentDifficulty = Mathf.Clamp(arcadeModeCurrentDifficulty - 1, MIN_OPPONENTS_DIFFICULTY_PER_TOWER[(int)tower], 8);
        ProgressionData.ArcadeModeCurrentDifficulty = arcadeModeCurrentDifficulty;
        ProgressionData.ArcadeModeFlawless = false;

    }

    #endregion
    

#region Generate_Towers

    /// <summary>
    /// Rebuilds every tower for the given player character. Each tower draws its own lists from
    /// fresh copies of the pools: one list for EASY, two for MEDIUM, three for HARD, and match i
    /// takes the i-th entry of each list. The last match of each tower instead faces the family of
    /// the last main id through SimilarOpponents. MEDIUM and HARD are added only when all their
    /// lists have the same length, so callers cannot count on all three keys existing.
    /// </summary>
    internal static void GenerateAllTowers(CharacterID playerID)
    {
        AllMatchesPerTower = new Dictionary<Tower, List<ArcadeModeMatch>>();
        InitOpponentsList(playerID);

        //generate each tower data
        //EASY
        var mainOpponents = new List<CharacterID>(allMainOpponents);
        var variationsOpponents = new List<CharacterID>(allVariationsOpponents);

        // The first list takes main characters before any variation, so EASY opponents are main
        // characters until the main pool runs out.
        List<CharacterID> mainIDs = MainOpponentsList(ref mainOpponents, ref variationsOpponents, MAX_OPPONENTS_PER_TOWER[(int)Tower.EASY]);

        List<ArcadeModeMatch> matches = new List<ArcadeModeMatch>();
        // Stops one short so the last drawn id is kept for the final match; at least one id must
        // be drawn, since with none mainIDs[Count - 1] throws.
        for (int i = 0; i < mainIDs.Count - 1; i++) //all the way to predelict
        {
            ArcadeModeMatch m = new ArcadeModeMatch() {matchIndex = i, cpuID = new CharacterID[1] {mainIDs[i]}};
            matches.Add(m);
        }
        //final one
        ArcadeModeMatch predelict = new ArcadeModeMatch()
        {
            matchIndex = mainIDs.Count-1,
            cpuID = SimilarOpponents(mainIDs[mainIDs.Count - 1])
        };
        matches.Add(predelict);

        AllMatchesPerTower.Add(Tower.EASY, matches);

        //MEDIUM
        mainOpponents = new List<CharacterID>(allMainOpponents);
        variationsOpponents = new List<CharacterID>(allVariationsOpponents);
        // Full pool used to top up short lists; it is built from the untouched static pools, so
        // top-up ids can repeat ones already used in this tower.
        var allOpponents = new List<CharacterID>(allMainOpponents);
        allOpponents.AddRange(allVariationsOpponents);

        mainIDs = MainOpponentsList(ref mainOpponents, ref variationsOpponents, MAX_OPPONENTS_PER_TOWER[(int)Tower.MEDIUM]);
        // The second list continues from what the first draw left in the ref pools and is topped
        // up from allOpponents if they run dry. Example with 7 main and 15 variation ids
        // available: the first list takes 7 main and 3 variations, the second takes 10 of the 12
        // variations left, so both hold 10 and the tower is built.
        List<CharacterID> variationIDs = MainOpponentsListAddingRemainingSlots(ref mainOpponents, ref variationsOpponents, allOpponents, MAX_OPPONENTS_PER_TOWER[(int)Tower.MEDIUM]);

        matches = new List<ArcadeModeMatch>();
        // Lists of different lengths would leave the pairs below misaligned, so MEDIUM is then
        // left out of the dictionary.
        if (mainIDs.Count == variationIDs.Count)
        {
            for (int i = 0; i < mainIDs.Count - 1; i++) //all the way to predelict
            {
                ArcadeModeMatch m = new ArcadeModeMatch()
                {
                    matchIndex = i,
                    cpuID = new CharacterID[2] {mainIDs[i], variationIDs[i]}
                };
                matches.Add(m);
            }

            //final one
            predelict = new ArcadeModeMatch()
            {
                matchIndex = mainIDs.Count-1 ,
                cpuID = SimilarOpponents(mainIDs[mainIDs.Count-1])
            };
            matches.Add(predelict);

            AllMatchesPerTower.Add(Tower.MEDIUM, matches);
        }

        //HARD
        mainOpponents = new List<CharacterID>(allMainOpponents);
        variationsOpponents = new List<CharacterID>(allVariationsOpponents);
        allOpponents = new List<CharacterID>(allMainOpponents);
        allOpponents.AddRange(allVariationsOpponents);


        // Same scheme with three lists of 12. With 7 main and 15 variation ids: the first list
        // takes 7 main and 5 variations, the second the last 10 variations plus 2 top-ups, and the
        // third finds both pools empty and is filled entirely from allOpponents.
        mainIDs = MainOpponentsList(ref mainOpponents, ref variationsOpponents, MAX_OPPONENTS_PER_TOWER[(int)Tower.HARD]);
        variationIDs = MainOpponentsListAddingRemainingSlots(ref mainOpponents, ref variationsOpponents, allOpponents, MAX_OPPONENTS_PER_TOWER[(int)Tower.HARD]);
        List<CharacterID> variationIDs2 =
            MainOpponentsListAddingRemainingSlots(ref mainOpponents, ref variationsOpponents, allOpponents,
                MAX_OPPONENTS_PER_TOWER[(int)Tower.HARD]);

        matches = new List<ArcadeModeMatch>();

        // HARD is kept only when all three lists have the same length.
        if (mainIDs.Count == variationIDs.Count && variationIDs2.Count == variationIDs.Count)
        {
            for (int i = 0; i < mainIDs.Count - 1; i++) //all the way to predelict
            {
                ArcadeModeMatch m = new ArcadeModeMatch()
                {
                    matchIndex = i,
                    cpuID = new CharacterID[3] {mainIDs[i], variationIDs[i], variationIDs2[i]}
                };
                matches.Add(m);
            }

            //final one
            predelict = new ArcadeModeMatch()
            {
                matchIndex = mainIDs.Count-1,
                cpuID = SimilarOpponents(mainIDs[mainIDs.Count-1])
            };
            matches.Add(predelict);

            AllMatchesPerTower.Add(Tower.HARD, matches);
        }
    }

    /// <summary>
    /// Draws a list like MainOpponentsList from whatever the ref pools still hold, then, if it
    /// falls short of countToExtract, fills the missing slots with random picks from a private copy
    /// of allOpponents. Top-up picks are not checked against ids already in the list.
    /// </summary>
    private static List<CharacterID> MainOpponentsListAddingRemainingSlots(ref List<CharacterID> possibleMainOpponents,
        ref List<CharacterID> possibleVariationsOpponents, List<CharacterID> allOpponents, int countToExtract)
    {
        List<CharacterID> possibleIds = new List<CharacterID>();
        possibleIds = MainOpponentsList(ref possibleMainOpponents, ref possibleVariationsOpponents, countToExtract);
        if (possibleIds.Count < countToExtract)
        {
            var opponents = new List<CharacterID>(allOpponents);
            // Starts at the current count, so the loop runs once per missing slot; a RANDOM result
            // means the copy ran out and that slot stays unfilled.
            for (int i = possibleIds.Count; i < countToExtract; i++)
            {
                CharacterID random = ExtractRandomOpponent(ref opponents);
                if (random != CharacterID.RANDOM)
                {
                    possibleIds.Add(random);
                }
            }
        }

        return possibleIds;
    }

    /// <summary>
    /// Draws up to countToExtract ids without replacement, main pool first and variations once it
    /// is empty; both ref pools lose every id drawn, which keeps later lists in the same tower off
    /// them. When more than four were drawn for a list longer than four, the first three keep their
    /// places, the fourth is moved to the end and the rest are shuffled between them. Example with
    /// a..h drawn: output is a, b, c, then e..h in random order, then d, so d sets the tower's
    /// final family.
    /// </summary>
    private static List<CharacterID> MainOpponentsList(ref List<CharacterID> possibleMainOpponents,
        ref List<CharacterID> possibleVariationsOpponents, int countToExtract)
    {
        List<CharacterID> output = new List<CharacterID>();
        
        List<CharacterID> possibleIds = new List<CharacterID>();
        for (int i = 0; i < countToExtract; i++)
        {
            if (possibleMainOpponents.Count > 0)
            {
                CharacterID random = ExtractRandomOpponent(ref possibleMainOpponents);
                if (random != CharacterID.RANDOM)
                {
                    possibleIds.Add(random);
                }
            }
            else if (possibleVariationsOpponents.Count > 0)
            {
                CharacterID random = ExtractRandomOpponent(ref possibleVariationsOpponents);
                if (random != CharacterID.RANDOM)
                {
                    possibleIds.Add(random);
                }
            }
        }

        // With four or fewer ids, or a list of four or fewer, the drawn order is returned as it
        // is.
        if (countToExtract > 4 && possibleIds.Count > 4)
        {
            CharacterID first = possibleIds[0];
            CharacterID second = possibleIds[1];
            CharacterID third = possibleIds[2];
            CharacterID fourth = possibleIds[3];

            output.Add(first);
            output.Add(second);
            output.Add(third);

            // Removing the four leaves only the middle ids, which are drawn back in random order
            // below.
            possibleIds.Remove(first);
            possibleIds.Remove(second);
            possibleIds.Remove(third);
            possibleIds.Remove(fourth);


            // Asks for countToExtract - 4 ids; if fewer are left, the extra draws return RANDOM
            // and are dropped, so the output is shorter. Example: 6 drawn for 8 slots gives 3 + 2
            // + 1 = 6.
            for (int i = 0; i < countToExtract-4; i++)
            {
                CharacterID random = ExtractRandomOpponent(ref possibleIds);
                if (random != CharacterID.RANDOM)
                {
                    output.Add(random);
                }
            }

            // The fourth id goes last, where GenerateAllTowers uses it for the final match.
            output.Add(fourth);
        }
        else
        {
            output = possibleIds;
        }

        return output;
    }
    #endregion

    #region StartArcadeMode
        /// <summary>
        /// Throws if GenerateAllTowers has not run or did not add this tower; otherwise saves that
        /// tower's matches and resets run state for the chosen character, skin and gear.
        /// </summary>
        public static void StartNewArcadeMode(CharacterID playerCharacter, int playerCharacterSkinIndex, int gearId, Tower tower)
        {
            List<ArcadeModeMatch> allMatches = AllMatchesPerTower[tower];

            SetInitialSavedData(allMatches, playerCharacter, playerCharacterSkinIndex, gearId, tower);

        }

        /// <summary>
        /// Rebuilds the current match from saved data alone, so it works after a restart without
        /// GenerateAllTowers; saved RANDOM ids are logged and left out, which makes cpuID shorter
        /// than the saved count.
        /// </summary>
        public static ArcadeModeMatch GetNextMatchData()
        {
            ArcadeModeMatch match = new ArcadeModeMatch();
            int matchIndex = ProgressionData.ArcadeModeCurrentMatchIndex;
            int numberOfIDs = ProgressionData.GetArcadeMatchOpponentsCount(matchIndex);

            List<CharacterID> opponentIds = new List<CharacterID>();
            opponentIds.Clear();
            for (int i = 0; i < numberOfIDs; i++)
            {
                var saveID = ProgressionData.GetArcadeMatchOpponentsIDs(matchIndex, i);
                if (saveID != CharacterID.RANDOM)
                {
                    opponentIds.Add(saveID);
                }
                else
                {
                    Debug.LogError("Wrong save data - extracted a random opponent <- WRONG");
                }
            }

            match.cpuID = opponentIds.ToArray();
            match.matchIndex = matchIndex;

            return match;
        }

        /// <summary>
        /// Saves each match's opponent count and ids under its matchIndex, then resets run state:
        /// index 0, no death, flawless true and the tower's starting difficulty.
        /// </summary>
        private static void SetInitialSavedData(List<ArcadeModeMatch> allMatches, CharacterID playerID, int playerSkinColorIndex, int gearId, Tower tower)
        {
            foreach (ArcadeModeMatch match in allMatches)
            {
                ProgressionData.SetArcadeMatchOpponentsCount(match.matchIndex, match.cpuID.Length);
                for (int i = 0; i < match.cpuID.Length; i++)
                {
                    ProgressionData.SetArcadeMatchOpponentsIDs(match.matchIndex, i,match.cpuID[i]);
                }
            }

            ProgressionData.ArcadeModeTower = tower;
            ProgressionData.ArcadeModeCurrentMatchIndex = 0;
            ProgressionData.ArcadeModePlayerCharacterID = playerID;
            ProgressionData.ArcadeModePlayerCharacterColorIndex = playerSkinColorIndex;
            ProgressionData.ArcadeModePlayerCharacterGearId = gearId;
            ProgressionData.ArcadeModeDiedLastMatch = false;
            ProgressionData.ArcadeModeFlawless = true;
            ProgressionData.ArcadeModeCurrentDifficulty = STARTING_OPPONENTS_DIFFICULTY_PER_TOWER[(int)tower];
        }

        /// <summary>
        /// Launches the saved current match: the first opponent's arcade stage picks the level,
        /// slot 0 is the human on team 0, and slots 1 to n are AI opponents on team 1. It reads
        /// only ProgressionData, so StartNewArcadeMode must have saved a run earlier, in this
        /// session or a previous one.
        /// </summary>
        public static void StartNewMatch()
        {
            PlayingArcadeModeInThisSession = true;
            
            var nextArcadeMatchData = GetNextMatchData();
            
            HeroInfo cpuHero = HeroInfo.GetHeroInfoByID(nextArcadeMatchData.cpuID[0]);
            Singleton<MenuSelections>.Instance.CurrentLevel = EntryPoint.GLOBAL_CONFIG.GetLevelInfo(cpuHero.arcadeModeStage);

            // The CPU loop runs over this saved count and indexes cpuID with it.
            int cpuLength = ProgressionData.GetArcadeMatchOpponentsCount(nextArcadeMatchData.matchIndex);

            // Player One setup
            PlayerSetup playerOne = Singleton<MenuSelections>.Instance.GetPlayerSetup(0);
            playerOne.TeamIndex = 0;
            playerOne.LobbyStatus = PlayerLobbyStatus.CharacterSelectReady;
            playerOne.SetPlayerEquippedItemsFromProgress();
            playerOne.UsingJoystick = Singleton<JoystickMapper>.Instance.IsUsingJoystick(playerOne.RewiredPlayer);
                //DOES NOT LOOKS THE CONTROLLER, SO THEN IT's AUTOMATICALLY SET OR NOT AUTOMATICALLY SET.
            // Cpu Player setups
            int player = 1;
            for (int j = 0; j < cpuLength; j++)
            {
                // Create player
                PlayerSetup playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(player);
                playerSetup.CharacterId = nextArcadeMatchData.cpuID[j].ToString();
                playerSetup.ColorIndex = 0;
                playerSetup.ControlledBy = CharacterControllerType.AI;
                // Clamped again because WinMatch floors at 0; in HARD a saved 5 would be raised to
                // 7.
                playerSetup.CpuDifficulty = Mathf.Clamp(ProgressionData.ArcadeModeCurrentDifficulty,
                    MIN_OPPONENTS_DIFFICULTY_PER_TOWER[(int)ProgressionData.ArcadeModeTower], 8);
                playerSetup.TeamIndex = 1;
                playerSetup.LobbyStatus = PlayerLobbyStatus.CharacterSelectReady;
                playerSetup.SetPlayerEquippedItemsFromProgress();
                // Color is reset to 0 and then passed through ValidateColorIndex with the
                // opponent's position j.
                playerSetup.ColorIndex =
                    PlayerSetup.ValidateColorIndex(j, playerSetup.ColorIndex, 1, false, false, false);
                
                player++;
            }

            SyncedGameModeSettings settings = Singleton<MenuSelections>.Instance.GameModeSettings;
            settings.isCompetitive = false;
            // 420 seconds is a seven-minute limit; stock is not shared, so each fighter keeps its
            // own 3 stocks.
            settings.gameTimeSeconds = 420;
            settings.stockCount = 3;
            settings.teams = true;
            settings.sharedStock = false;
            settings.teamDamage = false;
            settings.gameMode = 2;
            Singleton<MenuSelections>.Instance.SetGameModeSettings(settings);

            // Cleared right before loading, so a death is recorded only if LoseMatch runs during
            // this match.
            ProgressionData.ArcadeModeDiedLastMatch = false;
            EntryPoint.Instance.LoadGamePlay();
        }
    #endregion

    #region MenuTowerPanel
    /// <summary>
    /// Reads every match of the saved tower back from ProgressionData for the tower menu,
    /// refreshing the cached tower and index first; the loop bound uses the just-updated
    /// CurrentTower.
    /// </summary>
    public static List<ArcadeModeMatch> GetArcadeTowerInProgressData()
    {
        var matches = new List<ArcadeModeMatch>();

        currentTower = ProgressionData.ArcadeModeTower;
        currentMatchIndex = ProgressionData.ArcadeModeCurrentMatchIndex;
        
        List<CharacterID> opponentIds = new List<CharacterID>();

        for (int m = 0; m < MAX_OPPONENTS_PER_TOWER[(int)CurrentTower]; m++)
        {
            int numberOfIDs = ProgressionData.GetArcadeMatchOpponentsCount(m);
            opponentIds.Clear();
            for (int i = 0; i < numberOfIDs; i++)
            {
                var saveID = ProgressionData.GetArcadeMatchOpponentsIDs(m, i);
                if (saveID != CharacterID.RANDOM)
                {
                    opponentIds.Add(saveID);
                }
                else
                {
                    Debug.LogError("Wrong save data - extracted a random opponent <- WRONG");
                }
            }

            ArcadeModeMatch match = new ArcadeModeMatch();
            // ToArray copies the reused list, so each match keeps its own opponents after
            // opponentIds is cleared.
            match.cpuID = opponentIds.ToArray();
            match.matchIndex = m;
            matches.Add(match);
        }

        return matches;
    }
    
    #endregion
    
#region PROPERTIES
public static Tower CurrentTower
    {
        get { return currentTower; }
    }

    public static int CurrentMatchIndex
    {
        get { return currentMatchIndex; }
    }
#endregion

    #region OpponentsLists

    /// <summary>
    /// Returns three ids of the given id's family for a final match: the base and two of its
    /// variations, each passed through IDAvailable. drifter gets three drifters and any other base,
    /// wrestler included, gets three wrestlers.
    /// </summary>
    static CharacterID[] SimilarOpponents(CharacterID opponentID)
    {
        switch (StoreManager.CharacterVariationBase(opponentID))
        {
            case CharacterID.cat:
                return new CharacterID[]{IDAvailable(CharacterID.cat),IDAvailable(CharacterID.cat_druid),IDAvailable(CharacterID.cat_demon)};
            case CharacterID.frog:
                return new CharacterID[]{IDAvailable(CharacterID.frog),IDAvailable(CharacterID.frog_mecha),IDAvailable(CharacterID.frog_shark)};
            case CharacterID.walrus:
                return new CharacterID[]{IDAvailable(CharacterID.walrus),IDAvailable(CharacterID.walrus_tiki),IDAvailable(CharacterID.walrus_undead)};
            case CharacterID.drifter:
                return new CharacterID[]{IDAvailable(CharacterID.drifter),IDAvailable(CharacterID.drifter),IDAvailable(CharacterID.drifter)};
            case CharacterID.hawk:
                return new CharacterID[]{IDAvailable(CharacterID.hawk),IDAvailable(CharacterID.hawk_american_eagle),IDAvailable(CharacterID.hawk_robohawk)};
            case CharacterID.hedgehog:
                return new CharacterID[]{IDAvailable(CharacterID.hedgehog),IDAvailable(CharacterID.hedgehog_rocker),IDAvailable(CharacterID.hedgehog_post_rat)};
            case CharacterID.monkey:
                return new CharacterID[]{IDAvailable(CharacterID.monkey),IDAvailable(CharacterID.monkey_apunaut),IDAvailable(CharacterID.monkey_postapu)};
            default:
                return new CharacterID[]{IDAvailable(CharacterID.wrestler),IDAvailable(CharacterID.wrestler),IDAvailable(CharacterID.wrestler)};
        }
    }

    /// <summary>
    /// Returns the hero's own id when it is neither placeholder nor hidden in the store, else its
    /// family base under the same test, else drifter. Example: a hidden cat_demon becomes cat if
    /// cat is available.
    /// </summary>
    static CharacterID IDAvailable(CharacterID charID)
    {
        HeroInfo hero = HeroInfo.GetHeroInfoByID(charID);
        if (!hero.placeholder && !hero.HiddenInStore)
        {
            return hero.characterID;
        }
        else
        {
            CharacterID baseCharID = StoreManager.CharacterVariationBase(charID);
            hero = HeroInfo.GetHeroInfoByID(baseCharID);
            if (!hero.placeholder && !hero.HiddenInStore)
            {
                return hero.characterID;
            }
        }
        return CharacterID.drifter;
    }
    /// <summary>
    /// Fills the two static pools with available characters, leaving out any whose family base
    /// equals the player's.
    /// </summary>
    static void InitOpponentsList(CharacterID playerCharacter)
    {
        List<CharacterID> mainOpponents = new List<CharacterID>();
       
        CharacterID playerBaseID = StoreManager.CharacterVariationBase(playerCharacter);

        CharacterID[] mainChars =
        {
            CharacterID.cat,
            CharacterID.frog,
            CharacterID.walrus,
            CharacterID.drifter,
            CharacterID.wrestler,
            CharacterID.hawk,
            CharacterID.hedgehog,
            CharacterID.monkey,
        };


        // Order here does not set match order, since ids are drawn at random later.
        AddCharacterIDsToList(mainChars, ref mainOpponents, playerBaseID);

        allMainOpponents = mainOpponents;

        List<CharacterID> variationsOpponents = new List<CharacterID>();
        CharacterID[] variationsChars =
        {
            CharacterID.hawk_robohawk,
            CharacterID.hawk_american_eagle,
            CharacterID.hawk_plague,
            CharacterID.monkey_apunaut,
            CharacterID.monkey_pimp,
            CharacterID.monkey_postapu,
            CharacterID.walrus_franky,
            CharacterID.walrus_tiki,
            CharacterID.walrus_undead,
            CharacterID.frog_mecha,
            CharacterID.frog_mexican,
            CharacterID.frog_shark,
            CharacterID.cat_demon,
            CharacterID.cat_druid,
            CharacterID.cat_insect,
            CharacterID.hedgehog_post_rat,
            CharacterID.hedgehog_rocker,
            CharacterID.hedgehog_sea_monster
        };
        AddCharacterIDsToList(variationsChars, ref variationsOpponents, playerBaseID);

        allVariationsOpponents = variationsOpponents;
    }

    /// <summary>
    /// Appends each id that is not a placeholder, not hidden in the store and not of the player's
    /// family base; nothing is cleared, so callers pass a new list.
    /// </summary>
    static void AddCharacterIDsToList(CharacterID[] characterIDs, ref List<CharacterID> list, CharacterID variationBasePlayerID)
    {
        foreach (var hero in characterIDs)
        {
            HeroInfo next = HeroInfo.GetHeroInfoByID(hero);
            if (!next.placeholder && !next.HiddenInStore)
            {
                //is not the same base as the player
                if (StoreManager.CharacterVariationBase(next.characterID) != variationBasePlayerID)
                {
                    list.Add(hero);
                }
            }
        }
    }

    /// <summary>
    /// Removes and returns a uniformly random id, since Random.Range with ints excludes the upper
    /// bound; RANDOM stands for an empty list, and every caller skips it.
    /// </summary>
    static CharacterID ExtractRandomOpponent(ref List<CharacterID> list)
    {
        if (list.Count == 0)
        {
            return CharacterID.RANDOM;
        }
        int i = Random.Range(0, list.Count);
        CharacterID random = list[i];
        list.Remove(random);
        return random;
    }
    #endregion
}
