/*
 * Pairs an enabled toggle with a conditions array, empty by default, and an AIBoolean; Clone
 * forwards to CloneObject.Clone(this, true).
 */
using System;
using UnityEngine;

[Serializable]
public class AIEvent : ICloneable
{
    public bool                 enabled = true;

    public AICondition[]        conditions = new AICondition[0];

    public AIBoolean            boolean;

    [HideInInspector]
    public bool                 conditionsToggle;

    public object Clone()
    {
        return CloneObject.Clone(this, true);
    }
}
