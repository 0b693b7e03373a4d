/*
 * Persists arcade, single-player, tutorial and language progress as integers in the MainPrefs
 * store held by the MenuSelections singleton. Each property or method builds a string key, reads
 * it with a default when the key is absent, and writes it back through SetInt. Nothing is cached,
 * so every access goes to the store. Enums are stored by their numeric value and booleans as 0 or
 * 1, so renumbering an enum or renaming a key reinterprets or orphans saved data. Some keys embed
 * a fight id, an opponent index, a tower name or a character id to keep per-entity values apart.
 */
using UnityEngine;
using System;

public static class ProgressionData
{
    internal static CharacterID ArcadeModePlayerCharacterID
    {
        get
        {
            // An absent key yields 26, the same default that SinglePlayerCharacterID and the
            // opponent lookups use.
            return (CharacterID)Singleton<MenuSelections>.Instance.MainPrefs.GetInt("ARCADE_MODE_PLAYER_CHARACTER", 26);
        }
        set
        {
            Singleton<MenuSelections>.Instance.MainPrefs.SetInt("ARCADE_MODE_PLAYER_CHARACTER", (int)value);
        }
    }

    internal static int ArcadeModePlayerCharacterColorIndex
    {
        get
        {
            return Singleton<MenuSelections>.Instance.MainPrefs.GetInt("ARCADE_MODE_PLAYER_CHARACTER_COLOR_INDEX", 0);
        }
        set
        {
            Singleton<MenuSelections>.Instance.MainPrefs.SetInt("ARCADE_MODE_PLAYER_CHARACTER_COLOR_INDEX", value);
        }
    }

    internal static int ArcadeModePlayerCharacterGearId
    {
        get
        {
            return Singleton<MenuSelections>.Instance.MainPrefs.GetInt("ARCADE_MODE_PLAYER_CHARACTER_GEAR_INDEX", 0);
        }
        set
        {
            Singleton<MenuSelections>.Instance.MainPrefs.SetInt("ARCADE_MODE_PLAYER_CHARACTER_GEAR_INDEX", value);
        }
    }

    internal static ArcadeModeManager.Tower ArcadeModeTower
    {
        get
        {
            // The stored int is cast straight to Tower; an int with no matching member still casts
            // without error.
            return (ArcadeModeManager.Tower)Singleton<MenuSelections>.Instance.MainPrefs.GetInt("ARCADE_MODE_TOWER", 0);
        }
        set
        {
            Singleton<MenuSelections>.Instance.MainPrefs.SetInt("ARCADE_MODE_TOWER", (int)value);
        }
    }

    internal static int ObjectiveWonConsecutiveFights
    {
        get
        {
            return Singleton<MenuSelections>.Instance.MainPrefs.GetInt("PROGRESS_OBJ_WIN_3_FIGHTS_IN_A_ROW", 0);
        }
        set
        {
            Singleton<MenuSelections>.Instance.MainPrefs.SetInt("PROGRESS_OBJ_WIN_3_FIGHTS_IN_A_ROW", value);
        }
    }

    internal static int ArcadeModeCurrentDifficulty
    {
        get
        {
            // Difficulty defaults to 2 when nothing has been saved, unlike most keys here, which
            // default to 0.
            return Singleton<MenuSelections>.Instance.MainPrefs.GetInt("ARCADE_MODE_DIFFICULTY", 2);
        }
        set
        {
            Singleton<MenuSelections>.Instance.MainPrefs.SetInt("ARCADE_MODE_DIFFICULTY", value);
        }
    }

    internal static bool TutorialWantedToSkip
    {
        get
        {
            // Only a stored 1 reads as true; any other value, including 2 or -1, reads as false.
            return Singleton<MenuSelections>.Instance.MainPrefs.GetInt("TUTORIAL_WANTED_TO_SKIP", 0) == 1;
        }
        set
        {
            Singleton<MenuSelections>.Instance.MainPrefs.SetInt("TUTORIAL_WANTED_TO_SKIP", (value)?1:0);
        }
    }

    internal static int ArcadeModeCurrentMatchIndex
    {
        get
        {
            return Singleton<MenuSelections>.Instance.MainPrefs.GetInt("ARCADE_MODE_MATCH_INDEX", 0);
        }
        set
        {
            Singleton<MenuSelections>.Instance.MainPrefs.SetInt("ARCADE_MODE_MATCH_INDEX", value);
        }
    }

    public static bool ArcadeModeFlawless
    {
        get
        {
            // Unlike the == 1 checks elsewhere, Convert.ToBoolean treats any nonzero value as
            // true, so a stored 2 reads as true here.
            return Convert.ToBoolean(Singleton<MenuSelections>.Instance.MainPrefs.GetInt("ARCADE_MODE_FLAWLESS", 0));
        }
        set
        {
            Singleton<MenuSelections>.Instance.MainPrefs.SetInt("ARCADE_MODE_FLAWLESS", Convert.ToInt32(value));
        }
    }

    internal static bool ArcadeModeDiedLastMatch
    {
        get
        {
            return Singleton<MenuSelections>.Instance.MainPrefs.GetInt("ARCADE_MODE_DIED_LAST_MATCH", 0) == 1;
        }
        set
        {
            // Writes exactly 1 or 0 so that the getter's == 1 test round-trips.
            if (value)
            {
                Singleton<MenuSelections>.Instance.MainPrefs.SetInt("ARCADE_MODE_DIED_LAST_MATCH", 1);
            }
            else
            {
                Singleton<MenuSelections>.Instance.MainPrefs.SetInt("ARCADE_MODE_DIED_LAST_MATCH", 0);
            }
        }
    }

    public static bool LanguageInitialized
    {
        get
        {
            return Singleton<MenuSelections>.Instance.MainPrefs.GetInt("SYSTEM_LANGUAGE_INITIALIZED", 0) == 1;
        }
        set
        {
            if (value)
            {
                Singleton<MenuSelections>.Instance.MainPrefs.SetInt("SYSTEM_LANGUAGE_INITIALIZED", 1);
            }
            else
            {
                Singleton<MenuSelections>.Instance.MainPrefs.SetInt("SYSTEM_LANGUAGE_INITIALIZED", 0);
            }
        }
    }
    #region Tutorials
    /// <summary>
    /// The key is the ID appended to a prefix, e.g. ID "shop" gives ITEM_VISUALIZED_shop; items
    /// never marked read as false because the default is 0.
    /// </summary>
    public static bool GetListItemVisualized(string ID)
    {
        return Singleton<MenuSelections>.Instance.MainPrefs.GetInt("ITEM_VISUALIZED_" + ID, 0) == 1;
    }
    /// <summary>
    /// Only raises the flag; nothing in this class clears it back to 0.
    /// </summary>
    public static void SetListItemVisualized(string ID)
    {
        Singleton<MenuSelections>.Instance.MainPrefs.SetInt("ITEM_VISUALIZED_" + ID, 1);
    }
    #endregion

    #region Full Arcade Mode
    /// <summary>
    /// Stored per fight, e.g. fightID 4 writes ARCADE_MODE_OPPONENTS_COUNT_4; fights that were
    /// never set read back as 0 opponents.
    /// </summary>
    internal static void SetArcadeMatchOpponentsCount(int fightID, int opponentsCount)
    {
        Singleton<MenuSelections>.Instance.MainPrefs.SetInt("ARCADE_MODE_OPPONENTS_COUNT_" + fightID, opponentsCount);
    }

    internal static int GetArcadeMatchOpponentsCount(int fightID)
    {
        return Singleton<MenuSelections>.Instance.MainPrefs.GetInt("ARCADE_MODE_OPPONENTS_COUNT_" + fightID, 0);
    }

    /// <summary>
    /// The key joins the fight and the opponent index, e.g. fight 3, opponent 1 gives
    /// ARCADE_MODE_OPPONENT_3_1; the character is stored as its enum's integer value.
    /// </summary>
    internal static void SetArcadeMatchOpponentsIDs(int fightID, int opponentIndex, CharacterID opponentCharacterID)
    {
        Singleton<MenuSelections>.Instance.MainPrefs.SetInt("ARCADE_MODE_OPPONENT_" + fightID + "_" + opponentIndex, (int)opponentCharacterID);
    }

    internal static CharacterID GetArcadeMatchOpponentsIDs(int fightID, int opponentIndex)
    {
        // Unset slots fall back to 26, matching the player character defaults.
        return (CharacterID)Singleton<MenuSelections>.Instance.MainPrefs.GetInt("ARCADE_MODE_OPPONENT_" + fightID + "_" + opponentIndex, 26);
    }

    /// <summary>
    /// tower.ToString() yields the enum member's name, so renaming a Tower member changes the key
    /// and hides earlier progress; e.g. a member Easy with character "hero1" reads
    /// ARCADE_Easy_hero1_MAX.
    /// </summary>
    public static int GetArcadeMaxProgress(ArcadeModeManager.Tower tower, string characterId)
    {
        return Singleton<MenuSelections>.Instance.MainPrefs.GetInt("ARCADE_" + tower.ToString() + "_" + characterId + "_MAX", 0);
    }

    public static bool GetArcadeFlawless(ArcadeModeManager.Tower tower)
    {
        // The flawless flag is tracked per tower only, not per character as max progress is.
        return Convert.ToBoolean(Singleton<MenuSelections>.Instance.MainPrefs.GetInt("ARCADE_" + tower.ToString() + "_FLAWLESS", 0));
    }

    public static void SetArcadeMaxProgress(ArcadeModeManager.Tower tower, string characterId, int progress, bool flawless)
    {
        // Overwrites unconditionally with no comparison against the stored maximum, so callers
        // must pass a value no lower than GetArcadeMaxProgress if the record is only to grow.
        Singleton<MenuSelections>.Instance.MainPrefs.SetInt("ARCADE_" + tower.ToString() + "_" + characterId + "_MAX", progress);

        // The flawless flag is only ever raised here; a run that is not flawless leaves an earlier
        // 1 in place.
        if (flawless)
        {
            Singleton<MenuSelections>.Instance.MainPrefs.SetInt("ARCADE_" + tower.ToString() + "_FLAWLESS", 1);
        }
    }
    #endregion

    /// <summary>
    /// Stored as an int; with no saved value it returns character 26 (RANDOM, no run).
    /// </summary>
    public static CharacterID SinglePlayerCharacterID
    {
        get
        {
            return (CharacterID)Singleton<MenuSelections>.Instance.MainPrefs.GetInt("SINGLE_PLAYER_MODE_CHARACTER", 26);
        }
        set
        {
            Singleton<MenuSelections>.Instance.MainPrefs.SetInt("SINGLE_PLAYER_MODE_CHARACTER", (int)value);
        }
    }

    public static int SinglePlayerScore
    {
        get
        {
            return Singleton<MenuSelections>.Instance.MainPrefs.GetInt("SINGLE_PLAYER_MODE_SCORE", 0);
        }
        set
        {
            Singleton<MenuSelections>.Instance.MainPrefs.SetInt("SINGLE_PLAYER_MODE_SCORE", value);
        }
    }

    public static int SinglePlayerDifficultyLevel
    {
        get
        {
            return Singleton<MenuSelections>.Instance.MainPrefs.GetInt("SINGLE_PLAYER_MODE_DIFFICULTY_LEVEL", 0);
        }
        set
        {
            Singleton<MenuSelections>.Instance.MainPrefs.SetInt("SINGLE_PLAYER_MODE_DIFFICULTY_LEVEL", value);
        }
    }

    public static int SinglePlayerCurrentLevelProgress
    {
        get
        {
            return Singleton<MenuSelections>.Instance.MainPrefs.GetInt("SINGLE_PLAYER_MODE_CURRENT_LEVEL_PROGRESS", 0);
        }
        set
        {
            Singleton<MenuSelections>.Instance.MainPrefs.SetInt("SINGLE_PLAYER_MODE_CURRENT_LEVEL_PROGRESS", value);
        }
    }

    public static int SinglePlayerCurrentLevelSetup
    {
        get
        {
            return Singleton<MenuSelections>.Instance.MainPrefs.GetInt("SINGLE_PLAYER_MODE_CURRENT_LEVEL_SETUP", 0);
        }
        set
        {
            Singleton<MenuSelections>.Instance.MainPrefs.SetInt("SINGLE_PLAYER_MODE_CURRENT_LEVEL_SETUP", value);
        }
    }


    /// <summary>
    /// Color and gear indexes have separate arcade and single-player keys, so choosing one mode's
    /// loadout leaves the other's untouched.
    /// </summary>
    internal static int SinglePlayerCharacterColorIndex
    {
        get
        {
            return Singleton<MenuSelections>.Instance.MainPrefs.GetInt("SINGLE_PLAYER_MODE_CHARACTER_COLOR_INDEX", 0);
        }
        set
        {
            Singleton<MenuSelections>.Instance.MainPrefs.SetInt("SINGLE_PLAYER_MODE_CHARACTER_COLOR_INDEX", value);
        }
    }

    internal static int SinglePlayerCharacterGearId
    {
        get
        {
            return Singleton<MenuSelections>.Instance.MainPrefs.GetInt("SINGLE_PLAYER_MODE_CHARACTER_GEAR_INDEX", 0);
        }
        set
        {
            Singleton<MenuSelections>.Instance.MainPrefs.SetInt("SINGLE_PLAYER_MODE_CHARACTER_GEAR_INDEX", value);
        }
    }
}
