/*
 * Declares an inventory struct holding unlocked item ids plus per-character shard and
 * per-pinata-type counts.
 */
using System.Collections.Generic;
using UnityEngine;

public class ProgressionStructures
{
    public struct StoreInventory
    {
        int[] itemsUnlocked;

        Dictionary<CharacterID, int> unlockedShardsPerCharacter;

        Dictionary<Pinata.PinataType2, int> pinatasCount;
    }
}
