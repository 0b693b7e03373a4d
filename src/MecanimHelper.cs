/*
 * Drives a character's two Unity Animators in step: a smoothing Animator advanced every call to
 * DoUpdate, and a main Animator advanced only on input frames, whose state supplies root motion,
 * blend tree lengths and clip weights. Two AnimationData slots are kept. One holds what is shown
 * on the animators; the other holds a basic move set aside while a move plays, so that the basic
 * move keeps its own clock and can be resumed later. Initialize must run first, because it sets
 * the animators and fps used everywhere else. Every play path ends in PlayCurrentAnimation, which
 * starts the clip on both animators and recomputes seconds and frames; DoUpdate then advances both
 * clocks and handles Loop and Once endings.
 */
using System;
using UnityEngine;

/// <summary>
/// Reads animations data and plays them
/// Only non-static object responsable of timming animations
/// </summary>
public class MecanimHelper
{
    /// <summary>
    /// Character whose CurrentMove, Controller, MovesHelper and Movement are read and written
    /// during playback and update.
    /// </summary>
    private BrawlerCharacter _character;
    /// <summary>
    /// Main Animator taken from the character's own component; it is advanced only on input frames
    /// and queried for state info, clip weights and root motion.
    /// </summary>
    private Animator _animator;
    /// <summary>
    /// Mirror Animator that receives every parameter and play call but is advanced by the real
    /// frame delta; Initialize only logs an error when it is missing, and the other methods call it
    /// without checking.
    /// </summary>
    private Animator _smoothAnimator;

    /// <summary>
    /// Animation currently driven on both animators, holding either a move or a basic move.
    /// </summary>
    private AnimationData _currentAnimationData;
    /// <summary>
    /// Basic move kept ticking in the background while something else occupies the current slot;
    /// null when nothing is set aside.
    /// </summary>
    private AnimationData _currentBasicMoveAnimationData;

    /// <summary>
    /// Frames per second from the preloaded config, used by GetFrame to turn seconds into frame
    /// counts.
    /// </summary>
    private float _fps;

    public MecanimHelper()
    {
    }

    #region GETS&SETS

    public AnimationData CurrentAnimationData
    {
        get { return _currentAnimationData; }
    }

    public AnimationData CurrentBasicMoveAnimationData
    {
        // Falls back to the current animation when no basic move is set aside.
        get { return _currentBasicMoveAnimationData != null ? _currentBasicMoveAnimationData : _currentAnimationData; }
    }

    public Animator Animator
    {
        get { return _animator; }
    }

    public Animator SmoothAnimator
    {
        get { return _smoothAnimator; }
    }

    #endregion

    public void Initialize(BrawlerCharacter brawlerCharacter)
    {
        _fps = EntryPoint.PRELOADED_CONFIG.fps;
        _character = brawlerCharacter;
        _animator = brawlerCharacter.GetComponent<Animator>();
        // The controller comes from the player's hero setup.
        _animator.runtimeAnimatorController = brawlerCharacter.Player.PlayerSetup.Hero.UFECharacter.animatorController;
        _smoothAnimator = brawlerCharacter.smoothAnimator;

        if (_smoothAnimator)
        {
            // Both animators share one controller, so the same state hashes and parameters are
            // valid on each.
            _smoothAnimator.runtimeAnimatorController = _animator.runtimeAnimatorController;
        }
        else
        {
            Debug.LogError("Animator used for smoothing animations not found on " + brawlerCharacter.charRoot,
                brawlerCharacter.charRoot);
        }
    }

    /// <summary>
    /// Plays the given basic move.
    /// </summary>
    public void PlayBasicMove(BasicMoveInfo basicMove, float blendingTime, float normalizedTime, int animationIndex = 1)
    {
        //Save the current speed of the old basic move if there is one playing
        if (_currentBasicMoveAnimationData != null)
        {
            // The speed stored is the one the incoming basicMove reports for animationIndex, and
            // the play count is cleared before the reference is dropped.
            _currentBasicMoveAnimationData.speed = basicMove.GetAnimationSpeed(animationIndex);
            _currentBasicMoveAnimationData.timesPlayed = 0;
            _currentBasicMoveAnimationData = null; //since speed is saved release the object
        }

        // While the character has a move, the basic move is not put on the animators; only its
        // clock is set, so DoUpdate can advance it and ReplayCurrentBasicMove can resume it later.
        if (_character.CurrentMove.Move)
        {
            // The slot was cleared just above whenever it was set, so a fresh AnimationData is
            // created here on every call.
            if (_currentBasicMoveAnimationData == null)
            {
                _currentBasicMoveAnimationData = new AnimationData();
            }

            _currentBasicMoveAnimationData.ResetFromBasicMove(basicMove, animationIndex);

            // Seconds come from the normalized start, e.g. 0.5 of a 2 s clip gives 1 s played.
            _currentBasicMoveAnimationData.secondsPlayed =
                normalizedTime * _currentBasicMoveAnimationData.secondsTotal;
            _currentBasicMoveAnimationData.normalizedTime = normalizedTime;
        }
        else
        {
            if (_currentAnimationData == null)
            {
                _currentAnimationData = new AnimationData();
                // The first animation ever played has nothing to blend from, so it starts without
                // a crossfade.
                blendingTime = 0;
            }

            _currentAnimationData.ResetFromBasicMove(basicMove, animationIndex);
            PlayCurrentAnimation(blendingTime, normalizedTime);
        }
    }

    /// <summary>
    /// Set the AnimationData and play the given move.
    /// </summary>
    public void PlayMove(MoveInfo move, float blendingTime, float normalizedTime)
    {
        // When nothing is set aside, the animation currently shown moves into the background slot
        // to keep its clock, and a new object takes the current slot for the move.
        if (_currentBasicMoveAnimationData == null)
        {
            _currentBasicMoveAnimationData = _currentAnimationData;
            _currentAnimationData = new AnimationData();
        }

        // Reached only when a basic move was already set aside and nothing is current; blending is
        // dropped because there is no pose to blend from.
        if (_currentAnimationData == null)
        {
            _currentAnimationData = new AnimationData();
            blendingTime = 0;
        }

        _currentAnimationData.ResetFromMove(move);

        PlayCurrentAnimation(blendingTime, normalizedTime);
    }

    /// <summary>
    /// Parameters go to both animators so they stay in matching states; GetFloat reads only the
    /// main one.
    /// </summary>
    public void SetFloat(int nameHash, float value)
    {
        _smoothAnimator.SetFloat(nameHash, value);
        _animator.SetFloat(nameHash, value);
    }

    public void SetTrigger(int nameHash)
    {
        _smoothAnimator.SetTrigger(nameHash);
        _animator.SetTrigger(nameHash);
    }

	public float GetFloat(int nameHash)
	{
		return _animator.GetFloat(nameHash);
	}


    /// <summary>
    /// Starts the current animation on layer 0 of both animators, then recomputes its length,
    /// seconds and frame counts.
    /// </summary>
    private void PlayCurrentAnimation(float blendingTime, float normalizedTime)
    {

        // Debug-only trace that names which blend-out rule of the last basic move or move state,
        // and which blend-in rule of the new animation, contain the rule that was used.
        if (GameplayController.DEBUG.enabled && GameplayController.DEBUG.animationBlend)
        {
            BlendingRule rule = _character.Controller.lastUsedBlendingRule;
            if (rule != null || blendingTime != 0)
            {
                string blendReason = string.Empty;
                if (rule != null)
                {
                    blendReason += ",  Rule: ";
                    if (_character.Controller.lastBasicMoveState != null)
                    {
                        if (_character.Controller.lastBasicMoveState.blendOutRules.ContainsRule(rule))
                        {
                            blendReason += _character.Controller.lastBasicMoveState + ".blendOut (" +
                                           (rule.IsAnySource() ? "default)" : "custom)");
                        }
                    }
                    else
                    {
                        if (_character.Controller.lastMoveState != null &&
                            _character.Controller.lastMoveState.blendOutRules.ContainsRule(rule))
                        {
                            blendReason += _character.Controller.lastMoveState.name.Replace("(Clone)", string.Empty) +
                                           ".blendOut (" + (rule.IsAnySource() ? "default)" : "custom)");
                        }
                    }
                    if (_currentAnimationData.basicMove != null)
                    {
                        if (_currentAnimationData.basicMove.blendInRules.ContainsRule(rule))
                        {
                            blendReason += _currentAnimationData.basicMove + ".blendIn (" +
                                           (rule. IsAnySource() ? "default)" : "custom)"); ;
                        }
                    }
                    else
                    {
                        if (_currentAnimationData.move.blendInRules.ContainsRule(rule))
                        {
                            blendReason += _currentAnimationData.move.name.Replace("(Clone)", string.Empty) + ".blendIn (" +
                                           (rule.IsAnySource() ? "default)" : "custom)");
                        }
                    }
                }
                Debug.Log("Blend Animation: " + _currentAnimationData.clip.name + blendReason + " Value: " + blendingTime + "s");
            }
        }

        if (_currentAnimationData == null)
        {
            return;
        }

        // Zero or negative blending jumps straight to normalizedTime; Update(0) applies the new
        // pose at once without advancing time.
        if (blendingTime <= 0)
        {
            _smoothAnimator.Play(_currentAnimationData.clipHash, 0, normalizedTime);
            _smoothAnimator.Update(0);
            _animator.Play(_currentAnimationData.clipHash, 0, normalizedTime);
            _animator.Update(0);
        }
        else
        {
            // CrossFadeInFixedTime takes its offset in seconds, so normalizedTime is scaled by the
            // length held before the recompute below, e.g. 0.25 of a 2 s clip starts at 0.5 s.
            _smoothAnimator.CrossFadeInFixedTime(_currentAnimationData.clipHash, blendingTime, 0,
                normalizedTime * _currentAnimationData.secondsTotal);
            _smoothAnimator.Update(0);
            _animator.CrossFadeInFixedTime(_currentAnimationData.clipHash, blendingTime, 0,
                normalizedTime * _currentAnimationData.secondsTotal);
            _animator.Update(0);
        }

        // The length is read only after the play call and Update(0), so that a blend tree's state
        // is already current on the animator.
        _currentAnimationData.secondsTotal = GetCurrentClipLength();
        _currentAnimationData.normalizedTime = normalizedTime;
        _currentAnimationData.secondsPlayed = normalizedTime * _currentAnimationData.secondsTotal;
        // GetFrame turns seconds into frames, e.g. 0.5 s at 60 fps and speed 1 gives frame 30, and
        // 2 s gives 120 total.
        _currentAnimationData.currentFrame = GetFrame(_currentAnimationData.secondsPlayed, _fps, _currentAnimationData.speed);
        _currentAnimationData.totalFrames = GetFrame(_currentAnimationData.secondsTotal, _fps, _currentAnimationData.speed);

        //Blendings will be saved on CurrentMove too if move and animation are being played
        if (_currentAnimationData.move && _character.CurrentMove.Move == _currentAnimationData.move)
        {
            _character.CurrentMove.normalizedTime = _currentAnimationData.normalizedTime;
            _character.CurrentMove.currentFrame = _currentAnimationData.currentFrame;
            _character.CurrentMove.totalFrames = _currentAnimationData.totalFrames;
        }
    }

	/// <summary>
	/// Returns basic move currently playing
	/// </summary>
	/// <returns></returns>
    public AnimationData GetCurrentBasicMoveAnimationData()
    {
        // The current slot wins if it holds a basic move; otherwise the background slot is
        // returned, and null when neither has one.
        if (_currentAnimationData != null && _currentAnimationData.basicMove != null)
        {
            return _currentAnimationData;
        }

        if (_currentBasicMoveAnimationData != null)
        {
            return _currentBasicMoveAnimationData;
        }

        return null;
    }

    /// <summary>
    /// Returns the length of the _currentAnimationData. If the current animation clip is a BlendTree the length will be extracted from the animator.
    /// </summary>
    public float GetCurrentClipLength()
    {
        // A blend tree has no fixed clip length, so the state is matched by short name hash, first
        // in the current state and then in the next state during a crossfade. Requires a non-null
        // current animation.
        if (_currentAnimationData.IsBlendTree)
        {
            float length = 0;
            AnimatorStateInfo stateInfo = _animator.GetCurrentAnimatorStateInfo(0);
            if (stateInfo.shortNameHash == _currentAnimationData.clipHash)
            {
                length = stateInfo.length;
            }
            else
            {
                stateInfo = _animator.GetNextAnimatorStateInfo(0);
                if (stateInfo.shortNameHash == _currentAnimationData.clipHash)
                {
                    length = stateInfo.length;
                }
                else
                {
                    Debug.LogError("Could not find " + _currentAnimationData.clip.name +
                                    "'s state hash in CurrentAnimatorState nor in NextAnimatorState so something went wrong! Returning length of CurrentAnimatorState anyway!",_animator);
                    // If neither state matches, the current state's length is returned anyway.
                    length = _animator.GetCurrentAnimatorStateInfo(0).length;
                }
            }
            return length;
        }

        return _currentAnimationData.clip.length;
    }

    /// <summary>
    /// Returns the _currentAnimationData's speed. If the current animation clip is a BlendTree its speed will be extracted from the animator.
    /// </summary>
    public float GetCurrentClipSpeed()
    {
        // Uses the same current-then-next state lookup as GetCurrentClipLength, but reads the
        // speed instead.
        if (_currentAnimationData.IsBlendTree)
        {
            float speed = 0;
            AnimatorStateInfo stateInfo = _animator.GetCurrentAnimatorStateInfo(0);
            if (stateInfo.shortNameHash == _currentAnimationData.clipHash)
            {
                speed = stateInfo.speed;
            }
            else
            {
                stateInfo = _animator.GetNextAnimatorStateInfo(0);
                if (stateInfo.shortNameHash == _currentAnimationData.clipHash)
                {
                    speed = stateInfo.speed;
                }
                else
                {
                    Debug.LogError("Could not find " + _currentAnimationData.clip.name +
                                    "'s state hash in CurrentAnimatorState nor in NextAnimatorState so something went wrong! Returning speed of CurrentAnimatorState anyway!",_animator);
                    speed = _animator.GetCurrentAnimatorStateInfo(0).speed;
                    // Debug.Break pauses the editor so the mismatch can be inspected.
                    Debug.Break();
                }
            }
            return speed;
        }

        // For plain clips this is the stored speed, which SetSpeed can change.
        return _currentAnimationData.speed;
    }

    /// <summary>
    /// Sets the speed for the _currentAnimationData
    /// </summary>
    /// <param name="speed"></param>
    public void SetSpeed(float speed)
    {
        _currentAnimationData.speed = speed;
    }

    /// <summary>
    /// Returns true if the given animData is being played
    /// </summary>
    public bool IsPlaying(AnimationData animData)
    {
        return _currentAnimationData == animData;
    }


    /// <summary>
    /// Returns true if the given animData is being played
    /// </summary>
    public bool IsPlaying(AnimationData animData, float weight)
    {
        if (animData == null)
        {
            return false;
        }

        if (_currentAnimationData == null)
        {
            return false;
        }

        // A Once animation that has completed at least once counts as not playing, even though it
        // is still current.
        if (_currentAnimationData == animData && animData.wrapMode == AnimationWrapMode.Once)
        {
            if (animData.timesPlayed > 0)
            {
                return false;
            }
        }

        if (_currentAnimationData == animData && animData.wrapMode == AnimationWrapMode.ClampForever)
        {
            return true;
        }

        // Otherwise being the current object is enough, whatever the weight.
        if (_currentAnimationData == animData)
        {
            return true;
        }

        // When it is not current, the animation still counts if its clip is on layer 0 of the main
        // animator with at least the given weight, e.g. a clip fading out at 0.3 passes a weight
        // of 0.2.
        AnimatorClipInfo[] infos = _animator.GetCurrentAnimatorClipInfo(0);
        foreach (AnimatorClipInfo info in infos)
        {
            if (animData.clip == info.clip && info.weight >= weight)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the normalized time of the current animation
    /// </summary>
    public float GetCurrentClipPosition()
    {
        // Returns 0 when nothing is current, whereas GetCurrentClipSecondsPlayed dereferences
        // without checking.
        if (_currentAnimationData == null)
        {
            return 0;
        }
        return _currentAnimationData.normalizedTime;
    }

    /// <summary>
    /// Returns the seconds of the current animation
    /// </summary>
    public float GetCurrentClipSecondsPlayed()
    {
        return _currentAnimationData.secondsPlayed;
    }

    /// <summary>
    /// Returns the state hash of the basic move depending on the animation index passed as argument
    /// </summary>
    public int GetStateHash(BasicMoveInfo basicMove, int animationIndex = 1)
    {
        // Any index other than 2, 3 or 4, including 0 and negative values, falls back to hash1.
        switch (animationIndex)
        {
            case 2:
                return basicMove.hash2;
            case 3:
                return basicMove.hash3;
            case 4:
                return basicMove.hash4;
            case 1:
            default:
                return basicMove.hash1;
        }
    }

    /// <summary>
    /// Returns the state hash of the move
    /// </summary>
    public int GetStateHash(MoveInfo move)
    {
        return move.animationHash;
    }

    /// <summary>
    /// Returns true if the given basic move is being played
    /// </summary>
    public bool IsPlaying(BasicMoveInfo basicMove)
    {
        // Both slots are checked, so a basic move set aside behind a move still counts as playing.
        return (_currentBasicMoveAnimationData != null && _currentBasicMoveAnimationData.basicMove == basicMove) ||
               (_currentAnimationData != null && _currentAnimationData.basicMove == basicMove);
    }

    /// <summary>
    /// Returns true if the given move is being played
    /// </summary>
    public bool IsPlaying(MoveInfo move)
    {
        return _currentAnimationData != null && _currentAnimationData.move == move;
    }

    /// <summary>
    /// Updates the animation every frame and does all needed operations.
    /// </summary>
    public void DoUpdate(bool isInputFrame, float deltaTime)
    {
        //hack alert: Animator.Update won't work if any of the Animators is enabled in the scene
        if (_smoothAnimator.enabled)
        {
            // With both disabled, time moves only through the manual Update calls below.
            _smoothAnimator.enabled = false;
        }
        if (_animator.enabled)
        {
            _animator.enabled = false;
        }

        if (_currentAnimationData == null || _currentAnimationData.clip == null)
        {
            return;
        }
        // Every delta is scaled by the clip speed, so a speed of 0.5 advances half as fast.
        float clipSpeed = GetCurrentClipSpeed();

        // The mirror animator advances every call by the real frame delta.
        _smoothAnimator.Update(deltaTime * clipSpeed);

        // Game logic advances only on input frames, by the fixed InputDeltaTime, keeping frame
        // counts tied to input steps and not to render rate.
        if (isInputFrame)
        {
            float v = GameplayController.InputDeltaTime * clipSpeed;
            _animator.Update(v);

            if (_character.CurrentMove.Move && _character.CurrentMove.Move.applyRootMotion)
            {
                // Root motion from this step is passed to movement with x and y scaled by the
                // move's multipliers and z unchanged.
                _character.Movement.SetRootMotion(new Vector3(
                    _animator.deltaPosition.x * _character.CurrentMove.Move.rootMotionxMultiplier,
                    _animator.deltaPosition.y * _character.CurrentMove.Move.rootMotionyMultiplier,
                    _animator.deltaPosition.z));
            }

            _currentAnimationData.secondsTotal = GetCurrentClipLength();
            // Frame trace: with InputDeltaTime 1/60 and speed 2, one step adds 1/30 s, and
            // GetFrame gives round(1/30*60/2*100)*0.01 = frame 1.
            _currentAnimationData.secondsPlayed += v;
            _currentAnimationData.normalizedTime = _currentAnimationData.secondsPlayed / _currentAnimationData.secondsTotal;
            _currentAnimationData.currentFrame = GetFrame(_currentAnimationData.secondsPlayed, _fps, clipSpeed);

            // Only blend trees refresh totalFrames, since their length can change with the blend
            // parameter; plain clips keep the value from PlayCurrentAnimation.
            if (_currentAnimationData.IsBlendTree)
            {
                _currentAnimationData.totalFrames = GetFrame(_currentAnimationData.secondsTotal, _fps, clipSpeed);
            }

            //Updates the current move frame if the one playing is CurrentMove
            if (_currentAnimationData.move && _character.CurrentMove.Move == _currentAnimationData.move)
            {
                _character.CurrentMove.normalizedTime = _currentAnimationData.normalizedTime;
                _character.CurrentMove.currentFrame = _currentAnimationData.currentFrame;
            }

            // The set-aside basic move keeps advancing at its own speed while not shown, so it can
            // be resumed at the right point.
            if (_currentBasicMoveAnimationData != null)
            {
                _currentBasicMoveAnimationData.secondsPlayed += GameplayController.InputDeltaTime * _currentBasicMoveAnimationData.speed;
                _currentBasicMoveAnimationData.normalizedTime = _currentBasicMoveAnimationData.secondsPlayed / _currentBasicMoveAnimationData.secondsTotal;
                _currentBasicMoveAnimationData.currentFrame = GetFrame(
                    _currentBasicMoveAnimationData.secondsPlayed, _fps, _currentBasicMoveAnimationData.speed);
            }

            if (_currentBasicMoveAnimationData != null &&
                _currentBasicMoveAnimationData.currentFrame >= _currentBasicMoveAnimationData.totalFrames)
            {
                // A finished Once basic move is killed and the controller picks new basic moves; a
                // Loop one restarts its clock and reports the loop end.
                if (_currentBasicMoveAnimationData.wrapMode == AnimationWrapMode.Once)
                {
                    _character.MovesHelper.KillCurrentBasicMove(true);
                    _character.Controller.PlayBasicMoves();
                }
                else if (_currentBasicMoveAnimationData.wrapMode == AnimationWrapMode.Loop)
                {
                    _currentBasicMoveAnimationData.secondsPlayed = 0;
                    _currentBasicMoveAnimationData.currentFrame = 0;
                    _currentBasicMoveAnimationData.normalizedTime = 0;
                    _character.MovesHelper.OnBasicMoveLoopEnd(_currentBasicMoveAnimationData);
                }
            }

            if (_currentAnimationData.currentFrame >= _currentAnimationData.totalFrames)
            {
                // timesPlayed counts completions and is read by IsPlaying with a weight.
                _currentAnimationData.timesPlayed++;
                if (_currentAnimationData.wrapMode == AnimationWrapMode.Loop)
                {
                    // Loop restarts the clock, resets the effect flags for the move or basic move
                    // so they fire again, reports the loop end, and replays from 0 with no
                    // blending.
                    _currentAnimationData.secondsPlayed = 0;
                    _currentAnimationData.normalizedTime = 0;
                    _currentAnimationData.currentFrame = 0;

                    if (_currentAnimationData.move && _character.CurrentMove.Move == _currentAnimationData.move)
                    {
                        _character.CurrentMove.normalizedTime = _currentAnimationData.normalizedTime;
                        _character.CurrentMove.currentFrame = _currentAnimationData.currentFrame;
                        _character.CurrentMove.SetParticleEffectsCasted(false);
                        _character.CurrentMove.SetSoundEffectsCasted(false);
                    }

                    if (_currentAnimationData.basicMove != null)
                    {
                        ParticleEffectsHelper.SetCasted(_currentAnimationData.basicMove.particleEffects, false);
                        ParticleEffectsHelper.SetCasted(_currentAnimationData.basicMove.particleEffects2, false);
                        AudioManager.SetCasted(_currentAnimationData.basicMove.soundEffects, false);
                        AudioManager.SetCasted(_currentAnimationData.basicMove.soundEffects2, false);
                    }

                    _character.MovesHelper.OnBasicMoveLoopEnd(_currentAnimationData);

                    PlayCurrentAnimation(0, 0);
                }
                else if (_currentAnimationData.wrapMode == AnimationWrapMode.Once)
                {
                    // Once clamps to the end, and the animator keeps its last pose. Frames are not
                    // reset, so this branch runs again on each later input frame and raises
                    // timesPlayed each time.
                    _currentAnimationData.normalizedTime = 1;
                    if (_currentAnimationData.move && _character.CurrentMove.Move == _currentAnimationData.move)
                    {
                        _character.CurrentMove.normalizedTime = _currentAnimationData.normalizedTime;
                        _character.CurrentMove.currentFrame = _currentAnimationData.currentFrame;
                    }
                }
            }
        }
    }

    public void SetMoveBlendParam(float value, bool updatePose)
    {
        // Written to both animators; updatePose applies the new blend at once without advancing
        // time.
        _smoothAnimator.SetFloat(AnimationHash.moveBlendParam, value);
        _animator.SetFloat(AnimationHash.moveBlendParam, value);
        if (updatePose)
        {
            _smoothAnimator.Update(0);
            _animator.Update(0);
        }
    }

    /// <summary>
    /// Returns the blend parameter going on
    /// </summary>
    public float GetMoveBlendParam()
    {
        return _animator.GetFloat(AnimationHash.moveBlendParam);
    }

    /// <summary>
    /// Checks if the current animation has finished and kills it if it is a basic move that only should be played once
    /// </summary>
    public void CheckBasicMoveFinished()
    {
        // Only a current basic move in Once mode is ended here; moves and looping animations are
        // left alone.
        if (_currentAnimationData != null &&
            _currentAnimationData.currentFrame >= _currentAnimationData.totalFrames)
        {
            if (_currentAnimationData.wrapMode == AnimationWrapMode.Once && _currentAnimationData.basicMove != null)
            {
                _character.MovesHelper.KillCurrentBasicMove(true);
                _character.Controller.PlayBasicMoves();
            }
        }
    }

    public void CheckReplayCurrentBasicMove()
    {
        // Resumes only when the character has no move and a basic move is set aside.
        if (!_character.CurrentMove.Move && _currentBasicMoveAnimationData != null)
        {
            ReplayCurrentBasicMove();
        }
    }

    /// <summary>
    /// Replays the current basic move in case of none move playing
    /// </summary>
    private void ReplayCurrentBasicMove()
    {
        if (_currentBasicMoveAnimationData != null)
        {
            // The blending rule is chosen from the move that was showing toward the set-aside
            // basic move and stored on the controller, where the debug trace reads it.
            _character.Controller.lastUsedBlendingRule =
                BlendingRules.FindBestRule(_currentAnimationData.move, _currentBasicMoveAnimationData.basicMove);
            // The set-aside basic move becomes current and the background slot is emptied.
            _currentAnimationData = _currentBasicMoveAnimationData;
            _currentBasicMoveAnimationData = null;
            float blendingTime = 0;
            if (_character.Controller.lastUsedBlendingRule != null)
            {
                blendingTime = _character.Controller.lastUsedBlendingRule.GetValue();
            }
            // A clip in WrapMode.Once resumes from the normalized time DoUpdate kept for it; any
            // other mode restarts from 0.
            PlayCurrentAnimation(blendingTime,
                _currentAnimationData.clip.wrapMode == WrapMode.Once 
                ? _currentAnimationData.normalizedTime : 0);
        }
    }

    #region HELPERS

    /// <summary>
    /// Converts seconds to a whole frame at the given fps, dividing by speed.
    /// </summary>
    public static int GetFrame(float secondsPlayed, float fps, float speed = 1)
    {
        // Rounding to two decimals before truncating absorbs float error, e.g. 0.49999 s at 60 fps
        // is 29.9994, which rounds to 30.00 and becomes frame 30 instead of 29.
        float frame = Mathf.Round(secondsPlayed * fps / speed * 100) * 0.01f;
        return (int) frame;
    }

    #endregion
}
