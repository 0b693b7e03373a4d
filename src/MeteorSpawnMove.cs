/*
 * Turns the character into a flying meteor. It picks a meteor prefab by team or player slot, takes
 * a pooled instance, hides the character meshes and starts spawn and loop sounds. Each frame the
 * meteor follows the character and turns toward last frame's velocity. After each update the
 * character is flipped to match its horizontal velocity. At end it grants timed invincibility,
 * shows the meshes, breaks the meteor, stops the sounds and plays the break sound. OnMoveEnd
 * returns early when _meteor is unset.
 */
using UnityEngine;
using UnityEngine.Audio;

public class MeteorSpawnMove : SimpleCustomMoveLogic
{
	private SpawnMeteor _meteor;

	private Transform _meteorParent;

	private SoundFxActivator _spawnSoundFX;

	private SoundFxActivator _loopSoundFX;

	public static CustomMoveParameterDefinition[] GetEditorParameters()
	{
		return new CustomMoveParameterDefinition[3]
		{
			new CustomMoveParameterDefinition
			{
				name = "Spawn Sound: ",
				type = CustomMoveParameterType.SoundEffect
			},
			new CustomMoveParameterDefinition
			{
				name = "Loop Sound:",
				type = CustomMoveParameterType.SoundEffect
			},
			new CustomMoveParameterDefinition
			{
				name = "Break Sound: ",
				type = CustomMoveParameterType.SoundEffect
			}
		};
	}

	public override void OnMoveStart(CurrentMoveInfo currentMove)
	{
		// Returns before any meteor is taken or any state is changed.
		if (GameModeHandler.Instance.GameplayEnded)
		{
			return;
		}
		// In team mode, team index 0 uses the second prefab and every other team the first.
		// Otherwise players 2 to 4 get their own prefab, and any other index keeps the first.
		SpawnMeteor spawnMeteor = GameplayController.GAMEPLAY_CONFIG.spawnMeteorP1;
		if (Singleton<MenuSelections>.Instance.GameModeSettings.teams)
		{
			if (base._character.Player.PlayerSetup.TeamIndex == 0)
			{
				spawnMeteor = GameplayController.GAMEPLAY_CONFIG.spawnMeteorP2;
			}
		}
		else
		{
			switch (base._character.Player.index)
			{
			case PlayerIndex.Player2:
				spawnMeteor = GameplayController.GAMEPLAY_CONFIG.spawnMeteorP2;
				break;
			case PlayerIndex.Player3:
				spawnMeteor = GameplayController.GAMEPLAY_CONFIG.spawnMeteorP3;
				break;
			case PlayerIndex.Player4:
				spawnMeteor = GameplayController.GAMEPLAY_CONFIG.spawnMeteorP4;
				break;
			}
		}
		_meteor = ObjectPool.GetObject(spawnMeteor.gameObject).GetComponent<SpawnMeteor>();
		_meteorParent = _meteor.meteorParent.transform;
		// The meteor takes the character's layer, recursively, so its children match too.
		_meteor.gameObject.SetLayerRecursively(base._character.gameObject.layer);
		_meteor.StartFlying();
		base._character.BehaviourState.InMeteor = true;
		base._character.CharacterMaterialFX.ToggleCharacterMeshes(show: false);
		SoundEffect customParameterAsSoundEffect = currentMove.Move.GetCustomParameterAsSoundEffect(0);
		// Each sound plays only when its clip is set. The handles are kept so OnMoveEnd can stop
		// them.
		if ((bool)customParameterAsSoundEffect.audioClip)
		{
			_spawnSoundFX = Singleton<AudioManager>.Instance.PlayCharacterSound(base._character, customParameterAsSoundEffect, null);
		}
		customParameterAsSoundEffect = currentMove.Move.GetCustomParameterAsSoundEffect(1);
		if ((bool)customParameterAsSoundEffect.audioClip)
		{
			_loopSoundFX = Singleton<AudioManager>.Instance.PlayCharacterSound(base._character, customParameterAsSoundEffect, null);
		}
	}

	public override void AfterMoveUpdate(CurrentMoveInfo currentMove)
	{
		base.AfterMoveUpdate(currentMove);
		// Mathf.Sign returns 1 for zero, so zero horizontal velocity turns the character to face
		// direction sign 1.
		if (Mathf.Sign(base._character.Movement.Velocity.x) != (float)base._character.DirectionSign)
		{
			base._character.Flip();
		}
	}

	public override void UpdateEveryFrame(CurrentMoveInfo currentMove, bool inputFrame)
	{
		if ((bool)_meteor)
		{
			_meteor.Xform.position = base._character.XFrom.position;
			// The blend factor is deltaTime times 5, about 0.083 at 60 frames per second, so the
			// meteor turns gradually rather than snapping.
			_meteorParent.rotation = Quaternion.Lerp(_meteorParent.rotation, Quaternion.LookRotation(base._character.Movement.VelocityLastFrame), Time.deltaTime * 5f);
		}
	}

	public override void OnMoveEnd(MoveInfo oldMove, MoveInfo nextMove)
	{
		if (!_meteor)
		{
			return;
		}
		if (base._character.enabled)
		{
			// Invincibility is given only while the character component is enabled.
			base._character.SetInvicibleTimed(GameplayController.GAMEPLAY_CONFIG.respawnInvincibility);
		}
		base._character.BehaviourState.InMeteor = false;
		base._character.CharacterMaterialFX.ToggleCharacterMeshes(show: true);
		// The argument is true when the character is airborne at the moment the move ends.
		_meteor.Break(!base._character.Movement.State.IsGrounded);
		if ((bool)_spawnSoundFX)
		{
			_spawnSoundFX.Deactivate();
			_spawnSoundFX = null;
		}
		if ((bool)_loopSoundFX)
		{
			_loopSoundFX.Deactivate();
			_loopSoundFX = null;
		}
		if (base._character.gameObject.activeSelf)
		{
			// The break sound comes from the move that is ending, parameter 2.
			SoundEffect customParameterAsSoundEffect = oldMove.GetCustomParameterAsSoundEffect(2);
			if ((bool)customParameterAsSoundEffect.audioClip)
			{
				Singleton<AudioManager>.Instance.PlayCharacterSound(base._character, customParameterAsSoundEffect, null);
			}
		}
	}
}
