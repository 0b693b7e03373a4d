/*
 * Renders a ribbon trail behind a chain of transforms, with one spline and one mesh object for
 * each adjacent pair of points. Snapshots of every point's position are kept newest-first in
 * mSnapshotList. Each frame, Update refreshes the head snapshot, records a new one and rebuilds
 * each spline's control points from the midpoint and span of its pair. Once per UpdateInterval,
 * UpdateVertex samples each spline into three vertices per step across the pair's width.
 * LateUpdate then calls each vertex pool's own LateUpdate. Initialize must run before Activate,
 * which collapses the trail to the current pose; StopSmoothly shortens the sampled length until
 * Deactivate hides the meshes.
 */
using System;
using System.Linq;
using UnityEngine;
using Xft;

public class XWeaponTrailAdvanced : MonoBehaviour
{
    /// <summary>
    /// Holds one snapshot: the world positions of the trail points at one moment, indexed the same
    /// way as points.
    /// </summary>
    public class Element
    {
        public Vector3[] points;

        public Element(Vector3[] points)
        {
            this.points = points;
        }

        public Element()
        {
        }
    }

    /// <summary>
    /// Ordered trail points; each pair i, i+1 forms one strip, so n points give n-1 meshes, splines
    /// and widths.
    /// </summary>
    public Transform[] points;

    public Material MyMaterial;

    /// <summary>
    /// Has points.Length entries, but only the first n-1 are set, each to the distance between
    /// point i and point i+1 at Initialize; used as the strip width.
    /// </summary>
    protected float[] mTrailWidths;

    /// <summary>
    /// Cap on the snapshot count, and the number of control points each spline is built with.
    /// </summary>
    public int MaxFrame = 14;

    /// <summary>
    /// Samples per spline; each sample gives three vertices, and each gap between samples gives 12
    /// indices (four triangles).
    /// </summary>
    public int Granularity = 60;

    public float Fps = 60f;

    public Color MyColor = Color.white;

    protected XWeaponTrailAdvanced.Element mHeadElem = new XWeaponTrailAdvanced.Element();

    protected Spline[] mSplines;

    protected bool mIsFading;

    /// <summary>
    /// Stays at 1 while not fading and falls toward 0 during a fade; it scales how far along each
    /// spline vertices are sampled.
    /// </summary>
    protected float mFadeT = 1f;

    protected float mFadeTime = 1f;

    protected float mElapsedTime;

    protected float mFadeElapsedime;

    protected GameObject[] mMeshObjs;

    protected VertexPool[] mVertexPools;

    protected VertexPool.VertexSegment[] mVertexSegments;

    protected MeshRenderer[] meshRenderers;

    protected MeshFilter[] meshFilters;

    protected bool mInited;

    protected bool mActivated;

    /// <summary>
    /// Index 0 is the live head, updated in place every frame; index 1 is the newest recorded
    /// snapshot and the last index the oldest.
    /// </summary>
    protected System.Collections.Generic.List<XWeaponTrailAdvanced.Element> mSnapshotList = new System.Collections.Generic.List<XWeaponTrailAdvanced.Element>();

    public MeshRenderer[] MeshRenderers
    {
        get
        {
            return this.meshRenderers;
        }
    }

    /// <summary>
    /// Seconds between vertex rebuilds; at Fps 60 this is about 0.0167.
    /// </summary>
    public float UpdateInterval
    {
        get
        {
            return 1f / this.Fps;
        }
    }

    public float[] TrailWidths
    {
        get
        {
            return this.mTrailWidths;
        }
    }

    /// <summary>
    /// Guarded by mInited, so repeat calls do nothing. Meshes come first, then two snapshots, then
    /// MaxFrame control points per spline for RefreshSpline to fill.
    /// </summary>
    public void Initialize()
    {
        if (!this.mInited)
        {
            this.mTrailWidths = new float[this.points.Length];
            // The last entry is skipped because it has no point i+1.
            for (int i = 0; i < this.mTrailWidths.Length - 1; i++)
            {
                this.mTrailWidths[i] = (this.points[i].position - this.points[i + 1].position).magnitude;
            }
            this.InitMeshObj();
            this.InitOriginalElements();
            this.InitSpline();
            this.RefreshSpline();
            this.mInited = true;
        }
    }

    private void InitSpline()
    {
        // Every control point starts at the pair's current midpoint with the pair's span as
        // normal, so a fresh trail has no length until snapshots spread them apart.
        this.mSplines = new Spline[this.points.Length - 1];
        for (int i = 0; i < this.points.Length - 1; i++)
        {
            this.mSplines[i] = new Spline();
            this.mSplines[i].Granularity = this.Granularity;
            this.mSplines[i].Clear();
            for (int j = 0; j < this.MaxFrame; j++)
            {
                this.mSplines[i].AddControlPoint((this.points[i].position + this.points[i + 1].position) / 2f, this.points[i + 1].position - this.points[i].position);
            }
        }
    }

    /// <summary>
    /// Only the first mSnapshotList.Count control points are overwritten; the rest keep their older
    /// values. Points at (0,0,0) and (0,2,0) give position (0,1,0) and normal (0,2,0).
    /// </summary>
    private void RefreshSpline()
    {
        for (int i = 0; i < this.points.Length - 1; i++)
        {
            for (int j = 0; j < this.mSnapshotList.Count; j++)
            {
                this.mSplines[i].ControlPoints[j].Position = (this.mSnapshotList[j].points[i + 1] + this.mSnapshotList[j].points[i]) / 2f;
                this.mSplines[i].ControlPoints[j].Normal = this.mSnapshotList[j].points[i + 1] - this.mSnapshotList[j].points[i];
            }
            this.mSplines[i].RefreshSpline();
        }
    }

    /// <summary>
    /// Keeps the list length but replaces every snapshot with the current positions, collapsing the
    /// trail to a single pose.
    /// </summary>
    private void ResetAllElements()
    {
        for (int i = 0; i < this.mSnapshotList.Count; i++)
        {
            this.mSnapshotList[i] = new XWeaponTrailAdvanced.Element(this.PositionFromTransform(this.points));
        }
    }

    /// <summary>
    /// Starts with two snapshots: the head at index 0 and a first recorded one at index 1.
    /// </summary>
    private void InitOriginalElements()
    {
        this.mSnapshotList.Clear();
        this.mSnapshotList.Add(new XWeaponTrailAdvanced.Element(this.PositionFromTransform(this.points)));
        this.mSnapshotList.Add(new XWeaponTrailAdvanced.Element(this.PositionFromTransform(this.points)));
    }

    /// <summary>
    /// Only sets state; UpdateFade advances the fade, and Update stops recording snapshots while
    /// mIsFading is set.
    /// </summary>
    public void StopSmoothly(float fadeTime)
    {
        this.mIsFading = true;
        this.mFadeTime = fadeTime;
    }

    /// <summary>
    /// Creates one hidden GameObject per pair, each with its own mesh and vertex pool. It reserves
    /// Granularity*3 vertices and (Granularity-1)*12 indices, e.g. 180 vertices and 708 indices for
    /// Granularity 60.
    /// </summary>
    private void InitMeshObj()
    {
        this.mMeshObjs = new GameObject[this.points.Length - 1];
        this.mVertexPools = new VertexPool[this.points.Length - 1];
        this.mVertexSegments = new VertexPool.VertexSegment[this.points.Length - 1];
        this.meshRenderers = new MeshRenderer[this.points.Length - 1];
        this.meshFilters = new MeshFilter[this.points.Length - 1];
        for (int i = 0; i < this.points.Length - 1; i++)
        {
            this.mMeshObjs[i] = new GameObject("_Xmesh: " + base.gameObject.name + "_" + i);
            this.mMeshObjs[i].layer = base.gameObject.layer;
            this.mMeshObjs[i].SetActive(false);
            this.meshFilters[i] = this.mMeshObjs[i].AddComponent<MeshFilter>();
            this.meshRenderers[i] = this.mMeshObjs[i].AddComponent<MeshRenderer>();
            this.meshRenderers[i].shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            this.meshRenderers[i].receiveShadows = false;
            this.meshRenderers[i].GetComponent<Renderer>().sharedMaterial = this.MyMaterial;
            Mesh mesh = new Mesh();
            mesh.name = "TrailMesh" + i;
            this.meshFilters[i].sharedMesh = mesh;
            this.mVertexPools[i] = new VertexPool(this.meshFilters[i].sharedMesh, this.MyMaterial);
            this.mVertexSegments[i] = this.mVertexPools[i].GetVertices(this.Granularity * 3, (this.Granularity - 1) * 12);
        }
        this.UpdateIndices();
    }

    /// <summary>
    /// For each step j, the three vertices at j*3 (plus side, center, minus side) join the three at
    /// (j+1)*3 by four triangles. Two span the plus-side and center columns and two span the center
    /// and minus-side columns. For j=0, indices from IndexStart link VertStart..VertStart+2 to
    /// VertStart+3..VertStart+5.
    /// </summary>
    private void UpdateIndices()
    {
        for (int i = 0; i < this.points.Length - 1; i++)
        {
            VertexPool pool = this.mVertexSegments[i].Pool;
            for (int j = 0; j < this.Granularity - 1; j++)
            {
                int num = this.mVertexSegments[i].VertStart + j * 3;
                int num2 = this.mVertexSegments[i].VertStart + (j + 1) * 3;
                int num3 = this.mVertexSegments[i].IndexStart + j * 12;
                pool.Indices[num3] = num2;
                pool.Indices[num3 + 1] = num2 + 1;
                pool.Indices[num3 + 2] = num;
                pool.Indices[num3 + 3] = num2 + 1;
                pool.Indices[num3 + 4] = num + 1;
                pool.Indices[num3 + 5] = num;
                pool.Indices[num3 + 6] = num2 + 1;
                pool.Indices[num3 + 7] = num2 + 2;
                pool.Indices[num3 + 8] = num + 1;
                pool.Indices[num3 + 9] = num2 + 2;
                pool.Indices[num3 + 10] = num + 2;
                pool.Indices[num3 + 11] = num + 1;
            }
            // Marks the index array as changed for the pool.
            pool.IndiceChanged = true;
        }
    }

    /// <summary>
    /// The delay uses WaitForSeconds, so it runs on scaled game time.
    /// </summary>
    public void ActivateDelayed(float delay)
    {
        base.StartCoroutine(this.ActivateDelayedCR(delay));
    }

    private System.Collections.IEnumerator ActivateDelayedCR(float timeout)
    {
        // Waits for the given delay before activating.
        yield return new WaitForSeconds(timeout);
        this.Activate();
    }

    /// <summary>
    /// Returns at once while GameplayController.IsSkippingReplay is set. If meshes have not been
    /// built, it builds them and returns without setting mActivated. Otherwise it shows the meshes,
    /// resets fade state and collapses snapshots to the current pose. It then rebuilds the splines
    /// and writes vertices once, so the first visible frame shows no leftover trail.
    /// </summary>
    public void Activate()
    {
        if (GameplayController.IsSkippingReplay)
        {
            return;
        }
        if (this.mMeshObjs == null)
        {
            this.InitMeshObj();
        }
        else
        {
            this.mActivated = true;
            for (int i = 0; i < this.points.Length - 1; i++)
            {
                if (this.mMeshObjs[i] != null)
                {
                    this.mMeshObjs[i].SetActive(true);
                }
            }
            this.mFadeT = 1f;
            this.mIsFading = false;
            this.mFadeTime = 1f;
            this.mFadeElapsedime = 0f;
            this.mElapsedTime = 0f;
            this.ResetAllElements();
            for (int j = 0; j < this.points.Length - 1; j++)
            {
                this.mSplines[j].Clear();
            }
            this.InitSpline();
            this.RefreshSpline();
            this.UpdateIndices();
            this.UpdateVertex();
        }
    }

    /// <summary>
    /// Hides the meshes and stops the work in Update and LateUpdate; snapshots and splines stay
    /// until the next Activate resets them.
    /// </summary>
    public void Deactivate()
    {
        this.mActivated = false;
        for (int i = 0; i < this.points.Length - 1; i++)
        {
            if (this.mMeshObjs[i] != null)
            {
                this.mMeshObjs[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Copies the current world positions into a new array, so a stored snapshot does not move with
    /// the transforms later.
    /// </summary>
    private Vector3[] PositionFromTransform(Transform[] transforms)
    {
        return Enumerable.Select<Transform, Vector3>(transforms, (Transform x) => x.position).ToArray<Vector3>();
    }

    /// <summary>
    /// Builds everything at load; the meshes stay hidden until Activate.
    /// </summary>
    private void Awake()
    {
        this.Initialize();
    }

    /// <summary>
    /// Snapshots are recorded every frame, but vertices are rebuilt only after UpdateInterval has
    /// passed. Subtracting the interval keeps the remainder: at Fps 60, a 0.02 s frame carries
    /// about 0.0033 s over. At most one rebuild happens per frame.
    /// </summary>
    private void Update()
    {
        if (this.mInited && this.mActivated)
        {
            if (this.mMeshObjs == null)
            {
                this.InitMeshObj();
            }
            else
            {
                if (!this.mIsFading)
                {
                    // While fading, snapshots freeze and the trail shortens through mFadeT
                    // instead.
                    this.UpdateHeadElem();
                    this.RecordCurElem();
                    this.RefreshSpline();
                }
                this.mElapsedTime += Time.deltaTime;
                if (this.mElapsedTime >= this.UpdateInterval)
                {
                    this.mElapsedTime -= this.UpdateInterval;
                    this.UpdateFade();
                    this.UpdateVertex();
                }
            }
        }
    }

    /// <summary>
    /// Runs after Update has written this frame's vertices, so each pool works on current data.
    /// </summary>
    private void LateUpdate()
    {
        if (this.mInited && this.mActivated)
        {
            for (int i = 0; i < this.points.Length - 1; i++)
            {
                this.mVertexPools[i].LateUpdate();
            }
        }
    }

    /// <summary>
    /// Inserting at index 1 keeps the head at 0. Once MaxFrame is reached, the oldest snapshot is
    /// dropped first, so the count never exceeds MaxFrame; with 14 that is the head plus 13
    /// recorded snapshots.
    /// </summary>
    private void RecordCurElem()
    {
        XWeaponTrailAdvanced.Element item = new XWeaponTrailAdvanced.Element(this.PositionFromTransform(this.points));
        if (this.mSnapshotList.Count < this.MaxFrame)
        {
            this.mSnapshotList.Insert(1, item);
        }
        else
        {
            this.mSnapshotList.RemoveAt(this.mSnapshotList.Count - 1);
            this.mSnapshotList.Insert(1, item);
        }
    }

    private void UpdateHeadElem()
    {
        this.mSnapshotList[0].points = this.PositionFromTransform(this.points);
    }

    /// <summary>
    /// Adds the current frame's Time.deltaTime on each call, and mFadeT = 1 - elapsed/fadeTime.
    /// With fadeTime 0.5 and 0.25 s elapsed, mFadeT is 0.5; Deactivate runs once it drops below 0.
    /// </summary>
    private void UpdateFade()
    {
        if (this.mIsFading)
        {
            this.mFadeElapsedime += Time.deltaTime;
            float num = this.mFadeElapsedime / this.mFadeTime;
            this.mFadeT = 1f - num;
            if (this.mFadeT < 0f)
            {
                this.Deactivate();
            }
        }
    }

    /// <summary>
    /// For sample j, the spline is read at j/Granularity times mFadeT, so a fade samples an ever
    /// shorter stretch from the spline's start. The three vertices sit at center plus half the
    /// width along the normalized spline normal, at center, and at center minus it. UV x runs 0,
    /// 0.5, 1 across; UV y stays j/Granularity, so the whole texture fits the shrinking strip. With
    /// Granularity 60, j=30 and mFadeT 0.5, the spline is read at 0.25 and v is 0.5.
    /// </summary>
    private void UpdateVertex()
    {
        for (int i = 0; i < this.points.Length - 1; i++)
        {
            VertexPool pool = this.mVertexSegments[i].Pool;
            for (int j = 0; j < this.Granularity; j++)
            {
                int num = this.mVertexSegments[i].VertStart + j * 3;
                float num2 = (float)j / (float)this.Granularity;
                float num3 = num2 * this.mFadeT;
                Vector2 uv = Vector2.zero;
                Vector3 vector = this.mSplines[i].InterpolateByLen(num3);
                Vector3 vector2 = this.mSplines[i].InterpolateNormalByLen(num3);
                Vector3 vector3 = vector + vector2.normalized * this.mTrailWidths[i] * 0.5f;
                Vector3 vector4 = vector - vector2.normalized * this.mTrailWidths[i] * 0.5f;
                pool.Vertices[num] = vector3;
                pool.Colors[num] = this.MyColor;
                uv.x = 0f;
                uv.y = num2;
                pool.UVs[num] = uv;
                pool.Vertices[num + 1] = vector;
                pool.Colors[num + 1] = this.MyColor;
                uv.x = 0.5f;
                uv.y = num2;
                pool.UVs[num + 1] = uv;
                pool.Vertices[num + 2] = vector4;
                pool.Colors[num + 2] = this.MyColor;
                uv.x = 1f;
                uv.y = num2;
                pool.UVs[num + 2] = uv;
            }
            // Flags tell the pool which arrays changed for its LateUpdate.
            this.mVertexSegments[i].Pool.UVChanged = true;
            this.mVertexSegments[i].Pool.VertChanged = true;
            this.mVertexSegments[i].Pool.ColorChanged = true;
        }
    }
}
