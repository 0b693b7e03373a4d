/// <summary>
/// Defines the possible rarity types of an item
/// </summary>
public enum ItemRarity
{
    Common,
    Rare,
    Epic,
    Legendary
}
