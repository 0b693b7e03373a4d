/*
 * Holds per-force bookkeeping for a running move: last controller and force directions plus a cast
 * flag, most of it cleared by Reset.
 */
using UnityEngine;

public class AppliedForceChanges
{
    public Vector2? lastControllerDirection;
    public bool lastControllerDirectionCharacterFacingRight;
    public bool casted;

    public Vector2? lastForceDirection;

    public AppliedForceChanges()
    {
    }

    public void Reset()
    {
        lastControllerDirection = null;
        lastForceDirection = null;
        casted = false;
    }
}
