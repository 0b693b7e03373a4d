/// <summary>
/// Classic mode subclass whose update only defers to the base.
/// </summary>
public class GhostBrawlGameMode : ClassicGameMode
{
    public GhostBrawlGameMode()
    {
    }

    public override void DoInputUpdate()
    {
        base.DoInputUpdate();
    }
}
