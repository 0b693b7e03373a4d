/*
 * Holds the settings of a force tied to a frame range, and turns its direction and magnitude into
 * per-axis components. The two getters normalize direction and then scale it by the shared
 * magnitude, or by an axis-specific magnitude when separateAxisMagnitudes is set. Copying is
 * delegated to CloneObject.Clone.
 */
using UnityEngine;
using System;

[Serializable]
public class AnimationForce : ICloneable
{
    public int startFrame;
    public int endFrame;

    public Vector2 direction;
    public float magnitude;

    public bool useCharge;
    public bool directionOfControllerInput;
    public bool lerpDirectionOnControllerInput;
    public AnimationCurve directionOfControllerLerpSpeed;
    public bool magnitudeOfControllerInput;

    public bool separateAxisMagnitudes;
    public float magnitudeOnX;
    public float magnitudeOnY;

    public float maxMagnitude;

    public float angleRange;
    public float defaultAngle;
    public float angle;

    public bool useBlackMagicAngle;
    public bool directionRelativeToCharacterPositions;
    public float blackMagicAngleAir;
    public float blackMagicMaxAngle;
    public float blackMagicMinAngle;

    public AnimationCurve magnitudeCurve;
    public AnimationCurve magnitudeCurveX;
    public AnimationCurve magnitudeCurveY;

    public object Clone()
    {
        return CloneObject.Clone(this);
    }

    public float GetForceOnX
    {
        get
        {
            // Only the x component of the scaled vector is returned, so magnitudeOnY plays no part
            // here. Example: direction (3,4) normalizes to (0.6,0.8), and with magnitudeOnX 10
            // this gives (6,8), so the result is 6. A zero direction normalizes to zero and gives
            // 0.
            if (separateAxisMagnitudes)
                return (direction.normalized * magnitudeOnX).x;
            else
                return (direction.normalized * magnitude).x;
        }
    }
    public float GetForceOnY
    {
        get
        {
            // This mirrors GetForceOnX but keeps the y component. Example: direction (3,4) with
            // magnitudeOnY 10 gives 0.8 × 10 = 8. In this getter magnitudeOnX plays no part.
            if (separateAxisMagnitudes)
                return (direction.normalized * magnitudeOnY).y;
            else
                return (direction.normalized * magnitude).y;
        }
    }
}
