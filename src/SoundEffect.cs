/*
 * One sound cue played from a casting frame, with up to four clip variants, volume and a pitch
 * range. SoundClip picks a variant at random on every read. Soundtrack builds its intro and loop
 * from this type.
 */
using UnityEngine;
using System;

[Serializable]
public class SoundEffect : ICloneable
{
    public int castingFrame;
    public AudioClip audioClip;

    [NonSerialized]
    public bool editorToggle;

    [Tooltip("Extra clips to play randomly between the 2 clips")]
    public AudioClip audioClipV2;
    public AudioClip audioClipV3;
    public AudioClip audioClipV4;

    [Range(0, 1)]
    [Tooltip("Normal volume = 0.8; only go higher for loud sounds")]
    public float volume = 0.8f;
    [Range(0.5f, 1.5f)]
    public float minPitch = 0.9f;
    [Range(0.5f, 1.5f)]
    public float maxPitch = 1.1f;

    public bool stick;
    public bool autoKill;
    public bool isVoiceFX;
    public bool loop;

    /// <summary>
    /// Randomizes only when audioClip and audioClipV2 are both set; otherwise it returns audioClip,
    /// which may be null. audioClipV4 counts only when audioClipV3 is also set.
    /// </summary>
    public AudioClip SoundClip
    {
        get
        {
            if (audioClipV2 != null && audioClip != null)
            {
                float chance = UnityEngine.Random.value;
                if (audioClipV3 != null)
                {
                    if (audioClipV4 != null)
                    {
                        // Four clips split the chance roughly into quarters. Example: a chance of
                        // 0.6 returns audioClipV3.
                        if (chance > 0.75f)
                            return audioClipV4;
                        else if (chance > 0.5f)
                            return audioClipV3;
                        else if (chance > 0.25f)
                            return audioClipV2;
                        else
                            return audioClip;
                    }
                    else
                    {
                        // With three clips, the 0.33 and 0.66 cut points give each about a third.
                        if (chance > 0.66f)
                            return audioClipV3;
                        else if (chance > 0.33f)
                            return audioClipV2;
                        else
                            return audioClip;
                    }
                }
                else
                {
                    // With two clips, a chance above 0.5 picks audioClip and anything else picks
                    // audioClipV2.
                    if (chance > 0.5f)
                        return audioClip;
                    else
                        return audioClipV2;
                }
            }

            return audioClip;
        }
    }

    /// <summary>
    /// Runtime flag; as a property, it is not part of Unity serialization.
    /// </summary>
    public bool casted { get; set; }

    public object Clone()
    {
        return CloneObject.Clone(this);
    }
}
