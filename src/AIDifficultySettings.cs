using System;

/// <summary>
/// One CPU difficulty level: the behaviour the AI starts with and the values that override its
/// AI definition's advanced options (each only when its override flag is set).
/// </summary>
[Serializable]
public class AIDifficultySettings
{
	public AIDifficultyLevel difficultyLevel;
	public AIBehavior startupBehavior = AIBehavior.Any;

	public bool overrideTimeBetweenDecisions;
	public float timeBetweenDecisions;

	public bool overrideTimeBetweenActions;
	public float timeBetweenActions = 0.05f;

	public bool overrideRuleCompliance;
	public float ruleCompliance = 0.9f;

	public bool overrideAggressiveness;
	public float aggressiveness = 0.5f;

	public bool overrideComboEfficiency;
	public float comboEfficiency = 1.0f;

	/// <summary>
	/// Ignored in Practice.
	/// </summary>
	public bool overrideDI;
	public DIType diType;
}
