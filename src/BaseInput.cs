/*
 * Keeps two per-action snapshots of player input, one for the current frame and one for the last,
 * and answers held, press, release and axis queries by comparing them. Initialize fetches the
 * action references for an input category from RewiredInputManager, picks out the two movement
 * axes and the four C-stick buttons, sizes both snapshot arrays to match, and maps each Rewired
 * action ID to its array index. Every query goes through that map. Back, Forward, Up and Down are
 * read from the sign of an axis, while other buttons resolve to a reference and read its button
 * flag. The update, vibration, swipe and `_Real` members do nothing or return false here, and
 * UpdateInputUI shows or hides the player's on-screen input display.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Rewired;
using System;
using UnityEngine.SceneManagement;
public class BaseInput : MonoBehaviour
{

    /// <summary>
    /// Maps a Rewired action ID to its position in InputReferences, which is also its slot in both
    /// snapshot arrays. Looking up an ID outside the initialized category throws
    /// KeyNotFoundException.
    /// </summary>
    protected Dictionary<int, int> inputMapping;

    protected bool _initialized = false;

    protected Player player;

    /// <summary>
    /// Both snapshots run parallel to InputReferences and have the same length. Edge queries
    /// compare `_currentInputs` against `_lastInputs` at the same index.
    /// </summary>
    protected InputEvents[] _lastInputs;
    protected InputEvents[] _currentInputs;
    protected InputEvents[] _tmpInputs;

    protected int inputsCount;

    #region Input Mapping
    public RewiredInputReference VerticalAxis { get; protected set; }
    public RewiredInputReference HorizontalAxis { get; protected set; }

    public RewiredInputReference CstickForward { get; protected set; }
    public RewiredInputReference CstickBack { get; protected set; }
    public RewiredInputReference CstickUp { get; protected set; }
    public RewiredInputReference CstickDown { get; protected set; }

    /// <summary>
    /// The order of this array fixes the index of each action in the snapshots and in
    /// GetEmptyFrameInputs.
    /// </summary>
    public RewiredInputReference[] InputReferences { get; protected set; }
    #endregion

    public Player Player
    {
        get { return player; }
    }

    public InputEvents[] LastInputs { get { return _lastInputs; } }
    public InputEvents[] CurrentInputs { get { return _currentInputs; } }

    public bool Enabled { get; set; }

    /// <summary>
    /// Runs once only. Later calls do nothing, even if they pass a different player or category.
    /// The mapping is built after the arrays exist, and Enabled turns true only once setup is
    /// complete.
    /// </summary>
    public virtual void Initialize(Player p, NordevexInputCategory inputCategory)
    {
        if (_initialized == false)
        {
            //WE JUST PUT HERE THE INPUT TYPES
            this.InputReferences = RewiredInputManager.Instance.GetInputReferences(inputCategory);

            for (int i = 0; i < this.InputReferences.Length; i++)
            {
                var inputRef = this.InputReferences[i];

                // Axis types are checked before the category test, so an axis reference never
                // takes the C-stick path. If several references share an axis type, the last one
                // wins.
                if (inputRef.inputType == InputType.VerticalAxis)
                    this.VerticalAxis = inputRef;
                else if (inputRef.inputType == InputType.HorizontalAxis)
                    this.HorizontalAxis = inputRef;
                else if (inputRef.actionCategoryId == 1)
                {
                    // Enum.Parse throws ArgumentException when the name is not an InputButton
                    // member, so every category-1 action name must match one.
                    object inpButton = Enum.Parse(typeof(InputButton), inputRef.actionName);
                    if (inpButton != null)
                    {
                        if ((InputButton)inpButton == InputButton.CstickBack)
                            this.CstickBack = inputRef;
                        else if ((InputButton)inpButton == InputButton.CstickForward)
                            this.CstickForward = inputRef;
                        else if ((InputButton)inpButton == InputButton.CstickUp)
                            this.CstickUp = inputRef;
                        else if ((InputButton)inpButton == InputButton.CstickDown)
                            this.CstickDown = inputRef;
                    }
                }
            }
            // Both snapshots get one slot per reference, matching the indices that
            // PopulateInputMapping stores.
            inputsCount = this.InputReferences.Length;

            _lastInputs = new InputEvents[inputsCount];
            _currentInputs = new InputEvents[inputsCount];

            this.player = p;
            _initialized = true;

            PopulateInputMapping();

            Enabled = true;
        }
    }

    private void PopulateInputMapping()
    {
        inputMapping = new Dictionary<int, int>();

        for (int i = 0; i < InputReferences.Length; i++)
        {
            // Dictionary.Add throws on a repeated key, so each action ID may appear only once in
            // the category.
            inputMapping.Add(InputReferences[i].actionID, i);
        }
    }

    /// <summary>
    /// A direction counts as held when its axis has the matching sign, with no dead zone applied.
    /// For example, an axis of -0.3 reads as Back and not Forward, and 0 reads as neither. Other
    /// buttons go to the reference overload. If no reference matches, that overload gets null and
    /// throws when it reads actionID.
    /// </summary>
    public virtual bool GetButton(InputButton inputButton)
    {
        switch (inputButton)
        {
            case InputButton.Back:
                {
                    int index = inputMapping[this.HorizontalAxis.actionID];
                    return _currentInputs[index].axis < 0f;
                }
            case InputButton.Forward:
                {
                    int index = inputMapping[this.HorizontalAxis.actionID];
                    return _currentInputs[index].axis > 0f;
                }
            case InputButton.Up:
                {
                    int index = inputMapping[this.VerticalAxis.actionID];
                    return _currentInputs[index].axis > 0f;
                }
            case InputButton.Down:
                {
                    int index = inputMapping[this.VerticalAxis.actionID];
                    return _currentInputs[index].axis < 0f;
                }
            default:
                return GetButton(GetInputReferenceByButton(inputButton));
        }
    }
    /// <summary>
    /// A direction counts as released when it had the matching sign last frame but not this one.
    /// Last -1 and now 0 gives Back released, and last -1 and now 1 also does.
    /// </summary>
    public bool GetButtonUp(InputButton inputButton)
    {
        switch (inputButton)
        {
            case InputButton.Back:
                {
                    int index = inputMapping[this.HorizontalAxis.actionID];
                    return !(_currentInputs[index].axis < 0f) && _lastInputs[index].axis < 0f;
                }
            case InputButton.Forward:
                {
                    int index = inputMapping[this.HorizontalAxis.actionID];
                    return !(_currentInputs[index].axis > 0f) && _lastInputs[index].axis > 0f;
                }
            case InputButton.Up:
                {
                    int index = inputMapping[this.VerticalAxis.actionID];
                    return !(_currentInputs[index].axis > 0f) && _lastInputs[index].axis > 0f;
                }
            case InputButton.Down:
                {
                    int index = inputMapping[this.VerticalAxis.actionID];
                    return !(_currentInputs[index].axis < 0f) && _lastInputs[index].axis < 0f;
                }
            default:
                return GetButtonUp(GetInputReferenceByButton(inputButton));
        }
    }
    /// <summary>
    /// For directions, a press needs the axis to take the matching sign this frame without having it
    /// last frame. Last 1 or 0 and now -1 gives Back pressed. Last -1 and now -1 does not.
    /// </summary>
    public bool GetButtonPressed(InputButton inputButton)
    {
        switch (inputButton)
        {
            case InputButton.Back:
                {
                    int index = inputMapping[this.HorizontalAxis.actionID];
                    return _currentInputs[index].axis < 0f && !(_lastInputs[index].axis < 0f);
                }
            case InputButton.Forward:
                {
                    int index = inputMapping[this.HorizontalAxis.actionID];
                    return _currentInputs[index].axis > 0f && !(_lastInputs[index].axis > 0f);
                }
            case InputButton.Up:
                {
                    int index = inputMapping[this.VerticalAxis.actionID];
                    return _currentInputs[index].axis > 0f && !(_lastInputs[index].axis > 0f);
                }
            case InputButton.Down:
                {
                    int index = inputMapping[this.VerticalAxis.actionID];
                    return _currentInputs[index].axis < 0f && !(_lastInputs[index].axis < 0f);
                }
            default:
                return GetButtonPressed(GetInputReferenceByButton(inputButton));
        }
    }
    /// <summary>
    /// Same sign tests as GetButton, but read from the last-frame snapshot.
    /// </summary>
    private bool GetButtonLastFrame(InputButton inputButton)
    {
        switch (inputButton)
        {
            case InputButton.Back:
                {
                    int index = inputMapping[this.HorizontalAxis.actionID];
                    return _lastInputs[index].axis < 0f;
                }
            case InputButton.Forward:
                {
                    int index = inputMapping[this.HorizontalAxis.actionID];
                    return _lastInputs[index].axis > 0f;
                }
            case InputButton.Up:
                {
                    int index = inputMapping[this.VerticalAxis.actionID];
                    return _lastInputs[index].axis > 0f;
                }
            case InputButton.Down:
                {
                    int index = inputMapping[this.VerticalAxis.actionID];
                    return _lastInputs[index].axis < 0f;
                }
            default:
                return GetButtonLastFrame(GetInputReferenceByButton(inputButton));
        }
    }


    /// <summary>
    /// Throws if the reference's action ID was not part of the initialized category.
    /// </summary>
    public int GetReferencesIndex(RewiredInputReference reference)
    {
        return inputMapping[reference.actionID];
    }

    /// <summary>
    /// These `_Real` overloads always return false at this level.
    /// </summary>
    public virtual bool GetButtonUp_Real(RewiredInputReference inputReference)
    {
        return false;
    }
    public virtual bool GetButtonUp_Real(string actionName)
    {
        return false;
    }

    public virtual bool GetButtonPressed_Real(RewiredInputReference inputReference)
    {
        return false;
    }
    public virtual bool GetButtonPressed_Real(string actionName)
    {
        return false;
    }

    public virtual bool GetButton_Real(string actionName)
    {
        return false;
    }
    public virtual bool GetButton_Real(RewiredInputReference inputReference)
    {
        return false;
    }

    /// <summary>
    /// Only inputs that read touches see swipes.
    /// </summary>
    public virtual bool CheckSwipe(TouchInput.Direction direction)
    {
        return false;
    }



    /// <summary>
    /// Reads the current value and then zeroes it if it falls inside the dead zone. For a Button
    /// reference, the no-dead-zone read logs an error and returns 0, and that 0 passes through
    /// unchanged.
    /// </summary>
    public virtual float GetAxisRaw(RewiredInputReference inputReference)
    {
        return CheckDeadZone(inputReference.inputType, GetAxisRawNoDeadZone(inputReference));
    }

    /// <summary>
    /// The dead zone is applied to each frame before subtracting. With a horizontal threshold of
    /// 0.2, last 0.1 and now 0.5 give 0.5 - 0 = 0.5, not 0.4.
    /// </summary>
    public virtual float GetAxisRawDelta(RewiredInputReference inputReference)
    {
        if (inputReference.inputType == InputType.Button)
        {
            Debug.LogError("NOT AXIS");
            return 0;
        }
        int index = inputMapping[inputReference.actionID];
        float currentAxis = CheckDeadZone(inputReference.inputType, _currentInputs[index].axis);
        float lastAxis = CheckDeadZone(inputReference.inputType, _lastInputs[index].axis);

        return currentAxis - lastAxis;
    }

    /// <summary>
    /// Applies the dead zone to the previous frame's value. Button references log an error and give
    /// 0.
    /// </summary>
    public virtual float GetAxisRawLastFrame(RewiredInputReference inputReference)
    {
        if (inputReference.inputType == InputType.Button)
        {
            Debug.LogError("NOT AXIS");
            return 0;
        }
        int index = inputMapping[inputReference.actionID];
        return CheckDeadZone(inputReference.inputType, _lastInputs[index].axis);
    }
    /// <summary>
    /// Returns the stored current value untouched, which is the same value the directional button
    /// checks compare against zero.
    /// </summary>
    public virtual float GetAxisRawNoDeadZone(RewiredInputReference inputReference)
    {
        if (inputReference.inputType == InputType.Button)
        {
            Debug.LogError("NOT AXIS");
            return 0;
        }
        int index = inputMapping[inputReference.actionID];
        return _currentInputs[index].axis;
    }
    /// <summary>
    /// Raw change between the two frames, with no dead zone applied. Last 0.1 and now 0.5 give 0.4.
    /// </summary>
    public virtual float GetAxisRawDeltaNoDeadZone(RewiredInputReference inputReference)
    {
        if (inputReference.inputType == InputType.Button)
        {
            Debug.LogError("NOT AXIS");
            return 0;
        }
        int index = inputMapping[inputReference.actionID];
        float currentAxis = _currentInputs[index].axis;
        float lastAxis = _lastInputs[index].axis;

        return currentAxis - lastAxis;
    }

    /// <summary>
    /// Values whose magnitude is strictly below the axis's threshold become 0, while a value
    /// exactly at the threshold passes. Types other than the two movement axes, and a value of
    /// exactly 0, return unchanged without reading the config.
    /// </summary>
    public float CheckDeadZone(InputType inputType, float value)
    {
        if (value != 0f)
        {
            switch (inputType)
            {
                case InputType.HorizontalAxis:
                    if (Mathf.Abs(value) < GameplayController.GAMEPLAY_CONFIG.inputOptions.horizontalMovementThreshold)
                    {
                        return 0f;
                    }
                    return value;
                case InputType.VerticalAxis:
                    if (Mathf.Abs(value) < GameplayController.GAMEPLAY_CONFIG.inputOptions.verticalMovementThreshold)
                    {
                        return 0f;
                    }
                    return value;
                default:
                    return value;
            }
        }
        else
        {
            return value;
        }
    }

    /// <summary>
    /// Linear search that returns the first reference whose engineRelatedButton equals the enum's
    /// integer value, or null when none matches.
    /// </summary>
    public RewiredInputReference GetInputReferenceByButton(InputButton button)
    {
        for (int i = 0, l = InputReferences.Length; i < l; i++)
        {
            if (InputReferences[i].engineRelatedButton == (int)button)
            {
                return InputReferences[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Compares against the same engineRelatedButton field as GetInputReferenceByButton. An
    /// InputButton and a MenuInputButton with equal integer values therefore find the same
    /// reference.
    /// </summary>
    public RewiredInputReference GetInputReferenceByMenuButton(MenuInputButton button)
    {
        for (int i = 0, l = InputReferences.Length; i < l; i++)
        {
            if (InputReferences[i].engineRelatedButton == (int)button)
            {
                return InputReferences[i];
            }
        }
        return null;
    }

    /// <summary>
    /// True only on the frame the button changes from held to not held. Last true and now false
    /// gives true, and every other combination gives false.
    /// </summary>
    public virtual bool GetButtonUp(RewiredInputReference inputReference)
    {
        int index = inputMapping[inputReference.actionID];
        return !_currentInputs[index].button && _lastInputs[index].button;
    }

    public virtual bool GetButton(RewiredInputReference inputReference)
    {
        int index = inputMapping[inputReference.actionID];
        return _currentInputs[index].button;
    }
    
    public virtual bool GetButtonLastFrame(RewiredInputReference inputReference)
    {
        int index = inputMapping[inputReference.actionID];
        return _lastInputs[index].button;
    }

    /// <summary>
    /// True only on the first frame the button is held. Last false and now true gives true.
    /// </summary>
    public virtual bool GetButtonPressed(RewiredInputReference inputReference)
    {
        int index = inputMapping[inputReference.actionID];
        return _currentInputs[index].button && !_lastInputs[index].button;
    }

    /// <summary>
    /// Does nothing at this level.
    /// </summary>
    public virtual void VibrateController(float direction, float magnitude, float time)
    {
    }

    /// <summary>
    /// Does nothing here, and nothing in the base copies `_currentInputs` into `_lastInputs`.
    /// </summary>
    public virtual void DoUpdate()
    {
            
    }

    public virtual void DoInputUpdate(MatchReplay replay)
    {

    }

    /// <summary>
    /// Builds a new array in the same order as InputReferences. Only inputType is filled in, and
    /// the other fields keep their defaults.
    /// </summary>
    public InputEvents[] GetEmptyFrameInputs()
    {
        int l = InputReferences.Length;
        InputEvents[] events = new InputEvents[l];
        for (int i = 0; i < l; i++)
        {
            events[i].inputType = InputReferences[i].inputType;
        }
        return events;
    }

    /// <summary>
    /// Skips everything when there is no UIManager or gameplay UI, or when the player's index is
    /// past the end of the player-info array.
    /// </summary>
    protected void UpdateInputUI()
    {
        if (UIManager.Instance && UIManager.Instance.uiGameplayManager)
        {
            if((int)player.index < UIManager.Instance.uiGameplayManager.uiGameplayPlayerInfos.Length)
            {
                int index = (int) player.index;
                GameplayInputUI gameplayInputUI = UIManager.Instance.uiGameplayManager.uiGameplayPlayerInfos[index].gameplayInputUI;
                if(gameplayInputUI)
                {
                    {
                        // The setting defaults to 0 when no settings are loaded, which leaves the
                        // display off unless debug input display is on.
                        int displayInput = 0;
                        if (GameSettings.CurrentSettings != null)
                        {
                            displayInput = GameSettings.CurrentSettings.GameplaySettings.displayInput;
                        }

                        bool displayTrainingInput = false;
                        // Setting values: 1 shows the display in practice, 2 in replays, and 3 in
                        // both.
                        bool showInTrainingMode = displayInput == 1 || displayInput == 3;
                        bool showInReplays = displayInput == 2 || displayInput == 3;
                        // Debug display wins over everything else. Replay playback, meaning a
                        // replay exists and is not recording, is checked before practice mode, so
                        // a practice-mode playback follows the replay setting.
                        if (GameplayController.DEBUG.showInput)
                        {
                            displayTrainingInput = true;
                        }
                        else if (GameplayController.Instance.MatchReplay != null && !GameplayController.Instance.MatchReplay.IsRecording)
                        {
                            displayTrainingInput = showInReplays;
                        }
                        else if(MenuSelections.Instance.GameMode == GameMode.Practice)
                        {
                            displayTrainingInput = showInTrainingMode;
                        }
                        

                        // SetActive is called only when the wanted state differs from the current
                        // one.
                        if (gameplayInputUI.gameObject.activeInHierarchy != displayTrainingInput)
                        {
                            gameplayInputUI.gameObject.SetActive(displayTrainingInput);
                        }

                        if (displayTrainingInput)
                        {
                            // The current-frame snapshot is passed together with its parallel
                            // references so the display can pair values with actions.
                            gameplayInputUI.UpdateInput(_currentInputs, InputReferences, player.PlayerSetup.IsUsingJoystick());
                       }
                    }
                }
            }
        }
    }
}
