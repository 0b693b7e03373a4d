/*
 * Per-hit runtime state reused across moves: 20 hurt-box slots and a map of receivers. Reset loads
 * a Hit's hurt boxes into the first slots, passes null to the rest, and empties the receiver map.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HitInstance
{
    public HurtBoxInstance[] hurtBoxes;
    public Dictionary<Transform, int> hitReceivers;

    public HitInstance()
    {
        hurtBoxes = new HurtBoxInstance[20];
        for (int i = 0; i < 20; i++)
        {
            hurtBoxes[i] = new HurtBoxInstance();
        }
        hitReceivers = new Dictionary<Transform, int>();
    }

    public void Reset(Hit hit)
    {
        if (hit.hurtBoxes.Length > hurtBoxes.Length)
            throw new ApplicationException("hurtBoxes array too small!");
        for (int i = 0, iLen = hit.hurtBoxes.Length; i < iLen; i++)
        {
            hurtBoxes[i].Reset(hit.hurtBoxes[i]);
        }
        // Clearing the tail means a shorter hit keeps no boxes from a longer one; with 3 hurt
        // boxes, slots 3 to 19 get null.
        for (int i = hit.hurtBoxes.Length; i < 20; i++)
        {
            hurtBoxes[i].Reset(null);
        }
        hitReceivers.Clear();
    }
}
