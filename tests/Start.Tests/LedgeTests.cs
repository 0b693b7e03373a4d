using System;
using Rewired;
using UnityEngine;
using Xunit;

/// <summary>
/// The ledges of the match's stage, played with key presses: a fighter that goes off the edge and steers back grabs
/// the ledge, hangs on it, and leaves it by each of the shared ledge moves.
/// </summary>
public class LedgeTests : IDisposable
{
	// Player 1's jump (space) and down (S) keys, and a pad's vertical stick axis.
	private const int KeyJump = 32, KeyDown = 115, PadVertical = 1;

	private readonly MatchTests _match = new MatchTests();

	public void Dispose()
	{
		_match.Dispose();
	}

	[Fact]
	public void AFighterOffTheEdgeGrabsTheLedgeHangsOnItAndLeavesItByEachLedgeMove()
	{
		MatchTests.StartMatch(GameMode.Timed, PartyGameMode.NONE, CharacterControllerType.Player);
		BrawlerCharacter hawk = MatchTests.Controller(0).Character;
		MoveSetData moves = hawk.CharacterInfo.moveSet;
		LedgeGrabAnchorPoint ledge = GameplayController.Instance.LedgeGrabPoints.Find(l => l.direction < 0);

		// The first player walks off the left edge and steers back; the second walks behind and stops short of the edge.
		GrabLedge(hawk, moves, MatchTests.KeyLeft2);
		// It hangs at the ledge's grab point, facing the stage, invincible on a grab after landing.
		Assert.Same(hawk, ledge.CharacterOnLedge);
		MatchTests.Frames(20);
		Assert.Same(moves.ledgeGrab, hawk.CurrentMove.Move);
		Assert.Equal(ledge.GrabPosition.x, hawk.transform.position.x, 2);
		Assert.Equal(0f, hawk.transform.position.y, 2);
		Assert.True(hawk.IsFacingRight);
		Assert.True(hawk.BehaviourState.IsInvincible);

		// The ledge attack climbs onto the stage and hits the fighter standing at the edge.
		MatchTests.Hold(MatchTests.KeyAttack, 2);
		Assert.Same(moves.ledgeGrabAttack, hawk.CurrentMove.Move);
		Assert.Null(ledge.CharacterOnLedge);
		StartedGame.RunUntil(() => MatchTests.Controller(1).Damage > 0);
		Assert.Equal(8, MatchTests.Controller(1).Damage);
		StartedGame.RunUntil(() => hawk.CurrentMove.Move == null);
		Assert.True(hawk.Movement.State.IsGrounded);
		Assert.True(hawk.transform.position.x > -10f);

		// A hang ends after two seconds: the fighter lets go and catches the ledge again, not invincible on a grab
		// without landing in between.
		GrabLedge(hawk, moves);
		Assert.True(hawk.BehaviourState.IsInvincible);
		StartedGame.RunUntil(() => hawk.CurrentMove.Move != moves.ledgeGrab);
		StartedGame.RunUntil(() => hawk.CurrentMove.Move == moves.ledgeGrab);
		MatchTests.Frames(10);
		Assert.False(hawk.BehaviourState.IsInvincible);

		// The ledge jump goes up from the ledge, and the fighter steers onto the stage; the jump's pose eases from
		// level toward the way the stick pushes (forward).
		MatchTests.Hold(KeyJump, 2);
		Assert.Same(moves.ledgeGrabJump, hawk.CurrentMove.Move);
		Assert.Null(ledge.CharacterOnLedge);
		Assert.Equal(0f, hawk.MecanimHelper.GetMoveBlendParam());
		StartedGame.RunUntil(() => hawk.transform.position.y > 3f);
		ReInput.controllers.Keyboard.SetElementValue(MatchTests.KeyRight, 1f);
		StartedGame.RunUntil(() => hawk.CurrentMove.Move != moves.ledgeGrabJump);
		Assert.InRange(hawk.MecanimHelper.GetMoveBlendParam(), 0.05f, 0.5f);
		StartedGame.RunUntil(() => hawk.Movement.State.IsGrounded);
		ReInput.controllers.Keyboard.SetElementValue(MatchTests.KeyRight, 0f);
		Assert.True(hawk.transform.position.x > -10f);

		// The ledge dash rolls onto the stage, invincible at first.
		GrabLedge(hawk, moves);
		MatchTests.Hold(MatchTests.KeyDodge, 2);
		Assert.Same(moves.ledgeGrabDash, hawk.CurrentMove.Move);
		Assert.True(hawk.BehaviourState.IsInvincible);
		StartedGame.RunUntil(() => hawk.CurrentMove.Move == null);
		Assert.True(hawk.Movement.State.IsGrounded);
		Assert.True(hawk.transform.position.x > -10f);

		// Down lets go of the ledge: the fighter drops past it without catching it again.
		GrabLedge(hawk, moves);
		MatchTests.Hold(KeyDown, 2);
		Assert.Same(moves.ledgeGrabFall, hawk.CurrentMove.Move);
		StartedGame.RunUntil(() => hawk.transform.position.y < -4f);
		Assert.Null(ledge.CharacterOnLedge);
		Assert.False(hawk.Movement.State.OnLedgeGrab);

		// Back after the respawn, on a pad: a light push down (under half the stick's reach) keeps the hang, a full
		// one lets go.
		StartedGame.RunUntil(() => hawk.CurrentMove.Move == moves.spawnMeteor);
		StartedGame.RunUntil(() => hawk.Movement.State.IsGrounded && hawk.CurrentMove.Move == null);
		Joystick pad = ReInput.controllers.ConnectJoystick("Gamepad", "ledge-pad");
		try
		{
			JoystickMapper.Instance.AssignJoystickToPlayer(pad, MenuSelections.Instance.GetPlayerSetup(0).RewiredPlayer);
			GrabLedge(hawk, moves);
			pad.SetElementValue(PadVertical, -0.3f);
			MatchTests.Frames(6);
			Assert.Same(moves.ledgeGrab, hawk.CurrentMove.Move);
			pad.SetElementValue(PadVertical, 0f);
			MatchTests.Frames(4);
			pad.SetElementValue(PadVertical, -1f);
			MatchTests.Frames(4);
			Assert.Same(moves.ledgeGrabFall, hawk.CurrentMove.Move);
		}
		finally
		{
			ReInput.controllers.DisconnectJoystick(pad);
		}
	}

	[Fact]
	public void ALightPushDownOnAPadKeepsTheMatchsFirstHang()
	{
		MatchTests.StartMatch(GameMode.Timed, PartyGameMode.NONE, CharacterControllerType.Player);
		BrawlerCharacter hawk = MatchTests.Controller(0).Character;
		MoveSetData moves = hawk.CharacterInfo.moveSet;
		Joystick pad = ReInput.controllers.ConnectJoystick("Gamepad", "ledge-pad");
		try
		{
			// The ledge fall's own reach (half the stick) holds before the fall has ever played.
			JoystickMapper.Instance.AssignJoystickToPlayer(pad, MenuSelections.Instance.GetPlayerSetup(0).RewiredPlayer);
			GrabLedge(hawk, moves);
			pad.SetElementValue(PadVertical, -0.3f);
			MatchTests.Frames(6);
			Assert.Same(moves.ledgeGrab, hawk.CurrentMove.Move);
		}
		finally
		{
			ReInput.controllers.DisconnectJoystick(pad);
		}
	}

	[Fact]
	public void AFighterKnockedPastTheEdgeSteersBackAndGrabsTheLedge()
	{
		MatchTests.StartMatch(GameMode.Stock, PartyGameMode.NONE, CharacterControllerType.Player);
		BrawlerCharacter hawk = MatchTests.Controller(0).Character;
		BrawlerCharacterController monkey = MatchTests.Controller(1);
		BrawlerCharacter fighter = monkey.Character;
		LedgeGrabAnchorPoint ledge = GameplayController.Instance.LedgeGrabPoints.Find(l => l.direction > 0);

		// The second player walks to three units from the right edge; the first walks up to it and side-attacks.
		ReInput.controllers.Keyboard.SetElementValue(MatchTests.KeyRight2, 1f);
		StartedGame.RunUntil(() => fighter.transform.position.x > 6.5f);
		ReInput.controllers.Keyboard.SetElementValue(MatchTests.KeyRight2, 0f);
		ReInput.controllers.Keyboard.SetElementValue(MatchTests.KeyRight, 1f);
		StartedGame.RunUntil(() => fighter.transform.position.x - hawk.transform.position.x < 1.1f);
		MatchTests.Frames(20);
		MatchTests.Hold(MatchTests.KeyAttack, 4);
		ReInput.controllers.Keyboard.SetElementValue(MatchTests.KeyRight, 0f);
		StartedGame.RunUntil(() => monkey.Damage > 0);

		// Knocked out past the edge, the fighter holds toward the stage as it tumbles: it drifts back under the
		// ledge's reach and catches it once the hit's time-out is past, with its stock kept.
		float farthest = 0f;
		ReInput.controllers.Keyboard.SetElementValue(MatchTests.KeyLeft2, 1f);
		StartedGame.RunUntil(() =>
		{
			farthest = Math.Max(farthest, fighter.transform.position.x);
			return fighter.CurrentMove.Move == fighter.CharacterInfo.moveSet.ledgeGrab || monkey.Lives == 0;
		});
		ReInput.controllers.Keyboard.SetElementValue(MatchTests.KeyLeft2, 0f);
		Assert.True(farthest > 10.4f);
		Assert.Same(fighter, ledge.CharacterOnLedge);
		Assert.Equal(1, monkey.Lives);
	}

	[Fact]
	public void UpAndSpecialInTheAirPlaysTheSharedRecoveryThatLiftsAndACpuBelowTheEdgePlaysIt()
	{
		MatchTests.StartMatch(GameMode.Stock, PartyGameMode.NONE, CharacterControllerType.AI, 8);
		BrawlerCharacter hawk = MatchTests.Controller(0).Character;
		BrawlerCharacter cpu = MatchTests.Controller(1).Character;

		// The CPU (on the top level, which keeps to its rules most), put below the right edge with its jumps and air dash
		// spent, recovers with it. A decision against the rules (one in ten at this level) may play an air attack
		// instead and let it fall out of reach: such a fall puts it back.
		Action putBelowTheEdge = () =>
		{
			cpu.Movement.SetPositionAndRotation(new Vector3(11f, -3f, 0f), cpu.transform.rotation);
			cpu.BehaviourState.AvailableJumps = 0;
			cpu.Movement.LastDashAt = GameplayController.Instance.GameplayTime;
		};
		putBelowTheEdge();
		StartedGame.RunUntil(() =>
		{
			if (cpu.transform.position.y < -8f && !cpu.CurrentMove.Move)
			{
				putBelowTheEdge();
			}
			return MatchTests.MoveName(cpu) == "Recovery";
		});

		// Meanwhile, far from it, up with the special key in a jump: the hawk, which has no up special of its own, lifts
		// in the recovery.
		MatchTests.Hold(KeyJump, 2);
		MatchTests.Frames(10);
		float jumped = hawk.transform.position.y;
		MatchTests.Press(3, 0, DashTests.KeyUp, MatchTests.KeySpecial);
		StartedGame.RunUntil(() => hawk.CurrentMove.Move);
		Assert.Equal("Recovery", MatchTests.MoveName(hawk));
		Assert.True(hawk.BehaviourState.RecoveryPerformed);
		StartedGame.RunUntil(() => MatchTests.MoveName(hawk) == null);
		Assert.True(hawk.transform.position.y > jumped + 2f);
	}

	/// <summary>
	/// The first player walks left off the stage (with another key held along until then) and holds right until the
	/// fighter hangs on the ledge.
	/// </summary>
	private static void GrabLedge(BrawlerCharacter fighter, MoveSetData moves, int alongKey = MatchTests.KeyLeft)
	{
		ReInput.controllers.Keyboard.SetElementValue(alongKey, 1f);
		ReInput.controllers.Keyboard.SetElementValue(MatchTests.KeyLeft, 1f);
		StartedGame.RunUntil(() => !fighter.Movement.State.IsGrounded);
		ReInput.controllers.Keyboard.SetElementValue(MatchTests.KeyLeft, 0f);
		ReInput.controllers.Keyboard.SetElementValue(alongKey, 0f);
		ReInput.controllers.Keyboard.SetElementValue(MatchTests.KeyRight, 1f);
		StartedGame.RunUntil(() => fighter.CurrentMove.Move == moves.ledgeGrab);
		ReInput.controllers.Keyboard.SetElementValue(MatchTests.KeyRight, 0f);
		// The moves off the ledge are open once the fighter has eased onto it.
		MatchTests.Frames(10);
	}
}
