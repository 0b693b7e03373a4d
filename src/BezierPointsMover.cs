/*
 * Spreads a set of transforms evenly along the BezierCurve on the same object, from startPercent
 * to endPercent, then turns each one toward the next. It runs from the context menu, or in edit
 * mode on every gizmo draw when realTime is set. Awake and the public methods fetch the curve
 * component before using it.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(BezierCurve))]
public class BezierPointsMover : MonoBehaviour
{
    public Transform[] points;
    [Range(0f, 1f)]
    public float startPercent = 0f;
    [Range(0f, 1f)]
    public float endPercent = 1f;
    public bool realTime = false;

    private BezierCurve _curve;
    private bool _initialized = false;

    private void Awake()
    {
        Initialize();
    }

    private void OnDrawGizmos()
    {
        // The points only follow the curve live while the game is not playing.
        if (!Application.isPlaying && realTime)
        {
            UpdatePoints();
        }
    }

    private void Initialize()
    {
        if (_initialized)
        {
            return;
        }

        _curve = GetComponent<BezierCurve>();
    }

    [ContextMenu("Force Curve Refresh")]
    public void ForceCurveUpdate()
    {
        if (!_initialized)
        {
            Initialize();
        }

        _curve.SetDirty();
    }

    [ContextMenu("Update Points")]
    public void UpdatePoints()
    {
        if (!_initialized)
        {
            Initialize();
        }

        var n = points.Length;

        // With one point the step is zero; endPercent below startPercent gives a negative
        // step, clamped to zero so all points share startPercent.
        float percentPerPoint = n > 1 ? (endPercent - startPercent) / (n - 1) : 0f;
        if (percentPerPoint < 0)
        {
            percentPerPoint = 0;
        }
        // With 5 points, start 0.2 and end 0.6, the step is 0.1, giving progress 0.2, 0.3, 0.4,
        // 0.5 and 0.6.
        for (var i = 0; i < n; i++)
        {
            var progress = startPercent + i*percentPerPoint;
            // Progress within 0.01 of either end snaps to exactly 0 or 1, so 0.995 becomes 1.
            if (progress < 0.01f)
            {
                progress = 0f;
            }
            else if ((1f - progress) < 0.01f)
            {
                progress = 1f;
            }
            // If the curve lookup or the position assignment throws, that point keeps its old
            // position and the loop moves on.
            try
            {
                var point = _curve.GetPointAt(progress);
                points[i].transform.position = point;
            }
            catch (Exception)
            {

            }

        }

        // Rotation is a separate pass after all positions are set, so each point aims at its
        // successor's new position.
        for (int i = 0; i < n; i++)
        {
            if (i < n - 1) { 
                // The mover's right axis serves as the up hint, so the roll of the chain follows
                // this object's orientation.
                points[i].LookAt(points[i+1], transform.right);
            }
            else if (i > 0)
            {
                // The last point has no successor and copies its neighbour's rotation; a single
                // point keeps its own rotation.
                points[i].rotation = points[i-1].rotation;
            }
        }
    }
}
