/*
 * Serializable pull-in setting that links a character body part to an enemy body part, with speed,
 * target distance and a stand flag, copied through CloneObject.
 */
using UnityEngine;
using System;

[Serializable]
public class PullIn : ICloneable
{
    public BodyPart characterBodyPart;
    public BodyPart enemyBodyPart;

    [HideInInspector]
    public Vector3 position;

    public int speed = 50;

    public bool forceStand = true;
    public float targetDistance = 0.5f;

    public object Clone()
    {
        return CloneObject.Clone((object)this);
    }
}
