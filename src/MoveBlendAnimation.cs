/*
 * Pairs an animation clip with a threshold. MoveInfo.blendAnimations holds an array of these.
 */
using System;
using UnityEngine;

[Serializable]
public class MoveBlendAnimation
{
    public AnimationClip clip;
    public float threshold;
}
