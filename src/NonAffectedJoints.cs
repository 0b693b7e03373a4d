/*
 * Serializable joint entry that holds a body part and an effect value, copied through CloneObject.
 */
using System;
using UnityEngine;

[Serializable]
public class NonAffectedJoints : ICloneable
{
    public Transform joint;
    public BodyPart bodyPart;
    public float effect;

    public object Clone()
    {
        return CloneObject.Clone((object)this);
    }
}
