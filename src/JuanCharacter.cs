/// <summary>
/// Installs a JuanMovesHelper before base initialization runs.
/// </summary>
public class JuanCharacter : BrawlerCharacter
{
	public JuanCharacter()
	{
	}

	public override void Initialize(Player p)
	{
		_movesHelper = new JuanMovesHelper();
		base.Initialize(p);
	}
}
