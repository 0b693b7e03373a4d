using UnityEngine;
using System;

[System.Serializable]
public class AIInstructionsSet : ICloneable
{
    public ScriptableObject aiInfo;
    public AIBehavior behavior;

    /// <summary>
    /// This defers to CloneObject.Clone; callers cast the result back to AIInstructionsSet.
    /// </summary>
    public object Clone()
    {
        return CloneObject.Clone(this);
    }
}
