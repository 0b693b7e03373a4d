/*
 * Turns one AI personality's definitions into an AForge fuzzy inference system.
 * GenerateInferenceSystem fills a Database with every input for both sides, plus a few extra
 * yes/no inputs, and then one output per constant string in AIReaction. Only after that does it
 * add the generated and custom rules, because the rule text names those variables and labels. The
 * Add helpers turn definition values into membership functions: yes/no sets, one narrow set per
 * enum member, overlapping sets along a scale, and angle sets for orientation. Is and Rule build
 * rules as text from enum member names, so the enum names, the label arrays in AddInputVariables
 * and the AIReaction strings must agree; FindReaction finds a reaction by the end of its name.
 */
using System;
using System.Collections.Generic;
using AForge.Fuzzy;
using UnityEngine;

/// <summary>
/// One AI personality (an asset per behaviour, named by AIInstructionsSet): its options, the rule
/// generator settings and the definitions that give the fuzzy labels their values. From these it
/// builds the fuzzy inference system that FuzzyAI feeds with the fighters' state (the AICondition
/// inputs) and asks for the desirability of each reaction (the AIReaction outputs).
/// </summary>
public class AIInfo : ScriptableObject
{
	/// <summary>
	/// Label names of every yes/no input, reused by the rule builders so that premises name the
	/// same labels.
	/// </summary>
	const string TRUE = "TRUE";
	const string FALSE = "FALSE";
	/// <summary>
	/// Upper ends of the distance, attack damage, movement speed and damage input scales; AddScale
	/// clamps any definition value above them onto the end.
	/// </summary>
	const float MAX_DISTANCE = 150f;
	const float MAX_ATTACK_DAMAGE = 100f;
	const float MAX_SPEED = 50f;
	const float MAX_DAMAGE_RATIO = 2f;
	/// <summary>
	/// Passed with each direction's centre to AngleTriangleFunction for all eight orientation
	/// labels.
	/// </summary>
	const float ORIENTATION_HALF_WIDTH = 45f;
	/// <summary>
	/// Number of intervals the centroid defuzzifier samples across an output's 0 to 1 range when it
	/// turns the fired rules into one desirability value.
	/// </summary>
	const int DEFUZZIFIER_INTERVALS = 100;

	public AIAdvancedOptions advancedOptions = new AIAdvancedOptions();
	public AIRulesGenerator rulesGenerator = new AIRulesGenerator();
	public AIDefinitions aiDefinitions = new AIDefinitions();

	/// <summary>
	/// Extra rules in the fuzzy rule language, e.g.
	/// "IF Distance_Self IS Far AND Stunned_Opponent IS TRUE THEN R03_MoveCloser IS TheBestOption".
	/// Variables are the AICondition and AIReaction names; input labels are TRUE/FALSE or the names of
	/// the matching enums and definitions, output labels the AIDesirability names.
	/// </summary>
	public string[] customRules = new string[0];

	/// <summary>
	/// A copy to change at run time (practice settings) without touching the asset.
	/// </summary>
	public AIInfo Instantiate()
	{
		return UnityEngine.Object.Instantiate(this);
	}

	/// <summary>
	/// A null desirability block falls back to a new DesirabilityDefinitions with its own defaults;
	/// TheBestOption and any value not listed take the default branch.
	/// </summary>
	public float GetDesirabilityScore(AIDesirability desirability)
	{
		DesirabilityDefinitions d = aiDefinitions.desirability ?? new DesirabilityDefinitions();
		switch (desirability)
		{
			case AIDesirability.TheWorstOption: return d.theWorstOption;
			case AIDesirability.VeryUndesirable: return d.veryUndesirable;
			case AIDesirability.Undesirable: return d.undesirable;
			case AIDesirability.NotBad: return d.notBad;
			case AIDesirability.Desirable: return d.desirable;
			case AIDesirability.VeryDesirable: return d.veryDesirable;
			default: return d.theBestOption;
		}
	}

	/// <summary>
	/// The distance the definitions give a distance label; 0 for Any.
	/// </summary>
	public float GetDistance(CharacterDistance distance)
	{
		// A null distance block likewise falls back to a new DistanceDefinitions.
		DistanceDefinitions d = aiDefinitions.distance ?? new DistanceDefinitions();
		switch (distance)
		{
			case CharacterDistance.VeryClose: return d.veryClose;
			case CharacterDistance.Close: return d.close;
			case CharacterDistance.Mid: return d.mid;
			case CharacterDistance.Far: return d.far;
			case CharacterDistance.VeryFar: return d.veryFar;
			default: return 0f;
		}
	}

	#region Inference system

	/// <summary>
	/// Builds the variables from the definitions, then the standard rules (lower difficulties leave
	/// out combo breaking, evading and DI) and the custom rules. A custom rule that does not parse is
	/// logged and left out.
	/// </summary>
	public InferenceSystem GenerateInferenceSystem(AIDifficultySettings difficulty)
	{
		// Every variable must be in the database before the first rule is added, because NewRule
		// parses the rule text against it.
		Database database = new Database();
		AddInputVariables(database, "_Self");
		AddInputVariables(database, "_Opponent");
		// These four inputs sit outside the per-side set: Frozen exists only for self, and
		// Custom_Target_Point_Valid has no side at all.
		AddBoolean(database, AICondition.Frozen_Self);
		AddBoolean(database, AICondition.AirDashPerformed_Self);
		AddBoolean(database, AICondition.AirDashPerfromed_Opponent);
		AddBoolean(database, AICondition.Custom_Target_Point_Valid);

		List<string> reactions = new List<string>();
		// Only literal fields, that is constants, become outputs, and each must hold a string or
		// the cast throws.
		foreach (System.Reflection.FieldInfo field in typeof(AIReaction).GetFields())
		{
			if (field.IsLiteral)
			{
				reactions.Add((string)field.GetRawConstantValue());
			}
		}
		for (int i = 0; i < reactions.Count; i++)
		{
			AddOutputVariable(database, reactions[i]);
		}

		InferenceSystem system = new InferenceSystem(database, new CentroidDefuzzifier(DEFUZZIFIER_INTERVALS));

		List<string> rules = new List<string>();
		GenerateRules(rules, difficulty);
		// Generated rules are numbered in list order, so their names are unique; a generated rule
		// that fails to parse throws out of this method, unlike a custom one.
		for (int i = 0; i < rules.Count; i++)
		{
			system.NewRule("Rule" + i, rules[i]);
		}

		// A null array adds no custom rules; empty entries are skipped but still use up their
		// index, so a logged number always points at the array position.
		for (int i = 0; customRules != null && i < customRules.Length; i++)
		{
			if (string.IsNullOrEmpty(customRules[i]))
			{
				continue;
			}
			try
			{
				system.NewRule("Custom" + i, customRules[i]);
			}
			catch (Exception e)
			{
				Debug.LogError("AI " + name + ": custom rule " + i + " '" + customRules[i] + "' is invalid: " + e.Message, this);
			}
		}

		return system;
	}

	void GenerateRules(List<string> rules, AIDifficultySettings difficulty)
	{
		// A null difficulty counts as advanced. Any has no distance of its own, so it is treated
		// as Close.
		bool advanced = difficulty == null || difficulty.difficultyLevel >= rulesGenerator.advancedReactionsFromLevel;
		CharacterDistance preferable = rulesGenerator.preferableCombatDistance;
		if (preferable == CharacterDistance.Any)
		{
			preferable = CharacterDistance.Close;
		}

		// Range: close in when farther than the preferred distance, attack when within it, and
		// back off from an attacker that is nearer. Turning on the spot is for the fighting range:
		// farther away, closing in turns the fighter.
		foreach (CharacterDistance distance in DistanceLabels())
		{
			string facingAway = Is(AICondition.Relative_Orientation_Self, Orientation.Back) + " AND " + Is(AICondition.Distance_Self, distance);
			// Relies on CharacterDistance being numbered from near to far. With Close preferred,
			// Mid, Far and VeryFar take the first branch: closing in is desirable (very desirable
			// at VeryFar), a random attack undesirable and turning the worst option. VeryClose and
			// Close take the second branch, where turning to face and attacking are preferred and
			// backing off is NotBad while the opponent attacks.
			if (distance > preferable)
			{
				rules.Add(Rule(Is(AICondition.Distance_Self, distance), AIReaction.MoveCloser, distance == CharacterDistance.VeryFar ? AIDesirability.VeryDesirable : AIDesirability.Desirable));
				rules.Add(Rule(Is(AICondition.Distance_Self, distance), AIReaction.PlayMove_RandomAttack, AIDesirability.Undesirable));
				rules.Add(Rule(facingAway, AIReaction.Flip, AIDesirability.TheWorstOption));
			}
			else
			{
				rules.Add(Rule(facingAway, AIReaction.Flip, AIDesirability.VeryDesirable));
				rules.Add(Rule(Is(AICondition.Distance_Self, distance), AIReaction.MoveCloser, AIDesirability.Undesirable));
				rules.Add(Rule(Is(AICondition.Distance_Self, distance), AIReaction.PlayMove_RandomAttack, AIDesirability.Desirable));
				rules.Add(Rule(Is(AICondition.Distance_Self, distance) + " AND " + Is(AICondition.Attacking_Opponent, TRUE), AIReaction.MoveFurther, AIDesirability.NotBad));
				// Without a specific move, this output gets no rule at this range.
				if (rulesGenerator.specificMove != null)
				{
					rules.Add(Rule(Is(AICondition.Distance_Self, distance), AIReaction.Play_Specific_Move, AIDesirability.VeryDesirable));
				}
			}

			// Attack filters: moves made for the present distance and height.
			rules.Add(Rule(Is(AICondition.Distance_Horizontal_Self, distance), HorizontalPreference(distance), AIDesirability.VeryDesirable));
			// Vertical distance uses the same VeryClose to VeryFar labels as the horizontal one,
			// so each height band picks its own filter reaction.
			rules.Add(Rule(Is(AICondition.Distance_Vertical_Self, distance), VerticalPreference(distance), AIDesirability.VeryDesirable));
		}
		// At the preferred distance, standing still is discouraged unless the opponent is
		// attacking.
		rules.Add(Rule(Is(AICondition.Distance_Self, preferable) + " AND " + Is(AICondition.Attacking_Opponent, FALSE), AIReaction.Idle, AIDesirability.Undesirable));
		// Jump rules combine the two axes: far above with little horizontal gap favours a straight
		// jump, and a mid gap on both axes favours a forward one.
		rules.Add(Rule(Is(AICondition.Distance_Vertical_Self, CharacterDistance.Far) + " AND " + Is(AICondition.Distance_Horizontal_Self, CharacterDistance.Close), AIReaction.JumpStraight, AIDesirability.Desirable));
		rules.Add(Rule(Is(AICondition.Distance_Vertical_Self, CharacterDistance.Mid) + " AND " + Is(AICondition.Distance_Horizontal_Self, CharacterDistance.Mid), AIReaction.JumpForward, AIDesirability.NotBad));

		// Orientation: prefer moves aimed where the opponent is.
		foreach (Orientation orientation in Enum.GetValues(typeof(Orientation)))
		{
			// Every Orientation member needs a reaction ending in _PlayMove_Orientation_ plus its
			// name, or FindReaction throws. It must also be a label added in AddOrientation, or
			// the rule will not parse.
			rules.Add(Rule(Is(AICondition.Relative_Orientation_Self, orientation), OrientationPreference(orientation), AIDesirability.VeryDesirable));
		}
		rules.Add(Rule(Is(AICondition.Relative_Orientation_Self, Orientation.Up), AIReaction.PlayMove_AttackType_UpAttack, AIDesirability.VeryDesirable));
		rules.Add(Rule(Is(AICondition.Relative_Orientation_Self, Orientation.Up), AIReaction.PlayMove_AttackType_SmashUp, AIDesirability.Desirable));
		rules.Add(Rule(Is(AICondition.Relative_Orientation_Self, Orientation.Forward), AIReaction.PlayMove_AttackType_ForwardAttack, AIDesirability.VeryDesirable));
		rules.Add(Rule(Is(AICondition.Relative_Orientation_Self, Orientation.Forward), AIReaction.PlayMove_AttackType_SmashSide, AIDesirability.Desirable));
		rules.Add(Rule(Is(AICondition.Relative_Orientation_Self, Orientation.Forward), AIReaction.PlayMove_AttackType_Neutral, AIDesirability.Desirable));
		rules.Add(Rule(Is(AICondition.Relative_Orientation_Self, Orientation.Down), AIReaction.PlayMove_AttackType_DownAttack, AIDesirability.VeryDesirable));
		rules.Add(Rule(Is(AICondition.Relative_Orientation_Self, Orientation.Down), AIReaction.PlayMove_AttackType_SmashDown, AIDesirability.Desirable));
		rules.Add(Rule(Is(AICondition.Relative_Orientation_Self, Orientation.Back), AIReaction.PlayMove_AttackType_BackAttack, AIDesirability.Desirable));
		rules.Add(Rule(Is(AICondition.Distance_Self, CharacterDistance.VeryClose), AIReaction.PlayMove_HitConfirmType_Throw, AIDesirability.Desirable));
		rules.Add(Rule(Is(AICondition.Distance_Self, CharacterDistance.VeryClose), AIReaction.PlayMove_HitConfirmType_Hit, AIDesirability.NotBad));
		// Beyond VeryClose, plain hits rise from NotBad to Desirable. NOT takes the complement of
		// the VeryClose membership, so in the overlap between VeryClose and Close both hit rules
		// fire partly.
		rules.Add(Rule("NOT " + Is(AICondition.Distance_Self, CharacterDistance.VeryClose), AIReaction.PlayMove_HitConfirmType_Hit, AIDesirability.Desirable));

		// Finish a damaged opponent with strong hits; build damage with quick ones.
		rules.Add(Rule(Is(AICondition.Damage_Opponent, "SeriouslyWounded") + " OR " + Is(AICondition.Damage_Opponent, "CriticallyWounded") + " OR " + Is(AICondition.Damage_Opponent, "AlmostDead") + " OR " + Is(AICondition.Damage_Opponent, "Dead"), AIReaction.PlayMove_Damage_VeryStrong, AIDesirability.VeryDesirable));
		rules.Add(Rule(Is(AICondition.Damage_Opponent, "ModeratelyWounded"), AIReaction.PlayMove_Damage_Strong, AIDesirability.VeryDesirable));
		rules.Add(Rule(Is(AICondition.Damage_Opponent, "Healthy") + " OR " + Is(AICondition.Damage_Opponent, "Scratched") + " OR " + Is(AICondition.Damage_Opponent, "LightlyWounded"), AIReaction.PlayMove_Damage_Medium, AIDesirability.Desirable));
		rules.Add(Rule(Is(AICondition.Damage_Opponent, "Healthy") + " OR " + Is(AICondition.Damage_Opponent, "Scratched"), AIReaction.PlayMove_StartupSpeed_Fast, AIDesirability.Desirable));
		rules.Add(Rule(Is(AICondition.Attacking_Opponent, TRUE), AIReaction.PlayMove_StartupSpeed_VeryFast, AIDesirability.VeryDesirable));
		rules.Add(Rule(Is(AICondition.Attacking_Opponent, TRUE), AIReaction.PlayMove_RecoverySpeed_VeryFast, AIDesirability.Desirable));
		rules.Add(Rule(Is(AICondition.Stunned_Opponent, TRUE), AIReaction.PlayMove_HitType_Launcher, AIDesirability.VeryDesirable));
		rules.Add(Rule(Is(AICondition.Down_Opponent, TRUE), AIReaction.PlayMove_HitType_Low, AIDesirability.Desirable));
		rules.Add(Rule(Is(AICondition.Down_Opponent, FALSE), AIReaction.PlayMove_HitType_KnockBack, AIDesirability.Desirable));

		// Rage: spend what there is, enter rage when full.
		rules.Add(Rule(Is(AICondition.Rage_Self, AiRageUsage.Full), AIReaction.PlayMove_EnterRage, AIDesirability.VeryDesirable));
		rules.Add(Rule(Is(AICondition.Rage_Self, AiRageUsage.Full), AIReaction.PlayMove_RageUsage_All, AIDesirability.Desirable));
		rules.Add(Rule(Is(AICondition.Rage_Self, AiRageUsage.ThreeQuarters), AIReaction.PlayMove_RageUsage_ThreeQuarters, AIDesirability.Desirable));
		rules.Add(Rule(Is(AICondition.Rage_Self, AiRageUsage.Half), AIReaction.PlayMove_RageUsage_Half, AIDesirability.Desirable));
		rules.Add(Rule(Is(AICondition.Rage_Self, AiRageUsage.Quarter), AIReaction.PlayMove_RageUsage_Quarter, AIDesirability.Desirable));
		rules.Add(Rule(Is(AICondition.Rage_Self, AiRageUsage.None), AIReaction.PlayMove_RageUsage_None, AIDesirability.VeryDesirable));

		// Off the stage: get back, whatever else is going on.
		rules.Add(Rule(Is(AICondition.UnderMainPlatform_Self, TRUE), AIReaction.PlayMove_Recover, AIDesirability.TheBestOption));
		rules.Add(Rule(Is(AICondition.UnderMainPlatform_Self, TRUE), AIReaction.GoToSafety, AIDesirability.VeryDesirable));
		rules.Add(Rule(Is(AICondition.UnderMainPlatform_Self, TRUE) + " AND " + Is(AICondition.AirDashPerformed_Self, FALSE), AIReaction.PlayMove_AirDashTowardsTarget, AIDesirability.Desirable));
		rules.Add(Rule(Is(AICondition.UnderMainPlatform_Self, TRUE), AIReaction.PlayMove_RandomAttack, AIDesirability.TheWorstOption));
		// When the fighter is already safe and not under the platform, heading to safety is ruled
		// out.
		rules.Add(Rule(Is(AICondition.NotSafe_Self, FALSE) + " AND " + Is(AICondition.UnderMainPlatform_Self, FALSE), AIReaction.GoToSafety, AIDesirability.TheWorstOption));

		// A custom target point, when there is one, comes first until reached.
		foreach (CharacterDistance distance in DistanceLabels())
		{
			// Only distances beyond the preferred custom move distance push toward the point. With
			// Mid preferred, Far and VeryFar do, and once the fighter is within Mid no rule asks
			// for the point any more.
			if (distance > rulesGenerator.preferableCustomMoveDistance)
			{
				rules.Add(Rule(Is(AICondition.Custom_Target_Point_Valid, TRUE) + " AND " + Is(AICondition.Distance_ToCustomPoint_Self, distance), AIReaction.GoToCustomPoint, AIDesirability.TheBestOption));
			}
		}

		// Combo breaking, evading and DI are the reactions lower difficulties never get; DI also
		// needs useDI.
		if (advanced)
		{
			rules.Add(Rule(Is(AICondition.Stunned_Self, TRUE) + " AND " + Is(AICondition.ComboBreakerPossible_Self, TRUE), AIReaction.PlayMove_ComboBreaker, AIDesirability.VeryDesirable));
			rules.Add(Rule(Is(AICondition.Attacking_Opponent, TRUE) + " AND (" + Is(AICondition.Distance_Self, CharacterDistance.VeryClose) + " OR " + Is(AICondition.Distance_Self, CharacterDistance.Close) + ")", AIReaction.PlayMove_Evade, AIDesirability.Desirable));
			if (rulesGenerator.useDI)
			{
				rules.Add(Rule(Is(AICondition.Stunned_Self, TRUE), AIReaction.DI, AIDesirability.TheBestOption));
			}
		}
	}

	/// <summary>
	/// The five real distance labels, from near to far, leaving out Any.
	/// </summary>
	static IEnumerable<CharacterDistance> DistanceLabels()
	{
		yield return CharacterDistance.VeryClose;
		yield return CharacterDistance.Close;
		yield return CharacterDistance.Mid;
		yield return CharacterDistance.Far;
		yield return CharacterDistance.VeryFar;
	}

	/// <summary>
	/// The attack filter output for a horizontal distance (PlayMove_PreferableDistance_H_...).
	/// </summary>
	static string HorizontalPreference(CharacterDistance distance)
	{
		return FindReaction("_PlayMove_PreferableDistance_H_" + distance);
	}

	static string VerticalPreference(CharacterDistance distance)
	{
		return FindReaction("_PlayMove_PreferableDistance_V_" + distance);
	}

	static string OrientationPreference(Orientation orientation)
	{
		return FindReaction("_PlayMove_Orientation_" + orientation);
	}

	/// <summary>
	/// The reaction name that ends with the given text.
	/// </summary>
	static string FindReaction(string ending)
	{
		// Searches the AIReaction constants in reflection order and returns the first whose value
		// ends with the text. If none matches it throws, which stops GenerateInferenceSystem.
		foreach (System.Reflection.FieldInfo field in typeof(AIReaction).GetFields())
		{
			string reaction = field.IsLiteral ? (string)field.GetRawConstantValue() : null;
			if (reaction != null && reaction.EndsWith(ending, StringComparison.Ordinal))
			{
				return reaction;
			}
		}
		throw new ArgumentException("No AI reaction ends with " + ending);
	}

	/// <summary>
	/// Object labels go through ToString, so enum values give their member names and strings pass
	/// through as they are.
	/// </summary>
	static string Is(string variable, object label)
	{
		return variable + " IS " + label;
	}

	/// <summary>
	/// Builds IF premise THEN reaction IS desirability, using the desirability's name as the output
	/// label AddOutputVariable created.
	/// </summary>
	static string Rule(string premise, string reaction, AIDesirability desirability)
	{
		return "IF " + premise + " THEN " + reaction + " IS " + desirability;
	}

	#endregion

	#region Variables

	/// <summary>
	/// Names are a base plus the side, matching AICondition; any definition block missing from
	/// aiDefinitions falls back to a fresh default instance.
	/// </summary>
	void AddInputVariables(Database database, string side)
	{
		AddBoolean(database, "Attacking" + side);
		AddBoolean(database, "Down" + side);
		AddBoolean(database, "Stunned" + side);
		AddBoolean(database, "NotSafe" + side);
		AddBoolean(database, "RecoveryPerformed" + side);
		AddBoolean(database, "PathComplete" + side);
		AddBoolean(database, "ComboBreakerPossible" + side);
		AddBoolean(database, "UnderMainPlatform" + side);

		AddEnum(database, "Attacking_AttackType" + side, typeof(AttackType));
		AddEnum(database, "Attacking_HitConfirmType" + side, typeof(HitConfirmType));
		AddEnum(database, "Attacking_StartupSpeed" + side, typeof(FrameSpeed));
		AddEnum(database, "Attacking_RecoverySpeed" + side, typeof(FrameSpeed));
		AddEnum(database, "Attacking_HitType" + side, typeof(HitType));
		AddEnum(database, "Attacking_FrameData" + side, typeof(CurrentFrameData));
		AddEnum(database, "HorizontalMovement" + side, typeof(AIHorizontalMovement));
		AddEnum(database, "VerticalMovement" + side, typeof(AIVerticalMovement));

		DistanceDefinitions distance = aiDefinitions.distance ?? new DistanceDefinitions();
		// One label array and one value array serve all four distance scales, so they share the
		// same bands.
		string[] distanceLabels = { "VeryClose", "Close", "Mid", "Far", "VeryFar" };
		float[] distanceValues = { distance.veryClose, distance.close, distance.mid, distance.far, distance.veryFar };
		AddScale(database, "Distance" + side, 0f, MAX_DISTANCE, distanceLabels, distanceValues);
		AddScale(database, "Distance_Horizontal" + side, 0f, MAX_DISTANCE, distanceLabels, distanceValues);
		AddScale(database, "Distance_Vertical" + side, 0f, MAX_DISTANCE, distanceLabels, distanceValues);
		AddScale(database, "Distance_ToCustomPoint" + side, 0f, MAX_DISTANCE, distanceLabels, distanceValues);

		// Damage comes as a fraction of 300%, the remaining health as one minus it.
		HealthDefinitions health = aiDefinitions.health ?? new HealthDefinitions();
		// Health definitions give remaining health, which becomes a damage point by one minus it;
		// a healthy value of 0.9, for example, places Healthy at 0.1. AddScale sorts these points,
		// so the labels need not come in rising order.
		AddScale(database, "Damage" + side, 0f, MAX_DAMAGE_RATIO,
			new[] { "Healthy", "Scratched", "LightlyWounded", "ModeratelyWounded", "SeriouslyWounded", "CriticallyWounded", "AlmostDead", "Dead" },
			new[] { 1f - health.healthy, 1f - health.scratched, 1f - health.lightlyWounded, 1f - health.moderatelyWounded, 1f - health.seriouslyWounded, 1f - health.criticallyWounded, 1f - health.almostDead, 1f - health.dead });

		DamageDefinitions damage = aiDefinitions.damage ?? new DamageDefinitions();
		AddScale(database, "Attacking_Damage" + side, 0f, MAX_ATTACK_DAMAGE,
			new[] { "VeryWeak", "Weak", "Medium", "Strong", "VeryStrong" },
			new[] { damage.veryWeak, damage.weak, damage.medium, damage.strong, damage.veryStrong });

		string[] rageLabels = { "None", "Quarter", "Half", "ThreeQuarters", "Full" };
		// Rage points are fixed at 0, 25, 50, 75 and 100, and AddScale clamps them to
		// RageDamageReceiver.MAX_RAGE.
		float[] rageValues = { 0f, 25f, 50f, 75f, 100f };
		AddScale(database, "Attacking_RageUsage" + side, 0f, RageDamageReceiver.MAX_RAGE, rageLabels, rageValues);
		AddScale(database, "Rage" + side, 0f, RageDamageReceiver.MAX_RAGE, rageLabels, rageValues);

		SpeedDefinitions speed = aiDefinitions.speed ?? new SpeedDefinitions();
		string[] speedLabels = { "VerySlow", "Slow", "Normal", "Fast", "VeryFast" };
		float[] speedValues = { speed.verySlow, speed.slow, speed.normal, speed.fast, speed.veryFast };
		AddScale(database, "HorizontalMovementSpeed" + side, 0f, MAX_SPEED, speedLabels, speedValues);
		AddScale(database, "VerticalMovementSpeed" + side, 0f, MAX_SPEED, speedLabels, speedValues);

		OrientationDefinitions o = aiDefinitions.orientation ?? new OrientationDefinitions();
		AddOrientation(database, "Relative_Orientation" + side, o);
		AddOrientation(database, "Stage_Orientation" + side, o);
	}

	/// <summary>
	/// A yes/no input, given as 0 for TRUE and 1 for FALSE.
	/// </summary>
	static void AddBoolean(Database database, string name)
	{
		LinguisticVariable variable = new LinguisticVariable(name, 0f, 1f);
		// TRUE is full from 0 to 0.4 and fades out by 0.6, and FALSE is the mirror image, so at
		// 0.5 each holds 0.5. The outer corners past 0 and 1 keep both ends fully inside their
		// label.
		variable.AddLabel(new FuzzySet(TRUE, new TrapezoidalFunction(-0.5f, -0.5f, 0.4f, 0.6f)));
		variable.AddLabel(new FuzzySet(FALSE, new TrapezoidalFunction(0.4f, 0.6f, 1.5f, 1.5f)));
		database.AddVariable(variable);
	}

	/// <summary>
	/// An input holding an enum value; each member is a label true at exactly its value.
	/// </summary>
	static void AddEnum(Database database, string name, Type enumType)
	{
		Array values = Enum.GetValues(enumType);
		float start = float.MaxValue;
		float end = float.MinValue;
		foreach (object value in values)
		{
			// Convert.ToSingle reads the member's numeric value, so gaps in the enum numbering are
			// allowed.
			float v = Convert.ToSingle(value);
			start = Mathf.Min(start, v);
			end = Mathf.Max(end, v);
		}

		LinguisticVariable variable = new LinguisticVariable(name, start - 0.5f, end + 0.5f);
		foreach (object value in values)
		{
			float v = Convert.ToSingle(value);
			// Member value 2, for example, gets the trapezoid 1.5, 1.75, 2.25, 2.5: full within a
			// quarter step of its value and zero at half a step, so members one apart never
			// overlap.
			variable.AddLabel(new FuzzySet(Enum.GetName(enumType, value), new TrapezoidalFunction(v - 0.5f, v - 0.25f, v + 0.25f, v + 0.5f)));
		}
		database.AddVariable(variable);
	}

	/// <summary>
	/// An input measured on a scale: each label peaks at its value and fades to its neighbours';
	/// the first is full down to the start, the last up to any larger value. Values below the start
	/// (no attack) belong to no label.
	/// </summary>
	static void AddScale(Database database, string name, float start, float end, string[] labels, float[] values)
	{
		// Needs at least two labels, because the first label's set reads points[1].
		int count = labels.Length;
		int[] order = new int[count];
		for (int i = 0; i < count; i++)
		{
			order[i] = i;
		}
		// Sorting a copy of the values, with the index array as the items, leaves the caller's
		// values untouched and lists the label indices from lowest value to highest.
		Array.Sort((float[])values.Clone(), order);

		// Points strictly rising, inside the scale.
		float[] points = new float[count];
		for (int i = 0; i < count; i++)
		{
			float v = Mathf.Clamp(values[order[i]], start, end);
			// Equal values would give zero-width sets, so each point is pushed at least 0.001
			// above the one before; two labels both at 0.5 become 0.5 and 0.501.
			points[i] = i > 0 ? Mathf.Max(v, points[i - 1] + 0.001f) : v;
		}

		// The nudging can carry the last point past end, so the range is widened to include it.
		LinguisticVariable variable = new LinguisticVariable(name, start, Mathf.Max(end, points[count - 1]));
		for (int i = 0; i < count; i++)
		{
			IMembershipFunction function;
			if (i == 0)
			{
				// After clamping, points[0] is at or above start, so this set is full from start
				// up to the first point and fades to zero at the second.
				function = new TrapezoidalFunction(Mathf.Min(start, points[0]), Mathf.Min(start, points[0]), points[0], points[1]);
			}
			else if (i == count - 1)
			{
				// A right-edge set: it rises from the previous point to its own and stays at 1
				// beyond it.
				function = new TrapezoidalFunction(points[i - 1], points[i], TrapezoidalFunction.EdgeType.Right);
			}
			else
			{
				// Middle labels are triangles between their neighbours; with points 5, 15 and 30,
				// a value of 10 is half in the lower label and half in this one.
				function = new TrapezoidalFunction(points[i - 1], points[i], points[i + 1]);
			}
			variable.AddLabel(new FuzzySet(labels[order[i]], function));
		}
		database.AddVariable(variable);
	}

	/// <summary>
	/// Angles run from 0 to 360, and each of the eight labels is centred on its direction from the
	/// orientation definitions.
	/// </summary>
	static void AddOrientation(Database database, string name, OrientationDefinitions o)
	{
		LinguisticVariable variable = new LinguisticVariable(name, 0f, 360f);
		variable.AddLabel(new FuzzySet(Orientation.Forward.ToString(), new AngleTriangleFunction(o.forward, ORIENTATION_HALF_WIDTH)));
		variable.AddLabel(new FuzzySet(Orientation.ForwardUp.ToString(), new AngleTriangleFunction(o.forwardUp, ORIENTATION_HALF_WIDTH)));
		variable.AddLabel(new FuzzySet(Orientation.Up.ToString(), new AngleTriangleFunction(o.up, ORIENTATION_HALF_WIDTH)));
		variable.AddLabel(new FuzzySet(Orientation.BackUp.ToString(), new AngleTriangleFunction(o.backUp, ORIENTATION_HALF_WIDTH)));
		variable.AddLabel(new FuzzySet(Orientation.Back.ToString(), new AngleTriangleFunction(o.back, ORIENTATION_HALF_WIDTH)));
		variable.AddLabel(new FuzzySet(Orientation.BackDown.ToString(), new AngleTriangleFunction(o.backDown, ORIENTATION_HALF_WIDTH)));
		variable.AddLabel(new FuzzySet(Orientation.Down.ToString(), new AngleTriangleFunction(o.down, ORIENTATION_HALF_WIDTH)));
		variable.AddLabel(new FuzzySet(Orientation.ForwardDown.ToString(), new AngleTriangleFunction(o.forwardDown, ORIENTATION_HALF_WIDTH)));
		database.AddVariable(variable);
	}

	/// <summary>
	/// A reaction's desirability from 0 to 1, labelled with the AIDesirability names.
	/// </summary>
	void AddOutputVariable(Database database, string name)
	{
		// An instance method because the points come from this asset's desirability scores.
		// AddScale orders the labels by score, so the ranking follows the scores rather than the
		// enum order.
		AIDesirability[] levels = (AIDesirability[])Enum.GetValues(typeof(AIDesirability));
		string[] labels = new string[levels.Length];
		float[] values = new float[levels.Length];
		for (int i = 0; i < levels.Length; i++)
		{
			labels[i] = levels[i].ToString();
			values[i] = GetDesirabilityScore(levels[i]);
		}
		AddScale(database, name, 0f, 1f, labels, values);
	}

	#endregion
}
