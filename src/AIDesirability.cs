/// <summary>
/// Seven explicitly numbered grades, from 0 for worst to 6 for best.
/// </summary>
public enum AIDesirability
{
    TheWorstOption = 0,
    VeryUndesirable = 1,
    Undesirable = 2,
    NotBad = 3,
    Desirable = 4,
    VeryDesirable = 5,
    TheBestOption = 6
}
