/*
 * Builds and holds the static registry of achievements, keyed by ID. Init must run once before
 * GetAchievement or GetAllAchievements are used, because the dictionary stays null until then.
 * Init first registers mastery titles and arcade tower bonuses for each character in the store
 * config. It then adds the fixed achievements, which share a few reward lists. Last, it completes,
 * without a notification, any achievement whose saved progress for the main player already meets
 * its total. The Add helpers fill AchievementBase or MasteryLevelUpAchievement objects and insert
 * them with Dictionary.Add, so a repeated ID throws.
 */
using UnityEngine;
using System.Collections.Generic;

public class AchievementsList
{
    #region Definitions

    /// <summary>
    /// Null until Init runs; Init replaces it with a new dictionary, so a second Init discards the
    /// earlier entries and rebuilds them as new objects.
    /// </summary>
    private static Dictionary<string, AchievementBase> achievements = null;
    
    public const int MATCHES_AGAINST_AI_L0 = 10;
    public const int MATCHES_AGAINST_AI_L1 = 25;
    public const int MATCHES_COUCH_L0 = 15;
    public const int MATCHES_COUCH_L1 = 50;
    public const int MATCHES_COUCH_L2 = 100;
    public const int MATCHES_1vs1_L0 = 100;
    public const int MATCHES_1vs1_L1 = 200;
    public const int MATCHES_RANKED = 75;
    public const int MATCHES_WATCH_TV = 100;

    /// <summary>
    /// Mastery levels serve twice: as targets for the ACH_MASTERY_L*_BRAWLERS chain and as bases
    /// for the per-character mastery titles, e.g. L2 + 6 = 14.
    /// </summary>
    public const int MASTER_CHARACTER_L0 = 2;
    public const int MASTER_CHARACTER_L1 = 4;
    public const int MASTER_CHARACTER_L2 = 8;

    /// <summary>
    /// Win counts the ACH_1V1_L*_LESS_10_PERCENT chain needs: 1, 10, 25 and 50.
    /// </summary>
    public const int WIN_10_PERCENT_L0 = 1;
    public const int WIN_10_PERCENT_L1 = 10;
    public const int WIN_10_PERCENT_L2 = 25;
    public const int WIN_10_PERCENT_L3 = 50;

    #endregion

    #region Methods
    
    /// <summary>
    /// Returns the live dictionary held in the static field, so adding or removing entries through
    /// it changes the registry itself; null before Init.
    /// </summary>
    public static Dictionary<string, AchievementBase> GetAllAchievements()
    {
        return achievements;
    }

    /// <summary>
    /// Returns null for an unknown ID instead of throwing; ShouldBeDisplayedOnMenus relies on this
    /// to skip the predecessor check when the predecessor ID is not registered. Init must have run,
    /// and ID must not be null, since TryGetValue rejects null keys.
    /// </summary>
    public static AchievementBase GetAchievement(string ID)
    {
        AchievementBase achievement = null;
        achievements.TryGetValue(ID, out achievement);
        return achievement;
    }

    public static void Init()
    {
        // A fresh dictionary on each call, so any duplicate-ID exception can only come from
        // entries added within this run.
        achievements = new Dictionary<string, AchievementBase>();
        StoreItem storeItem;
        List<RewardItem> rewards;

        // MASTERY PROGRESS for all characters
        foreach (HeroInfo character in EntryPoint.GLOBAL_CONFIG.store.characters)
        {
            // STORE ITEM UNLOCKS for first mastery level
            storeItem = Singleton<StoreManager>.Instance.GetItem(character.masteryStageUnlockStoreID);

            // Per character, mastery titles can be registered at levels 2, 3, 4, 5, 10, 14 and 15,
            // some only when configured. The ID is the character ID name plus the level, so two
            // titles for one character at the same level would collide in the dictionary.
            AddMasteryTitle(character.characterID, MASTER_CHARACTER_L0, new RewardPinata(Pinata.PinataType2.Taunts));
            // CharacterID.RANDOM marks a missing variant: level 3 then falls back to a visuals
            // pinata and level 5 to an effects pinata, while level 4 is simply not registered.
            if (character.masteryCharacterVariantUnlockV1 != CharacterID.RANDOM)
                AddMasteryTitle(character.characterID, MASTER_CHARACTER_L0 + 1, new RewardStoreItem(HeroInfo.GetHeroInfoByID(character.masteryCharacterVariantUnlockV1)));
            else // use random for arcade unlocks
                AddMasteryTitle(character.characterID, MASTER_CHARACTER_L0 + 1, new RewardPinata(Pinata.PinataType2.Visuals));
            
            if (character.masteryCharacterVariantUnlockV2 != CharacterID.RANDOM)
                AddMasteryTitle(character.characterID, MASTER_CHARACTER_L1, new RewardStoreItem(HeroInfo.GetHeroInfoByID(character.masteryCharacterVariantUnlockV2)));

            if (character.masteryCharacterVariantUnlockV3 != CharacterID.RANDOM)
                AddMasteryTitle(character.characterID, MASTER_CHARACTER_L1 + 1, new RewardStoreItem(HeroInfo.GetHeroInfoByID(character.masteryCharacterVariantUnlockV3)));
            else // use random for arcade unlocks
                AddMasteryTitle(character.characterID, MASTER_CHARACTER_L1 + 1, new RewardPinata(Pinata.PinataType2.Effects));

            // The silver and gold color variations are rewarded at levels 10 and 15 only when they
            // evaluate to true.
            if (character.colorVariationMasterySilver)
                AddMasteryTitle(character.characterID, MASTER_CHARACTER_L2 + 2, new RewardStoreItem(character.colorVariationMasterySilver));

            // Display a text for max mastery title, since theres otherwise no hint on the store
            AddMasteryTitle(character.characterID, MASTER_CHARACTER_L2 + 6, new RewardMasteryTitle(character.characterID));

            if (character.colorVariationMasteryGold)
                AddMasteryTitle(character.characterID, MASTER_CHARACTER_L2 + 7, new RewardStoreItem(character.colorVariationMasteryGold));

            // ARCADE MODE BONUS
            rewards = new List<RewardItem>
            {
                new RewardCoins(300),
                new RewardPinata(Pinata.PinataType2.Visuals),
            };
            // Each tower gets a newly built list per character, so these bonus rewards are not
            // shared with any other achievement.
            AddArcadeModeBonus(character, ArcadeModeManager.Tower.EASY, rewards);

            rewards = new List<RewardItem>
            {
                new RewardCoins(500),
                new RewardPinata(Pinata.PinataType2.Visuals),
            };
            AddArcadeModeBonus(character, ArcadeModeManager.Tower.MEDIUM, rewards);

            rewards = new List<RewardItem>
            {
                new RewardCoins(900),
                new RewardPinata(Pinata.PinataType2.Visuals),
            };
            AddArcadeModeBonus(character, ArcadeModeManager.Tower.HARD, rewards);

        }

        // REWARDS
        List<RewardItem> rewards0 = new List<RewardItem>() { new RewardCoins(300) };
        // These lists are shared by reference: several achievements hold the same instance, so
        // changing the contents of one list changes the rewards of all of them.
        List<RewardItem> rewards1 = new List<RewardItem>() { new RewardCoins(550) };
        List<RewardItem> rewards2 = new List<RewardItem>() { new RewardCoins(950) };
        List<RewardItem> rewards3 = new List<RewardItem>() { new RewardCoins(1300) };
        List<RewardItem> rewardsExclusive = new List<RewardItem>() { new RewardCoins(3500) };


        // TUTORIAL
        AddAchievement("ACH_COMPLETE_BASIC_TUTORIAL", "ACH_COMPLETE_BASIC_TUTORIAL", "ACH_COMPLETE_BASIC_TUTORIAL_DESCRIPTION", 20, new List<RewardItem>() { new RewardCoins(50) });
        // Targets here are literals: the basic tutorial needs progress 20 and the advanced one 10.
        AddAchievement("ACH_COMPLETE_ADVANCED_TUTORIAL", "ACH_COMPLETE_ADVANCED_TUTORIAL", "ACH_COMPLETE_ADVANCED_TUTORIAL_DESCRIPTION", 10, new List<RewardItem>() { new RewardCoins(150) });

        // ARCADE MODE - Flawless CHALLENGE
        AddArcadeFlawlessAchievement(ArcadeModeManager.Tower.EASY, rewards1);
        AddArcadeFlawlessAchievement(ArcadeModeManager.Tower.MEDIUM, rewards2);
        AddArcadeFlawlessAchievement(ArcadeModeManager.Tower.HARD, rewards3);

        // ON PLAYERS
        AddAchievement("ACH_WIN_X_AGAINST_AI_L0", "ACH_WIN_L0_AGAINST_AI", "ACH_WIN_L0_AGAINST_AI_DESCRIPTION", 10, rewards0);
        // The last argument names a predecessor; ShouldBeDisplayedOnMenus hides this level until
        // that one is completed, so each chain shows one new level at a time.
        AddAchievement("ACH_WIN_X_AGAINST_AI_L1", "ACH_WIN_L1_AGAINST_AI", "ACH_WIN_L1_AGAINST_AI_DESCRIPTION", 25, rewards1, "ACH_WIN_X_AGAINST_AI_L0");
        
        AddAchievement("ACH_PLAY_X_COUCH_MATCHES_L0", "ACH_PLAY_L0_COUCH_MATCHES", "ACH_PLAY_L0_COUCH_MATCHES_DESCRIPTION", MATCHES_COUCH_L0, rewards0);
        AddAchievement("ACH_PLAY_X_COUCH_MATCHES_L1", "ACH_PLAY_L1_COUCH_MATCHES", "ACH_PLAY_L1_COUCH_MATCHES_DESCRIPTION", MATCHES_COUCH_L1, rewards1, "ACH_PLAY_X_COUCH_MATCHES_L0");
        AddAchievement("ACH_PLAY_X_COUCH_MATCHES_L2", "ACH_PLAY_L2_COUCH_MATCHES", "ACH_PLAY_L2_COUCH_MATCHES_DESCRIPTION", MATCHES_COUCH_L2, rewards2, "ACH_PLAY_X_COUCH_MATCHES_L1");
        
        AddAchievement("ACH_WIN_X_1VS1_MATCHES_L0", "ACH_WIN_L0_1VS1_MATCHES", "ACH_WIN_L0_1VS1_MATCHES_DESCRIPTION", MATCHES_1vs1_L0, rewards1);
        AddAchievement("ACH_WIN_X_1VS1_MATCHES_L1", "ACH_WIN_L1_1VS1_MATCHES", "ACH_WIN_L1_1VS1_MATCHES_DESCRIPTION", MATCHES_1vs1_L1, rewards2, "ACH_WIN_X_1VS1_MATCHES_L0");

        // With this debug flag set, the ranked achievement is not registered at all, and
        // GetAchievement returns null for its ID.
        if (!GameplayController.DEBUG.hideOnlineFeatures)
            AddAchievement("ACH_PLAY_X_RANKED_MATCHES", "ACH_PLAY_X_RANKED_MATCHES", "ACH_PLAY_X_RANKED_MATCHES_DESCRIPTION", MATCHES_RANKED, rewards2);

        // ---
        AddAchievement("ACH_UNLOCK_VARIANT", "ACH_UNLOCK_VARIANT", "ACH_UNLOCK_VARIANT_DESCRIPTION", 1, rewards1);
        // Counts unlockable characters from StoreManager.STORE, skipping those unlocked by
        // default, placeholders, exclusives and the wrestler and drifter IDs. E.g. 12 characters
        // with 4 defaults and 1 exclusive give 7, the target for ACH_ALL_CHARACTER_VARIANTS.
        int cVariants = 0; // number of unlockable character that are not exclusive
        for (int i = 0; i < StoreManager.STORE.characters.Length; i++)
        {
            HeroInfo character = StoreManager.STORE.characters[i];
            if (!character.unlockedByDefault && !character.placeholder && !character.exclusiveItem && character.characterID != CharacterID.wrestler && character.characterID != CharacterID.drifter)
                cVariants++;
        }
        AddAchievement("ACH_ALL_CHARACTER_VARIANTS", "ACH_ALL_CHARACTER_VARIANTS", "ACH_ALL_CHARACTER_VARIANTS_DESCRIPTION", cVariants, rewards3, "ACH_UNLOCK_VARIANT");

        // ---
        int cColorVariants = 0; // number of unlockable color variants that are not exclusive
        // Counts over the global store config instead. Placeholder and exclusive characters are
        // skipped whole, and colors that are default, placeholder or exclusive are left out; e.g.
        // a character with 5 colors, 2 of them default, adds 3.
        for (int i = 0; i < EntryPoint.GLOBAL_CONFIG.store.characters.Length; i++)
        {
            HeroInfo character = EntryPoint.GLOBAL_CONFIG.store.characters[i];
            if (character.placeholder || character.exclusiveItem)
                continue;
            for (int j = 0; j < character.colorVariations.Length; j++)
            {
                CharacterColorInfo cc = character.colorVariations[j];
                if (!cc.unlockedByDefault && !cc.placeholder && !cc.exclusiveItem)
                    cColorVariants++;
            }
        }
        // If either count comes out zero, the final loop completes that achievement at once, since
        // any saved progress of 0 or more meets a target of 0.
        AddAchievement("ACH_ALL_COLORS", "ACH_ALL_COLORS", "ACH_ALL_COLORS_DESCRIPTION", cColorVariants, rewardsExclusive);

        // ---
        AddAchievement("ACH_MASTERY_L0_BRAWLERS", "ACH_MASTERY_L0_BRAWLERS", "ACH_MASTERY_L0_BRAWLERS_DESCRIPTION", MASTER_CHARACTER_L0, rewards2);
        AddAchievement("ACH_MASTERY_L1_BRAWLERS", "ACH_MASTERY_L1_BRAWLERS", "ACH_MASTERY_L1_BRAWLERS_DESCRIPTION", MASTER_CHARACTER_L1, rewards3, "ACH_MASTERY_L0_BRAWLERS");
        AddAchievement("ACH_MASTERY_L2_BRAWLERS", "ACH_MASTERY_L2_BRAWLERS", "ACH_MASTERY_L2_BRAWLERS_DESCRIPTION", MASTER_CHARACTER_L2, rewardsExclusive, "ACH_MASTERY_L1_BRAWLERS");

        // ---
        AddAchievement("ACH_1V1_L0_LESS_10_PERCENT", "ACH_1V1_L0_LESS_10_PERCENT", "ACH_1V1_L0_LESS_10_PERCENT_DESCRIPTION", WIN_10_PERCENT_L0, rewards0);
        AddAchievement("ACH_1V1_L1_LESS_10_PERCENT", "ACH_1V1_L1_LESS_10_PERCENT", "ACH_1V1_L1_LESS_10_PERCENT_DESCRIPTION", WIN_10_PERCENT_L1, rewards1, "ACH_1V1_L0_LESS_10_PERCENT");
        AddAchievement("ACH_1V1_L2_LESS_10_PERCENT", "ACH_1V1_L2_LESS_10_PERCENT", "ACH_1V1_L2_LESS_10_PERCENT_DESCRIPTION", WIN_10_PERCENT_L2, rewards2, "ACH_1V1_L1_LESS_10_PERCENT");
        AddAchievement("ACH_1V1_L3_LESS_10_PERCENT", "ACH_1V1_L3_LESS_10_PERCENT", "ACH_1V1_L3_LESS_10_PERCENT_DESCRIPTION", WIN_10_PERCENT_L3, rewards2, "ACH_1V1_L2_LESS_10_PERCENT");


        // NOT ON PLAYERS

        // ---
        AddAchievement("ACH_KO_DOUBLE", "ACH_KO_DOUBLE", "ACH_KO_DOUBLE_DESCRIPTION", 2, rewards1); // ko with a double kick
        AddAchievement("ACH_KO_TRIPLE", "ACH_KO_TRIPLE", "ACH_KO_TRIPLE_DESCRIPTION", 3, rewards2); // ko with a triple kick

        AddAchievement("ACH_DRIFTER_REFLECT", "ACH_DRIFTER_REFLECT", "ACH_DRIFTER_REFLECT_DESCRIPTION", 2, rewards1); // reflect projectile with drifter and K.O with the same rpojectile

        // ---
        AddAchievement("ACH_OLAF_BRIDGE", "ACH_OLAF_BRIDGE", "ACH_OLAF_BRIDGE_DESCRIPTION", 8, rewards0); // time being on his bridge

        // ---
        AddAchievement("ACH_CHIEF_DBZ", "ACH_CHIEF_DBZ", "ACH_CHIEF_DBZ_DESCRIPTION", 1, rewards1); // KO with CHIEF DBZ

        // ---
        AddAchievement("ACH_STEAL_GRABBED_PACO", "ACH_STEAL_GRABBED_PACO", "ACH_STEAL_GRABBED_PACO_DESCRIPTION", 1, rewards0); // grabs paco by his tongue and then KO with his weapon//accessory

        // --- TONGUE_TIED
        AddAchievement("ACH_TONGUE_TIED", "ACH_TONGUE_TIED", "ACH_TONGUE_TIED_DESCRIPTION", 10, rewards1);

        // ADDITIONAL ACHIEVEMENTS FROM THE FORUM
        AddAchievement("ACH_DRIFTER_DOWN_SLASH", "ACH_DRIFTER_DOWN_SLASH", "ACH_DRIFTER_DOWN_SLASH_DESCRIPTION", 1, rewards1); // K.O with Drifter weapon after using specialdown on that weapon while enemy is still touching it
        AddAchievement("ACH_SEPH_FWD_KICK", "ACH_SEPH_FWD_KICK", "ACH_SEPH_FWD_KICK_DESCRIPTION", 1, rewards1); //   K.O with Sephs weapon after  forward kick
        AddAchievement("ACH_APU_BREAK_CHAIN_GRAB", "ACH_APU_BREAK_CHAIN_GRAB", "ACH_APU_BREAK_CHAIN_GRAB_DESCRIPTION", 1, rewards1);  // Break (Apus) chain-grab with side taunt

        // Get existing progress from player
        foreach (KeyValuePair<string, AchievementBase> keyValuePair in achievements)
        {
            // The main player's platform data is read through the MenuSelections singleton, which
            // therefore must be reachable when Init runs. Progress counts as reached at or above
            // the target; e.g. a stored 15 against the couch L0 target of 15 completes it.
            if (keyValuePair.Value.GetCurrentProgressCount(Singleton<MenuSelections>.Instance.MainPlayerSetup.platformData) >= keyValuePair.Value.TotalProgressCount)
            {
                // Passing false for showNotification brings platform completion (Steam, when
                // initialized) in line with progress saved earlier, without a popup at startup.
                keyValuePair.Value.Complete(Singleton<MenuSelections>.Instance.MainPlayerSetup.platformData, false);
            }
        }
    }

    /// <summary>
    /// Builds a plain AchievementBase that is not hidden. Title and description are localization
    /// keys, resolved later by DisplayTitleName and DisplayDescription.
    /// </summary>
    protected static void AddAchievement(string ID, string title, string description, int totalProgressCount, List<RewardItem> rewards, string predecessorID = null)
    {
        AchievementBase ach = new AchievementBase();
        ach.ID = ID;
        ach.displayTitle = title;
        ach.displayDescription = description;
        ach.TotalProgressCount = totalProgressCount;
        ach.rewards = rewards;
        ach.predecessorID = predecessorID;

        achievements.Add(ach.ID, ach);
    }

    /// <summary>
    /// Mastery titles are hidden entries whose target equals the mastery level. No title or
    /// description keys are set here, and the rewards list holds only the one reward passed in.
    /// </summary>
    protected static void AddMasteryTitle(CharacterID charID, int masteryLevel, RewardItem reward)
    {
        MasteryLevelUpAchievement achievement = new MasteryLevelUpAchievement();
        achievement.characterID = charID;
        achievement.masteryLevelRequired = masteryLevel;
        achievement.rewards = new System.Collections.Generic.List<RewardItem> { reward };
        achievement.ID = charID.ToString() + masteryLevel;
        achievement.hidden = true;
        achievement.TotalProgressCount = masteryLevel;

        // After registration, when local progress is in use and this store-item reward is already
        // claimed, CheckIfMasteryRewardShouldBeUnlocked may add the item back to the inventory.
        achievements.Add(achievement.ID, achievement);

        // if i already have the mastery level, i need to get the corresponding reward (only for charUnlock at the moment)
        if(GameplayController.DEBUG.UseLocalPlayerProgress && reward is RewardStoreItem && achievement.GetClaimedRewards(Singleton<MenuSelections>.Instance.MainPlayerSetup.platformData))
            CheckIfMasteryRewardShouldBeUnlocked(charID, masteryLevel, reward as RewardStoreItem);
    }

    /// <summary>
    /// Adds the item only when the main player's character level is at least masteryLevel and the
    /// item is not unlocked yet; e.g. level 5 against masteryLevel 4 with a locked item grants it,
    /// and level 3 does nothing.
    /// </summary>
    private static void CheckIfMasteryRewardShouldBeUnlocked(CharacterID charID, int masteryLevel, RewardStoreItem rewardStoreItem)
    {
        // find the character and check if the id match
        PlayerProgressInfo progressInfo = Singleton<MenuSelections>.Instance.MainPlayerProgress;
        int level = Singleton<StoreManager>.Instance.GetCharacterLevel(progressInfo, charID.ToString());
        if (level >= masteryLevel && !Singleton<StoreManager>.Instance.IsItemUnlocked(progressInfo, rewardStoreItem.storeItem.storeID))
            rewardStoreItem.AddToInventory();        
    }

    /// <summary>
    /// Arcade bonuses are hidden, with IDs such as "ARCADE_EASY_" plus the character ID name.
    /// Unlike AddAchievement, title and description are text built here from localized strings, so
    /// Localization must be loaded before Init.
    /// </summary>
    protected static void AddArcadeModeBonus(HeroInfo hero, ArcadeModeManager.Tower difficulty, List<RewardItem> rewards)
    {
        AchievementBase arcadeModeAchievement = new AchievementBase();
        arcadeModeAchievement.ID = "ARCADE_" + difficulty + "_" + hero.characterID.ToString();
        arcadeModeAchievement.displayTitle = Localization.Get(hero.displayName, true) + " " + string.Format(Localization.Get("X_TOWER", true), ArcadeModeManager.TextTowerDifficulty(difficulty));
        arcadeModeAchievement.displayDescription = string.Format(Localization.Get("X_Y_ARCADE_TOWER_COMPLETE_TITLE", true), Localization.Get(hero.displayName, true), ArcadeModeManager.TextTowerDifficulty(difficulty));
        // The tower enum's integer value indexes MAX_OPPONENTS_PER_TOWER, so the enum order must
        // match the array order.
        arcadeModeAchievement.TotalProgressCount = ArcadeModeManager.MAX_OPPONENTS_PER_TOWER[(int)difficulty];
        arcadeModeAchievement.rewards = rewards;
        arcadeModeAchievement.hidden = true;
        achievements.Add(arcadeModeAchievement.ID, arcadeModeAchievement);
    }

    /// <summary>
    /// The switch has no default, so a tower other than EASY, MEDIUM or HARD leaves both keys null.
    /// A target of 1 means that reporting progress 1 clamps to 1, which is not below the total, so
    /// it completes at once.
    /// </summary>
    private static void AddArcadeFlawlessAchievement(ArcadeModeManager.Tower difficulty, List<RewardItem> rewardItems)
    {
        string title = null;
        string description = null;
        switch (difficulty)
        {
            case ArcadeModeManager.Tower.EASY:
                title = "ACH_EASY_ARCADE_FLAWLESS";
                description = "ACH_EASY_ARCADE_FLAWLESS_DESCRIPTION";
                break;
            case ArcadeModeManager.Tower.MEDIUM:
                title = "ACH_MEDIUM_ARCADE_FLAWLESS";
                description = "ACH_MEDIUM_ARCADE_FLAWLESS_DESCRIPTION";
                break;
            case ArcadeModeManager.Tower.HARD:
                title = "ACH_HARD_ARCADE_FLAWLESS";
                description = "ACH_HARD_ARCADE_FLAWLESS_DESCRIPTION";
                break;
        }

        AchievementBase ach = new AchievementBase();
        ach.ID = "ARCADE_FLAWLESS_" + difficulty; 
        ach.displayTitle = title;
        ach.displayDescription = description;
        ach.TotalProgressCount = 1;
        ach.rewards = rewardItems;

        achievements.Add(ach.ID, ach);
    }

    #endregion
}
