/*
 * Drives a computer-controlled fighter by turning fuzzy-inference output into frames of simulated
 * controller input. On a timer, UpdateFuzzyLogic picks the nearest enemy. RequestAIUpdate then
 * measures both characters into FuzzyInput, feeds those values to the inference engine and asks
 * for the outputs of the reactions that currently validate. On each input step, DoInputUpdate
 * calls ChooseMovement, which weights those outputs and the attack moves and draws one at random.
 * The choice becomes either a single path-following or DI frame, or a list of button arrays that
 * is expanded into queued InputEvents frames for GetCurrentFrame to hand out. Frames and
 * MovementInfo objects are pooled, and Initialize must run first because it builds the pools, the
 * shared input lists and the rule engine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AForge.Fuzzy;
using AI4Unity.Fuzzy;
using static Pathfinding;
using UnityEngine;

/// <summary>
/// Keeps decision timing, path timing, a ramped stick value and pooled buffers from one call to the
/// next, so one instance serves the single AIController passed to Initialize.
/// </summary>
public class FuzzyAI
{
	/// <summary>
	/// A candidate reaction name or move name together with the weight it gets in the random draw.
	/// Instances are recycled through movementInfoCache, so a reference must not be kept after it
	/// has been returned to the pool.
	/// </summary>
	protected class MovementInfo
	{
		/// <summary>
		/// Holds either a reaction name, which CompareAiReaction tests by prefix, or a move name,
		/// which GetSimulatedInputForMove matches exactly against the character's move list.
		/// </summary>
		public string name;

		/// <summary>
		/// Relative chance in ChooseMovement's roulette draw; comparer sorts candidates from high
		/// to low weight before the draw.
		/// </summary>
		public float weight;

		/// <summary>
		/// Set to true for attack-move candidates built in AddValidMoves.
		/// </summary>
		public bool turnToFaceOpponent;

		public MovementInfo(string name, float weight = 0f, bool turnToFaceOpponent = false)
		{
			this.name = name;
			this.turnToFaceOpponent = turnToFaceOpponent;
			this.weight = weight;
		}
	}

	/// <summary>
	/// Crisp measurements of one character relative to another, filled by GetFuzzyInput and passed
	/// to the inference engine one by one. Boolean-like fields use 0 for true and 1 for false.
	/// </summary>
	protected class FuzzyInput
	{
		/// <summary>
		/// 0 while a move is playing and 1 otherwise; the attack fields that follow stay at
		/// float.MinValue when no move plays.
		/// </summary>
		public float attacking;

		public float attackType;

		public float attackDamage;

		public float attackRage;

		public float attackHitConfirm;

		public float attackStartupSpeed;

		public float attackRecoverySpeed;

		public float attackHitType;

		public float attackFrameData;

		/// <summary>
		/// Built from the per-axis distances, each capped at 100, so it cannot exceed about 141.4.
		/// </summary>
		public float characterDistance;

		/// <summary>
		/// Distance from the character to its controller's CustomTargetPoint, not to the opponent.
		/// </summary>
		public float characterDistanceCustomPoint;

		public float characterKeepAtPoint;

		public float characterDistanceVertical;

		public float characterDistanceHorizontal;

		/// <summary>
		/// 0 when the character is flat down, 1 otherwise.
		/// </summary>
		public float characterDown;

		/// <summary>
		/// Controller damage divided by 300, so 150 damage reads as 0.5.
		/// </summary>
		public float characterDamage;

		/// <summary>
		/// Direction code: 0 for positive x speed, 1 for about zero, 2 for negative x speed. The
		/// matching speed field holds the absolute value; vertical movement uses the same codes.
		/// </summary>
		public float characterHorizontalMovement;

		public float characterVerticalMovement;

		public float characterHorizontalMovementSpeed;

		public float characterVerticalMovementSpeed;

		public float characterStunned;

		/// <summary>
		/// Number of jumps still available, passed through unchanged.
		/// </summary>
		public float jumpCount;

		/// <summary>
		/// Result of CharacterNotSafe2: 1 when solid navigation cells lie on both sides of the
		/// character, otherwise 0.
		/// </summary>
		public float characterNotSafe;

		public float underMainPlatform;

		public float rage;

		/// <summary>
		/// Degrees from 0 to 360, measured from the facing direction to the opponent. 0 means
		/// straight ahead whichever way the character faces.
		/// </summary>
		public float relativeOrientationAngle;

		/// <summary>
		/// Degrees from 0 to 360 of the character's position as seen from the world origin. Within
		/// about 0.32 units of the origin it reads 90.
		/// </summary>
		public float stageOrientationAngle;

		public float stunTime;

		/// <summary>
		/// 0 when this character's AI path is complete and 1 when it is not. Characters without an
		/// AIController get 0.
		/// </summary>
		public float pathCompleted;

		public float comboBreakerPossible;

		public float airDashPerformed;

		public float characterFrozen;

		public float customTargetValid;
	}

	/// <summary>
	/// Lock and state flags read once per decision, so ValidateReaction can test many reactions
	/// without reading the character again.
	/// </summary>
	private struct MoveValidationState
	{
		/// <summary>
		/// True under the global movement lock, or when the playing move locks input and has no
		/// frame links to chain into.
		/// </summary>
		public bool attackMovesLocked;

		public bool basicMovesLocked;

		public bool isAttacking;

		/// <summary>
		/// Set only when the profile forbids input while down; when that input is allowed, this
		/// stays false even while the character is down.
		/// </summary>
		public bool isDown;

		/// <summary>
		/// Follows the same rule as isDown, with stun taken to mean a StunTime above zero.
		/// </summary>
		public bool isStunned;

		public bool canEnterRage;

		public bool canComboBreak;

		public bool isJumping;

		public bool isLandingOrTakingOff;

		public bool isOpponentDown;

		public bool isOpponentStunned;
	}

	/// <summary>
	/// Time.time of the last fuzzy request. UpdateFuzzyLogic waits until more than
	/// timeBetweenDecisions has passed since then.
	/// </summary>
	protected float timeLastDecision;

	/// <summary>
	/// Chooses which platform edge WalkAround heads for. It toggles once the previous walk path is
	/// done.
	/// </summary>
	private bool walkingLeft = true;

	/// <summary>
	/// Set once a WalkAround path is ready, so the edge toggle waits until a real destination has
	/// been reached.
	/// </summary>
	private bool walkDestinationSet;

	/// <summary>
	/// Prebuilt button sequences. Their entries share array instances and the lists are handed
	/// straight to DoInputUpdate, so they must not be edited after Initialize.
	/// </summary>
	protected List<InputButton[]> idleSimulatedInput;

	protected List<InputButton[]> idleOneFrameSimulatedInput;

	protected List<InputButton[]> jumpBackwardSimulatedInput;

	protected List<InputButton[]> jumpForwardSimulatedInput;

	protected List<InputButton[]> jumpStraightSimulatedInput;

	protected List<InputButton[]> comboBreakSimulatedInput;

	protected List<InputButton[]> flipSimulatedInput;

	protected Vector3? previousPositionSelf;

	protected Vector3? previousPositionOpponent;

	/// <summary>
	/// Candidate list rebuilt in ChooseMovement. AddValidMoves appends attack moves after whatever
	/// is already there and remembers where its own entries start.
	/// </summary>
	protected List<MovementInfo> movements;

	private BrawlerCharacter currentOpponent;

	private AIController self;

	protected LinguisticVariable damageVar;

	protected LinguisticVariable rageVar;

	/// <summary>
	/// Maps reaction names to fuzzy output values filled by SyncCalculateOutputs. AddValidMoves
	/// reads it with the indexer, so every output of an enabled filter has to be requested in
	/// RequestAIUpdate.
	/// </summary>
	private Dictionary<string, float> aiOutput;

	/// <summary>
	/// Null until rules are generated or after generation fails; while it is null, DoInputUpdate
	/// only clears the frame queue.
	/// </summary>
	private InferenceSystemThread inferenceEngine;

	/// <summary>
	/// Shared empty button array used as a no-input frame in the padded sequences.
	/// </summary>
	protected InputButton[] noButtonsPressed = new InputButton[0];

	protected AIInfo aiInfo;

	protected float distanceToPlatformSelf;

	protected float distanceToPlatformOpponent;

	/// <summary>
	/// Starts at -1, so the first CalculatePath call goes through as soon as Time.time + 1 exceeds
	/// timeBetweenPathCalculations.
	/// </summary>
	private float lastPathCalulationAt = -1f;

	/// <summary>
	/// Output names to compute for the current decision, cleared and rebuilt in RequestAIUpdate.
	/// </summary>
	private HashSet<string> requestedOutputs = new HashSet<string>();

	/// <summary>
	/// Reused buffers for GetFuzzyInput, one for each side, so no FuzzyInput is allocated per
	/// decision.
	/// </summary>
	private FuzzyInput selfInput = new FuzzyInput();

	private FuzzyInput opponentInput = new FuzzyInput();

	/// <summary>
	/// Sorts candidates by weight, highest first: weights 0.2, 0.7 and 0.5 become 0.7, 0.5 and 0.2.
	/// </summary>
	private Comparison<MovementInfo> comparer = delegate(MovementInfo move1, MovementInfo move2)
	{
		return move2.weight.CompareTo(move1.weight);
	};

	/// <summary>
	/// Name of the reaction whose frames were queued last. DoInputUpdate uses it to decide whether
	/// those queued frames may be interrupted.
	/// </summary>
	private string lastMovementName;

	private long lastMoveAtFrame;

	/// <summary>
	/// Axis ramp rate per second: the sprint threshold divided by the sprint reaction time plus one
	/// input step.
	/// </summary>
	private float joystickWalkMaxIncrement;

	/// <summary>
	/// Ramped horizontal axis value that SetRunWalk carries from frame to frame.
	/// </summary>
	private float horizontalAxisValue;

	/// <summary>
	/// Number of rest frames after a move, taken from the larger of the action and decision times.
	/// </summary>
	private int framesAfterMove;

	private float timeBetweenDecisions;

	/// <summary>
	/// framesAfterMove copies of the empty input, appended after an attack's buttons.
	/// </summary>
	private List<InputButton[]> emptyFramesBetweenMoves;

	/// <summary>
	/// Ground cell under the respawn point, used as the GoToSafety goal. When it is null,
	/// GoToSafety looks the cell up again on each request.
	/// </summary>
	private NavCell gotoSafetyCell;

	/// <summary>
	/// All values of Orientation and CharacterDistance, cached once for the filter loops in
	/// AddValidMoves.
	/// </summary>
	private Orientation[] orientations;

	private CharacterDistance[] characterDistances;

	/// <summary>
	/// Behaviour most recently set through the public ChangeBehaviour.
	/// </summary>
	private AIBehavior currentAiBehaviour;

	/// <summary>
	/// Probability, tested against Random.value, that ChooseMovement keeps only the top-weighted
	/// candidates.
	/// </summary>
	private float newRuleCompliance;

	/// <summary>
	/// Share of weight given to attacks; ChooseMovement gives basic movement 1 minus this value.
	/// </summary>
	private float attackWeight;

	/// <summary>
	/// Halved and used in place of attackWeight while this character is mid-move against a stunned
	/// opponent.
	/// </summary>
	private float newComboEfficiency;

	private bool noStaticGoToSafety;

	/// <summary>
	/// Pool of reusable input frames, each sized to the character's input references.
	/// </summary>
	private Queue<InputEvents[]> aiInputCache;

	/// <summary>
	/// Pool of reusable MovementInfo objects for the candidate lists.
	/// </summary>
	private Queue<MovementInfo> movementInfoCache;

	/// <summary>
	/// Frames waiting to be played, oldest first; GetCurrentFrame takes them from the front.
	/// </summary>
	public Queue<InputEvents[]> cachedInput;

	/// <summary>
	/// Set when a Flip sequence is queued, so Flip is not chosen again until the turn starts or the
	/// queue is cleared.
	/// </summary>
	private bool turnInputCached;

	/// <summary>
	/// Marks that the one-frame axis drop for a sprint start has been sent, so it is not repeated
	/// while the stick stays past the threshold.
	/// </summary>
	private bool sprintStartLastFrame;

	/// <summary>
	/// Positions at the last fuzzy request. The next request divides the displacement since then by
	/// timeBetweenDecisions to get a speed.
	/// </summary>
	private Vector3 lastPositionSelf;

	private Vector3 lastPositionOponnent;

	/// <summary>
	/// Read by SetRunWalk, which ramps faster and triggers the sprint start when this is true.
	/// </summary>
	public bool ShouldRun { get; set; }

	public AIInfo AIInfo => aiInfo;

	public InputButton[] NoButtonPressed => noButtonsPressed;

	public AIBehavior CurrentAiBehaviour => currentAiBehaviour;

	/// <summary>
	/// Must run before any update. SetAIInformation comes before SetupDifficulty because
	/// SetupDifficulty reads aiInfo, and SetupDifficulty comes before the sequences below because
	/// they use framesAfterMove.
	/// </summary>
	public void Initialize(AIController selfController, AIInfo aiInfo)
	{
		aiOutput = new Dictionary<string, float>(120);
		self = selfController;
		SetAIInformation(aiInfo);
		cachedInput = new Queue<InputEvents[]>(500);
		movements = new List<MovementInfo>(500);
		SetupDifficulty();
		// Take-off clip length in frames at 60 per second, plus one: a 0.1 s clip gives 6 + 1 = 7
		// frames of held jump.
		int takeOffFrames = Mathf.RoundToInt(self.Character.MovesHelper.BasicMoves.bm_takeOff.clip1.length * 60f) + 1;
		// Rest frames after a jump, at least one: 0.1 s at an input step of 1/60 s gives 6 + 1 =
		// 7.
		int actionFrames = Mathf.Max(1, Mathf.FloorToInt(this.aiInfo.advancedOptions.timeBetweenActions / GameplayController.InputDeltaTime) + 1);
		// Example: a threshold of 0.8, a reaction time of 0.1 s and a step of 1/60 s give 0.8 /
		// 0.1167, about 6.9 per second.
		joystickWalkMaxIncrement = GameplayController.GAMEPLAY_CONFIG.inputOptions.joystickSprintThreshold / (GameplayController.GAMEPLAY_CONFIG.inputOptions.joystickSprintReactionTime + GameplayController.InputDeltaTime);
		jumpBackwardSimulatedInput = new List<InputButton[]>();
		jumpForwardSimulatedInput = new List<InputButton[]>();
		jumpStraightSimulatedInput = new List<InputButton[]>();
		comboBreakSimulatedInput = new List<InputButton[]>();
		flipSimulatedInput = new List<InputButton[]>();
		// Combo breaking and entering rage both use this sequence: both rage buttons for one
		// frame, then framesAfterMove empty frames.
		comboBreakSimulatedInput.Add(new InputButton[2]
		{
			InputButton.RageL,
			InputButton.RageR
		});
		// Flip is two frames, the second pressing Back. GetFrameFromSimulatedInputs turns Back
		// into an axis value against the current facing.
		flipSimulatedInput.Add(new InputButton[1]);
		flipSimulatedInput.Add(new InputButton[1]
		{
			InputButton.Back
		});
		// framesAfterMove has already been set by SetupDifficulty at this point.
		for (int i = 0; i < framesAfterMove; i++)
		{
			comboBreakSimulatedInput.Add(noButtonsPressed);
		}
		// Cached so that AddValidMoves does not call Enum.GetValues on every decision.
		orientations = (Orientation[])Enum.GetValues(typeof(Orientation));
		characterDistances = (CharacterDistance[])Enum.GetValues(typeof(CharacterDistance));
		// Jumping backward starts with one frame of Back before Jump and Back are held. Jumping
		// forward starts with a one-element frame instead.
		jumpBackwardSimulatedInput.Add(new InputButton[1]
		{
			InputButton.Back
		});
		jumpForwardSimulatedInput.Add(new InputButton[1]);
		jumpBackwardSimulatedInput.AddRange(Repeat(new InputButton[2]
		{
			InputButton.Jump,
			InputButton.Back
		}, takeOffFrames));
		jumpForwardSimulatedInput.AddRange(Repeat(new InputButton[2]
		{
			InputButton.Jump,
			InputButton.Forward
		}, takeOffFrames));
		jumpStraightSimulatedInput.AddRange(Repeat(new InputButton[1]
		{
			InputButton.Jump
		}, takeOffFrames));
		// The same number of rest frames follows each jump kind, so a jump keeps the queue busy
		// until the action time has passed.
		for (int j = 0; j < actionFrames; j++)
		{
			jumpBackwardSimulatedInput.Add(noButtonsPressed);
			jumpForwardSimulatedInput.Add(noButtonsPressed);
			jumpStraightSimulatedInput.Add(noButtonsPressed);
		}
		// Idle lasts movementDuration seconds: 0.5 s at 60 fps gives 30 empty frames.
		int frames = Mathf.FloorToInt(this.aiInfo.advancedOptions.movementDuration * (float)EntryPoint.PRELOADED_CONFIG.fps);
		idleSimulatedInput = Repeat(noButtonsPressed, frames);
		idleOneFrameSimulatedInput = new List<InputButton[]> { noButtonsPressed };
		// A null slot in the move list drops the idle and jump sequences. DoInputUpdate then
		// queues nothing for those reactions, while other reactions keep working.
		for (int k = 0; k < self.Character.MovesHelper.Moves.Length; k++)
		{
			MoveInfo moveInfo = self.Character.MovesHelper.Moves[k];
			if (moveInfo == null)
			{
				Debug.LogError("Move not found at: " + self.Character.HeroInfo.CharacterId);
				idleSimulatedInput = null;
				jumpBackwardSimulatedInput = null;
				jumpForwardSimulatedInput = null;
				jumpStraightSimulatedInput = null;
			}
		}
		// This lookup passes onlyGround false. If it finds no cell, CalculatePath repeats the
		// lookup with onlyGround true on each GoToSafety request.
		gotoSafetyCell = ManagerBase<LevelSetup>.Instance.pathfinding.grid.GetGroundCellUnderPosition(ManagerBase<LevelSetup>.Instance.playerRespawnPoint.position, onlyGround: false);
		if (gotoSafetyCell == null)
		{
			noStaticGoToSafety = true;
		}
		// The pools are filled last because they size their frames from self.Input.
		InitializeFrameCache();
		InitializeMovementInfoCache();
	}

	/// <summary>
	/// Fills the frame pool up front so that early decisions reuse frames instead of allocating
	/// them. Each frame carries the input type of the matching reference, in the same order.
	/// </summary>
	private void InitializeFrameCache()
	{
		aiInputCache = new Queue<InputEvents[]>(Consts.AI_INPUT_CACHE_SIZE);
		int referenceCount = self.Input.InputReferences.Length;
		for (int i = 0; i < Consts.AI_INPUT_CACHE_SIZE; i++)
		{
			InputEvents[] frame = new InputEvents[referenceCount];
			for (int j = 0; j < referenceCount; j++)
			{
				frame[j].inputType = self.Input.InputReferences[j].inputType;
			}
			aiInputCache.Enqueue(frame);
		}
	}

	/// <summary>
	/// Prefills the MovementInfo pool; the placeholder name "NONE" is overwritten when an object is
	/// taken out.
	/// </summary>
	private void InitializeMovementInfoCache()
	{
		movementInfoCache = new Queue<MovementInfo>(Consts.AI_MOVEMENTINFO_CACHE_SIZE);
		for (int i = 0; i < Consts.AI_MOVEMENTINFO_CACHE_SIZE; i++)
		{
			movementInfoCache.Enqueue(new MovementInfo("NONE"));
		}
	}

	/// <summary>
	/// Recomputes the difficulty-driven timings and rebuilds the rule engine, since
	/// GenerateInferenceSystem takes the current difficulty.
	/// </summary>
	public void UpdateDifficulty()
	{
		SetupDifficulty();
		SetAIInformation(aiInfo);
	}

	/// <summary>
	/// Each setting takes the difficulty's value when its override flag is on, otherwise the
	/// profile's value.
	/// </summary>
	private void SetupDifficulty()
	{
		timeBetweenDecisions = (self.Difficulty.overrideTimeBetweenDecisions ? self.Difficulty.timeBetweenDecisions : aiInfo.advancedOptions.timeBetweenDecisions);
		float timeBetweenActions = (self.Difficulty.overrideTimeBetweenActions ? self.Difficulty.timeBetweenActions : aiInfo.advancedOptions.timeBetweenActions);
		// Example: 0.1 s between actions and 0.25 s between decisions at 60 fps give ceil(15) = 15
		// rest frames.
		framesAfterMove = Mathf.CeilToInt(Mathf.Max(timeBetweenActions, timeBetweenDecisions) * (float)EntryPoint.PRELOADED_CONFIG.fps);
		// Rebuilt from scratch on each difficulty change; GetSimulatedInputForMove copies its
		// entries, so sequences built earlier keep their old length.
		emptyFramesBetweenMoves = new List<InputButton[]>(framesAfterMove);
		for (int i = 0; i < framesAfterMove; i++)
		{
			emptyFramesBetweenMoves.Add(noButtonsPressed);
		}
		newRuleCompliance = (self.Difficulty.overrideRuleCompliance ? self.Difficulty.ruleCompliance : aiInfo.advancedOptions.ruleCompliance);
		attackWeight = (self.Difficulty.overrideAggressiveness ? self.Difficulty.aggressiveness : aiInfo.advancedOptions.aggressiveness);
		newComboEfficiency = (self.Difficulty.overrideComboEfficiency ? self.Difficulty.comboEfficiency : aiInfo.advancedOptions.comboEfficiency);
	}

	/// <summary>
	/// Takes a frame from the pool, or builds one with the reference input types when the pool is
	/// empty, and resets every event before returning it. The pool can grow past its first size as
	/// more frames come back than were taken out.
	/// </summary>
	public InputEvents[] GetEmptyFrame()
	{
		InputEvents[] frame;
		if (aiInputCache.Count > 0)
		{
			frame = aiInputCache.Dequeue();
		}
		else
		{
			frame = new InputEvents[self.Input.InputReferences.Length];
			for (int i = 0; i < frame.Length; i++)
			{
				frame[i].inputType = self.Input.InputReferences[i].inputType;
			}
		}
		for (int j = 0; j < frame.Length; j++)
		{
			frame[j].Reset();
		}
		return frame;
	}

	/// <summary>
	/// Puts a frame back without resetting it; GetEmptyFrame does the reset when the frame is
	/// handed out again.
	/// </summary>
	public void ReturnInputFrameToCache(InputEvents[] frame)
	{
		aiInputCache.Enqueue(frame);
	}

	/// <summary>
	/// Reuses a pooled object when one is available and overwrites all three fields, so no value
	/// from earlier use carries over.
	/// </summary>
	protected MovementInfo GetMovementInfo(string name, float weight, bool turnToFaceOpponent = false)
	{
		MovementInfo movementInfo;
		if (movementInfoCache.Count > 0)
		{
			movementInfo = movementInfoCache.Dequeue();
			movementInfo.name = name;
			movementInfo.weight = weight;
			movementInfo.turnToFaceOpponent = turnToFaceOpponent;
		}
		else
		{
			movementInfo = new MovementInfo(name, weight, turnToFaceOpponent);
		}
		return movementInfo;
	}

	/// <summary>
	/// The caller must stop using the object, because the next GetMovementInfo may overwrite it.
	/// </summary>
	protected void ReturnMovementInfoToCache(MovementInfo mInfo)
	{
		movementInfoCache.Enqueue(mInfo);
	}

	/// <summary>
	/// Plays queued frames in order and hands out a fresh empty frame, meaning no input, once the
	/// queue is empty. Frames leave here without returning; ReturnInputFrameToCache is the way back
	/// into the pool.
	/// </summary>
	public InputEvents[] GetCurrentFrame()
	{
		if (cachedInput.Count > 0)
		{
			return cachedInput.Dequeue();
		}
		return GetEmptyFrame();
	}

	/// <summary>
	/// The list holds the same array reference frames times, so editing one entry changes all of
	/// them.
	/// </summary>
	protected virtual List<InputButton[]> Repeat(InputButton[] originalInput, int frames)
	{
		List<InputButton[]> list = new List<InputButton[]>(frames);
		for (int i = 0; i < frames; i++)
		{
			list.Add(originalInput);
		}
		return list;
	}

	/// <summary>
	/// Runs once per input step: refresh the decision if one is due, pick a movement, then rebuild
	/// the frame queue unless the current queue should keep playing.
	/// </summary>
	public void DoInputUpdate()
	{
		if (inferenceEngine != null && self.Character.gameObject.activeInHierarchy)
		{
			UpdateFuzzyLogic();
			self.aiDebugger = string.Empty;
			InputEvents[] frame = null;
			MovementInfo chosenMovement = ChooseMovement(self, currentOpponent, GameplayController.InputDeltaTime);
			// Queued frames keep playing when neither the last nor the new choice is a special, or
			// when the last was a recovery. Example: a queued 30-frame jump continues and new
			// picks are discarded, but a MoveCloser pick replaces it at once.
			if (cachedInput.Count > 0 && ((!IsMoveSpecialMove(lastMovementName) && !IsMoveSpecialMove(chosenMovement.name)) || IsMoveRecovery(lastMovementName)))
			{
				ReturnMovementInfoToCache(chosenMovement);
				return;
			}
			// Stale frames go back to the pool before the new choice is queued.
			ClearCachedFrames();
			lastMovementName = chosenMovement.name;
			// Specials produce one frame per update, so they are decided again on every step while
			// they stay chosen.
			if (IsMoveSpecialMove(chosenMovement.name))
			{
				frame = GetEmptyFrame();
				CalculateSpecialMoveFrame(chosenMovement, ref frame);
				cachedInput.Enqueue(frame);
			}
			else
			{
				List<InputButton[]> simulatedInputForMove = GetSimulatedInputForMove(chosenMovement);
				// Cancels any current path so a button sequence does not mix with path following.
				// Idle_TestGoToSafety then starts a GoToSafety path while it idles.
				self.Input.PathFindingAgent.CancelCurrentPath();
				if (chosenMovement.name == AIReaction.Idle_TestGoToSafety)
				{
					CalculatePath(AIReactionType.GoToSafety, currentOpponent);
				}
				// A null list, dropped in Initialize, and an empty list, from an unknown move,
				// both queue nothing, so the next update decides again.
				if (simulatedInputForMove != null && simulatedInputForMove.Count > 0)
				{
					for (int i = 0; i < simulatedInputForMove.Count; i++)
					{
						frame = GetEmptyFrame();
						GetFrameFromSimulatedInputs(simulatedInputForMove[i], ref frame);
						// A frame with no horizontal input passes through SetRunWalk unchanged but
						// resets its ramp state.
						SetRunWalk(frame, ShouldRun);
						cachedInput.Enqueue(frame);
					}
				}
			}
			// The chosen object goes back to the pool once its name has been used.
			ReturnMovementInfoToCache(chosenMovement);
		}
		else
		{
			ClearCachedFrames();
		}
		// Once the turn has begun, Flip may be chosen again.
		if (self.Character.BehaviourState.IsTurning)
		{
			turnInputCached = false;
		}
	}

	/// <summary>
	/// Returns every queued frame to the pool. It also clears the Flip flag, because any queued
	/// Flip frames are now gone.
	/// </summary>
	private void ClearCachedFrames()
	{
		while (cachedInput.Count > 0)
		{
			ReturnInputFrameToCache(cachedInput.Dequeue());
		}
		turnInputCached = false;
	}

	/// <summary>
	/// Maps a choice to its button list. Named moves are built into the shared sequence buffer,
	/// which the next call clears, so the caller has to use the result first.
	/// </summary>
	private List<InputButton[]> GetSimulatedInputForMove(MovementInfo chosenMovement)
	{
		// Tested in this order with CompareAiReaction, so the first reaction whose first three
		// characters match wins.
		if (CompareAiReaction(chosenMovement.name, AIReaction.Idle))
		{
			return idleSimulatedInput;
		}
		if (CompareAiReaction(chosenMovement.name, AIReaction.Idle_TestGoToSafety))
		{
			return idleSimulatedInput;
		}
		if (CompareAiReaction(chosenMovement.name, AIReaction.JumpBackward))
		{
			return jumpBackwardSimulatedInput;
		}
		if (CompareAiReaction(chosenMovement.name, AIReaction.JumpForward))
		{
			return jumpForwardSimulatedInput;
		}
		if (CompareAiReaction(chosenMovement.name, AIReaction.JumpStraight))
		{
			return jumpStraightSimulatedInput;
		}
		// Recover, Evade and the air dash are built into the shared simulatedInputs buffer by
		// GetSimulatedInput.
		if (CompareAiReaction(chosenMovement.name, AIReaction.PlayMove_Recover))
		{
			return GetSimulatedInput(AIReactionType.Recover, self.Character, currentOpponent);
		}
		if (CompareAiReaction(chosenMovement.name, AIReaction.PlayMove_Evade))
		{
			return GetSimulatedInput(AIReactionType.Evade, self.Character, currentOpponent);
		}
		if (CompareAiReaction(chosenMovement.name, AIReaction.PlayMove_ComboBreaker))
		{
			return comboBreakSimulatedInput;
		}
		if (CompareAiReaction(chosenMovement.name, AIReaction.PlayMove_AirDashTowardsTarget))
		{
			return GetSimulatedInput(AIReactionType.AirDashTowardsTarget, self.Character, currentOpponent);
		}
		// Entering rage reuses the combo breaker's button sequence.
		if (CompareAiReaction(chosenMovement.name, AIReaction.PlayMove_EnterRage))
		{
			return comboBreakSimulatedInput;
		}
		// Marks Flip as queued, so ValidateReaction rejects another Flip until the turn starts.
		if (CompareAiReaction(chosenMovement.name, AIReaction.Flip))
		{
			turnInputCached = true;
			return flipSimulatedInput;
		}
		if (CompareAiReaction(chosenMovement.name, AIReaction.Idle_OneFrame))
		{
			return idleOneFrameSimulatedInput;
		}
		// Any other name is treated as a move name and looked up exactly in the character's move
		// list.
		MoveInfo moveInfo = null;
		int chargeFrames = 0;
		sequence.Clear();
		for (int i = 0; i < self.Character.MovesHelper.Moves.Length; i++)
		{
			if (chosenMovement.name == self.Character.MovesHelper.Moves[i].moveName)
			{
				moveInfo = self.Character.MovesHelper.Moves[i];
				break;
			}
		}
		// Only the move's first input is used. A missing move, or one with no buttons, returns the
		// buffer empty after the clear above.
		if ((bool)moveInfo && moveInfo.inputs.Length > 0 && moveInfo.inputs[0].buttonExecution.Length > 0)
		{
			MoveInput moveInput = moveInfo.inputs[0];
			// For charge moves, the buttons are repeated enough frames to land midway in the
			// charge window, minus the time already held.
			if (moveInfo.chargeMove)
			{
				InputButton[] chargeInput = new InputButton[moveInput.buttonExecution.Length];
				for (int j = 0; j < moveInput.buttonExecution.Length; j++)
				{
					InputButton inputButton = moveInput.buttonExecution[j];
					chargeInput[j] = inputButton;
					float heldTime = 0f;
					// LastInputs slots 0 to 3 are read as Forward, Back, Up and Down. When the
					// matching direction is held, its axis hold time counts.
					if (inputButton == InputButton.Back)
					{
						if (self.Input.LastInputs[1].button)
						{
							heldTime = self.Input.HorizontalAxis.heldDown;
						}
					}
					else if (inputButton == InputButton.Forward)
					{
						if (self.Input.LastInputs[0].button)
						{
							heldTime = self.Input.HorizontalAxis.heldDown;
						}
					}
					else if (inputButton == InputButton.Up)
					{
						if (self.Input.LastInputs[2].button)
						{
							heldTime = self.Input.VerticalAxis.heldDown;
						}
					}
					else if (inputButton == InputButton.Down)
					{
						if (self.Input.LastInputs[3].button)
						{
							heldTime = self.Input.VerticalAxis.heldDown;
						}
					}
					else
					{
						// Other buttons read their hold time from the first button reference wired
						// to the same engine button.
						for (int i = 0, referenceCount = self.Input.InputReferences.Length; i < referenceCount; i++)
						{
							RewiredInputReference rewiredInputReference = self.Input.InputReferences[i];
							if (rewiredInputReference.inputType == InputType.Button && rewiredInputReference.engineRelatedButton == (int)inputButton)
							{
								heldTime = rewiredInputReference.heldDown;
								break;
							}
						}
					}
					if (chargeFrames == 0 || heldTime < (float)chargeFrames)
					{
						chargeFrames = Mathf.FloorToInt(heldTime * (float)EntryPoint.PRELOADED_CONFIG.fps);
					}
				}
				// Example: a start frame of 10 and an end frame of 30 give a midpoint of 20; with
				// 6 frames already held, the charge adds 14 frames. A result of zero or less adds
				// none.
				chargeFrames = (moveInfo.endChargeFrame + moveInfo.startChargeFrame) / 2 - chargeFrames;
				for (int k = 0; k < chargeFrames; k++)
				{
					sequence.Add(chargeInput);
				}
			}
			// Auto-orienting moves get Forward swapped for Back when the opponent is behind,
			// because GetFrameFromSimulatedInputs resolves Forward against the current facing.
			if (moveInfo.autoOrientate)
			{
				// The opponent counts as behind when the sign of the x gap differs from the sign
				// of the facing x; Mathf.Sign treats a zero gap as positive.
				bool opponentBehind = Mathf.Sign(currentOpponent.Movement.CurrentPosition.x - self.Character.Movement.CurrentPosition.x) != Mathf.Sign(self.Character.XFrom.forward.x);
				if (opponentBehind && moveInfo.inputs.Length > 0)
				{
					InputButton[] orientedInput = new InputButton[moveInput.buttonExecution.Length];
					for (int l = 0; l < moveInput.buttonExecution.Length; l++)
					{
						if (moveInput.buttonExecution[l] == InputButton.Forward)
						{
							orientedInput[l] = InputButton.Back;
						}
						else
						{
							orientedInput[l] = moveInput.buttonExecution[l];
						}
					}
					sequence.Add(orientedInput);
				}
				else
				{
					sequence.Add(moveInput.buttonExecution);
				}
			}
			else
			{
				sequence.Add(moveInput.buttonExecution);
			}
			// Rest frames follow the move, so the queue stays busy and the next decision waits for
			// it.
			sequence.AddRange(emptyFramesBetweenMoves);
		}
		return sequence;
	}

	/// <summary>
	/// Throttles decisions: it picks the nearest opponent again and reruns inference only after
	/// timeBetweenDecisions. The time is stamped even when no opponent is found, so the search is
	/// not repeated every frame.
	/// </summary>
	private void UpdateFuzzyLogic()
	{
		if (self.Input.InputReferences != null && Time.time - timeLastDecision > timeBetweenDecisions)
		{
			currentOpponent = GetBestOpponent();
			if ((bool)currentOpponent)
			{
				RequestAIUpdate(self, currentOpponent);
				// Stored after the request, so the next request measures displacement over one
				// decision period: 2 units in 0.25 s reads as a speed of 8.
				lastPositionSelf = self.Character.Movement.CurrentPosition;
				lastPositionOponnent = currentOpponent.Movement.CurrentPosition;
			}
			timeLastDecision = Time.time;
		}
	}

	/// <summary>
	/// Pushes the horizontal axis toward the opponent only when the character faces away; when both
	/// x positions match, nothing is set.
	/// </summary>
	private void TurnToFaceOpponent(ref InputEvents[] frame)
	{
		float horizontalDistance = currentOpponent.Movement.CurrentPosition.x - self.Character.Movement.CurrentPosition.x;
		if (horizontalDistance < 0f && self.Character.IsFacingRight)
		{
			int referencesIndex = self.Input.GetReferencesIndex(self.Input.HorizontalAxis);
			frame[referencesIndex].Update(InputType.HorizontalAxis, -1f);
		}
		if (horizontalDistance > 0f && !self.Character.IsFacingRight)
		{
			int referencesIndex2 = self.Input.GetReferencesIndex(self.Input.HorizontalAxis);
			frame[referencesIndex2].Update(InputType.HorizontalAxis, 1f);
		}
	}

	/// <summary>
	/// Walks down from the cell at the position until it reaches a Ground or OneWay cell, and
	/// returns null when no such cell turns up.
	/// </summary>
	private NavCell GetGroundedCellUnderPosition(Vector3 position)
	{
		NavCell cell = ManagerBase<LevelSetup>.Instance.pathfinding.grid.GetCellAfterWorldCoordinates(position, out var _, out var _, false);
		while (cell != null && cell.celType != NavCellType.Ground && cell.celType != NavCellType.OneWay)
		{
			cell = ManagerBase<LevelSetup>.Instance.pathfinding.grid.GetNeighbour(cell, NavDir.Down);
		}
		return cell;
	}

	private float GetDistanceNormalized(int endJumpCounter, int multijumps, int jumpHeight, int endJumpLength)
	{
		return 0f;
	}

	/// <summary>
	/// Turns one button array into one frame. Directions become axis values. Other buttons are
	/// pressed on the first reference whose engineRelatedButton equals the button's integer value,
	/// and a button with no such reference is dropped.
	/// </summary>
	private void GetFrameFromSimulatedInputs(InputButton[] buttonPresses, ref InputEvents[] frame)
	{
		for (int i = 0; i < buttonPresses.Length; i++)
		{
			InputButton inputButton = buttonPresses[i];
			int referencesIndex = -1;
			switch (inputButton)
			{
			// Forward and Back depend on facing: Forward is +1 when facing right and -1 when
			// facing left. If both appear in one array, the later one wins, since they share the
			// axis.
			case InputButton.Forward:
				referencesIndex = self.Input.GetReferencesIndex(self.Input.HorizontalAxis);
				frame[referencesIndex].Update(InputType.HorizontalAxis, self.Character.IsFacingRight ? 1 : (-1));
				continue;
			case InputButton.Back:
				referencesIndex = self.Input.GetReferencesIndex(self.Input.HorizontalAxis);
				frame[referencesIndex].Update(InputType.HorizontalAxis, self.Character.IsFacingRight ? (-1) : 1);
				continue;
			case InputButton.Up:
				referencesIndex = self.Input.GetReferencesIndex(self.Input.VerticalAxis);
				frame[referencesIndex].Update(InputType.VerticalAxis, 1f);
				continue;
			case InputButton.Down:
				referencesIndex = self.Input.GetReferencesIndex(self.Input.VerticalAxis);
				frame[referencesIndex].Update(InputType.VerticalAxis, -1f);
				continue;
			}
			for (int j = 0; j < self.Input.InputReferences.Length; j++)
			{
				if (self.Input.InputReferences[j].engineRelatedButton == (int)inputButton)
				{
					frame[j] = new InputEvents(button: true);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Specials are the path-following reactions, DI and the behaviour changes. DoInputUpdate
	/// builds them one frame at a time and lets them replace queued frames.
	/// </summary>
	private bool IsMoveSpecialMove(string moveName)
	{
		if (!CompareAiReaction(moveName, AIReaction.MoveCloser) && !CompareAiReaction(moveName, AIReaction.MoveFurther) && !CompareAiReaction(moveName, AIReaction.WalkAround) && !CompareAiReaction(moveName, AIReaction.GoToSafety) && !CompareAiReaction(moveName, AIReaction.GoToCustomPoint) && !CompareAiReaction(moveName, AIReaction.DI) && !CompareAiReaction(moveName, AIReaction.ChangeBehaviour_Aggressive) && !CompareAiReaction(moveName, AIReaction.ChangeBehaviour_Any) && !CompareAiReaction(moveName, AIReaction.ChangeBehaviour_Balanced) && !CompareAiReaction(moveName, AIReaction.ChangeBehaviour_Defensive) && !CompareAiReaction(moveName, AIReaction.ChangeBehaviour_VeryAggressive))
		{
			return CompareAiReaction(moveName, AIReaction.ChangeBehaviour_VeryDefensive);
		}
		return true;
	}

	private bool IsMoveRecovery(string moveName)
	{
		return CompareAiReaction(moveName, AIReaction.PlayMove_Recover);
	}

	/// <summary>
	/// DI fills the frame through DiFrame. The path reactions request a path, subject to
	/// CalculatePath's throttle, and follow it. Behaviour changes match no branch here and leave
	/// the frame empty.
	/// </summary>
	private void CalculateSpecialMoveFrame(MovementInfo chosenMovement, ref InputEvents[] frame)
	{
		if (CompareAiReaction(chosenMovement.name, AIReaction.DI))
		{
			DiFrame(ref frame);
		}
		if (CompareAiReaction(chosenMovement.name, AIReaction.MoveCloser))
		{
			CalculatePath(AIReactionType.MoveCloser, currentOpponent);
			FollowPath(ref frame);
			SetRunWalk(frame, ShouldRun);
		}
		else if (CompareAiReaction(chosenMovement.name, AIReaction.MoveFurther))
		{
			CalculatePath(AIReactionType.MoveFurther, currentOpponent);
			FollowPath(ref frame);
			SetRunWalk(frame, ShouldRun);
		}
		else if (CompareAiReaction(chosenMovement.name, AIReaction.WalkAround))
		{
			CalculatePath(AIReactionType.WalkAround, currentOpponent);
			FollowPath(ref frame);
			SetRunWalk(frame, ShouldRun);
		}
		else if (CompareAiReaction(chosenMovement.name, AIReaction.GoToSafety))
		{
			CalculatePath(AIReactionType.GoToSafety, currentOpponent);
			FollowPath(ref frame);
			SetRunWalk(frame, ShouldRun);
		}
		else if (CompareAiReaction(chosenMovement.name, AIReaction.GoToCustomPoint))
		{
			CalculatePath(AIReactionType.GoToCustomPoint, currentOpponent);
			FollowPath(ref frame);
			SetRunWalk(frame, ShouldRun);
		}
	}

	/// <summary>
	/// Applies DI only when the character was frozen on the last frame; otherwise the frame stays
	/// empty.
	/// </summary>
	private void DiFrame(ref InputEvents[] frame)
	{
		if (GameplayController.Instance.LastFrameFrozen(self.Character))
		{
			// The difficulty's DI override is ignored in Practice mode, where the rules
			// generator's DI type applies.
			DIType diType = ((self.Difficulty.overrideDI && Singleton<MenuSelections>.Instance.GameMode != GameMode.Practice) ? self.Difficulty.diType : aiInfo.rulesGenerator.diType);
			Vector2 diDirection = Vector2.zero;
			switch (diType)
			{
			case DIType.Survivor:
				diDirection = GetSurvivolDI();
				break;
			case DIType.Combo:
				diDirection = GetComboDI(diDirection);
				break;
			case DIType.Normal:
				// Knockback shorter than 20 units (square below 400) takes combo DI, stronger
				// knockback takes survival DI: (12, 12) has a square of 288 and takes combo DI.
				if (self.LastHitData.knockback.sqrMagnitude < 400f)
				{
					diDirection = GetComboDI(diDirection);
				}
				else
				{
					diDirection = GetSurvivolDI();
				}
				break;
			case DIType.Random:
				diDirection = GetRandomDi();
				break;
			default:
				diDirection = GetDiForDirection(diType);
				break;
			}
			// Writes both axes, so a zero vector leaves the stick centred.
			int referencesIndex = self.Input.GetReferencesIndex(self.Input.HorizontalAxis);
			frame[referencesIndex].Update(InputType.HorizontalAxis, diDirection.x);
			referencesIndex = self.Input.GetReferencesIndex(self.Input.VerticalAxis);
			frame[referencesIndex].Update(InputType.VerticalAxis, diDirection.y);
		}
	}

	/// <summary>
	/// In and Out are horizontal only, toward or away from the respawn point's x. Mathf.Sign gives
	/// +1 when the x values match. Unlisted types push straight up.
	/// </summary>
	private Vector2 GetDiForDirection(DIType diTypeF)
	{
		Vector2 direction = Vector2.zero;
		switch (diTypeF)
		{
		case DIType.In:
			direction.x = Mathf.Sign(ManagerBase<LevelSetup>.Instance.playerRespawnPoint.transform.position.x - self.Character.XFrom.position.x);
			return direction;
		case DIType.Out:
			direction.x = 0f - Mathf.Sign(ManagerBase<LevelSetup>.Instance.playerRespawnPoint.transform.position.x - self.Character.XFrom.position.x);
			return direction;
		case DIType.Up:
			return Vector2.up;
		case DIType.Down:
			return Vector2.down;
		default:
			return Vector2.up;
		}
	}

	private Vector2 GetRandomDi()
	{
		// A random direction of length one.
		return UnityEngine.Random.insideUnitCircle.normalized;
	}

	/// <summary>
	/// Pushes x away from the last attacker. Math.Sign yields 0 when the x values match, whereas
	/// the Mathf.Sign fallback yields 1. With no known attacker, it points toward the respawn
	/// point's x.
	/// </summary>
	private Vector2 GetComboDI(Vector2 diDirection)
	{
		if (self._lastOpponentHitBy != null)
		{
			diDirection.x = Math.Sign(self.Character.XFrom.position.x - self._lastOpponentHitBy.XFrom.position.x);
		}
		else
		{
			diDirection.x = Mathf.Sign(ManagerBase<LevelSetup>.Instance.playerRespawnPoint.transform.position.x - self.Character.XFrom.position.x);
		}
		return diDirection;
	}

	/// <summary>
	/// Gives a vector perpendicular to the knockback and of the same length: knockback (10, 5)
	/// gives (-5, 10), and (10, -5) gives (-5, -10). Near-diagonal knockback, whose absolute
	/// components differ by 1 or less, gives zero.
	/// </summary>
	private Vector2 GetSurvivolDI()
	{
		Vector2 result = Vector2.zero;
		if (Mathf.Abs(Mathf.Abs(self.LastHitData.knockback.x) - Mathf.Abs(self.LastHitData.knockback.y)) > 1f)
		{
			result = Vector3.Cross((self.LastHitData.knockback.y > 0f) ? Vector3.forward : Vector3.back, self.LastHitData.knockback);
		}
		return result;
	}

	/// <summary>
	/// Switches to another behaviour's instruction set. None falls back to Stand; when no usable
	/// set is found, it logs an error and keeps the current profile.
	/// </summary>
	public void ChangeBehaviour(AIBehavior behaviour)
	{
		if (behaviour == AIBehavior.None)
		{
			behaviour = AIBehavior.Stand;
		}
		// Takes the first set whose behaviour matches.
		AIInstructionsSet instructionsSet = self.Character.CharacterInfo.aiInstructionsSet.FirstOrDefault((AIInstructionsSet x) => x.behavior == behaviour);
		if (instructionsSet != null && (bool)instructionsSet.aiInfo)
		{
			currentAiBehaviour = behaviour;
			AIInfo newInfo = instructionsSet.aiInfo as AIInfo;
			SetAIInformation(newInfo);
		}
		else
		{
			Debug.LogError(string.Concat(behaviour, " Not found on :", self.Character.gameObject.name));
		}
	}

	/// <summary>
	/// Matches when the first three characters of both names compare equal under string.Compare's
	/// culture-sensitive, case-sensitive rules. Reaction names therefore have to differ within
	/// their first three characters to be told apart.
	/// </summary>
	private bool CompareAiReaction(string moveName, string aiReaction)
	{
		return string.Compare(moveName, 0, aiReaction, 0, 3) == 0;
	}

	/// <summary>
	/// Path requests are throttled by timeBetweenPathCalculations, and a throttled call leaves the
	/// agent's current path in place. Chase and flee pass the opponent's grounded state as
	/// FindPath's second argument.
	/// </summary>
	public void CalculatePath(AIReactionType moveReaction, BrawlerCharacter currentOpponent)
	{
		if (Time.time - lastPathCalulationAt > aiInfo.advancedOptions.timeBetweenPathCalculations)
		{
			lastPathCalulationAt = Time.time;
			switch (moveReaction)
			{
			case AIReactionType.MoveCloser:
				self.Input.PathFindingAgent.FindPath(currentOpponent.Movement.DesiredPosition, currentOpponent.Movement.State.IsGrounded);
				break;
			case AIReactionType.MoveFurther:
			{
				Vector3 fleePoint = CalculateFleePoint(self.Character.Movement.CurrentPosition, currentOpponent.Movement.CurrentPosition, aiInfo.rulesGenerator.preferableCombatDistance);
				self.Input.PathFindingAgent.FindPath(fleePoint, currentOpponent.Movement.State.IsGrounded);
				break;
			}
			case AIReactionType.WalkAround:
				// The direction flips only after a walk destination was set and reached, so
				// repeated requests toward the same edge do not flip it.
				if (walkDestinationSet && self.Input.PathFindingAgent.PathDone)
				{
					walkingLeft = !walkingLeft;
					walkDestinationSet = false;
				}
				self.Input.PathFindingAgent.FindPath(walkingLeft ? self.Input.PathFindingAgent.GroundPlatformLeftEdge : self.Input.PathFindingAgent.GroundPlatformRightEdge, true);
				if (self.Input.PathFindingAgent.PathReadyToFollow)
				{
					walkDestinationSet = true;
				}
				break;
			case AIReactionType.GoToSafety:
				// Without a stored safety cell, the respawn cell is looked up again with
				// onlyGround true on every such request.
				if (noStaticGoToSafety)
				{
					gotoSafetyCell = ManagerBase<LevelSetup>.Instance.pathfinding.grid.GetGroundCellUnderPosition(ManagerBase<LevelSetup>.Instance.playerRespawnPoint.position, onlyGround: true);
				}
				if (gotoSafetyCell != null)
				{
					self.Input.PathFindingAgent.FindPath(gotoSafetyCell.position, false);
				}
				else
				{
					Debug.LogError("Pathfinding error!! No AI safe position found");
				}
				break;
			case AIReactionType.GoToCustomPoint:
				self.Input.PathFindingAgent.FindPath(self.CustomTargetPoint, false);
				break;
			}
		}
	}

	/// <summary>
	/// Scans the whole grid for cells of NavCellType's default type that rest on Ground or OneWay,
	/// lie on the character's side of the enemy, are at least the preferred distance away and fit
	/// the character. It keeps the fitting cell nearest the enemy. If that side has none, the other
	/// side is scanned once; if neither has one, the current position is returned.
	/// </summary>
	private Vector3 CalculateFleePoint(Vector3 currentPosition, Vector3 currentEnemyPosition, CharacterDistance preferableDistance)
	{
		NavGrid grid = ManagerBase<LevelSetup>.Instance.pathfinding.grid;
		// Example: a preferred distance of 5 gives a minimum square of 25. CharacterDistance.Any
		// returns -1, which squares to 1.
		float distanceDefinition = GetDistanceDefinition(preferableDistance);
		float minSqrDistance = distanceDefinition * distanceDefinition;
		float bestSqrDistance = float.MaxValue;
		NavCell bestCell = null;
		// Mathf.Sign makes the side +1 when both x positions match.
		float side = Mathf.Sign((currentPosition - currentEnemyPosition).x);
		bool otherSideChecked = false;
		// Runs at most two passes, one for each side.
		while (bestCell == null)
		{
			for (int i = 0; i < grid.cells.Length; i++)
			{
				if (grid.cells[i].celType != default(NavCellType) || !(Mathf.Sign((grid.cells[i].position - currentEnemyPosition).x) == side) || !((grid.cells[i].position - currentEnemyPosition).sqrMagnitude >= minSqrDistance))
				{
					continue;
				}
				NavCell cellBelow = grid.GetNeighbour(grid.cells[i], NavDir.Down);
				if (cellBelow != null && (cellBelow.celType == NavCellType.Ground || cellBelow.celType == NavCellType.OneWay) && ManagerBase<LevelSetup>.Instance.pathfinding.CharacterFitsSpot5Point(grid.cells[i].posX, grid.cells[i].posY, self.Input.PathFindingAgent.CharacterHeight, self.Input.PathFindingAgent.CharacterWidth) && (currentEnemyPosition - grid.cells[i].position).sqrMagnitude < bestSqrDistance)
				{
					bestSqrDistance = (currentEnemyPosition - grid.cells[i].position).sqrMagnitude;
					bestCell = grid.cells[i];
				}
			}
			if (otherSideChecked)
			{
				break;
			}
			side = 0f - side;
			otherSideChecked = true;
		}
		return bestCell != null ? bestCell.position : currentPosition;
	}

	/// <summary>
	/// Maps a distance band to the profile's length for it. Any logs an error and, like any
	/// unlisted value, yields -1.
	/// </summary>
	public float GetDistanceDefinition(CharacterDistance characterDistance)
	{
		switch (characterDistance)
		{
		case CharacterDistance.Any:
			Debug.LogError("Gettings distance definition for ANY - this should happen");
			break;
		case CharacterDistance.VeryClose:
			return aiInfo.aiDefinitions.distance.veryClose;
		case CharacterDistance.Close:
			return aiInfo.aiDefinitions.distance.close;
		case CharacterDistance.Mid:
			return aiInfo.aiDefinitions.distance.mid;
		case CharacterDistance.Far:
			return aiInfo.aiDefinitions.distance.far;
		case CharacterDistance.VeryFar:
			return aiInfo.aiDefinitions.distance.veryFar;
		}
		return -1f;
	}

	private void FollowPath(ref InputEvents[] frame)
	{
		self.Input.PathFindingAgent.FollowCurrentPath(ref frame);
	}

	/// <summary>
	/// Shapes the horizontal axis like a real stick. Values at or below the sprint threshold pass
	/// straight through; larger ones ramp toward ±1 at joystickWalkMaxIncrement per second, doubled
	/// when running.
	/// </summary>
	private void SetRunWalk(InputEvents[] inputevent, bool shouldRun)
	{
		int referencesIndex = self.Input.GetReferencesIndex(self.Input.HorizontalAxis);
		float axisValue = inputevent[referencesIndex].axis;
		if (Mathf.Abs(axisValue) > GameplayController.GAMEPLAY_CONFIG.inputOptions.joystickSprintThreshold)
		{
			if (shouldRun && !self.Character.BehaviourState.IsSprinting && !sprintStartLastFrame)
			{
				// Starting a sprint needs the axis to drop to 0 for one frame before it ramps
				// again, once until the axis is let go.
				horizontalAxisValue = 0f;
				sprintStartLastFrame = true;
			}
			else
			{
				// A change of direction restarts the ramp from 0.
				if (horizontalAxisValue * axisValue < 0f)
				{
					horizontalAxisValue = 0f;
				}
				// Example: a rate of 6.9 per second at a step of 1/60 s adds about 0.115 per frame
				// when walking and 0.23 when running, so full tilt takes about 9 or 5 frames.
				float increment = (shouldRun ? (joystickWalkMaxIncrement * 2f) : joystickWalkMaxIncrement);
				if (axisValue != 0f)
				{
					horizontalAxisValue = Mathf.Clamp(horizontalAxisValue + Mathf.Sign(axisValue) * increment * GameplayController.InputDeltaTime, -1f, 1f);
				}
				else if (horizontalAxisValue != 0f)
				{
					horizontalAxisValue = Mathf.Max(horizontalAxisValue - Mathf.Sign(horizontalAxisValue) * increment * GameplayController.InputDeltaTime, 0f);
				}
			}
		}
		else
		{
			// At or below the threshold the ramp state is dropped, and the sprint start can fire
			// again the next time the stick passes the threshold.
			horizontalAxisValue = axisValue;
			sprintStartLastFrame = false;
		}
		inputevent[referencesIndex].Update(InputType.HorizontalAxis, horizontalAxisValue);
	}

	/// <summary>
	/// Finds the nearest active character on another team that this controller does not control.
	/// Ties keep the earlier controller, and the result is null when no such character exists.
	/// </summary>
	private BrawlerCharacter GetBestOpponent()
	{
		BrawlerCharacter bestOpponent = null;
		float bestSqrDistance = float.MaxValue;
		for (int i = 0; i < GameplayController.Instance.CharacterControllers.Count; i++)
		{
			if ((bool)GameplayController.Instance.CharacterControllers[i])
			{
				BrawlerCharacter character = GameplayController.Instance.CharacterControllers[i].Character;
				if ((bool)character && !(character.Controller == self) && character.gameObject.activeInHierarchy && character.Player.PlayerSetup.TeamIndex != self.Character.Player.PlayerSetup.TeamIndex)
				{
					float sqrMagnitude = (character.Movement.CurrentPosition - self.Character.Movement.CurrentPosition).sqrMagnitude;
					if (sqrMagnitude < bestSqrDistance)
					{
						bestOpponent = character;
						bestSqrDistance = sqrMagnitude;
					}
				}
			}
		}
		return bestOpponent;
	}

	/// <summary>
	/// Debug text listing the membership degree of each of the eight orientation labels for the
	/// named input's current value; it needs a built rule engine.
	/// </summary>
	public string DebugOrientationMembership(string inputVariableName)
	{
		string result = string.Empty;
		LinguisticVariable inputVariable = inferenceEngine.InferenceEngine.GetInputVariable(inputVariableName);
		result += Orientation.Forward.ToString() + " -> " + inputVariable.GetLabelMembership(Orientation.Forward.ToString(), inputVariable.NumericInput) + "\n";
		result += Orientation.ForwardUp.ToString() + " -> " + inputVariable.GetLabelMembership(Orientation.ForwardUp.ToString(), inputVariable.NumericInput) + "\n";
		result += Orientation.Up.ToString() + " -> " + inputVariable.GetLabelMembership(Orientation.Up.ToString(), inputVariable.NumericInput) + "\n";
		result += Orientation.BackUp.ToString() + " -> " + inputVariable.GetLabelMembership(Orientation.BackUp.ToString(), inputVariable.NumericInput) + "\n";
		result += Orientation.Back.ToString() + " -> " + inputVariable.GetLabelMembership(Orientation.Back.ToString(), inputVariable.NumericInput) + "\n";
		result += Orientation.BackDown.ToString() + " -> " + inputVariable.GetLabelMembership(Orientation.BackDown.ToString(), inputVariable.NumericInput) + "\n";
		result += Orientation.Down.ToString() + " -> " + inputVariable.GetLabelMembership(Orientation.Down.ToString(), inputVariable.NumericInput) + "\n";
		result += Orientation.ForwardDown.ToString() + " -> " + inputVariable.GetLabelMembership(Orientation.ForwardDown.ToString(), inputVariable.NumericInput) + "\n";
		return result;
	}

	/// <summary>
	/// Writes both characters' measurements into the engine, requests the outputs of the reactions
	/// that validate right now, and runs inference synchronously into aiOutput.
	/// </summary>
	private void RequestAIUpdate(BrawlerCharacterController self, BrawlerCharacter currentOpponent)
	{
		if (!self || !currentOpponent || !self.Character || !currentOpponent)
		{
			return;
		}
		// Speed is the displacement since the last request divided by timeBetweenDecisions, not by
		// the time that actually passed.
		GetFuzzyInput(self.Character, currentOpponent, (self.Character.Movement.CurrentPosition - lastPositionSelf) / timeBetweenDecisions, ref selfInput);
		GetFuzzyInput(currentOpponent, self.Character, (currentOpponent.Movement.CurrentPosition - lastPositionOponnent) / timeBetweenDecisions, ref opponentInput);
		inferenceEngine.SetInput(AICondition.Attacking_Self, selfInput.attacking);
		inferenceEngine.SetInput(AICondition.Attacking_AttackType_Self, selfInput.attackType);
		inferenceEngine.SetInput(AICondition.Attacking_Damage_Self, selfInput.attackDamage);
		inferenceEngine.SetInput(AICondition.Attacking_RageUsage_Self, selfInput.attackRage);
		inferenceEngine.SetInput(AICondition.Attacking_HitConfirmType_Self, selfInput.attackHitConfirm);
		inferenceEngine.SetInput(AICondition.Attacking_StartupSpeed_Self, selfInput.attackStartupSpeed);
		inferenceEngine.SetInput(AICondition.Attacking_RecoverySpeed_Self, selfInput.attackRecoverySpeed);
		inferenceEngine.SetInput(AICondition.Attacking_HitType_Self, selfInput.attackHitType);
		inferenceEngine.SetInput(AICondition.Attacking_FrameData_Self, selfInput.attackFrameData);
		inferenceEngine.SetInput(AICondition.Distance_Vertical_Self, selfInput.characterDistanceVertical);
		inferenceEngine.SetInput(AICondition.Distance_Horizontal_Self, selfInput.characterDistanceHorizontal);
		inferenceEngine.SetInput(AICondition.Distance_Self, selfInput.characterDistance);
		inferenceEngine.SetInput(AICondition.Distance_ToCustomPoint_Self, selfInput.characterDistanceCustomPoint);
		inferenceEngine.SetInput(AICondition.Down_Self, selfInput.characterDown);
		inferenceEngine.SetInput(AICondition.Damage_Self, selfInput.characterDamage);
		inferenceEngine.SetInput(AICondition.HorizontalMovement_Self, selfInput.characterHorizontalMovement);
		inferenceEngine.SetInput(AICondition.HorizontalMovementSpeed_Self, selfInput.characterHorizontalMovementSpeed);
		inferenceEngine.SetInput(AICondition.Stunned_Self, selfInput.characterStunned);
		inferenceEngine.SetInput(AICondition.StunTime_Self, selfInput.stunTime);
		inferenceEngine.SetInput(AICondition.Frozen_Self, selfInput.characterFrozen);
		inferenceEngine.SetInput(AICondition.VerticalMovement_Self, selfInput.characterVerticalMovement);
		inferenceEngine.SetInput(AICondition.VerticalMovementSpeed_Self, selfInput.characterVerticalMovementSpeed);
		inferenceEngine.SetInput(AICondition.JumpCount_Self, selfInput.jumpCount);
		inferenceEngine.SetInput(AICondition.NotSafe_Self, selfInput.characterNotSafe);
		inferenceEngine.SetInput(AICondition.Rage_Self, selfInput.rage);
		inferenceEngine.SetInput(AICondition.Relative_Orientation_Self, selfInput.relativeOrientationAngle);
		inferenceEngine.SetInput(AICondition.Stage_Orientation_Self, selfInput.stageOrientationAngle);
		// RecoveryPerformed is 0 when a recovery was performed, matching the 0-for-true
		// convention.
		inferenceEngine.SetInput(AICondition.RecoveryPerformed_Self, self.Character.BehaviourState.RecoveryPerformed ? 0f : 1f);
		inferenceEngine.SetInput(AICondition.PathComplete_Self, selfInput.pathCompleted);
		inferenceEngine.SetInput(AICondition.ComboBreakerPossible_Self, selfInput.comboBreakerPossible);
		inferenceEngine.SetInput(AICondition.UnderMainPlatform_Self, selfInput.underMainPlatform);
		inferenceEngine.SetInput(AICondition.AirDashPerformed_Self, selfInput.airDashPerformed);
		// Only this character's side gets the custom-target-valid input.
		inferenceEngine.SetInput(AICondition.Custom_Target_Point_Valid, selfInput.customTargetValid);
		inferenceEngine.SetInput(AICondition.Attacking_Opponent, opponentInput.attacking);
		inferenceEngine.SetInput(AICondition.Attacking_AttackType_Opponent, opponentInput.attackType);
		inferenceEngine.SetInput(AICondition.Attacking_Damage_Opponent, opponentInput.attackDamage);
		inferenceEngine.SetInput(AICondition.Attacking_RageUsage_Opponent, opponentInput.attackRage);
		inferenceEngine.SetInput(AICondition.Attacking_HitConfirmType_Opponent, opponentInput.attackHitConfirm);
		inferenceEngine.SetInput(AICondition.Attacking_StartupSpeed_Opponent, opponentInput.attackStartupSpeed);
		inferenceEngine.SetInput(AICondition.Attacking_RecoverySpeed_Opponent, opponentInput.attackRecoverySpeed);
		inferenceEngine.SetInput(AICondition.Attacking_HitType_Opponent, opponentInput.attackHitType);
		inferenceEngine.SetInput(AICondition.Attacking_FrameData_Opponent, opponentInput.attackFrameData);
		inferenceEngine.SetInput(AICondition.Distance_Vertical_Opponent, opponentInput.characterDistanceVertical);
		inferenceEngine.SetInput(AICondition.Distance_Horizontal_Opponent, opponentInput.characterDistanceHorizontal);
		inferenceEngine.SetInput(AICondition.Distance_Opponent, opponentInput.characterDistance);
		inferenceEngine.SetInput(AICondition.Distance_ToCustomPoint_Opponent, opponentInput.characterDistanceCustomPoint);
		inferenceEngine.SetInput(AICondition.Down_Opponent, opponentInput.characterDown);
		inferenceEngine.SetInput(AICondition.Damage_Opponent, opponentInput.characterDamage);
		inferenceEngine.SetInput(AICondition.HorizontalMovement_Opponent, opponentInput.characterHorizontalMovement);
		inferenceEngine.SetInput(AICondition.HorizontalMovementSpeed_Opponent, opponentInput.characterHorizontalMovementSpeed);
		inferenceEngine.SetInput(AICondition.Stunned_Opponent, opponentInput.characterStunned);
		inferenceEngine.SetInput(AICondition.StunTime_Opponent, opponentInput.stunTime);
		inferenceEngine.SetInput(AICondition.VerticalMovement_Opponent, opponentInput.characterVerticalMovement);
		inferenceEngine.SetInput(AICondition.VerticalMovementSpeed_Opponent, opponentInput.characterVerticalMovementSpeed);
		inferenceEngine.SetInput(AICondition.JumpCount_Opponent, opponentInput.jumpCount);
		inferenceEngine.SetInput(AICondition.NotSafe_Opponent, opponentInput.characterNotSafe);
		inferenceEngine.SetInput(AICondition.Rage_Opponent, opponentInput.rage);
		inferenceEngine.SetInput(AICondition.Relative_Orientation_Opponent, opponentInput.relativeOrientationAngle);
		inferenceEngine.SetInput(AICondition.Stage_Orientation_Opponent, opponentInput.stageOrientationAngle);
		inferenceEngine.SetInput(AICondition.RecoveryPerformed_Opponent, currentOpponent.BehaviourState.RecoveryPerformed ? 0f : 1f);
		inferenceEngine.SetInput(AICondition.PathComplete_Opponent, opponentInput.pathCompleted);
		inferenceEngine.SetInput(AICondition.ComboBreakerPossible_Opponent, opponentInput.comboBreakerPossible);
		inferenceEngine.SetInput(AICondition.UnderMainPlatform_Opponent, opponentInput.underMainPlatform);
		inferenceEngine.SetInput(AICondition.AirDashPerfromed_Opponent, opponentInput.airDashPerformed);
		requestedOutputs.Clear();
		// One snapshot serves all the validation checks below.
		MoveValidationState moveValidationState = GetMoveValidationState(self, currentOpponent);
		if (ValidateReaction(AIReactionType.MoveCloser, self, currentOpponent, moveValidationState))
		{
			requestedOutputs.Add(AIReaction.MoveCloser);
		}
		if (ValidateReaction(AIReactionType.MoveFurther, self, currentOpponent, moveValidationState))
		{
			requestedOutputs.Add(AIReaction.MoveFurther);
		}
		if (ValidateReaction(AIReactionType.WalkAround, self, currentOpponent, moveValidationState))
		{
			requestedOutputs.Add(AIReaction.WalkAround);
		}
		if (ValidateReaction(AIReactionType.GoToCustomPoint, self, currentOpponent, moveValidationState))
		{
			requestedOutputs.Add(AIReaction.GoToCustomPoint);
		}
		if (ValidateReaction(AIReactionType.Idle, self, currentOpponent, moveValidationState))
		{
			requestedOutputs.Add(AIReaction.Idle);
		}
		if (ValidateReaction(AIReactionType.Idle_TestGoToSafety, self, currentOpponent, moveValidationState))
		{
			requestedOutputs.Add(AIReaction.Idle_TestGoToSafety);
		}
		if (ValidateReaction(AIReactionType.JumpBack, self, currentOpponent, moveValidationState))
		{
			requestedOutputs.Add(AIReaction.JumpBackward);
		}
		if (ValidateReaction(AIReactionType.JumpForward, self, currentOpponent, moveValidationState))
		{
			requestedOutputs.Add(AIReaction.JumpForward);
		}
		if (ValidateReaction(AIReactionType.JumpStraight, self, currentOpponent, moveValidationState))
		{
			requestedOutputs.Add(AIReaction.JumpStraight);
		}
		if (ValidateReaction(AIReactionType.Recover, self, currentOpponent, moveValidationState))
		{
			requestedOutputs.Add(AIReaction.PlayMove_Recover);
		}
		if (ValidateReaction(AIReactionType.PlaySpecificMove, self, currentOpponent, moveValidationState))
		{
			requestedOutputs.Add(AIReaction.Play_Specific_Move);
		}
		if (ValidateReaction(AIReactionType.Evade, self, currentOpponent, moveValidationState))
		{
			requestedOutputs.Add(AIReaction.PlayMove_Evade);
		}
		if (ValidateReaction(AIReactionType.GoToSafety, self, currentOpponent, moveValidationState))
		{
			requestedOutputs.Add(AIReaction.GoToSafety);
		}
		if (ValidateReaction(AIReactionType.Flip, self, currentOpponent, moveValidationState))
		{
			requestedOutputs.Add(AIReaction.Flip);
		}
		if (ValidateReaction(AIReactionType.ComboBreak, self, currentOpponent, moveValidationState))
		{
			requestedOutputs.Add(AIReaction.PlayMove_ComboBreaker);
		}
		if (ValidateReaction(AIReactionType.EnterRage, self, currentOpponent, moveValidationState))
		{
			requestedOutputs.Add(AIReaction.PlayMove_EnterRage);
		}
		if (ValidateReaction(AIReactionType.AirDashTowardsTarget, self, currentOpponent, moveValidationState))
		{
			requestedOutputs.Add(AIReaction.PlayMove_AirDashTowardsTarget);
		}
		if (ValidateReaction(AIReactionType.DI, self, currentOpponent, moveValidationState))
		{
			requestedOutputs.Add(AIReaction.DI);
		}
		// Requesting PlayMove_RandomAttack also makes ChooseMovement call AddValidMoves. Each
		// enabled filter requests its outputs here and AddValidMoves reads them with the indexer,
		// so the filter flags and these names have to stay in step.
		if (ValidateReaction(AIReactionType.PlayMove, self, currentOpponent, moveValidationState))
		{
			requestedOutputs.Add(AIReaction.PlayMove_RandomAttack);
			if (aiInfo.advancedOptions.reactionParameters.enableAttackTypeFilter)
			{
				requestedOutputs.Add(AIReaction.PlayMove_AttackType_UpAttack);
				requestedOutputs.Add(AIReaction.PlayMove_AttackType_SmashDown);
				requestedOutputs.Add(AIReaction.PlayMove_AttackType_SmashUp);
				requestedOutputs.Add(AIReaction.PlayMove_AttackType_SmashSide);
				requestedOutputs.Add(AIReaction.PlayMove_AttackType_DownAttack);
				requestedOutputs.Add(AIReaction.PlayMove_AttackType_Neutral);
				requestedOutputs.Add(AIReaction.PlayMove_AttackType_ForwardAttack);
				requestedOutputs.Add(AIReaction.PlayMove_AttackType_BackAttack);
				requestedOutputs.Add(AIReaction.PlayMove_AttackType_NeutralSpecial);
			}
			if (aiInfo.advancedOptions.reactionParameters.enableOrientationFilter)
			{
				requestedOutputs.Add(AIReaction.PlayMove_Orientation_Forward);
				requestedOutputs.Add(AIReaction.PlayMove_Orientation_ForwardUp);
				requestedOutputs.Add(AIReaction.PlayMove_Orientation_Up);
				requestedOutputs.Add(AIReaction.PlayMove_Orientation_BackUp);
				requestedOutputs.Add(AIReaction.PlayMove_Orientation_Back);
				requestedOutputs.Add(AIReaction.PlayMove_Orientation_BackDown);
				requestedOutputs.Add(AIReaction.PlayMove_Orientation_Down);
				requestedOutputs.Add(AIReaction.PlayMove_Orientation_ForwardDown);
			}
			if (aiInfo.advancedOptions.reactionParameters.enableDamageFilter)
			{
				requestedOutputs.Add(AIReaction.PlayMove_Damage_Medium);
				requestedOutputs.Add(AIReaction.PlayMove_Damage_Strong);
				requestedOutputs.Add(AIReaction.PlayMove_Damage_VeryStrong);
				requestedOutputs.Add(AIReaction.PlayMove_Damage_VeryWeak);
				requestedOutputs.Add(AIReaction.PlayMove_Damage_Weak);
			}
			if (aiInfo.advancedOptions.reactionParameters.enableHitConfirmTypeFilter)
			{
				requestedOutputs.Add(AIReaction.PlayMove_HitConfirmType_Hit);
				requestedOutputs.Add(AIReaction.PlayMove_HitConfirmType_Throw);
			}
			if (aiInfo.advancedOptions.reactionParameters.enableAttackSpeedFilter)
			{
				requestedOutputs.Add(AIReaction.PlayMove_StartupSpeed_VeryFast);
				requestedOutputs.Add(AIReaction.PlayMove_StartupSpeed_Fast);
				requestedOutputs.Add(AIReaction.PlayMove_StartupSpeed_Normal);
				requestedOutputs.Add(AIReaction.PlayMove_StartupSpeed_Slow);
				requestedOutputs.Add(AIReaction.PlayMove_StartupSpeed_VerySlow);
				requestedOutputs.Add(AIReaction.PlayMove_RecoverySpeed_VeryFast);
				requestedOutputs.Add(AIReaction.PlayMove_RecoverySpeed_Fast);
				requestedOutputs.Add(AIReaction.PlayMove_RecoverySpeed_Normal);
				requestedOutputs.Add(AIReaction.PlayMove_RecoverySpeed_Slow);
				requestedOutputs.Add(AIReaction.PlayMove_RecoverySpeed_VerySlow);
			}
			if (aiInfo.advancedOptions.reactionParameters.enableHitTypeFilter)
			{
				requestedOutputs.Add(AIReaction.PlayMove_HitType_HighKnockdown);
				requestedOutputs.Add(AIReaction.PlayMove_HitType_HighLow);
				requestedOutputs.Add(AIReaction.PlayMove_HitType_KnockBack);
				requestedOutputs.Add(AIReaction.PlayMove_HitType_Launcher);
				requestedOutputs.Add(AIReaction.PlayMove_HitType_Low);
				requestedOutputs.Add(AIReaction.PlayMove_HitType_MidKnockdown);
				requestedOutputs.Add(AIReaction.PlayMove_HitType_Overhead);
				requestedOutputs.Add(AIReaction.PlayMove_HitType_Sweep);
			}
			if (aiInfo.advancedOptions.reactionParameters.enableDistanceFilter)
			{
				requestedOutputs.Add(AIReaction.PlayMove_PreferableDistance_V_Close);
				requestedOutputs.Add(AIReaction.PlayMove_PreferableDistance_V_Far);
				requestedOutputs.Add(AIReaction.PlayMove_PreferableDistance_V_Mid);
				requestedOutputs.Add(AIReaction.PlayMove_PreferableDistance_V_VeryClose);
				requestedOutputs.Add(AIReaction.PlayMove_PreferableDistance_V_VeryFar);
				requestedOutputs.Add(AIReaction.PlayMove_PreferableDistance_H_VeryClose);
				requestedOutputs.Add(AIReaction.PlayMove_PreferableDistance_H_Close);
				requestedOutputs.Add(AIReaction.PlayMove_PreferableDistance_H_Mid);
				requestedOutputs.Add(AIReaction.PlayMove_PreferableDistance_H_Far);
				requestedOutputs.Add(AIReaction.PlayMove_PreferableDistance_H_VeryFar);
			}
			if (aiInfo.advancedOptions.reactionParameters.enableRageFilter)
			{
				requestedOutputs.Add(AIReaction.PlayMove_RageUsage_All);
				requestedOutputs.Add(AIReaction.PlayMove_RageUsage_Half);
				requestedOutputs.Add(AIReaction.PlayMove_RageUsage_None);
				requestedOutputs.Add(AIReaction.PlayMove_RageUsage_Quarter);
				requestedOutputs.Add(AIReaction.PlayMove_RageUsage_ThreeQuarters);
			}
		}
		// Runs synchronously, so aiOutput is current before ChooseMovement runs in the same
		// update.
		inferenceEngine.SyncCalculateOutputs(requestedOutputs, ref aiOutput);
	}

	/// <summary>
	/// Fills one side's measurements from self's view of currentOpponent. The parameter names hide
	/// the fields, so self here is a character, not the controller.
	/// </summary>
	private void GetFuzzyInput(BrawlerCharacter self, BrawlerCharacter currentOpponent, Vector3 speedSelf, ref FuzzyInput fInput)
	{
		// Per-axis distances are capped at 100: gaps of 3 and 4 give a distance of 5, and gaps of
		// 200 and 0 give 100.
		float verticalDistance = Mathf.Min(100f, Mathf.Abs(self.Movement.CurrentPosition.y - currentOpponent.Movement.CurrentPosition.y));
		float horizontalDistance = Mathf.Min(100f, Mathf.Abs(self.Movement.CurrentPosition.x - currentOpponent.Movement.CurrentPosition.x));
		float distance = Mathf.Sqrt(verticalDistance * verticalDistance + horizontalDistance * horizontalDistance);
		float customPointDistance = Vector3.Distance(self.Controller.CustomTargetPoint, self.Movement.CurrentPosition);
		Vector3 toOpponent = (currentOpponent.Movement.CurrentPosition - self.Movement.CurrentPosition).normalized;
		// Two characters on the same spot give a zero vector, which is replaced so that
		// FromToRotation has a direction.
		if (toOpponent == Vector3.zero)
		{
			toOpponent = Vector3.forward;
		}
		// When facing left, the rotation is measured from the target direction to Vector3.left. An
		// opponent straight ahead then reads 0 for either facing, and one straight above reads 90.
		Quaternion relativeRotation = (self.IsFacingRight ? Quaternion.FromToRotation(Vector3.right, toOpponent) : Quaternion.FromToRotation(toOpponent, Vector3.left));
		// The rotation angle about the z axis taken from the quaternion, in radians from -π to π.
		float relativeAngle = (float)Math.Atan2(2.0 * ((double)relativeRotation.x * (double)relativeRotation.y + (double)relativeRotation.w * (double)relativeRotation.z), (double)relativeRotation.w * (double)relativeRotation.w + (double)relativeRotation.x * (double)relativeRotation.x - (double)relativeRotation.y * (double)relativeRotation.y - (double)relativeRotation.z * (double)relativeRotation.z);
		relativeAngle = relativeAngle / (float)Math.PI * 180f;
		// Negative angles wrap around: -90 becomes 270.
		if (relativeAngle < 0f)
		{
			relativeAngle = 360f + relativeAngle;
		}
		Vector3 stageDirection = ((self.Movement.CurrentPosition.sqrMagnitude > 0.1f) ? self.Movement.CurrentPosition.normalized : Vector3.zero);
		if (stageDirection == Vector3.zero)
		{
			stageDirection = Vector3.up;
		}
		Quaternion stageRotation = Quaternion.FromToRotation(Vector3.right, stageDirection);
		float stageAngle = (float)Math.Atan2(2.0 * ((double)stageRotation.x * (double)stageRotation.y + (double)stageRotation.w * (double)stageRotation.z), (double)stageRotation.w * (double)stageRotation.w + (double)stageRotation.x * (double)stageRotation.x - (double)stageRotation.y * (double)stageRotation.y - (double)stageRotation.z * (double)stageRotation.z);
		stageAngle = stageAngle / (float)Math.PI * 180f;
		if (stageAngle < 0f)
		{
			stageAngle = 360f + stageAngle;
		}
		float horizontalSpeed = speedSelf.x;
		// Mathf.Approximately treats tiny speeds as standing still.
		if (Mathf.Approximately(horizontalSpeed, 0f))
		{
			fInput.characterHorizontalMovement = 1f;
			fInput.characterHorizontalMovementSpeed = 0f;
		}
		else if (horizontalSpeed > 0f)
		{
			fInput.characterHorizontalMovement = 0f;
			fInput.characterHorizontalMovementSpeed = horizontalSpeed;
		}
		else
		{
			fInput.characterHorizontalMovement = 2f;
			fInput.characterHorizontalMovementSpeed = 0f - horizontalSpeed;
		}
		float verticalSpeed = speedSelf.y;
		if (Mathf.Approximately(verticalSpeed, 0f))
		{
			fInput.characterVerticalMovement = 1f;
			fInput.characterVerticalMovementSpeed = 0f;
		}
		else if (verticalSpeed > 0f)
		{
			fInput.characterVerticalMovement = 0f;
			fInput.characterVerticalMovementSpeed = verticalSpeed;
		}
		else
		{
			fInput.characterVerticalMovement = 2f;
			fInput.characterVerticalMovementSpeed = 0f - verticalSpeed;
		}
		// Defaults for a character that is not attacking; float.MinValue marks that there is no
		// move classification.
		fInput.attacking = 1f;
		fInput.attackType = float.MinValue;
		fInput.attackDamage = float.MinValue;
		fInput.attackRage = float.MinValue;
		fInput.attackHitConfirm = float.MinValue;
		fInput.attackStartupSpeed = float.MinValue;
		fInput.attackRecoverySpeed = float.MinValue;
		fInput.attackHitType = float.MinValue;
		fInput.attackFrameData = float.MinValue;
		fInput.characterDistance = distance;
		fInput.characterDistanceCustomPoint = customPointDistance;
		fInput.characterDistanceVertical = verticalDistance;
		fInput.characterDistanceHorizontal = horizontalDistance;
		fInput.characterDown = (self.BehaviourState.IsFlatDown ? 0 : 1);
		fInput.characterDamage = self.Controller.Damage / 300f;
		fInput.characterStunned = (self.BehaviourState.IsStunned ? 0 : 1);
		fInput.characterFrozen = (GameplayController.Instance.IsFrozen(self, false) ? 0 : 1);
		fInput.jumpCount = self.BehaviourState.AvailableJumps;
		fInput.characterNotSafe = CharacterNotSafe2(self);
		fInput.underMainPlatform = ((self.Movement.HeadHeight < GameplayController.Instance.MainPlatformHeight) ? 0 : 1);
		fInput.rage = self.Controller.Rage;
		fInput.relativeOrientationAngle = relativeAngle;
		fInput.stageOrientationAngle = stageAngle;
		fInput.stunTime = self.Controller.StunTime;
		fInput.customTargetValid = (self.Controller.CustomTargetValid ? 0 : 1);
		fInput.comboBreakerPossible = (self.Controller.ComboBreakerReady ? 0 : 1);
		// 0 when a dash happened after the last landing.
		fInput.airDashPerformed = ((self.Movement.LastLandedAt < self.Movement.LastDashAt) ? 0 : 1);
		if (self.Controller is AIController)
		{
			fInput.pathCompleted = (((AIController)self.Controller).Input.PathFindingAgent.PathComplete ? 0 : 1);
		}
		else
		{
			fInput.pathCompleted = 0f;
		}
		// The classification fields are cast enum values. Damage is the sum of base damage over
		// the move's hits, and rage is set only when the move costs rage.
		MoveInfo move = self.CurrentMove.Move;
		if ((bool)move)
		{
			fInput.attacking = 0f;
			fInput.attackType = (float)move.moveClassification.attackType;
			fInput.attackFrameData = (float)self.CurrentMove.currentFrameData;
			fInput.attackHitConfirm = (float)move.moveClassification.hitConfirmType;
			fInput.attackStartupSpeed = (float)move.moveClassification.startupSpeed;
			fInput.attackRecoverySpeed = (float)move.moveClassification.recoverySpeed;
			fInput.attackHitType = (float)move.moveClassification.hitType;
			fInput.attackDamage = 0f;
			for (int i = 0; i < move.hits.Length; i++)
			{
				fInput.attackDamage += move.hits[i].baseDamage;
			}
			if (move.specialAttackCostsRage)
			{
				fInput.attackRage = move.rageCost;
			}
		}
	}

	/// <summary>
	/// Scans the non-temporary cells of dynamic navigation objects and returns 1 as soon as such
	/// cells are found both left and right of the character, otherwise 0. Cells at exactly the
	/// character's x count as right.
	/// </summary>
	private float CharacterNotSafe2(BrawlerCharacter character)
	{
		bool groundOnLeft = false;
		bool groundOnRight = false;
		NavGrid grid = ManagerBase<LevelSetup>.Instance.pathfinding.grid;
		Vector3 currentPosition = character.Movement.CurrentPosition;
		foreach (KeyValuePair<Collider, DynamicCollisionData> mapping in ManagerBase<LevelSetup>.Instance.pathfinding.goNaviationMapping)
		{
			foreach (int cell in mapping.Value.cells)
			{
				NavCell navCell = grid.cells[cell];
				if (!navCell.temporary)
				{
					if (navCell.position.x < currentPosition.x)
					{
						groundOnLeft = true;
					}
					else if (navCell.position.x >= currentPosition.x)
					{
						groundOnRight = true;
					}
					if (groundOnLeft && groundOnRight)
					{
						return 1f;
					}
				}
			}
		}
		return 0f;
	}

	/// <summary>
	/// Checks the static grid: 0 when the head is below the main platform height, and 1 when a
	/// solid non-temporary cell lies straight below or solid cells exist on both sides. Otherwise
	/// 0.
	/// </summary>
	private float CharacterNotSafe(BrawlerCharacter character)
	{
		if (character.Movement.HeadHeight < GameplayController.Instance.MainPlatformHeight)
		{
			return 0f;
		}
		bool groundOnLeft = false;
		bool groundOnRight = false;
		NavGrid grid = ManagerBase<LevelSetup>.Instance.pathfinding.grid;
		Vector3 currentPosition = character.Movement.CurrentPosition;
		for (NavCell cell = grid.GetCellAfterWorldCoordinates(currentPosition); cell != null; cell = grid.GetNeighbour(cell, NavDir.Down))
		{
			if ((cell.celType == NavCellType.Ground || cell.celType == NavCellType.OneWay || cell.celType == NavCellType.TrueOneWay) && !cell.temporary)
			{
				return 1f;
			}
		}
		for (int i = 0, cellCount = grid.cells.Length; i < cellCount; i++)
		{
			NavCell navCell = grid.cells[i];
			if ((navCell.celType == NavCellType.Ground || navCell.celType == NavCellType.OneWay || navCell.celType == NavCellType.TrueOneWay) && !navCell.temporary)
			{
				if (navCell.position.x < currentPosition.x)
				{
					groundOnLeft = true;
				}
				if (navCell.position.x >= currentPosition.x)
				{
					groundOnRight = true;
				}
				if (groundOnLeft && groundOnRight)
				{
					return 1f;
				}
			}
		}
		return 0f;
	}

	/// <summary>
	/// Builds weighted candidates from the outputs, can keep only the best ones, then draws one
	/// with probability proportional to weight. It falls back to Idle when nothing came out; with
	/// no live opponent, it picks Idle or GoToSafety.
	/// </summary>
	private MovementInfo ChooseMovement(AIController self, BrawlerCharacter currentOpponent, float deltaTime)
	{
		if ((bool)currentOpponent && currentOpponent.gameObject.activeInHierarchy)
		{
			if (aiOutput != null)
			{
				bool followRules = UnityEngine.Random.value < newRuleCompliance;
				movements.Clear();
				// A local copy, so the combo weighting below lasts for this decision only.
				float attackWeight = this.attackWeight;
				// Example: an aggressiveness of 0.7 leaves basic movement 0.3. Mid-move against a
				// stunned opponent with a combo efficiency of 0.8, the attack share becomes 0.4
				// and movement 0.6.
				if ((bool)self.Character.CurrentMove.Move && currentOpponent.BehaviourState.IsStunned)
				{
					attackWeight = newComboEfficiency / 2f;
				}
				float movementWeight = 1f - attackWeight;
				float value;
				MoveValidationState moveValidationState = GetMoveValidationState(self, currentOpponent);
				// Basic movements need both an output and a passing validation, and their weights
				// are scaled by movementWeight.
				if (aiOutput.TryGetValue(AIReaction.Idle, out value) && ValidateReaction(AIReactionType.Idle, self, currentOpponent, moveValidationState))
				{
					movements.Add(GetMovementInfo(AIReaction.Idle, value * movementWeight));
				}
				if (aiOutput.TryGetValue(AIReaction.Idle_TestGoToSafety, out value) && ValidateReaction(AIReactionType.Idle_TestGoToSafety, self, currentOpponent, moveValidationState))
				{
					movements.Add(GetMovementInfo(AIReaction.Idle_TestGoToSafety, value * movementWeight));
				}
				if (aiOutput.TryGetValue(AIReaction.JumpBackward, out value) && ValidateReaction(AIReactionType.JumpBack, self, currentOpponent, moveValidationState))
				{
					movements.Add(GetMovementInfo(AIReaction.JumpBackward, value * movementWeight));
				}
				if (aiOutput.TryGetValue(AIReaction.JumpForward, out value) && ValidateReaction(AIReactionType.JumpForward, self, currentOpponent, moveValidationState))
				{
					movements.Add(GetMovementInfo(AIReaction.JumpForward, value * movementWeight));
				}
				if (aiOutput.TryGetValue(AIReaction.JumpStraight, out value) && ValidateReaction(AIReactionType.JumpStraight, self, currentOpponent, moveValidationState))
				{
					movements.Add(GetMovementInfo(AIReaction.JumpStraight, value * movementWeight));
				}
				if (aiOutput.TryGetValue(AIReaction.MoveFurther, out value) && ValidateReaction(AIReactionType.MoveFurther, self, currentOpponent, moveValidationState))
				{
					movements.Add(GetMovementInfo(AIReaction.MoveFurther, value * movementWeight));
				}
				if (aiOutput.TryGetValue(AIReaction.MoveCloser, out value) && ValidateReaction(AIReactionType.MoveCloser, self, currentOpponent, moveValidationState))
				{
					movements.Add(GetMovementInfo(AIReaction.MoveCloser, value * movementWeight));
				}
				if (aiOutput.TryGetValue(AIReaction.GoToCustomPoint, out value) && ValidateReaction(AIReactionType.MoveCloser, self, currentOpponent, moveValidationState))
				{
					movements.Add(GetMovementInfo(AIReaction.GoToCustomPoint, value * movementWeight));
				}
				if (aiOutput.TryGetValue(AIReaction.WalkAround, out value) && ValidateReaction(AIReactionType.WalkAround, self, currentOpponent, moveValidationState))
				{
					movements.Add(GetMovementInfo(AIReaction.WalkAround, value * movementWeight));
				}
				// Behaviour changes and the emergency reactions further down enter at their raw
				// output weight, without movementWeight.
				if (aiOutput.TryGetValue(AIReaction.ChangeBehaviour_Aggressive, out value))
				{
					movements.Add(GetMovementInfo(AIReaction.ChangeBehaviour_Aggressive, value));
				}
				if (aiOutput.TryGetValue(AIReaction.ChangeBehaviour_Any, out value))
				{
					movements.Add(GetMovementInfo(AIReaction.ChangeBehaviour_Any, value));
				}
				if (aiOutput.TryGetValue(AIReaction.ChangeBehaviour_Balanced, out value))
				{
					movements.Add(GetMovementInfo(AIReaction.ChangeBehaviour_Balanced, value));
				}
				if (aiOutput.TryGetValue(AIReaction.ChangeBehaviour_Defensive, out value))
				{
					movements.Add(GetMovementInfo(AIReaction.ChangeBehaviour_Defensive, value));
				}
				if (aiOutput.TryGetValue(AIReaction.ChangeBehaviour_VeryAggressive, out value))
				{
					movements.Add(GetMovementInfo(AIReaction.ChangeBehaviour_VeryAggressive, value));
				}
				if (aiOutput.TryGetValue(AIReaction.ChangeBehaviour_VeryDefensive, out value))
				{
					movements.Add(GetMovementInfo(AIReaction.ChangeBehaviour_VeryDefensive, value));
				}
				// Attack moves are scored and appended by AddValidMoves, which runs only when the
				// random-attack output exists.
				if (aiOutput.ContainsKey(AIReaction.PlayMove_RandomAttack))
				{
					AddValidMoves(self, currentOpponent, inferenceEngine.DefaultValue, followRules, moveValidationState);
				}
				if (aiOutput.TryGetValue(AIReaction.GoToSafety, out value))
				{
					movements.Add(GetMovementInfo(AIReaction.GoToSafety, value));
				}
				if (aiOutput.TryGetValue(AIReaction.PlayMove_Recover, out value))
				{
					movements.Add(GetMovementInfo(AIReaction.PlayMove_Recover, value));
				}
				if (aiOutput.TryGetValue(AIReaction.PlayMove_Evade, out value))
				{
					movements.Add(GetMovementInfo(AIReaction.PlayMove_Evade, value));
				}
				if (aiOutput.TryGetValue(AIReaction.PlayMove_ComboBreaker, out value))
				{
					movements.Add(GetMovementInfo(AIReaction.PlayMove_ComboBreaker, value));
				}
				if (aiOutput.TryGetValue(AIReaction.PlayMove_AirDashTowardsTarget, out value))
				{
					movements.Add(GetMovementInfo(AIReaction.PlayMove_AirDashTowardsTarget, value));
				}
				if (aiOutput.TryGetValue(AIReaction.DI, out value))
				{
					movements.Add(GetMovementInfo(AIReaction.DI, value));
				}
				if (aiOutput.TryGetValue(AIReaction.PlayMove_EnterRage, out value))
				{
					movements.Add(GetMovementInfo(AIReaction.PlayMove_EnterRage, value));
				}
				if (aiOutput.TryGetValue(AIReaction.Flip, out value) && ValidateReaction(AIReactionType.Flip, self, currentOpponent, moveValidationState))
				{
					movements.Add(GetMovementInfo(AIReaction.Flip, value));
				}
				if (aiOutput.TryGetValue(AIReaction.Play_Specific_Move, out value) && ValidateReaction(AIReactionType.PlaySpecificMove, self, currentOpponent, moveValidationState))
				{
					// The candidate takes the name of the profile's specific move, so
					// GetSimulatedInputForMove finds it as a normal move.
					movements.Add(GetMovementInfo(aiInfo.rulesGenerator.specificMove.moveName, value));
				}
				MovementInfo movementInfo = null;
				if (movements.Count > 0)
				{
					movements.Sort(comparer);
					// Example: weights 0.8, 0.8 and 0.5 keep the two entries at 0.8. The loop
					// stops before index 0, so at least one candidate remains.
					if (followRules)
					{
						float topWeight = 0f;
						for (int i = 0; i < movements.Count; i++)
						{
							movementInfo = movements[i];
							if (movementInfo != null)
							{
								topWeight = movementInfo.weight;
								break;
							}
						}
						// Walks backward so that RemoveAt does not shift entries not yet visited.
						for (int index = movements.Count - 1; index > 0; index--)
						{
							movementInfo = movements[index];
							if (movementInfo == null || (movementInfo.weight < topWeight && !Mathf.Approximately(movementInfo.weight, topWeight)))
							{
								ReturnMovementInfoToCache(movements[index]);
								movements.RemoveAt(index);
							}
						}
					}
					MovementInfo chosen = null;
					// Roulette draw: with weights 0.6, 0.3 and 0.1 and a pick of 0.75, the running
					// sum reaches 0.6 and then 0.9, so the second entry wins. The last entry is
					// the fallback when the pick is not claimed earlier. A total of zero or less
					// ends the loop with nothing chosen.
					while (chosen == null)
					{
						float totalWeight = 0f;
						for (int j = 0; j < movements.Count; j++)
						{
							MovementInfo candidate = movements[j];
							if (candidate != null)
							{
								totalWeight += candidate.weight;
							}
						}
						if (totalWeight > 0f)
						{
							float pick = UnityEngine.Random.value * totalWeight;
							int count = movements.Count;
							float cumulativeWeight = 0f;
							for (int index = 0; index < count - 1; index++)
							{
								movementInfo = movements[index];
								if (movementInfo == null)
								{
									continue;
								}
								float weight = movementInfo.weight;
								if (weight > 0f)
								{
									cumulativeWeight += weight;
									if (pick < cumulativeWeight)
									{
										chosen = movementInfo;
										break;
									}
								}
							}
							if (chosen == null && count > 0)
							{
								chosen = movements[count - 1];
							}
						}
						else
						{
							break;
						}
					}
					// Every candidate except the chosen one goes back to the pool.
					for (int k = 0; k < movements.Count; k++)
					{
						if (movements[k] != chosen)
						{
							ReturnMovementInfoToCache(movements[k]);
						}
					}
					// When all weights were zero, a single idle frame keeps the AI deciding again
					// on the next step.
					if (chosen == null)
					{
						chosen = GetMovementInfo(AIReaction.Idle_OneFrame, 1f);
					}
					return chosen;
				}
			}
			// Reached when aiOutput is null or no candidate was added.
			Debug.LogError("Error in FuzzyAI, this should never fallback here");
			return GetMovementInfo(AIReaction.Idle, 1f);
		}
		// With no live opponent: in tutorials, or when CharacterNotSafe2 finds ground on both
		// sides, the AI idles; otherwise it heads for safety.
		if (Singleton<MenuSelections>.Instance.GameMode == GameMode.Tutorial || CharacterNotSafe2(self.Character) == 1f)
		{
			return GetMovementInfo(AIReaction.Idle, 1f);
		}
		return GetMovementInfo(AIReaction.GoToSafety, 1f);
	}

	/// <summary>
	/// Holds the stick away from the opponent on each axis whose component is not near zero, and
	/// adds Dash. The array is held for half the stun frames plus one: a 0.5 s stun at 1/60 s gives
	/// 30 frames and 16 held frames.
	/// </summary>
	private void GetEvadeInput(ref List<InputButton[]> buttonsequence, BrawlerCharacter self, BrawlerCharacter currentOpponent)
	{
		List<InputButton> buttons = new List<InputButton>(3);
		Vector3 awayFromOpponent = self.Movement.CurrentPosition - currentOpponent.Movement.CurrentPosition;
		awayFromOpponent.Normalize();
		if (!Mathf.Approximately(awayFromOpponent.y, 0f))
		{
			if (awayFromOpponent.y < 0f)
			{
				buttons.Add(InputButton.Down);
			}
			else
			{
				buttons.Add(InputButton.Up);
			}
		}
		if (!Mathf.Approximately(awayFromOpponent.x, 0f))
		{
			if (awayFromOpponent.x > 0f)
			{
				// Converts the horizontal escape direction to Forward or Back by facing: an
				// opponent on the left of a right-facing character gives Forward.
				buttons.Add(self.IsFacingRight ? InputButton.Forward : InputButton.Back);
			}
			else
			{
				buttons.Add(self.IsFacingRight ? InputButton.Back : InputButton.Forward);
			}
		}
		buttons.Add(InputButton.Dash);
		int stunFrames = Mathf.CeilToInt(self.Controller.StunTime / GameplayController.InputDeltaTime);
		for (int i = 0; i < stunFrames / 2 + 1; i++)
		{
			buttonsequence.Add(buttons.ToArray());
		}
	}

	private InputButton[][] GetEnterRageSimulatedInput(BrawlerCharacterController self)
	{
		return null;
	}

	/// <summary>
	/// One frame of B with Up, then 30 frames of Up while drifting toward x = 0; for example,
	/// facing right at x = -5 drifts with Forward. For the walrus variation, the 30 frames are
	/// empty instead.
	/// </summary>
	private void GetRecoverySimulatedInput(ref List<InputButton[]> inputSequence, BrawlerCharacter self)
	{
		InputButton[] recoverInput = new InputButton[2]
		{
			InputButton.ButtonB,
			InputButton.Up
		};
		InputButton[] driftInput = new InputButton[2];
		if (self.IsFacingRight)
		{
			if (self.XFrom.position.x < 0f)
			{
				driftInput[0] = InputButton.Forward;
			}
			else
			{
				driftInput[0] = InputButton.Back;
			}
		}
		else if (self.XFrom.position.x < 0f)
		{
			driftInput[0] = InputButton.Back;
		}
		else
		{
			driftInput[0] = InputButton.Forward;
		}
		driftInput[1] = InputButton.Up;
		inputSequence.Add(recoverInput);
		if (StoreManager.CharacterVariationBase(self.HeroInfo.characterID) != CharacterID.walrus)
		{
			for (int i = 0; i < 30; i++)
			{
				inputSequence.Add(driftInput);
			}
			return;
		}
		for (int j = 0; j < 30; j++)
		{
			inputSequence.Add(noButtonsPressed);
		}
	}

	/// <summary>
	/// One frame of Dash, Up and the horizontal direction toward x = 0, chosen the same way as the
	/// recovery drift.
	/// </summary>
	private void GetRecoveryAirDashSimulatedInput(ref List<InputButton[]> inputSequence, BrawlerCharacter self)
	{
		InputButton[] dashInput = new InputButton[3];
		dashInput[0] = InputButton.Dash;
		dashInput[1] = InputButton.Up;
		if (self.IsFacingRight)
		{
			if (self.XFrom.position.x < 0f)
			{
				dashInput[2] = InputButton.Forward;
			}
			else
			{
				dashInput[2] = InputButton.Back;
			}
		}
		else if (self.XFrom.position.x < 0f)
		{
			dashInput[2] = InputButton.Back;
		}
		else
		{
			dashInput[2] = InputButton.Forward;
		}
		inputSequence.Add(dashInput);
	}

	/// <summary>
	/// Shared output buffers: GetSimulatedInput and GetSimulatedInputForMove clear and return them,
	/// so each result holds only until the next call.
	/// </summary>
	private List<InputButton[]> simulatedInputs = new List<InputButton[]>(20);

	private List<InputButton[]> sequence = new List<InputButton[]>(1000);

	/// <summary>
	/// Recovery and the air dash end with one empty frame, while Evade is padded with
	/// framesAfterMove empty frames.
	/// </summary>
	private List<InputButton[]> GetSimulatedInput(AIReactionType reactionType, BrawlerCharacter self, BrawlerCharacter opponent)
	{
		simulatedInputs.Clear();
		switch (reactionType)
		{
		case AIReactionType.Recover:
			GetRecoverySimulatedInput(ref simulatedInputs, self);
			simulatedInputs.Add(noButtonsPressed);
			break;
		case AIReactionType.Evade:
			GetEvadeInput(ref simulatedInputs, self, opponent);
			for (int i = 0; i < framesAfterMove; i++)
			{
				simulatedInputs.Add(noButtonsPressed);
			}
			break;
		case AIReactionType.AirDashTowardsTarget:
			GetRecoveryAirDashSimulatedInput(ref simulatedInputs, self);
			simulatedInputs.Add(noButtonsPressed);
			break;
		default:
			Debug.LogError("No simulated input setup for: " + reactionType.ToString());
			break;
		}
		return simulatedInputs;
	}

	/// <summary>
	/// Applies a behaviour-change reaction by exact name. The named behaviours load the first
	/// matching set; Any draws random entries, discarding null ones, until a non-null set turns up.
	/// Unlike the public overload, this leaves currentAiBehaviour unchanged.
	/// </summary>
	private void ChangeBehaviour(AIController self, MovementInfo chosenMovement)
	{
		if (AIReaction.ChangeBehaviour_Aggressive.Equals(chosenMovement.name))
		{
			AIInstructionsSet[] aiInstructionsSet = self.Character.CharacterInfo.aiInstructionsSet;
			foreach (AIInstructionsSet instructionsSet in aiInstructionsSet)
			{
				if (instructionsSet != null && instructionsSet.behavior == AIBehavior.Aggressive)
				{
					SetAIInformation(instructionsSet.aiInfo as AIInfo);
					break;
				}
			}
			return;
		}
		if (AIReaction.ChangeBehaviour_Any.Equals(chosenMovement.name))
		{
			List<AIInstructionsSet> list = new List<AIInstructionsSet>(self.Character.CharacterInfo.aiInstructionsSet);
			AIInstructionsSet randomSet = null;
			// Each draw removes its entry, so the loop ends after at most as many draws as there
			// are sets.
			while (randomSet == null && list.Count > 0)
			{
				int index = UnityEngine.Random.Range(0, list.Count);
				randomSet = list[index];
				list.RemoveAt(index);
			}
			if (randomSet != null)
			{
				SetAIInformation(randomSet.aiInfo as AIInfo);
			}
			return;
		}
		if (AIReaction.ChangeBehaviour_Balanced.Equals(chosenMovement.name))
		{
			AIInstructionsSet[] aiInstructionsSet = self.Character.CharacterInfo.aiInstructionsSet;
			foreach (AIInstructionsSet instructionsSet in aiInstructionsSet)
			{
				if (instructionsSet != null && instructionsSet.behavior == AIBehavior.Balanced)
				{
					SetAIInformation(instructionsSet.aiInfo as AIInfo);
					break;
				}
			}
			return;
		}
		if (AIReaction.ChangeBehaviour_Defensive.Equals(chosenMovement.name))
		{
			AIInstructionsSet[] aiInstructionsSet = self.Character.CharacterInfo.aiInstructionsSet;
			foreach (AIInstructionsSet instructionsSet in aiInstructionsSet)
			{
				if (instructionsSet != null && instructionsSet.behavior == AIBehavior.Defensive)
				{
					SetAIInformation(instructionsSet.aiInfo as AIInfo);
					break;
				}
			}
			return;
		}
		if (AIReaction.ChangeBehaviour_VeryAggressive.Equals(chosenMovement.name))
		{
			AIInstructionsSet[] aiInstructionsSet = self.Character.CharacterInfo.aiInstructionsSet;
			foreach (AIInstructionsSet instructionsSet in aiInstructionsSet)
			{
				if (instructionsSet != null && instructionsSet.behavior == AIBehavior.VeryAggressive)
				{
					SetAIInformation(instructionsSet.aiInfo as AIInfo);
					break;
				}
			}
			return;
		}
		if (AIReaction.ChangeBehaviour_VeryDefensive.Equals(chosenMovement.name))
		{
			AIInstructionsSet[] aiInstructionsSet = self.Character.CharacterInfo.aiInstructionsSet;
			foreach (AIInstructionsSet instructionsSet in aiInstructionsSet)
			{
				if (instructionsSet != null && instructionsSet.behavior == AIBehavior.VeryDefensive)
				{
					SetAIInformation(instructionsSet.aiInfo as AIInfo);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Rebuilds the engine from the current profile with the current difficulty.
	/// </summary>
	public void RegenerateRules()
	{
		if (aiInfo != null)
		{
			GenerateRules(aiInfo);
		}
	}

	/// <summary>
	/// Stores what ai.Instantiate() returns. A null result clears the engine and the cached
	/// variables, which stops DoInputUpdate from producing frames.
	/// </summary>
	protected void SetAIInformation(AIInfo ai)
	{
		aiInfo = ai.Instantiate();
		if (aiInfo != null)
		{
			GenerateRules(aiInfo);
			return;
		}
		inferenceEngine = null;
		damageVar = null;
		rageVar = null;
	}

	/// <summary>
	/// Builds the threaded engine with the profile's default desirability score and caches the
	/// damage and rage input variables. If no system is produced, all three are cleared.
	/// </summary>
	private void GenerateRules(AIInfo ai)
	{
		InferenceSystem inferenceSystem = ai.GenerateInferenceSystem(self.Difficulty);
		if (inferenceSystem != null)
		{
			inferenceEngine = new InferenceSystemThread(inferenceSystem, ai.GetDesirabilityScore(ai.advancedOptions.defaultDesirability));
			damageVar = inferenceEngine.GetInputVariable(AICondition.Attacking_Damage_Self);
			rageVar = inferenceEngine.GetInputVariable(AICondition.Attacking_RageUsage_Self);
		}
		else
		{
			inferenceEngine = null;
			damageVar = null;
			rageVar = null;
		}
	}

	/// <summary>
	/// Appends one candidate per executable attack move. Each is scored by the enabled filters,
	/// combined as attackDesirabilityCalculation says, and scaled by aggressiveness. Nothing is
	/// added unless PlayMove validates.
	/// </summary>
	private void AddValidMoves(BrawlerCharacterController self, BrawlerCharacter currentOpponent, float defaultValue, bool useBestAvailableMove, MoveValidationState validationState)
	{
		if (!ValidateReaction(AIReactionType.PlayMove, self, currentOpponent, validationState))
		{
			return;
		}
		int firstMoveIndex = movements.Count;
		float desirability;
		int filterCount;
		// Uses the profile's aggressiveness, not the difficulty-adjusted value held in
		// attackWeight.
		float aggressiveness = aiInfo.advancedOptions.aggressiveness;
		MovesHelper movesHelper = self.Character.MovesHelper;
		AIReactionParameters reactionParameters = aiInfo.advancedOptions.reactionParameters;
		for (int i = 0; i < movesHelper.Moves.Length; i++)
		{
			MoveInfo moveInfo = movesHelper.Moves[i];
			// Moves without an attack classification, and moves MovesHelper cannot execute right
			// now, are skipped.
			if (!IsAttackMove(moveInfo) || !movesHelper.ValidateMoveExecution(moveInfo))
			{
				continue;
			}
			float attackTypeScore = 0f;
			float rageScore = 0f;
			float distanceScore = 0f;
			float hitConfirmScore = 0f;
			float startupScore = 0f;
			float recoveryScore = 0f;
			float hitTypeScore = 0f;
			float damageScore = 0f;
			float orientationScore = 0f;
			desirability = 0f;
			filterCount = 0;
			if (reactionParameters.enableAttackTypeFilter)
			{
				// Listed types take their own output; any other type takes the mean of the nine
				// outputs.
				switch (moveInfo.moveClassification.attackType)
				{
				case AttackType.UpAttack:
					attackTypeScore += aiOutput[AIReaction.PlayMove_AttackType_UpAttack];
					break;
				case AttackType.SmashSide:
					attackTypeScore += aiOutput[AIReaction.PlayMove_AttackType_SmashSide];
					break;
				case AttackType.SmashDown:
					attackTypeScore += aiOutput[AIReaction.PlayMove_AttackType_SmashDown];
					break;
				case AttackType.SmashUp:
					attackTypeScore += aiOutput[AIReaction.PlayMove_AttackType_SmashUp];
					break;
				case AttackType.DownAttack:
					attackTypeScore += aiOutput[AIReaction.PlayMove_AttackType_DownAttack];
					break;
				case AttackType.Neutral:
					attackTypeScore += aiOutput[AIReaction.PlayMove_AttackType_Neutral];
					break;
				case AttackType.ForwardAttack:
					attackTypeScore += aiOutput[AIReaction.PlayMove_AttackType_ForwardAttack];
					break;
				case AttackType.BackAttack:
					attackTypeScore += aiOutput[AIReaction.PlayMove_AttackType_BackAttack];
					break;
				case AttackType.NeutralSpecial:
					attackTypeScore += aiOutput[AIReaction.PlayMove_AttackType_NeutralSpecial];
					break;
				default:
					attackTypeScore += (aiOutput[AIReaction.PlayMove_AttackType_UpAttack] + aiOutput[AIReaction.PlayMove_AttackType_SmashSide] + aiOutput[AIReaction.PlayMove_AttackType_SmashDown] + aiOutput[AIReaction.PlayMove_AttackType_SmashUp] + aiOutput[AIReaction.PlayMove_AttackType_DownAttack] + aiOutput[AIReaction.PlayMove_AttackType_Neutral] + aiOutput[AIReaction.PlayMove_AttackType_ForwardAttack] + aiOutput[AIReaction.PlayMove_AttackType_BackAttack] + aiOutput[AIReaction.PlayMove_AttackType_NeutralSpecial]) / 9f;
					break;
				}
				// Each applied filter adds one to filterCount, which the Average mode divides by.
				filterCount++;
			}
			if (reactionParameters.enableRageFilter)
			{
				switch (moveInfo.moveClassification.rageUsage)
				{
				case AiRageUsage.None:
					rageScore += aiOutput[AIReaction.PlayMove_RageUsage_None];
					break;
				case AiRageUsage.Quarter:
					rageScore += aiOutput[AIReaction.PlayMove_RageUsage_Quarter];
					break;
				case AiRageUsage.Half:
					rageScore += aiOutput[AIReaction.PlayMove_RageUsage_Half];
					break;
				case AiRageUsage.ThreeQuarters:
					rageScore += aiOutput[AIReaction.PlayMove_RageUsage_ThreeQuarters];
					break;
				case AiRageUsage.Full:
					rageScore += aiOutput[AIReaction.PlayMove_RageUsage_All];
					break;
				default:
					rageScore += (aiOutput[AIReaction.PlayMove_RageUsage_None] + aiOutput[AIReaction.PlayMove_RageUsage_Quarter] + aiOutput[AIReaction.PlayMove_RageUsage_Half] + aiOutput[AIReaction.PlayMove_RageUsage_ThreeQuarters] + aiOutput[AIReaction.PlayMove_RageUsage_All]) * 0.2f;
					break;
				}
				filterCount++;
			}
			if (reactionParameters.enableOrientationFilter)
			{
				Orientation orientation = moveInfo.moveClassification.orientation;
				// Auto-orienting moves also count the mirrored back directions: Forward with
				// ForwardUp adds Back and BackUp.
				if (moveInfo.autoOrientate)
				{
					if ((orientation & Orientation.Forward) != 0)
					{
						orientation |= Orientation.Back;
					}
					if ((orientation & Orientation.ForwardDown) != 0)
					{
						orientation |= Orientation.BackDown;
					}
					if ((orientation & Orientation.ForwardUp) != 0)
					{
						orientation |= Orientation.BackUp;
					}
				}
				// All bits set means any orientation, and then every enum value is scored.
				bool anyOrientation = orientation == (Orientation)~0;
				for (int j = 0; j < orientations.Length; j++)
				{
					Orientation candidate = orientations[j];
					if ((orientation & candidate) == 0 && !anyOrientation)
					{
						continue;
					}
					// Example: a move classified Forward and Up scores the Forward and Up outputs,
					// 0.5 + 0.2 = 0.7.
					switch (candidate)
					{
					case Orientation.Forward:
						orientationScore += aiOutput[AIReaction.PlayMove_Orientation_Forward];
						break;
					case Orientation.ForwardDown:
						orientationScore += aiOutput[AIReaction.PlayMove_Orientation_ForwardDown];
						break;
					case Orientation.Down:
						orientationScore += aiOutput[AIReaction.PlayMove_Orientation_Down];
						break;
					case Orientation.BackDown:
						orientationScore += aiOutput[AIReaction.PlayMove_Orientation_BackDown];
						break;
					case Orientation.Back:
						orientationScore += aiOutput[AIReaction.PlayMove_Orientation_Back];
						break;
					case Orientation.BackUp:
						orientationScore += aiOutput[AIReaction.PlayMove_Orientation_BackUp];
						break;
					case Orientation.Up:
						orientationScore += aiOutput[AIReaction.PlayMove_Orientation_Up];
						break;
					case Orientation.ForwardUp:
						orientationScore += aiOutput[AIReaction.PlayMove_Orientation_ForwardUp];
						break;
					default:
						orientationScore += (aiOutput[AIReaction.PlayMove_Orientation_Forward] + aiOutput[AIReaction.PlayMove_Orientation_ForwardUp] + aiOutput[AIReaction.PlayMove_Orientation_Up] + aiOutput[AIReaction.PlayMove_Orientation_BackUp] + aiOutput[AIReaction.PlayMove_Orientation_Back] + aiOutput[AIReaction.PlayMove_Orientation_BackDown] + aiOutput[AIReaction.PlayMove_Orientation_Down] + aiOutput[AIReaction.PlayMove_Orientation_ForwardDown]) / 8f;
						break;
					}
				}
				filterCount++;
			}
			if (reactionParameters.enableDistanceFilter)
			{
				// Vertical and horizontal matches are added together, then halved below.
				bool anyVertical = moveInfo.moveClassification.preferableVerticalDistance == (CharacterDistance)~0;
				for (int k = 0; k < characterDistances.Length; k++)
				{
					CharacterDistance characterDistance = characterDistances[k];
					if ((moveInfo.moveClassification.preferableVerticalDistance & characterDistance) != 0 || anyVertical)
					{
						switch (characterDistance)
						{
						case CharacterDistance.VeryClose:
							distanceScore += aiOutput[AIReaction.PlayMove_PreferableDistance_V_VeryClose];
							break;
						case CharacterDistance.Close:
							distanceScore += aiOutput[AIReaction.PlayMove_PreferableDistance_V_Close];
							break;
						case CharacterDistance.Mid:
							distanceScore += aiOutput[AIReaction.PlayMove_PreferableDistance_V_Mid];
							break;
						case CharacterDistance.Far:
							distanceScore += aiOutput[AIReaction.PlayMove_PreferableDistance_V_Far];
							break;
						case CharacterDistance.VeryFar:
							distanceScore += aiOutput[AIReaction.PlayMove_PreferableDistance_V_VeryFar];
							break;
						default:
						{
							float verticalAverage = (aiOutput[AIReaction.PlayMove_PreferableDistance_V_VeryClose] + aiOutput[AIReaction.PlayMove_PreferableDistance_V_Close] + aiOutput[AIReaction.PlayMove_PreferableDistance_V_Mid] + aiOutput[AIReaction.PlayMove_PreferableDistance_V_Far] + aiOutput[AIReaction.PlayMove_PreferableDistance_V_VeryFar]) * 0.2f;
							distanceScore += verticalAverage;
							break;
						}
						}
					}
					bool anyHorizontal = moveInfo.moveClassification.preferableHorizontalDistance == (CharacterDistance)~0;
					if ((moveInfo.moveClassification.preferableHorizontalDistance & characterDistance) != 0 || anyHorizontal)
					{
						switch (characterDistance)
						{
						case CharacterDistance.VeryClose:
							distanceScore += aiOutput[AIReaction.PlayMove_PreferableDistance_H_VeryClose];
							break;
						case CharacterDistance.Close:
							distanceScore += aiOutput[AIReaction.PlayMove_PreferableDistance_H_Close];
							break;
						case CharacterDistance.Mid:
							distanceScore += aiOutput[AIReaction.PlayMove_PreferableDistance_H_Mid];
							break;
						case CharacterDistance.Far:
							distanceScore += aiOutput[AIReaction.PlayMove_PreferableDistance_H_Far];
							break;
						case CharacterDistance.VeryFar:
							distanceScore += aiOutput[AIReaction.PlayMove_PreferableDistance_H_VeryFar];
							break;
						default:
						{
							float horizontalAverage = (aiOutput[AIReaction.PlayMove_PreferableDistance_H_VeryClose] + aiOutput[AIReaction.PlayMove_PreferableDistance_H_Close] + aiOutput[AIReaction.PlayMove_PreferableDistance_H_Mid] + aiOutput[AIReaction.PlayMove_PreferableDistance_H_Far] + aiOutput[AIReaction.PlayMove_PreferableDistance_H_VeryFar]) * 0.2f;
							distanceScore += horizontalAverage;
							break;
						}
						}
					}
				}
				// Example: vertical Close at 0.6 and horizontal Mid at 0.4 give (0.6 + 0.4) / 2 =
				// 0.5.
				distanceScore /= 2f;
				filterCount++;
			}
			// The damage, hit-confirm, speed and hit-type filters apply only to moves that have
			// hits.
			if (moveInfo.hits.Length != 0)
			{
				if (reactionParameters.enableDamageFilter)
				{
					switch (moveInfo.moveClassification.damage)
					{
					case AIDamage.VeryWeak:
						damageScore += aiOutput[AIReaction.PlayMove_Damage_VeryWeak];
						break;
					case AIDamage.Weak:
						damageScore += aiOutput[AIReaction.PlayMove_Damage_Weak];
						break;
					case AIDamage.Medium:
						damageScore += aiOutput[AIReaction.PlayMove_Damage_Medium];
						break;
					case AIDamage.Strong:
						damageScore += aiOutput[AIReaction.PlayMove_Damage_Strong];
						break;
					case AIDamage.VeryStrong:
						damageScore += aiOutput[AIReaction.PlayMove_Damage_VeryStrong];
						break;
					default:
						damageScore = (aiOutput[AIReaction.PlayMove_Damage_VeryWeak] + aiOutput[AIReaction.PlayMove_Damage_Weak] + aiOutput[AIReaction.PlayMove_Damage_Medium] + aiOutput[AIReaction.PlayMove_Damage_Strong] + aiOutput[AIReaction.PlayMove_Damage_VeryStrong]) * 0.2f;
						break;
					}
					filterCount++;
				}
				if (reactionParameters.enableHitConfirmTypeFilter)
				{
					switch (moveInfo.moveClassification.hitConfirmType)
					{
					case HitConfirmType.Hit:
						hitConfirmScore += aiOutput[AIReaction.PlayMove_HitConfirmType_Hit];
						break;
					case HitConfirmType.GrabCheck:
						hitConfirmScore += aiOutput[AIReaction.PlayMove_HitConfirmType_Throw];
						break;
					default:
						hitConfirmScore += (aiOutput[AIReaction.PlayMove_HitConfirmType_Hit] + aiOutput[AIReaction.PlayMove_HitConfirmType_Throw]) * 0.5f;
						break;
					}
					filterCount++;
				}
				if (reactionParameters.enableAttackSpeedFilter)
				{
					switch (moveInfo.moveClassification.startupSpeed)
					{
					case FrameSpeed.VeryFast:
						startupScore += aiOutput[AIReaction.PlayMove_StartupSpeed_VeryFast];
						break;
					case FrameSpeed.Fast:
						startupScore += aiOutput[AIReaction.PlayMove_StartupSpeed_Fast];
						break;
					case FrameSpeed.Normal:
						startupScore += aiOutput[AIReaction.PlayMove_StartupSpeed_Normal];
						break;
					case FrameSpeed.Slow:
						startupScore += aiOutput[AIReaction.PlayMove_StartupSpeed_Slow];
						break;
					case FrameSpeed.VerySlow:
						startupScore += aiOutput[AIReaction.PlayMove_StartupSpeed_VerySlow];
						break;
					default:
						startupScore += (aiOutput[AIReaction.PlayMove_StartupSpeed_VeryFast] + aiOutput[AIReaction.PlayMove_StartupSpeed_Fast] + aiOutput[AIReaction.PlayMove_StartupSpeed_Normal] + aiOutput[AIReaction.PlayMove_StartupSpeed_Slow] + aiOutput[AIReaction.PlayMove_StartupSpeed_VerySlow]) * 0.2f;
						break;
					}
					// Startup and recovery speed count as two filters.
					filterCount++;
					switch (moveInfo.moveClassification.recoverySpeed)
					{
					case FrameSpeed.VeryFast:
						recoveryScore += aiOutput[AIReaction.PlayMove_RecoverySpeed_VeryFast];
						break;
					case FrameSpeed.Fast:
						recoveryScore += aiOutput[AIReaction.PlayMove_RecoverySpeed_Fast];
						break;
					case FrameSpeed.Normal:
						recoveryScore += aiOutput[AIReaction.PlayMove_RecoverySpeed_Normal];
						break;
					case FrameSpeed.Slow:
						recoveryScore += aiOutput[AIReaction.PlayMove_RecoverySpeed_Slow];
						break;
					case FrameSpeed.VerySlow:
						recoveryScore += aiOutput[AIReaction.PlayMove_RecoverySpeed_VerySlow];
						break;
					default:
						recoveryScore += (aiOutput[AIReaction.PlayMove_RecoverySpeed_VeryFast] + aiOutput[AIReaction.PlayMove_RecoverySpeed_Fast] + aiOutput[AIReaction.PlayMove_RecoverySpeed_Normal] + aiOutput[AIReaction.PlayMove_RecoverySpeed_Slow] + aiOutput[AIReaction.PlayMove_RecoverySpeed_VerySlow]) * 0.2f;
						break;
					}
					filterCount++;
				}
				if (reactionParameters.enableHitTypeFilter)
				{
					switch (moveInfo.moveClassification.hitType)
					{
					case HitType.HighKnockdown:
						hitTypeScore += aiOutput[AIReaction.PlayMove_HitType_HighKnockdown];
						break;
					case HitType.Mid:
						hitTypeScore += aiOutput[AIReaction.PlayMove_HitType_HighLow];
						break;
					case HitType.KnockBack:
						hitTypeScore += aiOutput[AIReaction.PlayMove_HitType_KnockBack];
						break;
					case HitType.Launcher:
						hitTypeScore += aiOutput[AIReaction.PlayMove_HitType_Launcher];
						break;
					case HitType.Low:
						hitTypeScore += aiOutput[AIReaction.PlayMove_HitType_Low];
						break;
					case HitType.MidKnockdown:
						hitTypeScore += aiOutput[AIReaction.PlayMove_HitType_MidKnockdown];
						break;
					case HitType.Overhead:
						hitTypeScore += aiOutput[AIReaction.PlayMove_HitType_Overhead];
						break;
					case HitType.Sweep:
						hitTypeScore += aiOutput[AIReaction.PlayMove_HitType_Sweep];
						break;
					default:
						hitTypeScore += (aiOutput[AIReaction.PlayMove_HitType_HighKnockdown] + aiOutput[AIReaction.PlayMove_HitType_HighLow] + aiOutput[AIReaction.PlayMove_HitType_KnockBack] + aiOutput[AIReaction.PlayMove_HitType_Launcher] + aiOutput[AIReaction.PlayMove_HitType_Low] + aiOutput[AIReaction.PlayMove_HitType_MidKnockdown] + aiOutput[AIReaction.PlayMove_HitType_Overhead] + aiOutput[AIReaction.PlayMove_HitType_Sweep]) / 8f;
						break;
					}
					filterCount++;
				}
			}
			// With no filter applied, desirability stays at 0.
			if (filterCount > 0)
			{
				if (aiInfo.advancedOptions.attackDesirabilityCalculation == AIAttackDesirabilityCalculation.Average)
				{
					// Example: scores of 0.8 and 0.4 from two filters average to 0.6; an
					// aggressiveness of 0.5 then makes the weight 0.3.
					desirability = (attackTypeScore + rageScore + distanceScore + hitConfirmScore + startupScore + recoveryScore + hitTypeScore + damageScore + orientationScore) / (float)filterCount;
				}
				else if (aiInfo.advancedOptions.attackDesirabilityCalculation == AIAttackDesirabilityCalculation.ClampedSum)
				{
					// The sum is clamped into 0..1, so 0.8 + 0.4 gives 1.
					desirability = Mathf.Clamp01(attackTypeScore + rageScore + distanceScore + hitConfirmScore + startupScore + recoveryScore + hitTypeScore + damageScore + orientationScore);
				}
				else if (aiInfo.advancedOptions.attackDesirabilityCalculation == AIAttackDesirabilityCalculation.Max)
				{
					// Max compares all nine scores, with disabled filters at 0.
					desirability = MaxValue(attackTypeScore, rageScore, distanceScore, hitConfirmScore, startupScore, recoveryScore, hitTypeScore, damageScore, orientationScore);
				}
				else if (aiInfo.advancedOptions.attackDesirabilityCalculation == AIAttackDesirabilityCalculation.Min)
				{
					// Min replaces disabled filters with positive infinity so they cannot be the
					// minimum.
					desirability = MinValue(aiInfo.advancedOptions.reactionParameters.enableAttackTypeFilter ? attackTypeScore : float.PositiveInfinity, aiInfo.advancedOptions.reactionParameters.enableRageFilter ? rageScore : float.PositiveInfinity, aiInfo.advancedOptions.reactionParameters.enableDistanceFilter ? distanceScore : float.PositiveInfinity, aiInfo.advancedOptions.reactionParameters.enableHitConfirmTypeFilter ? hitConfirmScore : float.PositiveInfinity, aiInfo.advancedOptions.reactionParameters.enableAttackSpeedFilter ? startupScore : float.PositiveInfinity, aiInfo.advancedOptions.reactionParameters.enableHitTypeFilter ? hitTypeScore : float.PositiveInfinity, aiInfo.advancedOptions.reactionParameters.enableDamageFilter ? damageScore : float.PositiveInfinity, aiInfo.advancedOptions.reactionParameters.enableOrientationFilter ? orientationScore : float.PositiveInfinity, aiInfo.advancedOptions.reactionParameters.enableAttackSpeedFilter ? recoveryScore : float.PositiveInfinity);
				}
			}
			movements.Add(GetMovementInfo(moveInfo.moveName, desirability * aggressiveness, turnToFaceOpponent: true));
		}
		// If no attack move qualified, nothing more is added.
		int count = movements.Count;
		if (count <= firstMoveIndex)
		{
			return;
		}
		// Without rule following, the weight is split among the attack moves: four moves at 0.4
		// each become 0.1.
		if (!useBestAvailableMove)
		{
			float moveCount = count - firstMoveIndex;
			for (int l = firstMoveIndex; l < count; l++)
			{
				movements[l].weight /= moveCount;
			}
		}
		// Can add a second entry for one random attack move, weighted by the random-attack output
		// and not divided.
		if (aiInfo.advancedOptions.playRandomMoves && aiOutput.TryGetValue(AIReaction.PlayMove_RandomAttack, out desirability))
		{
			MovementInfo randomMove = movements[UnityEngine.Random.Range(firstMoveIndex, count)];
			movements.Add(GetMovementInfo(randomMove.name, desirability * aggressiveness, turnToFaceOpponent: true));
		}
	}

	/// <summary>
	/// Returns the largest of nine values. A NaN in f1 is kept, because every comparison with NaN
	/// is false; a NaN in a later argument is skipped.
	/// </summary>
	public static float MaxValue(float f1, float f2, float f3, float f4, float f5, float f6, float f7, float f8, float f9)
	{
		float max = f1;
		if (f2 > max)
		{
			max = f2;
		}
		if (f3 > max)
		{
			max = f3;
		}
		if (f4 > max)
		{
			max = f4;
		}
		if (f5 > max)
		{
			max = f5;
		}
		if (f6 > max)
		{
			max = f6;
		}
		if (f7 > max)
		{
			max = f7;
		}
		if (f8 > max)
		{
			max = f8;
		}
		if (f9 > max)
		{
			max = f9;
		}
		return max;
	}

	/// <summary>
	/// Returns the smallest of nine values, with the same NaN behaviour as MaxValue.
	/// </summary>
	public static float MinValue(float f1, float f2, float f3, float f4, float f5, float f6, float f7, float f8, float f9)
	{
		float min = f1;
		if (f2 < min)
		{
			min = f2;
		}
		if (f3 < min)
		{
			min = f3;
		}
		if (f4 < min)
		{
			min = f4;
		}
		if (f5 < min)
		{
			min = f5;
		}
		if (f6 < min)
		{
			min = f6;
		}
		if (f7 < min)
		{
			min = f7;
		}
		if (f8 < min)
		{
			min = f8;
		}
		if (f9 < min)
		{
			min = f9;
		}
		return min;
	}

	/// <summary>
	/// True for the listed attack classifications and for Neutral.
	/// </summary>
	private bool IsAttackMove(MoveInfo moveInfo)
	{
		if (moveInfo.moveClassification.attackType != AttackType.UpAttack && moveInfo.moveClassification.attackType != AttackType.BackAttack && moveInfo.moveClassification.attackType != AttackType.DownAttack && moveInfo.moveClassification.attackType != AttackType.ForwardAttack && moveInfo.moveClassification.attackType != AttackType.UpAttack && moveInfo.moveClassification.attackType != AttackType.NeutralSpecial && moveInfo.moveClassification.attackType != AttackType.ForwardSpecial && moveInfo.moveClassification.attackType != AttackType.SmashDown && moveInfo.moveClassification.attackType != AttackType.SmashSide && moveInfo.moveClassification.attackType != AttackType.SmashUp)
		{
			return moveInfo.moveClassification.attackType == AttackType.Neutral;
		}
		return true;
	}

	/// <summary>
	/// Returns the default, with every flag false, when either side is missing.
	/// </summary>
	private MoveValidationState GetMoveValidationState(BrawlerCharacterController self, BrawlerCharacter currentOpponent)
	{
		MoveValidationState result = default(MoveValidationState);
		if (!self || !currentOpponent)
		{
			return result;
		}
		result.attackMovesLocked = GameplayController.GAMEPLAY_CONFIG.lockMovements || ((bool)self.Character.CurrentMove.Move && self.Character.CurrentMove.Move.lockedinput && self.Character.CurrentMove.Move.frameLinks.Length == 0);
		result.basicMovesLocked = GameplayController.GAMEPLAY_CONFIG.lockInputs;
		result.isAttacking = (bool)self.Character.CurrentMove.Move;
		result.isDown = !aiInfo.advancedOptions.reactionParameters.inputWhenDown && self.Character.BehaviourState.IsFlatDown;
		result.isStunned = !aiInfo.advancedOptions.reactionParameters.inputWhenStunned && self.StunTime > 0f;
		result.canEnterRage = self.RageReady;
		result.canComboBreak = self.ComboBreakerReady;
		result.isJumping = self.Character.BehaviourState.IsJumping;
		result.isLandingOrTakingOff = self.Character.BehaviourState.IsTakingOff || self.Character.BehaviourState.IsLanding;
		result.isOpponentDown = currentOpponent.BehaviourState.IsFlatDown;
		return result;
	}

	/// <summary>
	/// Decides whether a reaction is allowed right now; a missing self or opponent rejects every
	/// reaction.
	/// </summary>
	private bool ValidateReaction(AIReactionType reactionType, BrawlerCharacterController self, BrawlerCharacter currentOpponent, MoveValidationState validationState)
	{
		if (!self || !currentOpponent)
		{
			return false;
		}
		switch (reactionType)
		{
		case AIReactionType.Idle:
			// Idle is rejected while a path is waiting to be followed, so pathing reactions take
			// over.
			if (((AIInput)self.Input).PathFindingAgent.PathReadyToFollow)
			{
				return false;
			}
			return true;
		case AIReactionType.MoveCloser:
		case AIReactionType.MoveFurther:
		case AIReactionType.WalkAround:
		case AIReactionType.GoToSafety:
			// Pathing reactions only need basic input unlocked and the character neither stunned
			// nor down.
			return !validationState.basicMovesLocked && !validationState.isStunned && !validationState.isDown;
		case AIReactionType.JumpStraight:
			// With autoDoubleJump on, a straight jump is allowed when last frame's vertical
			// velocity is below -5 or the character touches something below; with it off, only
			// when not already jumping. At least one jump must remain in both cases.
			if (!validationState.basicMovesLocked && !validationState.isStunned && !validationState.isDown && !validationState.isAttacking && (aiInfo.rulesGenerator.autoDoubleJump ? (self.Character.Movement.VelocityLastFrame.y < -5f || self.Character.Movement.State.IsCollidingBelow) : (!validationState.isJumping)))
			{
				return self.Character.BehaviourState.AvailableJumps > 0;
			}
			return false;
		case AIReactionType.JumpForward:
			return !validationState.basicMovesLocked && !validationState.isStunned && !validationState.isDown && !validationState.isAttacking && !validationState.isJumping && self.Character.BehaviourState.AvailableJumps > 0;
		case AIReactionType.JumpBack:
			return !validationState.basicMovesLocked && !validationState.isStunned && !validationState.isDown && !validationState.isAttacking && !validationState.isJumping && self.Character.BehaviourState.AvailableJumps > 0;
		case AIReactionType.PlayMove:
			// Also rejected while landing or taking off. An opponent who is down can be attacked
			// only when attackWhenEnemyIsDown is set.
			return !validationState.basicMovesLocked && !validationState.attackMovesLocked && !validationState.isStunned && !validationState.isDown && !validationState.isLandingOrTakingOff && (aiInfo.advancedOptions.reactionParameters.attackWhenEnemyIsDown || !validationState.isOpponentDown);
		case AIReactionType.Recover:
			// Allowed when recovery is possible and the character is not in the jump-up or
			// double-jump-up basic move.
			if (self.Character.RecoveryPossible() && self.Character.CurrentBasicMove != self.Character.MovesHelper.BasicMoves.bm_jumpUp)
			{
				return self.Character.CurrentBasicMove != self.Character.MovesHelper.BasicMoves.bm_jumpDoubleUp;
			}
			return false;
		case AIReactionType.Idle_TestGoToSafety:
		{
			// Only walrus characters with pillars available pass.
			WalrusCharacter walrusCharacter = self.Character as WalrusCharacter;
			return (bool)walrusCharacter && walrusCharacter.HasPillarsAvailable();
		}
		case AIReactionType.Flip:
			return !self.Character.BehaviourState.IsTurning && !turnInputCached;
		case AIReactionType.PlaySpecificMove:
			// Allowed when the rules generator has a specific move set.
			return aiInfo.rulesGenerator.specificMove;
		default:
			// The remaining reactions, such as Evade, ComboBreak, EnterRage, AirDashTowardsTarget
			// and DI, only require that the character is not landing or taking off.
			return !validationState.isLandingOrTakingOff;
		}
	}
}
