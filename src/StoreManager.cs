/*
 * Central store and progression service: Initialize indexes every StoreItem of a StoreAllItems
 * catalog by storeID into one dictionary, and nearly every lookup, unlock check and equip call
 * resolves ids through that dictionary. Player state (coins, gems, owned item ids, pinata counts,
 * per-character XP and equipped slots) lives in MenuSelections.MainPlayerProgress; the "Local"
 * mutators edit it directly and save it through MenuSelections, and most of them throw unless
 * local progression is enabled. Pinatas are bought with coins, then opened either locally or
 * through OnlineHelper, drawing one locked item weighted by rarity. End-of-match rewards are
 * computed per human player from Formulas and added as coins and character XP. Initialize must run
 * before lookups, and player progress must exist before most other calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// StoreManager act as the single access point for player data processing.
/// Any direct manipulation of STORE object should be done by this class alone.<p/>
/// Methods of this class act as helpers for External and Internal (MB) systems to give items coins, unlock them and equip them.
/// In addition, those same methods can be overridden to allow System-to-System interactions
/// </summary>
public class StoreManager : Singleton<StoreManager>
{
    /// <summary>
    /// UI tint per rarity; channel values are written on a 0-255 scale and divided by 255f to fit
    /// Unity's 0-1 Color range.
    /// </summary>
    public static Dictionary<ItemRarity, Color> RarityColor = new Dictionary<ItemRarity, Color>()
    {
        {ItemRarity.Common, Color.yellow },
        {ItemRarity.Rare, new Color(0, 191/255f, 255/255f) },
        {ItemRarity.Epic, new Color(195/255f, 52/255f, 171/255f) },
        {ItemRarity.Legendary, new Color(229/255f, 84/255f, 0/255f) },
    };
    /// <summary>
    /// Integer weight per rarity used by RandomItemByRarity when drawing from a pinata pool; the
    /// four values add up to 100. Every item's itemRarity must be a key here, or the dictionary
    /// lookup in RandomItemByRarity throws KeyNotFoundException.
    /// </summary>
    public static Dictionary<ItemRarity, int> RarityChance = new Dictionary<ItemRarity, int>()
    {
        {ItemRarity.Common, 63 },
        {ItemRarity.Rare, 30 },
        {ItemRarity.Epic, 05 },
        {ItemRarity.Legendary, 02  },
    };
    /// <summary>
    /// Display order for store screens, read by SortTwoByStoreOrder through IndexOf, so a hero's
    /// position in this list is its rank.
    /// </summary>
    public static List<CharacterID> CharacterOrderStore = new List<CharacterID>()
    {
        CharacterID.hawk_american_eagle,
        CharacterID.walrus_tiki,
        CharacterID.cat_druid,
        CharacterID.monkey_apunaut,
        CharacterID.hawk_robohawk,
        CharacterID.monkey_postapu,
        CharacterID.walrus_franky,
        CharacterID.cat_demon,
        CharacterID.hedgehog_rocker,
        CharacterID.walrus_undead,
        CharacterID.cat_insect,
        CharacterID.hedgehog_post_rat,
        CharacterID.monkey_pimp,
        CharacterID.frog_shark,
        CharacterID.hedgehog_sea_monster,
        CharacterID.hawk_plague,
        CharacterID.frog_mecha,
        CharacterID.frog_mexican,
        CharacterID.drifter,
        CharacterID.hedgehog,
        CharacterID.cat,
        CharacterID.frog,
        CharacterID.hawk,
        CharacterID.snake_lady,
        CharacterID.wrestler,
        CharacterID.monkey,
        CharacterID.walrus,
    };

    /// <summary>
    /// Order used by SortByUnlockOrder. Any CharacterID missing from this list (snake_lady, for
    /// example) gets IndexOf -1 and therefore sorts ahead of every listed hero.
    /// </summary>
    public static List<CharacterID> CharacterOrderUnlocks = new List<CharacterID>()
    {
        CharacterID.hawk,
        CharacterID.drifter,
        CharacterID.wrestler,
        CharacterID.monkey,
        CharacterID.walrus,
        CharacterID.frog,
        CharacterID.cat,
        CharacterID.hedgehog,
        CharacterID.hawk_robohawk,
        CharacterID.cat_druid,
        CharacterID.hedgehog_rocker,
        CharacterID.walrus_tiki,
        CharacterID.monkey_postapu,
        CharacterID.hawk_american_eagle,
        CharacterID.cat_demon,
        CharacterID.walrus_franky,
        CharacterID.monkey_apunaut,
        CharacterID.walrus_undead,
        CharacterID.cat_insect,
        CharacterID.frog_mecha,
        CharacterID.frog_mexican,
        CharacterID.frog_shark,
        CharacterID.hedgehog_post_rat,
        CharacterID.monkey_pimp,
        CharacterID.hedgehog_sea_monster,
        CharacterID.hawk_plague,
    };

    /// <summary>
    /// Catalog assigned by Initialize and read statically by the Get*Default methods, pool builders
    /// and hero scans; it stays null until Initialize runs.
    /// </summary>
    public static StoreAllItems STORE;

    /// <summary>
    /// Created during runtime by Initialize(...) and hold every possible item by StoreID
    /// </summary>
    private Dictionary<int, StoreItem> _allItems;

    /// <summary>
    /// Created lazily by AddTemporaryUnlock and emptied by ClearTempList; entries are deduplicated
    /// by Contains.
    /// </summary>
    private List<StoreItem> temporaryUnlocks;

	public const int MAX_DAYS_DAILY_REWARDS = 15;

    /// <summary>
    /// With REQUIRED_MASTERY, the ranked-mode gate in IsRankedModeUnlocked: that many heroes must
    /// each reach at least mastery level REQUIRED_MASTERY.
    /// </summary>
    public const int REQUIRED_HEROES_WITH_MASTERY_TO_UNLOCK_RANKED = 4;
    public const int REQUIRED_MASTERY = 3;

    /// <summary>
    /// Exposes the same dictionary instance built by Initialize (not a copy), so it is null before
    /// Initialize and callers can mutate the shared index.
    /// </summary>
    public Dictionary<int, StoreItem> AllItems
    {
        get
        {
            return _allItems;
        }
    }

    /// <summary>
    /// Sorts in place using CharacterOrderStore positions; List.Sort is not stable, so heroes with
    /// equal positions may end in any order.
    /// </summary>
    public static void SortByStoreOrder(List<HeroInfo> list)
    {
        list.Sort(SortTwoByStoreOrder);
    }

    /// <summary>
    /// Sorts in place using CharacterOrderUnlocks positions; heroes absent from that list all share
    /// index -1 and come first.
    /// </summary>
    public static void SortByUnlockOrder(List<HeroInfo> list)
    {
        list.Sort(SortTwoByUnlockOrder);
    }

    /// <summary>
    /// Comparison delegate for List.Sort: returns -1, 0 or 1 from the two heroes' indexes in
    /// CharacterOrderStore. Example: walrus_tiki (index 1) against cat_druid (index 2) gives -1, so
    /// walrus_tiki goes first.
    /// </summary>
    private static int SortTwoByStoreOrder(HeroInfo a, HeroInfo b)
    {
        int A = CharacterOrderStore.IndexOf(a.characterID);
        int B = CharacterOrderStore.IndexOf(b.characterID);

        if (A > B)
            return 1;
        if (A < B)
            return -1;
        return 0;
    }

    /// <summary>
    /// Same three-way comparison as SortTwoByStoreOrder but against CharacterOrderUnlocks. Example:
    /// hawk (0) against drifter (1) gives -1.
    /// </summary>
    private static int SortTwoByUnlockOrder(HeroInfo a, HeroInfo b)
    {
        int A = CharacterOrderUnlocks.IndexOf(a.characterID);
        int B = CharacterOrderUnlocks.IndexOf(b.characterID);

        if (A > B)
            return 1;
        if (A < B)
            return -1;
        return 0;
    }


    /// <summary>
    /// Unsubscribes the handler that Initialize attached; the Instance check skips this when
    /// MenuSelections is already gone, as can happen while scenes or the app shut down.
    /// </summary>
    protected override void OnDestroy()
    {
        if (Singleton<MenuSelections>.Instance)
            Singleton<MenuSelections>.Instance.OnMainPlayerDataChanged -= OnMainPlayerDataChanged;

        base.OnDestroy();
    }

    /// <summary>
    /// Looks up the main player's per-character record by id, returning null when the player has no
    /// entry yet. It always reads MainPlayerProgress, so the Get* equipped methods take the record
    /// from there and use their progress parameter only for the unlock check.
    /// </summary>
    private CharacterProgress GetCharacterProgress(string characterId)
    {
        CheckInitialized();

        CharacterProgress characterProgress;
        if (Singleton<MenuSelections>.Instance.MainPlayerProgress.characters.TryGetValue(characterId, out characterProgress))
            return characterProgress;
        return null;
    }

    /// <summary>
    /// Picks one base hero at random: a hero qualifies only if it is not a placeholder, not hidden,
    /// and CharacterVariationBase maps it to itself, which excludes variants such as cat_demon as
    /// well as ids the switch does not list. Random.Range with int arguments excludes the upper
    /// bound, so every index 0..Count-1 can be chosen; with no qualifying hero the indexer throws.
    /// </summary>
    public HeroInfo RandomMainCharacter()
    {
        List<HeroInfo> chars = new List<HeroInfo>();
        foreach (var c in STORE.characters)
            if (!c.placeholder && !c.HiddenInStore && CharacterVariationBase(c.characterID) == c.characterID)
                chars.Add(c);

        return chars[UnityEngine.Random.Range(0, chars.Count)];
    }

    /// <summary>
    /// Collects one HeroInfo per gearSetup entry of the gear, skipping placeholder and hidden
    /// heroes; a character listed in two setup entries appears twice in the result.
    /// </summary>
    public List<HeroInfo> GetAllCompatibleHeroes(StoreGear sGear)
    {
        var result = new List<HeroInfo>();

        for (int i = 0; i < sGear.gearSetup.Length; i++)
        {
            var hero = HeroInfo.GetHeroInfoByID(sGear.gearSetup[i].character);
            if (!hero.placeholder && !hero.HiddenInStore)
            {
                result.Add(hero);
            }
        }

        return result;
    }

    /// <summary> WARNING: this function will not check if item is already there, so ensure to use IsItemUnlocked beforehand </summary>
    public CharacterColorInfo GetEquippedColor(PlayerProgressInfo progress, string characterId, bool checkIfUnlocked = true)
    {
        // A stored equippedColor of 0 or less means no color is set, so null is returned without
        // touching the item index.
        var characterProgress = GetCharacterProgress(characterId);
        if (characterProgress != null && characterProgress.equippedColor > 0)
        {
            // The as-cast yields null when the stored id belongs to a different item type; the
            // Unity bool conversion on c then also treats a destroyed object as missing.
            CharacterColorInfo c = GetItem(characterProgress.equippedColor) as CharacterColorInfo;
            if (checkIfUnlocked && c && !IsItemUnlocked(progress, c))
                c = null;
            return c;
        }
        return null;
    }

    /// <summary>
    /// Writes the color id into the main player's character record, creating the record through
    /// EnsureCharacter if needed. Returns true only when the value actually changed; the save
    /// happens only with local progression, otherwise the change stays in memory.
    /// </summary>
    private bool SetEquippedColorLocal(string characterId, int colorStoreID)
    {
        CheckInitialized();

        var charProgress = Singleton<MenuSelections>.Instance.MainPlayerProgress.EnsureCharacter(characterId);
        if (charProgress.equippedColor != colorStoreID)
        {
            charProgress.equippedColor = colorStoreID;

            if (GameplayController.DEBUG.UseLocalPlayerProgress)
                Singleton<MenuSelections>.Instance.SaveMainPlayerProgress();

            return true;
        }
        return false;
    }

    /// <summary> WARNING: this function will not check if item is already there, so ensure to use IsItemUnlocked beforehand </summary>
    public StoreTaunt GetEquippedTaunt(PlayerProgressInfo progress, string characterId, bool checkIfUnlocked = true)
    {
        // Same pattern as GetEquippedColor: ids of 0 or less mean nothing is equipped, and with
        // checkIfUnlocked a taunt the given progress does not own comes back as null.
        var characterProgress = GetCharacterProgress(characterId);
        if (characterProgress != null && characterProgress.equippedTaunt > 0)
        {
            StoreTaunt c = GetItem(characterProgress.equippedTaunt) as StoreTaunt;
            if (checkIfUnlocked && c && !IsItemUnlocked(progress, c))
                c = null;
            return c;
        }
        return null;
    }

    /// <summary>
    /// Mirrors SetEquippedColorLocal for the taunt slot: true only when the id changed, saved only
    /// under local progression.
    /// </summary>
    private bool SetEquippedTauntLocal(string characterId, int tauntStoreID)
    {
        CheckInitialized();

        var charProgress = Singleton<MenuSelections>.Instance.MainPlayerProgress.EnsureCharacter(characterId);
        if (charProgress.equippedTaunt != tauntStoreID)
        {
            charProgress.equippedTaunt = tauntStoreID;

            if (GameplayController.DEBUG.UseLocalPlayerProgress)
                Singleton<MenuSelections>.Instance.SaveMainPlayerProgress();

            return true;
        }
        return false;
    }

    /// <summary> WARNING: this function will not check if item is already there, so ensure to use IsItemUnlocked beforehand </summary>
    public StoreWinPose GetEquippedWinPose(PlayerProgressInfo progress, string characterId, bool checkIfUnlocked = true)
    {
        // Same pattern as GetEquippedColor for the win pose slot; a stored id that resolves to
        // another item type becomes null through the as-cast.
        var characterProgress = GetCharacterProgress(characterId);
        if (characterProgress != null && characterProgress.equippedWinPose > 0)
        {
            StoreWinPose c = GetItem(characterProgress.equippedWinPose) as StoreWinPose;
            if (checkIfUnlocked && c && !IsItemUnlocked(progress, c))
                c = null;
            return c;
        }
        return null;
    }

    /// <summary>
    /// Mirrors SetEquippedColorLocal for the win pose slot.
    /// </summary>
    private bool SetEquippedWinPoseLocal(string characterId, int winPoseStoreID)
    {
        CheckInitialized();

        var charProgress = Singleton<MenuSelections>.Instance.MainPlayerProgress.EnsureCharacter(characterId);
        if (charProgress.equippedWinPose != winPoseStoreID)
        {
            charProgress.equippedWinPose = winPoseStoreID;

            if (GameplayController.DEBUG.UseLocalPlayerProgress)
                Singleton<MenuSelections>.Instance.SaveMainPlayerProgress();

            return true;
        }
        return false;
    }

    /// <summary> WARNING: this function will not check if completed or not so ensure to use IMasteryTitle.IsCompleted beforehand </summary>
    public MasteryTitleBase GetMasteryTitle(PlayerProgressInfo progress, string characterId, bool checkIfUnlocked)
    {
        // Mastery titles are keyed by character id in MasteryTitlesList.mastryTitles; an empty or
        // null id skips the lookup and leaves mt null. With checkIfUnlocked, a title that
        // IsCompleted rejects for this progress is returned as null.
        CheckInitialized();

        MasteryTitleBase mt = null;
        if (!string.IsNullOrEmpty(characterId))
            MasteryTitlesList.mastryTitles.TryGetValue(characterId, out mt);

        if (checkIfUnlocked && mt != null && !mt.IsCompleted(progress))
            mt = null;

        return mt;
    }

    /// <summary> WARNING: this function will not check if completed or not so ensure to use IMasteryTitle.IsCompleted beforehand </summary>
    public MasteryTitleBase GetEquippedMasteryTitle(PlayerProgressInfo progress, bool checkIfUnlocked = true)
    {
        // The equipped title is stored as a character id string; empty or null means none is
        // equipped.
        if (string.IsNullOrEmpty(Singleton<MenuSelections>.Instance.MainPlayerProgress.equippedMasteryTitle))
            return null;

        return GetMasteryTitle(progress, Singleton<MenuSelections>.Instance.MainPlayerProgress.equippedMasteryTitle, checkIfUnlocked);
    }

    /// <summary>
    /// Only a completed title can be equipped, and the value stored is the title's character id;
    /// returns false when it is incomplete or already equipped. A null masteryTitle throws here.
    /// </summary>
    public bool SetEquippedMasteryTitleLocal(MasteryTitleBase masteryTitle)
    {
        CheckInitialized();

        var playerprogress = Singleton<MenuSelections>.Instance.MainPlayerProgress;
        if (masteryTitle.IsCompleted(playerprogress) && playerprogress.equippedMasteryTitle != masteryTitle.Character.CharacterId)
        {
            playerprogress.equippedMasteryTitle = masteryTitle.Character.CharacterId;

            if (GameplayController.DEBUG.UseLocalPlayerProgress)
                Singleton<MenuSelections>.Instance.SaveMainPlayerProgress();

            return true;
        }
        return false;
    }

    /// <summary> Method required for online operations </summary>
    public StorePlayerAvatarIcon GetDefaultAvatar()
    {
        // The first avatar icon in the catalog is the fallback; this requires avatarIcons to be
        // non-empty.
        return STORE.avatarIcons[0];
    }

    /// <summary> WARNING: this function will not check if item is already there, so ensure to use IsItemUnlocked beforehand </summary>
    public StorePlayerAvatarIcon GetAvatar(PlayerProgressInfo progress, int avatarStoreId, bool checkIfUnlocked, bool returnDefaultIfNone = true)
    {
        // Resolves the id and drops it when checkIfUnlocked is set and the progress does not own
        // it. With returnDefaultIfNone, any miss (unknown id, wrong type, id of 0 or less, not
        // owned) is replaced by GetDefaultAvatar, so null is returned only when the fallback is
        // disabled.
        CheckInitialized();

        StorePlayerAvatarIcon avatar = GetItem(avatarStoreId) as StorePlayerAvatarIcon;
        if (checkIfUnlocked && avatar && !IsItemUnlocked(progress, avatar))
            avatar = null;

        if (!avatar && returnDefaultIfNone)
            avatar = GetDefaultAvatar();

        return avatar;
    }

    /// <summary> WARNING: this function will not check if item is already there, so ensure to use IsItemUnlocked beforehand </summary>
    public StorePlayerAvatarIcon GetEquippedAvatar(PlayerProgressInfo progress, bool checkIfUnlocked = true, bool returnDefaultIfNone = true)
    {
        // Reads the avatar id from the given progress rather than from MainPlayerProgress, then
        // applies GetAvatar's ownership check and fallback.
        CheckInitialized();

        return GetAvatar(progress, progress.equippedAvatar, checkIfUnlocked, returnDefaultIfNone);
	}

    /// <summary> WARNING: this function will not check if item is already there, so ensure to use IsItemUnlocked beforehand </summary>
    public StoreTauntEmoji GetTauntEmoji(PlayerProgressInfo progress, int tauntEmojiStoreId, bool checkIfUnlocked)
    {
        // Unlike the avatar and effect getters, this has no default fallback: an unknown, mistyped
        // or unowned emoji id yields null.
        CheckInitialized();

        StoreTauntEmoji tauntEmoji = GetItem(tauntEmojiStoreId) as StoreTauntEmoji;
        if (checkIfUnlocked && tauntEmoji && !IsItemUnlocked(progress, tauntEmoji))
            tauntEmoji = null;

        return tauntEmoji;
    }

    /// <summary> WARNING: this function will not check if item is already there, so ensure to use IsItemUnlocked beforehand </summary>
    public StoreTauntEmoji GetEquippedTauntEmoji(PlayerProgressInfo progress, StoreTauntEmoji.EmojiPosition slot, bool checkIfUnlocked = true)
    {
        // Slot ids come from the main player's equippedEmoji dictionary; a missing dictionary or
        // slot leaves id at 0, which returns null.
        CheckInitialized();

        int id = 0;
        if (Singleton<MenuSelections>.Instance.MainPlayerProgress.equippedEmoji != null)
            Singleton<MenuSelections>.Instance.MainPlayerProgress.equippedEmoji.TryGetValue(slot, out id);
        if (id > 0)
            return GetTauntEmoji(progress, id, true);

        return null;
    }

    /// <summary> Method required for online operations </summary>
    public StoreKnockbackFlyEffect GetDefaultKnockbackTrailEffect()
    {
        // Default trail is index 0 of the catalog's trail effects, so that array must not be
        // empty.
        return STORE.effectsKnockbackFlyTrails[0];
    }

    /// <summary> WARNING: this function will not check if item is already there, so ensure to use IsItemUnlocked beforehand </summary>
    public StoreKnockbackFlyEffect GetKnockbackTrail(PlayerProgressInfo progress, int effectKnockbackTrailStoreId, bool checkIfUnlocked, bool returnDefaultIfNone = true)
    {
        // Same resolve, ownership check and default fallback sequence as GetAvatar, applied to
        // knockback trail effects.
        CheckInitialized();

        StoreKnockbackFlyEffect effectKnockbackTrail = GetItem(effectKnockbackTrailStoreId) as StoreKnockbackFlyEffect;
        if (checkIfUnlocked && effectKnockbackTrail && !IsItemUnlocked(progress, effectKnockbackTrail))
            effectKnockbackTrail = null;

        if (!effectKnockbackTrail && returnDefaultIfNone)
            effectKnockbackTrail = GetDefaultKnockbackTrailEffect();

        return effectKnockbackTrail;
    }


    /// <summary> Method required for online operations </summary>
    public StoreKOEffect GetDefaultKOEffect()
    {
        // Default KO effect is index 0 of effectsKO, which must be non-empty.
        return STORE.effectsKO[0];
    }

    /// <summary> WARNING: this function will not check if item is already there, so ensure to use IsItemUnlocked beforehand </summary>
    public StoreKOEffect GetKOEffect(PlayerProgressInfo progress, int effectKOStoreId, bool checkIfUnlocked, bool returnDefaultIfNone = true)
    {
        // Same resolve, ownership check and default fallback sequence as GetAvatar, applied to KO
        // effects.
        CheckInitialized();

        StoreKOEffect effectKO = GetItem(effectKOStoreId) as StoreKOEffect;
        if (checkIfUnlocked && effectKO && !IsItemUnlocked(progress, effectKO))
            effectKO = null;

        if (!effectKO && returnDefaultIfNone)
            effectKO = GetDefaultKOEffect();

        return effectKO;
    }

    /// <summary> WARNING: this function will not check if item is already there, so ensure to use IsItemUnlocked beforehand </summary>
    public StoreSuperKnockbackEffect GetSuperKnockbackEffect(PlayerProgressInfo progress, int effectSuperKnockbackStoreId, bool checkIfUnlocked)
    {
        // Resolves a super knockback effect with an optional ownership check; unlike the trail and
        // KO getters, no default is substituted, so a miss yields null.
        CheckInitialized();

        StoreSuperKnockbackEffect effectSuperKnockback = GetItem(effectSuperKnockbackStoreId) as StoreSuperKnockbackEffect;
        if (checkIfUnlocked && effectSuperKnockback && !IsItemUnlocked(progress, effectSuperKnockback))
            effectSuperKnockback = null;

        return effectSuperKnockback;
    }

    /// <summary>Will set the store item to their slots</summary>
    public bool EquipCharacterItemLocal(string characterId, StoreItem item)
    {
        // Dispatches on the item's runtime type to the matching per-character slot setter; any
        // other item type returns false and changes nothing.
        if (item is StoreWinPose)
            return SetEquippedWinPoseLocal(characterId, item.storeID);

        if (item is StoreTaunt)
            return SetEquippedTauntLocal(characterId, item.storeID);

        if (item is CharacterColorInfo)
            return SetEquippedColorLocal(characterId, item.storeID);

        return false;
    }

    /// <summary>
    /// Builds the storeID index from every catalog collection and subscribes to player-data
    /// changes. Dictionary.Add throws ArgumentException on a repeated storeID, so ids must be
    /// unique across all collections; the color-variation loop only logs a duplicate before Add
    /// throws. Calling this twice adds the event handler twice.
    /// </summary>
    public void Initialize(StoreAllItems store)
    {
        STORE = store;
        // 500 is only the initial capacity; the dictionary grows past it if the catalog is larger.
        _allItems = new Dictionary<int, StoreItem>(500);
        for (int i = 0, len = store.characters.Length; i < len; i++)
        {
            var character = store.characters[i];
            // Placeholder heroes and all of their color variations stay out of the index, so
            // GetItem returns null for them; placeholders in the other collections below are
            // indexed.
            if (!character.placeholder)
            {
                _allItems.Add(character.storeID, character);
                foreach (var cvar in character.colorVariations)
                {
                    // Both log lines pass the Unity objects as context, so clicking either entry
                    // in the console highlights the new and the existing item.
                    if (_allItems.ContainsKey(cvar.storeID))
                    {
                        Debug.LogError("Key already exists: " + cvar.storeID + " " + _allItems[cvar.storeID].name, cvar);
                        Debug.LogError("Existing Key on: " + _allItems[cvar.storeID], _allItems[cvar.storeID]);
                    }
                    _allItems.Add(cvar.storeID, cvar);
                }
            }
        }

        // Each remaining collection is added as is. Taunts and win poses are indexed from these
        // top-level arrays, not from each hero's lists.
        for (int i = 0, len = store.levels.Length; i < len; i++)
        {
            var item = store.levels[i];
            _allItems.Add(item.storeID, item);
        }

        for (int i = 0, len = store.taunts.Length; i < len; i++)
        {
            var item = store.taunts[i];
            _allItems.Add(item.storeID, item);
        }

        for (int i = 0, len = store.winPoses.Length; i < len; i++)
        {
            var item = store.winPoses[i];
            _allItems.Add(item.storeID, item);
        }

        for (int i = 0, len = store.tauntEmojis.Length; i < len; i++)
        {
            var item = store.tauntEmojis[i];
            _allItems.Add(item.storeID, item);
        }

        for (int i = 0, len = store.avatarIcons.Length; i < len; i++)
        {
            var item = store.avatarIcons[i];
            _allItems.Add(item.storeID, item);
        }

        for (int i = 0, len = store.effectsKnockbackFlyTrails.Length; i < len; i++)
        {
            var item = store.effectsKnockbackFlyTrails[i];
            _allItems.Add(item.storeID, item);
        }

        for (int i = 0, len = store.effectsKO.Length; i < len; i++)
        {
            var item = store.effectsKO[i];
            _allItems.Add(item.storeID, item);
        }

        for (int i = 0, len = store.effectsSuperKnockback.Length; i < len; i++)
        {
            var item = store.effectsSuperKnockback[i];
            _allItems.Add(item.storeID, item);
        }

        for (int i = 0, len = store.gears.Length; i < len; i++)
        {
            var item = store.gears[i];
            _allItems.Add(item.storeID, item);
        }

        //Add events:
        Singleton<MenuSelections>.Instance.OnMainPlayerDataChanged += OnMainPlayerDataChanged;
    }


    /// <summary>
    /// Guard used by almost every progress read or write: throws ApplicationException while
    /// MainPlayerProgress is null.
    /// </summary>
    private void CheckInitialized()
    {
        if (Singleton<MenuSelections>.Instance.MainPlayerProgress == null)
            throw new ApplicationException("Player progress not initialized!");
    }

    /// <summary>
    /// Guard for direct balance and unlock writes: throws ApplicationException when progression is
    /// not local, so those writes are refused for online play.
    /// </summary>
    private void CheckLocal()
    {
        if (!GameplayController.DEBUG.UseLocalPlayerProgress)
            throw new ApplicationException("Not using local progression!");
    }

    /// <summary> WARNING: this function will not check if item is already there, so ensure to use IsItemUnlocked beforehand </summary>
    public StoreItem GetItem(int storeItemId)
    {
        // Logs and returns null before Initialize has built the index instead of throwing.
        if (_allItems == null)
        {
            Debug.LogError("StoreManager not initialized!");
            return null;
        }
        // Ids of 0 or below are treated as "no item"; equipped slots rely on this to mean empty.
        if (storeItemId <= 0)
            return null;
        StoreItem storeItem;
        if (_allItems.TryGetValue(storeItemId, out storeItem))
            return storeItem;
        return null;
    }

    /// <summary>
    /// Convenience overload: an unknown id resolves to null and therefore reports false.
    /// </summary>
    public bool IsItemUnlocked(PlayerProgressInfo progress, int storeID)
    {
        return IsItemUnlocked(progress, GetItem(storeID));
    }

    /// <summary>
    /// Used to check if store item is unlocked and useable which means not only it is unlocked but also related character is unlocked (when possible/needed)
    /// </summary>
    public bool IsItemUsable(PlayerProgressInfo progress, StoreItem storeItem)
    {
        // An item is usable when it is owned and, for character items, its owning hero is also
        // owned. If GetCharacterByStoreItem finds no owner, the item counts as usable on ownership
        // alone.
        if (IsItemUnlocked(progress, storeItem))
        {
            if (storeItem.IsCharacterItem())
            {
                var character = GetCharacterByStoreItem(storeItem);
                if (character && !IsItemUnlocked(progress, character))
                {
                    return false;
                }
            }
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Lazily creates the list and ignores an item already present, so each item is stored at most
    /// once.
    /// </summary>
    public void AddTemporaryUnlock(StoreItem storeItem)
    {
        if (temporaryUnlocks == null)
            temporaryUnlocks = new List<StoreItem>();
        if (!temporaryUnlocks.Contains(storeItem))
            temporaryUnlocks.Add(storeItem);
    }

    /// <summary>
    /// Safe to call before any temporary unlock was added, because the list may still be null.
    /// </summary>
    public void ClearTempList()
    {
        if (temporaryUnlocks != null)
            temporaryUnlocks.Clear();
    }

    /// <summary>
    /// Used to check if store item is unlocked
    /// </summary>
    public bool IsItemUnlocked(PlayerProgressInfo progress, StoreItem storeItem)
    {
        // Null is checked before CheckInitialized, so a null item returns false even when player
        // progress is missing.
        if (storeItem == null)
            return false;
        CheckInitialized();
        //if placeholder -> not unlocked
        if (storeItem.placeholder)
            return false;

        //if item is unlocked by default and not hidden in the store -> unlocked,
        //otherwise look at the progress
        if (storeItem.unlockedByDefault && !storeItem.HiddenInStore)
            return true;

        // Hidden default items fall through to this check, so they count only if their id is in
        // the owned list. Example: an item with unlockedByDefault true and HiddenInStore true
        // needs its storeID in progress.items.
        return progress.items.Contains(storeItem.storeID);
    }

    /// <summary>
    /// Stops at the first hero the progress does not own; every catalog hero is checked, including
    /// placeholders, which IsItemUnlocked always reports as locked.
    /// </summary>
    public bool AllHeroesUnlocked(PlayerProgressInfo progress)
    {
        foreach (var hero in STORE.characters)
            if (!IsItemUnlocked(progress, hero))
                return false;
        return true;
    }

    /// <summary>
    /// Returns how many non-placeholder colors, taunts, win poses and compatible gears the hero
    /// has, and reports through totalUnlocked how many of them are owned. Placeholders never count
    /// as owned, so totalUnlocked cannot exceed the return value.
    /// </summary>
    public int ItemsPerCharacter(PlayerProgressInfo progress, CharacterID characterID, out int totalUnlocked)
    {
        int total = 0;
        totalUnlocked = 0;
        HeroInfo hero = HeroInfo.GetHeroInfoByID(characterID);

        for (int i = 0; i < hero.colorVariations.Length; i++)
        {
            StoreItem item = hero.colorVariations[i];
            if (!item.placeholder)
            {
                total++;
            }
            if (IsItemUnlocked(progress, item))
            {
                totalUnlocked++;
            }
        }

        for (int i = 0; i < hero.taunts.Length; i++)
        {
            StoreItem item = hero.taunts[i];
            if (!item.placeholder)
            {
                total++;
            }
            if (IsItemUnlocked(progress, item))
            {
                totalUnlocked++;
            }
        }

        for (int i = 0; i < hero.winPoses.Length; i++)
        {
            StoreItem item = hero.winPoses[i];
            if (!item.placeholder)
            {
                total++;
            }
            if (IsItemUnlocked(progress, item))
            {
                totalUnlocked++;
            }
        }

        // A gear counts for the hero when any of its setup entries names this character; the break
        // counts each gear once even if several entries match.
        for (int i = 0; i < STORE.gears.Length; i++)
        {
            StoreGear gear = STORE.gears[i];
            for (int j = 0; j < gear.gearSetup.Length; j++)
            {
                if (gear.gearSetup[j].character == characterID)
                {
                    if (!gear.placeholder)
                    {
                        total++;
                    }
                    if (IsItemUnlocked(progress, gear))
                    {
                        totalUnlocked++;
                    }
                    break;
                }
            }
        }

        return total;
    }

    /// <summary>
    /// Counts skins across all visible heroes of EntryPoint.GLOBAL_CONFIG.store, returning the
    /// total and reporting owned ones through unlockedTotal. Default skins are skipped unless
    /// includeUnlockedByDefault, exclusive skins are skipped unless excludeExclusive is false, and
    /// a hidden skin enters the count only once owned. Example: three non-default skins, one hidden
    /// and unowned, one owned, gives total 2 and unlockedTotal 1.
    /// </summary>
    public int CalculateTotalCharacterSkinColors(PlayerProgressInfo progress, out int unlockedTotal, bool includeUnlockedByDefault = false, bool excludeExclusive = true)
    {
        int total = 0;
        unlockedTotal = 0;

        foreach (var hero in EntryPoint.GLOBAL_CONFIG.store.characters)
        {
            if (!hero.placeholder && !hero.HiddenInStore)
            {
                CharacterColorInfo[] skins = hero.colorVariations;

                for (int j = 0; j < skins.Length; j++)
                {
                    CharacterColorInfo skin = skins[j];
                    if (!skins[j].unlockedByDefault || includeUnlockedByDefault)
                    {
                        if (!skin.placeholder)
                        {
                            // Hidden skins become part of the total only after the player owns
                            // them, so they never show up as missing.
                            if (!skin.HiddenInStore || IsItemUnlocked(progress, skin))
                            {
                                if (!excludeExclusive || !skin.exclusiveItem)
                                {
                                    total++;
                                    if (IsItemUnlocked(progress, skin))
                                    {
                                        unlockedTotal++;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        return total;
    }

    /// <summary>
    /// Same counting as CalculateTotalCharacterSkinColors for an arbitrary item array, with one
    /// difference: hidden items are never counted here, even when owned. excludeMasteryRewards
    /// further drops any item that some hero uses as its mastery stage reward.
    /// </summary>
    public int CalculateTotalItemsUnlocked(PlayerProgressInfo progress, StoreItem[] collection, out int unlockedTotal, bool excludeMasteryRewards = false, bool includeUnlockedByDefault = false, bool excludeExlusive = true)
    {
        int total = 0;
        unlockedTotal = 0;

        foreach (var item in collection)
        {
            if (!excludeMasteryRewards || !StoreManager.Instance.IsMasteryRewardItem(item.storeID))
            {
                if (!excludeExlusive || !item.exclusiveItem)
                {
                    if (!item.unlockedByDefault || includeUnlockedByDefault)
                    {
                        if (!item.placeholder && !item.HiddenInStore)
                        {
                            total++;
                            if (IsItemUnlocked(progress, item))
                            {
                                unlockedTotal++;
                            }
                        }
                    }
                }
            }
        }

        return total;
    }

    /// <summary>
    /// Counts exclusive, non-placeholder items across the whole index, reporting owned ones through
    /// unlockedTotal; a hidden exclusive is counted only once owned. It reads MainPlayerProgress,
    /// and _allItems must already be built.
    /// </summary>
    public int CalculateTotalExlusivesUnlocked(out int unlockedTotal)
    {
        PlayerProgressInfo progress = Singleton<MenuSelections>.Instance.MainPlayerProgress;

        int total = 0;
        unlockedTotal = 0;

        foreach (KeyValuePair<int, StoreItem> item in _allItems)
        {
            if (item.Value.exclusiveItem && !item.Value.placeholder)
            {
                if (!item.Value.HiddenInStore || IsItemUnlocked(progress, item.Value))
                {
                    total++;
                    if (IsItemUnlocked(progress, item.Value))
                    {
                        unlockedTotal++;
                    }
                }
            }
        }

        return total;
    }

    /// <summary>
    /// Reads the main player's coin balance; throws if progress is not loaded.
    /// </summary>
    public int GetCoins()
    {
        CheckInitialized();
        return Singleton<MenuSelections>.Instance.MainPlayerProgress.coins;
    }

    /// <summary>
    /// Overwrites the coin balance and saves immediately; refused unless progression is local.
    /// </summary>
    public void SetCoinsLocal(int coins)
    {
        CheckLocal();
        CheckInitialized();
        Singleton<MenuSelections>.Instance.MainPlayerProgress.coins = coins;
        Singleton<MenuSelections>.Instance.SaveMainPlayerProgress();
    }

    /// <summary>
    /// Adds without any clamp, so a negative argument can lower the balance below zero; saves after
    /// each call.
    /// </summary>
    public void AddCoinsLocal(int coins)
    {
        CheckLocal();
        CheckInitialized();
        Singleton<MenuSelections>.Instance.MainPlayerProgress.coins += coins;
        Singleton<MenuSelections>.Instance.SaveMainPlayerProgress();
    }

    /// <summary>
    /// Grants the sum of the four coin bonuses that GetRewardForPlayerLocal wrote into rewards.
    /// </summary>
    private void AddCoinsLocal(RewardsNumbers rewards)
    {
        AddCoinsLocal(rewards.bonusCoinsPerformance +
                      rewards.bonusCoinsPlacement +
                      rewards.bonusCoins1stWin +
                      rewards.bonusCoinsCPU);
    }

    /// <summary>
    /// Subtracts and clamps at zero before saving. Example: with 500 coins, removing 1200 gives
    /// -700, which is stored as 0.
    /// </summary>
    private void RemoveCoinsLocal(int coins)
    {
        CheckLocal();
        CheckInitialized();
        Singleton<MenuSelections>.Instance.MainPlayerProgress.coins -= coins;
        if (Singleton<MenuSelections>.Instance.MainPlayerProgress.coins < 0)
            Singleton<MenuSelections>.Instance.MainPlayerProgress.coins = 0;
        Singleton<MenuSelections>.Instance.SaveMainPlayerProgress();
    }

    /// <summary> Get the player xp in the character </summary>
    public int GetCharacterXP(PlayerProgressInfo progress, string characterId)
    {
        // A character the player has never played has no record and therefore 0 XP.
        CharacterProgress cp;
        if (progress.characters.TryGetValue(characterId, out cp))
            return cp.xp;
        else
            return 0;
    }

    /// <summary> Get the player level in the character </summary>
    public int GetCharacterLevel(PlayerProgressInfo progress, string characterId)
    {
        // Converts stored XP into a mastery level through Formulas.MasteryLevelByXP and returns
        // its _levelNumber.
        var level = Formulas.MasteryLevelByXP(GetCharacterXP(progress, characterId));
        return level._levelNumber;
    }

    /// <summary> Add character xp</summary>
    private void AddCharacterXPLocal(PlayerProgressInfo progress, string characterId, int xp)
    {
        // Uses the progress passed in (creating the character record if needed) but always saves
        // MainPlayerProgress.
        CheckLocal();
        CheckInitialized();
        var cp = progress.EnsureCharacter(characterId);
        cp.xp += xp;

        Singleton<MenuSelections>.Instance.SaveMainPlayerProgress();
    }

    private void AddCharacterXPLocal(PlayerProgressInfo progress, string characterId, RewardsNumbers rewards)
    {
        // Only the performance and placement XP bonuses are granted; the coin fields of rewards
        // are handled by AddCoinsLocal.
        var xp = rewards.bonusXPperformance +
                 rewards.bonusXPplacement;

        AddCharacterXPLocal(progress, characterId, xp);
    }

    /// <summary> Get the player gems</summary>
    /// <remarks> Gems are the real currency of the game and needed to participate in promotion and rank </remarks>
    public int GetGems()
    {
        // Reads the main player's gem balance; throws if progress is not loaded.
        CheckInitialized();
        return Singleton<MenuSelections>.Instance.MainPlayerProgress.gems;
    }

    /// <summary> Set the amount of gems player has </summary>
    /// <remarks> Gems are the real currency of the game and needed to participate in promotion and rank </remarks>
    public void SetGemsLocal(int gems)
    {
        // Overwrites the gem balance and saves immediately; refused unless progression is local.
        CheckLocal();
        CheckInitialized();
        Singleton<MenuSelections>.Instance.MainPlayerProgress.gems = gems;
        Singleton<MenuSelections>.Instance.SaveMainPlayerProgress();
    }

    /// <summary> Add to the amount of gems player has </summary>
    /// <remarks> Gems are the real currency of the game and needed to participate in promotion and rank </remarks>
    public void AddGemsLocal(int gems)
    {
        // Adds without a clamp and saves; refused unless progression is local.
        CheckLocal();
        CheckInitialized();
        Singleton<MenuSelections>.Instance.MainPlayerProgress.gems += gems;
        Singleton<MenuSelections>.Instance.SaveMainPlayerProgress();
    }

    /// <summary> Subtract from the amount of gems player has </summary>
    /// <remarks> Gems are the real currency of the game and needed to participate in promotion and rank </remarks>
    private void RemoveGemsLocal(int gems)
    {
        // Subtracts and clamps at zero, the same way as RemoveCoinsLocal.
        CheckLocal();
        CheckInitialized();

        Singleton<MenuSelections>.Instance.MainPlayerProgress.gems -= gems;
        if (Singleton<MenuSelections>.Instance.MainPlayerProgress.gems < 0)
            Singleton<MenuSelections>.Instance.MainPlayerProgress.gems = 0;
        Singleton<MenuSelections>.Instance.SaveMainPlayerProgress();
    }

    /// <summary>
    /// The debug flag unlocks immediately and reports 0 heroes. Otherwise heroes are counted while
    /// each reaches level REQUIRED_MASTERY, returning as soon as
    /// REQUIRED_HEROES_WITH_MASTERY_TO_UNLOCK_RANKED is met. Example: with levels 3, 5, 2, 3, 4 the
    /// count reaches 4 at the fifth hero and returns true; the out value never goes past 4.
    /// </summary>
    public bool IsRankedModeUnlocked(out int heroesWithMasteryReached)
    {
        heroesWithMasteryReached = 0;
        if (GameplayController.DEBUG.rankedModeUnlocked)
        {
            return true;
        }

        foreach (var hero in EntryPoint.GLOBAL_CONFIG.store.characters)
        {
            int myMastery = Singleton<StoreManager>.Instance.GetCharacterLevel(Singleton<MenuSelections>.Instance.MainPlayerProgress, hero.CharacterId);

            if (myMastery >= REQUIRED_MASTERY)
            {
                heroesWithMasteryReached++;
                if (heroesWithMasteryReached >= REQUIRED_HEROES_WITH_MASTERY_TO_UNLOCK_RANKED)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary> Get all the rewards </summary>
    private void GetRewardForPlayerLocal(BrawlerCharacterController bcc, RewardsNumbers rewards, bool isOnlineMatch, int secondsPlayed)
    {
        // Only computes the five reward fields into rewards, granting nothing;
        // ComputeEndGameRewardsLocal applies them afterwards. Each formula takes the player's
        // mastery level on the played hero and the match length in seconds.
        CheckLocal();
        var playerLevel = Singleton<StoreManager>.Instance.GetCharacterLevel(bcc.Player.PlayerSetup.PlayerProgress, bcc.Character.HeroInfo.CharacterId);
        float otherPlayersAverageLevel = Formulas.OtherPlayersAverageLevel(bcc);
        rewards.bonusXPperformance = Formulas.XPPerformance(bcc.statistics, otherPlayersAverageLevel, isOnlineMatch, playerLevel, secondsPlayed);

        // Placement rewards are scaled against the number of character controllers in the match,
        // bots included.
        rewards.bonusXPplacement = Formulas.XPPlacement(bcc.statistics.playerStats.placement,
            GameplayController.Instance.CharacterControllers.Count,
            isOnlineMatch,
            playerLevel,
            secondsPlayed);

        rewards.bonusCoinsPerformance = Formulas.CoinsPerformance(bcc.statistics, isOnlineMatch, playerLevel, secondsPlayed);
        rewards.bonusCoinsPlacement = Formulas.CoinsPlacement(bcc.statistics.playerStats.placement,
            GameplayController.Instance.CharacterControllers.Count,
            isOnlineMatch,
            playerLevel,
            secondsPlayed);
        rewards.bonusCoinsCPU = Formulas.CoinsCPUDifficulty(bcc.statistics, bcc, playerLevel, secondsPlayed, isOnlineMatch);
    }

    private StoreItem ExtractUniqueRandomItemFromPinata(PlayerProgressInfo progress, Pinata.PinataType2 pinataType)
    {
        // The pool holds only items the progress does not own, so the drawn item is never a
        // duplicate; an empty pool yields null, which callers treat as "nothing left to win".
        List<StoreItem> extractionPool = CreateExtractionPoolForPinata(progress, pinataType);

        if (extractionPool.Count == 0)
        {
            return null;
        }

        return RandomItemByRarity(extractionPool);
    }

    /// <summary>
    /// Builds the locked-item pool for one pinata type; any other enum value leaves the pool empty.
    /// </summary>
    private List<StoreItem> CreateExtractionPoolForPinata(PlayerProgressInfo progress, Pinata.PinataType2 pinataType)
    {
        List<StoreItem> extractionPool = new List<StoreItem>();

        switch (pinataType)
        {
            case Pinata.PinataType2.Effects:
                AddLockedCollection(progress, STORE.effectsKnockbackFlyTrails, ref extractionPool);
                // Levels alone pass true for checkExclusivity, which leaves out levels that a hero
                // uses as its mastery stage reward.
                AddLockedCollection(progress, STORE.levels, ref extractionPool, true);
                AddLockedCollection(progress, STORE.effectsKO, ref extractionPool);
                AddLockedCollection(progress, STORE.gears, ref extractionPool);
                AddLockedCollection(progress, STORE.effectsSuperKnockback, ref extractionPool);
                break;
            case Pinata.PinataType2.Taunts:
                AddLockedCollection(progress, STORE.taunts, ref extractionPool);
                AddLockedCollection(progress, STORE.winPoses, ref extractionPool);
                AddLockedCollection(progress, STORE.tauntEmojis, ref extractionPool);
                AddLockedCollection(progress, STORE.avatarIcons, ref extractionPool);
                break;
            case Pinata.PinataType2.Visuals:
                AddLockedCollectionCharacterColors(progress, ref extractionPool);
                break;
        }

        return extractionPool;
    }

    /// <summary>
    /// Adds every owned-hero-independent skin that is locked, not a default, not hidden, not a
    /// placeholder, not exclusive and not a mastery reward, taken from visible heroes only.
    /// </summary>
    private void AddLockedCollectionCharacterColors(PlayerProgressInfo progress, ref List<StoreItem> extractionPool)
    {
        foreach (var character in STORE.characters)
        {
            if (!character.placeholder && !character.HiddenInStore)
            {
                foreach (var item in character.colorVariations)
                {
                    if (!item.unlockedByDefault && !item.placeholder && !item.HiddenInStore)
                    {
                        if (!IsItemUnlocked(progress, item))
                        {
                            if (!item.exclusiveItem)
                            {
                                if (!IsMasteryRewardItem(item.storeID))
                                {
                                    extractionPool.Add(item);
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Shared filter for pinata pools: keeps locked items that are neither default, placeholder,
    /// hidden nor exclusive. When checkExclusivity is true, mastery reward items are dropped as
    /// well.
    /// </summary>
    private void AddLockedCollection(PlayerProgressInfo progress, StoreItem[] items, ref List<StoreItem> extractionPool, bool checkExclusivity = false)
    {
        foreach (var item in items)
        {
            if (!item.unlockedByDefault && !item.placeholder && !item.HiddenInStore && !item.exclusiveItem)
            {
                if (!IsItemUnlocked(progress, item))
                {
                    if (!checkExclusivity || !IsMasteryRewardItem(item.storeID))
                    {
                        extractionPool.Add(item);
                    }
                }
            }
        }
    }

    public int GetPinataCount(Pinata.PinataType2 pinataType)
    {
        CheckInitialized();
        // The pinatas dictionary is keyed by the enum's integer value; a type never received reads
        // as 0.
        int pinataIndex = (int) pinataType;
        int pinataCount;
        if (Singleton<MenuSelections>.Instance.MainPlayerProgress.pinatas.TryGetValue(pinataIndex, out pinataCount))
            return pinataCount;
        return 0;
    }

    /// <summary>
    /// Stores the count under the enum's integer key, inserting the key on first use, then saves.
    /// </summary>
    private void SetPinataCountLocal(Pinata.PinataType2 pinataType, int pinataCount)
    {
        CheckLocal();
        CheckInitialized();
        int pinataIndex = (int) pinataType;
        if (Singleton<MenuSelections>.Instance.MainPlayerProgress.pinatas.ContainsKey(pinataIndex))
            Singleton<MenuSelections>.Instance.MainPlayerProgress.pinatas[pinataIndex] = pinataCount;
        else 
            Singleton<MenuSelections>.Instance.MainPlayerProgress.pinatas.Add(pinataIndex, pinataCount);
        Singleton<MenuSelections>.Instance.SaveMainPlayerProgress();
    }

    /// <summary>
    /// Increments by one through SetPinataCountLocal, so it inherits that method's
    /// local-progression guard.
    /// </summary>
    public void AddPinata(Pinata.PinataType2 pinataType)
    {
        int count = GetPinataCount(pinataType);
        count += 1;

        SetPinataCountLocal(pinataType, count);
    }

	public bool PurchasePinataLocal(Pinata.PinataType2 pinataType)
	{
        // Coin prices per type are 4300, 1200 and 3500; an unlisted type costs 0 coins.
        // gemsToSpend stays 0 for every type shown here.
        int gemsToSpend = 0;
        int coinsToSpend = 0;
        switch (pinataType)
        {
            case Pinata.PinataType2.Effects:
                coinsToSpend = 4300;
                break;
            case Pinata.PinataType2.Taunts:
                coinsToSpend = 1200;
                break;
            case Pinata.PinataType2.Visuals:
                coinsToSpend = 3500;
                break;
        }

        // Coins are checked before gems, so only one shortfall message is shown. Both balances are
        // deducted before the pinata is added, and each step saves on its own.
        if (GetCoins() >= coinsToSpend)
        {
            if (GetGems() >= gemsToSpend)
            {
                RemoveCoinsLocal(coinsToSpend);
                RemoveGemsLocal(gemsToSpend);

                AddPinata(pinataType);

                return true;
            }
            else
            {
                BaseMenuController<MainMenuController>.Instance.ShowMessageDialog(Localization.Get("NOT_ENOUGH_GEMS"));
            }
        }
        else
        {
            BaseMenuController<MainMenuController>.Instance.ShowMessageDialog(Localization.Get("NOT_ENOUGH_COINS"));
        }
        return false;
	}

    public bool PurchaseBrawlerLocal(HeroInfo herotoUnlock)
    {
        // A hero costs 40 gems; on success the hero's storeID is added to the owned list and
        // achievements are checked for the new item.
        int gemsNeeded = 40;
        if (GetGems() >= gemsNeeded)
        {
            RemoveGemsLocal(gemsNeeded);
            UnlockItemLocal(herotoUnlock.storeID);
            AchievementsManager.ItemUnlockedCheck(herotoUnlock);
            return true;
        }
        BaseMenuController<MainMenuController>.Instance.ShowMessageDialog(Localization.Get("NOT_ENOUGH_GEMS"));
        return false;
    }


    /// <summary>
    /// Coroutine that opens one pinata and shows the result. Locally, OpenPinataLocal consumes the
    /// pinata and unlocks the item. Online, the item is drawn here and sent to OnlineHelper, and
    /// the coroutine yields once per frame until the callback sets finished. A failure shows a
    /// connection error and reloads the main menu without invoking callbackDialogueDismissed.
    /// </summary>
    public IEnumerator OpenPinata(Pinata.PinataType2 pinataType, System.Action callbackDialogueDismissed = null)
    {
        StoreItem extractedItem = null;

        if (GameplayController.DEBUG.UseLocalPlayerProgress)
        {
            extractedItem = OpenPinataLocal(Singleton<MenuSelections>.Instance.MainPlayerProgress, pinataType);
        }
        else //Online
        {
            extractedItem = ExtractUniqueRandomItemFromPinata(Singleton<MenuSelections>.Instance.MainPlayerProgress, pinataType);

            if (extractedItem)
            {
                bool finished = false;
                bool failed = false;
                OnlineHelper.Instance.OpenPinata(pinataType, extractedItem, (bool success) =>
                {
                    if (success)
                    {
                        // On server success the id is added to the in-memory owned list if absent;
                        // no save call is made here.
                        if (Singleton<MenuSelections>.Instance.MainPlayerProgress.items.IndexOf(extractedItem.storeID) < 0)
                        {
                            Singleton<MenuSelections>.Instance.MainPlayerProgress.items.Add(extractedItem.storeID);
                        }
                    }
                    else
                    {
                        // Clearing extractedItem is not enough by itself; the failed flag is what
                        // routes the coroutine to the error dialog below.
                        failed = true;
                        extractedItem = null;
                    }
                    finished = true;
                });
                
                while (!finished)
                {
                    yield return null;
                }

                if (failed)
                {
                    GameModeHandler.ActiveMenuController.ShowMessageDialog(Localization.Get("BRAWLOUT_SERVER_CONNECTION_ERROR"), false,
                        delegate ()
                        {
                            EntryPoint.Instance.LoadMainMenu();
                        });
                    yield break;
                }
            }
        }

        // With an item, the unlock dialog receives the callback; with none (local refund or an
        // empty online pool) the callback is invoked directly.
        if (extractedItem)
        {
            AchievementsManager.ItemUnlockedCheck(extractedItem);
            GameModeHandler.ActiveMenuController.ShowItemUnlockedDialog(extractedItem, callbackDialogueDismissed);
        }
        else
        {
            callbackDialogueDismissed.InvokeSafe();
            callbackDialogueDismissed = null;
        }
    }

    /// <summary>
    /// Consumes one pinata if at least one is held. It unlocks a drawn item, or when the pool is
    /// empty it refunds coins equal to the purchase price (4300, 3500 or 1200, 100 for any other
    /// type) and shows the amount as floating text. The count is decremented in both cases; with no
    /// pinata it logs an error and returns null.
    /// </summary>
    private StoreItem OpenPinataLocal(PlayerProgressInfo progress, Pinata.PinataType2 pinataType)
    {
        CheckLocal();
        CheckInitialized();

        int pinataCount = GetPinataCount(pinataType);
        if (pinataCount > 0)
        {
            var extractedItem = ExtractUniqueRandomItemFromPinata(progress, pinataType);
            if (extractedItem != null)
            {
                UnlockItemLocal(extractedItem.storeID);
            }
            else
            {   
                int amount = 100;
                switch (pinataType)
                {
                    case Pinata.PinataType2.Effects:
                        amount = 4300;
                        break;
                    case Pinata.PinataType2.Visuals:
                        amount = 3500;
                        break;
                    case Pinata.PinataType2.Taunts:
                        amount = 1200;
                        break;
                }
                Singleton<StoreManager>.Instance.AddCoinsLocal(amount);
                GameModeHandler.ActiveMenuController.uiFloatingTexts.ShowCoinsRelativeToUI(amount, GameModeHandler.ActiveMenuController.confirmDialog.transform.position);
                Debug.Log("All items were unlocked or the random is stupid - you received coins");
            }
            SetPinataCountLocal(pinataType, pinataCount - 1);
            return extractedItem;
        }
        Debug.LogError("Not enough mana to open pinatas (no pinata available)");
        return null;
    }

    /// <summary>
    /// Probably the BEST way to calculate and send end-game rewards regardless of who won
    /// </summary>
    public void ComputeEndGameRewardsLocal(bool isOnlineMatch)
    {
        // Grants rewards to every controller driven by a local human player; bots are skipped.
        // Match time is rounded to whole seconds once and shared by all players.
        CheckLocal();
        CheckInitialized();

        int seconds = Mathf.RoundToInt(GameplayController.Instance.GameplayTime);
        int count = GameplayController.Instance.CharacterControllers.Count;
        for (int i = 0, len = count; i < len; i++)
        {
            BrawlerCharacterController bcc = GameplayController.Instance.CharacterControllers[i];
            if (bcc.Player.PlayerSetup.ControlledBy == CharacterControllerType.Player)
            {
                // The computed rewards are kept on the controller's statistics, so they remain
                // readable after being granted through the next two calls.
                GetRewardForPlayerLocal(bcc, bcc.statistics.rewards, isOnlineMatch, seconds);
                AddCoinsLocal(bcc.statistics.rewards);
                AddCharacterXPLocal(bcc.Player.PlayerSetup.PlayerProgress, bcc.Player.PlayerSetup.Hero.CharacterId, bcc.statistics.rewards);
            }
        }
    }



    /// <summary>
    /// Rebuilds the mastery title and achievement lists, whose completion state depends on the
    /// player data that just changed.
    /// </summary>
    private void OnMainPlayerDataChanged(PlayerSetup pSetup)
    {
        MasteryTitlesList.Init();
        AchievementsList.Init();
    }

    /// <summary>
    /// Maps a hero variant to its base hero, and a base hero to itself. Example: frog_shark returns
    /// frog, and hawk returns hawk. Any id without a case, such as snake_lady, returns
    /// CharacterID.RANDOM, which RandomMainCharacter relies on to exclude it.
    /// </summary>
    public static CharacterID CharacterVariationBase(CharacterID charID)
    {
        switch (charID)
        {
            case CharacterID.hawk:
                return CharacterID.hawk;

            case CharacterID.hawk_robohawk:
                return CharacterID.hawk;

            case CharacterID.hawk_american_eagle:
                return CharacterID.hawk;

            case CharacterID.hawk_plague:
                return CharacterID.hawk;

            case CharacterID.drifter:
                return CharacterID.drifter;

            case CharacterID.wrestler:
                return CharacterID.wrestler;

            case CharacterID.monkey:
                return CharacterID.monkey;

            case CharacterID.monkey_apunaut:
                return CharacterID.monkey;

            case CharacterID.monkey_pimp:
                return CharacterID.monkey;

            case CharacterID.monkey_postapu:
                return CharacterID.monkey;

            case CharacterID.walrus:
                return CharacterID.walrus;

            case CharacterID.walrus_franky:
                return CharacterID.walrus;

            case CharacterID.walrus_tiki:
                return CharacterID.walrus;

            case CharacterID.walrus_undead:
                return CharacterID.walrus;

            case CharacterID.frog:
                return CharacterID.frog;

            case CharacterID.frog_mecha:
                return CharacterID.frog;

            case CharacterID.frog_mexican:
                return CharacterID.frog;

            case CharacterID.frog_shark:
                return CharacterID.frog;

            case CharacterID.cat:
                return CharacterID.cat;

            case CharacterID.cat_demon:
                return CharacterID.cat;

            case CharacterID.cat_druid:
                return CharacterID.cat;

            case CharacterID.cat_insect:
                return CharacterID.cat;

            case CharacterID.hedgehog:
                return CharacterID.hedgehog;

            case CharacterID.hedgehog_post_rat:
                return CharacterID.hedgehog;

            case CharacterID.hedgehog_rocker:
                return CharacterID.hedgehog;

            case CharacterID.hedgehog_sea_monster:
                return CharacterID.hedgehog;

            default:
                return CharacterID.RANDOM;
        }
    }

    /// <summary>
    /// True for the item types held in player-wide slots (avatar, emoji, trail, KO, super
    /// knockback) rather than per character.
    /// </summary>
    public static bool CanBeEquippedOnPlayer(StoreItem storeItem)
    {
        return (storeItem is StorePlayerAvatarIcon ||
            storeItem is StoreTauntEmoji ||
            storeItem is StoreKnockbackFlyEffect ||
            storeItem is StoreKOEffect ||
            storeItem is StoreSuperKnockbackEffect);
    }

    /// <summary>
    /// Delegates to StoreItem.IsCharacterItem; a null item throws.
    /// </summary>
    public static bool CanBeEquippedOnCharacter(StoreItem storeItem)
    {
        return storeItem.IsCharacterItem();
    }

    // IsUnlocked check is probably not necessary as all unlockable items are by definition unlocked but adding for safety
    public static bool CanBeEquipped(PlayerProgressInfo progress, StoreItem storeItem)
    {
        // Skins are equippable only while their owning hero is unlocked in the given progress; a
        // skin with no owning hero is not equippable. Other types depend only on their type.
        if (storeItem is CharacterColorInfo)
        {
            HeroInfo character = StoreManager.Instance.GetCharacterByStoreItem(storeItem);
            if (character && StoreManager.Instance.IsItemUnlocked(progress, character)) 
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            return CanBeEquippedOnPlayer(storeItem) || CanBeEquippedOnCharacter(storeItem);
        }
    }

    /// <summary>
    /// RarityType should be something that can be used to calculate a % of extraction based in the difficulty the Item is and it is unlocked
    /// </summary>
    private static StoreItem RandomItemByRarity(List<StoreItem> extractionPool)
    {
        // Shuffles the pool first, then gives each entry the RarityChance weight of its rarity and
        // lets WeightedChoice pick one. Example: a shuffled pool of Rare, Common and Legendary
        // gets weights 30, 63 and 2.
        if (extractionPool.Count > 0)
        {
            var shuffledPool = WeightedRandom<StoreItem>.Shuffle(extractionPool);
            int[] weights = new int[shuffledPool.Count];
            for( int i = 0; i < weights.Length; i++) 
            {
                weights[i] = RarityChance[shuffledPool[i].itemRarity];
            }
            return WeightedRandom<StoreItem>.WeightedChoice(shuffledPool, weights);
        }
        return null;
    }

    /// <summary>
    /// An id is a mastery reward when any catalog hero names it as masteryStageUnlockStoreID; this
    /// is a linear scan over all heroes on each call.
    /// </summary>
    public bool IsMasteryRewardItem(int storeID)
    {
        foreach (var character in STORE.characters)
        {
            if (character.masteryStageUnlockStoreID == storeID)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Adds the id to the owned list only if absent, and saves only when something changed; an id
    /// already owned is a no-op.
    /// </summary>
    public void UnlockItemLocal(int storeItemId)
    {
        CheckLocal();
        CheckInitialized();
        if (Singleton<MenuSelections>.Instance.MainPlayerProgress.items.IndexOf(storeItemId) < 0)
        {
            Singleton<MenuSelections>.Instance.MainPlayerProgress.items.Add(storeItemId);
            Singleton<MenuSelections>.Instance.SaveMainPlayerProgress();
        }
    }

    /// <summary>
    /// Finds the hero whose color, taunt or win pose list holds this exact object, comparing
    /// references, and returns the first match. Items of other types return null without a match.
    /// </summary>
    public HeroInfo GetCharacterByStoreItem(StoreItem item)
    {
        for (int i = 0, len = STORE.characters.Length; i < len; i++)
        {
            HeroInfo hero = STORE.characters[i];
            if (item is CharacterColorInfo)
            {
                for (int j = 0, len2 = hero.colorVariations.Length; j < len2; j++)
                {
                    if (hero.colorVariations[j] == item)
                        return hero;
                }
            }
            else if (item is StoreTaunt)
            {
                for (int j = 0, len2 = hero.taunts.Length; j < len2; j++)
                {
                    if (hero.taunts[j] == item)
                        return hero;
                }
            }
            else if (item is StoreWinPose)
            {
                for (int j = 0, len2 = hero.winPoses.Length; j < len2; j++)
                {
                    if (hero.winPoses[j] == item)
                        return hero;
                }
            }
        }

        return null;
    }

    public bool EquipStoreItemLocal(StoreItem storeItem, StoreTauntEmoji.EmojiPosition emojiPosition = StoreTauntEmoji.EmojiPosition.Left)
    {
        CheckInitialized();

        // Character items (skins, taunts, win poses owned by a hero) go to the per-character
        // setters, which handle their own saving.
        HeroInfo hero = GetCharacterByStoreItem(storeItem);
        if (hero)
        {
            return EquipCharacterItemLocal(hero.CharacterId, storeItem);
        }

        PlayerProgressInfo progress = Singleton<MenuSelections>.Instance.MainPlayerProgress;
        bool changed = false;

        if (storeItem is StoreTauntEmoji)
        {
            switch (emojiPosition)
            {
                case StoreTauntEmoji.EmojiPosition.Left:
                    // EnsureEmoji must run before the indexer, because reading a missing slot key
                    // from the dictionary would throw.
                    progress.EnsureEmoji();
                    if (progress.equippedEmoji[StoreTauntEmoji.EmojiPosition.Left] != storeItem.storeID)
                    {
                        progress.equippedEmoji[StoreTauntEmoji.EmojiPosition.Left] = storeItem.storeID;
                        changed = true;
                    }
                    break;
                case StoreTauntEmoji.EmojiPosition.Up:
                    progress.EnsureEmoji();
                    if (progress.equippedEmoji[StoreTauntEmoji.EmojiPosition.Up] != storeItem.storeID)
                    {
                        progress.equippedEmoji[StoreTauntEmoji.EmojiPosition.Up] = storeItem.storeID;
                        changed = true;
                    }
                    break;
                case StoreTauntEmoji.EmojiPosition.Right:
                    progress.EnsureEmoji();
                    if (progress.equippedEmoji[StoreTauntEmoji.EmojiPosition.Right] != storeItem.storeID)
                    {
                        progress.equippedEmoji[StoreTauntEmoji.EmojiPosition.Right] = storeItem.storeID;
                        changed = true;
                    }
                    break;
            }
        }
        else if (storeItem is StorePlayerAvatarIcon)
        {
            if (progress.equippedAvatar != storeItem.storeID)
            {
                progress.equippedAvatar = storeItem.storeID;
                changed = true;
            }
        }
        else if (storeItem is StoreKnockbackFlyEffect)
        {
            if (progress.equippedKnockbackTrail != storeItem.storeID)
            {
                progress.equippedKnockbackTrail = storeItem.storeID;
                changed = true;
            }
        }
        else if (storeItem is StoreKOEffect)
        {
            if (progress.equippedKO != storeItem.storeID)
            {
                progress.equippedKO = storeItem.storeID;
                changed = true;
            }
        }
        else if (storeItem is StoreSuperKnockbackEffect)
        {
            if (progress.equippedKnockbackSuper != storeItem.storeID)
            {
                progress.equippedKnockbackSuper = storeItem.storeID;
                changed = true;
            }
        }

        // Under local progression the progress is saved even when nothing changed; an item of an
        // unhandled type saves as well and returns false.
        if (GameplayController.DEBUG.UseLocalPlayerProgress)
        {
            Singleton<MenuSelections>.Instance.SaveMainPlayerProgress();
        }

        // Refreshes the visible profile after an avatar equip request, whether or not the avatar
        // actually changed.
        if (storeItem is StorePlayerAvatarIcon)
        {
            Singleton<UIPlayerProfile>.Instance.UpdateProfile();
        }

        return changed;
    }

    public bool IsItemEquipped(PlayerProgressInfo progress, StoreItem storeItem)
    {
        CheckInitialized();

        // An item the progress does not own is never reported as equipped, whatever the slots
        // hold.
        if (!IsItemUnlocked(progress, storeItem))
        {
            return false;
        }

        // Per-character items are searched across every hero's slot; GetEquippedColor reads the
        // main player's records and drops colors this progress does not own.
        if (storeItem is CharacterColorInfo)
        {
            for (int i = 0, len = STORE.characters.Length; i < len; i++)
            {
                HeroInfo hero = STORE.characters[i];
                if (storeItem == GetEquippedColor(progress, hero.CharacterId))
                {
                    return true;
                }
            }
            return false;
        }
        else if (storeItem is StageInfo)
        {
            return false; //No Equipped item queue
        }
        else if (storeItem is StoreTaunt)
        {
            for (int i = 0, len = STORE.characters.Length; i < len; i++)
            {
                HeroInfo hero = STORE.characters[i];
                if (storeItem == GetEquippedTaunt(progress, hero.CharacterId))
                {
                    return true;
                }
            }
            return false;
        }
        else if (storeItem is StoreWinPose)
        {
            for (int i = 0, len = STORE.characters.Length; i < len; i++)
            {
                HeroInfo hero = STORE.characters[i];
                if (storeItem == GetEquippedWinPose(progress, hero.CharacterId))
                {
                    return true;
                }
            }
            return false;
        }
        else if (storeItem is StoreTauntEmoji)
        {
            // An emoji counts as equipped if it sits in any of the three slots.
            return storeItem == GetEquippedTauntEmoji(progress, StoreTauntEmoji.EmojiPosition.Left) ||
                   storeItem == GetEquippedTauntEmoji(progress, StoreTauntEmoji.EmojiPosition.Up) ||
                   storeItem == GetEquippedTauntEmoji(progress, StoreTauntEmoji.EmojiPosition.Right);
        }
        else if (storeItem is StorePlayerAvatarIcon)
        {
            // The player-wide slots are compared by id against MainPlayerProgress, not against the
            // progress argument.
            return Singleton<MenuSelections>.Instance.MainPlayerProgress.equippedAvatar == storeItem.storeID;
        }
        else if (storeItem is StoreKnockbackFlyEffect)
        {
            return Singleton<MenuSelections>.Instance.MainPlayerProgress.equippedKnockbackTrail == storeItem.storeID;
        }
        else if (storeItem is StoreKOEffect)
        {
            return Singleton<MenuSelections>.Instance.MainPlayerProgress.equippedKO == storeItem.storeID;
        }
        else if (storeItem is StoreSuperKnockbackEffect)
        {
            return Singleton<MenuSelections>.Instance.MainPlayerProgress.equippedKnockbackSuper == storeItem.storeID;
        }

        return false;
    }

    /// <summary>
    /// Coroutine that shows one dialog per received id in order, waiting each frame until that
    /// dialog's callback clears wait. An id of 0 shows the party-mode unlock dialog instead of an
    /// item; ids that resolve to no item are logged and skipped without waiting. After the whole
    /// list, daily rewards are shown if OnlineHelper flags them.
    /// </summary>
    public IEnumerator ShowReceivedItems(List<int> ids)
    {
        for (int i = 0; i < ids.Count; i++)
        {
            if (ids[i] == 0)
            {
                bool wait = true;
                GameModeHandler.ActiveMenuController.ShowItemUnlockedPartymode(delegate ()
                {
                    wait = false;
                });
                while (wait)
                {
                    yield return null;
                }
            }
            else
            {
                StoreItem receivedItem = GetItem(ids[i]);
                if (receivedItem)
                {
                    bool wait = true;
                    GameModeHandler.ActiveMenuController.ShowItemUnlockedDialog(receivedItem, delegate ()
                    {
                        wait = false;
                    });
                    while (wait)
                    {
                        yield return null;
                    }
                }
                else
                {
                    Debug.LogError("ShowReceivedItems receivedItem null for: " + ids[i]);
                }
            }
        }

        if (OnlineHelper.Instance.NeedToShowDailyRewards)
            BaseMenuController<MainMenuController>.Instance.ShowDailyRewards();
    }

    /// <summary>
    /// Starts ShowReceivedItems as a coroutine on this component, so it stops if this object is
    /// destroyed.
    /// </summary>
    public void ShowReceivedUnlocks (List<int> ids)
    {
        StartCoroutine(ShowReceivedItems(ids));
    }
}
