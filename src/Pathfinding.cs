/*
 * Keeps a grid of cell types (Air, Ground, OneWay, TrueOneWay) for platformer characters and runs
 * a grid search over it that tracks jump state. Static geometry is baked in with physics overlap
 * tests. Dynamic colliders are stamped onto cells and later removed, with goNaviationMapping
 * recording which cells each collider covers; moving colliders are re-stamped every few calls of
 * DoInputUpdate. Path requests go to the thread pool owned by EntryPoint, and each search runs
 * FindPathInternal against its own PathFindingCache. Results collect in the static readyOrders
 * list under a lock, and Update drains that list on the main thread. Initialize, called from
 * Start, must run first because it sets the layer indices, the shift and mask values and the
 * pools.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Timers;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using System.Threading;
using UnityEngine.UI;

public class Pathfinding : MonoBehaviour
{
    /// <summary>
    /// Records whether the agent's jump height or jump width is larger; FindPathInternal sets it
    /// and uses it to decide which sideways moves to prune while the agent is in the air.
    /// </summary>
    private enum JumpDistances
    {
        Equal,
        HeightGreater,
        WidthGreater
    }

    /// <summary>
    /// The cell indices a collider is currently stamped onto, and the temporary flag those cells
    /// receive when this collider is the one that decides their type.
    /// </summary>
    public struct DynamicCollisionData
    {
        public HashSet<int> cells;
        public bool temporary;

        /// <summary>
        /// Starts with an empty set and takes temp as the temporary flag.
        /// </summary>
        public DynamicCollisionData(int cellCount, bool temp)
        {
            cells = new HashSet<int>();
            temporary = temp;
        }
    }
    public NavGrid grid;
    /// <summary>
    /// Maps each collider to the cells it obstructs, so its stamp can be undone when it moves or is
    /// removed. It is also scanned to find the temporary flag of whichever collider a cell falls
    /// back to.
    /// </summary>
    public Dictionary<Collider, DynamicCollisionData> goNaviationMapping = new Dictionary<Collider, DynamicCollisionData>();
    /// <summary>
    /// Colliders that NavigationElementsUpdate re-stamps. permanentMovingCollider is the subset
    /// added with temporary false, and cells stamped by those colliders get temporary false.
    /// </summary>
    HashSet<Collider> movingColliders = new HashSet<Collider>();
    HashSet<Collider> permanentMovingCollider = new HashSet<Collider>();
    /// <summary>
    /// Chooses the distance formula in CalculateHeuristic.
    /// </summary>
    public HeuristicFormula mFormula = HeuristicFormula.MaxDXDY;

    /// <summary>
    /// SEARCH_LIMIT caps the number of expanded nodes before the search settles for a partial path.
    /// mHESTIMATE scales the heuristic and seeds the start node's F; with MaxDXDY, a target 10
    /// cells away adds 10 × 0.2 = 2 to F.
    /// </summary>
    private int SEARCH_LIMIT = 7000;
    private float mHESTIMATE = 0.2f;

    /// <summary>
    /// Cell index = (y &lt;&lt; mGridWidthLog2) + x, decoded with &amp; mGridXMinus1 and &gt;&gt;
    /// mGridWidthLog2, which only works for a power-of-two width. Example with width 64: log2 is 6,
    /// so (5,3) → 3&lt;&lt;6 + 5 = 197, 197 &amp; 63 = 5 and 197 &gt;&gt; 6 = 3.
    /// </summary>
    int mGridWidthLog2;
    int mGridXMinus1;

    /// <summary>
    /// These hold layer indices as returned by LayerMask.NameToLayer. They are compared directly
    /// with gameObject.layer and only turned into bit masks with 1 &lt;&lt; for overlap queries.
    /// </summary>
    private int groundMask;
    private int oneWayMask;
    private int trueOneWayPlatformMask;

    /// <summary>
    /// Pending requests consumed by FindPathAsync. ReplacePuplicateTasks locks on this list while
    /// scanning it.
    /// </summary>
    private LinkedList<PathData> pathTasksQueue;
    /// <summary>
    /// Passed as the async state to BeginInvoke, so the completion callback can call EndInvoke on
    /// the same delegate and give the cache back to the pool.
    /// </summary>
    private class PathFindingState
    {
        public PathFindingCache pCache;
        public FindPathDelegate action;
        public string error;
    }
    /// <summary>
    /// Scratch memory for one search: a list of node variants per cell, since a cell can be reached
    /// with different jump states, plus the open queue. Two searches must never share one cache at
    /// the same time.
    /// </summary>
    private class PathFindingCache
    {
        public List<PathFinderNode>[] nodes;
        public Priority_Queue.FastPriorityQueue<Location> mOpen;

        /// <summary>
        /// The node array is sized from the grid in LevelSetup.Instance, so that grid must already
        /// be set up. The open queue starts at 1000 entries and FindPathInternal doubles it when it
        /// fills.
        /// </summary>
        public PathFindingCache(int cellCount)
        {
            nodes = new List<PathFinderNode>[LevelSetup.Instance.pathfinding.grid.cells.Length];
            for (int i = 0, len = LevelSetup.Instance.pathfinding.grid.cells.Length; i < len; i++)
            {
                nodes[i] = new List<PathFinderNode>(20);
            }

            mOpen = new Priority_Queue.FastPriorityQueue<Location>(1000);
        }

        /// <summary>
        /// Must run before a cache is reused. FindPathInternal treats any variant left in a cell
        /// list as an earlier visit and indexes the start node as entry 0 of its cell, so leftovers
        /// would corrupt the next search. Clear keeps each list's capacity.
        /// </summary>
        public void Reset()
        {
            for (int i = 0, len = nodes.Length; i < len; i++)
            {
                List<PathFinderNode> node = nodes[i];
                if (node != null && node.Count > 0) node.Clear();
            }
            mOpen.Clear();
        }
    }

    /// <summary>
    /// Free caches. FindPathAsync takes one out and PathFindingComplete resets it and puts it back.
    /// </summary>
    private LinkedList<PathFindingCache> pathCaches;

    private PathfindingThreadPool pThreadPool;
    /// <summary>
    /// Resolves the pool through EntryPoint on every access.
    /// </summary>
    private PathfindingThreadPool ThreadPool { get { return EntryPoint.Instance.PathfindingThreadPool; } }

    /// <summary>
    /// Signature used for BeginInvoke and EndInvoke on FindPathSync.
    /// </summary>
    private delegate PathReadyData FindPathDelegate(PathData pData, PathFindingCache cache);

    /// <summary>
    /// DoInputUpdate resets this once it exceeds INPUT_UPDATE_PERIOD, so moving colliders are
    /// re-stamped on every 11th call.
    /// </summary>
    int inputUpdateCounter = 0;
    const int INPUT_UPDATE_PERIOD = 10;

    /// <summary>
    /// Reused per collider in NavigationElementsUpdate to hold the cells it covers right now, which
    /// avoids an allocation on each update.
    /// </summary>
    List<int> _tmpMapping = new List<int>(100);

    Collider[] collisionTmpColliders = new Collider[1];

    /// <summary>
    /// PathData.cancel is static and OnDestroy sets it to true, so it has to be cleared here before
    /// any new search can run.
    /// </summary>
    private void Start()
    {
        PathData.cancel = false;
        Initialize();
    }

    /// <summary>
    /// Neighbour offsets (dx, dy): down, right, up, left. y grows upward, because standing is
    /// tested against the cell at y - 1. There are no diagonal moves.
    /// </summary>
    public static int[,] DIRECTION = new int[,] {
        { 0, -1 }, 
        { 1, 0 }, 
        { 0, 1 }, 
        { -1, 0 }
    };
    /// <summary>
    /// Static and shared between worker completion callbacks and the main thread.
    /// PathFindingComplete and SendInstructions both lock on the list itself.
    /// </summary>
    private static List<PathReadyData> readyOrders = new List<PathReadyData>(5);
    public List<PathReadyData> ReadyOrders { get{ return readyOrders; } }

    /// <summary>
    /// The parameters are layer indices and they shadow the fields of the same names. Every cell's
    /// obstructing list is cleared first, then each cell is tested with an overlap box the size of
    /// one cell on the three navigation layers.
    /// </summary>
    public void EditorBakeNavGrid(int groundMask, int oneWayMask, int trueOneWayPlatformMask)
    {
       
        for (int i = 0; i < grid.cells.Length; i++)
        {
            grid.cells[i].collidersObstructing.Clear();
        }

        for (int i = 0; i < grid.cells.Length; i++)
        {
            //need to make sure game objects are not final, otherwise the results we get are going to be wrong 
            Collider [] overlappingColliders = Physics.OverlapBox(grid.cells[i].position, Vector3.one * grid.cellSize / 2F, Quaternion.identity, 1 << groundMask | 1 << oneWayMask | 1 << trueOneWayPlatformMask);

            // Only the first returned collider is examined. If it is not static, the cell becomes
            // Air even when other colliders overlap it.
            if (overlappingColliders.Length > 0 && overlappingColliders[0].gameObject.isStatic) //static geometry blocks a block on the grid
            {
                Collider collider = overlappingColliders[0];
                if (collider.gameObject.layer == oneWayMask)
                {
                    grid.cells[i].celType = NavCellType.OneWay;
                }
                else if (collider.gameObject.layer == trueOneWayPlatformMask)
                {
                    grid.cells[i].celType = NavCellType.TrueOneWay;
                }
                else
                {
                    grid.cells[i].celType = NavCellType.Ground;
                }

                if (grid.cells[i].collidersObstructing.Contains(collider) == false)
                {
                    grid.cells[i].collidersObstructing.Add(collider);
                }
            }
            else
            {
                grid.cells[i].celType = NavCellType.Air;
            }
        }
    }

    /// <summary>
    /// Does nothing unless an AI player is present. Each collider's bounds are projected to 2D,
    /// dropping z, and tested against every cell, so the cost grows with colliders × cells.
    /// </summary>
    public void NavigationElementAdd(Collider[] navigationElements, bool moving = false, bool temporary = true)
    {
        if (GameplayController.Instance.AIPlayerPresent() == false)
        {
            return;
        }
        for (int i = 0; i < navigationElements.Length; i++)
        {
            Vector2 min = navigationElements[i].bounds.min;
            Vector2 max = navigationElements[i].bounds.max;
            int obstacleLayer = navigationElements[i].gameObject.layer;

            for (int j = 0; j < grid.cells.Length; j++)
            {
                NavCell gridCell = grid.cells[j];
                // Registration as moving happens inside the cell loop, but the Contains guard
                // makes it happen once per collider. It happens whatever the collider's layer is.
                if (moving && movingColliders.Contains(navigationElements[i]) == false)
                {
                    movingColliders.Add(navigationElements[i]);
                    if (temporary == false)
                    {
                        permanentMovingCollider.Add(navigationElements[i]);
                    }
                }
                if (obstacleLayer == groundMask || obstacleLayer == oneWayMask || obstacleLayer == trueOneWayPlatformMask)
                {
                    // A covering collider overrides the cell's type and temporary flag even if the
                    // cell was already Ground from another collider. The mapping and obstructing
                    // list get the cell at most once each.
                    if (Test2DRectangleCollision(min, max, gridCell.minBounds, gridCell.maxBounds))
                    {
                        if (goNaviationMapping.ContainsKey(navigationElements[i]))
                        {
                            if (goNaviationMapping[navigationElements[i]].cells.Contains(j) == false)
                            {
                                goNaviationMapping[navigationElements[i]].cells.Add(j);
                            }
                        }
                        else
                        {
                            goNaviationMapping.Add(navigationElements[i], new DynamicCollisionData(1, temporary));
                            goNaviationMapping[navigationElements[i]].cells.Add(j);
                        }
                        if (obstacleLayer == oneWayMask)
                        {
                            gridCell.celType = NavCellType.OneWay;
                            gridCell.temporary = temporary;
                        }
                        else if (obstacleLayer == trueOneWayPlatformMask)
                        {
                            gridCell.celType = NavCellType.TrueOneWay;
                            gridCell.temporary = temporary;
                        }
                        else
                        {
                            gridCell.celType = NavCellType.Ground;
                            gridCell.temporary = temporary;
                        }
                        if (gridCell.collidersObstructing.Contains(navigationElements[i]) == false)
                        {
                            gridCell.collidersObstructing.Add(navigationElements[i]);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Throttles the re-stamp of moving colliders, which scans the whole grid for each collider.
    /// </summary>
    public void DoInputUpdate()
    {
        inputUpdateCounter++;
        if(inputUpdateCounter > INPUT_UPDATE_PERIOD)
        {
            inputUpdateCounter = 0;
            NavigationElementsUpdate(movingColliders);
        }
    }

    /// <summary>
    /// Re-stamps each moving collider at its current bounds. Cells it has left are then given back
    /// the type of their last remaining obstructing collider, or Air if none remain. Cells that are
    /// already Ground are only re-stamped by the moving collider that covers them.
    /// </summary>
    private void NavigationElementsUpdate(HashSet<Collider> movingColliders)
    {
        // count is only incremented below.
        _tmpMapping.Clear();
        int count = 0;
        foreach(Collider col in movingColliders)
        {
            Vector2 min = col.bounds.min;
            Vector2 max = col.bounds.max;
            int obstacleLayer = col.gameObject.layer;
            if (obstacleLayer == groundMask || obstacleLayer == oneWayMask || obstacleLayer == trueOneWayPlatformMask)
            {
                // Cleared for each collider so that it holds only this collider's current cells
                // when the stale cells are compared against it below.
                _tmpMapping.Clear();
                for (int i = 0; i < grid.cells.Length; i++)
                {
                    NavCell gridCell = grid.cells[i];
                    // A cell already Ground is claimed only when it is already in this collider's
                    // mapping. This stops a moving collider from taking over static ground, which
                    // would turn it Air when the collider moves away.
                    if ((gridCell.celType != NavCellType.Ground || (goNaviationMapping.ContainsKey(col) && goNaviationMapping[col].cells.Contains(i))) && Test2DRectangleCollision(min, max, gridCell.minBounds, gridCell.maxBounds))
                    {
                        _tmpMapping.Add(i);
                        if (obstacleLayer == oneWayMask)
                        {
                            gridCell.celType = NavCellType.OneWay;
                            // Colliders registered with temporary false stamp non-temporary cells;
                            // all other moving colliders stamp temporary ones.
                            gridCell.temporary = permanentMovingCollider.Contains(col) ? false : true;
                        }
                        else if (obstacleLayer == trueOneWayPlatformMask)
                        {
                            gridCell.celType = NavCellType.TrueOneWay;
                            gridCell.temporary = permanentMovingCollider.Contains(col) ? false : true;
                        }
                        else
                        {
                            gridCell.celType = NavCellType.Ground;
                            gridCell.temporary = permanentMovingCollider.Contains(col) ? false : true;
                        }
                    }
                }
            }

            // A navigation collider that was never stamped onto any cell gets an empty entry here;
            // colliders on other layers are skipped.
            if (goNaviationMapping.ContainsKey(col) == false)
            {
                if (obstacleLayer != groundMask && obstacleLayer != oneWayMask && obstacleLayer != trueOneWayPlatformMask) continue;
                goNaviationMapping.Add(col, new DynamicCollisionData(0, permanentMovingCollider.Contains(col) == false));
            }
            // Cells from the previous stamp that are no longer covered fall back to the last
            // collider in their obstructing list. Example: a list [A on Ground, B on
            // OneWayPlatform] that loses B becomes Ground with A's temporary flag; a list that
            // ends empty becomes non-temporary Air.
            foreach(int i in goNaviationMapping[col].cells)
            {
                if(_tmpMapping.Contains(i) == false)
                {
                    NavCell cell = grid.cells[i];
                    cell.collidersObstructing.Remove(col);
                    int colliders = cell.collidersObstructing.Count;
                    if (colliders == 0)
                    {
                        cell.celType = NavCellType.Air;
                        cell.temporary = false;
                    }
                    else
                    {
                        Collider lastCollider = cell.collidersObstructing[colliders - 1];
                        if (lastCollider.gameObject.layer == oneWayMask)
                        {
                            cell.celType = NavCellType.OneWay;
                        }
                        else if (lastCollider.gameObject.layer == trueOneWayPlatformMask)
                        {
                            cell.celType = NavCellType.TrueOneWay;
                        }
                        else
                        {
                            cell.celType = NavCellType.Ground;
                        }

                        bool isTemporary = false;
                        // Linear scan of the whole mapping; keys are unique, so at most one entry
                        // matches. An unmapped collider yields false.
                        foreach (KeyValuePair<Collider, DynamicCollisionData> pair in goNaviationMapping)
                        {
                            if (pair.Key == lastCollider)
                            {
                                isTemporary = pair.Value.temporary;
                            }
                        }
                        cell.temporary = isTemporary;
                    }
                }
            }

            // Replaces the old stamp with the current one, so the next update compares against
            // this position.
            goNaviationMapping[col].cells.Clear();
            goNaviationMapping[col].cells.UnionWith(_tmpMapping);
            count++;
        }
    }

    /// <summary>
    /// Uses strict comparisons, so rectangles that only share an edge do not overlap. A collider
    /// with max.x = 2 does not touch a cell with min.x = 2.
    /// </summary>
    private bool Test2DRectangleCollision(Vector2 rect1Min, Vector2 rect1Max, Vector2 rect2Min, Vector2 rect2Max)
    {
        return (rect1Min.x < rect2Max.x &&
                   rect1Max.x > rect2Min.x &&
                   rect1Min.y < rect2Max.y &&
                   rect1Max.y > rect2Min.y);
    }

    /// <summary>
    /// Does nothing unless an AI player is present. Only colliders on the three navigation layers
    /// that have a mapping entry are processed. Each cell they cover falls back to its last
    /// remaining obstructing collider, or to non-temporary Air when none remain.
    /// </summary>
    public void NavigationElementRemove(Collider[] navigationElements)
    {
        if (GameplayController.Instance.AIPlayerPresent() == false)
        {
            return;
        }
        for (int i = 0; i < navigationElements.Length; i++)
        {
            if (navigationElements[i].gameObject.layer == groundMask || navigationElements[i].gameObject.layer == oneWayMask || navigationElements[i].gameObject.layer == trueOneWayPlatformMask)
            {
                if (goNaviationMapping.ContainsKey(navigationElements[i]))
                {
                    foreach (var pair in goNaviationMapping[navigationElements[i]].cells)
                    {
                        NavCell cell = grid.cells[pair];
                        cell.collidersObstructing.Remove(navigationElements[i]);
                        int colliders = cell.collidersObstructing.Count;
                        if (colliders == 0)
                        {
                            grid.cells[pair].celType = NavCellType.Air;
                            grid.cells[pair].temporary = false;
                        }
                        else
                        {
                            Collider lastCollider = grid.cells[pair].collidersObstructing[colliders - 1];
                            if (lastCollider.gameObject.layer == oneWayMask)
                            {
                                grid.cells[pair].celType = NavCellType.OneWay;
                            }
                            else if (lastCollider.gameObject.layer == trueOneWayPlatformMask)
                            {
                                grid.cells[pair].celType = NavCellType.TrueOneWay;
                            }
                            else
                            {
                                grid.cells[pair].celType = NavCellType.Ground;
                            }

                            bool isTemporary = false;
                            foreach(KeyValuePair<Collider, DynamicCollisionData> p in goNaviationMapping)
                            {
                                if(p.Key == lastCollider)
                                {
                                    isTemporary = p.Value.temporary;
                                }
                            }

                            grid.cells[pair].temporary = isTemporary;
                        }
                    }
                    // The mapping entry and the moving registrations are dropped after the cells
                    // are restored, because the temporary lookup above still scans the mapping.
                    goNaviationMapping.Remove(navigationElements[i]);
                    if (movingColliders.Contains(navigationElements[i]))
                    {
                        movingColliders.Remove(navigationElements[i]);
                        if (permanentMovingCollider.Contains(navigationElements[i])) permanentMovingCollider.Remove(navigationElements[i]);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reads the grid's shift value and width mask before InitCells runs.
    /// </summary>
    public void Initialize()
    {
        mGridWidthLog2 = grid.mGridWidthLog2;
        mGridXMinus1 = grid.width - 1;

        //Small sanity check - size in X and Y must be power of 2 due to some performance optimizations and bit masking
        if (Math.Log(grid.width, 2) != (int)Math.Log(grid.width, 2) ||
            Math.Log(grid.height, 2) != (int)Math.Log(grid.height, 2))
        {
            Debug.LogError("Invalid Grid, size in X and Y must be power of 2");
        }

        groundMask = LayerMask.NameToLayer("Ground");
        oneWayMask = LayerMask.NameToLayer("OneWayPlatform");
        trueOneWayPlatformMask = LayerMask.NameToLayer("TrueOneWayPlatform");

        // readyOrders is static, so results left from an earlier instance would otherwise be sent
        // again.
        readyOrders.Clear();

        grid.InitCells();

        pathCaches = new LinkedList<PathFindingCache>();

        pathTasksQueue = new LinkedList<PathData>();
        // Must run after InitCells so the baked obstructing lists are in place.
        AddStaticCollidersToObjectMapping();
        
    }

    /// <summary>
    /// Rebuilds the collider-to-cells mapping from the baked obstructing lists. Entries created
    /// here use the object initializer, so their temporary flag is false. Entries that compare
    /// equal to null are skipped; for destroyed Unity objects that comparison is true.
    /// </summary>
    private void AddStaticCollidersToObjectMapping()
    {
        for (int i = 0, len = grid.cells.Length; i < len; i++)
        {
            NavCell cell = grid.cells[i];
            if (cell.collidersObstructing.Count > 0)
            {
                for (int j = 0; j < cell.collidersObstructing.Count; j++)
                {
                    Collider col = cell.collidersObstructing[j];
                    if (col != null)
                    {
                        if (goNaviationMapping.ContainsKey(col))
                        {
                            goNaviationMapping[col].cells.Add(i);
                        }
                        else
                        {
                            goNaviationMapping.Add(col, new DynamicCollisionData { cells = new HashSet<int> { i } });
                        }
                    }
                }
            }

        }
    }

    /// <summary>
    /// Hands the request to EntryPoint's pool; pathTasksQueue is not touched.
    /// </summary>
    public void FindPath(PathData pData)
    {
        ThreadPool.QueueTask(pData);
    }

    public void RemoveTasksForAgent(PathfindingAgent pAgent)
    {
        ThreadPool.RemoveCharacterTasks(pAgent);
    }

    /// <summary>
    /// Looks for the first queued request from the same agent and overwrites it in place, keeping
    /// its position in the queue. Returns false when there is none, so the caller can enqueue
    /// instead.
    /// </summary>
    public bool ReplacePuplicateTasks(PathData pData)
    {
        lock (pathTasksQueue)
        {
            LinkedListNode<PathData> cur = pathTasksQueue.First;

            while (cur != null)
            {
                LinkedListNode<PathData> next = cur.Next;
                if (cur.Value.agent == pData.agent)
                {
                    cur.Value = pData;
                    return true;
                }

                cur = next;
            }
        }

        return false;
    }
    /// <summary>
    /// Runs only when both a request and a free cache are available; otherwise nothing happens and
    /// the request stays queued. The cache is taken out of the pool before the worker starts, so no
    /// other search can use it meanwhile.
    /// </summary>
    private void FindPathAsync()
    {
        lock (pathCaches)
        {
            if (pathTasksQueue.First != null && pathCaches.First != null)
            {
                PathData pData = pathTasksQueue.First.Value;
                pathTasksQueue.RemoveFirst();
                PathFindingCache pCache = pathCaches.First.Value;
                pathCaches.RemoveFirst();

                PathFindingState state = new PathFindingState();
                FindPathDelegate delegateAsync = FindPathSync;
                state.pCache = pCache;
                state.action = delegateAsync;

                delegateAsync.BeginInvoke(pData, pCache, new AsyncCallback(PathFindingComplete), state);
            }
        }
    }

    /// <summary>
    /// Runs the search on the calling thread with the first pooled cache, but leaves that cache in
    /// the pool. It adds the result to readyOrders without taking the lock. When no cache is free
    /// the request is dropped.
    /// </summary>
    private void FindPathSyncLegacy(PathData pData)
    {
        if (pathCaches.First != null)
        {
            PathFindingCache pCache = pathCaches.First.Value;
            PathReadyData pReadyData = FindPathSync(pData, pCache);
            readyOrders.Add(pReadyData);
            pCache.Reset();
        }
    }

    /// <summary>
    /// Runs when the background search finishes. EndInvoke returns the result, or rethrows the
    /// search's exception. The cache is reset before it goes back to the pool, so the next search
    /// never sees stale variants.
    /// </summary>
    private void PathFindingComplete(IAsyncResult asyncresult)
    {
        PathFindingState state = (PathFindingState)asyncresult.AsyncState;
        PathReadyData pReadyData = state.action.EndInvoke(asyncresult);
        lock (readyOrders)
        {
            readyOrders.Add(pReadyData);
        }

        state.pCache.Reset();
        lock (pathCaches)
        {
            pathCaches.AddLast(state.pCache);
        }
        
    }

    /// <summary>
    /// Gets a PathReadyData from the pool and runs the search. Locations dequeued during the search
    /// are returned inside FindPathInternal; the ones still sitting in the open queue after an
    /// early exit are returned here. Clearing the queue itself is left to Reset.
    /// </summary>
    private PathReadyData FindPathSync(PathData pData, PathFindingCache cache)
    {
        PathReadyData prData = FindPathInternal(pData, cache.nodes, cache.mOpen, ThreadPool.GetPathReadyData());
        IEnumerator<Location> en = cache.mOpen.GetEnumerator();
        if(en != null)
        {
            while (en.MoveNext())
            {
                if (en.Current != null)
                {
                    EntryPoint.Instance.PathfindingThreadPool.ReturnLocationToQueue(en.Current);
                }
            }
        }
        return prData;
    }


    /// <summary>
    /// Empties pathTasksQueue without taking its lock.
    /// </summary>
    public void ClearAllOrdersForAgent(PathfindingAgent agent)
    {
        pathTasksQueue.Clear();
    }

    /// <summary>
    /// Delivers finished results on the main thread once per frame.
    /// </summary>
    private void Update()
    {
        SendInstructions();
    }

    /// <summary>
    /// Results are delivered newest first. Each entry, including a null one, goes back to the pool
    /// before the list is cleared, and the whole pass runs under the lock shared with the
    /// completion callbacks.
    /// </summary>
    private void SendInstructions()
    {
        lock (readyOrders)
        {
            if (readyOrders.Count > 0)
            {
                bool pathTreqInStructionsSent = false;


                for(int i = readyOrders.Count - 1; i >= 0; i--)
                {
                    PathReadyData prd = readyOrders[i];
                    if (prd != null)
                        prd.SendInstructions();
                    ThreadPool.ReturnPathReadyData(prd);
                }
                
                readyOrders.Clear();

                if (PathData.cancel == false)
                {
                }
            }
        }
    }

    /// <summary>
    /// Neither debug helper takes the lock on readyOrders.
    /// </summary>
    public void DebugClearReadyOrders()
    {
        readyOrders.Clear();
    }

    public List<PathReadyData> DebugGetReadyOrders()
    {
        return readyOrders;
    }

    /// <summary>
    /// Setting the static cancel flag makes every running search return at its next loop check with
    /// pathFound false, before the pool is cleaned up.
    /// </summary>
    private void OnDestroy()
    {
        PathData.cancel = true;
        if (EntryPoint.Instance && EntryPoint.Instance.PathfindingThreadPoolInitialized)
        {
            EntryPoint.Instance.PathfindingThreadPool.Cleanup();
        }
    }

    /// <summary>
    /// Search outline: map start and end to cells, seed the start node, then repeatedly expand the
    /// open node with the lowest F into its four neighbours. It stops at the end cell or after
    /// SEARCH_LIMIT expansions. Each cell keeps a list of variants that differ in jump state, and a
    /// Location (xy, z) names variant z of cell xy. Each variant links to its predecessor through
    /// PX, PY and Pz. Without reaching the end, the result is a partial path to the expanded cell
    /// nearest the target.
    /// </summary>
    public PathReadyData FindPathInternal(PathData pathData, List<PathFinderNode>[] nodes, Priority_Queue.FastPriorityQueue<Location> mOpen, PathReadyData prData)
    {
        prData.path.Clear();
        prData.agent = pathData.agent;
        prData.pathData = pathData;
        prData.pathFound = false;


        if (PathData.cancel)
        {
            return prData;
        }

        bool found = false;

        int fPosX, fPosY;

        int foundDistance = 0;
        float minDistanceFound = float.MaxValue;
        int location = -1;

        // The start always maps to the nearest Air cell. The end maps to a grounded cell when
        // endOnGround is set.
        NavCell startNode = grid.GetClosesedAirCellAfterWorldPosition(pathData.startPosition);
        NavCell endNode = null;
        if (pathData.endOnGround)
        {
            endNode = grid.GetClosestGroundedCellAfterWorldPosition(pathData.endPosition);
        }
        else
        {
            endNode = grid.GetClosesedAirCellAfterWorldPosition(pathData.endPosition);
        }

        JumpDistances jumpDistances = JumpDistances.Equal;
        float jumpRatio = 1F;

        // jumpRatio is the smaller jump distance divided by the larger one. Height 4 and width 2
        // give HeightGreater with a ratio of 1/(4/2) = 0.5; equal values keep Equal and 1.
        if (pathData.jumpHeight > pathData.jumpWidth)
        {
            jumpDistances = JumpDistances.HeightGreater;
            jumpRatio = 1F / ((float)pathData.jumpHeight / (float)pathData.jumpWidth);
        }
            
        if(pathData.jumpHeight < pathData.jumpWidth)
        {
            jumpDistances = JumpDistances.WidthGreater;
            jumpRatio = 1F / ((float)pathData.jumpWidth / (float)pathData.jumpHeight);
        }

        if (startNode == null || endNode == null)
        {
            return prData;
        }


        // An end cell inside solid ground can never be entered, so the search is skipped.
        if (endNode.celType == NavCellType.Ground) //End Node should never be below ground, we can't reach it in that case
        {
            return prData;
        }

        // Encodes the start cell as (posY << shift) + posX with variant index 0; Reset guarantees
        // that the start's list is empty at this point.
        Location newLocation = EntryPoint.Instance.PathfindingThreadPool.GetLocation((startNode.posY << mGridWidthLog2) + startNode.posX, 0);
        int endLocation = (endNode.posY << mGridWidthLog2) + endNode.posX;

        PathFinderNode firstNode = new PathFinderNode();
        firstNode.G = 0F;
        firstNode.F = mHESTIMATE;
        // The start node names its own cell as predecessor. The path walk-back stops on exactly
        // this self-link.
        firstNode.PX = startNode.posX;
        firstNode.PY = startNode.posY;
        firstNode.Pz = 0;
        // The local holds maxJumpCount minus pathData.availableJumps. Zero starts the agent
        // grounded. Otherwise it starts falling, at a length just past a full first rise and with
        // one fewer jump counted. Example: max 2 and available 1 give 1, so JumpLength = 2 ×
        // jumpHeight + 1 and JumpCounter = 0.
        int availableJumps = pathData.maxJumpCount - pathData.availableJumps;
        if (availableJumps == 0)
        {
            firstNode.JumpLength = 0;
            firstNode.JumpCounter = 0;
        }
        else
        {
            firstNode.JumpLength = pathData.jumpHeight * 2 + 1;
            firstNode.JumpCounter = availableJumps - 1;
        }
        if (nodes[newLocation.xy] == null) nodes[newLocation.xy] = new List<PathFinderNode>(20);
        nodes[newLocation.xy].Add(firstNode);
        mOpen.Enqueue(newLocation, firstNode.F);

        // The start Location is still in the queue, so the first pass of the loop must not return
        // it to the pool.
        newLocation = null;

        while (mOpen.Count > 0)
        {
            if (PathData.cancel)
            {
                return prData;
            }
            // The Location from the previous pass is returned only now, because variant lookups
            // during that pass still used it.
            if (newLocation != null) EntryPoint.Instance.PathfindingThreadPool.ReturnLocationToQueue(newLocation);
            newLocation = mOpen.Dequeue();
            PathFinderNode pathCell = nodes[newLocation.xy][newLocation.z];

            if (pathCell.Status == NodeStatus.Closed)
            {
                continue;
            }

            // Decodes x with the width mask and y with the shift; 197 gives x = 5 and y = 3 on a
            // 64-wide grid.
            fPosX = newLocation.xy & mGridXMinus1;
            fPosY = newLocation.xy >> mGridWidthLog2;

            // Any variant that reaches the end cell finishes the search, whatever its jump state.
            if (newLocation.xy == endLocation)
            {
                pathCell = pathCell.UpdateState(NodeStatus.Closed);
                found = true;
                break;
            }

            // foundDistance counts expanded nodes, so the search gives up after 7001 expansions
            // and falls back to the partial path.
            if (foundDistance > SEARCH_LIMIT)
            {
                break;
            }

            bool canStanHere = false;
            bool canStandNearBy = false;

            // The world position of the expanded cell feeds the low-platform penalty and the
            // nearest-to-target tracking below.
            Vector3 currentPosition = grid.cells[newLocation.xy].position;

            for (int i = 0; i < 4; i++)
            {
                int newLocationX = fPosX + DIRECTION[i, 0];
                int newLocationY = fPosY + DIRECTION[i, 1];
                // Computed before the bounds test and only used after it passes.
                int newLocation2 = (newLocationY << mGridWidthLog2) + newLocationX;
                
                if (newLocationX < 0 || newLocationX >= grid.width || newLocationY < 0 || newLocationY >= grid.height) //can't fly in walls or out of bounds of the level
                    continue;
                NavCell currentCell = grid.cells[newLocation2];



                // The existing comment covers moving down into a TrueOneWay cell; moving sideways
                // or up into one is still allowed.
                if (newLocationY < fPosY && currentCell.celType == NavCellType.TrueOneWay) //can't jump below ground in some types of level
                    continue;


                if (CharacterFitsSpot5Point(newLocationX, newLocationY, pathData.characterHeight, pathData.characterWidth) == false) continue;

                canStanHere = false;
                canStandNearBy = false;


                // canStanHere needs an Air cell with Ground under the three columns x-1, x and
                // x+1. canStandNearBy instead checks whether the cell at the top of the
                // character's height, y + characterHeight - 1, is Ground.
                if (currentCell.celType == NavCellType.Air && grid.IsGround(newLocationX, newLocationY - 1) && grid.IsGround(newLocationX - 1, newLocationY - 1) && grid.IsGround(newLocationX + 1, newLocationY - 1))
                {
                    canStanHere = true;
                }
                else
                {
                    NavCell node = grid.GetCellAfterIndex(newLocationX, newLocationY + pathData.characterHeight - 1);
                    if (node != null && node.celType == NavCellType.Ground)
                    {
                        canStandNearBy = true;
                    }
                }

                // JumpLength encodes the jump phase: 0 is grounded, each upward step raises it to
                // the next even value, and a sideways step in the air adds 1, making it odd.
                // Reaching 2 × jumpHeight (2 × doubleJumpHeight after the first jump) ends the
                // rise, and falling forces at least that value. JumpCounter counts the jumps
                // already used.
                int jumpLength = pathCell.JumpLength;
                int jumpCounter = pathCell.JumpCounter;

                int newJumpLength = jumpLength;
                int newJumpCounter = jumpCounter;

                if (canStanHere)
                {
                    // A standable neighbour ends the jump only once the rise is used up. Example
                    // with jumpHeight 3: a length of 6 resets to 0, while a length of 4 keeps
                    // climbing to 6.
                    if (jumpLength > 0)
                    {
                        if (jumpCounter == 0 && jumpLength >= pathData.jumpHeight * 2 || jumpCounter > 0 && jumpLength >= pathData.doubleJumpHeight * 2) //get down
                        {
                            newJumpLength = 0;
                            newJumpCounter = 0;
                        }
                        else if (newLocationY > fPosY) //climbing
                        {
                            // Odd lengths step to the next even value: 3 → 4 and 4 → 6.
                            if (jumpLength % 2 == 0)
                            {
                                newJumpLength = jumpLength + 2;
                            }
                            else
                            {
                                newJumpLength = jumpLength + 1;
                            }
                        }
                        else if (newLocationY < fPosY) //falling
                        {
                            if (jumpLength % 2 == 0)
                            {
                                newJumpLength = Mathf.Max(pathData.jumpHeight * 2, jumpLength + 2);
                            }
                            else
                            {
                                newJumpLength = Mathf.Max(pathData.jumpHeight * 2, jumpLength + 1);
                            }
                        }
                        else //moving horizontally while midair
                        {
                            if (newLocationX != fPosX)
                            {
                                newJumpLength = jumpLength + 1;
                            }

                        }
                    }
                }
                else if (canStandNearBy && canStanHere == false)
                {
                    // Forces the falling phase: a sideways step gives at least 2 × jumpHeight + 1
                    // and any other step at least 2 × jumpHeight.
                    if (newLocationX != fPosX)
                    {
                        newJumpLength = Mathf.Max(pathData.jumpHeight * 2 + 1, jumpLength + 1);
                    }
                    else
                    {
                        newJumpLength = Mathf.Max(pathData.jumpHeight * 2, jumpLength + 2);
                    }
                }
                else if (newLocationY > fPosY)
                {
                    // Leaving the ground upward starts a jump at length 3. Any other upward step
                    // moves to the next even value.
                    if (jumpLength < 2 && jumpCounter == 0)
                    {
                        newJumpLength = 3;
                    }
                    else
                    {
                        if (jumpLength % 2 == 0)
                        {
                            newJumpLength = jumpLength + 2;
                        }
                        else
                        {
                            newJumpLength = jumpLength + 1;
                        }
                    }
                }
                else if (newLocationY < fPosY) //fall downwards
                {
                    if (jumpLength % 2 == 0)
                    {
                        newJumpLength = Mathf.Max(pathData.jumpHeight * 2, jumpLength + 2);
                    }
                    else
                    {
                        newJumpLength = Mathf.Max(pathData.jumpHeight * 2, jumpLength + 1);
                    }
                }
                else if (canStanHere == false && newLocationX != fPosX)
                {
                    // Walking off an edge into open air counts as a used jump, so JumpCounter
                    // becomes 1.
                    if (jumpLength == 0)
                    {
                        newJumpCounter = 1;
                    }

                    newJumpLength = jumpLength + 1;
                }


                //Cant cross 1 blocks high wall
                if (jumpLength > 0 && newLocationY < fPosY && (jumpCounter == 0 && jumpLength < pathData.jumpHeight * 2 || jumpCounter > 0 && jumpLength < pathData.doubleJumpHeight * 2))
                {
                    continue;
                }
                
                if(jumpDistances == JumpDistances.HeightGreater)
                {
                    // Sideways moves are rejected when the length is odd, so two sideways air
                    // steps can never follow each other.
                    if(jumpLength >= 0 && jumpLength % 2 != 0 && fPosX != newLocationX)
                    {
                        continue;
                    }

                    // Sideways steps are kept only where the scaled length changes. With ratio 0.5
                    // at length 4, Round(2) = 2 and Round(1.5) = 2, so the step is dropped. At
                    // length 6, Round(3) = 3 and Round(2.5) = 2, since Mathf.Round sends halves to
                    // the even number, so the step is kept.
                    if (newJumpLength > 2 && fPosX != newLocationX)
                    {
                        int floatDistance = (int)(Mathf.Round(jumpLength * jumpRatio));
                        int floatDistance2 = (int)(Mathf.Round((jumpLength - 1) * jumpRatio));
                        if(floatDistance == floatDistance2)
                        {
                            continue;
                        }
                    }
                }
                else if(jumpDistances == JumpDistances.WidthGreater)
                {
                    if (jumpLength >= 0 && jumpLength % 2 != 0 && fPosX != newLocationX)
                    {
                        continue;
                    }
                }
                else if(jumpLength >= 0 && jumpLength % 2 != 0 && fPosX != newLocationX) //Arcs are not allow in case of vertical jump, will look silly
                {
                    continue;
                }



                // Moving up after the rise is used up starts another jump, with a counter increase
                // and length 1, while jumps remain. Once maxJumpCount is reached the move is
                // rejected.
                if (newLocationY > fPosY)
                {
                   if (jumpCounter == 0 && jumpLength >= pathData.jumpHeight * 2 || jumpCounter > 0 && jumpLength >= pathData.doubleJumpHeight * 2) //get down
                   {
                       if (jumpCounter < pathData.maxJumpCount - 1)
                       {
                            newJumpCounter++;
                            newJumpLength = 1;
                       }
                       else
                       {
                           continue;
                       }
                   }
                }
                
                //No point in trying to jump when we already can jump
                if (jumpLength == 0 && newJumpLength > 0 && newJumpCounter == 0 &&newLocationY > fPosY && newLocationX == pathCell.PX && newLocationY == pathCell.PY) continue;



                // Drops the new variant when a variant already recorded in that cell scores no
                // higher, the score being JumpLength + JumpCounter × jumpHeight, and either the
                // new length is odd or some recorded length is even. Example: a grounded variant
                // scoring 0 blocks a later arrival at length 3 and counter 0, which scores 3.
                List<PathFinderNode> pNodes = nodes[newLocation2];
                if (pNodes != null && pNodes.Count > 0)
                {
                    int minPJumpLength = int.MaxValue;

                    bool isEvenJumpLengthFound = false;
                    for(int j = 0, len = pNodes.Count; j < len; j++)
                    {
                        PathFinderNode pf = pNodes[j];
                        if(pf.JumpLength < minPJumpLength)
                        {
                            minPJumpLength = pf.JumpLength + pf.JumpCounter * pathData.jumpHeight;
                        }
                        if(pf.JumpLength % 2 == 0)
                        {
                            isEvenJumpLengthFound = true;
                        }
                    }

                    if(minPJumpLength <= (newJumpLength + (newJumpCounter * pathData.jumpHeight)) && (newJumpLength %2 != 0 || isEvenJumpLengthFound)) continue;
                }


                // The step cost depends on the cell below the neighbour: groundNodeCost above
                // Ground, doubleJumpNodeCost when this step started a new jump, and jumpNodeCost
                // otherwise.
                float groundCost = pathData.groundNodeCost;
                if(!grid.IsGround(newLocationX, newLocationY - 1))
                {
                    if(newJumpCounter > jumpCounter)
                    {
                        groundCost = pathData.doubleJumpNodeCost;
                    }
                    else
                    {
                        groundCost = pathData.jumpNodeCost;
                    }
                }

                // Expanding a cell below mainPlatformHeight adds the height difference to the step
                // cost. At y 2 with mainPlatformHeight 5, 3 is added.
                if(currentPosition.y < pathData.mainPlatformHeight)
                {
                    groundCost += pathData.mainPlatformHeight - currentPosition.y;
                }

                float hCost = CalculateHeuristic(endNode, mHESTIMATE, newLocationX, newLocationY);

                float newGCost = pathCell.G + groundCost;

                // The new variant links back to the current cell and its variant index, so the
                // walk-back can follow Pz to the exact variant it came from.
                PathFinderNode pfNode = new PathFinderNode();

                pfNode.JumpLength = newJumpLength;
                pfNode.JumpCounter = newJumpCounter;
                pfNode.PX = fPosX;
                pfNode.PY = fPosY;
                pfNode.Pz = newLocation.z;
                pfNode.G = newGCost;
                pfNode.F = newGCost + hCost;
                pfNode.Status = NodeStatus.Open;

                if (pNodes == null) pNodes = new List<PathFinderNode>(20);
                pNodes.Add(pfNode);

                // z is the position of the new variant in its cell's list, which is how later
                // lookups find it.
                Location loc = EntryPoint.Instance.PathfindingThreadPool.GetLocation(newLocation2, pNodes.Count - 1);

                if (nodes[loc.xy] == null) nodes[loc.xy] = new List<PathFinderNode>(20);
                // The open queue has a fixed MaxSize, so it is doubled, for example 1000 → 2000,
                // before an enqueue that would not fit.
                if (mOpen.Count >= mOpen.MaxSize) mOpen.Resize(mOpen.MaxSize * 2);
                mOpen.Enqueue(loc, nodes[loc.xy][loc.z].F);
            }


            pathCell = pathCell.UpdateState(NodeStatus.Closed);

            foundDistance++;

            // The nearest expanded cell by squared world distance becomes the target of the
            // partial path if the end is never reached.
            float distanceToFinish = (endNode.position - currentPosition).sqrMagnitude; //squared magnitude

            if (distanceToFinish < minDistanceFound)
            {
                location = (int)newLocation.xy;
                minDistanceFound = distanceToFinish;
            }
        }

        // newLocation still holds the end cell's Location here, and the loop exit skipped
        // returning it, so it is returned now.
        if (found)
        {
            GetPathAndDebugPath(nodes, prData.path, prData.debugPath, endNode, endLocation, pathData.jumpHeight);
            prData.pathFound = true;
            prData.pathComplete = true;
            EntryPoint.Instance.PathfindingThreadPool.ReturnLocationToQueue(newLocation);
            return prData;
        }

        // Without reaching the end, a path is built to the nearest expanded cell and flagged
        // incomplete.
        if (location > 0)
        {
            GetPathAndDebugPath(nodes, prData.path, prData.debugPath, grid.cells[location], location, pathData.jumpHeight);
            prData.pathFound = true;
            prData.pathComplete = false;
            if(newLocation != null)
            {
                EntryPoint.Instance.PathfindingThreadPool.ReturnLocationToQueue(newLocation);
            }
            return prData;
        }

        if (newLocation != null)
        {
            EntryPoint.Instance.PathfindingThreadPool.ReturnLocationToQueue(newLocation);
        }

        return prData;
    }

    /// <summary>
    /// Starts at the first variant stored in the end cell and follows the PX, PY, Pz links back
    /// until it reaches the start node's self-link. The path is therefore built from the end toward
    /// the start, and ShouldAddPathNode keeps only the key cells. The start cell is always added
    /// last. debugPath is not written.
    /// </summary>
    private void GetPathAndDebugPath(List<PathFinderNode>[] nodes, List<PathNode> path, List<PathFinderNode> debugPath, NavCell end, int mEndLocation, int jumpHeight)
    {
        path.Clear();
        //Take the best path if destination is not reachable
        int positionX = end.posX;
        int positionY = end.posY;
        PathFinderNode previousPathCell = new PathFinderNode();

        PathFinderNode nextPathCell = nodes[mEndLocation][0];
        NavCell previousNavCell = end;
        NavCell nextNavCell = end;


        int nextPathCellLocationCode = (nextPathCell.PY << mGridWidthLog2) + nextPathCell.PX; //location from next path cell is going to be predecessor location on grid
        bool startpointFound = previousNavCell.posX == nextPathCell.PX && previousNavCell.posY == nextPathCell.PY;

        while (!startpointFound)
        {
            // The predecessor variant of the node now being considered.
            PathFinderNode currentPathCell = nodes[nextPathCellLocationCode][nextPathCell.Pz];
            
            bool jumpNode = IsJumpNode(nextPathCell, previousPathCell, currentPathCell, jumpHeight);

            if (ShouldAddPathNode(path, previousNavCell, nextNavCell, nextPathCell, previousPathCell, currentPathCell, jumpNode, jumpHeight))
            {
                path.Add(new PathNode(previousNavCell, jumpNode));
            }
            nextNavCell = previousNavCell;

            positionX = nextPathCell.PX;
            positionY = nextPathCell.PY;
            previousPathCell = nextPathCell;
            nextPathCell = currentPathCell;
            nextPathCellLocationCode = (nextPathCell.PY << mGridWidthLog2) + nextPathCell.PX;
            // Moves to the predecessor's cell. The loop ends when that cell equals the
            // predecessor's own parent coordinates, which only holds for the start node.
            previousNavCell = grid.cells[(positionY << mGridWidthLog2) + positionX];
            startpointFound = previousNavCell.posX == currentPathCell.PX && previousNavCell.posY == currentPathCell.PY;
        }

        bool jumpNode2 = IsJumpNode(nextPathCell, previousPathCell, nextPathCell, jumpHeight);
        path.Add(new PathNode(previousNavCell, jumpNode2));
    }

    /// <summary>
    /// Walks a node list in order, such as the one ExtractBestPath fills, with the same filter as
    /// GetPathAndDebugPath. It reads debugPath[Count - 2], so the list needs at least two entries.
    /// </summary>
    private void FilterDebugPath(List<PathFinderNode> debugPath, List<PathNode> path, int jumpHeight)
    {
        PathFinderNode rootPath = debugPath[0];
        NavCell previousCell = grid.cells[(rootPath.PY << mGridWidthLog2) + rootPath.PX];
        NavCell nextCell = grid.cells[(rootPath.PY << mGridWidthLog2) + rootPath.PX];
        PathFinderNode previousPath = rootPath;
        PathFinderNode nextPath = rootPath;

        for (int i = 0, len = debugPath.Count - 1; i < len; i++)
        {
            PathFinderNode currentPath = previousPath;
            PathFinderNode futurePath = debugPath[i + 1];
            currentPath = futurePath;

            bool jumpNode = IsJumpNode(previousPath, nextPath, currentPath, jumpHeight);

            if (ShouldAddPathNode(path, previousCell, nextCell, previousPath, nextPath, futurePath, jumpNode, jumpHeight))
            {
                path.Add(new PathNode(previousCell, jumpNode));
            }

            nextCell = previousCell;
            nextPath = previousPath;
            previousCell = grid.cells[(futurePath.PY << mGridWidthLog2) + futurePath.PX];
            previousPath = futurePath;
        }
        PathFinderNode endPath = debugPath[debugPath.Count - 1];
        previousCell = grid.cells[(endPath.PY << mGridWidthLog2) + endPath.PX];
        previousPath = endPath;
        nextPath = debugPath[debugPath.Count - 2];
        bool isJumpNode = IsJumpNode(previousPath, nextPath, previousPath, jumpHeight);
        path.Add(new PathNode(previousCell, isJumpNode));
    }

    /// <summary>
    /// Flags a node when the neighbouring node passed as previousPathCell has a higher JumpCounter,
    /// or when this node is grounded and that neighbour is airborne with a length below 2 ×
    /// jumpHeight. Example with jumpHeight 3: lengths 0 and 3 mark a take-off.
    /// </summary>
    private static bool IsJumpNode(PathFinderNode currentPathCell, PathFinderNode previousPathCell, PathFinderNode nextPathCell, int jumpHeight)
    {
        return previousPathCell.JumpCounter > currentPathCell.JumpCounter ||
                                currentPathCell.JumpLength == 0 && previousPathCell.JumpLength != 0 && previousPathCell.JumpLength < jumpHeight * 2;
    }

    /// <summary>
    /// Same walk-back as GetPathAndDebugPath, but it keeps every raw variant from the end to the
    /// start, start included, with no filtering.
    /// </summary>
    private void ExtractBestPath(List<PathFinderNode>[] nodes, List<PathFinderNode> extractedDebugPath, NavCell end, int mEndLocation)
    {
        PathFinderNode nextPathCell = nodes[mEndLocation][0];
        NavCell previousNavCell = end;
        int nextPathCellLocationCode = (nextPathCell.PY << mGridWidthLog2) + nextPathCell.PX;

        bool startpointFound = previousNavCell.posX == nextPathCell.PX && previousNavCell.posY == nextPathCell.PY;
        while (!startpointFound)
        {
            PathFinderNode currentPathCell = nodes[nextPathCellLocationCode][nextPathCell.Pz];
            extractedDebugPath.Add(nextPathCell);
            previousNavCell = grid.cells[(nextPathCell.PY << mGridWidthLog2) + nextPathCell.PX];
            nextPathCell = currentPathCell;
            nextPathCellLocationCode = (nextPathCell.PY << mGridWidthLog2) + nextPathCell.PX;
            startpointFound = previousNavCell.posX == nextPathCell.PX && previousNavCell.posY == nextPathCell.PY;
        }
        extractedDebugPath.Add(nextPathCell);
    }


    /// <summary>
    /// Keeps a cell if it is the first one added; if there is Air under it and a one-way platform
    /// under the neighbouring cell; if its predecessor has a non-zero JumpLength while it has zero;
    /// if it is a jump node; or if it lies above both the last kept cell and its predecessor.
    /// </summary>
    private bool ShouldAddPathNode(List<PathNode> path, NavCell fNode, NavCell fPrevNode, PathFinderNode fNodePath, PathFinderNode fPrevNodePath, PathFinderNode fNextNodePath, bool jumpNode, int jumpHeight)
    {
        return path.Count == 0 || //always add root node
                        (grid.IsAir(fNode.posX, fNode.posY - 1) && grid.IsOneWayPlatform(fPrevNode.posX, fPrevNode.posY - 1)) ||  //edge
                        (fNextNodePath.JumpLength != 0 && fNodePath.JumpLength == 0) || //start of the jump
                        (jumpNode ||  //jump
                        (fNode.posY > path[path.Count - 1].navCell.posY && fNode.posY > fNodePath.PY)); //going up
    }



    /// <summary>
    /// A counter of 0 means the first jump, which uses jumpHeight; any later jump uses
    /// doubleJumpHeight.
    /// </summary>
    private int GetJumpHeight(int jumpCount, PathData t)
    {
        if (jumpCount == 0)
        {
            return t.jumpHeight;
        }
        else
        {
            return t.doubleJumpHeight;
        }
    }

    /// <summary>
    /// Prints each cell as (y, x), with y first.
    /// </summary>
    private string PathToString(List<PathNode> cells)
    {
        string mess = string.Empty;
        for (int i = 0; i < cells.Count; i++)
        {
            mess += "( " + cells[i].navCell.posY + ", " + cells[i].navCell.posX + ") ";
        }
        return mess;
    }

    /// <summary>
    /// Example for dx = 3, dy = 4 with an estimate of 0.2: Manhattan gives 1.4, MaxDXDY 0.8,
    /// DiagonalShortCut 0.4 × 3 + 0.2 × 1 = 1.4, Euclidean 1, EuclideanNoSQR 5 and Custom1 0.2 × (3
    /// + 1 + 3 + 4) = 2.2. An unknown enum value falls back to Manhattan.
    /// </summary>
    private float CalculateHeuristic(NavCell end, float mHEstimate, int newLocationX, int newLocationY)
    {
        float mHCost = 0;

        switch (mFormula)
        {
            default:
            case HeuristicFormula.Manhattan:
                {
                    mHCost = mHEstimate * (Mathf.Abs(newLocationX - end.posX) + Mathf.Abs(newLocationY - end.posY));
                    }
                break;
            case HeuristicFormula.MaxDXDY:
                {
                    mHCost = mHEstimate * (Math.Max(Math.Abs(newLocationX - end.posX), Math.Abs(newLocationY - end.posY)));
                }
                break;
            case HeuristicFormula.DiagonalShortCut:
                {
                    int h_diagonal = Math.Min(Math.Abs(newLocationX - end.posX), Math.Abs(newLocationY - end.posY));
                    int h_straight = (Math.Abs(newLocationX - end.posX) + Math.Abs(newLocationY - end.posY));
                    mHCost = (mHEstimate * 2) * h_diagonal + mHEstimate * (h_straight - 2 * h_diagonal);
                }
                break;
            case HeuristicFormula.Euclidean:
                {
                    // The int cast truncates, so at dx = dy = 1 the Euclidean result of 0.28
                    // becomes 0.
                    mHCost = (int)(mHEstimate * (Math.Sqrt(Math.Pow((newLocationX - end.posX), 2) + Math.Pow((newLocationY - end.posY), 2))));
                }
                break;
            case HeuristicFormula.EuclideanNoSQR:
                {
                    mHCost = (int)(mHEstimate * (Math.Pow((newLocationX - end.posX), 2) + Math.Pow((newLocationY - end.posY), 2)));
                }
                break;
            case HeuristicFormula.Custom1:
                {
                    Vector2 dxy = new Vector2(Math.Abs(end.posX - newLocationX), Math.Abs(end.posY - newLocationY));
                    float Orthogonal = Math.Abs(dxy.x - dxy.y);
                    float Diagonal = Math.Abs(((dxy.x + dxy.y) - Orthogonal) / 2);
                    mHCost = mHEstimate * (Diagonal + Orthogonal + dxy.x + dxy.y);
                }
                break;
        }
        return mHCost;
    }


    /// <summary>
    /// Checks every cell of a box characterHeight rows tall, starting at posY and going up, and 2 ×
    /// (width / 2) + 1 columns wide; a width of 2 or 3 both give columns x-1 to x+1. Leaving the
    /// grid or touching Ground fails the check; one-way cells do not block.
    /// </summary>
    public bool CharacterFitsSpot(int posX, int posY, int characterHeight, int characterWidth)
    {
        int characterHalfWidth = characterWidth / 2;

        for (int j = 0; j < characterHeight; j++)
        {
            if (posY + j < 0 || posY + j >= grid.height)
            {
                return false;
            }
            for (int i = -characterHalfWidth; i <= characterHalfWidth; i++)
            {
                if (posX + i < 0 || posX + i >= grid.width)
                {
                    return false;
                }
                if (grid.cells[((posY + j) << mGridWidthLog2) + posX + i].celType == NavCellType.Ground)
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Samples only five cells: the bottom corners at posY, the top corners at posY +
    /// characterHeight, and the centre column at posY + characterHeight / 2. Example for height 3
    /// and width 3 at (10,5): (9,5), (11,5), (9,8), (11,8) and (10,6). Only Ground blocks.
    /// </summary>
    public bool CharacterFitsSpot5Point(int posX, int posY, int characterHeight, int characterWidth)
    {
        int characterHalfWidth = characterWidth / 2;

        if (posY < 0 || posY >= grid.height || posX < 0 || posX >= grid.width)
        {
            return false;
        }
        if (posY + characterHeight >= grid.height)
        {
            return false;
        }
        if (posX + characterHalfWidth >= grid.width || posX - characterHalfWidth < 0)
        {
            return false;
        }
        if (grid.cells[((posY) << mGridWidthLog2) + posX - characterHalfWidth].celType == NavCellType.Ground)
        {
            return false;
        }
        if (grid.cells[((posY) << mGridWidthLog2) + posX + characterHalfWidth].celType == NavCellType.Ground)
        {
            return false;
        }
        if (grid.cells[((posY + characterHeight) << mGridWidthLog2) + posX - characterHalfWidth].celType == NavCellType.Ground)
        {
            return false;
        }
        if (grid.cells[((posY + characterHeight) << mGridWidthLog2) + posX + characterHalfWidth].celType == NavCellType.Ground)
        {
            return false;
        }
        if (grid.cells[((posY + characterHeight / 2) << mGridWidthLog2) + posX].celType == NavCellType.Ground)
        {
            return false;
        }
        
        return true;
    }

    /// <summary>
    /// Picks the Air cell nearest pos by squared distance that has Ground directly below it. Ties
    /// keep the earliest index, and null is returned when no cell qualifies.
    /// </summary>
    private NavCell GetNearestGroundedNode(Vector3 pos, NavCell[] cells)
    {
        float nearestDistance = float.MaxValue;
        NavCell connectionPoint = null;
        for (int i = 0; i < cells.Length; i++)
        {
            if (cells[i].celType == NavCellType.Air)
            {
                if (grid.IsGround(cells[i].posX, cells[i].posY - 1)) //need to check whether we have a whole below it
                {
                    float distance = Vector3.SqrMagnitude(pos - cells[i].position);
                    if (nearestDistance > distance)
                    {
                        nearestDistance = distance;
                        connectionPoint = grid.cells[i];
                    }
                }
            }
        }
        return connectionPoint;
    }

    /// <summary>
    /// Like GetNearestGroundedNode but without the ground test, so any Air cell qualifies; it
    /// returns null when there are none.
    /// </summary>
    private NavCell GetNearestNode(Vector3 pos, NavCell[] cells)
    {
        float nearestDistance = float.MaxValue;
        NavCell connectionPoint = null;
        for (int i = 0; i < cells.Length; i++)
        {
            if (cells[i].celType == NavCellType.Air)
            {
                float distance = cells[i].position.SqrDistanceTo(pos); //squared magnitude
                if (nearestDistance > distance)
                {
                    nearestDistance = distance;
                    connectionPoint = grid.cells[i];
                }
            }
        }
        return connectionPoint;
    }
}
