/*
 * Serializable blocking region tied to a body part and active between two frame numbers, shaped by
 * a rectangle or a radius, with an offset and a hidden runtime position.
 */
using System;
using UnityEngine;

[Serializable]
public class BlockArea
{
    public int activeFramesBegin;
    public int activeFramesEnds;

    public BodyPart bodyPart;

    public HitBoxShape shape;

    public bool followXBounds;
    public bool followYBounds;

    public Vector2 offSet;
    [HideInInspector]
    public Vector3 position;

    public Rect rect = new Rect(0, 0, 4, 4);
    public float radius = 0.5f;
}
