using System;
using UnityEngine;
using Xunit;

/// <summary>
/// The own kits of three heroes in a two-player stock match, played with key presses: the post rat's poison ball and
/// poison cloud, the pimp monkey's car, and the robot that follows the drifter.
/// </summary>
public class RatPimpDrifterKitTests : IDisposable
{
	// The first player's down key (S); the others are MatchTests'.
	internal const int KeyDown = 115;

	private readonly MatchTests _match = new MatchTests();

	public void Dispose()
	{
		foreach (int key in new[] { MatchTests.KeyRight, MatchTests.KeyLeft, KeyDown })
		{
			Rewired.ReInput.controllers.Keyboard.SetElementValue(key, 0f);
		}
		_match.Dispose();
	}

	private static Projectile ProjectileOf(BrawlerCharacter fighter, string move)
	{
		return Array.Find(fighter.MovesHelper.Moves, m => m != null && m.moveName == move).projectiles[0];
	}

	/// <summary>
	/// The first player presses special with a direction; the projectile its move casts.
	/// </summary>
	private static ProjectileController Fire(int direction)
	{
		Rewired.ReInput.controllers.Keyboard.SetElementValue(direction, 1f);
		MatchTests.Hold(MatchTests.KeySpecial, 2);
		Rewired.ReInput.controllers.Keyboard.SetElementValue(direction, 0f);
		StartedGame.RunUntil(() => GameplayController.Instance.Projectiles.Count > 0);
		return GameplayController.Instance.Projectiles[0];
	}

	[Fact]
	public void ThePostRatsBallPoisonsFromAfarAndItsCloudPoisonsAndTripsAVictimInTheAir()
	{
		MatchTests.StartMatch(GameMode.Stock, PartyGameMode.NONE, CharacterControllerType.Player, 4, "hedgehog_post_rat");
		BrawlerCharacter rat = MatchTests.Controller(0).Character;
		BrawlerCharacterController victim = MatchTests.Controller(1);
		MatchTests.Frames(30);

		// Forward and special lob the poison ball (one cameo can capture) from the rat's hand, two units to the victim:
		// it hits with its damage and poison, knocks the victim away and goes back to its pool.
		ObjectPool.AdvancedObjectPool pool = ObjectPool.Instance.GetPool(ProjectileOf(rat, "SpecialSide").projectilePrefab);
		int free = pool.FreeCount;
		ProjectileController ball = Fire(MatchTests.KeyRight);
		Assert.IsType<RatPoisonProjectile>(ball);
		Assert.Equal(CameoCapturedProjectileType.PostRatPoisonBall, ball.cameoCapturedType);
		Assert.Equal(free - 1, pool.FreeCount);
		float cast = ball.transform.position.x;
		float hit = victim.Character.transform.position.x;
		StartedGame.RunUntil(() => victim.Damage > 0);
		Assert.True(ball.transform.position.x > cast + 0.3f);
		Assert.Equal(6, victim.Damage);
		Assert.True(victim.Character.BehaviourState.IsPoisoned);
		StartedGame.RunUntil(() => victim.StunTime <= 0f && victim.Character.Movement.State.IsGrounded && pool.FreeCount == free);
		Assert.False(ball.gameObject.activeSelf);
		Assert.True(victim.Character.transform.position.x > hit + 0.5f);

		// Once the poison has worn off, the rat walks up and puffs the cloud with down and special: its first touch
		// poisons the victim on the ground and lifts it, the next, in the air, knocks it on its back.
		StartedGame.RunUntil(() => !victim.Character.BehaviourState.IsPoisoned);
		Rewired.ReInput.controllers.Keyboard.SetElementValue(MatchTests.KeyRight, 1f);
		StartedGame.RunUntil(() => victim.Character.transform.position.x - rat.transform.position.x < 2f);
		Rewired.ReInput.controllers.Keyboard.SetElementValue(MatchTests.KeyRight, 0f);
		MatchTests.Frames(10);
		float damage = victim.Damage;
		ProjectileController cloud = Fire(KeyDown);
		Assert.IsType<RatPoisonCloud>(cloud);
		StartedGame.RunUntil(() => victim.Damage > damage);
		Assert.True(victim.Character.BehaviourState.IsPoisoned);
		Assert.NotEqual("FallOnBackAir", MatchTests.MoveName(victim.Character));
		StartedGame.RunUntil(() => MatchTests.MoveName(victim.Character) == "FallOnBackAir");
		Assert.False(victim.Character.Movement.State.IsCollidingBelow);
		StartedGame.RunUntil(() => GameplayController.Instance.Projectiles.Count == 0);
		Assert.False(cloud.gameObject.activeSelf);
	}

	[Fact]
	public void ThePimpsCarDrivesIntoTheVictimBreaksApartAndComesBackWhole()
	{
		MatchTests.StartMatch(GameMode.Stock, PartyGameMode.NONE, CharacterControllerType.Player, 4, "monkey_pimp");
		BrawlerCharacter pimp = MatchTests.Controller(0).Character;
		BrawlerCharacterController victim = MatchTests.Controller(1);
		// The second player walks off to the right, leaving the car a few units of road.
		MatchTests.Hold(MatchTests.KeyRight2, 40);
		MatchTests.Frames(30);

		ObjectPool.AdvancedObjectPool pool = ObjectPool.Instance.GetPool(ProjectileOf(pimp, "SpecialSide").projectilePrefab);
		int free = pool.FreeCount;
		PimpCarProjectile car = Assert.IsType<PimpCarProjectile>(Fire(MatchTests.KeyRight));
		float start = car.transform.position.x;
		float hit = victim.Character.transform.position.x;
		Assert.True(hit - start > 2f);
		StartedGame.RunUntil(() => victim.Damage > 0);
		Assert.True(car.transform.position.x > start + 1f);
		Assert.Equal(12, victim.Damage);
		// The crash throws the body and wheels loose, up and away.
		Assert.False(car.carAnimator.enabled);
		Assert.False(car.carBody.isKinematic);
		Assert.True(car.carBody.velocity.y > 0f);
		Assert.All(car.wheels, wheel => Assert.True(wheel.velocity.y > 0f));

		// Back in its pool, the car is whole again for its next drive; the victim was knocked away.
		StartedGame.RunUntil(() => pool.FreeCount == free && victim.StunTime <= 0f && victim.Character.Movement.State.IsGrounded);
		Assert.False(car.gameObject.activeSelf);
		Assert.True(car.carAnimator.enabled);
		Assert.True(car.carBody.isKinematic);
		Assert.All(car.wheels, wheel => Assert.True(wheel.isKinematic));
		Assert.True(victim.Character.transform.position.x > hit + 1f);
	}

	[Fact]
	public void TheDriftersRobotLeavesTheFighterAndTrailsItsTargetFacingTheWayItGoes()
	{
		MatchTests.StartMatch(GameMode.Stock, PartyGameMode.NONE, CharacterControllerType.Player, 4, "drifter");
		BrawlerCharacter drifter = MatchTests.Controller(0).Character;
		RobotFollowTarget robot = UnityEngine.Object.FindObjectOfType<RobotFollowTarget>();
		// Made with the fighter, the robot moves on its own in the world, after the target the fighter carries.
		Assert.Null(robot.transform.parent);
		Assert.Same(drifter.gameObject, robot.drifterCharacter);
		Assert.Same(drifter.transform, robot.target.parent);

		// The drifter walks three units right: the robot lags behind, then closes in, facing right.
		float start = robot.transform.position.x;
		MatchTests.Hold(MatchTests.KeyRight, 60);
		float gap = Vector3.Distance(robot.transform.position, robot.target.position);
		MatchTests.Frames(120);
		Assert.True(robot.transform.position.x > start + 0.5f);
		Assert.True(Vector3.Distance(robot.transform.position, robot.target.position) < gap - 0.5f);
		Assert.True(Quaternion.Angle(Quaternion.Euler(0f, 112f, 0f), robot.transform.rotation) < 1f);
		Assert.True(robot.robotMeshParent.activeSelf);

		// Back to the left, it turns to face left.
		MatchTests.Hold(MatchTests.KeyLeft, 60);
		MatchTests.Frames(120);
		Assert.True(Quaternion.Angle(Quaternion.Euler(0f, -158f, 0f), robot.transform.rotation) < 5f);
	}
}
