/*
 * Describes one stage as a store item with its scene, artwork and flags, plus a lookup by enum
 * name.
 */
using UnityEngine;

[System.Serializable]
public class StageInfo : StoreItem
{
    public enum StageName
    {
        NotSet,
        Jungle,
        BurningJungle,
        JungleNight
    }

    /// <summary>
    /// Scans store.levels in order and returns the first stage whose stageName matches, or null if
    /// none does; stages left at NotSet also match a NotSet query.
    /// </summary>
    public static StageInfo GetByName(StageName name)
    {
        foreach (StageInfo level in EntryPoint.GLOBAL_CONFIG.store.levels)
        {
            if (level.stageName == name)
                return level;
        }
        return null;
    }

    [System.NonSerialized]
    public bool soundtracksToggle = false;

    public string level;
    public Texture2D menuBackground;
    public Texture2D loadingScreenBackground;
    public Texture2D levelSelectLargeThumb;
    [RequiredBool(true)]
    public bool includedInBuild;
    public bool excludedFromCompetitive = false;
    public Color levelSelectHighlight = Color.red;
    public StageName stageName = StageName.NotSet;

    public ShaderVariantCollection shaderVariant;

    public Vector3 meteorSpawnPosition = new Vector3(0, 20, 0);

}
