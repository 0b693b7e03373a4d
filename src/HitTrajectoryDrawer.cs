/*
 * Predicts and draws where a hit will send a character. CalculateHitCurvePoints simulates the
 * launch in 1/60 s steps, applying gravity, a terminal fall speed and friction until the point
 * leaves the level bounds. ShowTrajectoryLine turns the points into a pooled LineRenderer plus one
 * pooled dot per step, drawing stunned steps with their own prefab, and records the result so the
 * clear methods can return those objects to ObjectPool. ShowTrajectoryLineOverTime instead reveals
 * only a line gradually through a coroutine. Only one Instance is kept.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HitTrajectoryDrawer : MonoBehaviour
{
    public LineRenderer lineRendererPrefab;
    public GameObject frameDotPrefab;
    public GameObject frameDotStunnedPrefab;
    public Material debugLineMaterial;
    List<HitTrajectoryData> trajectoriesDrawn;

    /// <summary>
    /// Friction takes 1.2 per second off each axis, which is 0.02 per 1/60 s step.
    /// </summary>
    const float DEFAULT_AIRFRICTION = 1.2f;
    const float DEFAULT_MAX_FALL_SPEED = -10f;

    /// <summary>
    /// These bounds apply only in edit mode: x within ±40, y from -25 to 40.
    /// </summary>
    static readonly float LEVEL_BOUNDS_X = 40f;
    static readonly float LEVEL_BOUNDS_TOP = 40f;
    static readonly float LEVEL_BOUNDS_BOTTOM = -25f;

    public static HitTrajectoryDrawer Instance { get; private set; }

    protected virtual void Awake()
    {
        // A duplicate disables and destroys only this component, not its GameObject, and never
        // creates the list.
        if (Instance)
        {
            enabled = false;
            Debug.LogWarning("HitTrajectoryDrawer already exists!");
            Destroy(this);
            return;
        }

        Instance = this;
        trajectoriesDrawn = new List<HitTrajectoryData>();
    }

    void OnDestroy()
    {
        // Only the registered instance clears Instance, so a destroyed duplicate leaves the live
        // one reachable.
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void ClearAllTrajectories()
    {
        // The loop runs backwards so that RemoveAt does not shift entries that have not yet been
        // visited.
        for(int i = trajectoriesDrawn.Count - 1; i >= 0; i--)
        {
            ReturnTrajectoryToPool(trajectoriesDrawn[i]);
            trajectoriesDrawn.RemoveAt(i);
        }
    }

    private void ReturnTrajectoryToPool(HitTrajectoryData trajectoryData)
    {
        ObjectPool.ReturnObject(trajectoryData.lineRenderer.gameObject);
        for(int i = 0; i < trajectoryData.points.Count; i++)
        {
            ObjectPool.ReturnObject(trajectoryData.points[i].gameObject);
        }
    }

    public void ClearTrajectory(HitTrajectoryData trajectoryData)
    {
        // HitTrajectoryData does not override Equals, so this matches only the exact object that
        // was returned earlier.
        for(int i = 0; i < trajectoriesDrawn.Count; i++)
        {
            if(trajectoriesDrawn[i].Equals(trajectoryData))
            {
                ReturnTrajectoryToPool(trajectoryData);
                trajectoriesDrawn.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// The returned data holds only the line renderer and is not added to trajectoriesDrawn. The
    /// line stays inactive until initialDelay passes, then DrawTrajectoryCR reveals it over
    /// showTime.
    /// </summary>
    public HitTrajectoryData ShowTrajectoryLineOverTime(Vector2 knockbackVector, float knockedCharacterWeight, Vector3 hitOrigin, Material lineMaterial, float showTime = 0.5f, float initialDelay = 0f)
    {
        var data = new HitTrajectoryData();

        var lr = ObjectPool.GetObject(lineRendererPrefab);
        List<Vector3> framePoints = CalculateHitCurvePoints(knockbackVector, knockedCharacterWeight, hitOrigin, 0.6f);

        lr.material = lineMaterial;

        data.lineRenderer = lr;
        lr.gameObject.SetActive(false);

        StartCoroutine(DrawTrajectoryCR(lr, framePoints, showTime, initialDelay));

        return data;
    }

	private IEnumerator DrawTrajectoryCR(LineRenderer lr, List<Vector3> listOfFramePoints, float showTime, float initialDelay)
    {
        yield return new WaitForSeconds(initialDelay);
        lr.gameObject.SetActive(true);

        // Each new point waits showTime divided by the total point count. For example, 0.5 s over
        // 50 points gives 0.01 s per point.
        float timeOffset = showTime / listOfFramePoints.Count;

        // The line starts with three points and grows by one per wait. Every position is rewritten
        // each time because positionCount changes.
        int pointCount = 3;

        while (pointCount < listOfFramePoints.Count)
        {
            lr.positionCount = pointCount;

            for(int i = 0; i < pointCount; i++)
            {
                lr.SetPosition(i, listOfFramePoints[i]);
            }
            pointCount++;
            yield return new WaitForSeconds(timeOffset);
        }
    }

    public HitTrajectoryData ShowTrajectoryLine(Vector2 knockbackVector, float knockedCharacterWeight, Vector3 hitOrigin, int stunFrames, bool drawStunFrames = true, Material lineMaterial = null)
    {
        var data = new HitTrajectoryData();

        List<Vector3> framePoints = CalculateHitCurvePoints(knockbackVector, knockedCharacterWeight, hitOrigin, 0.6f);

        var lr = ObjectPool.GetObject(lineRendererPrefab);
        lr.positionCount = framePoints.Count;
        lr.SetPositions(framePoints.ToArray());
        lr.material = lineMaterial ?? debugLineMaterial;

        // This clamp keeps the stunned-dot loop inside the list. For example, 80 stun frames on a
        // 50-point path makes all 50 dots stunned.
        if(stunFrames > framePoints.Count)
        {
            stunFrames = framePoints.Count;
        }

        data.lineRenderer = lr;
        data.points = new List<GameObject>();

        if (drawStunFrames)
        {
            // i is declared outside the loop so the normal dots continue from the first unstunned
            // point. Point 0, the hit origin, counts as the first stunned frame.
            int i = 0;
            for (; i < stunFrames; i++)
            {
                var go = ObjectPool.GetObject(frameDotStunnedPrefab);
                go.transform.position = framePoints[i];
                go.transform.rotation = Quaternion.identity;
                go.transform.localScale = Vector3.one * 0.1f;
                data.points.Add(go);
            }

            for (int j = i; j < framePoints.Count; j++)
            {
                var go = ObjectPool.GetObject(frameDotPrefab);
                go.transform.position = framePoints[j];
                go.transform.rotation = Quaternion.identity;
                go.transform.localScale = Vector3.one * 0.1f;
                data.points.Add(go);
            }
        }

        trajectoriesDrawn.Add(data);
        return data;
    }

    private static bool CharacterPositionInLevelBounds(Vector3 characterPos)
    {
        // In play mode the bounds come from LevelSetup: horizontalBounds x and y are the minimum
        // and maximum x, verticalBounds the minimum and maximum y. Points lying exactly on an edge
        // count as inside.
        if(Application.isPlaying)
        {
            if (characterPos.x > ManagerBase<LevelSetup>.Instance.horizontalBounds.y ||
                    characterPos.x < ManagerBase<LevelSetup>.Instance.horizontalBounds.x ||
                    characterPos.y < ManagerBase<LevelSetup>.Instance.verticalBounds.x ||
                    characterPos.y > ManagerBase<LevelSetup>.Instance.verticalBounds.y)
            {
                return false;
            }
        }
        else
        {
            if(characterPos.x > LEVEL_BOUNDS_X ||
                    characterPos.x < -LEVEL_BOUNDS_X ||
                    characterPos.y > LEVEL_BOUNDS_TOP ||
                    characterPos.y < LEVEL_BOUNDS_BOTTOM)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns world positions starting with hitOrigin, one per 1/60 s step. charWeight only scales
    /// the gravity added each step. magicValue is the factor that horizontal speed eases toward
    /// during stun.
    /// </summary>
    public static List<Vector3> CalculateHitCurvePoints(Vector2 knockbackVector, float charWeight, Vector3 hitOrigin, float magicValue = 0.6f)
    {
        //--- SETUP VARIABLES NEEDED FOR CALCULATIONS AHEAD ---//
        Vector3 deltaPos = Vector3.zero;
        Vector3 velocity = Vector3.zero;

        Vector3 knockbackForce = new Vector3(knockbackVector.x, knockbackVector.y, 0);

        float fixedDeltaTIme = (1f / 60f);

        // This is the per-step change to vertical speed. For example, weight 1 gives -10/60 ≈
        // -0.167 per step.
        float terminalVelocity = charWeight * DEFAULT_MAX_FALL_SPEED * fixedDeltaTIme;

        //------ Start of actual calculations. ------//
        List<Vector3> positionPoints = new List<Vector3>();

        Vector3 knockbackOrigin = hitOrigin;
        deltaPos = knockbackOrigin;
        positionPoints.Add(deltaPos);

        // This is decided once, before the loop. It is true only if one gravity step would already
        // pass -10. For example, y = -12 with weight 1 gives -12.167, so the speed is set to -10
        // rather than accelerated.
        bool terminalVelocityReachedYet = knockbackForce.y + terminalVelocity < DEFAULT_MAX_FALL_SPEED;

        int currentFrame = 0;

        //** We move the character by finding the current position and adding the necessary values to get to the
        //** next position. This works because velocity * deltaTime gives us position delta **//

        int stunTime = Hit.StunTime(knockbackVector.magnitude, 1);

        // The simulation is capped at 1000 steps, about 16.7 simulated seconds, so at most 1001
        // points are returned. Bounds are checked before each step, so the last point added is the
        // first one outside.
        while (CharacterPositionInLevelBounds(deltaPos) && currentFrame < 1000)
        {
            // Horizontal speed is damped only while the path is falling. Up to stunTime steps
            // (from Hit.StunTime on the knockback magnitude) it eases 5/60 of the way toward
            // magicValue times itself. For example, x = 10 becomes 10 + (6 − 10)·0.083 ≈ 9.67.
            // After stunTime it eases toward 0 at the same rate.
            if(knockbackForce.y < 0)
            {
                //This part lowers the movement in the X axis so that the curve looks more natural.
                if (currentFrame > stunTime)
                {
                    knockbackForce.x = Mathf.Lerp(knockbackForce.x, 0, fixedDeltaTIme * 5);
                }
                else
                {
					knockbackForce.x = Mathf.Lerp (knockbackForce.x, knockbackForce.x*magicValue, fixedDeltaTIme*5);
                }
            }

            //This applies and maintains character's Y axis velocity.
            if (terminalVelocityReachedYet && knockbackForce.y < DEFAULT_MAX_FALL_SPEED)
            {
                knockbackForce.y = DEFAULT_MAX_FALL_SPEED;
            }
            else if (!terminalVelocityReachedYet && knockbackForce.y > DEFAULT_MAX_FALL_SPEED)
            {
                // Gravity is added only while the speed is above -10, so the final speed can
                // overshoot -10 by up to one step.
                knockbackForce.y += terminalVelocity;
            }

            currentFrame++;

            ApplyFriction(ref knockbackForce, deltaPos.y <= 0, fixedDeltaTIme);

            velocity = knockbackForce;
            Vector3 stepDeltaPos = velocity * fixedDeltaTIme;
            deltaPos += stepDeltaPos;

            positionPoints.Add(deltaPos);
        }

        return positionPoints;
    }

    private static void ApplyFriction(ref Vector3 velocity, bool isGrounded, float fixedDeltaTIme)
    {
        if(velocity.x != 0)
        {
            ApplyFriction(ref velocity.x, isGrounded, fixedDeltaTIme);
        }

        if(velocity.y != 0)
        {
            ApplyFriction(ref velocity.y, isGrounded, fixedDeltaTIme);
        }

        if(velocity.z != 0)
        {
            ApplyFriction(ref velocity.z, isGrounded, fixedDeltaTIme);
        }
    }

    /// <summary>
    /// Reduces the magnitude of the given force by air friction,
    /// never letting it cross zero
    /// </summary>
    private static void ApplyFriction(ref float force, bool isGrounded, float fixedDeltaTIme)
    {
        // Working on the magnitude makes both signs shrink alike. For example, -0.01 becomes 0,
        // not +0.01.
        float currSpeed = Mathf.Abs(force);

        currSpeed -= fixedDeltaTIme * DEFAULT_AIRFRICTION;
        if (currSpeed < 0)
        {
            currSpeed = 0;
        }

        force = force < 0 ? -currSpeed : currSpeed;
    }

    public class HitTrajectoryData
    {
        public LineRenderer lineRenderer;
        public List<GameObject> points;
    }
}
