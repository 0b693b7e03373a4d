/*
 * Drives a smear material effect over a move. At start it reads six parameters, resets the smear
 * positions, sets the noise and points the tracking at the character root or a body part. After
 * each update it turns the smear on at the enable frame and off at the disable frame. Move end
 * always turns it off. characterMaterialFXSmear must be assigned before the move starts.
 */
using UnityEngine;

public class SmearMove : CustomMoveLogic
{
	public CharacterMaterialFXSmear characterMaterialFXSmear;

	private int _enableSmearFrame;

	private int _disableSmearFrame;

	private int _frameLag;

	private float _noiseScale;

	private float _noiseHeight;

	private BodyPart _bodyPartForSmearingOffset;

	private MoveInfo _move;

	public override void OnMoveStart(CurrentMoveInfo currentMove)
	{
		base.OnMoveStart(currentMove);
		_move = currentMove.Move;
		_enableSmearFrame = _move.GetCustomParameterAsInt(0);
		_disableSmearFrame = _move.GetCustomParameterAsInt(1);
		_frameLag = _move.GetCustomParameterAsInt(2);
		_noiseScale = _move.GetCustomParameterAsFloat(3);
		_noiseHeight = _move.GetCustomParameterAsFloat(4);
		_bodyPartForSmearingOffset = _move.GetCustomParameterAsBodyPart(5);
		characterMaterialFXSmear.smearEffectController.ResetPositions();
		characterMaterialFXSmear.SetSmearNoise(_noiseScale, _noiseHeight);
		// Root tracks the character's own transform rather than a hit-box body part.
		if (_bodyPartForSmearingOffset == BodyPart.root)
		{
			characterMaterialFXSmear.smearEffectController.TransformSmearPositionBasedOn = base._character.transform;
		}
		else
		{
			characterMaterialFXSmear.smearEffectController.TransformSmearPositionBasedOn = base._character.HitBoxesScript.GetBodyPartTransform(_bodyPartForSmearingOffset);
		}
	}

	public override void AfterMoveUpdate(CurrentMoveInfo currentMove)
	{
		base.AfterMoveUpdate(currentMove);
		if (currentMove.currentFrame == _enableSmearFrame)
		{
			characterMaterialFXSmear.ToggleSmeared(toggle: true, _frameLag);
			// Set to -1 so the toggle fires at most once per move, even if the same frame number
			// comes up again.
			_enableSmearFrame = -1;
		}
		if (currentMove.currentFrame == _disableSmearFrame)
		{
			characterMaterialFXSmear.ToggleSmeared(toggle: false, 6);
			_disableSmearFrame = -1;
		}
	}

	public override void OnMoveEnd(MoveInfo oldMove, MoveInfo nextMove)
	{
		base.OnMoveEnd(oldMove, nextMove);
		characterMaterialFXSmear.ToggleSmeared(toggle: false, 6);
		// The move reference is dropped at end; OnMoveStart sets it again each time.
		_move = null;
	}
}
