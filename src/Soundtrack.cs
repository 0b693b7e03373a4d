/*
 * Pairs an intro and a loop SoundEffect. The constructor creates both with volume 1 and pitch
 * fixed at 1, overriding SoundEffect's defaults of 0.8 volume and a 0.9–1.1 pitch range. Copying
 * goes through CloneObject.
 */
using UnityEngine;
using System;

[Serializable]
public class Soundtrack : ICloneable
{
    public SoundEffect intro;
    public SoundEffect loop;

    public Soundtrack()
    {
        intro = new SoundEffect {
            volume = 1,
            minPitch = 1,
            maxPitch = 1
        };

        loop = new SoundEffect {
            volume = 1,
            minPitch = 1,
            maxPitch = 1
        };
    }

    public object Clone()
    {
        return CloneObject.Clone(this);
    }
}
