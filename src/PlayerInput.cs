/*
 * Gathers one player's input each gameplay frame. DoUpdate samples Rewired buttons and axes into
 * _readInputs. DoInputUpdate then chooses where _currentInputs comes from: a replay being played
 * back, the multiplayer frame inputs (which local players feed with their own reads), or the local
 * reads directly. Replays that are recording store the result together with the character's
 * position. _lastInputs and _currentInputs are two buffers that swap each frame.
 */
using Rewired;
using System;
using UnityEngine;

public class PlayerInput : BaseInput
{
	/// <summary>
	/// menuInputButtons and strMenuInputButtons are parallel arrays, so index i in both refers to
	/// the same enum value.
	/// </summary>
	public static MenuInputButton[] menuInputButtons;

	public static string[] strMenuInputButtons;

	protected InputEvents[] _readInputs;

	private TouchInput touchInput;

	private const float DEFAULT_DPI = 480f;

	public static float ScreenDPI
	{
		get
		{
			// Screen.dpi reports 0 when the density is unknown. The 480 fallback keeps
			// TouchInput's swipe thresholds from dropping to zero, so that 0.75 inch still works
			// out to 360 pixels.
			return (Screen.dpi == 0f) ? DEFAULT_DPI : Screen.dpi;
		}
	}

	public TouchInput TouchInput
	{
		get
		{
			return this.touchInput;
		}
	}

	public Rewired.Player RewiredPlayer
	{
		get
		{
			return this.player.PlayerSetup.RewiredPlayer;
		}
	}

	static PlayerInput()
	{
		PlayerInput.menuInputButtons = (MenuInputButton[])Enum.GetValues(typeof(MenuInputButton));
		int num = PlayerInput.menuInputButtons.Length;
		PlayerInput.strMenuInputButtons = new string[num];
		for (int i = 0; i < num; i++)
		{
			PlayerInput.strMenuInputButtons[i] = PlayerInput.menuInputButtons[i].ToString();
		}
	}

	/// <summary>
	/// Writes one InputEvents for each InputReferences entry into the matching _readInputs slot.
	/// This relies on Initialize having sized _readInputs to the same length.
	/// </summary>
	public override void DoUpdate()
	{
		if (this.RewiredPlayer != null)
		{
			for (int i = 0; i < this.InputReferences.Length; i++)
			{
				RewiredInputReference rewiredInputReference = this.InputReferences[i];
				InputEvents inputEvents;
				// A disabled input still fills every slot, with false or 0, so readers see
				// released buttons and centred axes.
				if (this.Enabled)
				{
					if (rewiredInputReference.inputType == InputType.Button)
					{
						bool setValue = this.ReadButton(rewiredInputReference);
						inputEvents = new InputEvents(setValue);
					}
					else
					{
						float setValue2 = this.ReadAxisRaw(rewiredInputReference);
						inputEvents = new InputEvents(rewiredInputReference.inputType, setValue2);
					}
				}
				else if (rewiredInputReference.inputType == InputType.Button)
				{
					inputEvents = new InputEvents(false);
				}
				else
				{
					inputEvents = new InputEvents(rewiredInputReference.inputType, 0f);
				}
				this._readInputs[i] = inputEvents;
			}
		}
	}

	public override void DoInputUpdate(MatchReplay replay)
	{
		base.DoInputUpdate(replay);
		int num = this.InputReferences.Length;
		// The buffers swap without allocating: the old current becomes last, and the old last
		// array is reused as the new current.
		this._tmpInputs = this._lastInputs;
		this._lastInputs = this._currentInputs;
		this._currentInputs = this._tmpInputs;
		// The replay is played back only when it exists and is not recording. Recorded inputs for
		// this frame replace the current ones, then positions are checked against the recording.
		if (replay != null && !replay.IsRecording)
		{
			int num2 = (int)this.player.index;
			InputEvents[] frameInputsForPlayer = replay.GetFrameInputsForPlayer(num2, GameplayController.Instance.GameplayFrame, -1);
			if (frameInputsForPlayer != null)
			{
				this.SetCurrentInputs(frameInputsForPlayer);
			}
			this.CheckPositions(replay, num2);
		}
		else
		{
			if (Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
			{
				if (Singleton<NORDEVEXMultiplayer>.Instance.State == MultiplayerGameState.InGameplay)
				{
					if (PlayerSetup.IsLocalPlayer((int)this.player.index))
					{
						// While the game is paused, local reads are reset to 0 before they are
						// sent, so no input goes out during the pause.
						if (GameplayController.Instance.Paused)
						{
							for (int i = 0; i < this._readInputs.Length; i++)
							{
								this._readInputs[i].Update(this._readInputs[i].inputType, 0f, false);
							}
						}
						// Every 60th frame (0, 60, 120 and so on) also records every character's
						// position. For example, frame 120 carries positions and frame 121 carries
						// inputs only.
						bool flag = GameplayController.Instance.GameplayFrame % 60 == 0;
						FrameInputData reusableFrameData = GameplayController.Instance.GetReusableFrameData(flag);
						// Frame data is reused, so its arrays are allocated only the first time
						// they are null and are overwritten after that.
						if (reusableFrameData.inputs == null)
						{
							reusableFrameData.inputs = new InputEvents[this._readInputs.Length];
						}
						for (int j = 0; j < this._readInputs.Length; j++)
						{
							reusableFrameData.inputs[j] = this._readInputs[j];
						}
						if (flag)
						{
							int count = GameplayController.Instance.CharacterControllers.Count;
							if (reusableFrameData.positions == null)
							{
								reusableFrameData.positions = new Vector2[count];
							}
							for (int k = 0; k < count; k++)
							{
								reusableFrameData.positions[k] = (Vector2)GameplayController.Instance.CharacterControllers[k].Character.Movement.CurrentPosition;
							}
						}
						Singleton<NORDEVEXMultiplayer>.Instance.AddFrameInputs(GameplayController.Instance.GameplayFrame, reusableFrameData);
					}
					// Local and remote players alike take their inputs from the multiplayer frame
					// data, so local input follows the same path as remote input.
					FrameInputData currentFrameInputs = Singleton<NORDEVEXMultiplayer>.Instance.GetCurrentFrameInputs((int)this.player.index);
					this.SetCurrentInputs(currentFrameInputs.inputs);
				}
				else if (PlayerSetup.IsLocalPlayer((int)this.player.index))
				{
					this.SetCurrentInputs(this._readInputs);
				}
			}
			else
			{
				this.SetCurrentInputs(this._readInputs);
			}
			// Recording happens only in the branch that is not playing back, and only when the
			// player has a character.
			if (replay != null && replay.IsRecording && this.player.controller.Character != null)
			{
				replay.AddPlayerInputsAndPosition((int)this.player.index, this._currentInputs, (Vector2)this.player.controller.Character.Movement.CurrentPosition);
			}
		}
		this.UpdateInputUI();
	}

	/// <summary>
	/// Compares the live position with the recorded one only while the frame lies within the
	/// recorded round. On a mismatch it logs, and unless the debug ignore flag is set it shows a
	/// dialog, stops skipping and marks the replay out of sync.
	/// </summary>
	private void CheckPositions(MatchReplay replay, int playerIndex)
	{
		if (GameplayController.Instance.GameplayFrame < replay.CurrentRound.framesCount)
		{
			Vector2 framePositionForPlayer = replay.GetFramePositionForPlayer(playerIndex, GameplayController.Instance.GameplayFrame, -1);
			Vector2 vector = this.player.controller.Character.Movement.CurrentPosition;
			if (!NordevexTools.CompareCharacterPositions(framePositionForPlayer, vector))
			{
				Debug.LogError(string.Concat(new object[]
				{
					"Position mismatch at ",
					GameplayController.Instance.GameplayFrame,
					" for ",
					this.Player.index,
					". ReplayPosition(",
					framePositionForPlayer.x,
					", ",
					framePositionForPlayer.y,
					") CurrentPosition(",
					vector.x,
					", ",
					vector.y,
					")"
				}));
				if (!GameplayController.DEBUG.ignoreReplayPositionsDesync)
				{
					BaseMenuController<InGameMenuController>.Instance.ShowPositionMismatchDialog();
					GameplayController.Instance.StopSkippingReplay();
					replay.OutOfSyncError = true;
				}
			}
		}
	}

	/// <summary>
	/// Copies element by element, with the source's length driving the loop, so the source must be
	/// no longer than _currentInputs.
	/// </summary>
	public void SetCurrentInputs(InputEvents[] inputs)
	{
		for (int i = 0; i < inputs.Length; i++)
		{
			this._currentInputs[i] = inputs[i];
		}
	}

	public override void Initialize(Player p, NordevexInputCategory inputCategory)
	{
		// Runs only once, and _readInputs is sized to InputReferences to match the indexing in
		// DoUpdate.
		if (this._initialized)
		{
			return;
		}
		base.Initialize(p, inputCategory);
		this._readInputs = new InputEvents[this.InputReferences.Length];
		this.CheckTouchInput();
	}

	public void CheckTouchInput()
	{
	}

	private bool ReadButton(RewiredInputReference inputRef)
	{
		if (inputRef == null)
		{
			Debug.Log(string.Concat(new object[]
			{
				inputRef.actionID,
				" : ",
				inputRef.actionName,
				" : ",
				this.RewiredPlayer.GetButton(inputRef.actionID)
			}));
		}
		// Reports not pressed whenever the application lacks focus.
		return Singleton<MenuSelections>.Instance.ApplicationFocused && this.RewiredPlayer.GetButton(inputRef.actionID);
	}

	private float ReadAxisRaw(RewiredInputReference inputRef)
	{
		return (!Singleton<MenuSelections>.Instance.ApplicationFocused) ? 0f : this.RewiredPlayer.GetAxisRaw(inputRef.actionID);
	}

	/// <summary>
	/// Each GetButton variant returns false when the application is unfocused or there is no
	/// Rewired player, and only then asks Rewired about the action.
	/// </summary>
	public override bool GetButtonUp_Real(RewiredInputReference inputReference)
	{
		return Singleton<MenuSelections>.Instance.ApplicationFocused && this.RewiredPlayer != null && this.RewiredPlayer.GetButtonUp(inputReference.actionID);
	}

	public override bool GetButtonUp_Real(string actionName)
	{
		return Singleton<MenuSelections>.Instance.ApplicationFocused && this.RewiredPlayer != null && this.RewiredPlayer.GetButtonUp(actionName);
	}

	public override bool GetButtonPressed_Real(RewiredInputReference inputReference)
	{
		return Singleton<MenuSelections>.Instance.ApplicationFocused && this.RewiredPlayer != null && this.RewiredPlayer.GetButtonDown(inputReference.actionID);
	}

	public override bool GetButtonPressed_Real(string actionName)
	{
		return Singleton<MenuSelections>.Instance.ApplicationFocused && this.RewiredPlayer != null && this.RewiredPlayer.GetButtonDown(actionName);
	}

	public override bool GetButton_Real(RewiredInputReference inputReference)
	{
		return Singleton<MenuSelections>.Instance.ApplicationFocused && this.RewiredPlayer != null && this.RewiredPlayer.GetButton(inputReference.actionID);
	}

	public override bool GetButton_Real(string actionName)
	{
		return Singleton<MenuSelections>.Instance.ApplicationFocused && this.RewiredPlayer != null && this.RewiredPlayer.GetButton(actionName);
	}

	public override bool CheckSwipe(TouchInput.Direction direction)
	{
		return Singleton<MenuSelections>.Instance.ApplicationFocused && this.touchInput != null && this.touchInput.GetSwipe(TouchInput.Direction.Down);
	}

	public override void VibrateController(float direction, float magnitude, float time)
	{
		// Vibrates only for a local Player with vibration enabled, and only the first
		// joystick.
		if (this.RewiredPlayer != null && this.player.PlayerSetup.ControlledBy == CharacterControllerType.Player && this.player.PlayerSetup.GameSettings.ControlSettings.vibrateControllers && this.RewiredPlayer.controllers.joystickCount > 0)
		{
			Joystick joystick = this.RewiredPlayer.controllers.Joysticks[0];
			if (joystick.supportsVibration)
			{
				// A joystick with one motor always uses motor 0. With more motors, a direction
				// within 0.2 of zero drives motors 0 and 1, a positive direction drives motor 0
				// and a negative one drives motor 1. For example, 0.1 drives both, 0.5 drives
				// motor 0 and -0.5 drives motor 1.
				if (joystick.vibrationMotorCount == 1)
				{
					joystick.SetVibration(0, magnitude, time);
				}
				else if (Mathf.Abs(direction) < 0.2f)
				{
					joystick.SetVibration(0, magnitude, time);
					joystick.SetVibration(1, magnitude, time);
				}
				else if (direction > 0f)
				{
					joystick.SetVibration(0, magnitude, time);
				}
				else
				{
					joystick.SetVibration(1, magnitude, time);
				}
			}
		}
	}
}
