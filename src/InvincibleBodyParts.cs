/*
 * Serializable frame window in which the listed body parts are invincible. completelyInvincible
 * defaults to true. Copied through CloneObject.
 */
using UnityEngine;
using System;

[Serializable]
public class InvincibleBodyParts : ICloneable
{
    public int activeFramesBegin;
    public int activeFramesEnds;
    public bool ignoreBodyColliders;

    public BodyPart[] bodyParts = new BodyPart[0];

    public bool completelyInvincible = true;

    public object Clone()
    {
        return CloneObject.Clone(this);
    }
}
