/*
 * Bundle asset holding a party mode's special hit effect, extra assets and four sound slots.
 */
using UnityEngine;
using System;

public class PartyGameModeHolder : ScriptableObject
{
    public HitTypeOptions specialHitEffect;
    public UnityEngine.Object[] assets;
    public SoundEffect customSoundEffects1;
    public SoundEffect customSoundEffects2;
    public SoundEffect customSoundEffects3;
    public SoundEffect customSoundEffects4;
}
