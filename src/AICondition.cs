/// <summary>
/// Names of the AI's fuzzy input variables, set by FuzzyAI each decision for itself (_Self) and
/// its opponent (_Opponent). An AIEvent lists conditions of its rule.
/// </summary>
public class AICondition
{
	/// <summary>
	/// Each value repeats its constant's name. AIInfo.AddInputVariables registers most of them by
	/// joining a base name such as "Attacking" with "_Self" or "_Opponent", so a value here must
	/// keep exactly that spelling to name the same fuzzy variable in rules. The yes/no inputs
	/// (Attacking, Down, Stunned, NotSafe, RecoveryPerformed, PathComplete, ComboBreakerPossible,
	/// UnderMainPlatform) take 0 for TRUE and 1 for FALSE.
	/// </summary>
	public const string Attacking_Self = "Attacking_Self";
	/// <summary>
	/// The Attacking_ enum inputs (AttackType, HitConfirmType, StartupSpeed, RecoverySpeed,
	/// HitType, FrameData) take the enum's numeric value, and in rules their labels are that enum's
	/// member names.
	/// </summary>
	public const string Attacking_AttackType_Self = "Attacking_AttackType_Self";
	/// <summary>
	/// Measured on a 0 to 100 scale, with the labels VeryWeak, Weak, Medium, Strong and VeryStrong
	/// placed by the damage definitions.
	/// </summary>
	public const string Attacking_Damage_Self = "Attacking_Damage_Self";
	/// <summary>
	/// Rage inputs run from 0 to RageDamageReceiver.MAX_RAGE, labelled None, Quarter, Half,
	/// ThreeQuarters and Full at 0, 25, 50, 75 and 100.
	/// </summary>
	public const string Attacking_RageUsage_Self = "Attacking_RageUsage_Self";
	public const string Attacking_HitConfirmType_Self = "Attacking_HitConfirmType_Self";
	public const string Attacking_StartupSpeed_Self = "Attacking_StartupSpeed_Self";
	public const string Attacking_RecoverySpeed_Self = "Attacking_RecoverySpeed_Self";
	public const string Attacking_HitType_Self = "Attacking_HitType_Self";
	public const string Attacking_FrameData_Self = "Attacking_FrameData_Self";
	/// <summary>
	/// All four distance inputs share one 0 to 150 scale and the labels VeryClose to VeryFar placed
	/// by the distance definitions.
	/// </summary>
	public const string Distance_Vertical_Self = "Distance_Vertical_Self";
	public const string Distance_Horizontal_Self = "Distance_Horizontal_Self";
	public const string Distance_Self = "Distance_Self";
	public const string Distance_ToCustomPoint_Self = "Distance_ToCustomPoint_Self";
	public const string Down_Self = "Down_Self";
	/// <summary>
	/// Read on a 0 to 2 scale whose labels run from Healthy to Dead.
	/// </summary>
	public const string Damage_Self = "Damage_Self";
	public const string HorizontalMovement_Self = "HorizontalMovement_Self";
	/// <summary>
	/// Both movement speed inputs use a 0 to 50 scale labelled VerySlow to VeryFast.
	/// </summary>
	public const string HorizontalMovementSpeed_Self = "HorizontalMovementSpeed_Self";
	public const string Stunned_Self = "Stunned_Self";
	public const string StunTime_Self = "StunTime_Self";
	/// <summary>
	/// Frozen has no opponent counterpart; AIInfo registers it for this side only, as a yes/no
	/// input.
	/// </summary>
	public const string Frozen_Self = "Frozen_Self";
	public const string VerticalMovement_Self = "VerticalMovement_Self";
	public const string VerticalMovementSpeed_Self = "VerticalMovementSpeed_Self";
	public const string JumpCount_Self = "JumpCount_Self";
	public const string NotSafe_Self = "NotSafe_Self";
	public const string Rage_Self = "Rage_Self";
	/// <summary>
	/// Both orientation inputs are angles from 0 to 360, with eight direction labels from Forward
	/// round to ForwardDown.
	/// </summary>
	public const string Relative_Orientation_Self = "Relative_Orientation_Self";
	public const string Stage_Orientation_Self = "Stage_Orientation_Self";
	public const string RecoveryPerformed_Self = "RecoveryPerformed_Self";
	public const string PathComplete_Self = "PathComplete_Self";
	public const string ComboBreakerPossible_Self = "ComboBreakerPossible_Self";
	public const string UnderMainPlatform_Self = "UnderMainPlatform_Self";
	public const string AirDashPerformed_Self = "AirDashPerformed_Self";
	/// <summary>
	/// Registered once with no side suffix; it gates the GoToCustomPoint rules.
	/// </summary>
	public const string Custom_Target_Point_Valid = "Custom_Target_Point_Valid";
	public const string Attacking_Opponent = "Attacking_Opponent";
	public const string Attacking_AttackType_Opponent = "Attacking_AttackType_Opponent";
	public const string Attacking_Damage_Opponent = "Attacking_Damage_Opponent";
	public const string Attacking_RageUsage_Opponent = "Attacking_RageUsage_Opponent";
	public const string Attacking_HitConfirmType_Opponent = "Attacking_HitConfirmType_Opponent";
	public const string Attacking_StartupSpeed_Opponent = "Attacking_StartupSpeed_Opponent";
	public const string Attacking_RecoverySpeed_Opponent = "Attacking_RecoverySpeed_Opponent";
	public const string Attacking_HitType_Opponent = "Attacking_HitType_Opponent";
	public const string Attacking_FrameData_Opponent = "Attacking_FrameData_Opponent";
	public const string Distance_Vertical_Opponent = "Distance_Vertical_Opponent";
	public const string Distance_Horizontal_Opponent = "Distance_Horizontal_Opponent";
	public const string Distance_Opponent = "Distance_Opponent";
	public const string Distance_ToCustomPoint_Opponent = "Distance_ToCustomPoint_Opponent";
	public const string Down_Opponent = "Down_Opponent";
	public const string Damage_Opponent = "Damage_Opponent";
	public const string HorizontalMovement_Opponent = "HorizontalMovement_Opponent";
	public const string HorizontalMovementSpeed_Opponent = "HorizontalMovementSpeed_Opponent";
	public const string Stunned_Opponent = "Stunned_Opponent";
	public const string StunTime_Opponent = "StunTime_Opponent";
	public const string VerticalMovement_Opponent = "VerticalMovement_Opponent";
	public const string VerticalMovementSpeed_Opponent = "VerticalMovementSpeed_Opponent";
	public const string JumpCount_Opponent = "JumpCount_Opponent";
	public const string NotSafe_Opponent = "NotSafe_Opponent";
	public const string Rage_Opponent = "Rage_Opponent";
	public const string Relative_Orientation_Opponent = "Relative_Orientation_Opponent";
	public const string Stage_Orientation_Opponent = "Stage_Orientation_Opponent";
	public const string RecoveryPerformed_Opponent = "RecoveryPerformed_Opponent";
	public const string PathComplete_Opponent = "PathComplete_Opponent";
	public const string ComboBreakerPossible_Opponent = "ComboBreakerPossible_Opponent";
	public const string UnderMainPlatform_Opponent = "UnderMainPlatform_Opponent";
	/// <summary>
	/// Its value reads AirDashPerformed_Opponent, the name AIInfo registers through this constant,
	/// matching the Self spelling.
	/// </summary>
	public const string AirDashPerfromed_Opponent = "AirDashPerformed_Opponent";
}
