/*
 * Custom move logic for a whip grab: the hand flies out on a bezier whip and either misses and
 * returns, or pulls a caught opponent in. OnMoveHitConfirm records the victim, and
 * CustomMoveLinkCondition lets a follow-up grab move link only when a victim exists. That move's
 * OnMoveStart reads the forwarded grab result and parameters 0 to 8 to choose curve handles and,
 * for ground grabs, to put the victim into the grabbed state. BeforeMoveUpdate animates a missed
 * hand, while AfterMoveUpdate switches the whip and trail at configured frames and, after a
 * success, closes the distance for up to pullLenghtFrames frames. OnMoveEnd releases the victim
 * unless the next move is another whip grab linked from this one.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class WhipGrabber : CustomMoveLogic
{
    public GameObject whip;

    public BezierPointsMover bezier2Points;
    public BezierPointsMover bezierAnimated;

    public GameObject fist;

    public Vector3 grabsuccessMidPointHandle;
    public Vector3 grabFailedMidPointHandle;
    public Vector3 grabFailedAirMidPointHandle;
    
    public XWeaponTrailAdvanced whipTrail;
    public XWeaponTrailParticleController whipSpawningParticles;
    public Transform whipAnimatedDummyEnd;
    public Transform whipStartDummy;
    public Transform whipEndDummy;
    
    public BezierPoint[] bezierPoints;

    public Animator handAnimator;
    
    /// <summary>
    /// True when the forwarded grab data reported success; it selects pulling over the hand
    /// animation for the rest of the move.
    /// </summary>
    private bool grabSuccessMove;
    /// <summary>
    /// Set once the pair is within charCollidersqrDistWithOffset, so the frame-advantage change is
    /// applied only a single time.
    /// </summary>
    private bool targetReached;

    private float moveSpeed;
    private bool airGrab;

    private const float POOL_TO_DISTANCE_OFFSET = 0.5f;

    private MoveInfo _move;
    private int enableWhipFrame;
    private int enableTrailFrame;
    private int disableTrailFrame;
    private int disableWhipFrame;
    private int fafAfterTargetReached;

    private bool grabFailed;
    private float grabDistance;
    
    /// <summary>
    /// Rage given to the victim when a ground grab begins, booked against the cached stale hit.
    /// </summary>
    private const int RAGE_INTAKE_FOR_GETTING_GRABBED = 8;

    /// <summary>
    /// Pulling happens only while the move's current frame is at or below this value.
    /// </summary>
    int pullLenghtFrames = 15;
    /// <summary>
    /// While true, MoveHand drives the hand toward its full reach; once false, the hand follows the
    /// animated end point.
    /// </summary>
    bool handFlyingOut = true;
    /// <summary>
    /// Squared stop distance: collider widths 1 and 1 plus the 0.5 offset give (1 + 1 + 0.5)² =
    /// 6.25, so pulling stops within 2.5 units.
    /// </summary>
    float charCollidersqrDistWithOffset;
    
    /// <summary>
    /// when the current move starts, we need to know about the forwarded grab data to know when to 
    /// start pulling the opponent in 
    /// </summary>
    /// <param name="currentMove"></param>
    public override void OnMoveStart(CurrentMoveInfo currentMove)
    {
        base.OnMoveStart(currentMove);
        _move = currentMove.Move;
        // Parameters: frames 0 whip on, 1 trail on, 2 trail off and 3 whip off; then 4 air grab, 5
        // reach, 6 speed, 7 frames added to FAF after reaching the target, and 8 grab already
        // failed.
        enableWhipFrame = _move.GetCustomParameterAsInt(0);
        enableTrailFrame = _move.GetCustomParameterAsInt(1);
        disableTrailFrame = _move.GetCustomParameterAsInt(2);
        disableWhipFrame = _move.GetCustomParameterAsInt(3);
        airGrab = _move.GetCustomParameterAsBool(4);
        grabDistance = _move.GetCustomParameterAsFloat(5);
        moveSpeed = _move.GetCustomParameterAsFloat(6);
        fafAfterTargetReached = _move.GetCustomParameterAsInt(7);
        grabFailed = _move.GetCustomParameterAsBool(8);

        if (grabFailed)
        {
            if (airGrab)
            {
                // handle2 mirrors handle1 so that the curve passes smoothly through the middle
                // point.
                bezierPoints[1].handle1 = grabFailedAirMidPointHandle;
                bezierPoints[1].handle2 = -grabFailedAirMidPointHandle;
            }
            else
            {
                bezierPoints[1].handle1 = grabFailedMidPointHandle;
                bezierPoints[1].handle2 = -grabFailedMidPointHandle;
            }
            
            // A failed grab skips the outward flight, and the hand follows the animated end point
            // instead.
            handFlyingOut = false;
        }
        else
        {
            ForwardDataComposite forwardDataComposite = currentMove.forwardedData;
            if (forwardDataComposite != null)
            {
                //we try to get the forwarded grab data here the script has been initialized
                GrabFrameInfo grabFrameInfo = (GrabFrameInfo)forwardDataComposite.GetAndRemove(ForwardDataMode.GrabData);   
            
                // An entry of another type under GrabData makes the explicit cast throw; a null
                // entry falls through to the reset branch below.
                if (grabFrameInfo != null)
                {
                    grabSuccessMove = grabFrameInfo.grabSuccessfull;
                    if (grabSuccessMove)
                    {
                        // The whip end starts at the victim's neck.
                        whipEndDummy.transform.position = _character.Controller.GrabVictim.charNeck.position;

                        // Air grabs never enter the grabbed state, and a victim whose Grabber is
                        // already this character is skipped, so a chained grab move keeps the
                        // existing grab instead of entering it again.
                        if (!airGrab && !_character.BehaviourState.IsGrabbed && _character.Controller.GrabVictim.Grabber != _character)
                        {
                            EnterGrab();
                        }

                        // Built from both characters' collider widths plus
                        // POOL_TO_DISTANCE_OFFSET, then squared so it can be compared with
                        // sqrMagnitude.
                        charCollidersqrDistWithOffset = (_character.characterCollider.size.x + _character.Controller.GrabVictim.characterCollider.size.x + POOL_TO_DISTANCE_OFFSET) * (_character.characterCollider.size.x + _character.Controller.GrabVictim.characterCollider.size.x +  POOL_TO_DISTANCE_OFFSET);

                        //switch to success mode
                        bezierPoints[1].handle1 = grabsuccessMidPointHandle;
                        bezierPoints[1].handle2 = -grabsuccessMidPointHandle;
                    }
                }
                else
                {
                    // Grab data without success: the whip starts collapsed, any victim is dropped,
                    // and the hand flies out on a straight curve.
                    whipEndDummy.transform.position = whipStartDummy.transform.position;
                    _character.Controller.GrabVictim = null;
                    grabSuccessMove = false;
                    handFlyingOut = true;

                    bezierPoints[1].handle1 = Vector3.zero;
                    bezierPoints[1].handle2 = Vector3.zero;
                }
            }
            else
            {
                // The same reset applies when no data was forwarded at all.
                whipEndDummy.transform.position = whipStartDummy.transform.position;
                _character.Controller.GrabVictim = null;
                grabSuccessMove = false;
                handFlyingOut = true;

                bezierPoints[1].handle1 = Vector3.zero;
                bezierPoints[1].handle2 = Vector3.zero;
            }
        }

        // Reset here so the FAF shortening can happen once during this move.
        targetReached = false;
    }

    private void EnterGrab()
    {
        //we are grabbing someone from the start
        _character.Controller.GrabVictim.SetGrabbedState(true, _character);
        // These four handlers are removed in ExitGrab, which does so only while GrabVictim is
        // still set.
        _character.Controller.GrabVictim.OnCharacterGrabbed += OnVictimGrabbed;
        _character.Controller.GrabVictim.OnComboBreakerPerformed += OnVictimCombobreakerPerformed;
        _character.OnCharacterFrozen += Character_OnCharacterFrozen;
        _character.OnCharacterGrabbed += OnGrabbed;

        //and we are probably not exiting this grab to we cache a stale hit in case our grab 
        //victim escapes the grab via our combo-breaker and just kills us with a move
        Hit staleGrabHit = new Hit();
        staleGrabHit.OwnerMove = _move;
        _character.Controller.GrabVictim.Controller.CacheStaleHit(staleGrabHit);
        _character.Controller.GrabVictim.Controller.AddRageWhenTakingDamage(RAGE_INTAKE_FOR_GETTING_GRABBED, staleGrabHit);

        // If both characters face the same way, the victim is flipped so that their direction
        // signs differ.
        if (_character.Controller.GrabVictim.DirectionSign == _character.DirectionSign)
        {
            _character.Controller.GrabVictim.Flip();
        }
    }

    /// <summary>
    /// if the enemy escaped the grab we kill the current move, so that we won't reenter in the grab state
    /// </summary>
    private void OnVictimCombobreakerPerformed()
    {
        // Only ground grabs react here, which matches EnterGrab being called only for them.
        if (!airGrab)
        {
            AchievementsManager.CheckComboBreakerAchievements(_character, _character.Controller.GrabVictim);
            _character.KillCurrentMove();
        }
    }

    private void Character_OnCharacterFrozen()
    {
        // Being frozen releases the victim at once instead of waiting for the move to end.
        ExitGrab();
    }
    
    private void OnGrabbed(BrawlerCharacter obj)
    {
        _character.KillCurrentMove();
    }

    private void OnVictimGrabbed(BrawlerCharacter bcc)
    {
        // A grab notification that names this character is ignored; only another grabber taking
        // the victim ends the move.
        if(bcc != _character)
        {
            _character.KillCurrentMove();
        }
    }

    /// <summary>
    /// when the move exits we absolutely need to exit the grab, as well, unless we are chain linking a grab
    /// </summary>
    /// <param name="oldMove"></param>
    /// <param name="nextMove"></param>
    public override void OnMoveEnd(MoveInfo oldMove, MoveInfo nextMove)
    {
        //check if next move is a grab move because that needs to inherit the vicitm controller
        bool isGrabMove = false;
        // Looks for a link from the old move whose move has the next move's name and the
        // WHIP_GRABBER type; a null nextMove never matches.
        foreach (FrameLink frameLink in oldMove.frameLinks)
        {
            if (frameLink != null && nextMove != null)
            {
                foreach (MoveInfo linkableMove in frameLink.linkableMoves)
                {
                    if (nextMove.moveName == linkableMove.moveName && linkableMove.customMoveType == CustomMoveLogic.WHIP_GRABBER)
                    {
                        isGrabMove = true;
                    }
                }
            }
        }
        
        // Without such a follow-up the grab is released and the whip end collapses; with one, the
        // victim and the subscriptions carry over to the next move.
        if (!isGrabMove)
        {
            ExitGrab();
            whipEndDummy.transform.position = whipStartDummy.transform.position;
        }

        // The hand shows a fist after a successful grab and an open grab pose otherwise.
        if (grabSuccessMove)
        {
            handAnimator.Play("fist");
        }
        else
        {
            handAnimator.Play("grab");
        }
    }

    private void ExitGrab()
    {
        // The whip and trail are hidden whether or not there is a victim.
        SetWhipActive(false);
        DisableTrail();

        if (_character.Controller.GrabVictim != null)
        {
            _character.Controller.GrabVictim.KillCurrentMove();
            // The handlers come off before the grabbed state is cleared, mirroring EnterGrab,
            // which attaches them only after setting that state.
            _character.Controller.GrabVictim.OnCharacterGrabbed -= OnVictimGrabbed;
            _character.Controller.GrabVictim.OnComboBreakerPerformed -= OnVictimCombobreakerPerformed;
            _character.OnCharacterGrabbed -= OnGrabbed;
            _character.OnCharacterFrozen -= Character_OnCharacterFrozen;

            //we are no longer grabbed
            _character.Controller.GrabVictim.SetGrabbedState(false, _character);

            _character.Controller.GrabVictim = null;
        }
    }

    /// <summary>
    /// in the Update() we update the vacuum movement
    /// </summary>
    /// <param name="currentMove"></param>
    public override void BeforeMoveUpdate(CurrentMoveInfo currentMove)
    {
        base.BeforeMoveUpdate(currentMove);

        // Only a missed or empty grab animates the hand here; successful grabs place the whip end
        // in AfterMoveUpdate.
        if (!grabSuccessMove)
        {
            //this  moves the whipEndDummy to the pre-pulled position
            MoveHand();
           bezier2Points.UpdatePoints();
        }
    }

    /// <summary>
    /// in the late update, the grab mover component will determine if we hit our target
    /// and stop moving the target closer
    /// </summary>
    /// <param name="currentMove"></param>
    public override void AfterMoveUpdate(CurrentMoveInfo currentMove)
    {
        base.AfterMoveUpdate(currentMove);

        // The curve is rebuilt every frame, before any of the whip toggles below.
        bezier2Points.ForceCurveUpdate();

        // Each frame trigger is set to -1 after it fires, so it runs once per move.
        if (enableWhipFrame == currentMove.currentFrame)
        {
            SetWhipActive(true);
            enableWhipFrame = -1;

            if (!grabSuccessMove)
            {
                handAnimator.Play("prepare_grab");
            }
        }

        // The trail uses >= so it still starts when the first frame seen is already past its
        // frame; the >= 0 test stops it firing again once the field is -1.
        if (enableTrailFrame >= 0 && currentMove.currentFrame >= enableTrailFrame)
        {
            EnableTrail();
            enableTrailFrame = -1;
        }

        if (currentMove.currentFrame == disableTrailFrame)
        {
            DisableTrail();
            disableTrailFrame = -1;
        }
        
        if (currentMove.currentFrame == disableWhipFrame)
        {
            SetWhipActive(false);
            disableWhipFrame = -1;
        }

        if (grabSuccessMove)
        {
            //while we are pulling we need to keep the opponent strictly up with our hand. 
            //There are multiple ways we would need to guarantee this
            //1) strictly reposition the the opponent to be at the hand position every frame
            //2) improve the detection logic to exactly accurately calculate hit points
            //this is 1)
            if (_character.Controller.GrabVictim != null)
            {
                if (currentMove.currentFrame <= pullLenghtFrames)
                {
                    // Desired positions are compared, so the distance reflects where both
                    // characters are heading this frame.
                    Vector3 diff = _character.Controller.GrabVictim.Movement.DesiredPosition - _character.Movement.DesiredPosition;

                    float sqrDistance = diff.sqrMagnitude;

                    if (sqrDistance > charCollidersqrDistWithOffset)
                    {
                        if (airGrab)
                        {
                            // Air grab: the character is driven toward the victim, and the whip
                            // end sits one frame's step back from the victim's pelvis.
                            Vector3 directionToOpponent = (_character.Controller.GrabVictim.Movement.DesiredPosition - _character.Movement.DesiredPosition).normalized;
                            _character.Movement.SetInternalDisplacementForce(directionToOpponent * moveSpeed);
                            whipEndDummy.transform.position = _character.Controller.GrabVictim.charPelvis.position - directionToOpponent * moveSpeed * GameplayController.InputDeltaTime;
                        }
                        else
                        {
                            // Ground grab: the victim moves toward the character by moveSpeed ×
                            // InputDeltaTime per frame (for example, speed 30 at 1/60 s gives 0.5
                            // units), and the whip end leads the pelvis by the same step.
                            Vector3 directionToOpponent = (_character.Movement.DesiredPosition - _character.Controller.GrabVictim.Movement.DesiredPosition).normalized;

                            _character.Controller.GrabVictim.Movement.SetDesiredPosition(_character.Controller.GrabVictim.Movement.CurrentPosition + directionToOpponent * moveSpeed * GameplayController.InputDeltaTime);
                            whipEndDummy.transform.position = _character.Controller.GrabVictim.charPelvis.position + directionToOpponent * moveSpeed * GameplayController.InputDeltaTime;
                        }
                    }
                    else
                    {
                        if (!targetReached)
                        {
                            targetReached = true;

                            if (currentMove.currentFrame < currentMove.totalFrames)
                            {
                                // Example: reaching the target on frame 8 with
                                // fafAfterTargetReached 6 and 40 total frames sets customFAF to
                                // 14; the cap keeps it within totalFrames.
                                currentMove.customFAF = Mathf.Min(currentMove.totalFrames, currentMove.currentFrame + fafAfterTargetReached);
                            }
                        }

                        if (targetReached)
                        {
                            // After frame 10, a ground-grabbed victim's current move is ended on
                            // every frame spent in range.
                            if (_character.Controller.GrabVictim != null && !airGrab && currentMove.currentFrame > 10)
                            {
                                _character.Controller.GrabVictim.KillCurrentMove();
                            }
                        }
                        
                        // Each frame halves the gap between the whip end and the middle bezier
                        // point.
                        whipEndDummy.transform.position = Vector3.Lerp(whipEndDummy.transform.position, bezierPoints[1].transform.position, 0.5f);
                    }
                }
            }

           // This runs for successful grabs even after the pull window has closed.
           bezier2Points.UpdatePoints();
        }
    }

    private void MoveHand()
    {
        if (whip.gameObject.activeInHierarchy)
        {
            if (handFlyingOut)
            {
                // Full reach is grabDistance along the facing direction, measured from the whip
                // start.
                Vector3 grabMaxPointPos = whipStartDummy.position + (_character.IsFacingRight ? Vector3.right : Vector3.left) * grabDistance;

                // The lerp factor is moveSpeed × InputDeltaTime; for example, 10 at 1/60 s closes
                // one sixth of the remaining gap per frame, and Vector3.Lerp clamps the factor at
                // 1.
                whipEndDummy.transform.position = Vector3.Lerp(whipEndDummy.transform.position, grabMaxPointPos, moveSpeed * GameplayController.InputDeltaTime);

                // Only x is compared: once the hand is within 0.01 of full reach, it turns back.
                if (Mathf.Abs(whipEndDummy.transform.position.x - grabMaxPointPos.x) < 0.01f)
                {
                    handFlyingOut = false;
                }
            }
            else
            {
                whipEndDummy.transform.position = Vector3.Lerp(whipEndDummy.transform.position, whipAnimatedDummyEnd.transform.position, 0.5f);
            }
        }
        else
        {
            // While the whip is hidden, the end stays on the start point.
            whipEndDummy.transform.position = whipStartDummy.transform.position;
        }
    }

    
    public override void OnMoveHitConfirm(CurrentMoveInfo currentMove, Hit hit, BrawlerCharacter opponent, MoveCollisionInfo collisionInfo)
    {
        // Opponents in rage are never recorded, so CustomMoveLinkCondition blocks the follow-up
        // grab against them; the base hit-confirm handling is not called.
        if (!opponent.Controller.InRage)
        {
            _character.Controller.GrabVictim = opponent;
        }
    }

    /// <summary>
    /// Link the grab moves only if there is a victim
    /// </summary>
    /// <param name="currentMove"></param>
    /// <param name="frameLink"></param>
    /// <returns></returns>
    public override bool CustomMoveLinkCondition(CurrentMoveInfo currentMove, FrameLink frameLink)
    {
        return _character.Controller.GrabVictim != null;
    }

    private void SetWhipActive(bool active)
    {
        // The animated bezier and the fist show while the whip is off; the two-point bezier and
        // the whip show while it is on.
        fist.SetActive(!active);
       bezierAnimated.gameObject.SetActive(!active);
       bezier2Points.gameObject.SetActive(active);
        whip.SetActive(active);
    }

    private void EnableTrail()
    {
        // Without a trail, the particle controller is left untouched as well.
        if (!whipTrail)
            return;
            
        whipTrail.Activate();
        whipSpawningParticles.enabled = true;
    }
    
    private void DisableTrail()
    {
        if (!whipTrail)
            return;

        whipTrail.StopSmoothly(0.3f);
        whipSpawningParticles.enabled = false;
    }

}
