/// <summary>
/// AI behavior choices, with Any fixed at zero and None last.
/// </summary>
public enum AIBehavior
{
    Any = 0,
    VeryDefensive,
    Defensive,
    Balanced,
    Aggressive,
    VeryAggressive,
    Jump,
    Run,
    Stand,
    ReturnToSpot,
    GoldenBelt,
    None
}
