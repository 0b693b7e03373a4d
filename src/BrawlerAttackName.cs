/*
 * Maps BrawlerAttackType values to short input notations. A/B are buttons, arrows are directions,
 * and "J" prefixes the air moves. The table is built lazily the first time any public member reads
 * it. Get answers "Other" for any type missing from the table.
 */
using System.Collections.Generic;

public static class BrawlerAttackName
{
    /// <summary>
    /// Stays null until the first access through BrawlerAttackNames, MovesCount or Get.
    /// </summary>
    private static Dictionary<BrawlerAttackType, string> brawlerAttackNames;
    public static Dictionary<BrawlerAttackType, string> BrawlerAttackNames
    {
        get
        {
            if (brawlerAttackNames == null) InitDictionary();

            return brawlerAttackNames;
        }
    }

    /// <summary>
    /// Builds a fresh dictionary and replaces any previous one. Dictionary.Add throws on a
    /// duplicate key, so each type can appear only once.
    /// </summary>
    private static void InitDictionary()
    {
        brawlerAttackNames = new Dictionary<BrawlerAttackType, string>();
        brawlerAttackNames.Add(BrawlerAttackType.Attack_Jab1, "A");
        brawlerAttackNames.Add(BrawlerAttackType.Attack_Jab2, "AA");
        brawlerAttackNames.Add(BrawlerAttackType.Attack_Jab3, "AAA");
        brawlerAttackNames.Add(BrawlerAttackType.Attack_Jab_Repeat, "A..A");
        brawlerAttackNames.Add(BrawlerAttackType.Attack_Jab_Special, "A..B");
        brawlerAttackNames.Add(BrawlerAttackType.Attack_Side, "→A");
        brawlerAttackNames.Add(BrawlerAttackType.Attack_U, "↑A");
        brawlerAttackNames.Add(BrawlerAttackType.Attack_D, "↓A");
        brawlerAttackNames.Add(BrawlerAttackType.Attack_Sprint, "→→A");
        brawlerAttackNames.Add(BrawlerAttackType.Attack_Air_N, "JA");
        brawlerAttackNames.Add(BrawlerAttackType.Attack_Air_F, "J→A");
        brawlerAttackNames.Add(BrawlerAttackType.Attack_Air_B, "J←A");
        brawlerAttackNames.Add(BrawlerAttackType.Attack_Air_U, "J↑A");
        brawlerAttackNames.Add(BrawlerAttackType.Attack_Air_D, "J↓A");
        brawlerAttackNames.Add(BrawlerAttackType.Special_N, "B");
        brawlerAttackNames.Add(BrawlerAttackType.Special_Side, "→B");
        brawlerAttackNames.Add(BrawlerAttackType.Special_U, "↑B");
        brawlerAttackNames.Add(BrawlerAttackType.Special_D, "↓B");
        brawlerAttackNames.Add(BrawlerAttackType.Special_Air_N, "JB");
        brawlerAttackNames.Add(BrawlerAttackType.Special_Air_Side, "J→B");
        brawlerAttackNames.Add(BrawlerAttackType.Special_Air_U, "J↑B");
        brawlerAttackNames.Add(BrawlerAttackType.Special_Air_D, "J↓B");
    }

    /// <summary>
    /// Counts the table entries, which is 22 as built by InitDictionary.
    /// </summary>
    public static int MovesCount
    {
        get
        {
            if (brawlerAttackNames == null) InitDictionary();
            return brawlerAttackNames.Count;
        }
    }

    /// <summary>
    /// Example: Attack_Air_B gives "J←A". BrawlerAttackType.Other has no entry, so it falls through
    /// to "Other".
    /// </summary>
    public static string Get(BrawlerAttackType brawlerAttackType)
    {
        if (brawlerAttackNames == null) InitDictionary();

        if (brawlerAttackNames.ContainsKey(brawlerAttackType))
            return brawlerAttackNames[brawlerAttackType];
        else
            return "Other";
    }
}
