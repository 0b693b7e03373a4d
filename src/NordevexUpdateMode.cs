/// <summary>
/// Which Unity update callback to run in, or None at zero.
/// </summary>
public enum NordevexUpdateMode
{
    None,
    Update,
    LateUpdate,
    FixedUpdate
}
