/*
 * Custom move logic for a whip attack that ends in a ball which can burst. Move parameters set an
 * optional ground-raycast entry check and the frames between which the whip replaces the fist.
 * AfterMoveUpdate switches the whip on and off at those frames and keeps its bezier curve updated.
 * A sweet-spot hit swaps the intact ball for its exploded version, and the end of the move hides
 * everything again.
 */
using UnityEngine;

public class WhipControllerExplode : CustomMoveLogic
{
    public GameObject whipBall;
    public GameObject whipBallExploded;
    public GameObject whip;
    public GameObject fist;
    public BezierPointsMover whipMover;
    
    int _enableWhipFrame;
    int _disableWhipFrame;
    int _hitConfirmFrame;
    bool _checkRaycastWithGround;
    bool _raycastShouldCollide;
    float _raycastDistanceInFront;
    public float raycastCheckRayLength = 30.0f;
    
    MoveInfo _move;

    /// <summary>
    /// used to determine if the attack is satisfied to be used as a combo
    /// </summary>
    /// <param name="move"></param>
    /// <returns></returns>
    public override bool CustomEntryCondition(MoveInfo move)
    {
        // Parameter 2 turns the ground check on; parameter 3 says whether the ray must hit ground,
        // and parameter 4 how far ahead of the character it starts.
        _checkRaycastWithGround = move.GetCustomParameterAsBool(2);

        if (_checkRaycastWithGround)
        {
            _raycastShouldCollide = move.GetCustomParameterAsBool(3);
            _raycastDistanceInFront = move.GetCustomParameterAsFloat(4);

            // The ray starts half a unit above the character at z 0, is shifted along the
            // character's forward axis, and is cast straight down for raycastCheckRayLength
            // against the ground layers.
            Vector3 pos = new Vector3(_character.Movement.CurrentPosition.x, 
                _character.Movement.CurrentPosition.y + 0.5f, 
                0) + (_character.transform.forward * _raycastDistanceInFront);
            
            RaycastHit hit;
            if (NordevexTools.Raycast(pos, new Vector2(0, -1), raycastCheckRayLength, GameplayController.GAMEPLAY_CONFIG.groundLayerMask, out hit, Color.cyan))
            {
                // Example: with parameter 3 true and parameter 4 set to 2, the move can start only
                // if ground lies below a point 2 units ahead; with parameter 3 false, only if
                // there is none.
                return _raycastShouldCollide;
            }
            else
            {
                return !_raycastShouldCollide;
            }
        }

        return true;
    }
    
    public override void Initialize(BrawlerCharacter bcc)
    {
        base.Initialize(bcc);
    }
    
    public override void OnMoveStart(CurrentMoveInfo currentMove)
    {
        base.OnMoveStart(currentMove);
        _move = currentMove.Move;
        _enableWhipFrame = _move.GetCustomParameterAsInt(0);
        _disableWhipFrame = _move.GetCustomParameterAsInt(1);
        // 5000 lies above any ordinary enable frame, so SetWhipActive(true) shows the ball.
        _hitConfirmFrame = 5000;

        SetWhipActive(false);
    }

    public override void AfterMoveUpdate(CurrentMoveInfo currentMove)
    {
        base.AfterMoveUpdate(currentMove);

        // After the enable frame the field is set to -1, so the lower bound always holds; after
        // the disable frame that bound also becomes -1 and the curve updates stop.
        if ((currentMove.currentFrame >= _enableWhipFrame) && (currentMove.currentFrame <= _disableWhipFrame))
        {
            whipMover.ForceCurveUpdate();
        }

        // Setting the frame fields to -1 after use makes each toggle fire once per move; the -1 is
        // written after SetWhipActive, which still reads the real enable frame.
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

        if (whip.activeSelf && whipMover)
        {
            whipMover.UpdatePoints();
        }
    }

    public override void OnMoveHitConfirm(CurrentMoveInfo currentMove, Hit hit, BrawlerCharacter opponent, MoveCollisionInfo collisionInfo)
    {
        // A sweet-spot hit is confirmed only while the intact ball is showing; once the ball has
        // burst, further sweet-spot hits are not passed on.
        if (hit.sweetSpotHit)
        {
            if (whipBall && whipBall.activeInHierarchy)
            {
                base.OnMoveHitConfirm(currentMove, hit, opponent, collisionInfo);
                whipBall.SetActive(false);
                whipBallExploded.SetActive(true);
            }
        }
        else
        {
            base.OnMoveHitConfirm(currentMove, hit, opponent, collisionInfo);
        }
    }
    
    public override void OnMoveEnd(MoveInfo oldMove, MoveInfo nextMove)
    {
        base.OnMoveEnd(oldMove, nextMove);
        // The exploded ball is hidden here directly, because SetWhipActive(false) reaches it only
        // when whipBall is assigned.
        whipBallExploded.SetActive(false);
        SetWhipActive(false);
        _move = null;
    }

    private void SetWhipActive(bool active)
    {
        if (fist)
        {
            fist.SetActive(!active);
        }
        
        if (whip)
        {
            whip.SetActive(active);
        }

        if (whipBall)
        {
            // Activation shows the intact ball, while deactivation hides both the intact and the
            // exploded ball.
            if (active && _hitConfirmFrame > _enableWhipFrame)
            {
                whipBall.SetActive(true);
            }
            else
            {
                whipBallExploded.SetActive(false);
                whipBall.SetActive(false);
            }
            
        }
    }
}
