/*
 * Serializable armor data: a frame window, an optional hit-effect override, absorption counts, and
 * a list of excluded body parts that starts empty.
 */
using System;

[Serializable]
public class ArmorOptions
{
    public int activeFramesBegin;
    public int activeFramesEnds;

    public bool overrideHitEffects;
    public HitTypeOptions hitEffects;

    public int hitAbsorption;
    public int damageAbsorption;
    public BodyPart[] nonAffectedBodyParts = new BodyPart[0];
}
