/// <summary>
/// Notifies the walrus character that an ice platform was built whenever this move starts.
/// </summary>
public class Walrus_IcePlatform : SimpleCustomMoveLogic
{
    public override void OnMoveStart(CurrentMoveInfo currentMove)
    {
        base.OnMoveStart(currentMove);
        WalrusCharacter walrus = _character as WalrusCharacter;
        walrus.IcePlatformBuilt();
    }
}
