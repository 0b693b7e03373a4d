/*
 * Swaps the fist for a whip and runs a weapon trail during frame windows of the move, with an
 * optional ground check in front of the character as the entry condition. OnMoveStart reads the
 * four frame markers and hides the whip and trail. AfterMoveUpdate fires each marker once and
 * refreshes the whip curve while the whip is out, and OnMoveEnd hides both again. Spawning
 * particles for the trail are prewarmed in the object pool.
 */
using UnityEngine;
using System.Collections.Generic;

public class WhipController : CustomMoveLogic
{
    private int _enableWhipFrame;
    private int _disableWhipFrame;
    private int _enableTrailFrame;
    private int _disableTrailFrame;

    public GameObject whip;
    public GameObject fist;

    public XWeaponTrailAdvanced whipTrail;
    public XWeaponTrailParticleController whipSpawningParticles;
    
    public BezierPointsMover whipMover;

    private MoveInfo _move;

    private GameObject _whipTrailObj;

    private bool _checkRaycastWithGround;
    private bool _raycastShouldCollide;
    private float _raycastDistanceInFront;
    public float raycastCheckRayLength = 30f;

    public override bool CustomEntryCondition(MoveInfo move)
    {
        _checkRaycastWithGround = move.GetCustomParameterAsBool(4);
        if (_checkRaycastWithGround)
        {
            _raycastShouldCollide = move.GetCustomParameterAsBool(5);
            _raycastDistanceInFront = move.GetCustomParameterAsFloat(6);

            // The ray starts half a unit above the character, pushed along its forward direction
            // by the parameter distance. It casts down for raycastCheckRayLength against the
            // ground layers.
            Vector3 startPoint = new Vector3(_character.Movement.CurrentPosition.x, _character.Movement.CurrentPosition.y + 0.5f, 0) + _character.transform.forward * _raycastDistanceInFront;
            RaycastHit raycastHit;
            LayerMask layerMask = GameplayController.GAMEPLAY_CONFIG.groundLayerMask;
            if (NordevexTools.Raycast(startPoint, Vector2.down, raycastCheckRayLength, layerMask, out raycastHit, Color.cyan))
            {
                // Entry passes when the hit result matches the wanted one: with collide set to
                // true the move needs ground below that point, and with false it needs none.
                return _raycastShouldCollide;
            }
            else
            {
                return !_raycastShouldCollide;
            }
        }
        else
        {
            return true;
        }
    }
    public override void Initialize(BrawlerCharacter bcc)
    {
        base.Initialize(bcc);

        if (whipTrail)
        {
            _whipTrailObj = whipTrail.gameObject;
        }
    }

    public override void OnMoveStart(CurrentMoveInfo currentMove)
    {
        base.OnMoveStart(currentMove);
        _move = currentMove.Move;

        _enableWhipFrame = _move.GetCustomParameterAsInt(0);
        _disableWhipFrame = _move.GetCustomParameterAsInt(1);
        _enableTrailFrame = _move.GetCustomParameterAsInt(2);
        _disableTrailFrame = _move.GetCustomParameterAsInt(3);

        // Starting hidden resets any whip or trail left from an earlier use.
        SetWhipActive(false);
        DisableTrail();
    }

    public override void AfterMoveUpdate(CurrentMoveInfo currentMove)
    {
        base.AfterMoveUpdate(currentMove);

        // With enable 5 and disable 12, frames 5 to 12 force the curve update. After frame 5
        // fires, its marker becomes -1, which keeps frames 6 to 12 in range, and clearing marker
        // 12 ends the range.
        if (currentMove.currentFrame >= _enableWhipFrame && currentMove.currentFrame <= _disableWhipFrame)
        {
            whipMover.ForceCurveUpdate();
        }

        if (currentMove.currentFrame == _enableWhipFrame)
        {
            SetWhipActive(true);
            _enableWhipFrame = -1;
        }

        if (currentMove.currentFrame == _disableWhipFrame)
        {
            SetWhipActive(false);
            _disableWhipFrame = -1;
        }

        if (currentMove.currentFrame == _enableTrailFrame)
        {
            EnableTrail();
            _enableTrailFrame = -1;
        }

        if (currentMove.currentFrame == _disableTrailFrame)
        {
            DisableTrail();
            _disableTrailFrame = -1;
        }

        if(whip.activeSelf && whipMover)
        {
            whipMover.UpdatePoints();
        }
    }

    public override void OnMoveEnd(MoveInfo oldMove, MoveInfo nextMove)
    {
        base.OnMoveEnd(oldMove, nextMove);

        DisableTrail();
        SetWhipActive(false);
        _move = null;
    }

    public override void AddPrefabsToObjectPool(MoveInfo move, List<ObjectPool.PrefabAndCount> cache)
    {
        base.AddPrefabsToObjectPool(move, cache);

        if (whipSpawningParticles)
        {
            // Four particle instances are cached per whip point, so 6 points prewarm 24.
            cache.Add(new ObjectPool.PrefabAndCount()
            {
                prefab = whipSpawningParticles.fxActivatorPrefab.gameObject,
                count = 4 * whipSpawningParticles.whipPoints.Count
            });
        }
    }

    private void SetWhipActive(bool active)
    {
        if (fist)
        {
            // Fist and whip are shown exclusively: the fist hides while the whip is out.
            fist.SetActive(!active);
        }
        if (whip)
        {
            whip.SetActive(active);
        }
    }

    private void EnableTrail()
    {

        if (!whipTrail)
            return;

        whipTrail.Activate();

        whipSpawningParticles.enabled = true;
    }

    private void DisableTrail()
    {

        if (!whipTrail)
            return;

        // The trail fades rather than cutting off, and new spawning particles stop at once.
        whipTrail.StopSmoothly(0.3f);
        whipSpawningParticles.enabled = false;
    }
}
