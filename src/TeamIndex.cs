/// <summary>
/// The value is the team colour index (UIOptions.GetTeamColor); members are set in data only.
/// </summary>
public enum TeamIndex
{
}
