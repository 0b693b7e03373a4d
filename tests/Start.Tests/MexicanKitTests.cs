using System;
using UnityEngine;
using Xunit;

/// <summary>
/// frog_mexican's own kit in a match, played from key presses: the hat thrown as a boomerang, the circular saws on the
/// ground and in the air, and the recovery, each projectile back in its pool when it is done.
/// </summary>
public class MexicanKitTests : IDisposable
{
	// Player 1's up and jump keys (W, space).
	private const int KeyUp = 119, KeyJump = 32;

	private readonly MatchTests _match = new MatchTests();
	private GameObject _hat;

	public void Dispose()
	{
		_match.Dispose();
	}

	[Fact]
	public void TheHatAndSawsFlyHitAndGoBackToThePoolAndTheRecoveryLifts()
	{
		MatchTests.StartMatch(GameMode.Stock, PartyGameMode.NONE, CharacterControllerType.Player, 4, "frog_mexican");
		BrawlerCharacter mex = MatchTests.Controller(0).Character;
		BrawlerCharacter monkey = MatchTests.Controller(1).Character;
		_hat = mex.HitBoxesScript.GetBodyPartTransform(BodyPart.custom1).gameObject;
		Assert.Equal("Hat", _hat.name);
		MatchTests.Frames(30);

		// B: the hat leaves the head (one hat at a time) and hits the monkey two units ahead; the hit knocks it off the
		// victim, thrown up and toward the camera, and the monkey away.
		MexicanHatProjectile hat = Throw<MexicanHatProjectile>(MatchTests.KeySpecial);
		Assert.Equal(CameoCapturedProjectileType.MexBoomerangHat, hat.cameoCapturedType);
		Assert.True(mex.CheckProjectileSingleton((int)SingletonSpecialProjectilesAndFX.MexHat));
		StartedGame.RunUntil(() => MatchTests.Controller(1).Damage > 0);
		Assert.Equal(8, MatchTests.Controller(1).Damage);
		Rigidbody knockedOff = hat.hitConfirmFX[0].GetComponent<AddPhysicsTorque>().colliderToSpin;
		Assert.True(knockedOff.gameObject.activeInHierarchy);
		Assert.Equal(5f, knockedOff.velocity.y, 3);
		Assert.Equal(-5f, knockedOff.velocity.z, 3);
		BackToThePool(hat);
		Assert.False(mex.CheckProjectileSingleton((int)SingletonSpecialProjectilesAndFX.MexHat));
		StartedGame.RunUntil(() => MatchTests.Controller(1).StunTime <= 0f && monkey.Movement.State.IsGrounded);
		Assert.True(monkey.transform.position.x > 1f);

		// Thrown the other way, where no one stands, it slows to a stop about five and a half units out and comes back
		// to the head.
		MatchTests.Hold(MatchTests.KeyLeft, 2);
		float start = mex.transform.position.x;
		hat = Throw<MexicanHatProjectile>(MatchTests.KeySpecial);
		float farthest = start, slowest = 10f;
		StartedGame.RunUntil(() =>
		{
			farthest = Mathf.Min(farthest, hat.CurrentPosition.x);
			slowest = Mathf.Min(slowest, hat.MovementForce.magnitude);
			return hat.MovementForce.x > 0f;
		});
		Assert.InRange(start - farthest, 5f, 6f);
		Assert.True(slowest < 0.5f);
		BackToThePool(hat);
		Assert.True(Vector3.Distance(hat.CurrentPosition, _hat.transform.position) < 0.5f);
		Assert.Equal(8, MatchTests.Controller(1).Damage);

		// Side B on the ground: a saw lands, rolls along the ground and hits the monkey.
		MatchTests.Hold(MatchTests.KeyRight, 2);
		MexicanCircularSawProjectile saw = Throw<MexicanCircularSawProjectile>(MatchTests.KeyRight, MatchTests.KeySpecial);
		Assert.Equal(CameoCapturedProjectileType.MexCircularSaw, saw.cameoCapturedType);
		StartedGame.RunUntil(() => saw.hitEnvironmentFX.gameObject.activeSelf);
		Assert.Equal(0.4f, saw.CurrentPosition.y, 2);
		StartedGame.RunUntil(() => MatchTests.Controller(1).Damage > 8);
		Assert.Equal(15, MatchTests.Controller(1).Damage);
		BackToThePool(saw);

		// Side B in the air: a saw flies level and fizzes out at the end of its time.
		MatchTests.Hold(MatchTests.KeyLeft, 2);
		MatchTests.Hold(KeyJump, 2);
		MatchTests.Frames(10);
		MexicanSimpleCircularSawProjectile airSaw = Throw<MexicanSimpleCircularSawProjectile>(MatchTests.KeyLeft, MatchTests.KeySpecial);
		float height = airSaw.CurrentPosition.y;
		StartedGame.RunUntil(() => !airSaw.ProjectileActive);
		Assert.True(airSaw.fizzOutFx.gameObject.activeSelf);
		Assert.Equal(height, airSaw.CurrentPosition.y, 3);
		BackToThePool(airSaw);

		// Near the stage's left edge, a ground saw rolls off it and breaks there.
		Rewired.ReInput.controllers.Keyboard.SetElementValue(MatchTests.KeyLeft, 1f);
		StartedGame.RunUntil(() => mex.transform.position.x < -8f);
		Rewired.ReInput.controllers.Keyboard.SetElementValue(MatchTests.KeyLeft, 0f);
		MatchTests.Frames(30);
		saw = Throw<MexicanCircularSawProjectile>(MatchTests.KeyLeft, MatchTests.KeySpecial);
		StartedGame.RunUntil(() => !saw.ProjectileActive);
		Assert.True(saw.edgeFallFx.gameObject.activeSelf);
		Assert.InRange(saw.CurrentPosition.x, -10.2f, -9.8f);
		BackToThePool(saw);
		StartedGame.RunUntil(() => !mex.CurrentMove.Move);

		// Up B in the air: the recovery lifts the frog with its hat off, once until it lands.
		MatchTests.Hold(KeyJump, 2);
		MatchTests.Frames(10);
		float jumped = mex.transform.position.y;
		Press(KeyUp, MatchTests.KeySpecial);
		StartedGame.RunUntil(() => mex.CurrentMove.Move);
		Assert.Equal("MexRecovery", mex.CurrentMove.Move.moveName);
		Assert.False(_hat.activeSelf);
		Assert.Equal(1, mex.Movement.AirSpecialMoveCount);
		StartedGame.RunUntil(() => !mex.CurrentMove.Move);
		Assert.True(mex.transform.position.y > jumped + 2.5f);
		Assert.True(_hat.activeSelf);
		Press(KeyUp, MatchTests.KeySpecial);
		MatchTests.Frames(10);
		Assert.False(mex.CurrentMove.Move);
		StartedGame.RunUntil(() => mex.Movement.State.IsGrounded);
		Assert.Equal(0, mex.Movement.AirSpecialMoveCount);
	}

	private static void Press(params int[] keys)
	{
		MatchTests.Press(3, 0, keys);
	}

	/// <summary>The special the keys play casts its projectile, taken from its pool, while the hat is off the head.</summary>
	private T Throw<T>(params int[] keys) where T : ProjectileController
	{
		Assert.True(_hat.activeSelf);
		Press(keys);
		StartedGame.RunUntil(() => GameplayController.Instance.Projectiles.Count > 0);
		T projectile = Assert.IsType<T>(GameplayController.Instance.Projectiles[0]);
		Assert.False(_hat.activeSelf);
		return projectile;
	}

	/// <summary>Once done, the projectile leaves play for its pool, and the hat is back on the head.</summary>
	private void BackToThePool(ProjectileController projectile)
	{
		ObjectPool.AdvancedObjectPool pool = ObjectPool.Instance.Pools[projectile.ProjectileInfo.projectilePrefab];
		int free = pool.FreeCount;
		StartedGame.RunUntil(() => GameplayController.Instance.Projectiles.Count == 0);
		Assert.Equal(free + 1, pool.FreeCount);
		Assert.False(projectile.gameObject.activeSelf);
		Assert.True(_hat.activeSelf);
	}
}
