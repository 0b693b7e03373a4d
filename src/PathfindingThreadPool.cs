/*
 * Runs path searches on a fixed set of low-priority background threads fed from a shared task
 * list, with a monitor lock on _tasks. Workers take turns: only the thread at the head of _workers
 * may take the head task, and it rejoins at the tail after finishing. Each worker owns per-cell
 * node lists and an open queue sized to the grid, and posts results to the Pathfinding object's
 * ReadyOrders. Linked-list nodes, Location objects and PathReadyData are recycled through locked
 * queues. Dispose waits for the task list to drain before telling workers to exit and joining
 * them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Priority_Queue;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using Vector3 = UnityEngine.Vector3;

public class PathfindingThreadPool : IDisposable
{
    public delegate void PathFindingDelegate(PathData pData, List<PathFinderNode>[] nodes, FastPriorityQueue<Location> mOpen, List<PathNode> path, List<PathFinderNode> debugPath);


    /// <summary>
    /// The line of idle workers; its order decides which thread takes the next task.
    /// </summary>
    protected readonly LinkedList<Thread> _workers;

    protected readonly LinkedList<PathData> _tasks = new LinkedList<PathData>();

    /// <summary>
    /// Every thread ever started, so Dispose can join threads that are busy and out of line.
    /// </summary>
    readonly List<Thread> _allWorkers = new List<Thread>();

    /// <summary>
    /// Set when Dispose begins, so QueueTask throws while the queue drains; _disposed then makes
    /// workers return.
    /// </summary>
    protected bool _disallowAdd;
    protected bool _disposed;

    Queue<LinkedListNode<PathData>> taskCache = new Queue<LinkedListNode<PathData>>(100);
    Queue<LinkedListNode<Thread>> workerCache = new Queue<LinkedListNode<Thread>>(10);
    Queue<PathReadyData> pathReadyCache = new Queue<PathReadyData>(100);

    Queue<Location> locationQueue;


	/// <summary>
	/// Pre-fills the caches, then starts size threads, each passed the current level's pathfinding
	/// object to size its first buffers.
	/// </summary>
	public PathfindingThreadPool(int size)
	{
        for (int i = 0; i < 100; i++)
            taskCache.Enqueue(new LinkedListNode<PathData>(null));

        for (int i = 0; i < 10; i++)
			workerCache.Enqueue(new LinkedListNode<Thread>(null));

        for (int i = 0; i < 100; i++)
            pathReadyCache.Enqueue(new PathReadyData() { path = new List<PathNode>(100), debugPath = new List<PathFinderNode>(500)});

        locationQueue = new Queue<Location>(Consts.AI_PATHFINDING_LOCATION_CACHE_SIZE);

        for (int i = 0; i < Consts.AI_PATHFINDING_LOCATION_CACHE_SIZE; i++)
        {
            locationQueue.Enqueue(new Location(0,0));
        }


        _workers = new LinkedList<Thread>();

		for (int i = 0; i < size; i++)
		{
			Thread worker = new Thread(Worker) { Name = $"Pathfinder {i}" };
			worker.Priority = ThreadPriority.Lowest;
			worker.IsBackground = true;
			worker.Start(ManagerBase<LevelSetup>.Instance.pathfinding);

			_workers.AddLast(GetWorkerNode(worker));
			_allWorkers.Add(worker);
		}
	}

 
    /// <summary>
    /// Reuses a pooled Location by overwriting its coordinates, or allocates one when the pool is
    /// empty; safe to call from worker threads because of the lock.
    /// </summary>
    public Location GetLocation(int xy, int z)
    {
        lock (locationQueue)
        {
            if (locationQueue.Count > 0)
            {
                var loc = locationQueue.Dequeue();
                loc.xy = xy;
                loc.z = z;

                return loc;
            }
            else
            {
                return new Location(xy, z);
            }
        }
    }


    public void ReturnLocationToQueue(Location l)
    {
        if (l == null) return;

        lock(locationQueue)
        {
            locationQueue.Enqueue(l);
        }
    }


    /// <summary>
    /// Falls back to a new result with the same list capacities when the pool is empty.
    /// </summary>
    public PathReadyData GetPathReadyData()
	{
		lock (pathReadyCache)
		{
			if (pathReadyCache.Count > 0)
			{
				return pathReadyCache.Dequeue();
			}
            else
            {
                return new PathReadyData() { path = new List<PathNode>(100), debugPath = new List<PathFinderNode>(500) };
            }
		}
	}


	/// <summary>
	/// Clears references and lists before pooling, so a reused result starts empty.
	/// </summary>
	public void ReturnPathReadyData(PathReadyData prd)
	{
		lock (pathReadyCache)
		{
            prd.agent = null;
            prd.pathData = null;

            prd.path.Clear();
            prd.debugPath.Clear();
            
            pathReadyCache.Enqueue(prd);
		}
	}


	LinkedListNode<PathData> GetTaskNode(PathData pData)
	{
		lock (taskCache)
		{
            LinkedListNode<PathData> node = null;

			if (taskCache.Count > 0)
			{
				node = taskCache.Dequeue();
				node.Value = pData;
			}
            else
            {
                node = new LinkedListNode<PathData>(pData);
            }

            return node;
		}
	}


	void ReturnTaskNode(LinkedListNode<PathData> node)
	{
		lock (taskCache)
		{
			taskCache.Enqueue(node);
		}
	}


	LinkedListNode<Thread> GetWorkerNode(Thread t)
	{
		lock (workerCache)
		{
			LinkedListNode<Thread> node = null;

            if (workerCache.Count > 0)
            {
                node = workerCache.Dequeue();
                node.Value = t;
            }
            else
            {
                node = new LinkedListNode<Thread>(t);
            }

            return node;
		}
	}


	void ReturnWorkerNode(LinkedListNode<Thread> tNode)
	{
		lock (workerCache)
		{
			workerCache.Enqueue(tNode);
		}
	}


	/// <summary>
	/// Blocks until workers have taken every queued task; each take pulses the lock. It then marks
	/// the pool disposed, wakes all workers so they return, and joins every thread, including ones
	/// still finishing a search. Later calls return immediately.
	/// </summary>
	public void Dispose()
	{
		bool doDispose = false;
		lock (_tasks)
		{
			if (!_disposed)
			{
				_disallowAdd = true;

				while (_tasks.Count > 0)
					Monitor.Wait(_tasks);

				_disposed = true;
				Monitor.PulseAll(_tasks);
				doDispose = true;
			}
		}

		if (doDispose == false)
		{
			return;
		}

		foreach (Thread t in _allWorkers)
			t.Join();
	}


    /// <summary>
    /// Drops all queued tasks and clears the PathData references held in cached task nodes.
    /// </summary>
    public void Cleanup()
    {
        lock(_tasks)
        {
            _tasks.Clear();
        }

        lock(taskCache)
        {
            foreach(LinkedListNode<PathData> node in taskCache)
            {
                node.Value = null;
            }
        }
    }


    /// <summary>
    /// Ignored while the global PathData.cancel flag is set. If the agent already has a queued
    /// task, that node's data is replaced in place, so an agent has at most one pending task and
    /// keeps its place.
    /// </summary>
    public void QueueTask(PathData pData)
	{
		if (PathData.cancel)
		{
			return;
		}

		lock (_tasks)
		{
			if (_disallowAdd)
				throw new InvalidOperationException("This Pool instance is in the process of being disposed, can't add anymore");

			if (_disposed)
				throw new ObjectDisposedException("This Pool instance has already been disposed");
			
			
			if (!ReplaceCharacterTasks(pData))
			{
				_tasks.AddLast(GetTaskNode(pData));
				Monitor.PulseAll(_tasks);
			}
		}
	}


    /// <summary>
    /// Matches by agent reference and replaces only the first match. Monitor locks are reentrant,
    /// so QueueTask can call this while holding _tasks.
    /// </summary>
    public bool ReplaceCharacterTasks(PathData pData)
    {
        lock(_tasks)
        {
            LinkedListNode<PathData> node = _tasks.First, nextNode;
		    while (node != null)
		    {
			    nextNode = node.Next;
			    if (node.Value.agent == pData.agent)
			    {
				    node.Value = pData;
				    return true;
			    }
			    node = nextNode;
		    }
        }

        return false;
    }


    /// <summary>
    /// Removes only the first matching task; with QueueTask's replacement rule, an agent has at
    /// most one.
    /// </summary>
    public void RemoveCharacterTasks(PathfindingAgent agent)
    {
        lock (_tasks)
        {
            LinkedListNode<PathData> node = _tasks.First, nextNode;
            while (node != null)
            {
                nextNode = node.Next;
                if (node.Value.agent == agent)
                {
                    _tasks.Remove(node);
                    break;
                }
                node = nextNode;
            }
        }
    }
    

    /// <summary>
    /// Thread body. It starts with the pathfinding object given to Start, switches to each task's
    /// pathFinding, and rebuilds its per-cell buffers whenever the grid's cell count changes.
    /// </summary>
    protected void Worker(object pathfindindObj)
	{
		PathData pData;
		Pathfinding p = (Pathfinding)pathfindindObj;

        int allocatedLength = p.grid.cells.Length;

        List<PathFinderNode>[] nodes = new List<PathFinderNode>[allocatedLength];

        for (int i = 0, l = allocatedLength; i < l; i++)
        {
            nodes[i] = new List<PathFinderNode>(20);
        }

        FastPriorityQueue<Location> mOpen = new FastPriorityQueue<Location>(1000);

        while (true)
		{
			//	wait for task to become available
			lock (_tasks)
			{
				while (true)
				{
					if (_disposed)
					{
						return;
					}
					//	capture task from queue - must happen in lock
					//	ignore if we are not first in line
					if (_workers.First != null && ReferenceEquals(Thread.CurrentThread, _workers.First.Value) && _tasks.Count > 0)
					{
						// The head worker leaves the line before searching, and PulseAll wakes the
						// next worker in line and any Dispose waiting for an empty list.
						LinkedListNode<PathData> taskNode = _tasks.First;
						pData = taskNode.Value;
						p = pData.pathFinding;

                        if (allocatedLength != p.grid.cells.Length)
                        {
                            allocatedLength = p.grid.cells.Length;
                            nodes = new List<PathFinderNode>[allocatedLength];

                            for (int i = 0, l = allocatedLength; i < l; i++)
                            {
                                nodes[i] = new List<PathFinderNode>(20);
                            }
                        }

                        // The node is cached before RemoveFirst; both happen under the _tasks
                        // lock, which QueueTask also holds when taking nodes, so the node cannot
                        // be handed out in between.
                        ReturnTaskNode(taskNode);
						_tasks.RemoveFirst();

						LinkedListNode<Thread> workerNode = _workers.First;
						ReturnWorkerNode(workerNode);
						_workers.RemoveFirst();

						Monitor.PulseAll(_tasks);
						break;
					}
					Monitor.Wait(_tasks);
				}
			}

			//	execute task
			PathReadyData prd = p.FindPathInternal(pData, nodes, mOpen, GetPathReadyData());

			//	put the result back where it is needed - back on the object that scheduled the work
			if (PathData.cancel == false && ManagerBase<LevelSetup>.Instance != null)
			{
				lock (p.ReadyOrders)
				{
					p.ReadyOrders.Add(prd);
				}

                //memory cleanup
                var locIterator = mOpen.GetEnumerator();

                if (locIterator != null)
                {
                    while (locIterator.MoveNext())
                    {
                        if (locIterator.Current != null)
                        {
                            ReturnLocationToQueue(locIterator.Current);
                        }
                    }
                }
            }

            // Per-cell lists are cleared but keep their capacity for the next search.
            for(int i = 0, l = nodes.Length; i < l; i++)
            {
                var li = nodes[i];

                if(li != null)
                {
                    if(li.Count > 0)
                    {
                        li.Clear();
                    }
                }
            }

            mOpen.Clear();
            
            lock (_tasks)
            {
                // The worker rejoins the tail of the line only after its cleanup, so its buffers
                // are empty before it can take another task.
                _workers.AddLast(GetWorkerNode(Thread.CurrentThread));
			}

			pData = null;
		}
	}
}
