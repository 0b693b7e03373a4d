/*
 * Three asset bundle groups for a character: menus, gameplay and common.
 */
#pragma warning disable 1591

public enum CharacterAssetBundleType
{
    Menus,
    Gameplay,
    Common,
}


#pragma warning restore 1591
