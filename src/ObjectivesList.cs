/*
 * Builds the daily objective set for the main player. Init fills five category pools of objective
 * ids, each split into three difficulty tiers, based on which store heroes are unlocked and
 * whether ranked mode is unlocked. GenerateNewDailyObjectives keeps completed but unclaimed
 * entries and adds the complete-three meta objective. It then draws one id per tier from distinct
 * categories, returning the ObjectiveData list while filling the shared dailyObjectives with
 * display objects. RefreshDailyObjectives rebuilds dailyObjectives from ids stored in player
 * progress, and CreateObjectiveById turns each id into its target, localized texts and RewardItem
 * rewards, so Init must run before the other two.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ObjectivesList
{
    /// <summary>
    /// Display objects for the current daily set, in the same order as the player's ObjectiveData.
    /// The list is null until Init creates it, which is why GenerateNewDailyObjectives needs Init
    /// first while RefreshDailyObjectives returns early on its own.
    /// </summary>
    public static List<ObjectiveBase> dailyObjectives = null;

    /// <summary>
    /// Set by Init and never cleared in this class, so the pools reflect unlock state at the first
    /// Init call only. Heroes or ranked mode unlocked later never enter the pools.
    /// </summary>
    private static bool _initialized;

    /// <summary>
    /// Each category is an array of three id lists indexed by difficulty tier 0 to 2. A tier list
    /// may stay empty, and the generator skips a category for any tier whose list is empty.
    /// </summary>
    private static List<string>[] _winFightWithCharacterX;
    private static List<string>[] _participateInOnlineMatch;
    private static List<string>[] _openPinatas;
    private static List<string>[] _win3fightsInARow;
    private static List<string>[] _winMatch;

    private static Dictionary<string, int> agp;
    /// <summary>
    /// Returns a fresh list holding the five category arrays, so the generator can remove chosen
    /// categories from it without altering the static fields. Before Init every entry is null.
    /// </summary>
    public static List<List<string>[]> GetAllObjectivesTypes()
    {
        var allObjectives = new List<List<string>[]>(6);
        allObjectives.Add(_winFightWithCharacterX);
        allObjectives.Add(_participateInOnlineMatch);
        allObjectives.Add(_openPinatas);
        allObjectives.Add(_win3fightsInARow);
        allObjectives.Add(_winMatch);
        return allObjectives;
    }

    /// <summary>
    /// Maps an id to a new ObjectiveBase with its progress target, localized title and description,
    /// and rewards. Ids read back from player progress must match a case here, or
    /// RefreshDailyObjectives drops them. Unknown ids return null. Where a count is formatted into
    /// the text it equals TotalProgressCount; for example, OBJ_WIN_X_MATCHES5 needs 5 and formats
    /// both texts with 5.
    /// </summary>
    public static ObjectiveBase CreateObjectiveById(string id)
    {
        ObjectiveBase result;

        switch (id)
        {
            //Zone: Complete 3 objectives and get {1}
            case "OBJ_COMPLETE_3_OBJECTIVES_GET_X":
                // Meta objective that the generator adds to every new set alongside up to three
                // random picks. Its title key differs from its id.
                result = new ObjectiveBase();
                result.ID = "OBJ_COMPLETE_3_OBJECTIVES_GET_X";
                result.TotalProgressCount = 3;
                result.displayTitle = Localization.Get("OBJ_COMPLETE_ALL_DAILIES", true);
                result.displayDescription = Localization.Get("OBJ_COMPLETE_3_OBJECTIVES_GET_X_DESCRIPTION", true);
                result.rewards = new List<RewardItem>
                {
                    new RewardPinata(Pinata.PinataType2.Visuals)
                };
                break;

            //Zone: Play 5 friendly matches
            case "OBJ_PLAY_5_FRIENDLY_MATCHES3":
                result = new ObjectiveBase();
                result.ID = "OBJ_PLAY_5_FRIENDLY_MATCHES3";
                result.TotalProgressCount = 3;
                result.displayTitle = Localization.Get("OBJ_PLAY_5_FRIENDLY_MATCHES", true);
                result.displayDescription = string.Format(Localization.Get("OBJ_PLAY_5_FRIENDLY_MATCHES_DESCRIPTION", true), 3);
                result.rewards = new List<RewardItem>
                {
                    new RewardCoins(200)
                };
                break;
            case "OBJ_PLAY_5_FRIENDLY_MATCHES":
                result = new ObjectiveBase();
                result.ID = "OBJ_PLAY_5_FRIENDLY_MATCHES";
                result.TotalProgressCount = 5;
                result.displayTitle = Localization.Get("OBJ_PLAY_5_FRIENDLY_MATCHES", true);
                result.displayDescription = string.Format(Localization.Get("OBJ_PLAY_5_FRIENDLY_MATCHES_DESCRIPTION", true), 5);
                result.rewards = new List<RewardItem>
                {
                    new RewardCoins(320)
                };
                break;

            // Zone: Play 1 ranked match
            case "OBJ_PLAY_3_RANKED_MATCHES1":
                result = new ObjectiveBase();
                result.ID = "OBJ_PLAY_3_RANKED_MATCHES1";
                result.TotalProgressCount = 1;
                result.displayTitle = Localization.Get("OBJ_PLAY_3_RANKED_MATCHES", true);
                result.displayDescription = Localization.Get("OBJ_PLAY_1_RANKED_MATCH_DESCRIPTION", true);
                result.rewards = new List<RewardItem>
                {
                    new RewardCoins(320)
                };
                break;
            case "OBJ_PLAY_3_RANKED_MATCHES":
                result = new ObjectiveBase();
                result.ID = "OBJ_PLAY_3_RANKED_MATCHES";
                result.TotalProgressCount = 3;
                result.displayTitle = Localization.Get("OBJ_PLAY_3_RANKED_MATCHES", true);
                result.displayDescription = string.Format(Localization.Get("OBJ_PLAY_3_RANKED_MATCHES_DESCRIPTION", true), 3);
                result.rewards = new List<RewardItem>
                {
                    new RewardCoins(440)
                };
                break;
            // Tier 2 ranked variant with a target of 5; it pays 400 coins, while the 3-match
            // variant pays 440.
            case "OBJ_PLAY_3_RANKED_MATCHES5":
                result = new ObjectiveBase();
                result.ID = "OBJ_PLAY_3_RANKED_MATCHES5";
                result.TotalProgressCount = 5;
                result.displayTitle = Localization.Get("OBJ_PLAY_3_RANKED_MATCHES", true);
                result.displayDescription = string.Format(Localization.Get("OBJ_PLAY_3_RANKED_MATCHES_DESCRIPTION", true), 5);
                result.rewards = new List<RewardItem>
                {
                    new RewardCoins(400)
                };
                break;

            //Zone: Open pinata
            case "OBJ_OPEN_PINATA":
                // The target is 2 even though the id is singular.
                result = new ObjectiveBase();
                result.ID = "OBJ_OPEN_PINATA";
                result.TotalProgressCount = 2;
                result.displayTitle = Localization.Get("OBJ_OPEN_PINATA", true);
                result.displayDescription = Localization.Get("OBJ_OPEN_PINATA_DESCRIPTION", true);
                result.rewards = new List<RewardItem>
                {
                    new RewardCoins(300)
                };
                break;

            //Zone: Win match
            case "OBJ_WIN_ONE_MATCH":
                result = new ObjectiveBase();
                result.ID = "OBJ_WIN_ONE_MATCH";
                result.TotalProgressCount = 1;
                result.displayTitle = Localization.Get("OBJ_WIN_ONE_MATCH", true);
                result.displayDescription = Localization.Get("OBJ_WIN_ONE_MATCH_DESCRIPTION", true);
                result.rewards = new List<RewardItem>
                {
                    new RewardCoins(180)
                };
                break;
            // Differs from OBJ_WIN_ONE_MATCH only in its localization keys; the target and the
            // 180-coin reward are the same.
            case "OBJ_WIN_ONE_FRIENDLY_MATCH":
                result = new ObjectiveBase();
                result.ID = "OBJ_WIN_ONE_FRIENDLY_MATCH";
                result.TotalProgressCount = 1;
                result.displayTitle = Localization.Get("OBJ_WIN_ONE_FRIENDLY_MATCH", true);
                result.displayDescription = Localization.Get("OBJ_WIN_ONE_FRIENDLY_MATCH_DESCRIPTION", true);
                result.rewards = new List<RewardItem>
                {
                    new RewardCoins(180)
                };
                break;

            //Zone: Win {0} matches
            case "OBJ_WIN_X_MATCHES3":
                result = new ObjectiveBase();
                result.ID = "OBJ_WIN_X_MATCHES3";
                result.TotalProgressCount = 3;
                result.displayTitle = string.Format(Localization.Get("OBJ_WIN_X_MATCHES", true), 3);
                result.displayDescription = string.Format(Localization.Get("OBJ_WIN_X_MATCHES_DESCRIPTION", true), 3);
                result.rewards = new List<RewardItem>
                {
                    new RewardPinata(Pinata.PinataType2.Visuals)
                };
                break;
            case "OBJ_WIN_X_MATCHES5":
                result = new ObjectiveBase();
                result.ID = "OBJ_WIN_X_MATCHES5";
                result.TotalProgressCount = 5;
                result.displayTitle = string.Format(Localization.Get("OBJ_WIN_X_MATCHES", true), 5);
                result.displayDescription = string.Format(Localization.Get("OBJ_WIN_X_MATCHES_DESCRIPTION", true), 5);
                result.rewards = new List<RewardItem>
                {
                    new RewardCoins(240)
                };
                break;

            //Zone: Win with {x} stocks
            case "OBJ_WIN_1_WITH_X_STOCKS2":
                result = new ObjectiveBase();
                result.ID = "OBJ_WIN_1_WITH_X_STOCKS2";
                result.TotalProgressCount = 2;
                result.displayTitle = Localization.Get("OBJ_WIN_1_WITH_X_STOCKS", true);
                result.displayDescription = string.Format(Localization.Get("OBJ_WIN_1_WITH_X_STOCKS_DESCRIPTION", true), 2);
                result.rewards = new List<RewardItem>
                {
                    new RewardCoins(150)
                };
                break;
            case "OBJ_WIN_1_WITH_X_STOCKS3":
                result = new ObjectiveBase();
                result.ID = "OBJ_WIN_1_WITH_X_STOCKS3";
                result.TotalProgressCount = 3;
                result.displayTitle = Localization.Get("OBJ_WIN_1_WITH_X_STOCKS", true);
                result.displayDescription = string.Format(Localization.Get("OBJ_WIN_1_WITH_X_STOCKS_DESCRIPTION", true), 3);
                result.rewards = new List<RewardItem>
                {
                    new RewardCoins(520)
                };
                break;

            //Zone: Win 1 ranked match / 3 ranked matches

            case "OBJ_WIN_1_RANKED_MATCH":
                result = new ObjectiveBase();
                result.ID = "OBJ_WIN_1_RANKED_MATCH";
                result.TotalProgressCount = 1;
                result.displayTitle = Localization.Get("OBJ_WIN_1_RANKED_MATCH", true);
                result.displayDescription = Localization.Get("OBJ_WIN_1_RANKED_MATCH_DESCRIPTION", true);
                result.rewards = new List<RewardItem>
                {
                    new RewardPinata(Pinata.PinataType2.Taunts)
                };
                break;
            // The only objective in this table that grants two rewards, so code that claims
            // rewards must handle more than one item.
            case "OBJ_WIN_3_RANKED_MATCHES":
                result = new ObjectiveBase();
                result.ID = "OBJ_WIN_3_RANKED_MATCHES";
                result.TotalProgressCount = 3;
                result.displayTitle = string.Format(Localization.Get("OBJ_WIN_3_RANKED_MATCHES", true), 3);
                result.displayDescription = string.Format(Localization.Get("OBJ_WIN_3_RANKED_MATCHES_DESCRIPTION", true), 3);
                result.rewards = new List<RewardItem>
                {
                    new RewardCoins(600),
                    new RewardPinata(Pinata.PinataType2.Visuals)
                };
                break;

            //Zone: Win {x} fights in a row
            case "OBJ_WIN_3_FIGHTS_IN_A_ROW2":
                result = new ObjectiveBase();
                result.ID = "OBJ_WIN_3_FIGHTS_IN_A_ROW2";
                result.TotalProgressCount = 2;
                result.displayTitle = string.Format(Localization.Get("OBJ_WIN_3_FIGHTS_IN_A_ROW", true), 2);
                result.displayDescription = string.Format(Localization.Get("OBJ_WIN_3_FIGHTS_IN_A_ROW_DESCRIPTION", true), 2);
                result.rewards = new List<RewardItem>
                {
                    new RewardPinata(Pinata.PinataType2.Taunts)
                };
                break;
            case "OBJ_WIN_3_FIGHTS_IN_A_ROW":
                result = new ObjectiveBase();
                result.ID = "OBJ_WIN_3_FIGHTS_IN_A_ROW";
                result.TotalProgressCount = 3;
                result.displayTitle = string.Format(Localization.Get("OBJ_WIN_3_FIGHTS_IN_A_ROW", true), 3);
                result.displayDescription = string.Format(Localization.Get("OBJ_WIN_3_FIGHTS_IN_A_ROW_DESCRIPTION", true), 3);
                result.rewards = new List<RewardItem>
                {
                    new RewardPinata(Pinata.PinataType2.Visuals)
                };
                break;

            // Hero-specific ids are a prefix followed by the hero's CharacterId, as Init builds
            // them. The X2 and X3 prefixes are tested before the bare OBJ_WIN_FIGHT_WITH_X because
            // every X2 or X3 id also starts with the bare prefix. Testing the bare prefix first
            // would turn "OBJ_WIN_FIGHT_WITH_X2" + "Foo" into the hero id "2Foo".
            default:
                string prefix1 = "OBJ_WIN_FIGHT_WITH_X2";
                string prefix2 = "OBJ_WIN_FIGHT_WITH_X3";
                if (id.StartsWith(prefix1))
                {
                    //"OBJ_WIN_FIGHT_WITH_X2"
                    HeroInfo hero = HeroInfo.GetHeroInfoByStringID(id.Substring(prefix1.Length));
                    result = new ObjectiveBase();
                    result.ID = id;
                    result.TotalProgressCount = 2;
                    result.displayTitle = string.Format(Localization.Get("OBJ_WIN_FIGHT_WITH_X", true), Localization.Get(hero.displayName, true));
                    // The description takes two arguments: the win count and the localized hero
                    // name.
                    result.displayDescription = string.Format(Localization.Get("OBJ_WIN_X_FIGHTS_WITH_Y_DESCRIPTION", true), 2, Localization.Get(hero.displayName, true));
                    result.rewards = new List<RewardItem>
                    {
                        new RewardCoins(300)
                    };
                    break;
                }
                else if (id.StartsWith(prefix2))
                {
                    //"OBJ_WIN_FIGHT_WITH_X3"
                    HeroInfo hero = HeroInfo.GetHeroInfoByStringID(id.Substring(prefix2.Length));
                    result = new ObjectiveBase();
                    result.ID = id;
                    result.TotalProgressCount = 3;
                    result.displayTitle = string.Format(Localization.Get("OBJ_WIN_FIGHT_WITH_X", true), Localization.Get(hero.displayName, true));
                    result.displayDescription = string.Format(Localization.Get("OBJ_WIN_X_FIGHTS_WITH_Y_DESCRIPTION", true), 3, Localization.Get(hero.displayName, true));
                    result.rewards = new List<RewardItem>
                    {
                        new RewardCoins(150)
                    };

                    break;
                }
                // Reuses prefix1 for the bare prefix. This is reached only when neither suffixed
                // prefix matched.
                prefix1 = "OBJ_WIN_FIGHT_WITH_X";
                if (id.StartsWith(prefix1))
                {
                    //"OBJ_WIN_FIGHT_WITH_X"
                    HeroInfo hero = HeroInfo.GetHeroInfoByStringID(id.Substring(prefix1.Length));
                    result = new ObjectiveBase();
                    result.ID = id;
                    result.TotalProgressCount = 1;
                    result.displayTitle = string.Format(Localization.Get("OBJ_WIN_FIGHT_WITH_X", true), Localization.Get(hero.displayName, true));
                    result.displayDescription = string.Format(Localization.Get("OBJ_WIN_FIGHT_WITH_X_DESCRIPTION", true), Localization.Get(hero.displayName, true));
                    result.rewards = new List<RewardItem>
                    {
                        new RewardCoins(150)
                    };

                    break;
                }
                // Nothing matched, so null is returned; callers treat it as an unknown id and
                // either log it or skip it.
                return null;
        }

        return result;
    }

    /// <summary>
    /// Fills all three tier slots with empty lists so Init can Add to any tier without null checks.
    /// The array passed in needs a length of at least 3.
    /// </summary>
    private static void InitCategory(List<string>[] category)
    {
        for (int i = 0; i < 3; i++)
        {
            category[i] = new List<string>(5);
        }
    }

    /// <summary>
    /// Builds the category pools once. It reads the store configuration, hero unlock state and the
    /// main player's progress through singletons, so those must be ready at the first call.
    /// </summary>
    public static void Init()
    {
        if (_initialized)
            return;
        _initialized = true;
        _winFightWithCharacterX = new List<string>[3];
        InitCategory(_winFightWithCharacterX);
        _participateInOnlineMatch = new List<string>[3];
        InitCategory(_participateInOnlineMatch);
        _openPinatas = new List<string>[3];
        InitCategory(_openPinatas);
        _win3fightsInARow = new List<string>[3];
        InitCategory(_win3fightsInARow);
        _winMatch = new List<string>[3];
        InitCategory(_winMatch);

        // Created here rather than at declaration, so dailyObjectives stays null until Init has
        // run.
        dailyObjectives = new List<ObjectiveBase>(10);

        //Init fight with X
        var storeManager = Singleton<StoreManager>.Instance;
        var playerInfo = Singleton<MenuSelections>.Instance.MainPlayerProgress;
        // Hero objectives come only from store characters that aren't placeholders, aren't hidden
        // in the store and are unlocked for the main player.
        foreach (HeroInfo hero in EntryPoint.GLOBAL_CONFIG.store.characters)
        {
            if (hero.placeholder || hero.HiddenInStore)
                continue;


            if (!storeManager.IsItemUnlocked(playerInfo, hero))
                continue;

            // Each eligible hero adds two ids to tier 0 (one win and two wins) and one id to tier
            // 1 (three wins), and tier 2 of this category stays empty. With 4 eligible heroes,
            // tier 0 holds 8 ids and tier 1 holds 4.
            _winFightWithCharacterX[0].Add("OBJ_WIN_FIGHT_WITH_X" + hero.CharacterId);
            _winFightWithCharacterX[0].Add("OBJ_WIN_FIGHT_WITH_X2" + hero.CharacterId);
            _winFightWithCharacterX[1].Add("OBJ_WIN_FIGHT_WITH_X3" + hero.CharacterId);
        }

        // Init 5 matches objectives, 3 matches for easy difficulty
        int unlockedModesCount;
        // Only the returned flag is used, and it gates every ranked objective below.
        bool rankedUnlocked = storeManager.IsRankedModeUnlocked(out unlockedModesCount);

        // The friendly-match ids fill tiers 0 and 1 whatever the ranked state, so this category's
        // tier 2 is empty unless ranked mode is unlocked.
        _participateInOnlineMatch[0].Add("OBJ_PLAY_5_FRIENDLY_MATCHES3");
        _participateInOnlineMatch[1].Add("OBJ_PLAY_5_FRIENDLY_MATCHES");
        // Init ranked, only when ranked mode is unlocked
        if (rankedUnlocked)
        {
            // Play 1 ranked match for easy difficulty and 3 ranked matches for normal/hard
            _participateInOnlineMatch[0].Add("OBJ_PLAY_3_RANKED_MATCHES1");
            _participateInOnlineMatch[1].Add("OBJ_PLAY_3_RANKED_MATCHES");
            _participateInOnlineMatch[2].Add("OBJ_PLAY_3_RANKED_MATCHES5");
        }

        //Init pinata
        _openPinatas[0].Add("OBJ_OPEN_PINATA");

        //Init 1 and X matches
        _winMatch[0].Add("OBJ_WIN_ONE_MATCH");
        _winMatch[1].Add("OBJ_WIN_X_MATCHES3");
        _winMatch[2].Add("OBJ_WIN_X_MATCHES5");

        // Win 1 friendly match / win with stocks
        _winMatch[0].Add("OBJ_WIN_ONE_FRIENDLY_MATCH");
        _winMatch[1].Add("OBJ_WIN_1_WITH_X_STOCKS2");
        _winMatch[2].Add("OBJ_WIN_1_WITH_X_STOCKS3");

        // The ranked win objectives join tiers 1 and 2 of the win-match category only when ranked
        // mode is unlocked.
        if (rankedUnlocked)
        {
            _winMatch[1].Add("OBJ_WIN_1_RANKED_MATCH");
            _winMatch[2].Add("OBJ_WIN_3_RANKED_MATCHES");
        }

        //Init 3 fights in a row
        _win3fightsInARow[1].Add("OBJ_WIN_3_FIGHTS_IN_A_ROW2");
        // Tier 0 of this category stays empty. The two-in-a-row id goes to tier 1 and the plain id
        // goes to tier 2.
        _win3fightsInARow[2].Add("OBJ_WIN_3_FIGHTS_IN_A_ROW");
    }
    /// <summary>
    /// Rebuilds dailyObjectives from the ids stored in the main player's progress and leaves the
    /// stored list unchanged. Each object's index is its position in the stored list, so a skipped
    /// unknown id leaves a gap. For example, stored [A, unknown, B] gives B index 2 while B sits at
    /// position 1 of dailyObjectives.
    /// </summary>
    public static void RefreshDailyObjectives()
    {
        // Before Init, dailyObjectives is null, so there is nothing to rebuild into.
        if (!_initialized)
            return;

        dailyObjectives.Clear();

        var currentObjectives = Singleton<MenuSelections>.Instance.MainPlayerProgress.Daily.Objectives;
        for (int i = 0, objectivesCount = currentObjectives.Count; i < objectivesCount; i++)
        {
            var objective = currentObjectives[i];
            var objectiveData = CreateObjectiveById(objective.id);
            if (objectiveData != null)
            {
                objectiveData.index = i;
                dailyObjectives.Add(objectiveData);
            }
            else
            {
                // Unknown ids are logged and skipped, and the rest of the list is still rebuilt.
                Debug.LogError($"Daily objective {objective.id} not found!");
            }
        }
    }
    /// <summary>
    /// Replaces dailyObjectives with a new set and returns the matching ObjectiveData list for the
    /// caller to store; it does not write player progress itself. It needs Init first, because it
    /// clears dailyObjectives directly. Each ObjectiveBase.index equals the position of its
    /// ObjectiveData in the returned list.
    /// </summary>
    public static List<ObjectiveData> GenerateNewDailyObjectives()
    {
        dailyObjectives.Clear();

        ObjectiveBase objectiveBase;
        var currentObjectives = Singleton<MenuSelections>.Instance.MainPlayerProgress.Daily.Objectives;
        var newObjectives = new List<ObjectiveData>(currentObjectives.Count + 4);
        //Keep Completed objectives
        for (int i = 0, objectivesCount = currentObjectives.Count; i < objectivesCount; i++)
        {
            var objective = currentObjectives[i];
            // Only entries that are completed but unclaimed are kept, and they keep their original
            // ObjectiveData object with its flags. Claimed or unfinished entries are dropped.
            if (objective.completed && !objective.claimed)
            {
                objectiveBase = CreateObjectiveById(objective.id);
                if (objectiveBase != null)
                {
                    // The index uses the new list's count rather than i, because dropped entries
                    // close up the list. For example, stored [claimed, completed-unclaimed] gives
                    // the kept entry index 0.
                    objectiveBase.index = newObjectives.Count;
                    dailyObjectives.Add(objectiveBase);
                    newObjectives.Add(objective);
                }
            }
        }

        //Add complete-3-objectives objective
        objectiveBase = CreateObjectiveById("OBJ_COMPLETE_3_OBJECTIVES_GET_X");
        if (objectiveBase != null)
        {
            objectiveBase.index = newObjectives.Count;
            dailyObjectives.Add(objectiveBase);
            // The new ObjectiveData gets only its id; its other fields keep the values the type
            // starts with.
            newObjectives.Add(new ObjectiveData() { id = "OBJ_COMPLETE_3_OBJECTIVES_GET_X" });
        }

        //Select 3 random objectives
        var allObjectives = GetAllObjectivesTypes();
        // Holds indices into allObjectives of the categories whose current tier list is non-empty.
        // It is rebuilt for every tier because each removal shifts the indices.
        var objectivesPool = new List<int>(5);
        // Tiers are filled from 2 down to 0, and each chosen category is removed, so the three
        // picks come from three different categories. The open-pinata category has only tier 0 and
        // so is never removed earlier, which means tier 0 always finds a category after Init.
        for (int i = 2; i >= 0; i--)
        {
            objectivesPool.Clear();

            for (int j = 0, poolsCount = allObjectives.Count; j < poolsCount; j++)
            {
                var objectivesPool1 = allObjectives[j];
                if (objectivesPool1[i].Count > 0)
                {
                    objectivesPool.Add(j);
                }
            }

            if (objectivesPool.Count > 0)
            {
                // Random.Range with int arguments excludes its upper bound, so the roll is a valid
                // position in the candidate list. For example, with candidates [1, 3, 4] a roll of
                // 2 picks category 4.
                int rnd = objectivesPool[UnityEngine.Random.Range(0, objectivesPool.Count)];
                var objective = allObjectives[rnd];
                // Removal is by reference from the copied list, which takes this category out of
                // the remaining lower tiers.
                allObjectives.Remove(objective);

                List<string> objectiveList = objective[i];
                // Picks uniformly within the chosen tier list. A list with more ids, such as hero
                // objectives when many heroes are unlocked, doesn't raise its category's odds of
                // being chosen; it only widens which id comes out.
                string objectiveId = objectiveList[UnityEngine.Random.Range(0, objectiveList.Count)];
                objectiveBase = CreateObjectiveById(objectiveId);
                objectiveBase.index = newObjectives.Count;
                dailyObjectives.Add(objectiveBase);
                newObjectives.Add(new ObjectiveData() { id = objectiveId });
            }
            else
            {
                // The tier is logged and skipped, which leaves fewer than three random objectives.
                Debug.LogError($"Didn't find any category with objectives for difficulty {i}");
            }
        }

        return newObjectives;
    }
}
/// <summary>
/// Coin reward: count holds the coin amount, which AddToInventory adds locally through
/// StoreManager.
/// </summary>
public class RewardCoins : RewardItem
{
    public RewardCoins(int coinsCount)
    {
        this.count = coinsCount;
    }

    public override void AddToInventory()
    {
        Singleton<StoreManager>.Instance.AddCoinsLocal(this.count);
    }

    public override string DisplayName()
    {
        // Puts a "{C}" marker before the amount; for example, 200 gives "{C}200".
        return "{C}" + this.count;
    }

    /// <summary>
    /// This is not an override, since RewardItem has no DisplayUnlockUI, so callers need the
    /// concrete type. It shows the amount as floating text at the given UI position.
    /// </summary>
    public void DisplayUnlockUI(Vector3 uiToFloatToPosition)
    {
        GameModeHandler.ActiveMenuController.uiFloatingTexts.ShowCoinsRelativeToUI(this.count, uiToFloatToPosition);
    }
}
/// <summary>
/// Same pattern as RewardCoins but for gems, with a "{G}" marker in the display name.
/// </summary>
public class RewardGems : RewardItem
{
    public RewardGems(int gemsCount)
    {
        this.count = gemsCount;
    }

    public override void AddToInventory()
    {
        Singleton<StoreManager>.Instance.AddGemsLocal(this.count);
    }

    public override string DisplayName()
    {
        return "{G}" + this.count;
    }

    public void DisplayUnlockUI(Vector3 uiToFloatToPosition)
    {
        GameModeHandler.ActiveMenuController.uiFloatingTexts.ShowGemsRelativeToUI(this.count, uiToFloatToPosition);
    }
}
/// <summary>
/// Base reward type. count defaults to 1, AddToInventory does nothing, and DisplayName falls back
/// to the bare count, so subclasses override these to grant and label anything.
/// </summary>
public class RewardItem
{
    public int count = 1;

    virtual public string DisplayName()
    {
        return count.ToString();
    }

    virtual public void AddToInventory()
    {

    }
}
/// <summary>
/// Reward for a character's mastery title, which is looked up by the string form of the character
/// id.
/// </summary>
public class RewardMasteryTitle : RewardItem
{
    MasteryTitleBase masteryTitle;

    public RewardMasteryTitle(CharacterID characterID)
    {
        // The title is resolved once here, and DisplayName and DisplayUnlockUI both use the stored
        // reference.
        MasteryTitlesList.mastryTitles.TryGetValue(characterID.ToString(), out masteryTitle);

        this.count = 1;
    }

    /// <summary>
    /// Returns at once, so claiming this reward through AddToInventory adds nothing to the store.
    /// </summary>
    public override void AddToInventory()
    {
        return;
    }

    public override string DisplayName()
    {
        return Localization.Get(masteryTitle.DisplayName, true);
    }

    public void DisplayUnlockUI()
    {
        GameModeHandler.ActiveMenuController.ShowMasteryTitleUnlockDialog(masteryTitle, null);
    }
}
public class RewardPinata : RewardItem
{
    /// <summary>
    /// The default Taunts is replaced by the argument of the class's single constructor.
    /// </summary>
    public Pinata.PinataType2 pinataType = Pinata.PinataType2.Taunts;
    public RewardPinata(Pinata.PinataType2 _pinataType)
    {
        this.pinataType = _pinataType;
    }

    public override void AddToInventory()
    {
        Singleton<StoreManager>.Instance.AddPinata(pinataType);
    }

    public override string DisplayName()
    {
        return Pinata.DisplayName(pinataType);
    }

    /// <summary>
    /// Passes the optional callback to the unlock dialog so callers can carry on after the popup
    /// closes.
    /// </summary>
    public void DisplayUnlockUI(System.Action onClaimedPopupClosed = null)
    {
        GameModeHandler.ActiveMenuController.ShowItemUnlockedDialog(pinataType, onClaimedPopupClosed);
    }
}
/// <summary>
/// Reward that unlocks one store item by its storeID and shows the item's localized name.
/// </summary>
public class RewardStoreItem : RewardItem
{
    public StoreItem storeItem;

    public RewardStoreItem(StoreItem _storeItem)
    {
        this.storeItem = _storeItem;
    }

    public override void AddToInventory()
    {
        Singleton<StoreManager>.Instance.UnlockItemLocal(storeItem.storeID);
    }

    public override string DisplayName()
    {
        return Localization.Get(storeItem.displayName, true);
    }

    public void DisplayUnlockUI()
    {
        GameModeHandler.ActiveMenuController.ShowItemUnlockedDialog(storeItem);
    }
}

/// <summary>
/// RequireComponent makes Unity add a UnitTestRunner to any GameObject that carries this component
/// or a subclass of it.
/// </summary>
[RequireComponent(typeof(UnitTestRunner))]
public class UnitTestBase : MonoBehaviour
{
    /// <summary>
    /// Empty hook for subclasses to fill with test steps.
    /// </summary>
    virtual public void Execute()
    {

    }
    /// <summary>
    /// Destroys the whole GameObject on load, runner included, and Unity carries out the Destroy at
    /// the end of the frame. A subclass keeps the object alive only by overriding Awake.
    /// </summary>
    virtual public void Awake()
    {
        GameObject.Destroy(this.gameObject);
    }
}

/// <summary>
/// Empty component; in this code its only role is to be required by UnitTestBase.
/// </summary>
public class UnitTestRunner : MonoBehaviour
{
}
