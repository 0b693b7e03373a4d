/*
 * Defines a gear store item that maps each character to a prefab, the body part it mounts on and
 * the meshes to show or hide.
 */
using UnityEngine;

public class StoreGear : StoreItem
{
    public static StoreGear GetGearById(int id)
    {
        // Scans the configured gears linearly; the first matching storeID wins, and the result is
        // null when none match.
        for (int i = 0, j = EntryPoint.GLOBAL_CONFIG.store.gears.Length; i < j; i++)
        {
            StoreGear storeGear = EntryPoint.GLOBAL_CONFIG.store.gears[i];
            if (id == storeGear.storeID)
                return storeGear;
        }

        return null;
    }

    [System.Serializable]
    public struct ShowHideMesh
    {
        public int meshIndex;
        public bool show;
    }

    [System.Serializable]
    public struct CharacterItemMapping
    {
        public CharacterID character;
        public BodyPart mountingPoint;
        public GameObject gear;
        public ShowHideMesh[] meshesShowHide;
    }

    public CharacterItemMapping[] gearSetup;
}
