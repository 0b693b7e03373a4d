/*
 * Serializable frame window in which gear is disabled, copied through CloneObject.
 */
using System;

[Serializable]
public class DisableGear : ICloneable
{
    public int disableFrameBegin;
    public int disableFrameEnds;

    public object Clone()
    {
        return CloneObject.Clone(this);
    }
}
