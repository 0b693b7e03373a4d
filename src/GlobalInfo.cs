/*
 * Global editor-created asset that holds the store, shader variants and the UI, audio, server and
 * misc option groups, plus lookups for a resource path from an asset path and for a level by name.
 */
using System;
using UnityEngine;

[Serializable]
[CreateAssetMenu]
public class GlobalInfo : ScriptableObject
{
    public StoreAllItems store;
    public ShaderVariantCollection globalShaderVariants;

    public UIOptions uiOptions = new UIOptions();
    public AudioOptions audioOptions = new AudioOptions();
    public ServerOptions serverOptions = new ServerOptions();

    public MiscOptions miscOptions = new MiscOptions();

    public static string GetResourcePathFromAssetPath(string assetPath)
    {
        if (!string.IsNullOrEmpty(assetPath))
        {
            int start = assetPath.IndexOf("Resources");
            int close = assetPath.LastIndexOf('.');
            if (start < 0)
            {
                Debug.LogError("Asset not in Resources Folder: " + assetPath);
            }

            // The offset 10 skips "Resources" and the slash after it, and the text ends before the
            // last dot, so "Assets/Game/Resources/Levels/Arena.asset" becomes "Levels/Arena".
            string path = assetPath.Substring(start + 10, close - start - 10);

            return path;
        }

        return null;
    }

    /// <summary>
    /// Scans the store's levels in order and returns the first whose level string equals levelName
    /// exactly, or null when none matches.
    /// </summary>
    public StageInfo GetLevelInfo(string levelName)
    {
        for (int i = 0, n = this.store.levels.Length; i < n; i++)
        {
            if (this.store.levels[i].level == levelName)
            {
                return this.store.levels[i];
            }
        }

        return null;
    }
}
