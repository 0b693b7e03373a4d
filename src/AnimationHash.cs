/*
 * Caches Animator hashes of state and parameter names in static integer fields, so animation code
 * can use integer IDs instead of strings. Every field stays zero until Setup has run once.
 */
using UnityEngine;

public static class AnimationHash
{
    public static int locomotionState;
    public static int jumpState;
    public static int jumpFallState;
    public static int doubleJumpState;
    public static int doubleJumpFallState;
    public static int speedFloat;
    public static int airHorizontalSpeedFloat;
    public static int LauncherRotationFloat;
    public static int moveBlendParam;

    // Notice that this class is not a MonoBehaviour, so you need to call this yourself.
    public static void Setup()
    {
        // Each hash comes from the exact name string. A state or parameter renamed in the Animator
        // controller would no longer match its cached value.
        locomotionState = Animator.StringToHash("Locomotion");
        jumpState = Animator.StringToHash("Jump");
        jumpFallState = Animator.StringToHash("Jump_Fall");
        doubleJumpState = Animator.StringToHash("Double_Jump");
        doubleJumpFallState = Animator.StringToHash("Double_Jump_Fall");
        speedFloat = Animator.StringToHash("Speed");
        airHorizontalSpeedFloat = Animator.StringToHash("AirHorizontalSpeed");
        LauncherRotationFloat = Animator.StringToHash("LauncherRotation");
        moveBlendParam = Animator.StringToHash("MoveBlendParam");
    }
}
