/// <summary>
/// Basic move slots in which several members set explicit values, which leaves gaps. JumpUp is 8,
/// then JumpFall 11, JumpDoubleUp 15, HurtLight 31 and BounceOnBelly 43. Inserting a member before
/// any of these shifts only the values that follow it up to the next explicit value.
/// </summary>
public enum BasicMoveReference
{
    Idle,
    Sprint,
    Locomotion,
    SprintStart,
    Turn,
    TurnSprint,
    SprintBreak,
    TakeOff,
    JumpUp,
    JumpFall = 11,
    JumpDoubleUp = 15,
    JumpDoubleFall = 19,
    EdgeBalance,
    LandHeavy,
    LandSoft,
    HurtLight = 31,
    HurtLightAir,
    HurtLightUp,
    HurtLightDown,
    HurtKnockback,
    HurtKnockbackLauncher,
    HurtKnockbackUpSpin,
    HurtKnockbackDownFaceBounce,
    FallDownBack,
    FallDownFront,
    BounceOnBelly = 43,
    BounceOnBack,
    LayingOnGround,
    StandUp,
    HurtKnockbackLauncherLoop,
    HurtKnockbackDownFaceBounceLoop,
    StandUpReverse,
    BounceLight
}
