using System;
using UnityEngine;
using Xunit;

/// <summary>
/// The frog family's kit in a two-player stock match, played with key presses: up and special shoots the tongue, which
/// pulls the frog along its curve to an opponent in reach, or in the air to a ledge above it, and down and special grabs
/// the victim into the barrel, where the frog carries it about and throws it forward, or down onto the ground.
/// </summary>
public class FrogKitTests : IDisposable
{
	// The first player's up and down keys (W, S); the others are MatchTests'.
	private const int KeyUp = 119, KeyDown = 115;

	private readonly MatchTests _match = new MatchTests();

	public void Dispose()
	{
		foreach (int key in new[] { MatchTests.KeyRight, MatchTests.KeyLeft, KeyUp, KeyDown })
		{
			Rewired.ReInput.controllers.Keyboard.SetElementValue(key, 0f);
		}
		_match.Dispose();
	}

	/// <summary>The first player presses a button with a direction held.</summary>
	private static void Press(int direction, int button)
	{
		Rewired.ReInput.controllers.Keyboard.SetElementValue(direction, 1f);
		MatchTests.Hold(button, 2);
		Rewired.ReInput.controllers.Keyboard.SetElementValue(direction, 0f);
	}

	/// <summary>The first player walks to the right until the second stands within reach ahead.</summary>
	private static void WalkUpTo(BrawlerCharacter frog, BrawlerCharacter victim)
	{
		Rewired.ReInput.controllers.Keyboard.SetElementValue(MatchTests.KeyRight, 1f);
		MatchTests.Frames(4);
		StartedGame.RunUntil(() => victim.transform.position.x - frog.transform.position.x < 1.1f);
		Rewired.ReInput.controllers.Keyboard.SetElementValue(MatchTests.KeyRight, 0f);
		StartedGame.RunUntil(() => victim.Movement.State.IsGrounded && MatchTests.Controller(1).StunTime <= 0f);
		MatchTests.Frames(30);
	}

	[Fact]
	public void TheTongueSwingsTheFrogToAnOpponentAndToALedgeAndTheBarrelCarriesAndThrowsTheVictim()
	{
		MatchTests.StartMatch(GameMode.Stock, PartyGameMode.NONE, CharacterControllerType.Player, 4, "frog");
		FrogCharacter frog = Assert.IsType<FrogCharacter>(MatchTests.Controller(0).Character);
		BrawlerCharacter monkey = MatchTests.Controller(1).Character;
		Frog_SpecialU tongue = frog.GetComponent<Frog_SpecialU>();
		MatchTests.Frames(30);

		// Up and special on the ground: the tongue locks on the monkey two units ahead, its curve shows, and the frog
		// flies along it until its mouth is at the monkey's neck; then the tongue's end move plays and the tongue
		// shrinks back and hides.
		float start = frog.transform.position.x;
		Press(KeyUp, MatchTests.KeySpecial);
		Assert.Equal("FrogTongue", MatchTests.MoveName(frog));
		StartedGame.RunUntil(() => tongue.StartedFlying);
		Assert.Same(monkey, frog.Controller.GrabVictim);
		Assert.True(tongue.tongueCurve.gameObject.activeSelf);
		StartedGame.RunUntil(() => MatchTests.MoveName(frog) == "FrogTongueEndGround" || MatchTests.MoveName(frog) == "FrogTongueEnd");
		Assert.True(frog.transform.position.x > start + 1.5f);
		Assert.True(Vector3.Distance(tongue.GetCurrentTonguePosition(), monkey.charNeck.position) < 0.6f);
		Assert.Null(frog.Controller.GrabVictim);
		StartedGame.RunUntil(() => !tongue.tongueCurve.gameObject.activeSelf && frog.Movement.State.IsGrounded);
		Assert.Equal(0, MatchTests.Controller(1).Damage);

		// The monkey steps away; the frog walks up to it and down and special grabs it into the barrel, where it rides
		// at the barrel's point, grabbed, and follows the frog as it walks.
		MatchTests.Hold(MatchTests.KeyRight2, 30);
		WalkUpTo(frog, monkey);
		Press(KeyDown, MatchTests.KeySpecial);
		StartedGame.RunUntil(() => frog.IsCarryingCharacter);
		Assert.Equal("FrogBarrelGrab", MatchTests.MoveName(frog));
		Assert.Same(monkey, frog.CarryingCharacter);
		Assert.True(monkey.BehaviourState.IsGrabbed);
		StartedGame.RunUntil(() => !frog.CurrentMove.Move);
		float carried = monkey.transform.position.x;
		MatchTests.Hold(MatchTests.KeyRight, 20);
		Assert.True(monkey.transform.position.x > carried + 0.3f);
		Vector3 barrel = frog.HitBoxesScript.GetHitbox(BodyPart.grabPointVictim).position.position;
		Assert.True(barrel.x > frog.transform.position.x && barrel.y > 1f);
		Assert.Equal(barrel.x, monkey.transform.position.x, 2);
		Assert.Equal(barrel.y, monkey.transform.position.y, 2);

		// Attack throws it forward and up: it leaves the barrel stunned, flies away and lands further on, unhurt.
		MatchTests.Hold(MatchTests.KeyAttack, 2);
		Assert.Equal("FrogBarrelThrow", MatchTests.MoveName(frog));
		StartedGame.RunUntil(() => !frog.IsCarryingCharacter);
		Assert.False(monkey.BehaviourState.IsGrabbed);
		Assert.True(MatchTests.Controller(1).StunTime > 0f);
		MatchTests.Frames(4);
		Assert.True(monkey.Movement.VelocityLastFrame.x > 3f && monkey.Movement.VelocityLastFrame.y > 3f);
		float thrown = monkey.transform.position.x;
		StartedGame.RunUntil(() => monkey.Movement.State.IsGrounded);
		Assert.True(monkey.transform.position.x > thrown + 2f);
		Assert.Equal(0, MatchTests.Controller(1).Damage);

		// Grabbed again, down and attack throws it down: the barrel's hit lands, and the monkey, let go, is slammed
		// onto the ground and bounces on its back.
		WalkUpTo(frog, monkey);
		Press(KeyDown, MatchTests.KeySpecial);
		StartedGame.RunUntil(() => frog.IsCarryingCharacter && !frog.CurrentMove.Move);
		Press(KeyDown, MatchTests.KeyAttack);
		Assert.Equal("FrogBarrelThrowDown", MatchTests.MoveName(frog));
		Assert.False(frog.IsCarryingCharacter);
		Assert.True(monkey.BehaviourState.IsGrabbed);
		StartedGame.RunUntil(() => !monkey.BehaviourState.IsGrabbed);
		Assert.Equal(9, MatchTests.Controller(1).Damage);
		StartedGame.RunUntil(() => monkey.Movement.VelocityLastFrame.y < -10f);
		StartedGame.RunUntil(() => monkey.CurrentBasicMove == monkey.MovesHelper.BasicMoves.bm_bounceOnBack);

		// Off the stage's left edge, falling with its head below the ledge, up and special in the air: the tongue
		// takes the ledge, which is nearer than the monkey, and the frog, turned to it, flies up along the tongue and
		// hangs on the ledge at its grab point, facing the stage.
		LedgeGrabAnchorPoint ledge = GameplayController.Instance.LedgeGrabPoints.Find(l => l.direction < 0);
		Rewired.ReInput.controllers.Keyboard.SetElementValue(MatchTests.KeyLeft, 1f);
		StartedGame.RunUntil(() => !frog.Movement.State.IsGrounded);
		Rewired.ReInput.controllers.Keyboard.SetElementValue(MatchTests.KeyLeft, 0f);
		StartedGame.RunUntil(() => frog.transform.position.y < -2.5f);
		Press(KeyUp, MatchTests.KeySpecial);
		Assert.Equal("FrogTongueAir", MatchTests.MoveName(frog));
		StartedGame.RunUntil(() => tongue.StartedFlying);
		Assert.True(frog.IsFacingRight);
		Assert.Null(frog.Controller.GrabVictim);
		Assert.True(frog.LastLedgeTongueRecoveryAt > 0f);
		float below = frog.transform.position.y;
		StartedGame.RunUntil(() => MatchTests.MoveName(frog) == "FrogTongueEnd");
		Assert.True(frog.transform.position.y > below + 1f);
		Assert.Same(ledge, frog.Movement.State.LedgeGrabPoint);
		StartedGame.RunUntil(() => frog.CurrentMove.Move == frog.CharacterInfo.moveSet.ledgeGrab);
		MatchTests.Frames(20);
		Assert.Same(frog, ledge.CharacterOnLedge);
		Assert.Equal(ledge.GrabPosition.x, frog.transform.position.x, 2);
		Assert.Equal(0f, frog.transform.position.y, 2);
		Assert.True(frog.IsFacingRight);
		Assert.False(tongue.tongueCurve.gameObject.activeSelf);
	}
}
