/*
 * Store item pairing a knockback flight trail effect with its sound.
 */
using UnityEngine;

[System.Serializable]
public class StoreKnockbackFlyEffect : StoreItem
{
    public FxActivator knockbackFlyEffect;
    public SoundEffect soundEffect;
}
