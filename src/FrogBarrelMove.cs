/// <summary>
/// Custom move logic for FrogBarrelSpecial.
/// </summary>
public class FrogBarrelMove : CustomMoveLogic
{
	protected FrogCharacter fCharacter;

	public override void Initialize(BrawlerCharacter bcc)
	{
		base.Initialize(bcc);
		// The cast uses as, so fCharacter is null when the owner is not a FrogCharacter.
		fCharacter = _character as FrogCharacter;
	}

	public override bool CustomEntryCondition(MoveInfo move)
	{
		// Barrel moves may start only while the frog is carrying a character.
		return this.fCharacter.IsCarryingCharacter;
	}
}
