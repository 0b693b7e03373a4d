/*
 * Turns a target position into a path of grid cells from the level's shared pathfinder, then turns
 * that path into simulated stick and jump input for an AI character, one frame at a time. FindPath
 * fills a pooled PathData with the agent's sizes in cells and hands it to the pathfinder. The
 * result comes back through PathReadyData.SendInstructions into PathReady, which stores the path
 * in walking order and returns the PathData to the pool. Each frame FollowCurrentPath clears the
 * input events, measures the character against the previous, current and next cells, moves to the
 * next cell once both axes are reached, and presses left, right, down or jump. Initialize must run
 * first because it creates the path list and the pool, and SetCharacterStats must run before any
 * request because it sets the character, the input and the jump sizes.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;



/// <summary>
/// Parameters for one path search, with sizes counted in grid cells. Instances come from the
/// agent's pool and go back to it in PathReady.
/// </summary>
public class PathData
{
	/// <summary>
	/// Static, so one flag is shared by every request.
	/// </summary>
	public static bool cancel;

	public PathfindingAgent agent;

	public Vector3 startPosition;
	public Vector3 endPosition;

	public bool endOnGround;

	/// <summary>
	/// Floored from world distances in SetupJumpHeights, so a planned jump is never larger than the
	/// computed one.
	/// </summary>
	public int jumpHeight;
	public int smallJumpHeight;
	public int doubleJumpHeight;
	public int jumpWidth;
	public int smallJumpWidth;
	public int doubleJumpWidth;
	public int maxJumpCount;
	/// <summary>
	/// Jumps the character still had when the request was made, taken from
	/// BehaviourState.AvailableJumps.
	/// </summary>
	public int availableJumps;

	public int characterHeight;
	public int characterWidth;

	public float airMovementSpeed;

	/// <summary>
	/// Taken from the AI's advanced options each time a request is built.
	/// </summary>
	public float groundNodeCost;
	public float jumpNodeCost;
	public float doubleJumpNodeCost;
	public float mainPlatformHeight;

	public Pathfinding pathFinding;
}

/// <summary>
/// Result of one search, carried back to the agent that asked for it.
/// </summary>
public class PathReadyData
{
	public PathfindingAgent agent;
	public PathData pathData;

	public List<PathFinderNode> debugPath;
	public List<PathNode> path;

	public bool pathComplete; // The whole path calculated so far is the complete path, even if not reaching the target position
	public bool pathFound;

	public int endJumpLength;
	public int endJumpCounter;

	/// <summary>
	/// Unity's bool conversion treats a destroyed agent as false, so a result for a destroyed agent
	/// is dropped here instead of being delivered.
	/// </summary>
	public void SendInstructions()
	{
		if (agent)
		{
			agent.PathReady(path, pathFound, pathComplete, pathData);
		}
	}
}

/// <summary>
/// One step of a followed path. When the agent reaches a node with jumpNode set, it computes how
/// many frames to hold jump.
/// </summary>
public struct PathNode
{
	public NavCell navCell;
	public bool jumpNode;

	public PathNode(NavCell cell, bool jump)
	{
		this.navCell = cell;
		this.jumpNode = jump;
	}
}

/// <summary>
/// Per-cell search record. It is a struct, so UpdateState and UpdateJumpCount return changed
/// copies, and the caller must store each copy back or the change is lost.
/// </summary>
public struct PathFinderNode
{
	public float F; // f = gone distance + heuristic
	public float G;

	public int PX; //parent x
	public int PY; //parent y
	public int Pz; //parent z

	public int JumpLength;
	public int JumpCounter;

	public NodeStatus Status;

	internal PathFinderNode UpdateState(NodeStatus status)
	{
		var s = this;
		s.Status = status;
		return s;
	}

	internal PathFinderNode UpdateJumpCount(int v)
	{
		var s = this;
		s.JumpCounter = v;
		return s;
	}
}

/// <summary>
/// Handle placed in the priority queue. ComparePFNodeMatrix reads it as matrix[xy][z], so xy picks
/// the cell's list and z picks the entry in that list.
/// </summary>
public class Location : Priority_Queue.FastPriorityQueueNode
{
	public int xy;
	public int z;

	public Location(int xy, int z)
	{
		this.xy = xy;
		this.z = z;
	}
}

/// <summary>
/// Orders queue handles by the F of the node they point to, lowest first. It keeps a reference to
/// the matrix rather than copies, so every comparison sees the current F. Equal F returns 0, so
/// ties have no fixed order.
/// </summary>
class ComparePFNodeMatrix : IComparer<Location>
{
	private List<PathFinderNode>[] mMatrix;

	public ComparePFNodeMatrix(List<PathFinderNode>[] matrix)
	{
		mMatrix = matrix;
	}

	public int Compare(Location a, Location b)
	{
		if (mMatrix[a.xy][a.z].F > mMatrix[b.xy][b.z].F)
			return 1;
		if (mMatrix[a.xy][a.z].F < mMatrix[b.xy][b.z].F)
			return -1;

		return 0;
	}
}

/// <summary>
/// Pairs a cell id with a GameObject. Serializable lets Unity store it in inspector fields.
/// </summary>
[Serializable]
public struct CelToGo
{
	public int cel;
	public GameObject go;

	public CelToGo(int celID, GameObject go)
	{
		this.cel = celID;
		this.go = go;
	}
}

/// <summary>
/// This script should be responsible for the navigation of a character.
/// It should be given a destination it wants to go to, and it will make use of the 
/// Navigation graph in order to get there, then tell the inputs what to press.
/// </summary>
public class PathfindingAgent : MonoBehaviour
{
    /// <summary>
    /// Set in SetCharacterStats. Most of the methods below dereference it.
    /// </summary>
    protected BrawlerCharacter character;
	protected AIInput input;

	public event Action onPathReady;

    /// <summary>
    /// Throws if Initialize has not created the list yet.
    /// </summary>
    public bool PathReadyToFollow
    {
        get
        {
            return path.Count > 0;
        }
    }

	public int JumpHeightC
	{
		get
		{
			return jumpHeight;
		}
	}

	public int SmallJumpHeightC
	{
		get
		{
			return smallJumpHeight;
		}
	}

	public int DoubleJumpHeightC
	{
		get
		{
			return doubleJumpHeight;
		}
	}

	public int JumpCount
	{
		get
		{
			return maxJumpCount;
		}
	}

	public int CharacterHeight
	{
		get
		{
			return characterHeight;
		}
	}

	public int CharacterWidth
	{
		get
		{
			return characterWidth;
		}
	}

	public bool ReachX
	{
		get
		{
			return reachedX;
		}
	}

	public bool ReachY
	{
		get
		{
			return reachedY;
		}
	}

	/// <summary>
	/// Set to false by PathReady and to true by ResetPath.
	/// </summary>
	public bool PathDone  { get; private set; }
	public bool PathComplete{ get; private set; }

	/// <summary>
	/// PathReady reverses the received nodes, so index 0 is the first cell to walk to and the last
	/// index is the destination.
	/// </summary>
	List<PathNode> path; // Inverted path, goes from end to start. The start should not be included.
	public List<PathNode> Path
	{
		get
		{
			return path;
		}
		set
		{
			path = value;
		}
	}

	/// <summary>
	/// World positions around currentCellIndex, refreshed by GetContext every followed frame.
	/// </summary>
	Vector3 prevCell;
	Vector3 currCell;
	Vector3 nextCell;

	/// <summary>
	/// Index into path of the cell being steered toward. ResetPath sets it to -1 while the path is
	/// empty, and PathReady sets it back to 0.
	/// </summary>
	int currentCellIndex = 0;

	public const float MAX_POSITION_ERROR = 0.2f; // in meters

	/// <summary>
	/// Number of consecutive frames with an unchanged pathPosition before FollowCurrentPath
	/// requests a new path.
	/// </summary>
	const int MAX_STUCK_FRAMES = 10;                            
	int oneWayPlatformLayer = -1;
	int stuckFrameCount;
	/// <summary>
	/// Frames left to hold jump. FollowCurrentPath presses jump and counts down while this is above
	/// zero, and 0 means no press is pending.
	/// </summary>
	int nrFramesOfJumping;
	Vector3 oldPosition;

	/// <summary>
	/// Snapshot of the previous CurrentPathUnreachable2 call, used to tell whether the character is
	/// getting closer to the current cell.
	/// </summary>
	float lastSqrDistance = float.MaxValue;
	float lastSqrDistanceSecond = float.MaxValue;
	Vector3 lastCharacterPosition = Vector3.zero;
	bool lastFrameGrounded = true;

	int jumpHeight;
	int smallJumpHeight;
	int doubleJumpHeight;
	int jumpWidth;
	int smallJumpWidth;
	int doubleJumpWidth;
	int maxJumpCount;

	int characterHeight;
	int characterWidth;

	float jumpDelay;
	float airMovementSpeed;

	/// <summary>
	/// Vertical offset only, from the character's desired position to the grounded cell it stands
	/// in. Adding it lets character positions be compared directly with cell positions.
	/// </summary>
	Vector3 verticalCellOffset;

	/// <summary>
	/// Take-off length in frames, from SetTakeOffLength. For example, 0.25 s gives 15 frames.
	/// </summary>
	int takeOffLengthFrames;
	int sprintReactionFrames;

	/// <summary>
	/// Kept so that a later SetCharacterStats can stop a wait that is still running before it
	/// starts a new one.
	/// </summary>
	Coroutine offsetCR;

	/// <summary>
	/// Stopping distance v²/(2·friction) under constant deceleration. For example, speed 6 with
	/// friction 12 gives 36/24 = 1.5.
	/// </summary>
	float breakDistanceRun;
	float breakDistanceSprint;

	/// <summary>
	/// Edges of the platform under the respawn point. They are computed lazily and marked stale on
	/// each landing by UpdateNavigationOffset.
	/// </summary>
	NavCell groundLeftEdge;
	NavCell groundRightEdge;
	bool groundPlatformEdgesSet;
	bool currCellOnGround;
	bool reachedX;
	bool reachedY;

	Queue<PathData> pathDataCache; // Cache for avoiding garbage

	/// <summary>
	/// Computes the edges on first read after they were marked stale.
	/// </summary>
	public Vector3 GroundPlatformLeftEdge{
		get
		{
			if (!groundPlatformEdgesSet)
			{
				SetGroundPlatformEdges();
			}
			return groundLeftEdge.position;
		}
	}
	public Vector3 GroundPlatformRightEdge{
		get
		{
			if (!groundPlatformEdgesSet)
			{
				SetGroundPlatformEdges();
			}
			return groundRightEdge.position;
		}
	}

    /// <summary>
    /// Must run before anything that reads path or the pool. The pool is pre-filled with 100
    /// PathData objects. NameToLayer returns -1 when no layer has that name.
    /// </summary>
    public void Initialize(AIInput aiInput)
    {
		oneWayPlatformLayer = LayerMask.NameToLayer("OneWayPlatform");

		pathDataCache = new Queue<PathData>(100);
		path = new List<PathNode>(1000);
		for (int i = 0; i < 100; i++)
		{
			pathDataCache.Enqueue(new PathData());
		}
    }

	/// <summary>
	/// Assumes 60 frames per second and rounds up, so any partial frame counts as a whole one.
	/// </summary>
	public void SetTakeOffLength(float length)
	{
		takeOffLengthFrames = Mathf.CeilToInt(length * 60f);
	}

   

    internal void SetCharacterStats(BrawlerCharacter bCharacter)
    {
        var cInfo = bCharacter.Player.PlayerSetup.Hero.UFECharacter;

        character = bCharacter;

        breakDistanceRun = Mathf.Pow(character.RunSpeed, 2) / (character.CharacterInfo.physics.frictionOnGround * 2f);
        breakDistanceSprint = Mathf.Pow(character.CharacterInfo.physics.sprintSpeed, 2) / (character.CharacterInfo.physics.frictionOnGround * 2f);

        input = (AIInput)bCharacter.Controller.Input;

        maxJumpCount = cInfo.physics.multiJumps;
        // Rounded up so the character is never counted smaller than its collider. For example, 1.7
        // m tall with 0.5 m cells gives 3.4, which becomes 4 cells.
        characterHeight = Mathf.CeilToInt(bCharacter.characterCollider.bounds.size.y / LevelSetup.Instance.pathfinding.grid.cellSize);
        characterWidth = Mathf.CeilToInt(bCharacter.characterCollider.bounds.size.x / LevelSetup.Instance.pathfinding.grid.cellSize);

        SetupJumpHeights(cInfo);

        // Restarting the wait means a stats change always measures the offset again from scratch.
        if (offsetCR != null)
        {
            StopCoroutine(offsetCR);
        }
        offsetCR = StartCoroutine(SetNavigationOffsetCR());
    }

	/// <summary>
	/// Keeps only the y difference, because only height separates the grid's cells from the
	/// character's feet.
	/// </summary>
	private void SetNavigationOffset()
	{		
		if (character == null)
			return;

		NavCell standingCell = LevelSetup.Instance.pathfinding.grid.GetClosestGroundedCellToPosition(character.Movement.DesiredPosition, false);

		if (standingCell != null)
		{
			verticalCellOffset = standingCell.position - character.Movement.DesiredPosition;
			verticalCellOffset.x = 0;
			verticalCellOffset.z = 0;
		}
	}

    /// <summary>
    /// Clears the offset and then waits for the character to be grounded, because measuring against
    /// the closest grounded cell while airborne would record the jump height as the offset.
    /// </summary>
    IEnumerator SetNavigationOffsetCR()
    {
		verticalCellOffset = Vector3.zero;
        while(!character.Movement.State.IsGrounded)
        {
            yield return null;
        }

        SetNavigationOffset();
    }

	/// <summary>
	/// Converts each jump's duration and height into whole cells, rounding down. For example, 0.8 s
	/// in the air at speed 5 with 0.5 m cells gives a width of 8, and a height of 2.3 m gives 4.
	/// </summary>
	void SetupJumpHeights(BrawlerCharacterInfo cInfo)
    {
		CharacterMovement.JumpVariables jv = character.Movement.GetJumpVars(cInfo.physics.weight, cInfo.physics.jumpForce);
		jumpWidth = Mathf.FloorToInt(jv.JumpDuration * cInfo.physics.speedInAir / LevelSetup.Instance.pathfinding.grid.cellSize);
		jumpHeight = Mathf.FloorToInt(jv.JumpHeight / LevelSetup.Instance.pathfinding.grid.cellSize);

		 CharacterMovement.JumpVariables sjv = character.Movement.GetJumpVars(cInfo.physics.weight, cInfo.physics.smallJumpForce);
		smallJumpWidth = Mathf.FloorToInt(sjv.JumpDuration * cInfo.physics.speedInAir / LevelSetup.Instance.pathfinding.grid.cellSize);
		smallJumpHeight = Mathf.FloorToInt(sjv.JumpHeight / LevelSetup.Instance.pathfinding.grid.cellSize);

		CharacterMovement.JumpVariables djv = character.Movement.GetJumpVars(cInfo.physics.weight, cInfo.physics.doublejumpForce);
		doubleJumpHeight = Mathf.FloorToInt(djv.JumpHeight / LevelSetup.Instance.pathfinding.grid.cellSize);
		doubleJumpWidth = Mathf.FloorToInt(djv.JumpDuration * cInfo.physics.speedInAir / LevelSetup.Instance.pathfinding.grid.cellSize);

		// FollowCurrentPath multiplies this by horizontal velocity, so it acts as a time that
		// converts speed into the distance covered before the jump starts.
		jumpDelay = cInfo.physics.jumpDelay * GameplayController.InputDeltaTime;


	}

    /// <summary>
    /// Only a found path with more than one node replaces the current one, otherwise the old path
    /// stays. In every case pData goes back to the pool. A jump already being held keeps its
    /// remaining frames rather than being recomputed for the new first node.
    /// </summary>
    public void PathReady(List<PathNode> newInvertedPath, 
		bool pathFound, bool pathComplete, PathData pData)
    {
        if (pathFound)
		{
			if (newInvertedPath.Count > 1)
			{
				path.Clear();
			
				for (int i = newInvertedPath.Count; --i >= 0;)
				{
					path.Add(newInvertedPath[i]);
				}

				currentCellIndex = 0;
				stuckFrameCount = 0;
				PathDone = false;
				PathComplete = pathComplete;
				if(nrFramesOfJumping == 0)
				{
					if (path[currentCellIndex].jumpNode)		
					{
						nrFramesOfJumping = GetJumpFramesForCell(currentCellIndex);
					}
				}

				EventHandlerExtensions.InvokeSafe(onPathReady);
				// Setting -1 makes the next CurrentPathUnreachable2 call only record a baseline
				// instead of comparing against the old path.
				lastPathIndex = -1;
			}
		}
		pathDataCache.Enqueue(pData);
    }

	int lastPathIndex = 0;

	MoveInfo lastMoveInfo;

    /// <summary>
    /// Requests a path only when none is held, the current one is judged unreachable, or the target
    /// moved. Unity's Vector3 equality tolerates tiny differences. Because of short-circuiting,
    /// CurrentPathUnreachable2 and its snapshot update run only when a path exists. The answer
    /// arrives later through PathReady.
    /// </summary>
    public void FindPath(Vector3 endPosition, bool endOnGround)
    {
        if (path.Count == 0 || CurrentPathUnreachable2() || endPosition != lastTargetPosition)
        {
            lastTargetPosition = endPosition;
            lastTargetOnGround = endOnGround;
            PathData pData = GetPathData(character.Movement.DesiredPosition,
                endPosition,
                endOnGround,
                jumpHeight, smallJumpHeight, doubleJumpHeight,
                jumpWidth, smallJumpWidth, doubleJumpWidth,
                maxJumpCount,
                characterHeight, characterWidth,
                character.BehaviourState.AvailableJumps,
                this,
                input.FuzzyAI.AIInfo.advancedOptions.groundNodeCost,
                input.FuzzyAI.AIInfo.advancedOptions.jumpNodeCost,
                input.FuzzyAI.AIInfo.advancedOptions.doubleJumpCost);
            LevelSetup.Instance.pathfinding.FindPath(pData);
        }
    }

	/// <summary>
	/// Takes a pooled object when one is free and creates a new one otherwise. Every field is
	/// overwritten, so nothing from an earlier request carries over.
	/// </summary>
	PathData GetPathData(Vector3 start, Vector3 end, bool endOnGround,
		int jumpHeightCel, int smallJumpHeightCel, int doubleJumpHeightCel,
		int jumpWidthCel, int smallJumpWidthCel, int doubleJumpWidthCel,
		int maxJumpCount, 
		int characterHeightCel, int characterWidthCel, int availableJumps,
		PathfindingAgent agent,
		float groundNodeCost, float jumpNodeCost, float doubleJumpNodeCost)
	{
		PathData p = null;
		if (pathDataCache.Count > 0)
		{
			p = pathDataCache.Dequeue();
		}
		else
		{
			p = new PathData();
		}
		p.startPosition = start;
		p.endPosition = end;
		p.endOnGround = endOnGround;

		p.jumpHeight = jumpHeightCel;
		p.smallJumpHeight = smallJumpHeightCel;
		p.doubleJumpHeight = doubleJumpHeightCel;
		p.jumpWidth = jumpWidthCel;
		p.smallJumpWidth = smallJumpWidthCel;
		p.doubleJumpWidth = doubleJumpWidthCel;
		p.maxJumpCount = maxJumpCount;
		p.availableJumps = availableJumps;

		p.characterHeight = characterHeightCel;
		p.characterWidth = characterWidthCel;
		p.agent = agent;
		p.groundNodeCost = groundNodeCost;
		p.jumpNodeCost = jumpNodeCost;
		p.doubleJumpNodeCost = doubleJumpNodeCost;

		p.mainPlatformHeight = GameplayController.Instance.MainPlatformHeight;
		p.pathFinding = LevelSetup.Instance.pathfinding;

		return p;
	}

	/// <summary>
	/// Flags the path once the distance to the current cell has grown since the previous call for
	/// the same index.
	/// </summary>
	bool CurrentPathUnreachable()
	{
		if(path.Count > 0)
		{
			bool unreachable = false;
			var sqrDist = (path[currentCellIndex].navCell.position - character.Movement.CurrentPosition).sqrMagnitude;
			if (lastPathIndex == currentCellIndex)
			{
				unreachable = sqrDist > lastSqrDistance;
			}
			lastSqrDistance = sqrDist;
			lastPathIndex = currentCellIndex;
			return unreachable;
		}
		return false;
	}

	/// <summary>
	/// Judges the current cell unreachable when the character is doing a move or is stunned, when
	/// its grounded state flipped and the step into this cell was not a jump, or when the distance
	/// grew while the last movement pointed away from a cell at or above the character. It records
	/// a new snapshot on every call. A lastPathIndex of -1 skips the comparison once.
	/// </summary>
	bool CurrentPathUnreachable2()
	{
		if(path.Count > 0)
		{
			bool unreachable = false;
			var sqrDist = (path[currentCellIndex].navCell.position - character.Movement.CurrentPosition).sqrMagnitude;
			if (lastPathIndex == currentCellIndex && lastPathIndex >= 0)
			{
				if(character.CurrentMove.Move || character.Controller.StunTime > 0)
				{
					unreachable = true;
				}
				else
				{
					if (character.Movement.State.IsGrounded != lastFrameGrounded &&
						(currentCellIndex == 0 || !path[currentCellIndex - 1].jumpNode))
					{
						unreachable = true;
					}
					else if (sqrDist > lastSqrDistance)
					{
						var deltaMovement = character.Movement.CurrentPosition - lastCharacterPosition;

						if (deltaMovement.sqrMagnitude > 0)
						{
							// Make sure that the character has moved towards the target
							if (Vector3.Dot(deltaMovement, path[currentCellIndex].navCell.position - character.Movement.CurrentPosition) < 0)
							{
								if (path[currentCellIndex].navCell.position.y >= character.Movement.CurrentPosition.y)
								{
									unreachable = true;
								}
							}
						}
					}
				}
			}

			lastSqrDistance = sqrDist;
			lastPathIndex = currentCellIndex;

			lastCharacterPosition = character.Movement.CurrentPosition;
			lastFrameGrounded = character.Movement.State.IsGrounded;
			lastMoveInfo = character.CurrentMove.Move;

			return unreachable;
		}
		return false;
	}

	/// <summary>
	/// Direction buttons set the matching axis to +1 or -1, and every other button is looked up
	/// among the input references and pressed.
	/// </summary>
	void SetButton(InputEvents[] inputEvent, InputButton button, bool bState)
    {
		try
		{
			int idx = -1;             
			switch (button)
			{
			case InputButton.Forward:
				idx = input.GetReferencesIndex(input.HorizontalAxis);
				inputEvent[idx].Update(InputType.HorizontalAxis, 1f);
				break;
			case InputButton.Back:
				idx = input.GetReferencesIndex(input.HorizontalAxis);
				inputEvent[idx].Update(InputType.HorizontalAxis, -1f);
				break;
			case InputButton.Up:
				idx = input.GetReferencesIndex(input.VerticalAxis);
				inputEvent[idx].Update(InputType.VerticalAxis, 1f);
				break;
			case InputButton.Down:
				idx = input.GetReferencesIndex(input.VerticalAxis);
				inputEvent[idx].Update(InputType.VerticalAxis, -1f);
				break;
			default:
				RewiredInputReference iref = input.GetInputReferenceByButton(button);
				idx = input.GetReferencesIndex(iref);
				inputEvent[idx].Update(true);
				break;
			}
		}
		catch(Exception)
		{
			throw;
		}


	}

    bool CharacterOnGround
    {
        get
        {
            return character.Movement.State.IsGrounded;
        }
    }

	Vector3 lastTargetPosition;
	bool lastTargetOnGround;

	/// <summary>
	/// Removes pending orders so the pathfinder stops working for an agent that no longer exists.
	/// </summary>
	void OnDestroy()
	{
		if (LevelSetup.Instance != null)
		{
			LevelSetup.Instance.pathfinding.ClearAllOrdersForAgent(this);
		}
	}

	/// <summary>
	/// Inputs are reset on every call, so a direction stays pressed only while this runs each
	/// frame. With one node or none, nothing but the reset happens.
	/// </summary>
	public InputEvents[] FollowCurrentPath(ref InputEvents[] inputEvent)
    {
		UpdateNavigationOffset();
		for (int i = 0; i < inputEvent.Length; i++)
		{
			inputEvent[i].Reset();
		}

		if (path.Count > 1)
		{
			// Account for the height offset of the pathfinding grid above the ground
			pathPosition = character.Movement.CurrentPosition + verticalCellOffset;
			GetContext(pathPosition, out prevCell, out currCell, out nextCell, out currCellOnGround, out reachedX, out reachedY);

			// Check for having reached a node
			if (reachedX && reachedY)
			{
				// The last node have been reached
				if (currentCellIndex >= path.Count - 1)
				{
					// DestinationReached clears the path, so following stops from the next frame.
					DestinationReached();
				}
				else
				{
					if (path[currentCellIndex].jumpNode)
					{
						// A jump node in the air, or one with no press pending, gets a fresh
						// count, which lets a mid-air node start another jump.
						if (!currCellOnGround || nrFramesOfJumping == 0)
						{
							nrFramesOfJumping = GetJumpFramesForCell(currentCellIndex);
						}
					}

					currentCellIndex++;

					// Refreshes the context for the new index so the rest of this frame steers
					// toward the next cell.
					GetContext(pathPosition, out prevCell, out currCell, out nextCell, out currCellOnGround, out reachedX, out reachedY);
				}
			}

			// Go down through one way platform
			if (pathPosition.y - currCell.y > LevelSetup.Instance.pathfinding.grid.cellSize / 2 && character.Movement.StandingOnLayer(oneWayPlatformLayer))
			{
				SetButton(inputEvent, InputButton.Down, true);
			}
			
			if (nrFramesOfJumping > 0)
			{
				SetButton(inputEvent, InputButton.Jump, true);
				nrFramesOfJumping--;
			}


			if (!reachedX)
            {
				if (currCellOnGround && CharacterOnGround)
				{
					// Moves the take-off point back toward the previous cell by velocity times
					// jumpDelay, so the press lands early enough. For example, speed 4 and
					// jumpDelay 0.05 move it 0.2 m earlier.
					if (path[currentCellIndex].jumpNode && nrFramesOfJumping == 0)
					{
						float a = Mathf.Abs(character.Movement.VelocityLastFrame.x * jumpDelay);
						Vector3 jumppone = currCell.x < prevCell.x ?
												currCell + Vector3.right * a :
												currCell - Vector3.right * a;
                        if (ReachedX(pathPosition, prevCell, jumppone, nextCell))
						{
							// Start jump
							nrFramesOfJumping = GetJumpFramesForCell(currentCellIndex);
						}
					}

					if (reachedY)
					{
						// With auto sprint on, the character runs whenever this segment's
						// horizontal length exceeds the threshold.
						if (input.FuzzyAI.AIInfo.rulesGenerator.autoSprint)
						{
							input.FuzzyAI.ShouldRun = System.Math.Abs(currCell.x - prevCell.x) > input.FuzzyAI.AIInfo.rulesGenerator.sprintTresholdDistance;
						}
					}
				}

                // An exact match presses neither direction.
                if (currCell.x - pathPosition.x > 0f)
                {
                    GoRight(inputEvent);
                }
                else if (currCell.x - pathPosition.x < 0f)
                {
					GoLeft(inputEvent);
                }
			}
			// Checking for end ground nodes 
			// airborne towards another platform
			else if (!reachedY && path.Count > currentCellIndex + 1 && !currCellOnGround)
			{   
				//	
				//  | <= we need the characters crossX to cross this tile
				// -- 
				// -*-
				// --
				//
				// For a double wide character:
				// --
				// --
				//   -!-
				//   -!-
				//   --
				//
				// The nextTiles x position is not correct, instead we calculate the nextX from the current node
				// and check which neighbour that is closest to the next position

				int nextX = 0;

				int cellX, cellY;
				cellX = path[currentCellIndex].navCell.posX;
				cellY = path[currentCellIndex].navCell.posY;

				if (path[currentCellIndex + 1].navCell.posX != path[currentCellIndex].navCell.posX)
				{
					if (path[currentCellIndex + 1].navCell.posX > path[currentCellIndex].navCell.posX)
					{
						nextX = cellX + 1;
					}
					else
					{
						nextX = cellX - 1;
					}
				}

				// 0 marks that the next node is in the same column, so no blocker check is made.
				if (nextX != 0)
				{
					// lets check if there is any blockers in the way
					if (LevelSetup.Instance.pathfinding.grid.AnySolidBlockInStripe(nextX, cellY, path[currentCellIndex + 1].navCell.posY))
					{
						if (nextCell.x - pathPosition.x > 0)
						{
							GoRight(inputEvent);
						}
						else if (nextCell.x - pathPosition.x < 0)
						{
							GoLeft(inputEvent);
						}
					}
				}

                // Skips ahead when the next cell already counts as reached on both axes, measured
                // with the current cell as the previous one.
                if (ReachedX(pathPosition, currCell, nextCell, nextCell) && 
					ReachedY(pathPosition, currCell, nextCell))
                {
                    currentCellIndex++;
                }
			}
			// An exactly repeated position counts as a stuck frame, and any movement resets the
			// count.
			if(pathPosition == oldPosition)
			{
				stuckFrameCount++;
				if(stuckFrameCount >= MAX_STUCK_FRAMES)
				{
                    // Character got stuck this way, try again from current position
                    if (character.Movement.State.IsGrounded)
                    {
                        SetNavigationOffset();
                    }
					PathData pData = GetPathData(character.Movement.DesiredPosition,
						lastTargetPosition,
						lastTargetOnGround,
						jumpHeight, smallJumpHeight, doubleJumpHeight,
						jumpWidth, smallJumpWidth, doubleJumpWidth,
						maxJumpCount,
						characterHeight, characterWidth,
						character.BehaviourState.AvailableJumps,
						this,
						input.FuzzyAI.AIInfo.advancedOptions.groundNodeCost,
						input.FuzzyAI.AIInfo.advancedOptions.jumpNodeCost,
						input.FuzzyAI.AIInfo.advancedOptions.doubleJumpCost);
					// Clearing the path stops following and makes FindPath request again until
					// PathReady delivers the new path.
					path.Clear();
					LevelSetup.Instance.pathfinding.FindPath(pData);
					stuckFrameCount = 0;
				}
			}
			else
			{
				stuckFrameCount = 0;
			}
			oldPosition = pathPosition;
        }

		return inputEvent;
    }

	/// <summary>
	/// Clearing the path on an unreachable verdict forces the next FindPath call to request a new
	/// one.
	/// </summary>
	void CheckIfPathIsStillValid()
	{
		if (CurrentPathUnreachable2())
		{
			path.Clear(); //finds a new one
		}
	}

	/// <summary>
	/// Runs only on the frame of landing. It measures the offset again and marks the platform edges
	/// stale.
	/// </summary>
	void UpdateNavigationOffset()
	{
		if(!character.Movement.State.WasGroundedLastFrame && character.Movement.State.IsGrounded)
		{
			groundPlatformEdgesSet = false;
			SetNavigationOffset();
		}
	}

	public void CancelCurrentPath()
	{
		path.Clear();
		LevelSetup.Instance.pathfinding.RemoveTasksForAgent(this);
	}

	/// <summary>
	/// Counts jumps needed for a rise, where the first covers jumpHeight and each later one covers
	/// doubleJumpHeight. For example, a rise of 7 with heights 4 and 2 goes 7→3→1→-1, giving 3. A
	/// rise of zero or less gives 0.
	/// </summary>
	int GetJumpCount(int totalJumpHeight)
	{
		int jumpCounter = 0;
		while(totalJumpHeight > 0)
		{
			jumpCounter += 1;
			if(jumpCounter == 1)
			{
				totalJumpHeight -= jumpHeight;
			}
			else
			{
				totalJumpHeight -= doubleJumpHeight;
			}
		}

		return jumpCounter;
	}

    /// <summary>
    /// Starts from the cell under the respawn point and walks left and right while the cell below
    /// is ground and the cell is Normal. A side that runs off the grid without finding a boundary
    /// is set 30 cells from the start. Each edge then moves inward by one character width when the
    /// platform is wider than that.
    /// </summary>
    internal void SetGroundPlatformEdges()
    {
		NavGrid grid = LevelSetup.Instance.pathfinding.grid;

		NavCell currentCell = grid.GetGroundCellUnderPosition(LevelSetup.Instance.playerRespawnPoint.position, true);

		groundLeftEdge = groundRightEdge = currentCell;

		bool foundStartOfGroundPlatform = false;
		bool foundEndOfGroundPlatform = false;

		NavCell checkerCell = currentCell;
		while (!foundStartOfGroundPlatform && checkerCell != null)
		{
			checkerCell = grid.GetNeighbour(checkerCell, NavDir.Left);
			if (checkerCell != null)
			{
				if (grid.IsGround (checkerCell.posX, checkerCell.posY - 1) && 
				    checkerCell.celType == NavCellType.Normal)
                {
					groundLeftEdge = checkerCell;
				}
                else
                {
					foundStartOfGroundPlatform = true;
				}
			}
		}

		checkerCell = currentCell;
		while (!foundEndOfGroundPlatform && checkerCell != null)
		{
			checkerCell = grid.GetNeighbour(checkerCell, NavDir.Right);
			if (checkerCell != null)
			{
				if (grid.IsGround (checkerCell.posX, checkerCell.posY - 1) && 
				    checkerCell.celType == NavCellType.Normal)
                {
					groundRightEdge = checkerCell;
				}
                else
                {
					foundEndOfGroundPlatform = true;
				}
			}
		}

		if (!foundStartOfGroundPlatform)
        {
			groundLeftEdge = grid.GetCellAfterIndex(currentCell.posX - 30, currentCell.posY);
		}

		if(!foundEndOfGroundPlatform)
        {
			groundRightEdge = grid.GetCellAfterIndex(currentCell.posX + 30, currentCell.posY);
		}

		float characterWidth = character.Movement.BoxCollider.bounds.size.x;

		if ((groundRightEdge.position - groundLeftEdge.position).x > characterWidth)
		{
			groundRightEdge = grid.GetCellAfterWorldCoordinates(groundRightEdge.position - characterWidth * Vector3.right);
			groundLeftEdge = grid.GetCellAfterWorldCoordinates(groundLeftEdge.position + characterWidth * Vector3.right);
		}

		groundPlatformEdgesSet = true;
	}

	void DestinationReached()
    {
		ResetPath();
	}

	/// <summary>
	/// Leaves the agent idle with an empty path, no pending jump press, both flags true and running
	/// off.
	/// </summary>
	public void ResetPath()
	{
		currentCellIndex = -1;
		nrFramesOfJumping = 0;
		path.Clear();
		PathDone = true;
		PathComplete = true;
		input.FuzzyAI.ShouldRun = false;
	}


	void GoLeft(InputEvents[] inputEvent)
    {
		SetButton(inputEvent, InputButton.Back, true);
    }

    void GoRight(InputEvents[] inputEvent)
    {
		SetButton(inputEvent, InputButton.Forward, true);
    }

    /// <summary>
    ///  count nr of jump states to reach the highest nextnode
    /// </summary>
    int GetJumpFramesForCell(int currentCellIndex)
	{
		int nextNodeIndex = currentCellIndex + 1;
		int nextNodeIndex2 = currentCellIndex + 2;

		if ((nextNodeIndex < path.Count && path[nextNodeIndex].navCell.posY - path[currentCellIndex].navCell.posY > 0) ||
           (nextNodeIndex2 < path.Count && path[nextNodeIndex2].navCell.posY - path[currentCellIndex].navCell.posY > 0))
        {
            int currentJumpHeightCells = 0;
            // Search jump nodes in the path
            for (int i = nextNodeIndex; i < path.Count; i++)
            {
                int dy = path[i].navCell.posY - path[currentCellIndex].navCell.posY;
                if (path[i].jumpNode || dy < currentJumpHeightCells || i == path.Count - 1)
                {
                    return GetJumpFrameCount(Math.Max(currentJumpHeightCells, dy));
                }
                else if (dy >= currentJumpHeightCells)
                {
                    currentJumpHeightCells = path[i].navCell.posY - path[currentCellIndex].navCell.posY;
                }
            }
        }
			
		return takeOffLengthFrames + 1;
	}

	Vector3 pathPosition;

	/// <summary>
	/// At index 0 the previous cell falls back to the current one, and at the end the next cell
	/// does too. A cell counts as on ground when the grid cell below it is ground.
	/// </summary>
	void GetContext(Vector3 pathPosition,
	                out Vector3 previousCell,
	                out Vector3 currentCell, out Vector3 nextCell, out bool currCellOnGround, out bool reachedX, out bool reachedY)
    {
		currentCell = path[currentCellIndex].navCell.position;
		if (currentCellIndex > 0)
		{
			previousCell = path[currentCellIndex - 1].navCell.position;
		}
		else
		{
			previousCell = currentCell;
		}
		nextCell = currentCell;
		if (path.Count > currentCellIndex + 1)
		{
			nextCell = path[currentCellIndex + 1].navCell.position;
		}

		currCellOnGround = LevelSetup.Instance.pathfinding.grid.IsGround(path[currentCellIndex].navCell.posX, path[currentCellIndex].navCell.posY - 1);

		reachedX = ReachedX(pathPosition, previousCell, currentCell, nextCell);
		// if on ground target, and not grounded
		// always keep y as false until grounded, this allows us to walk to the left or right edge and only then start jumping
		if (currCellOnGround && !character.Movement.State.IsGrounded)
		{
			reachedY = false;
		}
		else
		{
			reachedY = ReachedY(pathPosition, previousCell, currentCell);
		}
	}

	/// <summary>
	/// For a vertical run where all three share x, being within one cell counts as reached.
	/// Otherwise the character must be at or past the cell in its direction of travel, or within
	/// half a cell. When previousCell.x equals currentCell.x but nextCell.x differs, one passed
	/// test always holds, as on the first path cell.
	/// </summary>
	bool ReachedX(Vector3 pathPosition, Vector3 previousCell, 
		Vector3 currentCell, Vector3 nextCell)
	{
		if (previousCell.x == currentCell.x && currentCell.x == nextCell.x)
		{
			return Math.Abs(pathPosition.x - currentCell.x) < LevelSetup.Instance.pathfinding.grid.cellSize;
		}
		else
		{
			return (previousCell.x <= currentCell.x && pathPosition.x >= currentCell.x
			|| previousCell.x >= currentCell.x && pathPosition.x <= currentCell.x) ||
			        Mathf.Abs(currentCell.x - pathPosition.x) < LevelSetup.Instance.pathfinding.grid.cellSize/2; // for some reason there is a lot of rounding errors for the movement code, rounding up should be fine...	
		}
	}

	/// <summary>
	/// Uses the same passed rule on y. The half-cell tolerance applies only when the cell below is
	/// Normal.
	/// </summary>
	bool ReachedY(Vector3 pathPosition, Vector3 previousCell, 
	              Vector3 currentCell)
	{
        NavCell bellowCell = LevelSetup.Instance.pathfinding.grid.GetNeighbour(path[currentCellIndex].navCell, NavDir.Down);
		
		return (previousCell.y <= currentCell.y && pathPosition.y >= currentCell.y ||
				previousCell.y >= currentCell.y && pathPosition.y <= currentCell.y) || 
			(bellowCell != null && bellowCell.celType == NavCellType.Normal &&
            Mathf.Abs(currentCell.y - pathPosition.y) < LevelSetup.Instance.pathfinding.grid.cellSize/2);

		
	}

	/// <summary>
	/// A rise of zero or less needs no press. A rise equal to smallJumpHeight gets two frames fewer
	/// than every other rise, so it gives a shorter jump; with 15 take-off frames that is 14
	/// against 16. When two heights are equal, the earlier branch wins.
	/// </summary>
	int GetJumpFrameCount(int deltaY)
	{
		if (deltaY <= 0)
		{
			return 0;
		}
		else if (deltaY == jumpHeight)
		{
			return takeOffLengthFrames + 1;
		}
		else if (deltaY == smallJumpHeight)
		{
			return takeOffLengthFrames - 1;
		}
		else if (deltaY == doubleJumpHeight)
		{
			return takeOffLengthFrames + 1;
		}
		else // Multi hop
		{
			return takeOffLengthFrames + 1;
		}
	}
}
