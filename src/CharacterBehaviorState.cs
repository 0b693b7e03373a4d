/*
 * Serializable set of flags and counters describing what the character is doing, exposed through
 * properties that are mostly plain pass-throughs. The only property with a side effect is
 * IsJumping, whose clearing also clears IsTakingOff. Reset restores a chosen subset of flags and
 * refills AvailableJumps from the character's physics data, while ResetJumpVariables touches only
 * the jump flags. Fields marked SerializeField are saved and shown in the Unity inspector; the
 * auto-properties and _inMeteor are not.
 */
using System;
using UnityEngine;

/// <summary>
/// This class holds the current behavior state of the character
/// </summary>
[Serializable]
public class CharacterBehaviorState
{
    /// <summary>
    /// All fields start at false or 0, so AvailableJumps is 0 until ResetAvailableJumps or Reset
    /// runs.
    /// </summary>
    public CharacterBehaviorState()
    {
    }

    [SerializeField]
    private bool _grabbed;

    [SerializeField]
    private bool _isDashDancing;

    [SerializeField]
    private bool _isSprinting;

    [SerializeField]
    private bool _isJumping;

    [SerializeField]
    private bool _isTurning;

    [SerializeField]
    private bool _isDead;

    [SerializeField]
    private bool _stunned;

    /// <summary>
    /// Frame count kept alongside IsStunned; nothing in this class counts it down.
    /// </summary>
    [SerializeField]
    private int _stunnedFrames;

    [SerializeField]
    private bool _isMeteorSmash;

    /// <summary>
    /// Written from outside; this class never copies the current stun state into it.
    /// </summary>
    [SerializeField]
    private bool _stunnedlastFrame;

    [SerializeField]
    private bool _isInvincible;

    [SerializeField]
    private bool _blocking;

    [SerializeField]
    private bool _doubleJumping;

    [SerializeField]
    private bool _smallJunping;

    /// <summary>
    /// Remaining jumps, refilled from the character's multiJumps setting.
    /// </summary>
    [SerializeField]
    private int _availableJumps;

    [SerializeField]
    private bool _crouching;

    [SerializeField]
    private bool _flatDown;

    [SerializeField]
    private bool _afterRecovery;

    [SerializeField]
    private bool _airRolling;

    /// <summary>
    /// Lacks SerializeField, so Unity neither saves it nor shows it in the inspector.
    /// </summary>
    private bool _inMeteor;

    [SerializeField]
    private bool _isGhost;
    [SerializeField]
    private bool _poisoned;

    public bool IsGrabbed
    {
        get { return _grabbed; }
        set { _grabbed = value; }
    }

    public bool IsDashDancing
    {
        get { return _isDashDancing; }
        set
        {
            _isDashDancing = value;
        }
    }

    public bool IsSprinting
    {
        get { return _isSprinting; }
        set
        {
            if (value != _isSprinting)
            {
                _isSprinting = value;
            }
        }
    }

    public bool IsJumping
    {
        get { return _isJumping; }
        set
        {
            _isJumping = value;
            // Ending a jump also ends the take-off, so IsTakingOff cannot stay true after the
            // jump; setting true leaves IsTakingOff unchanged.
            if (!_isJumping)
                IsTakingOff = false;
        }
    }

    public bool IsTurning
    {
        get { return _isTurning; }
        set { _isTurning = value; }
    }

    /// <summary>
    /// Auto-properties have compiler-made backing fields, which Unity does not serialize.
    /// </summary>
    public bool IsTakingOff { get; set; }

    public bool IsLanding { get; set; }

    public bool IsDead
    {
        get { return _isDead; }
        set { _isDead = value; }
    }

    public bool IsStunned
    {
        get { return _stunned; }
        set { _stunned = value; }
    }

    public int StunnedFrames
    {
        get { return _stunnedFrames; }
        set { _stunnedFrames = value; }
    }

    public bool IsMeteorSmash
    {
        get { return _isMeteorSmash; }
        set { _isMeteorSmash = value; }
    }

    public bool WasStunnedLastFrame
    {
        get { return _stunnedlastFrame; }
        set { _stunnedlastFrame = value; }
    }

    public bool IsInvincible
    {
        get { return _isInvincible; }
        set { _isInvincible = value; }
    }

    public bool IsBlocking
    {
        get { return _blocking; }
        set { _blocking = value; }
    }

    public bool IsDoubleJumping
    {
        get { return _doubleJumping; }
        set { _doubleJumping = value; }
    }

    public bool IsSmallJumping
    {
        get { return _smallJunping; }
        set { _smallJunping = value; }
    }

    public int AvailableJumps
    {
        get { return _availableJumps; }
        set { _availableJumps = value; }
    }

    public bool IsCrouching
    {
        get { return _crouching; }
        set { _crouching = value; }
    }

    /// <summary>
    /// Variable set by the fall down move state to not transit to the
    /// "Fall Down" state if the move is not interrupted
    /// </summary>
    public bool IsFlatDown
    {
        get { return _flatDown; }
        set { _flatDown = value; }
    }

    /// <summary>
    /// Variable set by the after jump recovery state transit. Used to
    /// not fall further here from "After Jump Recovery" state
    /// </summary>
    public bool RecoveryPerformed
    {
        get { return _afterRecovery; }
        set { _afterRecovery = value; }
    }

    public bool IsAirRolling
    {
        get { return _airRolling; }
        set { _airRolling = value; }
    }

    public bool InMeteor
    {
        get { return _inMeteor; }
        set { _inMeteor = value; }
    }

    public bool IsGhost
    {
        get { return _isGhost; }
        set { _isGhost = value; }
    }

    public bool IsPoisoned
    {
        get { return _poisoned; }
        set { _poisoned = value; }
    }

    /// <summary>
    /// Grabbed, stunned, stun frames, invincible, blocking, crouching, turning, ghost, meteor and
    /// air-roll-related others outside this list keep their values; needs a character with
    /// CharacterInfo.
    /// </summary>
    public void Reset(BrawlerCharacter character)
    {
        IsPoisoned = false;
        IsFlatDown = false;
        // Also clears IsTakingOff through the IsJumping setter.
        IsJumping = false;
        IsLanding = false;
        IsAirRolling = false;
        IsSmallJumping = false;
        IsDoubleJumping = false;
        IsDead = false;
        IsSprinting = false;
        ResetAvailableJumps(character);
    }

    public void ResetAvailableJumps(BrawlerCharacter character)
    {
        // Read from physics on each call, so a changed multiJumps applies at the next reset; for
        // example, multiJumps 2 gives AvailableJumps 2.
        AvailableJumps = character.CharacterInfo.physics.multiJumps;
    }

    /// <summary>
    /// Clears only the jump flags and leaves AvailableJumps as it is, so landing state can be reset
    /// without refilling jumps.
    /// </summary>
    public void ResetJumpVariables()
    {
        IsJumping = false;
        IsDoubleJumping = false;
        IsLanding = false;
        IsSmallJumping = false;
    }
}
