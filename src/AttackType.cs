/// <summary>
/// Attack and move categories, including four dash directions, specials, recovery and helper moves.
/// </summary>
public enum AttackType
{
    Neutral,
    ForwardAttack,
    BackAttack,
    SmashSide,
    SmashDown,
    SmashUp,
    Evade,
    EnterRage,
    ComboBreaker,
    DashFwd,
    DashBack,
    DashDown,
    DashUp,
    DownAttack,
    UpAttack,
    NeutralSpecial,
    ForwardSpecial,
    Recovery,
    HelperMove
}
