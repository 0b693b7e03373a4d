/*
 * Draws the BezierCurve on the same object as a LineRenderer polyline, sampled at `resolution`
 * evenly spaced parameters. It can draw only the first `percent` of the curve. It refreshes from
 * the context menu, or in edit mode on every gizmo draw when realTime is set.
 */
using UnityEngine;

[RequireComponent(typeof(BezierCurve))]
[RequireComponent(typeof(LineRenderer))]
public class BezierRenderer : MonoBehaviour
{
    public int resolution = 30;
    [Range(0f, 1f)]
    public float percent = 1f;
    public bool realTime = true;

    private BezierCurve _curve;
    private LineRenderer _renderer;
    private bool _initialized = false;

    private void Awake()
    {
        Initialize();
    }

    private void OnDrawGizmos()
    {
        if (!Application.isPlaying && realTime)
        {
            UpdateRenderer();
        }
    }

    private void Initialize()
    {
        if (_initialized)
        {
            return;
        }
        _curve = GetComponent<BezierCurve>();
        _renderer = GetComponent<LineRenderer>();
    }

    [ContextMenu("Update Renderer")]
    public void UpdateRenderer()
    {
        if (!_initialized)
        {
            Initialize();
        }

        // Resolution 30 with percent 0.4 gives round(11.6) + 1, which is 13 vertices.
        var displayPoints = Mathf.RoundToInt((resolution - 1)*percent) + 1;
        _renderer.SetVertexCount(displayPoints);

        // The step depends only on the full resolution, so a partial percent cuts the curve short
        // instead of compressing it. With resolution 30, vertex 12 sits at 12/29, about 0.414.
        var stepPercent = 1f/(resolution - 1);
        for (var i = 0; i < displayPoints; i++)
        {
            var progress = i*stepPercent;
            var point = _curve.GetPointAt(progress);
            _renderer.SetPosition(i,point);
        }
    }
}
