/*
 * Holds one character's list of attack and system moves, decides which of them the current button
 * presses can start, and runs the basic-move state machine for idle, locomotion, sprinting,
 * turning, jumping, landing, hurt, falling, bouncing and standing up. Initialize sets Character
 * and builds the move array that the input tests read, so it has to run first; SetCustomMoveSet
 * and ResetMoveSet swap that array and rebuild the name-to-custom-logic map. Input testing flows
 * from GetMove through TestMovesExecution and TestMove to TestMoveExecution. Along the way it
 * checks frame-link windows, stances, custom entry conditions and rage, and appends StoredMove
 * entries to the caller's list. Basic moves change through PlayBasicMove, which first calls
 * KillCurrentBasicMove; that clears CurrentBasicMove and runs the matching End handler, and
 * several handlers start the next basic move, so the Start, Update and End methods chain through
 * shared BehaviourState flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Rewired;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Serves the character passed to Initialize; the virtual Start, Update and LoopEnd methods and the
/// protected members let a subclass replace idle, locomotion, turn, jump and landing behaviour
/// while keeping the shared input testing.
/// </summary>
public class MovesHelper
{
    public int totalAirMoves;

    /// <summary>
    /// Active move set, tested by TestMovesExecution in array order; SetCustomMoveSet replaces it
    /// and ResetMoveSet points it back at _originalMoves.
    /// </summary>
    private MoveInfo[] _moves;
    /// <summary>
    /// The null-free array that Initialize built, kept so ResetMoveSet can return to it after a
    /// custom move set.
    /// </summary>
    private MoveInfo[] _originalMoves;
    protected BasicMoves _basicMoves;
    /// <summary>
    /// Custom logic keyed by moveName, rebuilt from scratch by SetupCustomMoves whenever _moves
    /// changes. Dictionary.Add throws on a repeated key, so two moves with custom logic in one set
    /// must not share a name.
    /// </summary>
    private Dictionary<string, ICustomMoveLogic> _customMovesLogic;

    private CustomMoveInfoHolder _edgeGrabMoveInfo;
    /// <summary>
    /// Force applied when a bounce ends; null means the bounce chain stops. Written by Bounce_Start
    /// and SetBounceReflectionOnFaceDownKnockback, read by HurtFaceDown_End, and consumed and
    /// cleared by Bounce_End.
    /// </summary>
    private Vector3? _bounceReflection;
    /// <summary>
    /// Set to 1.2 by Bounce_Start and handed back as the clip speed of the follow-up bounce that
    /// Bounce_End starts.
    /// </summary>
    private float animationSpeed;
    protected BrawlerCharacter opponent;
    /// <summary>
    /// Scratch list reused by ValidateMoveExecution so collecting linkable moves does not allocate
    /// on each call; 50 is only the initial capacity and the list grows past it.
    /// </summary>
    private readonly List<MoveInfo> tmpLinkableMoves = new List<MoveInfo>(50);

    public MovesHelper() {}

    protected BrawlerCharacter Character { get; set; }

    public BasicMoves BasicMoves
    {
        get { return _basicMoves; }
    }

    public MoveInfo[] Moves
    {
        get { return _moves; }
    }


    public BasicMoveInfo LastBasicMove { get; set; }


    /// <summary>
    /// Squared length of the stored reflection, 0 when none is set; a reflection of (3, 4, 0) gives
    /// 25, not 5, so thresholds compared with it must be squared too.
    /// </summary>
    public float BounceReflectionMagnitude
    {
        get { return _bounceReflection.HasValue ? _bounceReflection.Value.sqrMagnitude : 0; }
    }

    /// <summary>
    /// True while either fall-down basic move is the character's current basic move.
    /// </summary>
    public bool HurtFalling
    {
        get 
        {
            return BasicMoves.bm_fallDownFront == Character.CurrentBasicMove || BasicMoves.bm_fallDownBack == Character.CurrentBasicMove;
        }
    }

    #region setup

    /// <summary>
    /// Builds _moves as the compulsory moves followed by the move set's attack moves, drops null
    /// slots, then resolves custom logic. Character is assigned first because SetupCustomMoves
    /// passes it to each logic object. Compulsory moves sit ahead of attack moves in the array, so
    /// they are tested and stored first.
    /// </summary>
    public virtual void Initialize(BrawlerCharacter character)
    {
        Character = character;
        // The capacity covers the attack moves plus room for the fixed compulsory slots and victim
        // moves; the list grows if more are added.
        var newMoves = new List<MoveInfo>(character.CharacterInfo.moveSet.attackMoves.Length + 30);
        AddCompulsoryMoves(character, newMoves);
        newMoves.AddRange(character.CharacterInfo.moveSet.attackMoves);
        // Move-set slots left empty arrive as null here and are removed, so later loops over
        // _moves can read move fields without null checks.
        _moves = newMoves.Where(x => x != null).ToArray();
        // This is the same array reference, not a copy. Nothing in this class writes into it, so
        // ResetMoveSet gets the initial set back.
        _originalMoves = _moves;
        SetupCustomMoves();
        _basicMoves = character.CharacterInfo.moveSet.basicMoves;
    }

    /// <summary>
    /// Appends the 26 single-move slots of the move set and then every victim move, in a fixed
    /// order; null slots are allowed because Initialize filters them out afterwards.
    /// </summary>
    private static void AddCompulsoryMoves(BrawlerCharacter character, List<MoveInfo> moves)
    {
        moves.Add(character.CharacterInfo.moveSet.enterRageAir);
        moves.Add(character.CharacterInfo.moveSet.enterRageGround);
        moves.Add(character.CharacterInfo.moveSet.comboBreakerAir);
        moves.Add(character.CharacterInfo.moveSet.comboBreakerGround);
        moves.Add(character.CharacterInfo.moveSet.evadeAir);
        moves.Add(character.CharacterInfo.moveSet.evadeGround);
        moves.Add(character.CharacterInfo.moveSet.dashAirF);
        moves.Add(character.CharacterInfo.moveSet.dashAirB);
        moves.Add(character.CharacterInfo.moveSet.dashAirD);
        moves.Add(character.CharacterInfo.moveSet.dashAirU);
        moves.Add(character.CharacterInfo.moveSet.dashGroundB);
        moves.Add(character.CharacterInfo.moveSet.dashGroundF);

        moves.Add(character.CharacterInfo.moveSet.dashWaveB);
        moves.Add(character.CharacterInfo.moveSet.dashWaveF);
        moves.Add(character.CharacterInfo.moveSet.dashWaveLand);

        moves.Add(character.CharacterInfo.moveSet.ledgeGrab);
        moves.Add(character.CharacterInfo.moveSet.ledgeGrabAttack);
        moves.Add(character.CharacterInfo.moveSet.ledgeGrabJump);
        moves.Add(character.CharacterInfo.moveSet.ledgeGrabFall);
        moves.Add(character.CharacterInfo.moveSet.ledgeGrabTaken);
        moves.Add(character.CharacterInfo.moveSet.ledgeGrabDash);

        moves.Add(character.CharacterInfo.moveSet.techGroundDashF);
        moves.Add(character.CharacterInfo.moveSet.techGroundDashB);
        moves.Add(character.CharacterInfo.moveSet.techGround);

        moves.Add(character.CharacterInfo.moveSet.spawnMeteor);
        moves.Add(character.CharacterInfo.moveSet.fallOnBackAirMove);

        moves.AddRange(character.CharacterInfo.moveSet.victimMoves);
    }
    
    /// <summary>
    /// Swaps in a different move set without touching _originalMoves and rebuilds custom logic for
    /// it. Unlike Initialize, no null filtering happens here. SetupCustomMoves reads every entry's
    /// customMoveType, so the array must hold no null.
    /// </summary>
    public void SetCustomMoveSet(MoveInfo[] newMoveSet)
    {
        _moves = newMoveSet;
        SetupCustomMoves();
    }

    /// <summary>
    /// Creates a fresh dictionary and resolves custom logic for every move in _moves, so logic
    /// objects built for a previous move set are no longer reachable from here.
    /// </summary>
    private void SetupCustomMoves()
    {
        _customMovesLogic = new Dictionary<string, ICustomMoveLogic>();

        // Type names are looked up only in the assembly that defines ICustomMoveLogic.
        // customMoveType must therefore name a type in that assembly, with its namespace, because
        // Assembly.GetType expects a full type name.
        var executingAssembly = Assembly.GetAssembly(typeof (ICustomMoveLogic));
        for (var i = 0; i < _moves.Length; i++)
        {
            var move = _moves[i];
            GetCustomMoveComponent(Character, executingAssembly, move, i);
        }
    }
    /// <summary>
    /// Returns to the move set built by Initialize and rebuilds its custom logic. Plain-class logic
    /// gets new instances, and component-based logic is fetched and initialized again.
    /// </summary>
    public void ResetMoveSet()
    {
        _moves = _originalMoves;
        SetupCustomMoves();
    }

    /// <summary>
    /// Registers custom logic for one move when its customMoveType resolves to a type.
    /// MonoBehaviour types must already be attached to the character and are fetched with
    /// GetComponent; other types are created with Activator, which needs a public parameterless
    /// constructor. An unknown type name is skipped without a message, while a missing component
    /// logs an error and is skipped. In both cases GetCustomMoveLogic later returns null for that
    /// move. Each registered object is initialized with Character.
    /// </summary>
    private void GetCustomMoveComponent(BrawlerCharacter character, Assembly ass, MoveInfo move, int i)
    {
        if (!string.IsNullOrEmpty(move.customMoveType))
        {
            var temp = ass.GetType(move.customMoveType);
            if (temp != null)
            {
                if (temp.IsSubclassOf(typeof (MonoBehaviour)))
                {
                    // The component must derive from CustomMoveLogic or this cast throws; a null
                    // result passes the cast and is caught by the check below.
                    var customMove = (CustomMoveLogic) character.GetComponent(temp);
                    // Unity's object truth test, false for a missing or destroyed component.
                    if (!customMove)
                    {
                        Debug.LogError(
                            move.moveName + " is using custom logic " + move.customMoveType +
                            " but script not found on " + character, character);
                        return;
                    }
                    else
                    {
                        _customMovesLogic.Add(move.moveName, customMove);
                    }
                }
                else
                {
                    // The created type must implement ICustomMoveLogic or the cast throws
                    // InvalidCastException.
                    _customMovesLogic.Add(move.moveName, (ICustomMoveLogic) Activator.CreateInstance(temp));
                }
                _customMovesLogic[move.moveName].Initialize(Character);
            }
        }
    }

    //END SETUP

    public ICustomMoveLogic GetCustomMoveLogic(MoveInfo move)
    {
        // Looks up by moveName, so the move passed in must not be null; a null result means the
        // move has no custom logic.
        ICustomMoveLogic customMoveLogic;
        if (_customMovesLogic.TryGetValue(move.moveName, out customMoveLogic)) return customMoveLogic;
        return null;
    }

    #endregion

    #region move control

    /// <summary>
    /// Queues follow-up moves that need no button press. For each currently cancelable frame link
    /// of the current move, every linkable move qualifies when the link ignores inputs, and
    /// otherwise only moves defined with no inputs qualify. Each qualifying move whose custom entry
    /// condition passes, when it has one, is turned into a StoredMove and cached with the
    /// controller's direction signs. frameLinksCancelable is read at the same index as frameLinks,
    /// so it must be at least as long.
    /// </summary>
    public void CacheNonInputMoves(CurrentMoveInfo currentMove)
    {
        for (int i = 0; i < currentMove.Move.frameLinks.Length; i++)
        {
            FrameLink localFl = currentMove.Move.frameLinks[i];
                
            if (localFl.linkableMoves.Length == 0) continue;
            if (currentMove.frameLinksCancelable[i])
                for (int j = 0; j < localFl.linkableMoves.Length; j++)
                {
                    if (localFl.linkableMoves[j].inputs.Length == 0 || localFl.ignoreInputs)
                    {
                        MoveInfo nextMove = localFl.linkableMoves[j];
                        ICustomMoveLogic customMoveLogic = GetCustomMoveLogic(nextMove);

                        var customConditionCheck = true;
                        if (customMoveLogic != null)
                            customConditionCheck = customMoveLogic.CustomEntryCondition(nextMove);

                        if (customConditionCheck)
                        {
                            // Buffer length in input frames: the link's own buffer when buffering
                            // is allowed, otherwise a single frame. With customInputBuffer 3 and
                            // an input step of 1/60 s the move waits 3 frames, or 0.05 s. With
                            // buffering on and a buffer of 0, both values are 0.
                            int fb = 0;
                            if (localFl.allowBuffer)
                            {
                                fb = localFl.customInputBuffer;
                            }
                            else
                            {
                                fb = 1;
                            }
                            float fbTime = fb * GameplayController.InputDeltaTime;
                            // Links marked ignoreInputs are stored as auto-executing and the rest
                            // as ordinary frame-link moves; the trailing arguments take the same
                            // positions as the orientation flags and input index passed in
                            // TestMoveExecution.
                            StoredMove storedMove = Character.GetStoredMove(nextMove, fb, fbTime,
                                localFl.nextMoveStartupFrame,
                                localFl.linkType,
                                localFl.ignoreInputs
                                    ? StoredMove.StoredMoveType.FrameLinkAutoExecution
                                    : StoredMove.StoredMoveType.FrameLink, false, true, 0);
                            Character.CacheMove(storedMove, Character.Controller.GetHorizontalDirectionSign(storedMove),
                                Character.Controller.GetVerticalDirectionSign(storedMove));
                        }
                    }
                }
        }
    }

    /// <summary>
    /// Entry point for one frame's button state. It does nothing when no button is reported;
    /// otherwise it appends every executable move to storedMoves without clearing the list, so
    /// clearing is up to the caller.
    /// </summary>
    public void GetMove(List<RewiredInputReference> buttonPress, CurrentMoveInfo currentMove,
        ButtonInputType bInputType, List<StoredMove> storedMoves)
    {
        if (buttonPress.Count > 0)
        {
            TestMovesExecution(currentMove, buttonPress, bInputType, Character.Controller.Opponent, storedMoves);
        }
    }

    /// <summary>
    /// Maps an animation frame to a normalized time: frame 15 of 30 gives 0.5, and with a negative
    /// animationSpeed the same frame gives 1.5. Returns 0 when there is no current move.
    /// </summary>
    public float GetAnimationNormalizedTime(int animFrame, CurrentMoveInfo currentMove)
    {
        if(currentMove.Move == null) return 0;
        if (currentMove.Move.animationSpeed < 0)
            return (float) animFrame/(currentMove.totalFrames) + 1;
            
        return (float) animFrame/(currentMove.totalFrames);
    }

    /// <summary>
    /// Tests every move of _moves against the pressed buttons and keeps all that pass, in array
    /// order. Rage feedback fires only when at least one special move failed for lack of rage and
    /// storedMoves is still empty afterwards. Because the list belongs to the caller, entries
    /// already in it before this call also suppress the feedback.
    /// </summary>
    private void TestMovesExecution(CurrentMoveInfo currentMove, List<RewiredInputReference> buttonPress,
        ButtonInputType bInpuType, BrawlerCharacter opponent, List<StoredMove> storedMoves)
    {
        var notEnoughRageMoveFound = false;
        for (var index = 0; index < _moves.Length; index++)
        {
            StoredMove storedMove = TestMove(currentMove, buttonPress, bInpuType, opponent, _moves[index], ref notEnoughRageMoveFound);
            if(storedMove != null) storedMoves.Add(storedMove);
        }
        if (notEnoughRageMoveFound && storedMoves.Count == 0)
        {
            Character.CharacterMaterialFX.BlinkInputLocked(2);
            Character.SignalRageMeterProblem();
        }
    }

    /// <summary>
    /// Runs one move through the checks in order: non-null and a real link, then input and stance
    /// matching in TestMoveExecution, then the move's custom entry condition, then rage. A rage
    /// rejection raises the flag only when rage is enabled for special moves, the move is a special
    /// attack and the controller's rage is below its cost. Every other failure returns null without
    /// a signal.
    /// </summary>
    private StoredMove TestMove(CurrentMoveInfo currentMove, List<RewiredInputReference> buttonPress,
        ButtonInputType bInpuType, BrawlerCharacter opponent, MoveInfo nextMove, ref bool notEnoughRageMoveFound)
    {
        if (nextMove && IsMoveRealLink(currentMove.Move, nextMove))
        {
            StoredMove storedMove = TestMoveExecution(nextMove, currentMove, buttonPress, bInpuType, opponent);
            if (storedMove != null)
            {
                ICustomMoveLogic customMoveLogic = GetCustomMoveLogic(storedMove.move);

                var customConditionCheck = true;
                if (customMoveLogic != null)
                    customConditionCheck = customMoveLogic.CustomEntryCondition(storedMove.move);

                if (customConditionCheck)
                {
                    if (EnoughRageForMove(storedMove.move))
                    {
                        return storedMove;
                    }
                    else if (GameplayController.GAMEPLAY_CONFIG.rageOptions.specialMovesUseRage)
                    {
                        if (storedMove.move.specialAttack)
                        {
                            if (Character.Controller.Rage < storedMove.move.rageCost)
                                notEnoughRageMoveFound = true;
                        }
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// True when any one of these holds: special moves do not use rage, rage covers the cost, this
    /// move's special attack costs no rage, or the character is in rage mode. Example: with rage
    /// enabled, rage 30, cost 50, a move that costs rage and no rage mode, the result is false.
    /// </summary>
    private bool EnoughRageForMove(MoveInfo move)
    {
        return (!GameplayController.GAMEPLAY_CONFIG.rageOptions.specialMovesUseRage ||
                            Character.Controller.Rage >= move.rageCost || !move.specialAttackCostsRage ||
                            Character.Controller.InRage);
    }

    /// <summary>
    /// With no current move, every move passes. A move without inputs passes only when some frame
    /// link of the current move lists it, whatever that link's active window; moves with inputs
    /// always pass here and are judged on their buttons later.
    /// </summary>
    private bool IsMoveRealLink(MoveInfo currentMove, MoveInfo nextMove)
    {
        if (!currentMove) return true;
        if (nextMove.inputs.Length == 0)
        {
            if (searchFrameLink(nextMove.moveName, currentMove.frameLinks) != null)
            {
                return true;
            }
            return false;
        }
        return true;
    }

    /// <summary>
    /// Checks whether a grab move chosen by the caller can start now, without any button test, and
    /// refuses it while the opponent performs a combo breaker. Stances are checked only when there
    /// is no current move or the grab is not listed in a cancelable frame link flagged
    /// ignorePlayerConditions. The custom entry condition and rage must then pass, and the stored
    /// move gets zero buffer frames, startup frame 0 and the NoFrameLink type.
    /// </summary>
    public StoredMove TestSpecialMove(CurrentMoveInfo currentMove, MoveInfo grabMove, BrawlerCharacter opponent)
    {
        if (opponent && opponent.CurrentMove.Move && opponent.CurrentMove.Move.comboBreaker)
        {
            return null;
        }
        if (!currentMove.Move || !searchMove(grabMove.moveName, currentMove, true))
        {
            //if FrameLink not ok, search for permited(stances) initial moves
            if (!ValidateMoveStances(grabMove.executionConditions, Character)) return null;
        }

        ICustomMoveLogic customMoveLogic = GetCustomMoveLogic(grabMove);

        var customConditionCheck = true;
        if (customMoveLogic != null)
            customConditionCheck = customMoveLogic.CustomEntryCondition(grabMove);

        if (customConditionCheck && (EnoughRageForMove(grabMove)))
        {
            return Character.GetStoredMove(grabMove, 0, 0, 0, LinkType.NoConditions, StoredMove.StoredMoveType.NoFrameLink, false, false, 0);
        }
        return null;
    }

    /// <summary>
    /// Matches one move's input definitions against the pressed buttons and returns a StoredMove
    /// for the first input that gets through, or null. Before the input loop it enforces
    /// previousMoves: the current move must be one of them, which also switches on the later
    /// auto-orientation argument. It also finds the frame link for the buffer and validates
    /// stances, letting air moves be queued during takeoff.
    /// </summary>
    private StoredMove TestMoveExecution(MoveInfo move, CurrentMoveInfo currentMove,
        List<RewiredInputReference> buttonsPressed, ButtonInputType bInpuType, BrawlerCharacter opponent)
    {
        var autoOrientate = false;
        if (!move)
        {
            return null;
        }
        MoveInfo currentMoveInfo = currentMove.Move;
        if (move.previousMoves.Length > 0)
        {
            if(!currentMoveInfo) return null;
            if (!searchMove(currentMoveInfo.moveName, move.previousMoves)) return null; 
            autoOrientate = true;
        }

        FrameLink frameLink = null;
        if (currentMoveInfo)
        {
            // Takes the first frame link listing the move, whether or not it is active or
            // cancelable; it decides the buffer used further down.
            frameLink = searchFrameLink(move.moveName, currentMoveInfo.frameLinks);
        }

        if (!ValidateMoveStances(move.executionConditions, Character, true))
        {
            return null;
        }
        for (var f = 0; f < move.inputs.Length; f++)
        {
            MoveInput input = move.inputs[f];
            var _autoOrientate = false;
            // An input that needs more buttons than were pressed cannot match, so it is rejected
            // before the per-button search.
            if (input.buttonExecution.Length > buttonsPressed.Count)
            {
                continue;
            }

            //CHECK IF IS TO SEARCH FOR LINKS OR FOR NEW INPUTS
            if (bInpuType == ButtonInputType.OnButtonPressed && !input.onPressExecution)
            {
                continue;
            }
            if (bInpuType == ButtonInputType.OnButtonRelease && !input.onReleaseExecution)
            {
                continue;
            }
            // On held buttons, only inputs flagged for button-down run directly; the others fall
            // back to the dash and press-offset cases below, and anything else is skipped.
            if (bInpuType == ButtonInputType.OnHoldButtonDown && !(input.onButtonDownExecution))
            {
                //dash only search for press two distinct buttons in the
                //same frame, not for holding the button
                if (input.dashInput)
                {
                    // A dash on a held frame needs at least two pressed inputs. At least one
                    // pressed button from buttonExecution must also have been held no longer than
                    // one input step, so the dash is recognised on the frame its button goes down.
                    if (buttonsPressed.Count < 2)
                    {
                        continue;
                    }
                    bool validDouble = false;
                    for (int j = 0, len = buttonsPressed.Count; j < len; j++)
                    {
                        bool found = false;
                        for (int i = 0; i < input.buttonExecution.Length; i++)
                        {
                            if ((int) input.buttonExecution[i] == buttonsPressed[j].engineRelatedButton)
                            {
                                found = true;
                                break;
                            }
                        }
                        if (found && buttonsPressed[j].heldDown <= GameplayController.InputDeltaTime)
                            validDouble = true;
                    }
                    if (!validDouble)
                        continue;
                }
                //CHECK IF ANY LINKABLE MOVE IS OK
                else if (input.onPressExecution)
                {
                    // A press input can still match on a held frame while the longest-held
                    // Button-type input stays within pressFrameOffset input steps. With
                    // pressFrameOffset 3 at 1/60 s the limit is 0.05 s, so a button held 0.06 s
                    // rejects the input; an offset of 0 always rejects.
                    if (input.pressFrameOffset > 0)
                    {
                        float timer = 0;
                        for (int i = 0, len = buttonsPressed.Count; i < len; i++)
                        {
                            if (buttonsPressed[i].inputType == InputType.Button)
                                if (timer < buttonsPressed[i].heldDown)
                                    timer = buttonsPressed[i].heldDown;
                        }
                        if (timer > input.pressFrameOffset * GameplayController.InputDeltaTime)
                            continue;
                    }
                    else continue;
                }
                else continue;
            }

            //test for correct Buttons
            bool buttonsExecAllOk = true;
            // Every button in buttonExecution must be found among the pressed inputs, and the
            // first missing one rejects this input.
            for (int bIndex = 0, len = input.buttonExecution.Length; bIndex < len; bIndex++)
            {
                InputButton inputButton = input.buttonExecution[bIndex];
                bool eachButtonExec = false;
                // With bidirectional axes, whichever of Forward or Back appears first in the
                // pressed list decides. Finding Back also requests auto-orientation when the move
                // allows it. CstickForward is handled the same way with CstickBack, and other
                // buttons need an exact match.
                if (input.useBidirectionalAxes)
                {
                    // With bidirectional axes, Forward also accepts Back. In that case the
                    // move auto-orientates if it allows it.
                    if (inputButton == InputButton.Forward)
                    {
                        for (int i = 0; i < buttonsPressed.Count; i++)
                        {
                            if (buttonsPressed[i].engineRelatedButton == (int)InputButton.Back) {
                                eachButtonExec = true;
                                if (move.autoOrientate)
                                    _autoOrientate = true;
                                break;
                            }
                            else if (buttonsPressed[i].engineRelatedButton == (int)InputButton.Forward)
                            {
                                eachButtonExec = true;
                                break;
                            }
                        }
                    }
                    else if (inputButton == InputButton.CstickForward)
                    {
                        for (int i = 0; i < buttonsPressed.Count; i++)
                        {
                            InputButton inputButtonPressed = (InputButton)buttonsPressed[i].engineRelatedButton;
                            if (inputButtonPressed == InputButton.CstickForward)
                            {
                                eachButtonExec = true;
                                break;
                            }
                            else if (inputButtonPressed == InputButton.CstickBack)
                            {
                                eachButtonExec = true;
                                if (move.autoOrientate)
                                    _autoOrientate = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0, len2 = buttonsPressed.Count; i < len2; i++)
                        {
                            if (buttonsPressed[i].engineRelatedButton == (int) inputButton)
                            {
                                eachButtonExec = true;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // Without bidirectional axes a button must match exactly. Any Back or
                    // CstickBack scanned before the match still requests auto-orientation for
                    // moves that allow it.
                    for (int i = 0, len2 = buttonsPressed.Count; i < len2; i++)
                    {
                        var _inputButton = (InputButton) buttonsPressed[i].engineRelatedButton;
                        if (move.autoOrientate)
                        {
                            if (_inputButton == InputButton.Back || _inputButton == InputButton.CstickBack)
                            {
                                _autoOrientate = true;
                            }
                        }
                        if (_inputButton == inputButton)
                        {
                            eachButtonExec = true;
                            break;
                        }
                    }
                }
                if (!eachButtonExec)
                {
                    buttonsExecAllOk = false;
                    break;
                }
            }

            if (!buttonsExecAllOk)
            {
                continue;
            }

            // Smash inputs must be fresh: any pressed input held longer than four input steps,
            // about 0.067 s at 1/60 s, rejects the input.
            var smashTimeExceeds = false;
            if (input.smashInput)
                for (int i = 0, len = buttonsPressed.Count; i < len; i++)
                {
                    if (buttonsPressed[i].heldDown > 4 * GameplayController.InputDeltaTime)
                    {
                        smashTimeExceeds = true;
                        break;
                    }
                }

            if (smashTimeExceeds)
                continue;

            var fb = 0;
            var fbMoveTime = 0.1f;

            //if current move is clear: basic move or clear for tranisition to new attacks
            Character.RemoveStoredMove(move);
            var currentClampedFrame = 0;
            // Freeze frames push the current frame forward for the window test, and a negative
            // count leaves it unchanged. RemoveStoredMove has already run for this move just
            // above, whether or not the window test passes.
            int freezeFramesCount = GameplayController.Instance.GetFreezedFrameCount(Character);
            if (currentMoveInfo)
            {
                currentClampedFrame = freezeFramesCount >= 0 ? currentMove.currentFrame + freezeFramesCount : currentMove.currentFrame;
            }
            //frame searching for basic moves
            if (!currentMoveInfo || searchMove(move.moveName, currentMoveInfo.frameLinks, currentClampedFrame) ||
                GameplayController.GAMEPLAY_CONFIG.executionBufferType == ExecutionBufferType.AnyMove)
            {
                // Reached when there is no current move, or a frame link listing this move has a
                // window covering the clamped frame (widened by its buffer if allowed), or the
                // execution buffer accepts any move. Otherwise the loop tries the next input. A
                // frame link found earlier sets the buffer even when only the any-move rule let
                // the move through.
                if (frameLink != null)
                {
                    if(frameLink.allowBuffer)
                        fb = frameLink.customInputBuffer;
                    if (freezeFramesCount >= 0)
                    {
                        // With freeze frames active, the buffer grows by (freeze count minus clamp
                        // offset) plus the freeze count, where the clamp offset equals the count
                        // added to the frame above. Example: buffer 3, GetFreezeFramesCount 5 and
                        // GetFreezedFrameCount 2 give 3 + 3 + 5 = 11. The stored move then gets 12
                        // frames and 12 input steps of time.
                        int freezeDisplacemment = GameplayController.Instance.GetFreezeFramesCount(Character);
                        fb += (freezeDisplacemment - (currentClampedFrame - currentMove.currentFrame)) + freezeDisplacemment;
                    }
                    fbMoveTime = (fb + 1) * GameplayController.InputDeltaTime;
                    return(Character.GetStoredMove(move, fb + 1, fbMoveTime,
                        frameLink.nextMoveStartupFrame,
                        frameLink.linkType,
                        frameLink.ignoreInputs
                            ? StoredMove.StoredMoveType.FrameLinkAutoExecution
                            : StoredMove.StoredMoveType.FrameLink, _autoOrientate, autoOrientate, f));
                }
                // An air move pressed during takeoff waits out the jump delay. jumpDelay 4 gives 5
                // stored frames and 6 input steps of time, one step longer than the frame count.
                if (move.executionConditions.inAir && Character.BehaviourState.IsTakingOff)
                {
                    fb = Character.CharacterInfo.physics.jumpDelay;
                    fbMoveTime = (fb + 2) * GameplayController.InputDeltaTime;
                    return(Character.GetStoredMove(move, fb + 1,
                        fbMoveTime, 0,
                        LinkType.NoConditions,
                        StoredMove.StoredMoveType.NoFrameLink, _autoOrientate, autoOrientate, f));
                }
                    
                //NO FRAME LINK FOUND OR FORCED
                fb = GameplayController.GAMEPLAY_CONFIG.inputOptions.inputBufferTime;
                // Without a frame link, the configured input buffer applies plus one frame:
                // inputBufferTime 5 at 1/60 s gives 6 frames and 0.1 s.
                fbMoveTime = (fb + 1) * GameplayController.InputDeltaTime;
                return(Character.GetStoredMove(move, fb + 1, fbMoveTime, 0,
                    LinkType.NoConditions,
                    StoredMove.StoredMoveType.NoFrameLink, _autoOrientate, autoOrientate, f));
            }
        }
        // Null when no input of the move matched or when the matching inputs failed the window
        // test.
        return null;
    }

    /// <summary>
    /// Matches a name against an array of moves with exact, case-sensitive string equality; an
    /// empty array gives false. A null entry logs an error and pauses the editor.
    /// </summary>
    private bool searchMove(string moveName, MoveInfo[] moves)
    {
        for (int index = 0, len = moves.Length; index < len; index++)
        {
            MoveInfo curMove = moves[index];
            if (!curMove)
            {
                Debug.LogError("Move is null!");
                Debug.Break();
            }
            if (moveName == curMove.moveName)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The same name search over a list, used with the scratch list in ValidateMoveExecution.
    /// </summary>
    private bool searchMove(string moveName, List<MoveInfo> moves)
    {
        for (int index = 0, len = moves.Count; index < len; index++)
        {
            MoveInfo curMove = moves[index];
            if (!curMove)
            {
                Debug.LogError("Move is null!");
                Debug.Break();
            }

            if (moveName == curMove.moveName)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Looks for moveName among the linkable moves of the current move's cancelable frame links;
    /// with ignoreConditions set, only links flagged ignorePlayerConditions count. It needs a
    /// current move and reads frameLinksCancelable at the same index as frameLinks.
    /// </summary>
    private bool searchMove(string moveName, CurrentMoveInfo currentMove, bool ignoreConditions)
    {
        for (int index = 0, len = currentMove.Move.frameLinks.Length; index < len; index++)
        {
            if (currentMove.frameLinksCancelable[index])
            {
                FrameLink frameLink = currentMove.Move.frameLinks[index];
                if (ignoreConditions && !frameLink.ignorePlayerConditions)
                {
                    continue;
                }
                for (int j = 0, len2 = frameLink.linkableMoves.Length; j < len2; j++)
                {
                    if (moveName == frameLink.linkableMoves[j].moveName)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }
    

    /// <summary>
    /// Checks a move's position conditions against the character. inAirChar is true while the
    /// character collides below, so an air move is refused on the ground unless cacheAirInTakeoff
    /// is set and the character is taking off. A ground move is refused when nothing is below,
    /// during takeoff unless alsoInJumpStart allows it, or while jumping without landing or taking
    /// off. The landing starts set IsLanding, which lets ground moves through during a landing.
    /// </summary>
    public static bool ValidateMoveStances(PossibleMoveStates conditions, BrawlerCharacter character, bool cacheAirInTakeoff = false)
    {
        var inAirChar = character.Movement.State.IsCollidingBelow;
        if (conditions.inAir)
        {
            if (inAirChar)
                if(!cacheAirInTakeoff || !character.BehaviourState.IsTakingOff)
                    return false;
        }
        else
        {
            if (!inAirChar || character.BehaviourState.IsTakingOff && !conditions.alsoInJumpStart || character.BehaviourState.IsJumping && !character.BehaviourState.IsLanding && !character.BehaviourState.IsTakingOff)
            {
                return false;
            }
            // Sprint conditions are ignored during takeoff. Sprinting counts only once the
            // sprint-start animation has passed its second FAF frame. IsFAF2Passed returns null
            // when that frame is unset or another basic move is playing, and null counts as
            // sprinting. A value other than Yes or No puts no constraint on sprinting.
            if (!character.BehaviourState.IsTakingOff)
            {
                var currentSprint = false;
                if (character.BehaviourState.IsSprinting)
                {
                    currentSprint = ( character.MovesHelper.IsFAF2Passed(character.MovesHelper.BasicMoves.bm_sprintStart) ?? true);
                }

                if (currentSprint && conditions.sprinting == ThreeStateBool.No)
                    return false;
                if (!currentSprint && conditions.sprinting == ThreeStateBool.Yes)
                    return false;
            }
        }
            
        return true;

    }
    /// <summary>
    /// Stricter validation of a move about to run, separate from input matching. In order, it
    /// checks stances, the sprint flag and previousMoves. Next come the cancel rules of the current
    /// move: with no frame links it must have passed its FAF, and with links it must list this move
    /// in any of them or have passed its FAF. Rage follows, then projectile limits for the move and
    /// for every move its ignoreInputs links would auto-execute. Unlike EnoughRageForMove, the rage
    /// check here ignores both the rage option and rage mode.
    /// </summary>
    public bool ValidateMoveExecution(MoveInfo move)
    {
        if (!ValidateMoveStances(move.executionConditions, Character))
        {
            return false;
        }

        if (!ValidadeBasicMove(move.executionConditions, Character))
        {
            return false;
        }

        if (move.previousMoves.Length > 0 && !Character.CurrentMove.Move)
        {
            return false;
        }
        if (move.previousMoves.Length > 0 && !searchMove(Character.CurrentMove.Move.moveName, move.previousMoves))
        {
            return false;
        }
        if (Character.CurrentMove.Move && Character.CurrentMove.Move.frameLinks.Length == 0 &&
            !Character.CurrentMove.FAFPassed)
        {
            return false;
        }

        if (Character.CurrentMove.Move && Character.CurrentMove.Move.frameLinks.Length > 0)
        {
            // Collects the linkable moves of all frame links, regardless of window or cancel flag.
            tmpLinkableMoves.Clear();
            for (int i = 0; i < Character.CurrentMove.Move.frameLinks.Length; i++)
            {
                FrameLink frameLink = Character.CurrentMove.Move.frameLinks[i];
                for (int index = 0; index < frameLink.linkableMoves.Length; index++)
                {
                    tmpLinkableMoves.Add(frameLink.linkableMoves[index]);
                }
            }
            if (!searchMove(move.moveName, tmpLinkableMoves) && !Character.CurrentMove.FAFPassed)
            {
                return false;
            }
        }

        if (move.rageCost > Character.Controller.Rage && move.specialAttackCostsRage)
        {
            return false;
        }

        if (!CheckProjectileSingletonForMove(move))
        {
            return false;
        }

        for (int i = 0; i < move.frameLinks.Length; i++)
        {
            var localFl = move.frameLinks[i];
            if (localFl.ignoreInputs)
            {
                for (int j = 0; j < localFl.linkableMoves.Length; j++)
                {
                    if (!CheckProjectileSingletonForMove(localFl.linkableMoves[j]))
                    {
                        return false;
                    }
                }
            }
        }
        return true;
    }

    /// <summary>
    /// False as soon as Character.CheckProjectileSingleton reports true for one of the move's
    /// projectiles; a move without projectiles passes.
    /// </summary>
    private bool CheckProjectileSingletonForMove(MoveInfo move)
    {
        if (move.projectiles.Length > 0)
        {
            for (int i = 0; i < move.projectiles.Length; i++)
            {
                Projectile projectile = move.projectiles[i];
                if (Character.CheckProjectileSingleton(projectile)) return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Compares the sprint condition with the IsSprinting flag directly, unlike
    /// ValidateMoveStances, which waits for the sprint-start FAF; any value other than Yes or No
    /// passes.
    /// </summary>
    public bool ValidadeBasicMove(PossibleMoveStates conditions, BrawlerCharacter character)
    {
        if ((conditions.sprinting == ThreeStateBool.Yes && !character.BehaviourState.IsSprinting) || 
            (conditions.sprinting == ThreeStateBool.No && character.BehaviourState.IsSprinting))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns the first frame link in array order whose linkable moves include moveName, or null;
    /// windows and cancel flags are not considered.
    /// </summary>
    private FrameLink searchFrameLink(string moveName, FrameLink[] frameLinks)
    {
        for (int frameLinkIndex = 0, len1 = frameLinks.Length; frameLinkIndex < len1; frameLinkIndex++)
        {
            FrameLink frameLink = frameLinks[frameLinkIndex];
            for (int moveNameIndex = 0, len2 = frameLink.linkableMoves.Length; moveNameIndex < len2; moveNameIndex++)
            {
                if (frameLink.linkableMoves[moveNameIndex].moveName == moveName)
                {
                    return frameLinks[frameLinkIndex];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// True when a frame link whose window holds currentFrame lists moveName. The window runs from
    /// activeFramesBegins to activeFramesEnds inclusive and is extended backward by
    /// customInputBuffer when allowBuffer is set. With begins 10, ends 14 and buffer 3, frames 7 to
    /// 14 are accepted with buffering and 10 to 14 without.
    /// </summary>
    private bool searchMove(string moveName, FrameLink[] frameLinks, int currentFrame)
    {
        for (var actualFrameLink = 0; actualFrameLink < frameLinks.Length; actualFrameLink++)
        {
            if ( (currentFrame >= frameLinks[actualFrameLink].activeFramesBegins &&
                    currentFrame <= frameLinks[actualFrameLink].activeFramesEnds) ||
                 (currentFrame >= frameLinks[actualFrameLink].activeFramesBegins - frameLinks[actualFrameLink].customInputBuffer &&
                    currentFrame <= frameLinks[actualFrameLink].activeFramesEnds && frameLinks[actualFrameLink].allowBuffer))
            {
                for (var i = 0; i < frameLinks[actualFrameLink].linkableMoves.Length; i++)
                {
                    if (moveName == frameLinks[actualFrameLink].linkableMoves[i].moveName)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    #endregion


    #region BasicMoves Helpers

    /// <summary>
    /// Picks the blend rule from what is animating now to the new basic move. It uses the current
    /// basic move if there is one, otherwise the current attack move, or the new move's default
    /// blend-in rule when nothing is animating. The rule is stored on the controller and its value
    /// becomes the blend time, which is 0 when no rule is found. animationIndex selects clip1 to
    /// clip4, and replay restarts a move that is already playing.
    /// </summary>
    public void PlayBasicMove(BasicMoveInfo basicMove, int animationIndex = 1, bool replay = true)
    {
        if (Character.MecanimHelper.CurrentAnimationData != null)
        {
            if (Character.MecanimHelper.CurrentAnimationData.basicMove != null)
                Character.Controller.lastUsedBlendingRule = BlendingRules.FindBestRule(Character.MecanimHelper.CurrentAnimationData.basicMove,
                    basicMove);
            else
            {
                Character.Controller.lastUsedBlendingRule = BlendingRules.FindBestRule(Character.MecanimHelper.CurrentAnimationData.move,
                            basicMove);
            }
        }
        else
            Character.Controller.lastUsedBlendingRule = basicMove.blendInRules.GetDefaultRule();
        var blendTime = 0f;
        if (Character.Controller.lastUsedBlendingRule != null)
            blendTime = Character.Controller.lastUsedBlendingRule.GetValue();
        PlayBasicMove(basicMove, animationIndex, blendTime, replay);
    }

    /// <summary>
    /// Returns early when the move is already playing and replay is false. A different current
    /// basic move is killed first, which runs its End handler with finished false. CurrentBasicMove
    /// is assigned only afterwards, so it ends up as this move even when that handler starts
    /// another basic move.
    /// </summary>
    public void PlayBasicMove(BasicMoveInfo basicMove, int animationIndex, float blendingTime, bool replay)
    {
        if (Character.MecanimHelper.IsPlaying(basicMove) && !replay)
        {
            return;
        }
        if (Character.CurrentBasicMove != null && Character.CurrentBasicMove != basicMove)
        {
            KillCurrentBasicMove(false);
        }
        Character.CurrentBasicMove = basicMove;
        PlayBasicMoveAnim(basicMove, animationIndex, blendingTime, replay);
    }
    /// <summary>
    /// Re-arms the move's particle and sound effects by clearing their casted state; this happens
    /// even when the replay check below stops the animation from restarting.
    /// </summary>
    public void PlayBasicMoveAnim(BasicMoveInfo basicMove, int animationIndex, float blendingTime, bool replay)
    {
        ParticleEffectsHelper.SetCasted(basicMove.particleEffects, false);
        ParticleEffectsHelper.SetCasted(basicMove.particleEffects2, false);
        AudioManager.SetCasted(basicMove.soundEffects, false);
        AudioManager.SetCasted(basicMove.soundEffects2, false);
        if (Character.MecanimHelper.IsPlaying(basicMove) && !replay)
        {
            return;
        }
        Character.MecanimHelper.PlayBasicMove(basicMove, blendingTime, 0, animationIndex);

    }

    /// <summary>
    /// Ends the current basic move and runs its cleanup by reference. CurrentBasicMove is cleared
    /// before the handler runs, so a handler that starts another basic move does not trigger a
    /// second kill inside PlayBasicMove. finished tells a natural end from an interruption, and
    /// references without a case below are only cleared.
    /// </summary>
    public void KillCurrentBasicMove(bool finished)
    {
        if (Character.CurrentBasicMove == null)
        {
            return;
        }
        BasicMoveInfo lastMove = Character.CurrentBasicMove;
        Character.CurrentBasicMove = null;

        switch (lastMove.reference)
        {
            case BasicMoveReference.Idle:
                Idle_End();
                break;
            case BasicMoveReference.Locomotion:
                Locomotion_End();
                break;
            case BasicMoveReference.Sprint:
                Sprint_End();
                break;
            case BasicMoveReference.SprintStart:
                SprintStart_End(finished);
                break;
            case BasicMoveReference.SprintBreak:
                SprintBreak_End();
                break;
            case BasicMoveReference.Turn:
                Turn_End(finished);
                break;
            case BasicMoveReference.TurnSprint:
                TurnSprint_End(finished);
                break;
            case BasicMoveReference.TakeOff:
                TakeOff_End(finished);
                break;
            case BasicMoveReference.JumpUp:
                JumpUp_End(finished);
                break;
            case BasicMoveReference.JumpFall:
                JumpFall_End(finished);
                break;
            case BasicMoveReference.JumpDoubleUp:
                JumpDoubleUp_End(finished);
                break;
            case BasicMoveReference.JumpDoubleFall:
                JumpDoubleFall_End(finished);
                break;
            case BasicMoveReference.LandSoft:
                LandSoft_End();
                break;
            case BasicMoveReference.LandHeavy:
                LandHeavy_End();
                break;
            case BasicMoveReference.HurtKnockbackLauncher:
                HurtKnockbackLauncher_End();
                break;
            case BasicMoveReference.HurtKnockback:
            case BasicMoveReference.HurtKnockbackUpSpin:
                HurtKnockback_End();
                break;
            case BasicMoveReference.BounceOnBack:
                Bounce_End(finished, true);
                break;
            case BasicMoveReference.BounceOnBelly:
                Bounce_End(finished, false);
                break;
            case BasicMoveReference.BounceLight:
                Bounce_Light_End(finished);
                break;
            case BasicMoveReference.HurtKnockbackDownFaceBounce:
                HurtFaceDown_End(finished);
                break;
            case BasicMoveReference.HurtLightAir:
                HurtLightAir_End();
                break;
            case BasicMoveReference.FallDownBack:
                EndFallDown(finished);
                break;
            case BasicMoveReference.FallDownFront:
                EndFallDown(finished);
                break;
        }
    }

    /// <summary>
    /// When the light air hurt ends while the character is still stunned and off the ground, it
    /// falls down using its orientation angle; otherwise nothing follows here.
    /// </summary>
    private void HurtLightAir_End()
    {
        if (Character.BehaviourState.IsStunned) 
        {
            if (!Character.Movement.State.IsGrounded)
            {
                float angle = Character.GetOrientationAngle();
                Character.MovesHelper.FallDown(angle);
            }
        }
    }

    /// <summary>
    /// Only knockback stronger than the light-hurt limit turns into a fall. The air-time estimate
    /// is the rise time for the current upward external force, or, when not rising, the fall time
    /// over the distance to the ground. FallDown uses it to choose between short and long fall
    /// clips.
    /// </summary>
    private void HurtKnockback_End()
    {
        if(Character.Controller.LastHitData.knockbackMagnitude > GameplayController.GAMEPLAY_CONFIG.hitOptions.lightHurtLimit)
        {
            float maxAirTime = 0f;
            if (Character.Movement.ExternalForces.y > 0)
            {
                maxAirTime = Character.Movement.GetPossibleAirTime(Character.Movement.ExternalForces.y);
            }
            else
            {
                maxAirTime = Character.Movement.GetFallTime(Character.Movement.State.GroundHitInfo.distance);
            }

            float angle = Character.GetOrientationAngle();
            Character.MovesHelper.FallDown(angle, maxAirTime);
        }
    }

    /// <summary>
    /// Only idle reacts to loop ends, to rotate between idle variants.
    /// </summary>
    public void OnBasicMoveLoopEnd(AnimationData animationData)
    {
        if(animationData.basicMove == null)
            return;

        switch (animationData.basicMove.reference)
        {
            case BasicMoveReference.Idle: 
                Idle_LoopEnd(animationData);
                break;
        }
    }

    /// <summary>
    /// Tri-state FAF check: null when customFAF is negative or another basic move is animating,
    /// otherwise whether the current frame has reached customFAF. With customFAF 8, frame 7 gives
    /// false and frame 8 gives true.
    /// </summary>
    public bool? IsFAFPassed(BasicMoveInfo basicMove)
    {
        if (basicMove.customFAF < 0) return null;
        var data = Character.MecanimHelper.GetCurrentBasicMoveAnimationData();
        if (data == null || data.basicMove != basicMove)
        {
            return null;
        }
        if (data.currentFrame >= basicMove.customFAF)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// The same check against customFAF2, except that while dash dancing any frame after 4 counts
    /// as passed: customFAF2 10 while dash dancing at frame 5 gives true.
    /// </summary>
    public bool? IsFAF2Passed(BasicMoveInfo basicMove)
    {
        if (basicMove.customFAF2 < 0) return null;
        var data = Character.MecanimHelper.GetCurrentBasicMoveAnimationData();
        if (data == null || data.basicMove != basicMove)
        {
            return null;
        }
        if (data.currentFrame >= basicMove.customFAF2 || 
            (Character.BehaviourState.IsDashDancing && data.currentFrame > 4))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    #endregion

    #region IdleMove

    /// <summary>
    /// Seconds of idle before a variant clip plays; 0 means bm_idle has no variant clips.
    /// </summary>
    protected float _idle_ChangeTime;
    /// <summary>
    /// Clip indexes from 2 to 4 that exist on bm_idle, filled by Idle_Start.
    /// </summary>
    protected List<int> _idle_Versions;

    /// <summary>
    /// Random delay between 2 and 7 seconds; Mathf.Lerp clamps its factor, and a random value of
    /// 0.5 gives 4.5 seconds.
    /// </summary>
    protected float GetIdleChangeTime()
    {
        return Mathf.Lerp(2, 7, GameplayController.Instance.Randoms.GetGenericRandom());
    }

    /// <summary>
    /// Plays the main idle clip and, when at least one variant clip exists, schedules a variant and
    /// records which clip indexes are available.
    /// </summary>
    public virtual void Idle_Start()
    {
        PlayBasicMove(_basicMoves.bm_idle);
        if (_basicMoves.bm_idle.clip2 || _basicMoves.bm_idle.clip3 || _basicMoves.bm_idle.clip4)
        {
            _idle_ChangeTime = GetIdleChangeTime();
            _idle_Versions = new List<int>();
            if (_basicMoves.bm_idle.clip2) _idle_Versions.Add(2);
            if (_basicMoves.bm_idle.clip3) _idle_Versions.Add(3);
            if (_basicMoves.bm_idle.clip4) _idle_Versions.Add(4);
        }
        else
            _idle_ChangeTime = 0;
    }

    public virtual void Idle_Update()
    {
    }

    /// <summary>
    /// Rotates idle variants. After loops of the main clip, idle time is loops times clip length
    /// plus the current position, for example 3 × 1.5 + 0.2 = 4.7 s. Once that reaches the
    /// scheduled time, a random available variant plays. When a variant clip ends instead, the main
    /// clip restarts with a new random delay.
    /// </summary>
    public virtual void Idle_LoopEnd(AnimationData animationData)
    {
        if (_idle_ChangeTime == 0) return;
        if (animationData.clipHash == _basicMoves.bm_idle.hash1)
        {
            float timePassed = animationData.timesPlayed * animationData.secondsTotal + animationData.secondsPlayed;
            if (timePassed >= _idle_ChangeTime)
            {
                PlayBasicMove(_basicMoves.bm_idle, _idle_Versions[GameplayController.Instance.Randoms.GetRandomAnimationClip(0, _idle_Versions.Count - 1)]);
            }
        }
        else
        {
            PlayBasicMove(_basicMoves.bm_idle);
            _idle_ChangeTime = GetIdleChangeTime();
        }

    }

    public virtual void Idle_End()
    {
    }

    #endregion

    #region Locomotion

    public virtual void Locomotion_Start()
    {
        PlayBasicMove(_basicMoves.bm_locomotion);
    }

    /// <summary>
    /// Feeds the absolute horizontal speed to the animator and ends locomotion once horizontal
    /// input drops below the movement threshold; Locomotion_End does nothing, so no follow-up move
    /// is started here.
    /// </summary>
    public void Locomotion_Update()
    {
        Character.MecanimHelper.SetFloat(AnimationHash.speedFloat, Mathf.Abs(Character.Movement.HorizontalMovement));
        if (Mathf.Abs(Character.Controller.CurrentHorizontalInput) < GameplayController.GAMEPLAY_CONFIG.inputOptions.horizontalMovementThreshold)
        {
            KillCurrentBasicMove(false);
        }
    }

    private void Locomotion_End()
    {
    }


    #endregion

    #region Sprint

    /// <summary>
    /// Sets the sprint flag before playing the loop; the stance checks and Sprint_Update read it.
    /// </summary>
    public void Sprint_Start()
    {
        Character.BehaviourState.IsSprinting = true;
        PlayBasicMove(_basicMoves.bm_sprint);
    }

    /// <summary>
    /// An attack move ends the sprint loop, and once the sprint flag is cleared the character moves
    /// into the sprint break.
    /// </summary>
    public void Sprint_Update()
    {
        if (Character.CurrentMove.Move)
        {
            KillCurrentBasicMove(false);
            return;
        }
        if (!Character.BehaviourState.IsSprinting)
        {
                SprintBreak_Start();
        }
    }

    /// <summary>
    /// Drops the sprint flag however the sprint loop ends.
    /// </summary>
    public void Sprint_End()
    {
        Character.BehaviourState.IsSprinting = false;
    }

    #endregion

    #region Sprint Start

    /// <summary>
    /// Plays the sprint-start clip when one exists; without it the character goes straight into the
    /// sprint loop.
    /// </summary>
    public void SprintStart_Start()
    {
        if (_basicMoves.bm_sprintStart.clip1)
        {
            PlayBasicMove(_basicMoves.bm_sprintStart);
            Character.BehaviourState.IsSprinting = true;
        }
        else Sprint_Start();
    }

    /// <summary>
    /// Runs the sprint start each frame. An attack move cancels it, and if the current basic move
    /// is no longer sprint start it is killed with an error. When FAF values exist and the sprint
    /// flag was dropped, reaching customFAF ends the move and reaching customFAF2 (past customFAF,
    /// or without one) switches to the sprint break. The early half of either window keeps pushing
    /// speed, and while the flag is still set speed is always pushed. Without FAF values, speed is
    /// pushed during the first half of the animation.
    /// </summary>
    public void SprintStart_Update()
    {
        if (Character.CurrentMove.Move)
        {
            KillCurrentBasicMove(false);
            return;
        }
        var manualSpeedSprint = false;
        var data = Character.MecanimHelper.GetCurrentBasicMoveAnimationData();
        if(data.basicMove != BasicMoves.bm_sprintStart)
        {
            Debug.LogError("FatalError!");
            KillCurrentBasicMove(false);
            return;
        }
        if (BasicMoves.bm_sprintStart.customFAF > -1 || BasicMoves.bm_sprintStart.customFAF2 > -1)
        {
            if (!Character.BehaviourState.IsSprinting)
            {
                if (BasicMoves.bm_sprintStart.customFAF > -1)
                {
                    if (data.currentFrame >= BasicMoves.bm_sprintStart.customFAF)
                    {
                        KillCurrentBasicMove(false);
                    }
                    else if (data.currentFrame <= BasicMoves.bm_sprintStart.customFAF / 2)
                    {
                        manualSpeedSprint = true;
                    }
                }
                if (BasicMoves.bm_sprintStart.customFAF2 > -1)
                {
                    if (BasicMoves.bm_sprintStart.customFAF < 0 || data.currentFrame > BasicMoves.bm_sprintStart.customFAF)
                    {
                        if (data.currentFrame >= BasicMoves.bm_sprintStart.customFAF2)
                        {
                                SprintBreak_Start();
                        }
                        else if (data.currentFrame <= BasicMoves.bm_sprintStart.customFAF2 / 2)
                        {
                            manualSpeedSprint = true;
                        }
                    }
                }
            }
            else
            {
                manualSpeedSprint = true;
            }
        }
        else
        {
            if (data.currentFrame <= data.totalFrames / 2)
            {
                manualSpeedSprint = true;
            }
        }

        if (manualSpeedSprint)
        {
            // Accelerates toward sprint speed in the stick's direction, or the facing direction
            // without stick input. Mathf.Lerp clamps its factor: current speed 2, target 10 and a
            // factor of 0.25 give 4.
            float dir = Character.DirectionSign;
            if (Character.Controller.CurrentHorizontalInput != 0)
            {
                dir = Mathf.Sign(Character.Controller.CurrentHorizontalInput);
            }
            Character.Movement.SetHorizontalMovementInput(Mathf.Lerp(Character.Movement.HorizontalMovement, dir * Character.CharacterInfo.physics.sprintSpeed, GameplayController.InputDeltaTime * Character.CharacterInfo.physics.speedAccelerationOnGround));
        }
    }

    /// <summary>
    /// Stops dash dancing. A natural finish with the sprint flag still set continues into the
    /// sprint loop, and any other end drops the flag.
    /// </summary>
    private void SprintStart_End(bool finished)
    {
        Character.BehaviourState.IsDashDancing = false;
        if (finished && Character.BehaviourState.IsSprinting)
        {
            Sprint_Start();
        }
        else
            Character.BehaviourState.IsSprinting = false;
    }

    #endregion

    #region Sprint Break

    public void SprintBreak_Start()
    {
        PlayBasicMove(_basicMoves.bm_sprintBreak);
        Character.BehaviourState.IsSprinting = true;//SO DASH SUPERIOR WORKS
    }

    /// <summary>
    /// Keeps the sprint flag until the break's FAF is reached. When customFAF is unset, IsFAFPassed
    /// gives null, so the flag stays set until SprintBreak_End clears it.
    /// </summary>
    public void SprintBreak_Update()
    {
        if (Character.BehaviourState.IsSprinting)
        {
            if (IsFAFPassed(_basicMoves.bm_sprintBreak) == true)
                Character.BehaviourState.IsSprinting = false; //this way dash end up only at the end of break
        }
    }

    private void SprintBreak_End()
    {
        Character.BehaviourState.IsSprinting = false;
    }

    #endregion

    #region Turn

    /// <summary>
    /// Plays the turn and sets IsTurning, which Turn_End clears however the turn ends.
    /// </summary>
    public virtual void Turn_Start()
    {
        PlayBasicMove(_basicMoves.bm_turn);
        Character.BehaviourState.IsTurning = true;
    }

    /// <summary>
    /// An attack move interrupts the turn.
    /// </summary>
    public void Turn_Update()
    {
        if (Character.CurrentMove.Move)
        {
            KillCurrentBasicMove(false);
        }
    }

    private void Turn_End(bool finished)
    {
        Character.BehaviourState.IsTurning = false;
    }

    #endregion

    #region Turn Sprint

    /// <summary>
    /// Without clip1, nothing plays and no flag changes. With clip2 present, clip2 is used when
    /// turning during a sprint start that has not reached its FAF, or when turning again while
    /// clip2 is playing; otherwise clip1 plays. A sprint start without customFAF gives null from
    /// IsFAFPassed and therefore uses clip1.
    /// </summary>
    public void TurnSprint_Start()
    {
        if (!_basicMoves.bm_turnSprint.clip1) return;
        if (_basicMoves.bm_turnSprint.clip2)
        {
            if (
                (Character.CurrentBasicMove == BasicMoves.bm_sprintStart && IsFAFPassed(Character.CurrentBasicMove) == false)
                ||
                (Character.CurrentBasicMove == BasicMoves.bm_turnSprint &&
                 Character.MecanimHelper.CurrentAnimationData.clip ==
                 Character.CurrentBasicMove.clip2))
                PlayBasicMove(_basicMoves.bm_turnSprint, 2);
            else
                PlayBasicMove(_basicMoves.bm_turnSprint);
        }
        else
            PlayBasicMove(_basicMoves.bm_turnSprint);

        Character.BehaviourState.IsSprinting = true;
        Character.BehaviourState.IsTurning = true;
    }

    /// <summary>
    /// With clip2 available and the sprint flag dropped, a turn on clip1 moves into the sprint
    /// break and a turn on clip2 simply ends; while still sprinting, TurnSprint_End chooses the
    /// follow-up.
    /// </summary>
    public void TurnSprint_Update()
    {
        var data = Character.MecanimHelper.GetCurrentBasicMoveAnimationData();
        if(data.basicMove != BasicMoves.bm_turnSprint)
        {
            Debug.LogError("FatalError!");
            KillCurrentBasicMove(false);
            return;
        }
        if (_basicMoves.bm_turnSprint.clip2)
        {
            if (!Character.BehaviourState.IsSprinting)
            {
                if (data.clip == _basicMoves.bm_turnSprint.clip1)
                {
                        SprintBreak_Start();
                }
                else KillCurrentBasicMove(false);
            }
        }
    }

    /// <summary>
    /// After a finished turn while sprinting, clip2 leads back to a sprint start and clip1 to the
    /// sprint loop; an interrupted turn drops the sprint flag.
    /// </summary>
    private void TurnSprint_End(bool finished)
    {
        Character.BehaviourState.IsTurning = false;
        if (finished)
        {
            if (Character.BehaviourState.IsSprinting)
            {
                if (Character.MecanimHelper.CurrentAnimationData.clip == _basicMoves.bm_turnSprint.clip2)
                    SprintStart_Start();
                else
                    Sprint_Start();
            }
        }
        else if (Character.BehaviourState.IsSprinting)
            Character.BehaviourState.IsSprinting = false;
    }

    #endregion

    #region TakeOff

    /// <summary>
    /// With autoSpeed and no attack move, the takeoff clip is sped up to last exactly jumpDelay
    /// input steps. A 0.2 s clip with jumpDelay 6 at 1/60 s, which is 0.1 s, plays at speed 2.
    /// </summary>
    public virtual void TakeOff_Start()
    {
        PlayBasicMove(_basicMoves.bm_takeOff);
        if (!Character.CurrentMove.Move && Character.MovesHelper.BasicMoves.bm_takeOff.autoSpeed)
        {
            float time = Character.CharacterInfo.physics.jumpDelay * GameplayController.InputDeltaTime;
            float animSpeed = _basicMoves.bm_takeOff.clip1.length / time;
            Character.MecanimHelper.SetSpeed(animSpeed);
        }
        Character.BehaviourState.IsJumping = true;
        Character.BehaviourState.IsTakingOff = true;
    }

    /// <summary>
    /// An attack move during takeoff clears the jump flags by calling the end handler directly,
    /// while the takeoff stays the current basic move.
    /// </summary>
    public void TakeOff_Update()
    {
        if (Character.CurrentMove.Move)
        {
            TakeOff_End(false);
        }
    }

    /// <summary>
    /// A finished takeoff without an attack move launches the jump, then starts the rising
    /// animation. It uses the full jump force when Jump is held, or when stick-up jumping is on and
    /// vertical input reaches the threshold, and the small jump force otherwise. Any other end
    /// cancels the jump flags.
    /// </summary>
    private void TakeOff_End(bool finished)
    {
        if (finished && !Character.CurrentMove.Move)
        {
            if (Character.Controller.Input.GetButton(InputButton.Jump) ||
                Character.Player.PlayerSetup.stickUpJump && Character.Controller.CurrentVerticalInput >= GameplayController.GAMEPLAY_CONFIG.inputOptions.joystickJumpThreshold)
            {
                Character.Movement.Jump(Character.CharacterInfo.physics.jumpForce);
            }
            else
            {
                Character.Movement.Jump(Character.CharacterInfo.physics.smallJumpForce);
            }
            JumpUp_Start();
        }
        else
        {
            Character.BehaviourState.IsJumping = false;
            Character.BehaviourState.IsSmallJumping = false;
        }
    }

    #endregion

    #region Jump Up

    /// <summary>
    /// Forward air speed relative to the in-air speed: velocity x of -3 while facing -1, with
    /// speedInAir 6, gives 0.5. Blending moves receive it unchanged. Other moves receive it rounded
    /// to an integer so it selects a clip, and unless forced only on frame 0, so the clip does not
    /// switch mid-animation.
    /// </summary>
    protected void SetAirSpeedParam(bool forced = false)
    {
        float animationAirSpeed = Character.Movement.Velocity.x * Character.DirectionSign / Character.CharacterInfo.physics.speedInAir;
        if (Character.CurrentBasicMove != null)
        {
            if (Character.CurrentBasicMove.blendBetweenStateClips)
            {
                Character.MecanimHelper.SetFloat(AnimationHash.airHorizontalSpeedFloat, animationAirSpeed);
            }
            else
            {
                var paramVal = Mathf.RoundToInt(animationAirSpeed);
                if (forced) Character.MecanimHelper.SetFloat(AnimationHash.airHorizontalSpeedFloat, paramVal);
                else
                {
                    var data = Character.MecanimHelper.GetCurrentBasicMoveAnimationData();
                    if (data.currentFrame == 0)
                        Character.MecanimHelper.SetFloat(AnimationHash.airHorizontalSpeedFloat, paramVal);
                }
            }
        }
    }

    public virtual void JumpUp_Start()
    {
        PlayBasicMove(_basicMoves.bm_jumpUp);
        SetAirSpeedParam(true);
        Character.BehaviourState.IsJumping = true;
    }

    /// <summary>
    /// An attack move started while touching the ground ends the rising jump, which returns to
    /// idle; otherwise the air speed parameter keeps updating.
    /// </summary>
    public void JumpUp_Update()
    {
        if (Character.CurrentMove.Move && Character.Movement.State.IsCollidingBelow)
        {
            JumpUp_End(false);
        }
        else
        {
            SetAirSpeedParam();
        }
    }

    /// <summary>
    /// Ending on its own is only logged, because the fall start should have replaced the rising
    /// jump first; an interruption clears IsJumping and goes to idle when on the ground.
    /// </summary>
    private void JumpUp_End(bool finished)
    {
        if (finished)
        {
            Debug.LogWarning("JumpUp finished!!! this is an error cause JumpFall should kill this basic move when apex reached!");
        }
        else
        {
            Character.BehaviourState.IsJumping = false;
            if(Character.Movement.State.IsCollidingBelow)
                Idle_Start();
        }
    }

    #endregion

    #region Jump Fall

    public virtual void JumpFall_Start()
    {
        PlayBasicMove(_basicMoves.bm_jumpFall);
        SetAirSpeedParam();
        Character.BehaviourState.IsJumping = true;
    }

    public void JumpFall_Update()
    {
        SetAirSpeedParam();
    }

    private void JumpFall_End(bool finished)
    {
        Character.BehaviourState.IsJumping = false;
        if (finished)
            Debug.LogError("JumpFall finished!!! this is an error cause Land should kill this basic move when ground reached!");
    }

    #endregion

    #region Jump Double Up

    /// <summary>
    /// Uses up one of the available jumps before flagging a double jump.
    /// </summary>
    public virtual void JumpDoubleUp_Start()
    {
        PlayBasicMove(_basicMoves.bm_jumpDoubleUp);
        SetAirSpeedParam();
        Character.BehaviourState.AvailableJumps--;
        Character.BehaviourState.IsJumping = true;
        Character.BehaviourState.IsDoubleJumping = true;
    }

    public void JumpDoubleUp_Update()
    {
        SetAirSpeedParam();
    }

    private void JumpDoubleUp_End(bool finished)
    {
        Character.BehaviourState.IsJumping = false;
        Character.BehaviourState.IsDoubleJumping = false;
        if (finished)
            Debug.LogError("JumpDoubleUp finished!!! this is an error cause JumpDoubleFall should kill this basic move when apex reached!");
    }

    public void JumpDoubleFall_Start()
    {
        PlayBasicMove(_basicMoves.bm_jumpDoubleFall);
        SetAirSpeedParam();
        Character.BehaviourState.IsJumping = true;
        Character.BehaviourState.IsDoubleJumping = true;
    }

    public void JumpDoubleFall_Update()
    {
        SetAirSpeedParam();
    }

    /// <summary>
    /// A finished double-jump fall continues as an ordinary jump fall, and IsDoubleJumping is left
    /// as it is.
    /// </summary>
    private void JumpDoubleFall_End(bool finished)
    {
        Character.BehaviourState.IsJumping = false;
        if (finished)
            JumpFall_Start();
    }

    #endregion

    #region Land

    /// <summary>
    /// Resets momentum and keeps IsJumping set with IsLanding during the landing. With an attack
    /// move active, the landing animation is skipped and the flags are cleared at once before idle
    /// starts.
    /// </summary>
    public virtual void LandSoft_Start()
    {
        if (!Character.CurrentMove.Move)
            PlayBasicMove(_basicMoves.bm_landingSoft);
        Character.Movement.ResetMomentum();
        Character.BehaviourState.IsJumping = true;
        Character.BehaviourState.IsLanding = true;//Mirror uses this to allow another jump when landring and holding forward

        if (Character.CurrentMove.Move)
        {
            LandSoft_End();
            Idle_Start();
        }
    }

    private void LandSoft_End()
    {
        Character.BehaviourState.IsJumping = false;
        Character.BehaviourState.IsDoubleJumping = false;
        Character.BehaviourState.IsLanding = false;
        Character.BehaviourState.IsSmallJumping = false;
    }


    /// <summary>
    /// Same flow as a soft landing with the heavy landing clip; its end handler leaves
    /// IsSmallJumping untouched.
    /// </summary>
    public virtual void LandHeavy_Start()
    {
        if (!Character.CurrentMove.Move)
            PlayBasicMove(_basicMoves.bm_landingHeavy);
        Character.Movement.ResetMomentum();
        Character.BehaviourState.IsJumping = true;
        Character.BehaviourState.IsLanding = true;//Mirror uses this to allow another jump when landring and holding forward

        if (Character.CurrentMove.Move)
        {
            LandHeavy_End();
            Idle_Start();
        }
    }

    private void LandHeavy_End()
    {
        Character.BehaviourState.IsJumping = false;
        Character.BehaviourState.IsDoubleJumping = false;
        Character.BehaviourState.IsLanding = false;
    }

    #endregion

    #region Hurt

    /// <summary>
    /// Cancels the running attack move and plays the hurt basic move that matches the given info by
    /// reference. Knockback chooses a random clip among those present: with clip3 missing, the
    /// choices are 1, 2 and 4. The launcher loop sets its rotation parameter immediately, and an
    /// info matching none of these only cancels the attack move.
    /// </summary>
    internal void Hurt_Start(BasicMoveInfo currentHitInfo)
    {
        Character.KillCurrentMove(null, false);
        if (currentHitInfo == _basicMoves.bm_hurtLight)
        {
            PlayBasicMove(_basicMoves.bm_hurtLight);
        }
        else if (currentHitInfo == _basicMoves.bm_hurtLightAir)
        {
            PlayBasicMove(_basicMoves.bm_hurtLightAir);
        }
        else if (currentHitInfo == _basicMoves.bm_hurtLightDown)
        {
            PlayBasicMove(_basicMoves.bm_hurtLightDown);
        }
        else if (currentHitInfo == _basicMoves.bm_hurtLightUp)
        {
            PlayBasicMove(_basicMoves.bm_hurtLightUp);
        }
        else if (currentHitInfo == _basicMoves.bm_hurtKnockback)
        {
            var clipIndexes = new List<int> {1, 2, 3, 4};
            if (currentHitInfo.clip1 == null)
                clipIndexes.Remove(1);
            if (currentHitInfo.clip2 == null)
                clipIndexes.Remove(2);
            if (currentHitInfo.clip3 == null)
                clipIndexes.Remove(3);
            if (currentHitInfo.clip4 == null)
                clipIndexes.Remove(4);
            if (clipIndexes.Count == 0)
                Debug.LogError("Hurt KnockBack Animations MISSING!");
            else
                PlayBasicMove(currentHitInfo,
                    clipIndexes[GameplayController.Instance.Randoms.GetRandomAnimationClip(0, clipIndexes.Count - 1)]);
        }
        else if (currentHitInfo == _basicMoves.bm_hurtKnockbackDownFaceBounce)
        {
            PlayBasicMove(_basicMoves.bm_hurtKnockbackDownFaceBounce);
        }
        else if (currentHitInfo == _basicMoves.bm_hurtKnockbackUpSpin)
        {
            PlayBasicMove(_basicMoves.bm_hurtKnockbackUpSpin);
        }
        else if (currentHitInfo == _basicMoves.bm_hurtKnockbackLauncher)
        {
            PlayBasicMove(currentHitInfo);
        }
        else if (currentHitInfo == _basicMoves.bm_hurtKnockbackLauncherLoop)
        {
            PlayBasicMove(_basicMoves.bm_hurtKnockbackLauncherLoop);
            HurtKnockbackLauncherLoop_Update();
        }
    }

    /// <summary>
    /// True for the 12 knockback, launcher, fall-down and light-hurt basic moves listed here.
    /// </summary>
    public bool IsHurtBasicMove(BasicMoveInfo basicMove)
    {
        return basicMove == _basicMoves.bm_hurtKnockback ||
        basicMove == _basicMoves.bm_hurtKnockbackDownFaceBounce ||
        basicMove == _basicMoves.bm_hurtKnockbackDownFaceBounceLoop ||
        basicMove == _basicMoves.bm_hurtKnockbackLauncher ||
        basicMove == _basicMoves.bm_hurtKnockbackLauncherLoop ||
        basicMove == _basicMoves.bm_hurtKnockbackUpSpin ||
        basicMove == _basicMoves.bm_fallDownBack ||
        basicMove == _basicMoves.bm_fallDownFront ||
        basicMove == _basicMoves.bm_hurtLight ||
        basicMove == _basicMoves.bm_hurtLightAir ||
        basicMove == _basicMoves.bm_hurtLightDown ||
        basicMove == _basicMoves.bm_hurtLightUp;
    }

    #endregion

    #region FaceDown

    /// <summary>
    /// Stores the reflection that HurtFaceDown_End applies after the face-down impact clip.
    /// </summary>
    public void SetBounceReflectionOnFaceDownKnockback(Vector3 reflection)
    {
        _bounceReflection = reflection;
    }

    public void LayingOnGround_Start(bool isOnBelly)
    {
        if (isOnBelly)
        {
            PlayBasicMove(_basicMoves.bm_layingOnGround);
        }
        else
        {
            PlayBasicMove(_basicMoves.bm_layingOnGround, 2);
        }
    }

    /// <summary>
    /// Steps through the face-down bounce clips as each one finishes. After clip1, a stored
    /// reflection is applied as a force with knockback effects and clip2 plays; without one, clip3
    /// plays. After clip2, knockback below launcherForceLimit gives the face-down loop and stronger
    /// knockback the launcher loop. After any other clip, a stunned character lies on the ground
    /// with clip2, and otherwise it stands up from the belly, turning toward the last attacker when
    /// needed.
    /// </summary>
    public void HurtFaceDown_End(bool finished)
    {
        if (finished)
        {
            if (Character.MecanimHelper.CurrentAnimationData.clip == Character.MovesHelper.BasicMoves.bm_hurtKnockbackDownFaceBounce.clip1)
            {
                if (_bounceReflection.HasValue)
                {
                    Character.AddGlobalForce(_bounceReflection.Value);
                    Character.PlayKnockBackEffects(_bounceReflection.Value);
                    PlayBasicMove(_basicMoves.bm_hurtKnockbackDownFaceBounce, 2);
                }
                else
                {
                    PlayBasicMove(_basicMoves.bm_hurtKnockbackDownFaceBounce, 3);
                }
            }
            else if (Character.MecanimHelper.CurrentAnimationData.clip == Character.MovesHelper.BasicMoves.bm_hurtKnockbackDownFaceBounce.clip2)
            {
                if (Character.Controller.LastHitData.knockbackMagnitude < GameplayController.GAMEPLAY_CONFIG.hitOptions.launcherForceLimit)
                {
                    PlayBasicMove(_basicMoves.bm_hurtKnockbackDownFaceBounceLoop);
                }
                else
                {
                    PlayBasicMove(_basicMoves.bm_hurtKnockbackLauncherLoop);
                }
            }
            else
            {
                if (Character.BehaviourState.IsStunned)
                {
                    PlayBasicMove(_basicMoves.bm_layingOnGround, 2);
                }
                else
                {
                    var needToTurn = false;
                    needToTurn = NeedsTurning();
                    StandUp_Start(true, needToTurn);
                }
            }
        }
    }

    /// <summary>
    /// True when the last hit came from an opponent rather than a projectile and the character
    /// faces away from that opponent: facing right at x 5 with the opponent at x 2 returns true.
    /// </summary>
    public bool NeedsTurning()
    {
        if (Character.Controller._lastOpponentHitBy &&
            !Character.Controller._lastHitWasProjectile)
        {
            if ((Character.DirectionSign > 0 && Character.Movement.CurrentPosition.x > Character.Controller._lastOpponentHitBy.Movement.CurrentPosition.x) ||
                (Character.DirectionSign < 0 && Character.Movement.CurrentPosition.x < Character.Controller._lastOpponentHitBy.Movement.CurrentPosition.x))
            {
                return true;
            }
        }
        return false;
    }

    #endregion

    #region Launcher

    /// <summary>
    /// Feeds the launcher rotation from the stored knockback while hit-freeze data exists,
    /// otherwise from the current external forces. The angle to the horizontal in the force's x
    /// direction, capped at 90, is scaled to the 0 to 1 range and signed by the vertical direction.
    /// A force of (3, -3) gives -0.5, and a purely horizontal force gives 0.
    /// </summary>
    public void HurtKnockbackLauncherLoop_Update()
    {
        Vector3 forces = GameplayController.Instance.CharacterHasFreezeData(Character) ? Character.Controller.LastHitData.knockback : Character.Movement.ExternalForces;
        float angle = Vector3.Angle(new Vector3(forces.x, forces.y, 0),
            Vector3.right * Math.Sign(forces.x));

        if (angle > 90f)
        {
            angle = 90f;
        }
        float launchAngle = angle /90f * ( forces.y < 0 ? -1 : 1);
        Character.MecanimHelper.SetFloat(AnimationHash.LauncherRotationFloat, launchAngle);
    }

    public void HurtKnockbackDownFaceBounceLoop_Update()
    {
    }

    public void HurtKnockbackFly_Update()
    {
    }

    /// <summary>
    /// Time spent in the launcher's first clip, reset when the launcher move ends.
    /// </summary>
    private float launcherStartPoseTimer = 0;
    /// <summary>
    /// Whether the current fall needs a flip when it finishes; it is decided once when the fall
    /// starts and consumed by EndFallDown.
    /// </summary>
    private bool _neededRotationForFall;

    /// <summary>
    /// Leaves the launcher's first clip for the loop once the clip length has elapsed or the
    /// character starts falling.
    /// </summary>
    public void HurtKnockbackLauncher_Update()
    {
        if (Character.MecanimHelper.CurrentAnimationData.clip == _basicMoves.bm_hurtKnockbackLauncher.clip1)
        {
            launcherStartPoseTimer += GameplayController.InputDeltaTime;
            if (launcherStartPoseTimer >= _basicMoves.bm_hurtKnockbackLauncher.clip1.length ||
                Character.Movement.ExternalForces.y < 0)
            {
                PlayBasicMove(_basicMoves.bm_hurtKnockbackLauncherLoop);
            }
        }
    }

    public void HurtKnockbackLauncher_End()
    {
        launcherStartPoseTimer = 0;
    }

    /// <summary>
    /// Body orientation comes from the pelvis and neck positions and is 1 when the neck is further
    /// right. A flip is needed when the facing sign disagrees with it for a front fall, or agrees
    /// with it for a back fall; facing 1 with the neck to the right on the back needs one.
    /// </summary>
    private bool NeedToRotateForFall(float angle, bool isOnBack)
    {
        var needToRotate = false;
        int charOrientation = Character.charPelvis.position.x < Character.charNeck.position.x ? 1 : -1;
        if ((Character.DirectionSign != charOrientation && !isOnBack) ||
            (Character.DirectionSign == charOrientation && isOnBack))
            needToRotate = true;
        return needToRotate;
    }

    /// <summary>
    /// Angles from 0 to 180 inclusive count as a fall on the back. The flip decision is kept when a
    /// fall is already playing, and knockback above launcherForceLimit forces a back fall without a
    /// flip. Back falls use the long clips 3 and 4 when both possible air time and stun time exceed
    /// half the launcher loop length, for example 0.8 s and 0.6 s against a 1 s loop; otherwise
    /// they use clips 1 and 2. In each pair the even clip is used when a flip is needed, and with
    /// debug logs enabled the editor pauses here.
    /// </summary>
    public void FallDown(float angle, float possibleAirTime = 0)
    {
        var isOnBack = angle >= 0 && angle <= 180;
        if (Character.CurrentBasicMove != BasicMoves.bm_fallDownBack && Character.CurrentBasicMove != BasicMoves.bm_fallDownFront)
            _neededRotationForFall = NeedToRotateForFall(angle, isOnBack);

        if (Character.Controller.LastHitData.knockbackMagnitude > GameplayController.GAMEPLAY_CONFIG.hitOptions.launcherForceLimit)
        {
            _neededRotationForFall = false;
            isOnBack = true;
        }
        if (GameplayController.DEBUG.enableDebugLogs)
        {
            Debug.Break();
            Debug.Log("needToRotate " + _neededRotationForFall + " " + Character.DirectionSign + " != " +
                  Mathf.Sign(Character.charPelvis.right.x) + " " + angle);
        }
        if (isOnBack)
        {
            if (possibleAirTime > Character.HurtKnockBackLauncherLoopLength * 0.5f && Character.Controller.StunTime > Character.HurtKnockBackLauncherLoopLength * 0.5f)
            {
                Character.MovesHelper.PlayBasicMove(Character.MovesHelper.BasicMoves.bm_fallDownBack,
                    _neededRotationForFall ? 4 : 3);
            }
            else
            {
                Character.MovesHelper.PlayBasicMove(Character.MovesHelper.BasicMoves.bm_fallDownBack,
                    _neededRotationForFall ? 2 : 1);
            }
        }
        else
        {
            Character.MovesHelper.PlayBasicMove(Character.MovesHelper.BasicMoves.bm_fallDownFront,
                _neededRotationForFall ? 2 : 1);
                
        }
    }

    public void FallOnBackUpdate()
    {
    }

    /// <summary>
    /// A finished fall that needed rotation flips the character, then flips it back if that leaves
    /// it facing away from its last attacker; the flag is cleared either way.
    /// </summary>
    public void EndFallDown(bool finished)
    {
        if (finished && _neededRotationForFall)
        {
            Character.Flip();
            if (Character.MovesHelper.NeedsTurning())
            {
                Character.Flip();
            }
        }
        _neededRotationForFall = false;
    }

    #endregion

    #region  Bounce

    /// <summary>
    /// Ends a running fall as finished so its flip applies, then plays the bounce clip. animSpeed
    /// is written into the chosen clip's speed field on bounceMoveInfo and stays there for later
    /// plays, and a clip number outside 1 to 4 changes no speed. The reflection is stored after
    /// PlayBasicMove, because killing a previous bounce runs Bounce_End, which clears it.
    /// </summary>
    public void Bounce_Start(BasicMoveInfo bounceMoveInfo, int clip, Vector3? reflection = null, float possibleAirTime = 1, float animSpeed = 1.2f)
    {
        if (Character.CurrentBasicMove == BasicMoves.bm_fallDownBack || Character.CurrentBasicMove == BasicMoves.bm_fallDownFront)
        {
            EndFallDown(true);
        }
        // The value carried into the second bounce is always 1.2, whatever animSpeed was passed.
        animationSpeed = 1.2f;
        if (reflection != null)
            Character.Movement.State.IsBouncing = true;

        if (clip == 1)
            bounceMoveInfo.clip1Speed = animSpeed;
        else if (clip == 2)
            bounceMoveInfo.clip2Speed = animSpeed;
        else if (clip == 3)
            bounceMoveInfo.clip3Speed = animSpeed;
        else if (clip == 4)
            bounceMoveInfo.clip4Speed = animSpeed;

        PlayBasicMove(bounceMoveInfo, clip);
        _bounceReflection = reflection;
    }

    /// <summary>
    /// With a stored reflection, the force is applied. A squared length over 1 sends the character
    /// to the launcher loop on clip 3, and a smaller one starts a second bounce with no reflection,
    /// which ends the chain. (0.6, 0.6, 0) has squared length 0.72 and bounces again, while (1, 1,
    /// 0) gives 2 and launches. Without a reflection on the ground, the character stands up or,
    /// while stunned, lies down; in the air nothing follows. Bounce state is cleared in every case.
    /// </summary>
    public void Bounce_End(bool finished, bool onback)
    {
        if (_bounceReflection.HasValue)
        {
            Character.AddGlobalForce(_bounceReflection.Value);
            if (_bounceReflection.Value.sqrMagnitude > 1)
            {
                PlayBasicMove(BasicMoves.bm_hurtKnockbackLauncherLoop, 3);
            }
            else if (onback)
            {
                Bounce_Start(_basicMoves.bm_bounceOnBack, 2, null, 1, animationSpeed);
            }
            else
            {
                Bounce_Start(_basicMoves.bm_bounceOnBelly, 2, null, 1, animationSpeed);
            }
        }
        else if (Character.Movement.State.IsGrounded)
        {
            if (!Character.BehaviourState.IsStunned)
            {
                var needToTurn = NeedsTurning();
                StandUp_Start(!onback, needToTurn);
            }
            else if (onback)
                PlayBasicMove(BasicMoves.bm_layingOnGround, 2);
            else
                PlayBasicMove(BasicMoves.bm_layingOnGround);
        }
        Character.Movement.State.IsBouncing = false;
        _bounceReflection = null;
    }

    /// <summary>
    /// Side the light bounce landed on, read by Bounce_Light_End.
    /// </summary>
    private bool bounceLightOnBack;

    /// <summary>
    /// Ends a running fall as finished, marks the character as bouncing and plays the light bounce
    /// clip.
    /// </summary>
    public void Bounce_Light_Start(BasicMoveInfo bounceMoveInfo, int clip, bool onBack)
    {
        if (Character.CurrentBasicMove == BasicMoves.bm_fallDownBack || Character.CurrentBasicMove == BasicMoves.bm_fallDownFront)
        {
            EndFallDown(true);
        }
        Character.Movement.State.IsBouncing = true;
        bounceLightOnBack = onBack;
        PlayBasicMove(bounceMoveInfo, clip);
    }

    /// <summary>
    /// With stun time left, the character lies on the side it landed on; otherwise it stands up,
    /// turning toward the last attacker when needed.
    /// </summary>
    public void Bounce_Light_End(bool finished)
    {
        var needToTurn = NeedsTurning();
        Character.Movement.State.IsBouncing = false;
        if(Character.Controller.StunTime > 0)
        {
            LayingOnGround_Start(!bounceLightOnBack);
        }
        else StandUp_Start(!bounceLightOnBack, needToTurn);
    }

    /// <summary>
    /// A needed turn uses the reverse stand-up and flips the character before playing; clip1 stands
    /// up from the belly and clip2 from the back.
    /// </summary>
    public void StandUp_Start(bool isOnBelly, bool needTurn)
    {
        var standUpMoveInfo = needTurn ? _basicMoves.bm_standUpReverse : _basicMoves.bm_standUp;
        if (needTurn)
            Character.Flip();
        if (isOnBelly)
        {
            PlayBasicMove(standUpMoveInfo);
        }
        else
        {
            PlayBasicMove(standUpMoveInfo, 2);
        }
    }


    /// <summary>
    /// Off the ground, the character falls using the angle between the pelvis up vector and the
    /// right axis. Vector3.Angle returns 0 to 180, so this call always counts as a fall on the
    /// back. On the ground, once stun is over, it stands up from the pose of the current clip,
    /// clip1 being the belly.
    /// </summary>
    public void LayingOnGround_Update()
    {
        if (!Character.Movement.State.IsGrounded)
        {
            float angle = Vector3.Angle(new Vector3(Character.charPelvis.up.x, Character.charPelvis.up.y, 0),
                Vector3.right);
            Character.MovesHelper.FallDown(angle);
        }
        else if (Character.Controller.StunTime <= 0)
        {
            var needToTurn = NeedsTurning();
            StandUp_Start(Character.MecanimHelper.CurrentAnimationData.clip == _basicMoves.bm_layingOnGround.clip1, needToTurn);
        }
    }

    #endregion

    #region Array Helper

    /// <summary>
    /// Returns a2's matching items when every item of a1 appears in a2 in the same order, otherwise
    /// null; a null array also gives null. [A, C] against [A, B, C] gives [A, C], and [C, A] gives
    /// null. Because the search stays on the last match, [A, A] against [A] gives [A, A], and an
    /// empty a1 gives an empty array.
    /// </summary>
    private T[] ArrayIntersect<T>(T[] a1, T[] a2)
    {
        // if one array is null, return null
        if (a1 == null || a2 == null) return null;

        // declare test variables
        EqualityComparer<T> comparer = EqualityComparer<T>.Default;
        List<T> result = new List<T>();
        int j = 0;

        // outer loop:  go through each item in first array
        for (int i = 0; i < a1.Length; i++)
        {
            // inner loop:  for each item in first array, go through items in second array (starting
            // at last match)
            bool a1ItemFound = false;
            for (; j < a2.Length; j++)
            {
                // if item in first array matches item in second array:
                //   store in result
                //   keep current position in second array
                //   break out of loop to check next item in first array
                if (comparer.Equals(a1[i], a2[j]))
                {
                    result.Add(a2[j]);
                    a1ItemFound = true;
                    break;
                }
            }

            // if no match found for item in first array, return null
            if (!a1ItemFound) return null;
        }
        return result.ToArray();
    }

    /// <summary>
    /// True for the same reference, including both null, or for equal lengths with element-wise
    /// default equality; a single null gives false.
    /// </summary>
    private bool ArraysEqual<T>(T[] a1, T[] a2)
    {
        if (ReferenceEquals(a1, a2))
            return true;

        if (a1 == null || a2 == null)
            return false;

        if (a1.Length != a2.Length)
            return false;

        EqualityComparer<T> comparer = EqualityComparer<T>.Default;
        for (int i = 0; i < a1.Length; i++)
        {
            if (!comparer.Equals(a1[i], a2[i])) return false;
        }
        return true;
    }

    #endregion

    public class CustomMoveInfoHolder
    {
        public ICustomMoveLogic customMoveLogic;
        public MoveInfo moveInfo;
    }

    /// <summary>
    /// Selects which input flag TestMoveExecution requires: onPressExecution, onReleaseExecution
    /// or, for held buttons, onButtonDownExecution with the dash and press-offset fallbacks.
    /// </summary>
    public enum ButtonInputType
    {
        OnButtonPressed = 0,
        OnButtonRelease,
        OnHoldButtonDown
    }

    }
