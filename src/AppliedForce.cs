/*
 * Wraps an AnimationForce with flags for how it combines with motion already present, and copies
 * itself through CloneObject.
 */
using System;

[Serializable]
public class AppliedForce : ICloneable
{
    public bool resetPreviousVertical;
    public bool resetPreviousHorizontal;
    public bool resetEveryFrame;
    public bool lerpToZeroOnEnd;

    public AnimationForce force;
 
    public object Clone()
    {
        return CloneObject.Clone(this);
    }
}
