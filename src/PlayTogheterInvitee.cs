/// <summary>
/// A player named in a console "play together" request; the code reads no field of it.
/// </summary>
public class PlayTogheterInvitee
{
}
