using System;

/// <summary>
/// The settings from which AIInfo generates an AI's standard fuzzy rules: the distance it likes to
/// fight at, whether it directional-influences out of hits and how, and an optional move it likes
/// to play; plus movement habits that the pathfinding and move checks read directly.
/// </summary>
[Serializable]
public class AIRulesGenerator
{
	/// <summary>
	/// Farther than this the AI closes in; at or nearer it attacks. Also the distance it flees to.
	/// </summary>
	public CharacterDistance preferableCombatDistance = CharacterDistance.Close;

	/// <summary>
	/// How near a custom target point counts as reached.
	/// </summary>
	public CharacterDistance preferableCustomMoveDistance = CharacterDistance.VeryClose;

	public bool useDI = true;
	public DIType diType = DIType.Normal;

	/// <summary>
	/// A move the AI plays whenever it is in range, besides its other attacks; none when null.
	/// </summary>
	public MoveInfo specificMove;

	/// <summary>
	/// Sprints along paths whose steps are longer than sprintTresholdDistance cells.
	/// </summary>
	public bool autoSprint = true;
	public float sprintTresholdDistance = 3f;

	/// <summary>
	/// Double jumps as soon as it falls or touches something above, not only at the top of a jump.
	/// </summary>
	public bool autoDoubleJump;

	/// <summary>
	/// Lowest difficulty at which the AI breaks combos, evades and uses DI.
	/// </summary>
	public AIDifficultyLevel advancedReactionsFromLevel = AIDifficultyLevel.Four_4;
}
