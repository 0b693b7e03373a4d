using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using AI4Unity.Fuzzy;
using UnityEngine;
using Xunit;

/// <summary>
/// The fuzzy rules FuzzyAI builds from an AIInfo (GenerateRules) and asks each decision
/// (RequestAIUpdate), fed the way it feeds them: yes/no inputs as 0 for yes and 1 for no.
/// </summary>
public class FuzzyAIRulesTests : IDisposable
{
	const float No = 1f;
	const float Yes = 0f;
	readonly AIInfo _info = ScriptableObject.CreateInstance<AIInfo>();

	public void Dispose()
	{
		UnityEngine.Object.DestroyImmediate(_info);
	}

	InferenceSystemThread Engine(AIDifficultyLevel level)
	{
		AIInfo ai = _info.Instantiate();
		InferenceSystemThread engine = new InferenceSystemThread(ai.GenerateInferenceSystem(new AIDifficultySettings { difficultyLevel = level }), ai.GetDesirabilityScore(ai.advancedOptions.defaultDesirability));
		foreach (string flag in new[] { AICondition.Attacking_Self, AICondition.Attacking_Opponent, AICondition.Stunned_Self, AICondition.ComboBreakerPossible_Self, AICondition.UnderMainPlatform_Self, AICondition.NotSafe_Self, AICondition.Custom_Target_Point_Valid })
		{
			engine.SetInput(flag, No);
		}
		return engine;
	}

	static Dictionary<string, float> Decide(InferenceSystemThread engine, float distance, params string[] reactions)
	{
		engine.SetInput(AICondition.Distance_Self, distance);
		Dictionary<string, float> output = null;
		engine.SyncCalculateOutputs(reactions, ref output);
		return output;
	}

	[Fact]
	public void AFarOpponentIsApproachedAndANearOneTurnedToAndAttacked()
	{
		InferenceSystemThread engine = Engine(AIDifficultyLevel.Five_5);
		// Behind the fighter, as at the start of a match.
		engine.SetInput(AICondition.Relative_Orientation_Self, 180f);

		Dictionary<string, float> far = Decide(engine, 12f, AIReaction.MoveCloser, AIReaction.PlayMove_RandomAttack, AIReaction.MoveFurther, AIReaction.Flip, AIReaction.GoToSafety);
		Assert.True(far[AIReaction.MoveCloser] > far[AIReaction.PlayMove_RandomAttack]);
		Assert.True(far[AIReaction.MoveCloser] > far[AIReaction.MoveFurther]);
		// Walking there turns the fighter; going back to safety while safe is the worst option.
		Assert.True(far[AIReaction.Flip] < _info.GetDesirabilityScore(AIDesirability.VeryUndesirable));
		Assert.True(far[AIReaction.GoToSafety] < _info.GetDesirabilityScore(AIDesirability.VeryUndesirable));

		Dictionary<string, float> near = Decide(engine, 1f, AIReaction.MoveCloser, AIReaction.PlayMove_RandomAttack, AIReaction.Flip);
		Assert.True(near[AIReaction.PlayMove_RandomAttack] > near[AIReaction.MoveCloser]);
		Assert.True(near[AIReaction.Flip] > near[AIReaction.PlayMove_RandomAttack]);
	}

	[Fact]
	public void TheNearerTheOpponentTheLessTheUrgeToCloseIn()
	{
		InferenceSystemThread engine = Engine(AIDifficultyLevel.Five_5);
		DistanceDefinitions d = new DistanceDefinitions();
		float[] nearer = { d.veryFar, d.far, (d.far + d.mid) / 2f, d.mid, (d.mid + d.close) / 2f, d.close, d.veryClose };

		float previous = float.MaxValue;
		foreach (float distance in nearer)
		{
			float closer = Decide(engine, distance, AIReaction.MoveCloser)[AIReaction.MoveCloser];
			// Within a label's plateau the centroid drifts a little; a step to a higher label is 0.15.
			Assert.True(closer <= previous + 0.05f, "MoveCloser rises to " + closer + " at distance " + distance);
			previous = closer;
		}
	}

	[Fact]
	public void OnlyHarderOpponentsBreakCombosAndABrokenCustomRuleIsLeftOut()
	{
		_info.customRules = new[] { "IF Nonsense IS Whatever THEN Nothing IS Good", "IF Stunned_Self IS TRUE THEN R04_MoveFurther IS TheBestOption" };
		foreach (AIDifficultyLevel level in new[] { AIDifficultyLevel.Two_2, AIDifficultyLevel.Seven_7 })
		{
			InferenceSystemThread engine = Engine(level);
			engine.SetInput(AICondition.Stunned_Self, Yes);
			engine.SetInput(AICondition.ComboBreakerPossible_Self, Yes);
			Dictionary<string, float> output = Decide(engine, 3f, AIReaction.PlayMove_ComboBreaker, AIReaction.MoveFurther);

			Assert.Equal(level >= _info.rulesGenerator.advancedReactionsFromLevel, output[AIReaction.PlayMove_ComboBreaker] > engine.DefaultValue);
			Assert.True(output[AIReaction.MoveFurther] > _info.GetDesirabilityScore(AIDesirability.VeryDesirable));
		}
	}
}

/// <summary>
/// Paths the AI follows: A* over a level's NavGrid, searched on the pathfinding threads.
/// </summary>
public class PathfindingTests : IDisposable
{
	const int Size = 16;
	readonly MatchWorld _world = new MatchWorld();
	readonly NavGrid _grid = new NavGrid(Size, Size, 1f);
	Pathfinding _pathfinding;

	public PathfindingTests()
	{
		// Two rows of floor at the bottom, air above.
		_grid.cells = new NavCell[Size * Size];
		for (int y = 0; y < Size; y++)
		{
			for (int x = 0; x < Size; x++)
			{
				_grid.cells[(y << _grid.mGridWidthLog2) + x] = new NavCell(x, y, 1f, new Vector3(x, y, 0f)) { celType = y <= 1 ? NavCellType.Ground : NavCellType.Air };
			}
		}
	}

	public void Dispose()
	{
		_world.Dispose();
	}

	void Wall(int x, int top)
	{
		for (int y = 2; y <= top; y++)
		{
			_grid.cells[(y << _grid.mGridWidthLog2) + x].celType = NavCellType.Ground;
		}
	}

	PathReadyData Search(int jumpHeight, int jumps, Vector3? end = null)
	{
		if (_pathfinding == null)
		{
			_pathfinding = _world.Level(_grid);
		}
		PathData request = new PathData
		{
			pathFinding = _pathfinding,
			startPosition = new Vector3(2f, 2f, 0f),
			endPosition = end ?? new Vector3(13f, 2f, 0f),
			endOnGround = true,
			jumpHeight = jumpHeight,
			jumpWidth = jumpHeight,
			doubleJumpHeight = jumpHeight,
			maxJumpCount = jumps,
			availableJumps = jumps,
			characterHeight = 2,
			characterWidth = 1,
			groundNodeCost = 1f,
			jumpNodeCost = 2f,
			doubleJumpNodeCost = 3f
		};
		lock (_pathfinding.ReadyOrders)
		{
			_pathfinding.ReadyOrders.Clear();
		}
		_pathfinding.FindPath(request);

		Stopwatch waited = Stopwatch.StartNew();
		while (waited.ElapsedMilliseconds < 10000)
		{
			lock (_pathfinding.ReadyOrders)
			{
				PathReadyData ready = _pathfinding.ReadyOrders.FirstOrDefault(r => r.pathData == request);
				if (ready != null)
				{
					return ready;
				}
			}
			System.Threading.Thread.Sleep(1);
		}
		throw new TimeoutException("No path came back from the pathfinding threads");
	}

	// The path runs from the end back to the start.
	static NavCell End(PathReadyData ready)
	{
		return ready.path[0].navCell;
	}

	[Fact]
	public void APathAlongTheFloorReachesTheTarget()
	{
		PathReadyData ready = Search(3, 2);

		Assert.True(ready.pathFound);
		Assert.True(ready.pathComplete);
		Assert.Equal(13, End(ready).posX);
		Assert.Equal(2, End(ready).posY);
		Assert.All(ready.path, node => Assert.Equal(NavCellType.Air, node.navCell.celType));

		// A target high in the air (a jumping opponent) with the path to end standing: it ends on the floor below, no
		// farther to the side than the target is above it.
		PathReadyData below = Search(3, 2, new Vector3(13f, 6f, 0f));
		Assert.True(below.pathComplete);
		Assert.Equal(2, End(below).posY);
		Assert.InRange(End(below).posX, 9, 15);
	}

	[Fact]
	public void CellQueriesReachTheTopOfATallGrid()
	{
		NavGrid tall = new NavGrid(4, 8, 1f);
		tall.cells = new NavCell[4 * 8];
		for (int i = 0; i < tall.cells.Length; i++)
		{
			tall.cells[i] = new NavCell(i % 4, i / 4, 1f, new Vector3(i % 4, i / 4, 0f));
		}
		tall.cells[(6 << tall.mGridWidthLog2) + 1].celType = NavCellType.OneWay;

		Assert.True(tall.IsAir(2, 6));
		Assert.True(tall.IsOneWayPlatform(1, 6));
		Assert.False(tall.IsAir(2, 8));
		// Columns beside the grid are neither air nor a platform, and there is no ground under a point beside it.
		Assert.False(tall.IsAir(-1, 6));
		Assert.False(tall.IsOneWayPlatform(5, 5));
		Assert.Null(tall.GetGroundCellUnderPosition(new Vector3(6f, 3f, 0f), true));
	}

	[Fact]
	public void AWallIsJumpedWhenHighEnoughElseThePathStopsShort()
	{
		Wall(8, 4);

		PathReadyData over = Search(4, 2);
		Assert.True(over.pathComplete);
		Assert.Equal(13, End(over).posX);
		Assert.Contains(over.path, node => node.navCell.posY > 4);
		Assert.All(over.path, node => Assert.Equal(NavCellType.Air, node.navCell.celType));

		PathReadyData blocked = Search(1, 1);
		Assert.True(blocked.pathFound);
		Assert.False(blocked.pathComplete);
		Assert.True(End(blocked).posX < 8);
	}
}
