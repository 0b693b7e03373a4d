using System;
using UnityEngine;
using Xunit;

/// <summary>
/// The shared move set's dashes, as the first player presses them on the keyboard in a two-player stock match: the
/// dodge key with a direction dashes on the ground and in the air, and with down and a direction just after a jump it
/// wave-dashes into the ground.
/// </summary>
public class DashTests : IDisposable
{
	// The first player's keys for up, down and jump (W, S, space); the others are MatchTests'.
	internal const int KeyUp = 119, KeyDown = 115, KeyJump = 32;

	private readonly MatchTests _match = new MatchTests();

	public void Dispose()
	{
		foreach (int key in new[] { MatchTests.KeyLeft, MatchTests.KeyDodge, KeyDown })
		{
			Rewired.ReInput.controllers.Keyboard.SetElementValue(key, 0f);
		}
		_match.Dispose();
	}

	private static void Press(params int[] keys)
	{
		MatchTests.Press(2, 0, keys);
	}

	[Fact]
	public void TheDodgeKeyWithADirectionDashesOnTheGroundAndOnceAJumpInTheAir()
	{
		MatchTests.StartMatch(GameMode.Stock, PartyGameMode.NONE, CharacterControllerType.Player);
		BrawlerCharacter fighter = MatchTests.Controller(0).Character;
		StartedGame.RunUntil(() => fighter.Movement.State.IsGrounded);
		MatchTests.Frames(30);

		// Facing the second player on the right, left with the dodge key dashes back, away from them, still facing them.
		float start = fighter.transform.position.x;
		Press(MatchTests.KeyLeft, MatchTests.KeyDodge);
		Assert.Equal("DashGroundB", MatchTests.MoveName(fighter));
		StartedGame.RunUntil(() => MatchTests.MoveName(fighter) == null);
		Assert.True(start - fighter.transform.position.x > 2f);
		Assert.True(fighter.IsFacingRight);

		// Right with the dodge key dashes forward, and the fighter ends turned back the way it came.
		MatchTests.Frames(30);
		start = fighter.transform.position.x;
		Press(MatchTests.KeyRight, MatchTests.KeyDodge);
		Assert.Equal("DashGroundF", MatchTests.MoveName(fighter));
		StartedGame.RunUntil(() => MatchTests.MoveName(fighter) == null);
		Assert.True(fighter.transform.position.x - start > 2f);
		Assert.False(fighter.IsFacingRight);

		// In a jump, left (now forward) with the dodge key dashes through the air, level; a second press in the same
		// jump gets no second dash but the air dodge, and after the landing the air dash is there again.
		MatchTests.Frames(30);
		Press(KeyJump);
		StartedGame.RunUntil(() => fighter.transform.position.y > 0.5f);
		start = fighter.transform.position.x;
		Press(MatchTests.KeyLeft, MatchTests.KeyDodge);
		Assert.Equal("DashAirF", MatchTests.MoveName(fighter));
		StartedGame.RunUntil(() => fighter.CurrentMove.currentFrame > 1);
		float height = fighter.transform.position.y;
		StartedGame.RunUntil(() => MatchTests.MoveName(fighter) == null);
		Assert.True(start - fighter.transform.position.x > 1.5f);
		Assert.Equal(height, fighter.transform.position.y, 1);
		Press(MatchTests.KeyLeft, MatchTests.KeyDodge);
		Assert.Equal("EvadeAir", MatchTests.MoveName(fighter));
		StartedGame.RunUntil(() => fighter.Movement.State.IsGrounded && MatchTests.MoveName(fighter) == null);
		Press(KeyJump);
		StartedGame.RunUntil(() => fighter.transform.position.y > 0.5f);
		Press(KeyUp, MatchTests.KeyDodge);
		Assert.Equal("DashAirU", MatchTests.MoveName(fighter));
	}

	[Fact]
	public void DownAndADirectionWithTheDodgeKeyJustAfterAJumpWaveDashesIntoALandingThatAJumpCancels()
	{
		MatchTests.StartMatch(GameMode.Stock, PartyGameMode.NONE, CharacterControllerType.Player);
		BrawlerCharacter fighter = MatchTests.Controller(0).Character;
		StartedGame.RunUntil(() => fighter.Movement.State.IsGrounded);
		MatchTests.Frames(30);

		// Just off the ground, down-back with the dodge key dives back into it and slides on in the wave dash's landing.
		float start = fighter.transform.position.x;
		Press(KeyJump);
		StartedGame.RunUntil(() => !fighter.Movement.State.IsGrounded);
		Press(MatchTests.KeyLeft, KeyDown, MatchTests.KeyDodge);
		Assert.Equal("DashWaveB", MatchTests.MoveName(fighter));
		StartedGame.RunUntil(() => MatchTests.MoveName(fighter) != "DashWaveB");
		Assert.Equal("WaveDashLand", MatchTests.MoveName(fighter));
		Assert.True(fighter.Movement.State.IsGrounded);
		MatchTests.Frames(6);
		Assert.True(start - fighter.transform.position.x > 0.5f);

		// A jump leaves the landing at once, rather than waiting for it to end.
		Press(KeyJump);
		Assert.Null(MatchTests.MoveName(fighter));
		Assert.True(fighter.BehaviourState.IsTakingOff);
	}

	[Fact]
	public void AJumpInTheAirDoubleJumpsAndAThirdJumpDoesNothing()
	{
		MatchTests.StartMatch(GameMode.Stock, PartyGameMode.NONE, CharacterControllerType.Player);
		BrawlerCharacter fighter = MatchTests.Controller(0).Character;
		BasicMoves moves = fighter.MovesHelper.BasicMoves;
		StartedGame.RunUntil(() => fighter.Movement.State.IsGrounded);
		MatchTests.Frames(30);

		// At the top of the first jump a second press jumps again and rises higher; a third press falls on.
		Press(KeyJump);
		StartedGame.RunUntil(() => fighter.Movement.State.AirApexReached);
		float top = fighter.transform.position.y;
		Press(KeyJump);
		StartedGame.RunUntil(() => fighter.CurrentBasicMove == moves.bm_jumpDoubleUp);
		StartedGame.RunUntil(() => fighter.Movement.State.AirApexReached);
		Assert.True(fighter.transform.position.y > top + 1f);
		top = fighter.transform.position.y;
		Press(KeyJump);
		MatchTests.Frames(10);
		Assert.NotSame(moves.bm_jumpUp, fighter.CurrentBasicMove);
		Assert.NotSame(moves.bm_jumpDoubleUp, fighter.CurrentBasicMove);
		Assert.True(fighter.transform.position.y < top);
	}
}
