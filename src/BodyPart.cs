/// <summary>
/// Character hit box points; none (zero) is an unset field.
/// </summary>
public enum BodyPart
{
	none = 0,
	root,
	head,
	rightHand,
	custom1,
	grabPointVictim
}
