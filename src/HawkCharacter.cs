/// <summary>
/// Assigns a HawkMovesHelper before calling base Initialize, which can then use it.
/// </summary>
public class HawkCharacter : BrawlerCharacter
{
	public HawkCharacter()
	{
	}

	public override void Initialize(Player p)
	{
		_movesHelper = new HawkMovesHelper();
		base.Initialize(p);
	}
}
