/*
 * Serializable record that, from castingFrame on, sets the listed body parts visible or hidden.
 * Flags control what happens on move exit.
 */
using System;

[Serializable]
public class BodyPartVisibilityChange : ICloneable
{
    public int castingFrame;
    public bool visible;
    public bool disableOnMoveExit;
    public bool enableOnMoveExit;

    public BodyPart[] bodyParts = new BodyPart[0];

    public object Clone()
    {
        return CloneObject.Clone(this);
    }
}
