/*
 * Base asset for store entries, carrying the unlock, visibility, icon, id and rarity data that
 * every item type shares.
 */
using UnityEngine;

[System.Serializable]
public class StoreItem : ScriptableObject
{
    public bool placeholder = false;
    public bool unlockedByDefault = false;
    public bool exclusiveItem = false;
    [SerializeField]
    bool hiddenInStore = false;
    [LocalizedName]
    public string displayName = "Default";
    public Texture2D storeIcon;
    [Header("Store")]
    [Space(10)]
    public int storeID = -1;
    public ItemRarity itemRarity;

    public bool HiddenInStore
    {
        get { return hiddenInStore; }
    }

    /// <summary>
    /// Uses type tests, so subclasses of these three types also count as character items.
    /// </summary>
    public bool IsCharacterItem()
    {
        if (this is CharacterColorInfo || this is StoreTaunt || this is StoreWinPose)
            return true;

        return false;
    }
}
