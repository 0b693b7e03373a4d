/*
 * Describes the animation and effects of one basic move, identified by its BasicMoveReference. It
 * has up to four clips, each with its own hash and speed. CloneAnimationDataFrom copies the clip
 * data from another entry. IsBlendTree and UsesIndividualClipEffects classify the move by its
 * reference alone.
 */
using System;
using UnityEngine;


using Newtonsoft;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json;
using UnityEngine.Audio;
using System.Linq;

[Serializable]
public class BasicMoveInfo : ICloneable
{
    public BasicMoveReference reference;

    public AnimationClip clip1;
    public AnimationClip clip2;
    public AnimationClip clip3;
    public AnimationClip clip4;

    public int hash1;
    public int hash2;
    public int hash3;
    public int hash4;
    public float clip1Speed = 1;
    public float clip2Speed = 1;
    public float clip3Speed = 1;
    public float clip4Speed = 1;
    public bool autoSpeed = true;
    public bool blendBetweenStateClips = true;

    public SoundEffect[] soundEffects = new SoundEffect[0];
    public SoundEffect[] soundEffects2 = new SoundEffect[0];
    public AnimationParticleEffect[] particleEffects = new AnimationParticleEffect[0];
    public AnimationParticleEffect[] particleEffects2 = new AnimationParticleEffect[0];

    /// <summary>
    /// The two custom FAF values have different defaults, so each must be set separately.
    /// </summary>
    public int customFAF = -10;
    public int customFAF2 = -1;

    public AnimationWrapMode wrapMode;

    public BlendingRules blendInRules;
    public BlendingRules blendOutRules;

    public AudioMixerGroup soundOutput;

    public BasicMoveReference cloneAnimationReference;
    public bool cloneAnimation;

    /// <summary>
    /// These editor toggles are not serialized, so they revert to false whenever the object is
    /// loaded or cloned through serialization.
    /// </summary>
    [NonSerialized]
    public bool particleEffectsToggle;
    [NonSerialized]
    public bool particleEffectsToggle2;
    [NonSerialized]
    public bool soundEffectsToggle;
    [NonSerialized]
    public bool soundEffectsToggle2;

    public object Clone()
    {
        return CloneObject.Clone(this);
    }

    /// <summary>
    /// Copies the clips, hashes, speeds, wrap mode, autoSpeed and the blend flag. It does not copy
    /// the reference, the sound and particle effects, the blending rules or soundOutput. The clip
    /// assignments share the same AnimationClip objects rather than duplicating them.
    /// </summary>
    public void CloneAnimationDataFrom(BasicMoveInfo from)
    {
        clip1 = from.clip1;
        clip2 = from.clip2;
        clip3 = from.clip3;
        clip4 = from.clip4;

        hash1 = from.hash1;
        hash2 = from.hash2;
        hash3 = from.hash3;
        hash4 = from.hash4;

        wrapMode = from.wrapMode;
        autoSpeed = from.autoSpeed;
        clip1Speed = from.clip1Speed;
        clip2Speed = from.clip2Speed;
        clip3Speed = from.clip3Speed;
        clip4Speed = from.clip4Speed;
        blendBetweenStateClips = from.blendBetweenStateClips;
    }

    /// <summary>
    /// Returns the enum name of reference, for example "Locomotion".
    /// </summary>
    public override string ToString()
    {
        return reference.ToString();
    }

    /// <summary>
    /// True for exactly six references. Every other reference counts as a single-clip state.
    /// </summary>
    public bool IsBlendTree
    {
        get
        {
            return reference == BasicMoveReference.Locomotion || reference == BasicMoveReference.JumpUp
                || reference == BasicMoveReference.JumpFall || reference == BasicMoveReference.JumpDoubleUp
                || reference == BasicMoveReference.JumpDoubleFall || reference == BasicMoveReference.HurtKnockbackLauncherLoop;
        }
    }

    public bool UsesIndividualClipEffects
    {
        get
        {
            return reference == BasicMoveReference.TurnSprint;
        }
    }

    /// <summary>
    /// An index of 2, 3 or 4 selects that clip's speed. Any other value, including 0 or 5, falls
    /// back to clip1Speed.
    /// </summary>
    public float GetAnimationSpeed(int animationIndex = 1)
    {
        switch(animationIndex)
        {
            case 2: return clip2Speed;
            case 3: return clip3Speed;
            case 4: return clip4Speed;
            default: return clip1Speed;
        }
    }
}
