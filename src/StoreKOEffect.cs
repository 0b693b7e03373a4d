/*
 * Store item pairing a KO visual effect and its sound with a duration override.
 */
using UnityEngine;

[System.Serializable]
public class StoreKOEffect : StoreItem
{
    public FxActivator koEffect;
    public SoundEffect soundKO;
    public float durationOverwrite = 0.5f;
}
