using System;
using UnityEngine;
using Xunit;

/// <summary>
/// Rage, combo breakers and techs in a stock match of two keyboard players, from key presses: the first player walks
/// up to the second and jabs it, and the second answers with its rage buttons and its dodge.
/// </summary>
public class RageTechTests : IDisposable
{
	// The second layout's dodge and rage keys (keypad 3, 4 and 5).
	internal const int KeyDodge2 = 259, KeyRageL2 = 260, KeyRageR2 = 261;

	// The match tests' set-up and clean-up: the started game with the match scenes, and back to the title screen.
	private readonly MatchTests _match = new MatchTests();

	public void Dispose()
	{
		_match.Dispose();
	}

	[Fact]
	public void HitsFillTheRageMeterSoThatAComboBreakerBreaksAComboAndFullRageEntersRage()
	{
		MatchTests.StartMatch(GameMode.Stock, PartyGameMode.NONE, CharacterControllerType.Player);
		BrawlerCharacterController monkey = MatchTests.Controller(1);
		BrawlerCharacter fighter = monkey.Character;
		// With an empty meter the rage buttons do nothing.
		PressRage();
		Assert.Null(fighter.CurrentMove.Move);

		// Each jab taken fills the meter (more for the same move again): four make the combo breaker ready.
		while (!monkey.ComboBreakerReady)
		{
			WalkUpAndTakeAJab();
		}
		Assert.InRange(monkey.Rage, 50f, 99f);
		// The rage buttons in the next jab's hit stun break the combo: the stun ends at once, all rage is spent, and
		// the jab's knockback never carries the fighter away; invincibility follows the breaker.
		WalkUpAndTakeAJab();
		float x = fighter.transform.position.x;
		PressRage();
		Assert.Equal("ComboBreakerGround", MatchTests.MoveName(fighter));
		Assert.False(fighter.BehaviourState.IsStunned);
		Assert.Equal(0f, monkey.StunTime);
		Assert.Equal(0f, monkey.Rage);
		StartedGame.RunUntil(() => !fighter.CurrentMove.Move);
		Assert.Equal(x, fighter.transform.position.x, 1);
		Assert.True(fighter.BehaviourState.IsInvincible);

		// More jabs fill the meter; full, the rage buttons enter rage, which drains the meter.
		while (!monkey.RageReady)
		{
			WalkUpAndTakeAJab();
		}
		StartedGame.RunUntil(() => !fighter.BehaviourState.IsStunned && fighter.Movement.State.IsGrounded);
		PressRage();
		Assert.Equal("EnterRageGround", MatchTests.MoveName(fighter));
		Assert.True(monkey.InRage);
		MatchTests.Frames(60);
		Assert.True(monkey.InRage);
		Assert.InRange(monkey.Rage, 1f, 95f);
	}

	[Fact]
	public void ATechOnLandingEndsTheStunAndATechRollRollsAwayButNotOffTheEdge()
	{
		MatchTests.StartMatch(GameMode.Stock, PartyGameMode.NONE, CharacterControllerType.Player);
		BrawlerCharacterController monkey = MatchTests.Controller(1);
		BrawlerCharacter fighter = monkey.Character;

		// The dodge key, pressed standing, dodges in place with the body meshes swapped for the custom one over its
		// invincible frames.
		Renderer body = fighter.CharacterMaterialFX.characterMeshes[0];
		GameObject customMesh = fighter.GetComponent<CustomMeshActivator>().customMeshesToEnable[0];
		StartedGame.RunUntil(() => fighter.Movement.State.IsGrounded);
		MatchTests.Hold(KeyDodge2, 2);
		Assert.Equal("EvadeGround", MatchTests.MoveName(fighter));
		MatchTests.Frames(10);
		Assert.False(body.enabled);
		Assert.True(customMesh.activeSelf);
		StartedGame.RunUntil(() => !fighter.CurrentMove.Move);
		Assert.True(body.enabled);
		Assert.False(customMesh.activeSelf);

		// At 80% a jab throws the fighter across the stage onto its back, still stunned; the dodge pressed just before
		// landing techs: the ground tech ends the stun at once.
		monkey.Damage = 80;
		WalkUpAndTakeAJab();
		// The time such a fall takes to the ground: from rest the fighter speeds up for t to its top fall speed v,
		// covering v * t / 2, then falls on at v, so a height of v * t / 2 + v takes t + 1 seconds.
		PhysicsData physics = fighter.CharacterInfo.physics;
		float v = Mathf.Abs(physics.maxFreeFallSpeed);
		float t = v / Mathf.Abs(GameplayController.GAMEPLAY_CONFIG.gravity * physics.weight);
		Assert.Equal(t + 1f, fighter.Movement.GetFallTime(v * t / 2f + v), 3);
		DodgeJustBeforeLanding();
		StartedGame.RunUntil(() => fighter.CurrentMove.Move);
		Assert.Equal("TechGround", MatchTests.MoveName(fighter));
		Assert.False(fighter.BehaviourState.IsStunned);
		Assert.Equal(0f, monkey.StunTime);

		// Holding away from the attacker (back, for a fighter that faces it) as it techs rolls back.
		monkey.Damage = 80;
		WalkUpAndTakeAJab();
		Rewired.ReInput.controllers.Keyboard.SetElementValue(MatchTests.KeyRight2, 1f);
		DodgeJustBeforeLanding();
		StartedGame.RunUntil(() => MatchTests.MoveName(fighter) == "TechGroundDashB");
		Rewired.ReInput.controllers.Keyboard.SetElementValue(MatchTests.KeyRight2, 0f);
		float x = fighter.transform.position.x;
		StartedGame.RunUntil(() => !fighter.CurrentMove.Move);
		Assert.True(fighter.transform.position.x - x > 1f);

		// At 100% the jab throws the fighter to two units from the edge, where the back roll would end past it: the
		// fighter techs in place and stays on the stage.
		monkey.Damage = 100;
		WalkUpAndTakeAJab();
		Rewired.ReInput.controllers.Keyboard.SetElementValue(MatchTests.KeyRight2, 1f);
		DodgeJustBeforeLanding();
		StartedGame.RunUntil(() => fighter.CurrentMove.Move);
		x = fighter.transform.position.x;
		Assert.InRange(x, 7.5f, 9f);
		StartedGame.RunUntil(() => !fighter.CurrentMove.Move);
		Rewired.ReInput.controllers.Keyboard.SetElementValue(MatchTests.KeyRight2, 0f);
		Assert.Equal(x, fighter.transform.position.x, 1);
		Assert.True(fighter.Movement.State.IsGrounded);
	}

	/// <summary>
	/// Once the second player stands free again, it walks left up to the first, who jabs it; returns on the hit.
	/// </summary>
	private static void WalkUpAndTakeAJab()
	{
		BrawlerCharacter hawk = MatchTests.Controller(0).Character;
		BrawlerCharacterController monkey = MatchTests.Controller(1);
		BrawlerCharacter fighter = monkey.Character;
		StartedGame.RunUntil(() => !fighter.BehaviourState.IsStunned && fighter.Movement.State.IsGrounded && !fighter.CurrentMove.Move && !fighter.BehaviourState.IsInvincible);
		Rewired.ReInput.controllers.Keyboard.SetElementValue(MatchTests.KeyLeft2, 1f);
		StartedGame.RunUntil(() => fighter.transform.position.x - hawk.transform.position.x < 1.1f);
		Rewired.ReInput.controllers.Keyboard.SetElementValue(MatchTests.KeyLeft2, 0f);
		MatchTests.Frames(20);
		float damage = monkey.Damage;
		MatchTests.Hold(MatchTests.KeyAttack, 4);
		StartedGame.RunUntil(() => monkey.Damage > damage);
	}

	private static void PressRage()
	{
		Rewired.ReInput.controllers.Keyboard.SetElementValue(KeyRageL2, 1f);
		MatchTests.Hold(KeyRageR2, 8);
		Rewired.ReInput.controllers.Keyboard.SetElementValue(KeyRageL2, 0f);
	}

	private static void DodgeJustBeforeLanding()
	{
		BrawlerCharacter fighter = MatchTests.Controller(1).Character;
		StartedGame.RunUntil(() => fighter.Movement.VelocityLastFrame.y < 0f && fighter.transform.position.y < 0.4f);
		MatchTests.Hold(KeyDodge2, 2);
	}
}
