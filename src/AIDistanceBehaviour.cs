/*
 * Serializable AI tuning for one distance band: a proximity range, default 0 to 100, and
 * probabilities for moving, jumping, crouching and attacking, copied through CloneObject.
 */
using System;

[Serializable]
public class AIDistanceBehaviour : ICloneable
{
    public CharacterDistance characterDistance;
    public int proximityRangeBegins;
    public int proximityRangeEnds = 100;
    public float movingForwardProbability = 0.5f;
    public float movingBackProbability = 0.5f;
    public float jumpingProbability = 0.5f;
    public float crouchProbability = 0.5f;
    public float attackProbability = 0.5f;

    public object Clone()
    {
        return CloneObject.Clone((object)this);
    }
}
