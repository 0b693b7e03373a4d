/// <summary>
/// Picks the state machine flow: beginner tutorial, advanced tutorial or pinata breaker.
/// </summary>
public enum FSMType
{
	BeginnerTutorial,
	AdvancedTutorial,
	PinataBreaker
}
