/// <summary>
/// Four ways to combine desirability values: average, clamped sum, max, min.
/// </summary>
public enum AIAttackDesirabilityCalculation
{
    Average,
    ClampedSum,
    Max,
    Min
}
