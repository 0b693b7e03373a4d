/*
 * Holds every store catalog array and the loot textures as one asset, and looks up heroes by
 * character id or by store id by scanning the characters array.
 */
using UnityEngine;

[System.Serializable]
public class StoreAllItems : ScriptableObject
{
    public Texture2D textureLootCoins;
    public Texture2D textureLootGems;
    public Texture2D textureLootPinataHeroes;
    public Texture2D textureLootPinataVisuals;
    public Texture2D textureLootPinataTaunts;
    public Texture2D textureMasteryTitle;

    /// <summary>
    /// These attributes apply to the characters field below, placing a heading and a gap above it
    /// in the inspector.
    /// </summary>
    [Header("Use Store Editor Window to Add & Edit Items")]
    [Space(100)]

    public HeroInfo[] characters = new HeroInfo[0];

    public StageInfo[] levels = new StageInfo[0];

    public StoreTaunt[] taunts = new StoreTaunt[0];

    public StoreWinPose[] winPoses = new StoreWinPose[0];

    public StoreTauntEmoji[] tauntEmojis = new StoreTauntEmoji[0];

    public StorePlayerAvatarIcon[] avatarIcons = new StorePlayerAvatarIcon[0];

    public StoreKnockbackFlyEffect[] effectsKnockbackFlyTrails = new StoreKnockbackFlyEffect[0];

    public StoreKOEffect[] effectsKO = new StoreKOEffect[0];

    public StoreSuperKnockbackEffect[] effectsSuperKnockback = new StoreSuperKnockbackEffect[0];

    public StoreGear[] gears = new StoreGear[0];

    /// <summary>
    /// Returns the position of the first hero whose CharacterId equals the argument under
    /// case-sensitive comparison; null or empty input and no match both give -1.
    /// </summary>
    public int GetHeroIndex(string characterId)
    {
        if (string.IsNullOrEmpty(characterId))
            return -1;

        for (int i = 0, j = characters.Length; i < j; i++)
        {
            if (characterId.Equals(characters[i].CharacterId))
                return i;

        }
        return -1;
    }

    public HeroInfo GetHeroInfo(string characterId)
    {
        if (string.IsNullOrEmpty(characterId))
            return null;

        for (int i = 0, j = characters.Length; i < j; i++)
        {
            HeroInfo heroInfo = characters[i];
            if (characterId.Equals(heroInfo.CharacterId))
                return heroInfo;
        }
        return null;
    }

    /// <summary>
    /// Has no guard for empty input; since storeID defaults to -1, passing -1 returns the first
    /// hero whose id was never assigned.
    /// </summary>
    public HeroInfo GetHeroInfoByStoreId(int storeId)
    {
        for (int i = 0, j = characters.Length; i < j; i++)
        {
            HeroInfo heroInfo = characters[i];
            if (heroInfo.storeID == storeId)
                return heroInfo;
        }
        return null;
    }
}
