/*
 * Every field is built by New when the object is constructed, so a fresh BasicMoves holds a
 * separate entry for each listed move. Fields are paired with references by the argument, not by
 * the field name: bm_landingHeavy and bm_landingSoft hold LandHeavy and LandSoft. Being
 * [Serializable] with public fields lets serializers that honour the attribute, such as Unity's,
 * store the whole set.
 */
using System;

/// <summary>
/// A fighter's basic moves (standing, running, jumping, landing, getting hurt, lying down), one
/// BasicMoveInfo per BasicMoveReference, each made with its reference set.
/// </summary>
[Serializable]
public class BasicMoves
{
	/// <summary>
	/// Each initialiser builds its own BasicMoveInfo, so no two fields share an object.
	/// </summary>
	public BasicMoveInfo bm_idle = New(BasicMoveReference.Idle);
	public BasicMoveInfo bm_sprint = New(BasicMoveReference.Sprint);
	public BasicMoveInfo bm_locomotion = New(BasicMoveReference.Locomotion);
	public BasicMoveInfo bm_sprintStart = New(BasicMoveReference.SprintStart);
	public BasicMoveInfo bm_turn = New(BasicMoveReference.Turn);
	public BasicMoveInfo bm_turnSprint = New(BasicMoveReference.TurnSprint);
	public BasicMoveInfo bm_sprintBreak = New(BasicMoveReference.SprintBreak);
	public BasicMoveInfo bm_takeOff = New(BasicMoveReference.TakeOff);
	public BasicMoveInfo bm_jumpUp = New(BasicMoveReference.JumpUp);
	public BasicMoveInfo bm_jumpFall = New(BasicMoveReference.JumpFall);
	public BasicMoveInfo bm_jumpDoubleUp = New(BasicMoveReference.JumpDoubleUp);
	public BasicMoveInfo bm_jumpDoubleFall = New(BasicMoveReference.JumpDoubleFall);
	public BasicMoveInfo bm_edgeBalance = New(BasicMoveReference.EdgeBalance);
	public BasicMoveInfo bm_landingHeavy = New(BasicMoveReference.LandHeavy);
	public BasicMoveInfo bm_landingSoft = New(BasicMoveReference.LandSoft);
	public BasicMoveInfo bm_hurtLight = New(BasicMoveReference.HurtLight);
	public BasicMoveInfo bm_hurtLightAir = New(BasicMoveReference.HurtLightAir);
	public BasicMoveInfo bm_hurtLightUp = New(BasicMoveReference.HurtLightUp);
	public BasicMoveInfo bm_hurtLightDown = New(BasicMoveReference.HurtLightDown);
	public BasicMoveInfo bm_hurtKnockback = New(BasicMoveReference.HurtKnockback);
	public BasicMoveInfo bm_hurtKnockbackLauncher = New(BasicMoveReference.HurtKnockbackLauncher);
	public BasicMoveInfo bm_hurtKnockbackUpSpin = New(BasicMoveReference.HurtKnockbackUpSpin);
	public BasicMoveInfo bm_hurtKnockbackDownFaceBounce = New(BasicMoveReference.HurtKnockbackDownFaceBounce);
	public BasicMoveInfo bm_fallDownBack = New(BasicMoveReference.FallDownBack);
	public BasicMoveInfo bm_fallDownFront = New(BasicMoveReference.FallDownFront);
	public BasicMoveInfo bm_bounceOnBelly = New(BasicMoveReference.BounceOnBelly);
	public BasicMoveInfo bm_bounceOnBack = New(BasicMoveReference.BounceOnBack);
	public BasicMoveInfo bm_layingOnGround = New(BasicMoveReference.LayingOnGround);
	public BasicMoveInfo bm_standUp = New(BasicMoveReference.StandUp);
	/// <summary>
	/// The loop and reverse variants get separate entries with their own references, rather than
	/// reusing the launcher, face bounce and stand-up ones.
	/// </summary>
	public BasicMoveInfo bm_hurtKnockbackLauncherLoop = New(BasicMoveReference.HurtKnockbackLauncherLoop);
	public BasicMoveInfo bm_hurtKnockbackDownFaceBounceLoop = New(BasicMoveReference.HurtKnockbackDownFaceBounceLoop);
	public BasicMoveInfo bm_standUpReverse = New(BasicMoveReference.StandUpReverse);
	public BasicMoveInfo bm_bounceLight = New(BasicMoveReference.BounceLight);

	/// <summary>
	/// Called once per field initialiser. The object initialiser runs after BasicMoveInfo's
	/// parameterless constructor, so that constructor's values stay for every member except
	/// reference.
	/// </summary>
	static BasicMoveInfo New(BasicMoveReference reference)
	{
		return new BasicMoveInfo { reference = reference };
	}
}
